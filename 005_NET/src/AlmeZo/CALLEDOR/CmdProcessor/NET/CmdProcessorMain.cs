/*
 * Entry point of the command processor process. Main builds the database connection string, clears
 * jobs in the database and reads system settings. It then empties the export temp folder, runs a
 * PHP setup script, starts the time zone monitor and creates the job processor and CDT handler.
 * Only after all that does it open the IPC server, whose callback OnIPCMessage reaches those
 * objects through static fields. The main thread then waits until an IPC exit request sets
 * _exitEvent, and stops the processor and the monitor.
 */
using System;
using System.Diagnostics;
using System.Threading;
using log4net;
using log4net.Config;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using System.Data.SqlClient;
using System.IO;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;

namespace AlmeZo.CALLEDOR.CmdProcessor.NET
{
    class CmdProcessorMain
    {
        #region Data Member

        readonly static ILog _logger = LogManager.GetLogger(typeof(CmdProcessorMain));
        /// <summary>
        /// These statics are filled in Main before the IPC server exists, so OnIPCMessage finds
        /// them set when it runs on IPC threads.
        /// </summary>
        private static CmdProcessor _processor;
        private static CmdHandler_CDT _cdtHandler;
        private static CmdProcessorIPCServer _ipcServer;
        private static ManualResetEvent _exitEvent;
        /// <summary>
        /// Kept in a static field so the delegate given to the IPC server stays referenced for the
        /// life of the process.
        /// </summary>
        private static IPCResponseHandler _IPChandler;

        #endregion

        #region Private Method
        
        /// <summary>
        /// Reads an Int16 action code from the request and writes the reply into response.
        /// Exceptions from reading the request or from the handlers are logged and not rethrown, so
        /// the reply holds whatever was added before the failure.
        /// </summary>
        protected static void OnIPCMessage(
            IPCBufferReader request,
            ref StreamBuffer response)
        {
            try
            {
                Int16 action = request.PopInt16();

                switch (action)
                {
                    // Signals the wait loop in Main to end and replies 2302.
                    case 2301:
                        _exitEvent.Set();
                        response.AddInt16(2302);
                        break;

                    // Replies UInt16 2304, then the current process ID, then a CPU time field that
                    // is always 0.
                    case 2303:
                        UInt32 iCPUTime = 0;
                        UInt32 dwHandleCount = 0;

                        dwHandleCount = (uint)Process.GetCurrentProcess().Id;
                        response.AddUInt16(2304);
                        response.AddUInt32(dwHandleCount);
                        response.AddUInt32(iCPUTime);
                        break;

                    // Codes 1001 to 1004. Each request carries an Int16 command ID and two Unicode
                    // strings, and the reply is the UInt32 status from CmdProcessor.handleMessage
                    // followed by its response string.
                    case (short) CmdProcessor.eAction.NewJob:
                    case (short) CmdProcessor.eAction.CancelJob:
                    case (short) CmdProcessor.eAction.QueryJob:
                    case (short) CmdProcessor.eAction.QueryJobProgress:
                        Int16 commandID = request.PopInt16();
                        string responseMsg = string.Empty;
                        string param = request.PopUnicodeStr();
                        string param2 = request.PopUnicodeStr();

                        _logger.DebugFormat("action:{0}, cmd:{1}, param:{2}, param2:{3}", action, commandID, param, param2);
                        int result = _processor.handleMessage(action, commandID, param, param2, ref responseMsg);
                        _logger.DebugFormat("status:{0}, response:{1}", result, responseMsg);
                        response.AddUInt32((uint) result);
                        response.AddUnicodeStr(responseMsg);
                    break;

                    // Code 1005 uses the same request and reply layout but goes to the CDT handler
                    // instead of CmdProcessor.
                    case (short) CmdProcessor.eAction.CDTAction:
                        Int16 cdt_commandID = request.PopInt16();
                        string cdt_respnse = string.Empty;
                        string cdt_param = request.PopUnicodeStr();
                        string cdt_param2 = request.PopUnicodeStr();

                        _logger.DebugFormat("action:{0}, cmd:{1}, param:{2}, param2:{3}", action, cdt_commandID, cdt_param, cdt_param2);
                        int cdt_result = _cdtHandler.handleMessage(cdt_commandID, cdt_param, cdt_param2, ref cdt_respnse);
                        _logger.DebugFormat("status:{0}, response:{1}", cdt_result, cdt_respnse);
                        response.AddUInt32((uint)cdt_result);
                        response.AddUnicodeStr(cdt_respnse);
                    break;
                    
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("[OnIPCMessage] Exception:{0}", ex.ToString());
            }
        }

        /// <summary>
        /// Reads the connection string named db_CMConnectionString for the /WebApp application;
        /// Main then adjusts its pool settings.
        /// </summary>
        private static string getDbConnectionString()
        {
            IConnectionString conn = new SystemConnectionStrings("/WebApp", "db_CMConnectionString"); // name from web.config
            return conn.GetConnectionString();
        }
       
        /// <summary>
        /// Reads three values from the system configuration XML. The console timeout falls back to
        /// 30 when it is missing or not an integer, while the install path and loopback IP are
        /// passed on as read.
        /// </summary>
        private static void loadSystemConfig(ref int consoleTimeout, ref string installPath, ref string loopBackIP)
        {
            SystemConfigurationXmlWrapper sysXmlWrapper = new SystemConfigurationXmlWrapper();
            sysXmlWrapper.LoadFromFile("");
            int sysTimeout = 30;

            if (false == Int32.TryParse(sysXmlWrapper.GetValueByParameterName("m_iConsoleTimeOut"), out sysTimeout))
            {
                sysTimeout = 30;
            }
            
            string strInstallPath = sysXmlWrapper.GetValueByParameterName("m_strTMS_InstallPath");
            string strLoopBackIP = sysXmlWrapper.GetValueByParameterName("m_strLoopBackIP");
            _logger.DebugFormat("[loadSystemConfig] Timeout:{0}", sysTimeout);
            _logger.DebugFormat("[loadSystemConfig] installPath:{0}", strInstallPath);
            _logger.DebugFormat("[loadSystemConfig] loopBackIP:{0}", strLoopBackIP);
            consoleTimeout = sysTimeout;
            installPath = strInstallPath;
            loopBackIP = strLoopBackIP;
        }

        private static void setupTempFolder(string strInstallPath)
        {
            // The path is built by plain concatenation, so the install path must end with a
            // backslash; for C:\App\ the folder is C:\App\WebUI\WebApp\App_Data\exports\temp\.
            string strFolder = strInstallPath + "WebUI\\WebApp\\App_Data\\exports\\temp\\";
            
            // create temp folder
            if (!Directory.Exists(strFolder))
            {
                Directory.CreateDirectory(strFolder);
            }

            // remove files in temp folder
            string[] files = System.IO.Directory.GetFiles(strFolder);
            
            foreach (string file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    _logger.WarnFormat("Exception from File delete {0}: {1}", file, ex.ToString());
                }
            }
        }
        
