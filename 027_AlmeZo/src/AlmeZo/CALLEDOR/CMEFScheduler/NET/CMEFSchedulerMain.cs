/*
 * Entry point: configures logging, starts the time-change monitor and the scheduler, and exposes
 * an IPC server. It then idles until an IPC shutdown request sets the exit event, after which it
 * stops the scheduler and then the monitor.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.IPC;
using IPC = AlmeZo.CALLEDOR.Utilities.IPC;

namespace AlmeZo.CALLEDOR.CMEFScheduler.NET
{
    internal static class CMEFSchedulerMain
    {
        private static CMEFScheduler _CMEFScheduler;
        private static CMEFSchedulerIPCServer _ipcServer;
        private static ManualResetEvent _exitEvent;
        private static IPCResponseHandler _IPChandler;

        private static void OnIPCMessage(IPCBufferReader request, ref IPC.StreamBuffer response)
        {
            try
            {
                short nMessageType = request.PopInt16();
                // Message types not listed add nothing to the response, and exceptions are logged
                // here and never reach the IPC server.
                switch (nMessageType)
                {
                    case 2301: // shut down request
                        // Setting the event releases the wait loop in Main, which then stops the
                        // scheduler; the 2302 acknowledgement is added to the response here.
                        _exitEvent.Set();
                        response.AddInt16((Int16)2302);
                        break;
                    case 2303: // test connect
                        // api_status
                        uint API_STATUS_OK = 0;

                        // process id
                        uint processID = 0;
                        processID = (uint)Process.GetCurrentProcess().Id;

                        // Reply 2304 carries the current process id followed by a status of 0.
                        response.AddUInt16((UInt16)2304);
                        response.AddUInt32(processID);		// process id for monitoring
                        response.AddUInt32(API_STATUS_OK);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("[OnIPCMessage] Exception:{0}", ex.ToString());
            }
        }

        private static string getDbConnectionString()
        {
            IConnectionString connString = new SystemConnectionStrings(
                "/WebApp",
                "db_CMConnectionString");

            return connString.GetConnectionString();
        }

        private static void Main(string[] args)
        {
           // ConfigureAndWatch reloads the log4net settings whenever this file changes.
           log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo("CMEFScheduler.NET.exe.config"));
           Logger.Instance.Info("CMEFScheduler.NET.exe begin");
           _exitEvent = new ManualResetEvent(true);

           getDbConnectionString();

           TimeZoneMonitor.Instance.Start();

           _CMEFScheduler = new CMEFScheduler(global::CMEFScheduler.NET.Properties.Settings.Default.pollTimerIntervalms);
           _CMEFScheduler.Start();

           _IPChandler = new IPCResponseHandler(OnIPCMessage);
           _ipcServer = new CMEFSchedulerIPCServer(_IPChandler);

           // The event is reset just before waiting, so a 2301 request is what releases the loop;
           // WaitOne wakes every second to check again.
           _exitEvent.Reset();
           while (! _exitEvent.WaitOne(1000, false));

           _CMEFScheduler.Stop();

           TimeZoneMonitor.Instance.Stop();

           Logger.Instance.Info("CMEFScheduler.NET.exe end");
        }
    }
}
