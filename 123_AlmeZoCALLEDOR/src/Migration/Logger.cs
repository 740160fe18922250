/*
 * The static constructor configures log4net from the application configuration once, and every job
 * shares the logger named for MigrationJobMaster.
 */
namespace AlmeZo.CALLEDOR.Migration
{
    internal class Logger
    {
        public static log4net.ILog Instance
        {
            get
            {
                return s_logger;
            }
        }
        static Logger()
        {
            log4net.Config.XmlConfigurator.Configure();
            s_logger = log4net.LogManager.GetLogger(typeof(MigrationJobMaster));
        }
        private static log4net.ILog s_logger;
    }
}
