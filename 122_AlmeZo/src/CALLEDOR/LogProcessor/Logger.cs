/*
 * Configures log4net from the application config on first use and exposes one shared logger named
 * LogProcessor.
 */
using log4net;
using log4net.Config;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    class Logger
    {
        private static log4net.ILog s_logger;

        static Logger()
        {
            XmlConfigurator.Configure();
            s_logger = log4net.LogManager.GetLogger("LogProcessor");
        }

        public static log4net.ILog Instance
        {
            get { return s_logger; }
        }
    }
}
