/*
 * Starts the processor service. It configures log4net from the exe config file, allows TLS 1.0
 * through 1.2, waits for the database, and initializes the wrapper library, the time-zone monitor
 * and the sync helpers with the shared connection pool. It then starts the job engine and hands
 * the pool's connection string to the global retro-scan and keep-alive tasks. Main calls
 * TaskMonitor.StartAndWaitforExit with an event that is also given to the IPC handler, and once
 * that call returns it stops the job engine, the time-zone monitor and the library, in that order.
 * TMCMRegistry reads values under a fixed HKLM root and writes a new background-session GUID on
 * each start.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using log4net.Config;
using AlmeZo.CALLEDOR.JobEngine;
using AlmeZo.CALLEDOR.sCloudProcessor;
using AlmeZo.CALLEDOR.sCloudProcessor.OfflineBatch;
using AlmeZo.TMCM.sCloudProcessor.RetroScanTask;
using AlmeZo.TMCM.Utilities;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.TMCM.sCloudProcessor
{
    class Program
    {
        /// <summary>
        /// Makes up to nine attempts (i runs from 1 to 9) to open and at once dispose a pooled
        /// connection, sleeping 5 seconds after each failure, so the wait is at most about 45
        /// seconds. After the last failure it returns without error and startup goes on.
        /// </summary>
        private static void TryConnectDatabase(TmConnectionPool connPool)
        {
            const int maxTimes = 10;

            // Try a few times. If fail, just go.
            for (int i = 1; i < maxTimes; i++)
            {
                try
                {
                    using (connPool.GetConnection())
                    {
                    }
                }
                catch (Exception)
                {
                    Thread.Sleep(5000);
                    continue;
                }

                break;
            }
        }

        static void Main(string[] args)
        {
            // ConfigureAndWatch reloads the log4net settings whenever this file changes.
            XmlConfigurator.ConfigureAndWatch(new FileInfo("sCloudProcessor.NET.exe.config"));

            // Created in the signaled state; the same instance goes to both the IPC handler and
            // the task monitor below.
            ManualResetEvent exitResetEvent = new ManualResetEvent(true);

            // Hope this setting can solve some weird "connection closed or reset" exception.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            TmConnectionPool connPool = ConnectionPoolSingleton.Instance().ConnPool;
            TryConnectDatabase(connPool);

            // TMUFE INIT
            TMUFEWrapper.InitTMUFE();
            TimeZoneMonitor.Instance.Start();
            ProfileMergeHandler.SetConnectionPool(connPool);
            SyncSo_Push.InitialAndSetConnectionPool(connPool);
            SyncSo_Pull.InitialAndSetConnectionPool(connPool);

            // create job engin
            CALLEDORJobEngine jobEngine = new CALLEDORJobEngine(CALLEDORJobEngine.sCloudScheduleJobSetting, connPool, System.Reflection.Assembly.GetExecutingAssembly(), Logger.Instance);
            jobEngine.Start();

            //Retro-scan: set the connection string used by the global retro-scan task
            GlobalRetroScanScheduleTask.SetConnectionString(connPool.EffectiveConnectionString);

            // IPC message handling
            new IPCMessageHandler(exitResetEvent);

            // KeepAlive Scheduled Task
            sCloudServiceToucher.CreateKeepAliveScheduleTask(connPool.EffectiveConnectionString);

            // Check Policy
            int checkPolicyTaskInterval = (int)TMCMRegistry.GetValue(@"\Package\TMCM\sCloudProcessor", "CheckPolicyTaskIntervalMs", 500);
            // Runs on every start, so each process gets a new BackgroundSession value and a new
            // credential.txt.
            TMCMRegistry.PrepareBackGroundSessionKey();
            // Integer division: the default of 500 ms is logged as 0 and 2500 ms as 2.
            Logger.Instance.InfoFormat("CheckPolicyTaskInterval({0})", checkPolicyTaskInterval / 1000);

            // monitor system status
            TaskMonitor taskMonitor = new TaskMonitor(connPool, jobEngine, TimeSpan.FromMilliseconds(checkPolicyTaskInterval));
            // The shutdown steps below run only after this call returns.
            taskMonitor.StartAndWaitforExit(exitResetEvent);

            // monitor stop
            jobEngine.Stop();

            TimeZoneMonitor.Instance.Stop();

            // UFE UNINIT
            TMUFEWrapper.UninitTMUFE();
        }
    }

    /// <summary>
    /// Every key path is rooted under HKLM\SOFTWARE\AlmeZo\TVCS.
    /// </summary>
    internal class TMCMRegistry
    {
        /// <summary>
        /// Joins subKey to the fixed root with exactly one backslash, so
        /// "\Package\TMCM\sCloudProcessor" and "Package\TMCM\sCloudProcessor" name the same key.
        /// Registry.GetValue returns null for a missing key, which is mapped to defaultValue, and a
        /// caught exception, such as denied access, also yields defaultValue.
        /// </summary>
        public static object GetValue(string subKey, string valueName, object defaultValue)
        {
            const string rootKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";

            string key = rootKey;
            if (subKey.StartsWith(@"\"))
            {
                key += subKey;
            }
            else
            {
                key += @"\" + subKey;
            }
            try
            {
#pragma warning disable 612,618
                object value = Microsoft.Win32.Registry.GetValue(key, valueName, defaultValue);
#pragma warning restore 612,618
                return value == null ? defaultValue : value;
            }
            catch (Exception ex)
            {
                Logger.Instance.WarnFormat("Unable to get registry value of key: {0}, value: {1}. Default value is used: {2}", key, valueName, defaultValue == null ? "null" : defaultValue);
                Logger.Instance.WarnFormat("Reason: {0}", ex);
                return defaultValue;
            }
        }
        /// <summary>
        /// Stores one new GUID as the BackgroundSession string value under the root key and writes
        /// a second, independent GUID to credential.txt in the current directory. Only the file
        /// write is guarded, so a registry failure propagates to Main.
        /// </summary>
        public static void PrepareBackGroundSessionKey()
        {
            string valueName = "BackgroundSession";
            string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";
            string value = Guid.NewGuid().ToString();
            string credential = Guid.NewGuid().ToString();
#pragma warning disable 612,618
            Microsoft.Win32.Registry.SetValue(key, valueName, value, Microsoft.Win32.RegistryValueKind.String);
#pragma warning restore 612,618

            try
            {
                File.WriteAllText("credential.txt", credential);
            }
            catch (Exception e)
            {
                Logger.Instance.WarnFormat("Unable to create a credential.txt file");
                Logger.Instance.WarnFormat("Reason: {0}", e);
            }
        }

    }
}
