/*
 * Wraps one log4net logger that is configured from the application's XML configuration the first
 * time the class is used. Helpers write each formatted message both to the console and to that
 * logger at debug, error or warning level.
 */
using System;
using log4net;

namespace AlmeZo.CALLEDOR.ADSyncAgentTool
{
    class Logger
    {
        private static ILog s_logger;

        /// <summary>
        /// Configure runs before GetLogger so the logger uses the configured appenders and levels;
        /// this runs once, before Instance or any helper is first used.
        /// </summary>
        static Logger()
        {
            log4net.Config.XmlConfigurator.Configure();
            // DeclaringType here is Logger, so all messages go out under this type's name.
            s_logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }

        public static ILog Instance
        {
            get
            {
                return s_logger;
            }
        }

        public static void MixDebugFormat(string format, object arg0)
        {
            Console.WriteLine(format, arg0);
            Logger.Instance.DebugFormat(format, arg0);
        }

        /// <summary>
        /// Console.WriteLine takes the array as its format arguments, so format "{0} of {1}" with 3
        /// and 5 prints "3 of 5".
        /// </summary>
        public static void MixDebugFormat(string format, params object[] args)
        {
            Console.WriteLine(format, args);
            Logger.Instance.DebugFormat(format, args);
        }

        public static void MixErrorFormat(string format, object arg0)
        {
            Console.WriteLine(format, arg0);
            Logger.Instance.ErrorFormat(format, arg0);
        }

        public static void MixErrorFormat(string format, params object[] args)
        {
            Console.WriteLine(format, args);
            Logger.Instance.ErrorFormat(format, args);
        }

        public static void MixWarnFormat(string format, object arg0)
        {
            Console.WriteLine(format, arg0);
            Logger.Instance.WarnFormat(format, arg0);
        }

        public static void MixWarnFormat(string format, params object[] args)
        {
            Console.WriteLine(format, args);
            Logger.Instance.WarnFormat(format, args);
        }
    }
}
