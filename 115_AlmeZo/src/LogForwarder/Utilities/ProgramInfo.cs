using System.Reflection;
using System.Linq;

namespace LogForwarder.Utilities
{
    /// <summary>
    /// Abstracts static information from the main assembly.
    /// Useful for providing callers with assembly-related information
    /// when they are unable to reference the main assembly directly
    /// (e.g. if they are themselves referenced by it).
    /// </summary>
    public static class ProgramInfo
    {
        /// <summary>
        /// Unique identifier assigned to this running application.
        /// </summary>
        public static string AssemblyGuid
        {
            get
            {
                // GetEntryAssembly returns null when there is no managed entry point, for example
                // under some hosts, and this line would then throw.
                object[] attributes =
                Assembly.GetEntryAssembly().GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), false);
                // An assembly without a GuidAttribute yields an empty string rather than an
                // exception.
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                return ((System.Runtime.InteropServices.GuidAttribute)attributes[0]).Value;
            }
        }
    }
}
