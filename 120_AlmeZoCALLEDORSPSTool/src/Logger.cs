/*
 * Wraps a single log4net logger, named "Logger", that is configured from the application config in
 * the static constructor before any class logs through Instance.
 */
using log4net;

namespace AlmeZo.CALLEDOR.SPSTool
{
    internal class Logger
    {
        private static ILog s_logger;
        static Logger()
        {
            log4net.Config.XmlConfigurator.Configure();
            s_logger = LogManager.GetLogger("Logger");
        }

        public static log4net.ILog Instance 
        {
            get
            {
                return s_logger;
            }
        }
    }
}
