/*
 * Abstract base for trace writers: subclasses supply WriteLine, and one static name field is
 * shared by all of them.
 */
using System.Diagnostics;

namespace CydaNia.Tracing
{
    public abstract class MATraceWorker
    {
        /// <summary>
        /// Static and writable, so it starts null and a single assignment changes the value seen by
        /// every subclass.
        /// </summary>
        public static string MATraceAppName;
        #region public abstract void WriteLine(string applicationName, MATrace.LogLevel logLevel, string traceMessage, TraceEventType logType, int logMessageNumber)
        /// <summary>
        /// A concrete class should implement this function. 
        /// </summary>
        public abstract void WriteLine(string applicationName, MATrace.LogLevel logLevel, string traceMessage, System.Diagnostics.TraceEventType logType, int logMessageNumber);
        #endregion
    }
}
