/*
 * Property attribute carrying an untyped default value used to initialize dialog properties; only
 * one may be applied per property.
 */
using System;

namespace RenmeNo.Attributes
{
    /// <summary>
    /// Dialog 要讓來沉浸的type做一些Property的初始化
    /// </summary>
    [System.AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class DialogDefaultValAttribute : Attribute
    {
        public object Value { get; set; }

        /// <summary>
        /// Chains to the value constructor, so Value starts as null.
        /// </summary>
        public DialogDefaultValAttribute() : this(null) { }

        public DialogDefaultValAttribute(object value)
        {
            Value = value;
        }
    }
}
