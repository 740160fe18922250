/*
 * Returns the GUID attribute text of the entry assembly, or an empty string when that assembly
 * declares no such attribute.
 */
using System;
using System.Runtime.InteropServices;

namespace LogForwarder.Utilities
{
    public static class ProgramInfo
    {
        public static String AssemblyGuid
        {
            get
            {
                object[] attributes = System.Reflection.Assembly.GetEntryAssembly().GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), false);
                if (attributes.Length == 0)
                {
                    return String.Empty;
                }
                // Uses the first matching attribute's Value, which is the GUID string as written
                // in the attribute.
                return ((System.Runtime.InteropServices.GuidAttribute)attributes[0]).Value;
            }
        }
    }
}
