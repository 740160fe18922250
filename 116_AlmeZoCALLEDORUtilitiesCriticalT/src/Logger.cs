/*
 * Forwards engine messages to a caller-supplied DebuglogFunc held in one static field. With no
 * callback set, every method returns without doing any work.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.CriticalThreatEngine
{
    public enum LogLevel
    {
        FATAL = 0,
        ERROR,
        WARN,
        INFO,
        DEBUG
    }

    public delegate void DebuglogFunc(LogLevel level, string content);

    class Logger
    {
        private static DebuglogFunc _debug;

        public static void SetLogger(DebuglogFunc debuglog)
        {
            _debug = debuglog;
        }

        public static void Log(LogLevel level, string content)
        {
            if (_debug == null)
            {
                return;
            }
            _debug(level, content);
        }

        public static void LogFormat(LogLevel level, string format, params object[] args)
        {
            if (_debug == null)
            {
                return;
            }
            // Formatting happens only after the null check, so no string is built when nobody
            // listens.
            string content = string.Format(format, args);
            _debug(level, content);
        }

        /// <summary>
        /// Joins the items' ToString results with separator. For example, [3, 5] with "," gives
        /// "3,5", and an empty list sends an empty string.
        /// </summary>
        public static void LogList<T>(LogLevel level, List<T> list, string separator)
        {
            if (_debug == null)
            {
                return;
            }
            string result = string.Empty;
            foreach (T item in list)
            {
                if (string.IsNullOrEmpty(result))
                {
                    result += item.ToString();
                }
                else
                {
                    result = result + separator + item.ToString();
                }
            }
            _debug(level, result);
        }
    }
}
