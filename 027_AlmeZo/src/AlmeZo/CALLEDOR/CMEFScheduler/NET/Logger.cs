/*
 * Gives the process one log4net logger named CMEFScheduler, plus a helper that returns the calling
 * method's name.
 */
using System.Diagnostics;
using System.Reflection;
using log4net;

namespace AlmeZo.CALLEDOR.CMEFScheduler.NET
{
    internal static class Logger
    {
        static Logger()
        {
            s_logger = LogManager.GetLogger("CMEFScheduler");
        }

        private static ILog s_logger;

        public static ILog Instance
        {
            get
            {
                return s_logger;
            }
        }

        public static string GetCallerName()
        {
            var st = new StackTrace();
            // Frame 0 is GetCallerName itself, so frame 1 is its caller.
            return st.GetFrame(1).GetMethod().Name;
        }
    }
}
