using System.Diagnostics;

namespace AlmeZo.CALLEDOR.sCloudProcessor
{
    class Logger
    {
        static log4net.ILog s_logger;
        /// <summary>
        /// Runs once, before first use, loading log4net settings from the application
        /// configuration.
        /// </summary>
        static Logger()
        {
            log4net.Config.XmlConfigurator.Configure();
            s_logger = log4net.LogManager.GetLogger("sCloudProcessor");
        }

        /// <summary>
        /// Retrieves the caller's name (useful for log settings)
        /// </summary>
        /// <returns>Method name of the caller</returns>
        public static string GetCallerName()
        {
            StackTrace oStackTrace = new StackTrace();
            int i = 1;

            // Frame 0 is this method, so frame 1 is its caller.
            StackFrame oStackFrame = oStackTrace.GetFrame(i);
            return oStackFrame.GetMethod().Name;
        }

        public static log4net.ILog Instance { get { return s_logger; } }
    }
}
