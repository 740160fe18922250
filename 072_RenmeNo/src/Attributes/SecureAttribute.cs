/*
 * Tags a method with a parameter name. A method can carry several of these, and overriding methods
 * inherit them.
 */
using System;

namespace RenmeNo.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public class SecureAttribute : Attribute
    {
        public string ParamterName { get; private set; }

        public SecureAttribute(string ParamterName)
        {
            this.ParamterName = ParamterName;
        }
    }
}
