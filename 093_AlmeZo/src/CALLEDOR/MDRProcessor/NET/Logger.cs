namespace AlmeZo.CALLEDOR.MDRProcessor.NET
{
    /// <summary>
    /// Helper class to get the logger
    /// </summary>
    internal static class Logger
    {
        /// <summary>
        /// Internal instance of the log4net logger
        /// </summary>
        private static log4net.ILog s_logger;

        /// <summary>
        /// static constructor of Logger
        /// </summary>
        static Logger()
        {
            // Configuration is read once, when the first member of Logger is used, before any log
            // call goes through.
            log4net.Config.XmlConfigurator.Configure();
            // Every class shares the single logger named MDRProcessor.
            s_logger = log4net.LogManager.GetLogger("MDRProcessor");
        }

        /// <summary>
        /// Gets instance of the log4net logger
        /// </summary>
        public static log4net.ILog Instance
        {
            get { return s_logger; }
        }

        /// <summary>
        /// Get the name of method that calls this method
        /// </summary>
        /// <returns>Calller's method name</returns>
        public static string GetCallerName()
        {
            var stackTrace = new System.Diagnostics.StackTrace();
            // Frame 1 is the method that called GetCallerName, because frame 0 is this method; if
            // the JIT inlines that caller, the name returned may be a frame further up.
            System.Diagnostics.StackFrame stackFrame = stackTrace.GetFrame(1); // get caller frame
            System.Reflection.MethodBase methodBase = stackFrame.GetMethod(); // get caller method information
            return methodBase.Name; // return method name
        }
    }
}
