/*
 * Exposes one shared log4net logger. The static constructor runs once, before Instance is first
 * read, loading settings from PolicyMigrator.exe.config resolved against the current working
 * directory.
 */
using log4net;
using log4net.Config;
using System.IO;
using System.Linq;

namespace PolicyMigrator
{
    public class Logger
    {
        private  static ILog s_logger;

        static Logger()
        {
            // Load settings from log4net configuration file
            XmlConfigurator.Configure(new FileInfo("PolicyMigrator.exe.config"));
        
            // Get a logger object
            s_logger = LogManager.GetLogger("Logger");
        }

        public static ILog Instance
        {
            get { return s_logger; }
        }
    }
}
