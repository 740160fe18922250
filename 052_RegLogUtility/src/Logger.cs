/*
 * Wraps one log4net logger, configured from the application's XML configuration when the class is
 * first used. Its instance methods send each formatted message to the console, to the log4net
 * appenders, or to both. Each method picks its targets from the OutputType argument, and the
 * console copy is written with Console.WriteLine whatever the level.
 */
using System;
using log4net;
using log4net.Config;

namespace RegLogUtility
{
    class Logger
    {
        /// <summary>
        /// The static initializer of s_logger runs before this constructor body, so the null it
        /// assigns does not overwrite the logger fetched here.
        /// </summary>
        static Logger()
        {
            // configures the application for logging with 1 or more appenders
            XmlConfigurator.Configure();
            s_logger = LogManager.GetLogger(typeof(RegLogUtility.Logger));
        }

        public static ILog Instance { get { return s_logger; } }

        /// <summary>
        /// ConsoleAndText writes to both targets; each of the other two values selects one target.
        /// </summary>
        public enum OutputType
        {
            ConsoleOnly,
            LogTextOnly,
            ConsoleAndText,
        }

        public void InfoFormat(OutputType outputType, string strFormat, params Object[] args)
        {
            if (outputType == OutputType.ConsoleAndText || outputType == OutputType.ConsoleOnly)
                Console.WriteLine(strFormat, args);
            if (outputType == OutputType.ConsoleAndText || outputType == OutputType.LogTextOnly)
                s_logger.InfoFormat(strFormat, args);
        }

        public void DebugFormat(OutputType outputType, string strFormat, params Object[] args)
        {
            if (outputType == OutputType.ConsoleAndText || outputType == OutputType.ConsoleOnly)
                Console.WriteLine(strFormat, args);
            if (outputType == OutputType.ConsoleAndText || outputType == OutputType.LogTextOnly)
                s_logger.DebugFormat(strFormat, args);
        }

        public void ErrorFormat(OutputType outputType, string strFormat, params Object[] args)
        {
            if (outputType == OutputType.ConsoleAndText || outputType == OutputType.ConsoleOnly)
                Console.WriteLine(strFormat, args);
            if (outputType == OutputType.ConsoleAndText || outputType == OutputType.LogTextOnly)
                s_logger.ErrorFormat(strFormat, args);
        }

        public void WarnFormat(OutputType outputType, string strFormat, params Object[] args)
        {
            if (outputType == OutputType.ConsoleAndText || outputType == OutputType.ConsoleOnly)
                Console.WriteLine(strFormat, args);
            if (outputType == OutputType.ConsoleAndText || outputType == OutputType.LogTextOnly)
                s_logger.WarnFormat(strFormat, args);
        }

        /// <summary>
        /// Shared by every Logger instance, so Program and BlobParser log through the same log4net
        /// logger.
        /// </summary>
        private static ILog s_logger = null;
    }
}
