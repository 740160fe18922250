/*
 * Runs the log processor service. It configures logging and opens the batch and non-batch message
 * queues described by LogMeta.5.5.xml. It then waits for the database and pushes XML, registry and
 * INI settings into database tables before any log is read. Next it starts the job engine, a
 * post-install thread, a status-log reader thread and asynchronous receives on each non-batch
 * queue, then blocks in the batch reader, whose messages go to a bulk-insert dispatcher. One
 * connection pool is shared by every helper, and the static exitEvent is handed to the IPC handler
 * and the readers; when the batch reader returns, Main stops monitors and detaches handlers.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Messaging;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.CriticalThreatEngine;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.TMCM.Utilities;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.LogProcessor.OfflineBatch;
using AlmeZo.CALLEDOR.JobEngine;
using AlmeZo.CALLEDOR.LogProcessor.PerfMeasurement;
using log4net.Config;

namespace AlmeZo.CALLEDOR.LogProcessor
{
	/// <summary>
	/// Holds the process-wide static state (the exit event and the DLP file watcher) and the
	/// startup, sync and shutdown steps that Main runs in a fixed order; every database helper
	/// draws its connections from the one pool Main obtains.
	/// </summary>
	class Program
	{
		private const int CSIDL_COMMON_STARTMENU = 0x0017;
		/// <summary>
		/// Log metadata file passed to the queue info, the non-batch handler setup, the status-log
		/// reader and the insert dispatcher, so all of them read the same queue and log-type
		/// definitions.
		/// </summary>
		private const string LOG_META_FILE_PATH = "LogMeta.5.5.xml";
		/// <summary>
		/// Relative folder handed to the Critical Threat Engine at startup, resolved against the
		/// process working directory.
		/// </summary>
		private const string CRITICAL_THREAT_PATTERN_PATHNAME = ".\\ProductData\\CriticalThreat\\Pattern";

		[DllImport("shell32.dll")]
		static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

		/// <summary>
		/// Reads one key from an INI-style file into the supplied buffer; used to pull the server
		/// ID from ofcserver.ini.
		/// </summary>
		[DllImport("kernel32")]
		static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

		/// <summary>
		/// Set only after the first DLP sync succeeds; the static field keeps the watcher reachable
		/// so it goes on raising change events for the life of the process.
		/// </summary>
		private static FileSystemWatcher m_fswDlpClcWatcher = null;

		// Signal to exit the application
		static ManualResetEvent exitEvent;

		/// <summary>
		/// try to connect to the database until timeout
		/// </summary>
		/// <param name="connPool">the database connection pool</param>
		static private void TryConnectDatabase(TmConnectionPool connPool)
		{
			// The loop pre-increments dummyTime and stops when it reaches 10, so at most 9
			// attempts run (dummyTime 1 through 9), with a 5 s sleep after each failure, about 45
			// s in total before giving up.
			int interval = 5000;    // unit: ms, 5s
			int tryTimes = 10;      // max times
			int dummyTime = 0;      // dummy counter

			while (++dummyTime < tryTimes)
			{
				try
				{
					// Getting a connection and disposing it right away is the whole probe; the
					// first success returns at once.
					using (IAutoConn autoConn = connPool.GetConnection())
					{
						// connect to database successfully
						return;
					}
				}
				catch (Exception ex)
				{
					Logger.Instance.Debug(string.Format("Try to connect to database : {0}", dummyTime), ex);
					Thread.Sleep(interval);
					continue;
				}
			}

			// connect to database is failed
			Logger.Instance.Debug(string.Format("Connect to database is failed, throw a exception to stop LogProcessor.exe !"));
			// Main calls this before any other database use, so throwing here aborts startup
			// through Main's outer catch, which logs it as fatal.
			throw new ApplicationException("Connect to database is failed, throw a exception to stop LogProcessor.exe !");
		}

		/// <summary>
		/// Schedules the BIFConnect job on the already started job engine, using start time, repeat
		/// interval, URL and enable flag from the system configuration. The job method is named by
		/// string and gets the pool, URL and enable flag as its arguments in that order. A missing
		/// or non-numeric interval makes int.Parse throw; that and any other failure is logged at
		/// debug level only, so startup goes on without the job.
		/// </summary>
		static private void CreateBIFScheduleTask(TmConnectionPool connPool, CALLEDORJobEngine jobEngine)
		{
			try
			{
				SystemConfigurationXmlWrapper sysConfig = new SystemConfigurationXmlWrapper(true);

				string BIFConnectEnable = sysConfig.GetValueByParameterName("m_BIFConnectEnable");
				Logger.Instance.InfoFormat("m_BIFConnectEnable: {0}", BIFConnectEnable);

				string startTime = sysConfig.GetValueByParameterName("m_BIFConnectStartTime");
				string repeatIntervalInDays = sysConfig.GetValueByParameterName("m_BIFConnectRepeatIntervalInDays");
				string BIFConnectURL = sysConfig.GetValueByParameterName("m_BIFConnectURL");

				Logger.Instance.InfoFormat("StartTime({0}), repeatIntervalInDays({1}), bIFConnectURL({2})", startTime, repeatIntervalInDays, BIFConnectURL);

				jobEngine.JobInfo.RepeatAt(startTime, int.Parse(repeatIntervalInDays), "BIFConnect", "AlmeZo.CALLEDOR.LogProcessor.ScheduleJobs::BIFConnect.Send", new object[] { connPool, BIFConnectURL, BIFConnectEnable })
					.ScheduleRun();

				Logger.Instance.Info("BIFConnect schedule job started...");
			}
			catch (Exception e)
			{
				Logger.Instance.DebugFormat("Failed to create BIFConnect schedule task: {0}", e.Message);
			}
		}

		#region BackgroundRelatedFunctions
		/// <summary>
		/// Thread body for the post-install step started from Main; every exception is caught and
		/// logged, because an exception escaping a thread in .NET would terminate the whole
		/// process.
		/// </summary>
		public static void PostInstallThread()
		{
			try
			{
				PostInstallation.RunMain();
			}
			catch (Exception e)
			{
				Logger.Instance.ErrorFormat("[PostInstallThread]:Execute failed: {0}", e.ToString());
			}
		}

		/// <summary>
		/// Runs the delayed post-installation command: it reads its config, asks whether it needs
		/// to run, and only on _Successed_AndRun launches it with delay, passing exitEvent along. A
		/// missing config file is logged as info and other read errors as errors; exceptions are
		/// logged with their stack trace and not rethrown.
		/// </summary>
		public static void ThreadOnTimeJob()
		{
			PostInstallation60 postInst = new PostInstallation60();
			try
			{
				RetCode retCode = postInst.ReadConfig();
				if (retCode == RetCode._Successed)
				{
					retCode = postInst.NeedToRun();
					if (retCode == RetCode._Successed_AndRun)
					{
						Logger.Instance.Info("[ThreadOnTimeJob]: Launch PostInstallation with delay time...");
						retCode = postInst.LaunchCmd(true, exitEvent);
						// Zero in m_iCmdRetCode is treated as normal completion whatever retCode
						// holds; any other value is logged as an error together with retCode.
						if (postInst.m_iCmdRetCode == 0)
						{
							Logger.Instance.InfoFormat("[ThreadOnTimeJob]:PostInstallation ends normally ({0})", retCode);
						}
						else
						{
							Logger.Instance.ErrorFormat("[ThreadOnTimeJob]:PostInstallation ends with error code (m_iCmdRetCode={0}, retCode={1})",
															postInst.m_iCmdRetCode, retCode);
						}
					}
					else
					{
						Logger.Instance.InfoFormat("[ThreadOnTimeJob]: Read config file successfully, and postInst.NeedToRun() = ({0})", retCode);
					}
				}
				else if (retCode == RetCode._ConfigFileNotExist)
				{
					Logger.Instance.InfoFormat("[ThreadOnTimeJob]: PostInstallation.xml does not exist");
				}
				else
				{
					Logger.Instance.ErrorFormat("[ThreadOnTimeJob]:Read PostInstallation.xml with error code ({0})", retCode);
				}
			}
			catch (Exception e)
			{
				Logger.Instance.ErrorFormat("[ThreadOnTimeJob]:Execute OneTimeJob failed: {0}", e.Message);
				Logger.Instance.Error(e.StackTrace);
			}
		}

		/// <summary>
		/// Callback handed to the Critical Threat Engine so its messages reach the process log at
		/// the matching level; a level other than the five tested here is dropped silently.
		/// </summary>
		public static void CTE_DebugLog(LogLevel level, string content)
		{
			if (level == LogLevel.FATAL)
				Logger.Instance.Fatal(content);
			else if (level == LogLevel.ERROR)
				Logger.Instance.Error(content);
			else if (level == LogLevel.WARN)
				Logger.Instance.Warn(content);
			else if (level == LogLevel.INFO)
				Logger.Instance.Info(content);
			else if (level == LogLevel.DEBUG)
				Logger.Instance.Debug(content);
		}
		#endregion

		/// <summary>
		/// Reads the install home directory from the machine registry, defaulting to an empty
		/// string when the value is absent; Main appends \DebugLog\RegLog to it for the log
		/// recorder folder.
		/// </summary>
		private static string GetCalledorHomeDirectory()
		{
			return Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\AlmeZo\\TVCS", "HomeDirectory", string.Empty).ToString();
		}

		/// <summary>
		/// Fills dict with the SQL Server error numbers listed in a semicolon-separated string,
		/// using the keys as a set (the value is always 1). A null string or null dictionary leaves
		/// it untouched; unparsable entries, zero and duplicates are skipped. Example: "1205;
		/// 2627;;1205;0;abc" splits into six parts, int.TryParse accepts " 2627" because
		/// surrounding spaces are allowed, and the keys end up as 1205 and 2627.
		/// </summary>
		static private void ParseErrorNumberList(ref Dictionary<int, int> dict, string strNumList)
		{
			if ((null == strNumList) || (null == dict))
			{
				return;
			}
			strNumList = strNumList.Trim();
			Logger.Instance.InfoFormat("m_strSqlServerErrorNumberList=[{0}]", strNumList);
			string[] elements = strNumList.Split(';');
			for (int i = 0; i < elements.Length; i++)
			{
				int x = 0;
				if (int.TryParse(elements[i], out x))
				{
					if ((0 != x) && (!dict.ContainsKey(x)))
					{
						dict.Add(x, 1);
					}
				}
			}
		}

		/// <summary>
		/// Startup order matters: log4net is configured first so every later step can log, and
		/// queues are opened before anything is attached to them. The database is probed before the
		/// first real connection, and reference data is written before the job engine and readers
		/// start. Non-batch handlers are registered before BeginReceive. Shutdown steps run only
		/// after the batch reader returns.
		/// </summary>
		static void Main(string[] args)
		{
			string strConfigFilepath = "LogProcessor.exe.config";

			try
			{
				// ConfigureAndWatch also reloads the log4net settings whenever the config file
				// changes, so log levels can change without a restart.
				XmlConfigurator.ConfigureAndWatch(new FileInfo(strConfigFilepath));

				exitEvent = new ManualResetEvent(true);

				// The registry default is 1, so permissions are reset unless the value is present
				// and 0; a non-numeric value makes Int32.Parse throw and ends startup.
				bool forceResetMSMQPermissions = (Int32.Parse(CALLEDORRegistry.GetValue("\\Package\\CALLEDOR", "ForceResetMSMQPermissions", 1).ToString()) != 0);
				Logger.Instance.DebugFormat("Log Setting. forceResetMSMQPermissions = {0} ", forceResetMSMQPermissions);

				CALLEDORQueueInfo logQueueInfo = new CALLEDORQueueInfo(LOG_META_FILE_PATH);

				/* Open batch queues */
				foreach (CALLEDORQueue batchLogQueue in logQueueInfo.BatchQueues)
				{
					// All queues, batch and non-batch, are opened with the same permission-reset
					// flag.
					batchLogQueue.Open(forceResetMSMQPermissions);
				}

				/* Open nonbatch queues */
				foreach (CALLEDORQueue nonBatchLogQueue in logQueueInfo.NonBatchQueues)
				{
					nonBatchLogQueue.Open(forceResetMSMQPermissions);
				}

				// Set the protocols allowed for https
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;


				/* Get the connection pool */
				TmConnectionPool connPool = ConnectionPoolSingleton.Instance().ConnPool;
				// Every helper below depends on this singleton pool, so startup stops here when it
				// is missing.
				if (null == connPool)
				{
					Logger.Instance.Fatal("LogProcessor shutdown unexpectedly : connPool is null.");
					throw new ApplicationException("LogProcessor shutdown unexpectedly : connPool is null!");
				}

				// Blocks for up to about 45 s waiting for the database and throws if it never
				// answers.
				TryConnectDatabase(connPool);

				// Detect the language used on SQL server
				using (IAutoConn autoConn = connPool.GetConnection())
				{
					// Language detection needs a live connection and runs once, before any table
					// sync.
					SQLInfo.DetectSQLLan(autoConn.SqlConn);
				}

				// Add record used in performance counter
				ConnectionPoolCounter connPoolCounter = new ConnectionPoolCounter();
				// The counters are attached after the probe and the language detection, so those
				// first connections are not counted.
				connPool.OnConnectionAcquired += new TmConnectionPool.PoolEventHandler(connPoolCounter.OnConnectionAcquired);
				connPool.OnConnectionReleased += new TmConnectionPool.PoolEventHandler(connPoolCounter.OnConnectionReleased);

				// Update IdMapping and StringTable xml to database
				PutIdMappingStringTableXmlToDB(connPool);
				// Update SystemConfig Table
				SystemConfigTable.Init(connPool, "SystemConfiguration.xml");
				// Update SystemConfig Table by LogProcessor.xml
				PutSystemConfigurationXmlToDB(connPool);
				// update SystemConfig Table UTCTimeOffset
				SystemConfigTable.UpdateUTCTimeOffsetInSystemConfigure();
				// Update ProductInfos table
				PutProductInfosXmlToDB(connPool);
				// Copy SD_EnableRetry/SD_RetryTimes/SD_RetryPeriod from SystemConfiguration.xml.
				// If value from registry is invalid, set it to default value.
				SyncActiveUpdateDownloadSettings(connPool);
				// Update auto inventory one time job setting
				InventoryViewOneTimeJob.SetConnectionPool(connPool);
				InventoryViewOneTimeJob.CleanInventoryViewSetting();
				// Check which AD table is in use
				CheckADSyncABTable(connPool);
				// Update MenuList table
				PutMenuListXmlToDB(connPool);

				//Check whether there has cascading folder
				GetCascadingFolderBack(connPool);
				// Update LocalOSCEGuid in SystemConfiguration table
				PutLocalOSCEGuidToDB(connPool);
				//Update DLP Clc information from Dlpclc.xml
				PutDlpClcXmlToDB(connPool);

				// Pre-fetch 'GUID' for Factory:
				initCMGuidForBatchFactory(connPool);

				// Initialize the Critical Threat Engine with its pattern folder
				CriticalThreatEngine.CTE_ErrorCode cte_EC = CriticalThreatEngine.Initial(CRITICAL_THREAT_PATTERN_PATHNAME, CTE_DebugLog);
				// Status text is looked up by the name of the engine's error code in the
				// CriticalThreatEngineStatus table; a missing entry yields an empty string and a
				// warning.
				string result = getStringFromStringTable(cte_EC.ToString(), "CriticalThreatEngineStatus");

				// True exactly when the engine returned SUCCESS; it picks the log level below and
				// whether the command-tracking record counts a success or a failure.
				bool bLPNeedRestart = (cte_EC == CriticalThreatEngine.CTE_ErrorCode.SUCCESS);

				if (bLPNeedRestart)
					Logger.Instance.InfoFormat("Initiate Critical Threat Engine: {0} ", cte_EC.ToString());
				else
					Logger.Instance.ErrorFormat("Initiate Critical Threat Engine: {0} ", cte_EC.ToString());

				// Records the engine result as command-tracking message 9701 with no parameters;
				// errors inside are only logged, so startup continues.
				writeCommandTrackingToDB(connPool, 9701, string.Empty, result, bLPNeedRestart);

				// new: JobEngine
				CALLEDORJobEngine jobEngine = new CALLEDORJobEngine(
					CALLEDORJobEngine.ScheduleJobSetting,
					connPool,
					typeof(Throttle).Assembly, // the job classes (OfflineBatch) are in Security.dll in this build
					Logger.Instance);

				// Started before CreateBIFScheduleTask, which schedules its job on this running
				// engine.
				jobEngine.Start();

				// BIF schedule task
				CreateBIFScheduleTask(connPool, jobEngine);

				// Add TMIPS support for LP
				TMUFEWrapper.InitTMUFE();

				// Set the batch and non-batch queues to queueguard
				Throttle.SetQueues(logQueueInfo.BatchQueues, logQueueInfo.NonBatchQueues);
				// Registry value with default 100000, applied after the queues are handed to
				// Throttle; a non-numeric value makes Int32.Parse throw and ends startup.
				int throttleLimit = Int32.Parse(CALLEDORRegistry.GetValue("\\Package\\CALLEDOR\\LogProcessor", "OfflineBatchThrottleLimit", 100000).ToString());
				Logger.Instance.DebugFormat("Log Setting. throttleLimit = {0} ", throttleLimit);
				Throttle.SetThrottleLimit(throttleLimit);

				ADSyncScheduler.SetConnectionPool(connPool);
				ADSyncScheduler.AutoAddADSettings();
				ADCircleFinder.SetConnectionPool(connPool);
				DLPNotification.SetConnectionPool(connPool);
				DDINotification.SetConnectionPool(connPool);
				DDEINotification.SetConnectionPool(connPool);
				TMIARetriver.SetConnectionPool(connPool);
				DeploySuspiciousObject.SetConnectionPool(connPool);
				Tag3rdPartyInformation.SetConnectionPool(connPool);
				ThreatIntelligenceInfo.SetConnectionPool(connPool);
				DefaultImportantFilterLabels.SetConnectionPool(connPool);
				/* Set the message handlers of Non-Batch Queues */
				MQMessageHandlerFactory factory = new MQMessageHandlerFactory(new NullMQMsgHandler());
				// The factory is built around a NullMQMsgHandler, then gets one handler per
				// non-batch log type, keyed by label.
				createNonBatchQueueHandlers(factory);

				MQOneByOneDispatcher singleMsgDispatcher = new MQOneByOneDispatcher(factory, connPool);

				foreach (CALLEDORQueue nonBatchLogQueue in logQueueInfo.NonBatchQueues)
				{
					// Two handlers per queue: the dispatcher processes each message and a dequeue
					// counter records it. BeginReceive is called only after both are attached, so
					// the first completed receive reaches them.
					nonBatchLogQueue.MessageQueue.ReceiveCompleted += new ReceiveCompletedEventHandler(singleMsgDispatcher.OnMessageReceived);
					nonBatchLogQueue.MessageQueue.ReceiveCompleted += new ReceiveCompletedEventHandler(new LogDequeueCounter(nonBatchLogQueue.QueueName).OnLogDequeued);
					nonBatchLogQueue.MessageQueue.BeginReceive();
				}

				/* Create Thread for IPC */
				IPCMessageHandler ipcMessageHandler = new IPCMessageHandler(exitEvent, connPool);

				/* Set Batch Queue ring(Queue of Queues) sharing. */
				foreach (CALLEDORQueue batchLogQueue in logQueueInfo.BatchQueues)
				{
					// Batch queues get counters only; their messages are read by the batch readers
					// below, not through ReceiveCompleted.
					batchLogQueue.OnBatchRead += new BatchEventHandler(new LogDequeueCounter(batchLogQueue.QueueName).OnBatchLogDequeued);
					batchLogQueue.OnBatchProcessed += new BatchProcessedEventHandler(new LogProcessCounter(batchLogQueue.QueueName).OnBatchLogProcessed);
				}

				/* Get batch and non batch setting */
				// Add support for the ability to perform one time startup tasks
				// Crate thread to run tasks
				Thread thOneTimeJob = new Thread(new ThreadStart(PostInstallThread));
				// Post-install work runs on its own thread so startup is not held up; at shutdown
				// Main waits at most 5 s for it.
				thOneTimeJob.Start();

				TimeZoneMonitor.Instance.Start();

				// Reader tuning comes from the registry with defaults of a 500 ms interval, 4000
				// logs per read, 30 and 10 as max and min threads, and 10 batch-read threads; a
				// non-numeric value makes Int32.Parse throw and ends startup.
				int batchReadIntervalMs = Int32.Parse(CALLEDORRegistry.GetValue("\\Package\\CALLEDOR\\LogProcessor", "BatchReadIntervalMs", 500).ToString());
				int batchReadMaxLogs = Int32.Parse(CALLEDORRegistry.GetValue("\\Package\\CALLEDOR\\LogProcessor", "BatchReadMaxLogs", 4000).ToString());
				int maxThreadCount = Int32.Parse(CALLEDORRegistry.GetValue("\\Package\\CALLEDOR\\LogProcessor", "MaxThreadCount", 30).ToString());
				int minThreadCount = Int32.Parse(CALLEDORRegistry.GetValue("\\Package\\CALLEDOR\\LogProcessor", "MinThreadCount", 10).ToString());
				int batchReadThreadLimits = Int32.Parse(CALLEDORRegistry.GetValue("\\Package\\CALLEDOR\\LogProcessor", "BatchReadThreadLimits", 10).ToString());

				Logger.Instance.DebugFormat("Log Setting. BatchReadIntervalMs = {0} ", batchReadIntervalMs);
				Logger.Instance.DebugFormat("Log Setting. batchReadMaxLogs = {0} ", batchReadMaxLogs);

				// Read the recorder settings from the xml file
				SystemConfigurationXmlWrapper sysConfig = new SystemConfigurationXmlWrapper();
				sysConfig.LoadFromFile("");

				LogRecorderSetting recordSetting = new LogRecorderSetting();
				recordSetting.BlukInsertBatchSizeInMb = sysConfig.GetUInt32ByParameterName("m_iRegLog_BlukInsert_BatchSize_SizeInMB");
				recordSetting.MemSizeThresholdInMb = sysConfig.GetUInt32ByParameterName("m_iRegLog_MemBuf_FlushThreshold_SizeInMB");
				recordSetting.TimeoutInSec = sysConfig.GetUInt32ByParameterName("m_iRegLog_MemBuf_FlushThreshold_TimeoutInSec");
				recordSetting.DbFolder = GetCalledorHomeDirectory() + @"\DebugLog\RegLog";
				// Only the value 1 enables the recorder; 0 or any other number leaves it off.
				recordSetting.Enabled = ((1 == sysConfig.GetUInt32ByParameterName("m_iRegLog_Enable")) ? true : false);
				// Read/parse Sql Server error iteration settings:
				string strSqlServerErrorList = sysConfig.GetValueByParameterName("m_strSqlServerErrorNumberList");
				UInt32 retryIntervalInSec = sysConfig.GetUInt32ByParameterName("m_iSqlServerErrorRetryIntervalInSec");
				UInt32 advancedDbErrorHandling = sysConfig.GetUInt32ByParameterName("m_bEnableAdvancedDbErrorHandlingWhenInsertingLog");
				Dictionary<int, int> sqlServerErrorNumberList = new Dictionary<int, int>();
				ParseErrorNumberList(ref sqlServerErrorNumberList, strSqlServerErrorList);

				/* create thread for retrieving status log */
				Thread thStatusLogReader = new Thread(new ThreadStart(new MQStatusLogBatchReader(new TimeSpan(0, 0, 0, 0, batchReadIntervalMs), batchReadMaxLogs, logQueueInfo.BatchQueues, exitEvent, connPool, LOG_META_FILE_PATH)
				{
					sqlServerErrorList = sqlServerErrorNumberList,
					RetryIntervalInSec = (int)retryIntervalInSec,
					EnableAdvancedDbErrorHandlingWhenInsertingLog = (advancedDbErrorHandling == 1 ? true : false)
				}.Run));
				// Status logs are read on their own thread with the same interval, batch size and
				// SQL error settings as the main batch reader, sharing the batch queues and
				// exitEvent.
				thStatusLogReader.Start();

				// Both readers get the same error-number dictionary instance, so they share one
				// set of SQL error numbers.
				MQBatchReader BatchLogReader = new MQBatchReader(new TimeSpan(0, 0, 0, 0, batchReadIntervalMs), batchReadMaxLogs, logQueueInfo.BatchQueues,
					maxThreadCount, minThreadCount, batchReadThreadLimits)
				{
					sqlServerErrorList = sqlServerErrorNumberList,
					RetryIntervalInSec = (int)retryIntervalInSec,
					EnableAdvancedDbErrorHandlingWhenInsertingLog = (advancedDbErrorHandling == 1 ? true : false)
				};

				BatchInsertDispatcher sqlInsertDispatcher = new BatchInsertDispatcher(connPool, LOG_META_FILE_PATH, recordSetting);
				// The bulk timeout falls back to Int32.MaxValue seconds when the registry value is
				// absent.
				sqlInsertDispatcher.BulkTimeoutSec = (int)CALLEDORRegistry.GetValue("\\Package\\CALLEDOR\\LogProcessor", "BulkTimeoutSec", Int32.MaxValue);

				BatchLogReader.MessageReceiveHandler += new MessageReceiveHandler(sqlInsertDispatcher.OnMessageReceived);
				// The main thread blocks here; everything after this line is shutdown and runs
				// once the reader returns.
				BatchLogReader.StartAndWaitforExit(exitEvent);

				// == exit ==
				TimeZoneMonitor.Instance.Stop();
				// stop jobengine
				jobEngine.Stop();

				// wait for thOneTimeJob is ended (max waiting time = 5 seconds)
				if (thOneTimeJob.Join(5 * 1000))
					Logger.Instance.Info("[thOneTimeJob]:thPostInstall thread is ended normally");
				else
				{
					thOneTimeJob.Abort();
					Logger.Instance.Error("[thOneTimeJob]:thPostInstall thread is ended abnormally");
				}

				// Removing with a freshly built delegate works because delegates compare equal by
				// target and method, so this detaches the handler added before the reader started.
				BatchLogReader.MessageReceiveHandler -= new MessageReceiveHandler(sqlInsertDispatcher.OnMessageReceived);

				/* Release message handlers */
				foreach (CALLEDORQueue nonBatchLogQueue in logQueueInfo.NonBatchQueues)
				{
					// Detaches the dispatcher from each non-batch queue, matching the subscription
					// made before BeginReceive.
					nonBatchLogQueue.MessageQueue.ReceiveCompleted -= new ReceiveCompletedEventHandler(singleMsgDispatcher.OnMessageReceived);
				}

				// Paired with InitTMUFE during startup and run as the last shutdown step.
				TMUFEWrapper.UninitTMUFE();
			}
			catch (Exception e)
			{
				// Any exception from startup or shutdown ends here; it is logged as fatal and Main
				// returns.
				Logger.Instance.Fatal("LogProcessor shutdown unexpectedly.", e);
			}
			catch
			{
				Logger.Instance.Fatal("LogProcessor shutdown unexpectedly by un-managed exception.");
			}
		}

		/// <summary>
		/// Restores the cascading folder node when it is missing, unless menu ID 6060 is in the
		/// hide list. It checks whether any tb_TreeNode row joins a Type=3 system node. If none
		/// does, it inserts a folder node for each Type=3 node, with the Type=1 node as parent
		/// (NULL if none exists) and a name from the string table. It then recounts the tree,
		/// grants permission 31 on those nodes to every Type=1 account that lacks a relation, and
		/// rebuilds the entity path table. Failures are logged and startup continues.
		/// </summary>
		private static void GetCascadingFolderBack(TmConnectionPool connPool)
		{
			Logger.Instance.DebugFormat("{0}: Enter Function", "GetCascadingFolderBack");

			try
			{
				SystemConfigurationXmlWrapper sysConfig = new SystemConfigurationXmlWrapper(true);

				string strMenuIdHideList = sysConfig.GetValueByParameterName("m_MenuIdHideList");
				// Split drops empty entries, so "6060;;12" gives "6060" and "12"; a null or empty
				// setting leaves the list null and the restore check still runs.
				IList<string> MenuHideList = string.IsNullOrEmpty(strMenuIdHideList) ? null : strMenuIdHideList.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

				if (MenuHideList == null || !MenuHideList.Contains("6060"))
				{
					bool needGetBack = false;
					string Query = "SELECT TOP 1 * FROM tb_TreeNode AS TN WITH (NOLOCK) INNER JOIN tb_SystemNode AS SN ON SN.Type=3 AND SN.Guid= TN.Guid";
					string strCascading = getStringFromStringTable("ID_CASCADING_FOLDER_NAME", "UiString");

					using (IAutoConn autoConn = connPool.GetConnection())
					{
						using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(Query, autoConn.SqlConn))
						using (System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader())
						{
							// No joined row means no tree node exists for any Type=3 system node,
							// which triggers the restore below.
							if (!reader.HasRows)
							{
								needGetBack = true;
							}
						}

						if (needGetBack)
						{
							Query = @"INSERT INTO tb_TreeNode (
															[Guid], 
															[ParentGuid], 
															[Type], 
															[ProductType], 
															[DisplayName], 
															[IconName], 
															[LastUpdateTime], 
															[PolicyGuid], 
															[PolicyLock], 
															[OriginalPolicyGuid]) 
														SELECT 
															SN.Guid,
															SN2.Guid as ParentGuid,
															'1', NULL, @Cascading, N'Folder.gif', NULL, NULL, NULL, NULL
															FROM tb_SystemNode AS SN WITH(NOLOCK)
															LEFT JOIN tb_SystemNode AS SN2 ON SN2.Type = 1 
															WHERE SN.Type=3";
							using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(Query, autoConn.SqlConn))
							{
								cmd.CommandType = System.Data.CommandType.Text;
								cmd.CommandTimeout = 120;
								// The folder name goes in as a parameter; it is the localized
								// string, or empty when the string table lacks it.
								cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Cascading", strCascading));
								cmd.ExecuteNonQuery();
							}

							using (var cmd = new System.Data.SqlClient.SqlCommand("sp_aclRecountTree", autoConn.SqlConn))
							{
								cmd.CommandType = System.Data.CommandType.StoredProcedure;
								cmd.CommandTimeout = 120;
								cmd.ExecuteNonQuery();
							}

							// The NOT EXISTS filter skips accounts already related to a Type=3
							// node, so running this again adds no duplicate relations.
							Query = @"INSERT INTO tb_AccountResourceRelation  (AccountGuid, ResourceGuid, Permission)
								SELECT A.Guid as AccountGuid ,SN.Guid as ResourceGuid,31 as Permission
									FROM tb_SystemNode AS SN WITH(NOLOCK)
									CROSS APPLY 
									(
										SELECT * FROM tb_Account WHERE Type =1 
									) A
								WHERE SN.Type = 3 AND NOT EXISTS (SELECT * FROM tb_AccountResourceRelation AS ARR WITH (NOLOCK)WHERE ARR.AccountGuid = A.Guid AND ARR.ResourceGuid = SN.Guid)";
							using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(Query, autoConn.SqlConn))
							{
								cmd.CommandType = System.Data.CommandType.Text;
								cmd.CommandTimeout = 120;
								cmd.ExecuteNonQuery();
							}

							using (var cmd = new System.Data.SqlClient.SqlCommand("sp_InitEntityPathTable", autoConn.SqlConn))
							{
								cmd.CommandType = System.Data.CommandType.StoredProcedure;
								cmd.CommandTimeout = 120;
								cmd.ExecuteNonQuery();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.ErrorFormat("{0}: Failed, Error Messgae ={1} Function", "GetCascadingFolderBack", ex.ToString());
			}

			Logger.Instance.DebugFormat("{0}: Leave Function", "GetCascadingFolderBack");
		}



		/// <summary>
		/// Looks up a localized display string: the language comes from m_strTMS_Language in the
		/// system configuration, then StringTable.xml is loaded for that language and searched
		/// under product SLF_PRODUCT_TVCS in the given table. A missing entry is logged as a
		/// warning and returns an empty string instead of null.
		/// </summary>
		static private string getStringFromStringTable(string stringID, string strTableName)
		{
			string result = null;
			SystemConfigurationXmlWrapper scw = new SystemConfigurationXmlWrapper(true);
			string DBLanguage = scw.GetValueByParameterName("m_strTMS_Language");
			scw.ClearResource();  //Release the resource the resource occupy during get language 

			AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.StringTableXmlWrapper objStringTable = new AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.StringTableXmlWrapper(DBLanguage);
			objStringTable.LoadFromFile("StringTable.xml");
			result = objStringTable.GetDisplayNameByID(stringID, "SLF_PRODUCT_TVCS", strTableName);
			if (null == result)
			{
				Logger.Instance.WarnFormat("Cannot get the string {0} in table {1} in {2}", stringID, objStringTable, "StringTable.xml");
				result = String.Empty;
			}

			objStringTable.ClearResource();
			return result;
		}

		/// <summary>
		/// Writes one command-tracking record and one item record for a local event. The receiver
		/// is SYS_SystemID from the first row of tb_SystemInfo, or empty when there is no row; the
		/// user access ID is always empty. Both records share a freshly generated command GUID, and
		/// success picks totals of 1 and 0 (or 0 and 1) and the matching item status. Errors are
		/// logged and not rethrown.
		/// </summary>
		static private void writeCommandTrackingToDB(TmConnectionPool connPool, int messageID, string strParameters, string description, bool success)
		{
			string receiverID = string.Empty, userAccessID = string.Empty;
			try
			{
				using (IAutoConn autoConn = connPool.GetConnection())
				{
					using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT SYS_SystemID FROM tb_SystemInfo WITH(NOLOCK)", autoConn.SqlConn))
					{
						cmd.CommandType = System.Data.CommandType.Text;
						System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
						if (reader.Read())
						{
							receiverID = reader.GetSqlValue(0).ToString();
						}

						reader.Close();
						reader = null;
					}

					string messageGuid = Guid.NewGuid().ToString();
					using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_CreateCommandTracking", autoConn.SqlConn))
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						cmd.Parameters.Add("@cmdid", System.Data.SqlDbType.Char, 36).Value = messageGuid;
						cmd.Parameters.Add("@CT_TargetGroup", System.Data.SqlDbType.Int).Value = 1;
						cmd.Parameters.Add("@CT_ReceiverID", System.Data.SqlDbType.Char, 36).Value = receiverID;
						cmd.Parameters.Add("@CT_UserAccessID", System.Data.SqlDbType.NVarChar, 33).Value = userAccessID;
						cmd.Parameters.Add("@CT_MessageID", System.Data.SqlDbType.Int).Value = messageID;
						cmd.Parameters.Add("@CT_TotalCommandItems", System.Data.SqlDbType.Int).Value = 1;
						// Size -1 makes the parameter nvarchar(max), so long descriptions are not
						// truncated.
						cmd.Parameters.Add("@CT_ErrorDescription", System.Data.SqlDbType.NVarChar, -1).Value = description;
						cmd.Parameters.Add("@CT_Location", System.Data.SqlDbType.NVarChar, 254).Value = System.DBNull.Value;
						cmd.Parameters.Add("@CT_Parameters", System.Data.SqlDbType.NVarChar, 1024).Value = strParameters;
						cmd.Parameters.Add("@CT_CommandData", System.Data.SqlDbType.Image).Value = System.DBNull.Value;
						if (success)
						{
							cmd.Parameters.Add("@CT_TotalSuccess", System.Data.SqlDbType.Int).Value = 1;
							cmd.Parameters.Add("@CT_TotalFailure", System.Data.SqlDbType.Int).Value = 0;
						}
						else
						{
							cmd.Parameters.Add("@CT_TotalSuccess", System.Data.SqlDbType.Int).Value = 0;
							cmd.Parameters.Add("@CT_TotalFailure", System.Data.SqlDbType.Int).Value = 1;
						}
						cmd.ExecuteNonQuery();
					}

					using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_CreateCommandItemTracking", autoConn.SqlConn))
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						// Reuses messageGuid so this item links to the command record created just
						// above.
						cmd.Parameters.Add("@cmdid", System.Data.SqlDbType.Char, 36).Value = messageGuid;
						cmd.Parameters.Add("@cmditemid", System.Data.SqlDbType.Char, 36).Value = System.Guid.NewGuid().ToString();
						cmd.Parameters.Add("@CIT_ReceiverID", System.Data.SqlDbType.Char, 36).Value = receiverID;
						cmd.Parameters.Add("@CIT_MessageID", System.Data.SqlDbType.Int).Value = messageID;
						if (success)
						{
							// The status constants are strings and are parsed to int for the int
							// parameter.
							cmd.Parameters.Add("@CIT_Status", System.Data.SqlDbType.Int).Value = int.Parse(CommandTrackingStatus.CTS_Success);
						}
						else
						{
							cmd.Parameters.Add("@CIT_Status", System.Data.SqlDbType.Int).Value = int.Parse(CommandTrackingStatus.CTS_Failure);
						}
						cmd.Parameters.Add("@CIT_ErrorDescription", System.Data.SqlDbType.NVarChar, -1).Value = description;
						cmd.Parameters.Add("@CIT_Location", System.Data.SqlDbType.NVarChar, 254).Value = System.DBNull.Value;
						cmd.Parameters.Add("@CIT_Parameters", System.Data.SqlDbType.NVarChar, -1).Value = System.DBNull.Value;
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.ErrorFormat("writeCommandTrackingToDB failed {0}", ex.ToString());
			}
		}

		/// <summary>
		/// Main calls this right after SystemConfigTable.Init, so the values it writes come from
		/// the configuration loaded there; a failure is only a warning.
		/// </summary>
		static private void PutSystemConfigurationXmlToDB(TmConnectionPool connPool)
		{
			try
			{
				using (IAutoConn autoConn = connPool.GetConnection())
				{
					SystemConfigTable.UpdateSystemConfigureToDB(autoConn.SqlConn);
				}
			}
			catch (Exception e)
			{
				Logger.Instance.Warn("Unable to put SystemConfoiguration.xml to DB", e);
			}
		}

		/// <summary>
		/// Rebuilds the localization table from idmapping.xml and stringtable.xml; it is the first
		/// table sync Main runs, and a failure is only a warning.
		/// </summary>
		static private void PutIdMappingStringTableXmlToDB(TmConnectionPool connPool)
		{
			try
			{
				L10nTable myL10nTable = new L10nTable("idmapping.xml", "stringtable.xml");
				using (IAutoConn autoConn = connPool.GetConnection())
				{
					myL10nTable.RecreateTableData(autoConn.SqlConn);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Warn("Unable to init L10nCALLEDOR table", ex);
			}
		}

		static private void PutProductInfosXmlToDB(TmConnectionPool connPool)
		{
			try
			{
				using (IAutoConn autoConn = connPool.GetConnection())
				{
					// The language comes from the TVCS registry key and defaults to en_US; the
					// steps that follow run in order on one connection: build the data, insert it,
					// recreate AU components, then update filters and component settings.
					AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.ParseProductInfos ppi = new AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.ParseProductInfos((string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS\", "Language", "en_US"));
					ppi.CreateTableData();
					ppi.InsertProductInfos(autoConn.SqlConn);
					ppi.ReCreateAUComponent(autoConn.SqlConn);
					ppi.UpdateProductFilterValue(autoConn.SqlConn);
					ppi.UpdateFeatureAndTypeFilterValue(autoConn.SqlConn);
					ppi.UpdateComponentSettings(autoConn.SqlConn);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Warn("Unable to put ProductInfos.xml to DB", ex);
			}
		}

		/// <summary>
		/// Normalizes the update retry settings and copies them to both the scheduled and the
		/// manual download tables. Unparsable values become -1, then out-of-range values fall back:
		/// enable outside 0..1 becomes 1, and times or period outside 1..10 become 2. Example:
		/// enable "yes", times "15", period "3" gives 1, 2, 3. Only the three integers are
		/// formatted into the SQL text.
		/// </summary>
		static private void SyncActiveUpdateDownloadSettings(TmConnectionPool connPool)
		{
			try
			{
				SystemConfigurationXmlWrapper sysConfig = new SystemConfigurationXmlWrapper(true);
				string retryEnable = sysConfig.GetValueByParameterName("m_strUpdate_RetryEnabled");
				string retryTimes = sysConfig.GetValueByParameterName("m_strUpdate_RetryTimes");
				string retryPeriod = sysConfig.GetValueByParameterName("m_strUpdate_RetryPeriod");

				int out_enable = -1;
				int out_times = -1;
				int out_period = -1;
				if (!Int32.TryParse(retryEnable, out out_enable))
					out_enable = -1;
				if (!Int32.TryParse(retryTimes, out out_times))
					out_times = -1;
				if (!Int32.TryParse(retryPeriod, out out_period))
					out_period = -1;
				out_enable = (out_enable < 0 || out_enable > 1) ? 1 : out_enable;
				out_times = (out_times < 1 || out_times > 10) ? 2 : out_times;
				out_period = (out_period < 1 || out_period > 10) ? 2 : out_period;

				using (IAutoConn autoConn = connPool.GetConnection())
				{
					System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand
					{
						Connection = autoConn.SqlConn,
						CommandType = System.Data.CommandType.Text,
						CommandText = String.Format(@"
                        UPDATE tb_ScheduleDownload
                        SET SD_EnableRetry = {0},
                            SD_RetryTimes  = {1},
                            SD_RetryPeriod = {2}
                        UPDATE tb_ManualDownload
                        SET MD_EnableRetry = {0},
                            MD_RetryTimes  = {1},
                            MD_RetryPeriod = {2}", out_enable, out_times, out_period)
					};

					command.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Warn("Unable to Sync Active UpdateDownload Settings", ex);
			}
		}

		/// <summary>
		/// Syncs the DLP compliance templates, their severity mapping, identifiers and localized
		/// versions from files under the working directory, then watches DlpClc.xml for writes. The
		/// watcher is created only after the sync succeeds; if any step throws, nothing is watched
		/// and a warning is logged.
		/// </summary>
		static private void PutDlpClcXmlToDB(TmConnectionPool connPool)
		{
			// Relative path from ..\LogProcessor\x64 to the file
			string strDlpClcXmlPath = ".\\WebUI\\download\\dlp\\Private\\DlpClc.xml";
			string strSeverityMappingPath = ".\\ComplianceTemplateSeverityLocalizationMapping.xml";
			string strComplianceTemplatePath = ".\\WebUI\\download\\dlp\\ComplianceTemplate";
			string strStringTableName = "Compliance Template.xml";

			try
			{
				DlpComplianceTemplateTable myComplianceTemplateTable = new DlpComplianceTemplateTable(strDlpClcXmlPath);
				using (IAutoConn autoConn = connPool.GetConnection())
				{
					myComplianceTemplateTable.SyncComplianceTemplateSeverityLocalizationMapping(autoConn.SqlConn, strSeverityMappingPath);
					myComplianceTemplateTable.SyncComplianceTemplates(autoConn.SqlConn);
					myComplianceTemplateTable.SyncLocalizedComplianceTemplates(autoConn.SqlConn, strComplianceTemplatePath, strStringTableName);
					myComplianceTemplateTable.SyncIdentifiers(autoConn.SqlConn);
					myComplianceTemplateTable.SyncLocalizedIdentifiers(autoConn.SqlConn, strComplianceTemplatePath, strStringTableName);
				}

				// Start monitoring DlpClc xml file if change event happens
				m_fswDlpClcWatcher = new FileSystemWatcher();
				// Only last-write changes to that one file raise Changed, and
				// HandleDlpClcXmlChangeEvent then re-syncs from it.
				m_fswDlpClcWatcher.NotifyFilter = NotifyFilters.LastWrite;
				m_fswDlpClcWatcher.Path = Path.GetDirectoryName(strDlpClcXmlPath);
				m_fswDlpClcWatcher.Filter = Path.GetFileName(strDlpClcXmlPath);
				m_fswDlpClcWatcher.Changed += new FileSystemEventHandler(HandleDlpClcXmlChangeEvent);
				m_fswDlpClcWatcher.EnableRaisingEvents = true;
			}
			catch (Exception ex)
			{
				Logger.Instance.Warn("Unable to init table tb_DataLossPreventionComplianceTemplate", ex);
			}
		}

		/// <summary>
		///  Check if AD table is in use during logprocessor starting 
		/// </summary>
		static private void CheckADSyncABTable(TmConnectionPool connPool)
		{
			try
			{
				using (IAutoConn autoConn = connPool.GetConnection())
				{
					System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_AD_CheckTableInUse", autoConn.SqlConn) { CommandType = System.Data.CommandType.StoredProcedure };
					System.Data.SqlClient.SqlParameter sqlParam_OutTable = new System.Data.SqlClient.SqlParameter("@OUT_TABLE_IN_USE", System.Data.SqlDbType.Char, 1);
					sqlParam_OutTable.Direction = System.Data.ParameterDirection.Output;
					cmd.Parameters.Add(sqlParam_OutTable);
					cmd.ExecuteNonQuery();
					// The output value is only logged; nothing else here uses it.
					string tableInUse = sqlParam_OutTable.Value.ToString();
					Logger.Instance.InfoFormat("CheckADSyncABTable: m_ADTableInUse={0}", tableInUse);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Warn("CheckADSyncABTable failed", ex);
			}
		}

		static private void PutMenuListXmlToDB(TmConnectionPool connPool)
		{
			try
			{
				using (IAutoConn autoConn = connPool.GetConnection())
				{
					SystemConfigurationXmlWrapper sysConfig = new SystemConfigurationXmlWrapper(true);

					string strMenuIdHideList = sysConfig.GetValueByParameterName("m_MenuIdHideList");
					string strPlugInMenuList = sysConfig.GetValueByParameterName("m_PlugInMenuList");

					uint uEnabled = sysConfig.GetUInt32ByParameterName("m_PlugInMenuListEnabled");
					// Plug-in menus are passed only when m_PlugInMenuListEnabled is 1; otherwise
					// an empty list is passed along with the same hide list.
					if (uEnabled == 1)
                    {
						MenuListBuilder.SyncMenuList(autoConn, strPlugInMenuList, strMenuIdHideList);
					}
					else
					{
						MenuListBuilder.SyncMenuList(autoConn, string.Empty, strMenuIdHideList);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Warn("Unable to init MenuList table", ex);
			}
		}

		/// <summary>
		/// Stores the local server GUID in system config when a local install path is registered:
		/// it reads ServerID from Private\ofcserver.ini under that path, converts it to a Tuid and
		/// inserts it as m_LocalOSCEGuid. An empty path does nothing, and a missing file or empty
		/// ServerID only logs a warning. Only FormatException from a malformed GUID is caught here,
		/// so other errors reach Main's handler.
		/// </summary>
		static private void PutLocalOSCEGuidToDB(TmConnectionPool connPool)
		{
			const int BUF_SIZE = 256;
			string strLocalPath = OSCERegistry.GetValue("\\service\\information", "Local_Path", "").ToString();
			if (strLocalPath.Length > 0)
			{
				Logger.Instance.DebugFormat("Local OSCE Install Path: {0}", strLocalPath);
				//get OSCE guid from configure file
				string strConfigFile = strLocalPath + "\\Private\\ofcserver.ini";

				// Get local OSCE guid from ofcserver.ini
				if (File.Exists(strConfigFile))
				{
					StringBuilder sbGuid = new StringBuilder(BUF_SIZE);
					// The buffer holds 256 characters; a longer value is cut off by the call, and
					// a missing key gives the empty default.
					GetPrivateProfileString("SERVER_HOSTINFO", "ServerID", "", sbGuid, BUF_SIZE, strConfigFile);

					string guid = sbGuid.ToString();
					if (!String.IsNullOrEmpty(guid))
					{
						try
						{
							Tuid localOSCETuid = Tuid.ConvertGuidToTuid(new Guid(guid));
							Logger.Instance.DebugFormat("Local OSCE Server Guid : {0}", localOSCETuid.ToString());

							//insert local OSCE guid into table
							using (IAutoConn autoConn = connPool.GetConnection())
							{
								SystemConfigTable.InsertIntoSystemConfigTable(autoConn.SqlConn, "m_LocalOSCEGuid", localOSCETuid.ToString());
							}
						}
						catch (FormatException ex)
						{
							Logger.Instance.Error(string.Format("FormatException occurs when converting OSCE guid ({0}) to Tuid", guid), ex);
						}
					}
					else
					{
						Logger.Instance.WarnFormat("ServerID of section SERVER_HOSTINFO in {0} is null or empty!", strConfigFile);
						return;
					}
				}
				else
				{
					Logger.Instance.WarnFormat("File {0} doesn't exist, but OSCE registry Local_Path ({1}) exists!",
						strConfigFile, strLocalPath);
				}
			}
		}

		/// <summary>
		/// Caches the system ID for the batch factory. Unlike the other sync helpers it rethrows,
		/// so a failure here stops startup through Main's fatal handler.
		/// </summary>
		private static void initCMGuidForBatchFactory(TmConnectionPool connPool)
		{
			try
			{
				using (IAutoConn autoConn = connPool.GetConnection())
				{
					using (System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand())
					{
						sqlCmd.CommandText = "select SYS_SystemID from tb_SystemInfo";
						sqlCmd.Connection = autoConn.SqlConn;
						sqlCmd.CommandType = System.Data.CommandType.Text;
						CALLEDORInfo.SetGUID((string)sqlCmd.ExecuteScalar());
					}
				}
			}
			catch (Exception ex)
			{
				// No guid, cannot continue
				Logger.Instance.Error("Unable to get CALLEDOR Guid from table SYS_SystemID : throw exception to external", ex);
				throw new Exception("Unable to get CALLEDOR Guid from table SYS_SystemID", ex);
			}
		}

		/// <summary>
		/// Setting Non-Batch Message Handler via MQMessageHandlerFactory
		/// </summary>
		private static void createNonBatchQueueHandlers(MQMessageHandlerFactory factory)
		{
			// Builds one NonBatchHandlerProxy for each non-batch log signature in the metadata
			// file, each with its own process counter named after the signature, and registers it
			// under the signature's label.
			LogMetaHelper logHelper = new LogMetaHelper(LOG_META_FILE_PATH);

			foreach (LogSignature logSign in logHelper.FindAllNonBatchLogs())
			{
				NonBatchHandlerProxy nbHandler = new NonBatchHandlerProxy(LOG_META_FILE_PATH, logSign);
				nbHandler.OnMessageProcessed += new NonBatchHandlerProxy.ProcessedEventHandler(new LogProcessCounter(logSign.ToString()).OnLogProcessed);

				factory.Register(logSign.Label, nbHandler);
			}
		}

		/// <summary>
		/// FileSystemWatcher raises this on a thread-pool thread, so the pool is fetched from the
		/// singleton rather than passed in. Only templates and identifiers are re-synced from the
		/// changed file; the severity mapping and localized data are not refreshed here. A
		/// malformed file logs a warning, other errors log an error, and neither is rethrown.
		/// </summary>
		private static void HandleDlpClcXmlChangeEvent(object sender, FileSystemEventArgs e)
		{
			Logger.Instance.Debug("DlpClc.xml is updated");
			try
			{
				AlmeZo.CALLEDOR.LogProcessor.OfflineBatch.DlpComplianceTemplateTable myComplianceTemplateTable = new AlmeZo.CALLEDOR.LogProcessor.OfflineBatch.DlpComplianceTemplateTable(e.FullPath);
				using (IAutoConn autoConn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
				{
					myComplianceTemplateTable.SyncComplianceTemplates(autoConn.SqlConn);
					myComplianceTemplateTable.SyncIdentifiers(autoConn.SqlConn);
				}

				Logger.Instance.Debug("End to sync compliance template and identifier to DB");
			}
			catch (XmlException ex)
			{
				Logger.Instance.WarnFormat("DlpClc.xml is not a well-formed XML file\n" +
					ex.Message);
			}
			catch (Exception ex)
			{
				Logger.Instance.ErrorFormat("Exception: {0}", ex);
			}
		}
	}
}
