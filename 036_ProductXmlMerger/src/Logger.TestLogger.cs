using log4net.Config;
using log4net;
using log4net.Appender;

namespace ProductXmlMerger
{
    /// <summary>
    /// Holds one shared log4net logger for the whole tool. Program reads Instance (Logger.cs, the
    /// "Logger" logger) into a static field; this part makes the class public and adds "Test".
    /// </summary>
    public partial class Logger
    {
        #region local definitions
        /// <summary>
        /// The logger name "Test" must match a logger or root section in the log4net configuration,
        /// or the output goes only where the root logger sends it.
        /// </summary>
        private static ILog Test_logger = LogManager.GetLogger("Test");
        #endregion
    }
}
