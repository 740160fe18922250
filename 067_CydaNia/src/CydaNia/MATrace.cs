/*
 * Sends each trace message two ways. Every WriteLine overload reads the name of the assembly that
 * called it and hands it to the five-argument WriteLine. That method first writes a tab-separated
 * LOG_WRITE record to a named pipe, then forwards the same arguments to a MATraceWorker, which
 * MATraceFactory creates on the first call.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Management;
using CydaNia.Tracing;

namespace CydaNia
{
    public static class MATrace
    {
        public enum LogLevel { Customer = 1024, Support = 2048, Engineering = 4096 };

        private static bool LogRunning = false;
        private static bool IsInit = false;
        private static Object malock = new Object();
        private static String LogPipeName = "\\\\.\\pipe\\TMPSLOG_NamedPipe";

        public static void WriteLine ( LogLevel logLevel, string traceMessage )
        {
            // GetCallingAssembly is read in this overload rather than in the shared method, so the
            // name is the caller's assembly and not this one.
            WriteLine ( Assembly.GetCallingAssembly ( ).GetName ( ).Name, logLevel, traceMessage, TraceEventType.Information, 0 );
        }

        public static void WriteLine(LogLevel logLevel, string traceMessage, TraceEventType logType)
        {
            WriteLine(Assembly.GetCallingAssembly().GetName().Name, logLevel, traceMessage, logType, 0);
        }

        public static void WriteLine ( LogLevel logLevel, string traceMessage, TraceEventType logType, int logMessageNumber )
        {
            string applicationName = Assembly.GetCallingAssembly ( ).GetName ( ).Name;
            WriteLine ( applicationName, logLevel, traceMessage, logType, logMessageNumber );
        }

        private static void WriteOfcDebug ( string application, string traceMessage ) {
            // Checked outside the lock to skip locking once setup is done, and again inside so
            // only one thread runs the setup.
            if ( ! IsInit ) {
                lock ( malock ) {
                    if ( ! IsInit ) {
                        try {
                            LogPipeName =  "\\\\.\\pipe\\TMPSLOG_NamedPipe";  
                        } catch ( Exception ) { }
                        IsInit = true;
                    }
                }
            }

            var pipe = new NamedPipeClient ( );

            // A new client is made for each message; if Initial fails, the pipe record is dropped
            // but the worker below still receives the message.
            if ( pipe.Initial ( LogPipeName ) ) {
                String sMsg = string.Format ( "[{0}][{1}] {2}", AppDomain.CurrentDomain.FriendlyName, application, traceMessage );
                // Frame 1 skips WriteOfcDebug itself; without symbol information the file name is
                // null and the line number is 0.
                var frame = new StackFrame(1, true);
                pipe.PipeSend ( "LOG_WRITE\t" + (DateTime.Now.ToLocalTime () - (new DateTime ( 1970, 1, 1 ))).TotalSeconds + "\t" + Process.GetCurrentProcess ( ).Id + "\t" + Thread.CurrentThread.ManagedThreadId + "\t" + 5 + "\t" + Path.GetFileName(frame.GetFileName()) + "\t" + frame.GetFileLineNumber() + "\t" + sMsg );
            }
        }

        public static void WriteLine ( string applicationName, LogLevel logLevel, string traceMessage, TraceEventType logType, int logMessageNumber ) {
            WriteOfcDebug ( applicationName, traceMessage );
            // The worker is created only when LogRunning is false, that is on the first call;
            // later calls reuse it.
            if ( ! LogRunning )
            {
                worker = MATraceFactory.CreateInstance();
                LogRunning = true;
            }
            worker.WriteLine(applicationName, logLevel, traceMessage, logType, logMessageNumber);
        }

        private static MATraceWorker worker;
    }
}
