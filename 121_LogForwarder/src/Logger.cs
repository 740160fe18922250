/*
 * Provides one shared log4net logger, configured from the application's XML configuration the
 * first time the class is used.
 */
using log4net;
using log4net.Config;

namespace LogForwarder
{
    static class Logger
    {
        private static ILog s_logger;
        static Logger()
        {
            ////Config First
            XmlConfigurator.Configure();
            //Create the singleton logger.
            s_logger = LogManager.GetLogger(typeof(Logger));
        }

        public static ILog Instance { get { return s_logger; } }
    }
}
