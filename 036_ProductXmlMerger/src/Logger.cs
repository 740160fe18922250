/*
 * Wraps one shared log4net logger named "Logger", which is configured once from
 * ProductXmlMerger.config when the class is first used. Callers reach it through Instance.
 */
using System.IO;

namespace ProductXmlMerger
{
    /// <summary>
    /// Logger class based on log4net.
    /// </summary>
    partial class Logger
    {
        private static log4net.ILog s_logger;

        static Logger()
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo(@"ProductXmlMerger.config"));
            s_logger = log4net.LogManager.GetLogger("Logger");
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
