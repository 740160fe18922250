/*
 * Method attribute holding a title and description for an installer status; one per method, and
 * overrides do not inherit it.
 */
using System;

namespace RenmeNo.Attributes
{
    /// <summary>
    /// WiX Install Status
    /// </summary>
    [System.AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class InstallerStatusAttribute : Attribute
    {
        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Both strings are stored as given, with no null or empty check.
        /// </summary>
        public InstallerStatusAttribute(string title, string description)
        {
            this.Title = title;
            this.Description = description;
        }
    }
}
