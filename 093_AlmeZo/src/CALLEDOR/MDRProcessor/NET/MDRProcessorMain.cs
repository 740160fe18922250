using System;
using System.IO;
using System.Threading;
using log4net.Config;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.IPC;

namespace AlmeZo.CALLEDOR.MDRProcessor.NET
{
    static class MDRProcessorMain
    {
        private static MDRProcessor _MDRProcessor;
        private static MDRProcessorIPCServer _ipcServer;
        private static ManualResetEvent _exitEvent;

        private static IPCResponseHandler _IPChandler;
        /// <summary>
        /// Each request begins with an Int16 command code. Unknown codes leave the response empty.
        /// </summary>
        private static void OnIPCMessage(IPCBufferReader request, ref StreamBuffer response)
        {
            try
            {
                short command = request.PopInt16();
                switch (command)
                {
                    case 2301:
                        // Receive the exit request.
                        // just set the _exitEvent signal, then Run method will exit and the main function will end.
                        _exitEvent.Set();

                        // Report the response to network service.
                        response.AddInt16(2302);
                        break;

                    case 2303:
                        // Monitor query the process id by using the connect to IPC port result
                        // we do not verify the process path here. Because it's just making sure
                        // the service is already bootup, verifying result can be various because
                        // process path will be changed by building method.
                        {
                            // The tick count is always sent as 0.
                            uint tickCount = 0;
                            int currentPid = 0;
                            currentPid = System.Diagnostics.Process.GetCurrentProcess().Id;

                            // Report the response to network service.
                            response.AddUInt16(2304);
                            response.AddUInt32((uint)currentPid);
                            response.AddUInt32(tickCount);
                        }
                        break;

                    // A generic command carries two Unicode strings, the name and the parameter,
                    // and the reply is the status followed by the response text.
                    case 1001:
                        {
                            string Reponse = string.Empty;
                            string str_msg = request.PopUnicodeStr(); 
                            string param = request.PopUnicodeStr();
                            Logger.Instance.DebugFormat("cmdName: {0}, parameter: {1}", str_msg, param);
                            int status = _MDRProcessor.handleMessage(str_msg, param, ref Reponse);
                            Logger.Instance.DebugFormat("status:{0}, response:{1}", status, Reponse);
                            response.AddUInt32((uint)status);
                            response.AddUnicodeStr(Reponse);
                        }
                        break;
                }
            }
            catch (Exception error)
            {
                Logger.Instance.ErrorFormat("[OnIPCMessage] Exception:{0}", error.ToString());
            }
        }

        private static string getDbConnectionString()
        {
            SystemConnectionStrings _SystemConnectionStrings =
                new SystemConnectionStrings("/WebApp", "db_CMConnectionString");

            return _SystemConnectionStrings.GetConnectionString();
        }

        static void Main(string[] args)
        {
            XmlConfigurator.ConfigureAndWatch(new FileInfo("MDRProcessor.NET.exe.config"));

            Logger.Instance.Info("MDRProcessor.NET.exe begin");


            // Created signalled and reset only after the IPC server exists, so an early exit
            // request cannot be lost and then overwritten.
            _exitEvent = new ManualResetEvent(true);

            var connectionString = getDbConnectionString();
            // Only whether the string was found is logged, not its content.
            Logger.Instance.InfoFormat("db Connection string loaded:{0}", !string.IsNullOrEmpty(connectionString));

            // Started before the processor so cached culture and time data are refreshed for jobs
            // from the start.
            TimeZoneMonitor.Instance.Start();

            _MDRProcessor = new MDRProcessor();            
            _MDRProcessor.Start();

            //Listen daemon's IPC request
            _IPChandler = new IPCResponseHandler(OnIPCMessage);
            _ipcServer = new MDRProcessorIPCServer(_IPChandler);
            // A 500 ms poll rather than a plain wait. The IPC handler sets the event from another
            // thread.
            _exitEvent.Reset();
            // Running IPC message receive thread.
            while (!_exitEvent.WaitOne(500, false))
            { }

            _MDRProcessor.Stop();
            TimeZoneMonitor.Instance.Stop();

            Logger.Instance.Info("MDRProcessor.NET.exe end");
        }
    }
}
