// Written from its callers (127 and the Core parts 124-135, imported there as CommonDefinition.Log and
// Core.Common.CommonDefinition.Log: one class, under the Core.Common name).
using log4net;

namespace Core.Common.CommonDefinition.Log
{
    public static class LogFactory
    {
        /// <summary>Logger names (131 handlers).</summary>
        public static class Level1 { public const string OSCEiES = "OSCE_iES"; }

        /// <summary>The log4net logger of that name (the Core parts log as "OSCE_iES").</summary>
        public static ILog CreateLogger(string name)
        {
            return LogManager.GetLogger(name);
        }
    }
}