        /// <summary>
        /// Runs php.exe from the install path's php folder once, passing -f, the
        /// interface_request.php script, customCallbackInfo.php and the quoted loopback IP, and
        /// blocks until the process exits. Start or run failures are logged, and startup goes on.
        /// </summary>
        private static void InitLoopBackAddressForPHP(string strInstallPath, string strloopBackIP)
        {
            _logger.Info("InitLoopBackAddressForPHP begin");
            string reqStrPHPTemplateExe = Path.Combine(strInstallPath, @"php\php.exe");
            string reqStrPHPTemplateFolder = Path.Combine(strInstallPath, @"php");
            string reqStrPHPTemplateArg = "-f";
            string reqStrPHPTemplateFileFullPath = "\"" + strInstallPath + "WebUI\\WebApp\\widget\\repository\\widgetPool\\interface_request.php\"";
            string reqStrPHPTemplateParaName = "\"customCallbackInfo.php\"";
            // Double quotes in the IP are backslash-escaped and the value is wrapped in quotes so
            // it stays one argument; a null IP becomes an empty quoted argument.
            string reqStrPHPTemplateLoopBackIP = "\"" + (strloopBackIP ?? string.Empty).Replace("\"", "\\\"") + "\"";

            Process reqClsPHPTemplateProcess = new Process();
            ProcessStartInfo reqClsPHPTemplateProcessInfo = new ProcessStartInfo(reqStrPHPTemplateExe);

            string PHPRCEnvVariableTemp = string.Empty;
            string PATHEnvVariableTemp = string.Empty;

            // The start info's environment begins as a copy of this process's variables, so
            // prepending the php folder changes only the child's environment. For example, with
            // install path C:\App\, a PATH of C:\Windows becomes C:\App\php;C:\Windows.
            if (reqClsPHPTemplateProcessInfo.EnvironmentVariables.ContainsKey("PHPRC"))
            {
                PHPRCEnvVariableTemp = reqStrPHPTemplateFolder + ";" + reqClsPHPTemplateProcessInfo.EnvironmentVariables["PHPRC"];
                reqClsPHPTemplateProcessInfo.EnvironmentVariables["PHPRC"] = PHPRCEnvVariableTemp;
            }
            else
            {
                reqClsPHPTemplateProcessInfo.EnvironmentVariables.Add("PHPRC", reqStrPHPTemplateFolder);
            }

            if (reqClsPHPTemplateProcessInfo.EnvironmentVariables.ContainsKey("PATH"))
            {
                PATHEnvVariableTemp = reqStrPHPTemplateFolder + ";" + reqClsPHPTemplateProcessInfo.EnvironmentVariables["PATH"];
                reqClsPHPTemplateProcessInfo.EnvironmentVariables["PATH"] = PATHEnvVariableTemp;
            }
            else
            {
                reqClsPHPTemplateProcessInfo.EnvironmentVariables.Add("PATH", reqStrPHPTemplateFolder);
            }

            // UseShellExecute must be false for the environment changes and the stdout redirection
            // to apply.
            reqClsPHPTemplateProcessInfo.UseShellExecute = false;
            // stdout is redirected and read to the end before WaitForExit so the pipe cannot fill.
            reqClsPHPTemplateProcessInfo.RedirectStandardOutput = true;
            reqClsPHPTemplateProcessInfo.Arguments = string.Format("{0} {1} {2} {3} ", 
                reqStrPHPTemplateArg, reqStrPHPTemplateFileFullPath, reqStrPHPTemplateParaName, reqStrPHPTemplateLoopBackIP);
            reqClsPHPTemplateProcess.StartInfo = reqClsPHPTemplateProcessInfo;

            try
            {
                reqClsPHPTemplateProcess.Start();
                reqClsPHPTemplateProcess.StandardOutput.ReadToEnd();
                reqClsPHPTemplateProcess.WaitForExit();
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat(" Exception from InitLoopBackAddressForPHP :{0}", ex.ToString()); 
            }
            _logger.Info("InitLoopBackAddressForPHP end");
        }

