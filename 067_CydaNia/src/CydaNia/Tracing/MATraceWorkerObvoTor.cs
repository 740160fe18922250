using System;
using System.Diagnostics;
using System.Security.Permissions;
using System.Reflection;

namespace CydaNia.Tracing
{
    /// <summary>
    /// The trace sources and the listener are static, so all instances share them and each
    /// construction resets their listener lists.
    /// </summary>
    class MATraceWorkerObvoTor : MATraceWorker
    {
        /// <summary>
        /// Customer log facility. Customers see all errors
        /// </summary>
        private static readonly TraceSource customerLog = new TraceSource("MATRACE CUSTOMER", SourceLevels.All);

        /// <summary>
        /// Support log facility. Support sees all messages
        /// </summary>
        private static readonly TraceSource supportLog = new TraceSource("MATRACE SUPPORT", SourceLevels.All);

        /// <summary>
        /// Engineering log facility. Engineering sees all messages
        /// </summary>
        private static readonly TraceSource engineeringLog = new TraceSource("MATRACE ENGINEERING", SourceLevels.All);

        /// <summary>
        /// replaces DefaultTraceListener
        /// </summary>
        private static readonly MATraceListener mtl = new MATraceListener();

        /// <summary>
        /// Uses the calling assembly's name when GetEntryAssembly returns null, as it can when the
        /// process was not started from a managed executable.
        /// </summary>
        public MATraceWorkerObvoTor() 
            : this((Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Name)
        {
        }

        public MATraceWorkerObvoTor(string applicationName)
        {
            // first, remove any existing listeners
            customerLog.Listeners.Clear();
            // Clearing before adding keeps exactly one mtl per source, however many workers are
            // constructed.
            supportLog.Listeners.Clear();
            engineeringLog.Listeners.Clear();

            // and then add our own 
            customerLog.Listeners.Add(mtl);
            supportLog.Listeners.Add(mtl);
            engineeringLog.Listeners.Add(mtl);

            // tell this program this applications is question
            MATraceAppName = applicationName;

            try
            {
                // MATRACEAPPS holds application names joined by ';' at machine scope. Contains is
                // a substring test, so "App" is not appended when "AppX" is already listed.
                var env = System.Environment.GetEnvironmentVariable("MATRACEAPPS");
                if (env != null)
                {
                    if (!env.Contains(MATraceAppName))
                    {
                        // Writing at Machine scope needs administrative rights; without them the
                        // SecurityException is swallowed and tracing goes on unregistered.
                        System.Environment.SetEnvironmentVariable(
                            "MATRACEAPPS",
                            env + ";" + MATraceAppName,
                            EnvironmentVariableTarget.Machine
                            );
                    }
                }
                else System.Environment.SetEnvironmentVariable(
                    "MATRACEAPPS",
                    MATraceAppName,
                    EnvironmentVariableTarget.Machine
                    );
            }
            catch (System.Security.SecurityException) { }

            // this basically primes the pump so we do not have random times where we spend between
            // 5-15 seconds trying to write to the logs and the logs are not primed yet.
            engineeringLog.TraceEvent(TraceEventType.Start, 0, "start");
        }

        /// <summary>
        /// Throws on a null or empty message and drops an unknown level. The text becomes " NAME;
        /// message", e.g. " MYAPP; started". Each event is flushed before returning.
        /// </summary>
        public override void WriteLine(string applicationName, MATrace.LogLevel logLevel, string traceMessage, TraceEventType logType, int logMessageNumber)
        {
            if (String.IsNullOrEmpty(traceMessage)) throw new Exception("Invalid parm traceMessage.");

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            
            if (!String.IsNullOrEmpty(applicationName)) sb.Append(" " + applicationName.ToUpperInvariant() + "; ");

            sb.Append(traceMessage);

            switch (logLevel)
            {
                case MATrace.LogLevel.Customer:
                    customerLog.TraceEvent(logType, logMessageNumber, sb.ToString());
                    customerLog.Flush();
                    break;
                case MATrace.LogLevel.Support:
                    supportLog.TraceEvent(logType, logMessageNumber, sb.ToString());
                    supportLog.Flush();
                    break;
                case MATrace.LogLevel.Engineering:
                    engineeringLog.TraceEvent(logType, logMessageNumber, sb.ToString());
                    engineeringLog.Flush();
                    break;
            }
        }

    }
}
