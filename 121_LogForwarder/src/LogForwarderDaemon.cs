/*
 * Sets up and runs the log-forwarding service. Start reads config.ini, events.ini and the log
 * forwarder ini into shared static settings, builds one task per forwardable event, then starts a
 * worker thread and a scheduler thread over that task list. Once the threads run, applyServInfo
 * gives every task the syslog destination, facility, severity and database connection, and only
 * then is the scheduler enabled with a period read from config. The order matters: tasks need the
 * event list and source profile, the worker needs the task list, and the scheduler needs the
 * worker. Shutdown signals both threads and then joins them.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using AlmeZo.TMCM.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace LogForwarder
{
    public class LogForwarderDaemon
    {
        /// <summary>
        /// ODBC connection string from the caller; applyServInfo tests it before any task receives
        /// it.
        /// </summary>
        private readonly string m_strDbconn;
        /// <summary>
        /// Static, so the CEF choice read from ProtocolType is visible outside this class; InitData
        /// resets it to true before reading config.
        /// </summary>
        public static Boolean IsCEFFormatSupportted { get; set; } = true;
        /// <summary>
        /// Static settings shared across the program, filled in by the Init* helpers during
        /// InitData.
        /// </summary>
        public static EnvironmentInfo ENVIRONMENT_INFO { get; set; } = new EnvironmentInfo();
        private Config.ConfigINI config_ini = null;
        private Config.EventInfoINI event_ini = null;
        private Config.LogForwarderINI logforwarder_ini = null;
        private Config.DataSrcProfile data_src_profile = null;

        private Thread tdScheduler = null;
        private Thread tdWorker = null;
        private Schedule.SimpleTimer _scheduler = null;
        private Task.SimpleWorker _worker = null;
        /// <summary>
        /// GenerateTaskList fills this list, and the worker receives it by ref, so it must be
        /// filled before InitialThreads creates the worker.
        /// </summary>
        private Task.TaskList<Task.TaskItem> tasklist = new Task.TaskList<Task.TaskItem>();

        /// <summary>
        /// Default of 120 seconds, passed by ref to getLogForwarderINI, which can overwrite it from
        /// the log forwarder ini.
        /// </summary>
        int m_restartCMService_Timeout_ms = 120 * 1000;

        SystemConfigurationXmlWrapper m_sysConfig = new SystemConfigurationXmlWrapper(true);

        public LogForwarderDaemon(string strDbconn)
        {
            Logger.Instance.DebugFormat("[{0}.{1}] New Instance", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            this.m_strDbconn = strDbconn;
        }

        /// <summary>
        /// Runs the steps in a fixed order and stops at the first one that fails, logging it;
        /// exceptions are logged, not rethrown. If applyServInfo fails, the threads are already
        /// running but the scheduler is never enabled, and Shutdown still joins them.
        /// </summary>
        public void Start()
        {
            Logger.Instance.DebugFormat(">>>> Enter {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                //Whole Initialize process
                if (!InitData())
                {
                    Logger.Instance.Error("Failed to InitData()");
                    return;
                }

                Logger.Instance.Debug("Init Data finished!");
                ENVIRONMENT_INFO.DebugDump();

                //start threads
                if (!BackgroundThreadsStart())
                {
                    Logger.Instance.Error("Failed to BackgroundThreadsStart()");
                    return;
                }

                Logger.Instance.Debug("Background Threads started!");

                //apply server info
                if (!applyServInfo())
                {
                    Logger.Instance.Error("Failed to applyServInfo()");
                    return;
                }

                Logger.Instance.Debug("ApplyServInfo Succeed!");

                // enable schedule
                string sGetOffTimeHH = string.Empty;
                string sGetOffTimeMM = string.Empty;
                // The scheduler period comes from [scheduler] hours and minutes. If either value
                // is missing or is not an unsigned integer, both values fall back to 12:00; for
                // example, hours "3" with minutes "x" gives 12 hours, not 3.
                config_ini.GetValue("scheduler", "hours", ref sGetOffTimeHH);
                config_ini.GetValue("scheduler", "minutes", ref sGetOffTimeMM);
                UInt32 hh, mm;
                bool isHHofst = UInt32.TryParse(sGetOffTimeHH, out hh);
                bool isMMofst = UInt32.TryParse(sGetOffTimeMM, out mm);
                if (!isHHofst || !isMMofst)
                {
                    hh = 0x0c;  // 12
                    mm = 0x00;  // 00
                    Logger.Instance.ErrorFormat("[{0}.{1}] Parse Scheduler freq failed, default set HH:{2}, MM{3}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, hh, mm);
                }
                Logger.Instance.DebugFormat("[{0}.{1}] Scheduler freq, HH:{2}, MM:{3}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, hh, mm);

                // Converts hours and minutes to milliseconds: 12 h 0 min gives (12*60+0)*60*1000 =
                // 43,200,000. The product is a UInt32, so only values up to about 1193 hours fit.
                // The scheduler is enabled last, after every task has its server and database
                // settings.
                _scheduler.Enable(((hh * 60 + mm) * 60) * 1000);

                Logger.Instance.DebugFormat("[{0}.{1}]Scheduler Enabled", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception e)
            {

                Logger.Instance.ErrorFormat("[{0}.{1}] Exception:{2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e.ToString());
                return;
            }

            Logger.Instance.DebugFormat("<<<< Leave {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Both values start at 0 before the reads; GenerateTaskList clamps negative values later.
        /// </summary>
        private void InitLogSettings()
        {
            int count = 0;
            int wait = 0;
            config_ini.GetIntValue("system", "log_commit_count", ref count);
            ENVIRONMENT_INFO.LogCommitValue = count;
            config_ini.GetIntValue("system", "log_sleep_time", ref wait);
            ENVIRONMENT_INFO.LogSleepTime = wait;
        }
        /// <summary>
        /// Any nonzero passingPingSyslogServer value turns the flag on; 0 leaves it off.
        /// </summary>
        private void InitPassPingServerAction()
        {
            int iPingAction = 0x00;
            config_ini.GetIntValue("system", "passingPingSyslogServer", ref iPingAction);
            ENVIRONMENT_INFO.IsPassingPingAction = (iPingAction != 0x00) ? true : false;
        }
        /// <summary>
        /// ByPassRemoteCert follows the same rule: a nonzero value sets IsByPassCerification, which
        /// applyServInfo later copies into the server info.
        /// </summary>
        private void InitCerificationSetting()
        {
            int iPingAction = 0x00;
            config_ini.GetIntValue("destination", "ByPassRemoteCert", ref iPingAction);
            ENVIRONMENT_INFO.IsByPassCerification = (iPingAction != 0x00) ? true : false;
        }
        /// <summary>
        /// A code page of 0 keeps whatever EnCode already holds. A nonzero value goes to
        /// Encoding.GetEncoding, which throws for an unknown page, and that exception ends Start
        /// through its catch.
        /// </summary>
        private void InitEnCodingSetting()
        {
            int iEnCodeID = 0x00;
            config_ini.GetIntValue("destination", "EncodingCodePage", ref iEnCodeID);
            if (iEnCodeID != 0x00)
            {
                Logger.Instance.DebugFormat("Assign encoding page [{0}] by manual way from config setting file.", iEnCodeID);
                ENVIRONMENT_INFO.EnCode = System.Text.Encoding.GetEncoding(iEnCodeID);
            }
        }
        /// <summary>
        /// Needs _worker and _scheduler from InitialThreads, so it can only run after InitData
        /// succeeds.
        /// </summary>
        private bool BackgroundThreadsStart()
        {
            Logger.Instance.DebugFormat("task count = {0}", tasklist.GetCount());

            // Hands the scheduler's LastJobDone to the worker before either thread starts, linking
            // the worker's finished jobs back to the scheduler.
            _worker.SetJobDoneEvent(_scheduler.LastJobDone);

            ThreadStart schStart = _scheduler.Standby;
            ThreadStart wkStart = _worker.Standby;

            tdWorker = new Thread(wkStart);
            tdWorker.Start();

            tdScheduler = new Thread(schStart);
            tdScheduler.Start();

            // Reports success in every case; a thread that fails to start throws instead, and
            // Start catches it.
            return true;
        }
        /// <summary>
        /// Both config.ini and events.ini must exist. If either is missing, each missing file is
        /// logged and nothing else is loaded.
        /// </summary>
        private bool InitData()
        {
            IsCEFFormatSupportted = true;
            ENVIRONMENT_INFO.IsPassingPingAction = false;
            // Creates fresh INI readers on every call, replacing any from an earlier run.
            config_ini = new Config.ConfigINI();
            event_ini = new Config.EventInfoINI();
            logforwarder_ini = new Config.LogForwarderINI();

            Boolean isTask_file = config_ini.IsFileExist();
            Boolean isItem_file = event_ini.IsFileExist();

            if (!isTask_file || !isItem_file)
            {
                if (!isTask_file)
                    Logger.Instance.Error("Can't load config.ini");
                if (!isItem_file)
                    Logger.Instance.Error("Can't load events.ini");

                return false;
            }
            else
            {
                // ctx starts at 1, so CEF stays on unless ProtocolType holds another value; for
                // example, 0 turns it off.
                Int32 ctx = 1;
                //LoadProfile (source info)
                config_ini.GetIntValue("system", "ProtocolType", ref ctx);
                IsCEFFormatSupportted = (ctx == 1) ? true : false;

                // Order matters here: the event list must be loaded before LoadSrcProfile reads
                // InfoList. The profile must exist before UpdateProfileParam and GenerateTaskList
                // look up settings, and InitLogSettings must run before GenerateTaskList reads the
                // commit values.
                event_ini.GetAllEventInfo();
                getLogForwarderINI();
                LoadSrcProfile();
                UpdateProfileParam(false);

                //init profile , extra settings
                InitLogSettings();
                InitEnCodingSetting();
                InitCerificationSetting();
                InitPassPingServerAction();

                // Tasks are generated before InitialThreads because the worker is built on the
                // filled list.
                GenerateTaskList();
                InitialThreads();

                return true;
            }
        }

        private void getLogForwarderINI()
        {
            logforwarder_ini.GetIntValue("system", "restartCMServiceTimeOutms", ref m_restartCMService_Timeout_ms);
        }

        private void InitialThreads()
        {
            // The scheduler is built on the worker, so the worker must be created first.
            _worker = new Task.SimpleWorker(ref tasklist);
            _scheduler = new Schedule.SimpleTimer(ref _worker);
        }

        /// <summary>
        /// Rebuilds the task list from scratch, creating tasks only for event sections whose
        /// InfoType is 0 to 5.
        /// </summary>
        private void GenerateTaskList()
        {
            tasklist.Clear();

            int iLogCount = ENVIRONMENT_INFO.LogCommitValue;
            int iLogSleepTime = ENVIRONMENT_INFO.LogSleepTime;
            // A negative commit count becomes 0 and a negative sleep time becomes 60; for example,
            // log_sleep_time -5 gives 60, while 0 stays 0.
            iLogCount = iLogCount < 0 ? 0 : iLogCount;
            iLogSleepTime = iLogSleepTime < 0 ? 60 : iLogSleepTime;

            Logger.Instance.DebugFormat("GenerateTaskList : iLogCount = {0}, iLogSleepTime = {1}", iLogCount, iLogSleepTime);

            for (int i = 0; i < event_ini.InfoList.Count; i++)
            {
                Config.EventInfoItem item = event_ini.InfoList[i];
                // InfoType picks the task class: 0 makes a TestTaskItem and 1 to 5 make a
                // QueryTaskItem. Type 6 is a group and is only logged, and any other value adds no
                // task.
                switch (item.InfoType)
                {
                    case 0:
                        {
                            Task.TaskItem task = new Task.TestTaskItem(item, data_src_profile.FindEventSetting(item.SectionName));
                            task.LogCommitCount = iLogCount;
                            task.LogSendInterval = iLogSleepTime;
                            tasklist.add(ref task);
                        }
                        break;
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                        {
                            Task.TaskItem task = new Task.QueryTaskItem(item, data_src_profile.FindEventSetting(item.SectionName));
                            task.LogCommitCount = iLogCount;
                            task.LogSendInterval = iLogSleepTime;
                            tasklist.add(ref task);
                        }
                        break;
                    case 6:
                        {
                            Logger.Instance.Debug("This is a group " + item.SectionName + ", not an event. No need to generate a task to forward logs.");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the local clock time to millisecond precision, followed by a literal Z suffix.
        /// </summary>
        private string createCurrentTime(Config.EventInfoItem item)
        {
            string szPreType = item.GetCFG("param_time_Type");

            string tt = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            return tt;
        }

        /// <summary>
        /// Makes each event's saved id and time values in the source profile well-formed, writing
        /// each value both to the setting item and to data_src_profile. When bReset is true, the
        /// values are overwritten with a fresh start instead. InitData passes false.
        /// </summary>
        private void UpdateProfileParam(bool bReset)
        {
            Logger.Instance.DebugFormat("UpdateProfileParam : Reset = {0}", bReset);
            foreach (Config.EventInfoItem info in event_ini.InfoList)
            {
                Logger.Instance.DebugFormat("[Event Info] section name = {0}, type = {1}", info.SectionName, info.InfoType);

                switch (info.InfoType)
                {
                    // Type 4 keeps both an id and a time value, under the parameter names given by
                    // the event's param_id and param_time entries.
                    case 4:
                        {
                            string szItemOfId = info.GetCFG("param_id");
                            string szItemOfTime = info.GetCFG("param_time");

                            Logger.Instance.DebugFormat("Section Name : {0}, Param Name = {1}, {2}", info.SectionName, szItemOfId, szItemOfTime);

                            Config.EventSettingItem settingItem = data_src_profile.FindEventSetting(info.SectionName);
                            // Events with no matching setting in the source profile are skipped.
                            if (settingItem != null)
                            {
                                if (bReset)
                                {
                                    string szValueOfId = "0";
                                    string szValueofTime = createCurrentTime(info);

                                    settingItem.SetCFG(szItemOfId, szValueOfId);
                                    settingItem.SetCFG(szItemOfTime, szValueofTime);

                                    data_src_profile.SetValue(info.SectionName, szItemOfId, szValueOfId);
                                    data_src_profile.SetValue(info.SectionName, szItemOfTime, szValueofTime);
                                }
                                else
                                {
                                    string szValueOfId = settingItem.GetCFG(szItemOfId);
                                    // A blank id becomes "0"; any other text is kept as is, even
                                    // if it is not numeric.
                                    szValueOfId = (szValueOfId.Trim() == string.Empty) ? "0" : szValueOfId;
                                    settingItem.SetCFG(szItemOfId, szValueOfId);
                                    data_src_profile.SetValue(info.SectionName, szItemOfId, szValueOfId);

                                    Logger.Instance.DebugFormat("Param Name = {0}, Value = {1}", szItemOfId, szValueOfId);

                                    string szValueofTime = settingItem.GetCFG(szItemOfTime);
                                    Logger.Instance.DebugFormat("[1]Param Name = {0}, Value = {1}", szItemOfTime, szValueofTime);
                                    DateTime pe_tm = DateTime.Now;
                                    // A stored time that does not parse is replaced by
                                    // createCurrentTime; a time that parses is written back
                                    // unchanged, not reformatted.
                                    if (!DateTime.TryParse(szValueofTime, out pe_tm))
                                    {
                                        szValueofTime = createCurrentTime(info);
                                        settingItem.SetCFG(szItemOfTime, szValueofTime);
                                    }
                                    data_src_profile.SetValue(info.SectionName, szItemOfTime, szValueofTime);
                                    Logger.Instance.DebugFormat("[3]Param Name = {0}, Value = {1}", szItemOfTime, szValueofTime);
                                }
                            }
                        }
                        break;

                    // Types 1 and 3 track a single value named by info.Parameter. The name "id"
                    // (trimmed, any case) marks a counter, and any other name marks a timestamp.
                    case 1:
                    case 3:
                        {
                            string szValue = info.Parameter;

                            Logger.Instance.DebugFormat("Section Name : {0}, Param Name = {1}", info.SectionName, szValue);

                            Config.EventSettingItem settingItem = data_src_profile.FindEventSetting(info.SectionName);
                            if (settingItem != null)
                            {
                                if (bReset)
                                {
                                    string szValueOfTime = string.Empty;
                                    if (szValue.Trim().ToLower() == "id")
                                    {
                                        szValueOfTime = "0";
                                    }
                                    else
                                    {
                                        // Reset timestamps here use UTC time, while type 4 uses
                                        // createCurrentTime.
                                        szValueOfTime = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                                    }

                                    settingItem.SetCFG(szValue, szValueOfTime);
                                    data_src_profile.SetValue(info.SectionName, szValue, szValueOfTime);
                                }
                                else
                                {
                                    string szValueOfTime = settingItem.GetCFG(szValue);
                                    if (szValue.Trim().ToLower() == "id")
                                    {
                                        szValueOfTime = (szValueOfTime.Trim() == string.Empty) ? "0" : szValueOfTime;
                                        settingItem.SetCFG(szValue, szValueOfTime);
                                        data_src_profile.SetValue(info.SectionName, szValue, szValueOfTime);
                                    }
                                    else
                                    {
                                        DateTime outDateTimeValue;
                                        // A stored time with no zone is read as UTC and converted
                                        // to UTC. An unparsable value, such as an empty string,
                                        // becomes the current UTC time. In both cases the value is
                                        // rewritten in the fixed yyyy-MM-ddTHH:mm:ss.fffZ form.
                                        if (!DateTime.TryParse(szValueOfTime, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out outDateTimeValue))
                                        {
                                            outDateTimeValue = DateTime.UtcNow;
                                        }

                                        string szValueOfTimeFormat = outDateTimeValue.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                                        settingItem.SetCFG(szValue, szValueOfTimeFormat);
                                        data_src_profile.SetValue(info.SectionName, szValue, szValueOfTimeFormat);
                                    }
                                }
                            }
                        }
                        break;

                    // Type 5 only tracks the time named by param_time, and only when a setting
                    // exists and GetCFG returns a non-null name; bReset has no effect on this
                    // type.
                    case 5:
                        {
                            string szValue = info.Parameter;
                            string pType = info.GetCFG("param_time");

                            Logger.Instance.DebugFormat("Section Name : {0}, Param Name = {1}, Time Name = {2}", info.SectionName, szValue, pType);

                            Config.EventSettingItem settingItem = data_src_profile.FindEventSetting(info.SectionName);
                            if (settingItem != null && pType != null)
                            {
                                string szPreTime = settingItem.GetCFG(pType);
                                Logger.Instance.DebugFormat("Param Name = {0}, Value = {1}", pType, szPreTime);
                                DateTime preDateTime;
                                // An unparsable previous time falls back to the fixed literal
                                // below, whereas the other types fall back to the current time.
                                if (!DateTime.TryParse(szPreTime, out preDateTime))
                                {
                                    szPreTime = "2000-01-01T00:00:00.000Z";
                                    settingItem.SetCFG(pType, szPreTime);
                                }

                                data_src_profile.SetValue(info.SectionName, pType, szPreTime);
                                Logger.Instance.DebugFormat("Param Name = {0}, Value = {1}", pType, szPreTime);
                            }
                        }
                        break;

                    case 0:
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Picks the active source profile from config.ini [source] source_name. When that read
        /// fails or is empty, it uses DataSource_Localhost and writes that name back to config.ini,
        /// then loads the profile's setting for each event in InfoList.
        /// </summary>
        private void LoadSrcProfile()
        {
            Logger.Instance.DebugFormat("==> LoadSrcProfile Enter");

            string szActiveProfile = "";
            if (!(config_ini.GetValue("source", "source_name", ref szActiveProfile)) || (szActiveProfile == ""))
            {
                szActiveProfile = "DataSource_Localhost";
                config_ini.SetValue("source", "source_name", szActiveProfile);
            }
            Logger.Instance.DebugFormat("[LoadSrcProfile] source profile = {0}", szActiveProfile);

            data_src_profile = new Config.DataSrcProfile(szActiveProfile);
            data_src_profile.GetAllEventSetting(event_ini.InfoList);
        }

        /// <summary>
        /// Builds one server info and one ODBC connection info from config and the connection
        /// string, validates them, and assigns them, with facility and severity, to each task.
        /// Returns false, leaving the tasks untouched, when the bind IP, destination IP or port is
        /// missing or the database test fails.
        /// </summary>
        private bool applyServInfo()
        {
            Network.LogServerInfo srv_info = new Network.LogServerInfo();
            DataProvider.dbConnectInfo dbInfo = new DataProvider.dbConnectInfo();

            dbInfo.Type = DataProvider.dbType.Odbc;
            dbInfo.SetConnstring(m_strDbconn);

            // The local address config.ini names (its "bind_ip", which the guardian watches); the send paths parse it.
            string bind_ip = string.Empty;
            config_ini.GetValue("destination", "bind_ip", ref bind_ip);
            srv_info.StrBindIp = bind_ip;

            Logger.Instance.DebugFormat("server info - CM Local IP: {0}", srv_info.StrBindIp);

            Network.ConnectionType nType = Network.ConnectionType.TCP;
            string nProtocol = string.Empty;
            config_ini.GetValue("destination", "Protocol", ref nProtocol);

            // Comments are stripped from the protocol text before Enum.TryParse, which is
            // case-sensitive in this overload; anything that does not parse falls back to TCP.
            string ap = Utilities.Utilities.StripCommentString(nProtocol);
            if (!Enum.TryParse<Network.ConnectionType>(ap, out nType))
            {
                nType = Network.ConnectionType.TCP;
            }
            Logger.Instance.Debug("server info - protocol: " + nType);

            srv_info.Protocol = nType;

            srv_info.Host = Config.CMConfiguration.GetCMWebAddress();

            string dest_ip = string.Empty;
            config_ini.GetValue("destination", "ip", ref dest_ip);

            srv_info.StrDestIp = dest_ip;

            srv_info.ByPassRemoteCertificateChainErrors = ENVIRONMENT_INFO.IsByPassCerification;

            string port = "0";
            config_ini.GetValue("destination", "port", ref port);
            int out_port = 0;
            // Port is only assigned when the text parses; otherwise it keeps the value
            // LogServerInfo started with, and the check below rejects a port of 0.
            if (Int32.TryParse(port, out out_port))
                srv_info.Port = out_port;

            bool bSyslogEnableProxy = false;
            int iEnableProxy = 0;
            config_ini.GetIntValue("destination", "enableProxy", ref iEnableProxy);
            // Only the exact value 1 enables the proxy; 2 or -1 leave it off.
            if (iEnableProxy == 1)
            {
                bSyslogEnableProxy = true;
            }
            srv_info.SyslogEnableProxy = bSyslogEnableProxy;

            // Network settings are checked before the database, so a bad destination fails without
            // a connection attempt.
            if ((srv_info.StrBindIp == "") || (srv_info.StrDestIp == "") || (srv_info.Port == 0))
            {
                Logger.Instance.ErrorFormat("Network settings are incorrect!!");
                return false;
            }

            if (!CheckDBConnection(ref dbInfo))
            {
                Logger.Instance.ErrorFormat("Please check your data source setting. err = {0}", dbInfo.Msg);
                return false;
            }

            // Facility and severity default to the text "16" and "5". If the config holds text
            // that is not an integer, int.TryParse yields 0; for example, facility "abc" becomes
            // 0.
            string facility = "16", severity = "5";
            config_ini.GetValue("system", "facility", ref facility);
            config_ini.GetValue("system", "severity", ref severity);
            int.TryParse(facility, out int facility_num);
            int.TryParse(severity, out int severity_num);

            // Each task present now receives these settings; tasks added by a later
            // GenerateTaskList call would not have them until this method runs again.
            for (int i = 0; i < tasklist.GetCount(); i++)
            {
                tasklist[i].LogServInfo = srv_info;
                tasklist[i].Facility = facility_num;
                tasklist[i].Severity = severity_num;
                tasklist[i].DbInfo = dbInfo;
            }

            Logger.Instance.Debug("applyServInfo finished!");
            return true;
        }

        /// <summary>
        /// Dispatches on dbInfo.Type to the matching provider test; Unknown and any other type
        /// fail. dbInfo is passed by ref through to TestConnection, and its Msg is what
        /// applyServInfo logs on failure.
        /// </summary>
        private bool CheckDBConnection(ref LogForwarder.DataProvider.dbConnectInfo dbInfo)
        {
            bool result = false;
            switch (dbInfo.Type)
            {
                case LogForwarder.DataProvider.dbType.Odbc:
                    {
                        result = DataProvider.OdbcDbProvider.TestConnection(ref dbInfo);
                        break;
                    }
                case DataProvider.dbType.Sql:
                    {
                        result = DataProvider.SqlDbProvider.TestConnection(ref dbInfo);
                        break;
                    }
                case DataProvider.dbType.Unknown:
                default:
                    result = false;
                    break;
            }

            Logger.Instance.DebugFormat("Database type : {0}, Test connection result : {1}", dbInfo.Type, result.ToString());

            return result;
        }

        /// <summary>
        /// Does nothing if the threads were never created, for example when InitData failed.
        /// </summary>
        public void Shutdown()
        {
            Logger.Instance.DebugFormat(">>>> Enter {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            if (tdWorker != null)
            {
                // Both loops are told to stop before either Join, so neither Join waits on a
                // thread that has not been signalled.
                _worker.Terminal();
                _scheduler.Terminal();
                tdWorker.Join();
                tdScheduler.Join();
            }

            Logger.Instance.DebugFormat("<<<< Leave {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
    }
}
