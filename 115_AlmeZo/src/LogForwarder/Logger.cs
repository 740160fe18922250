/*
 * Configures log4net from the application configuration once, in the static constructor, and hands
 * every caller the same logger named after this class.
 */
using log4net;
using log4net.Config;

namespace LogForwarder
{
    internal static class Logger
    {
        static log4net.ILog s_logger;

        static Logger()
        {
            XmlConfigurator.Configure();
            s_logger = LogManager.GetLogger(typeof(Logger));
        }

        public static ILog Instance
        {
            get
            {
                return s_logger;
            }
        }

    }
}
