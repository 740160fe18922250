/*
 * Attaches a key/value string pair to a property. Several can be applied to one property, and
 * derived classes do not inherit them.
 */
using System;

namespace RenmeNo.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
    public class MsiPropertyAttribute : Attribute
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public MsiPropertyAttribute(string Key, string Value)
        {
            this.Key = Key;
            this.Value = Value;
        }
    }
}
