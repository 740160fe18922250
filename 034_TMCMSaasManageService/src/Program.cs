/*
 * Command-line tool that stops, starts or restarts two Windows services on the local machine,
 * "TMCM" and "AlmeZo Infrastructure". It reports the outcome both as one JSON line on standard
 * output and as the process exit code. Main reads "-o <operation>" and "-k", then calls
 * StartServices, StopServices or RestartServices. These wrap the per-service StartService and
 * StopService calls in a fixed number of attempts with three-second pauses. StopServices can also
 * force-kill a fixed list of processes by name, driven by a static flag that Main sets before
 * dispatching.
 */
using log4net;
using System;
using System.Reflection;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;
using log4net.Config;
using System.IO;

namespace TMCMSaasManageService
{
    class Program
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Program));
        /// <summary>
        /// Names as passed to Process.GetProcessesByName, so each is an executable name without its
        /// ".exe" extension; a name with no running process yields an empty array and is simply
        /// skipped.
        /// </summary>
        static string[] TMCMProcesses = new string[] { "AU", "Build", "ProcessManager", "cm", "Cmdprocessor", "Cmdprocessor.NET", "CasProcessor", "DCSProcessor", "DMServer", "LogReceiver", "LogRetriever", "mrf", "MsgReceiver", "ReportServer", "UIProcessor", "sCloudProcessor.NET" , "LogProcessor"};

        /// <summary>
        /// Exit and ret_code values are the implicit ordinals: Success 0, UnsupportedOperation 1,
        /// then 2 to 5 for the four failure members in declared order, so reordering members
        /// changes the codes callers see.
        /// </summary>
        private enum Status
        {
            Success = 0,
            UnsupportedOperation,
            CannotStartService_TMCM,
            CannotStartService_BRAVIBEX,
            CannotStopService_TMCM,
            CannotStopService_BRAVIBEX
        }

        /// <summary>
        /// Both counts are total attempts with the first one included: the loops run while the
        /// counter is below the value, so 3 means one try plus two retries.
        /// </summary>
        static int stopServicesRetryTimes = 3;  //Numbers of stopservice retries
        static int startServicesRetryTimes = 3; //Numbers of startservice retries
        /// <summary>
        /// Set only by the -k argument in Main; when true, StopServices kills the processes before
        /// its first attempt as well, not only before retries.
        /// </summary>
        static bool isKillTMCMProcess = false;

        static Status StartServices()
        {
            Logger.DebugFormat("[{0}] Start", MethodBase.GetCurrentMethod().Name);
            var RetryTimes = 0;
            Status result = Status.Success;
            // Each pass resets to Success so only that pass's failures count; the returned value
            // is whatever the last pass set, e.g. two failed passes then a good one returns
            // Success.
            while (RetryTimes < startServicesRetryTimes)
            {
                result = Status.Success;
                Logger.DebugFormat("[{0}] Retry times = {1}", MethodBase.GetCurrentMethod().Name, RetryTimes);
                // No pause before the first attempt; the second and third each wait three seconds
                // first.
                if (RetryTimes >= 1)
                {
                    Thread.Sleep(3000);
                }

                // "AlmeZo Infrastructure" is started before "TMCM". Both starts are attempted
                // even if the first fails; when both fail, the TMCM code overwrites the BRAVIBEX code.
                if (!StartService("AlmeZo Infrastructure"))
                {
                    result = Status.CannotStartService_BRAVIBEX;
                }

                if (!StartService("TMCM"))
                {
                    result = Status.CannotStartService_TMCM;
                }
                RetryTimes++;
                if (result.Equals(Status.Success))
                {
                    break;
                }
            }
            Logger.DebugFormat("[{0}] End. Result = {1}", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }

        static bool StartService(string serviceName)
        {
            return StartService(serviceName, null);
        }

        /// <summary>
        /// A null controller means a fresh call: a controller for the local service is made and
        /// Start is called only if the service is not already running. A non-null controller comes
        /// from the timeout path below and only waits again.
        /// </summary>
        static bool StartService(string serviceName, ServiceController myService)
        {
            try
            {
                if (myService == null)
                {
                    Logger.DebugFormat("[{0}] Starting {1} service...", MethodBase.GetCurrentMethod().Name, serviceName);
                    myService = new ServiceController();
                    myService.ServiceName = serviceName;
                    if (myService.Status != ServiceControllerStatus.Running)
                    {
                        myService.Start();
                    }
                }
                else
                {
                    Logger.DebugFormat("[{0}] Continue starting {1} service...", MethodBase.GetCurrentMethod().Name, serviceName);
                }
                // Waits at most two minutes; a longer wait raises
                // System.ServiceProcess.TimeoutException, handled below.
                if (myService.Status != ServiceControllerStatus.Running)
                {
                    myService.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 2, 0));
                }
                Logger.DebugFormat("[{0}] Starting {1} service successfully", MethodBase.GetCurrentMethod().Name, serviceName);
                return true;
            }
            catch (System.ServiceProcess.TimeoutException te)
            {
                Logger.DebugFormat("[{0}] Timeout: {1}", MethodBase.GetCurrentMethod().Name, te.Message);
                // A service neither Running nor Stopped, such as one still pending, gets another
                // two-minute wait by calling this method with the same controller; the rounds
                // repeat until it reaches Stopped or Running or another exception occurs.
                if (myService.Status == ServiceControllerStatus.Stopped)
                {
                    Logger.ErrorFormat("[{0}] Detected {1} service stopped", MethodBase.GetCurrentMethod().Name, serviceName);
                    return false;
                }
                else
                {
                    return StartService(serviceName, myService);
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as a service name not installed on this machine, is
                // logged and reported as false.
                Logger.ErrorFormat("[{0}] Exception: {1} \n{2}", MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Force-kills every running process matching each name in TMCMProcesses; a failure on one
        /// process is logged and the loop moves on, and nothing is returned, so kill failures never
        /// change the stop result.
        /// </summary>
        static void KillTMCMProcesses()
        {
            Logger.DebugFormat("[{0}] Starting killing TMCM processes...", MethodBase.GetCurrentMethod().Name);

            foreach (string process in TMCMProcesses)
            {
                foreach (Process p in Process.GetProcessesByName(process))
                {
                    try
                    {
                        Logger.DebugFormat("[{0}] Killing {1}...", MethodBase.GetCurrentMethod().Name, p.ProcessName);
                        p.Kill();
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorFormat("[{0}] Exception: {1} \n{2}", MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
                    }
                }
            }
        }

        static Status StopServices()
        {
            Logger.DebugFormat("[{0}] Start", MethodBase.GetCurrentMethod().Name);
            var RetryTimes = 0;
            Status result = Status.Success;
            // The retry design is to prevent the service cannot stop and returns failure.
            while (RetryTimes < stopServicesRetryTimes)
            {
                result = Status.Success;
                Logger.DebugFormat("[{0}] Retry times = {1}", MethodBase.GetCurrentMethod().Name, RetryTimes);
                // The kill round and the three-second pause run before every retry and, with -k,
                // before the first attempt too.
                if (isKillTMCMProcess || RetryTimes >= 1)
                {
                    KillTMCMProcesses();
                    Thread.Sleep(3000);
                }

                // Stops "TMCM" before "AlmeZo Infrastructure", the reverse of the start order.
                // Both stops are still attempted if the first fails.
                if (!StopService("TMCM"))
                {
                    result = Status.CannotStopService_TMCM;
                }

                if (!StopService("AlmeZo Infrastructure"))
                {
                    // When both stops fail in one pass, this later assignment wins, so the pass
                    // reports CannotStopService_BRAVIBEX.
                    result = Status.CannotStopService_BRAVIBEX;
                }
                RetryTimes++;

                if (result.Equals(Status.Success))
                {
                    break;
                }
            }
            Logger.DebugFormat("[{0}] End. Result = {1}", MethodBase.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// Unlike StartService there is no further wait: a Stop that does not reach Stopped within
        /// two minutes throws, is caught below as false, and leaves StopServices to retry.
        /// </summary>
        static bool StopService(string serviceName)
        {
            try
            {
                Logger.DebugFormat("[{0}] Stopping {1} service...", MethodBase.GetCurrentMethod().Name, serviceName);
                ServiceController myService = new ServiceController();
                myService.ServiceName = serviceName;
                // An already stopped service counts as success without calling Stop.
                if (myService.Status != ServiceControllerStatus.Stopped)
                {
                    myService.Stop();
                    myService.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 2, 0));
                }
                Logger.DebugFormat("[{0}] Stopping {1} service successfully", MethodBase.GetCurrentMethod().Name, serviceName);
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("[{0}] Exception: {1} \n{2}", MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Both phases always run, stop then start; a stop failure is returned in preference to a
        /// start failure, so stop giving 4 and start giving 2 returns 4.
        /// </summary>
        static Status RestartServices()
        {
            Logger.DebugFormat("[{0}] RestartServices", MethodBase.GetCurrentMethod().Name);
            var stopServiceStatus = StopServices();
            var startServiceStatus = StartServices();

            if (!stopServiceStatus.Equals(Status.Success))
            {
                return stopServiceStatus;
            }

            if (!startServiceStatus.Equals(Status.Success))
            {
                return startServiceStatus;
            }

            return Status.Success;
        }

        static string ConvertStatusToJsonString(Status status)
        {
            // Doubled braces are literal braces in the interpolated string; e.g.
            // CannotStartService_TMCM prints
            // {"settings":{"ret_code":"2","ret_message":"CannotStartService_TMCM"}}, with the code
            // quoted as a string.
            return $"{{\"settings\":{{\"ret_code\":\"{(int)status}\",\"ret_message\":\"{status}\"}}}}";
        }

        static int Main(string[] args)
        {
            // The log4net configuration path is relative, so it resolves against the current
            // working directory, not the executable's folder.
            XmlConfigurator.Configure(new FileInfo("./ManageService.exe.config"));
            string op = string.Empty;
            string cmd = string.Empty;
            for (int i = 0; i < args.Length; i++)
            {
                // cmd only rebuilds the arguments for the log line, each followed by a space.
                cmd = cmd + args[i] + " ";
                // Flags match case-insensitively and the operation value is lowercased; a later -o
                // overrides an earlier one, and a -o with nothing after it leaves op unchanged.
                if (args[i].ToLower().Equals("-o"))
                {
                    if (i + 1 < args.Length)
                    {
                        op = args[i + 1].ToLower();
                    }
                }
                else if (args[i].ToLower().Equals("-k"))
                {
                    isKillTMCMProcess = true;
                }
            }
            Logger.DebugFormat("[{0}] Received cmd = {1}", MethodBase.GetCurrentMethod().Name, cmd);
            Status result = Status.Success;
            switch (op)
            {
                case "start":
                    result = StartServices();
                    break;
                case "stop":
                    result = StopServices();
                    break;
                case "restart":
                    result = RestartServices();
                    break;
                default:
                    // Also reached when -o is absent, since op then stays empty.
                    result = Status.UnsupportedOperation;
                    break;
            }
            Logger.DebugFormat("[{0}] Result = {1}", MethodBase.GetCurrentMethod().Name, Convert.ToInt32(result));
            
            // print return code
            System.Console.WriteLine(ConvertStatusToJsonString(result));

            // The exit code equals the ret_code in the printed JSON, so callers can read either.
            return Convert.ToInt32(result);
        }
    }
}