        #endregion 

        #region Public Method
        static void Main(string[] args)
        {
            // Logging is configured first and its file is watched, so later changes to the file
            // take effect while the process runs.
            XmlConfigurator.ConfigureAndWatch(new FileInfo("CmdProcessor.NET.exe.config"));
            _logger.Info("CmdProcessor.NET.exe begin");
            // Created signaled and reset only once the IPC server is up, just before the wait loop
            // starts.
            _exitEvent = new ManualResetEvent(true);

            // Prepare a proper number of max pool size for database connection pool
            var connStrBuilder = new SqlConnectionStringBuilder(getDbConnectionString());
            var settings = Config.GetConnectionPoolSettings("CmdProcessor");
            connStrBuilder.MaxPoolSize = settings.Item1;
            connStrBuilder.MinPoolSize = settings.Item2;
            connStrBuilder.ConnectRetryCount = settings.Item3;
            connStrBuilder.ConnectRetryInterval = settings.Item4;
            // The connect timeout is the retry count times the retry interval; for example, 3
            // retries at 10 seconds give 30 seconds.
            connStrBuilder.ConnectTimeout = connStrBuilder.ConnectRetryCount * connStrBuilder.ConnectRetryInterval;
            _logger.DebugFormat("__CmdProcessorMain__: Main: Create new SqlConnectionStringBuilder, MaxPoolSize={0}, MinPoolSize={1}, ConnectRetryCount={2}, ConnectRetryInterval={3}, ConnectTimeout={4}",
                connStrBuilder.MaxPoolSize.ToString(), connStrBuilder.MinPoolSize.ToString(), connStrBuilder.ConnectRetryCount.ToString(), connStrBuilder.ConnectRetryInterval.ToString(), connStrBuilder.ConnectTimeout.ToString());                       
            // A copy with the password masked is what gets logged; the connection string actually
            // used keeps the password.
            var logConnStrBuilder = new SqlConnectionStringBuilder(connStrBuilder.ConnectionString);
            if (!string.IsNullOrEmpty(logConnStrBuilder.Password))
            {
                logConnStrBuilder.Password = "******";
            }
            _logger.InfoFormat("__CmdProcessorMain__: Main: DB connection string={0}", logConnStrBuilder.ConnectionString);                       

            // Load database utility functions.
            CmdProcessorDatabaseUtility dbUtility = new CmdProcessorDatabaseUtility(connStrBuilder.ConnectionString);
            
            // Reset database (clean all jobs) to ensure only jobs in current session.
            dbUtility.ResetDatabase();

            // Load timeout setting from system configuration
            int conosleTimeout = 30;
            string installPath = string.Empty;
            string loopBackIP = string.Empty;
            // The timeout read here becomes CmdProcessor's default job timeout; without a valid
            // setting it is 30.
            loadSystemConfig(ref conosleTimeout, ref installPath, ref loopBackIP);

            // Setup temp folder under exports folder.
            setupTempFolder(installPath);
            
            //Initial Loop back address for PHP files
            InitLoopBackAddressForPHP(installPath, loopBackIP);

            //Get Timezone without cached information
            TimeZoneMonitor.Instance.Start();
            // Constructing CmdProcessor changes the thread pool limits and starts its cleaner
            // thread. It comes after the database reset, so the reset cannot clear jobs created in
            // this session.
            _processor = new CmdProcessor(connStrBuilder.ConnectionString, conosleTimeout);
            _cdtHandler = new CmdHandler_CDT();
            _IPChandler = new IPCResponseHandler(OnIPCMessage);            
            // The IPC server opens last, so every object OnIPCMessage uses already exists when the
            // first request arrives.
            _ipcServer = new CmdProcessorIPCServer(_IPChandler);
            _exitEvent.Reset();

            // Polls in 500 ms slices until action 2301 sets the event; the loop body is empty.
            do
            {

            } while (!(_exitEvent.WaitOne(500, false)));
            // Stop waits at most 3 seconds for the cleaner thread; jobs still running on the
            // thread pool are not waited for.
            _processor.Stop();
            // Ends the monitor's message loop so its foreground thread no longer keeps the process
            // alive.
            TimeZoneMonitor.Instance.Stop();
            _logger.Info("CmdProcessor.NET.exe end");
        }

        #endregion

        public CmdProcessorMain()
        {
        }
    }
}
