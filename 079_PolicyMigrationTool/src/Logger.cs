/*
 * Hands out one shared log4net logger for the program, configured once, on first use, from a
 * config file resolved against the current working directory.
 */
using System.IO;
using log4net;
using log4net.Config;

namespace PolicyMigrationTool
{
    public class Logger
    {
        private static ILog s_logger;
        static Logger()
        {
            XmlConfigurator.Configure(new FileInfo("PolicyMigrationTool.exe.config"));
            s_logger = LogManager.GetLogger("Logger");
        }
        public static ILog Instance { get { return s_logger; } }
    }
}
