// Names the TicAgent4MDR code uses that no part declares: written from their callers, with only the
// members they use.
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Text;
using System.Web.Script.Serialization;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.Luwak;

namespace TicAgent4MDR
{
    /// <summary>The IPC message ids OnIPCMessage answers (the codes MDRProcessor.NET answers the same way).</summary>
    enum IPC_MESSAGE : short
    {
        SEND_COMMAND = 1001, STOP_SERVICE = 2301, STOP_SERVICE_ACK = 2302, QUERY_PROCESS = 2303, QUERY_PROCESS_ACK = 2304
    }

    /// <summary>One log a CM plug-in sent to LogReceiver: its type and body (text), as JSON for the MDR service.</summary>
    class CMLog
    {
        public readonly uint LogType;
        public readonly string Log;

        public CMLog(uint length, byte[] buffer, uint logType)
        {
            LogType = logType;
            Log = Encoding.UTF8.GetString(buffer, 0, (int)Math.Min(length, (uint)buffer.Length)).TrimEnd('\0');
        }

        public string ToJson()
        {
            return new JavaScriptSerializer().Serialize(new { log_type = LogType, log = Log });
        }
    }

    /// <summary>The agent's errors, each with the event id logged with it.</summary>
    class TicException : Exception
    {
        public readonly int EVENT_ID;
        public TicException(int eventId, string message) : base(message) { EVENT_ID = eventId; }
    }
    class TicExceptionUnknow : TicException { public TicExceptionUnknow() : base(1000, "unknown error") { } }
    class TicExceptionAgentConfigIO : TicException { public TicExceptionAgentConfigIO(string m) : base(1001, m) { } }
    class TicExceptionAgentConfigParser : TicException { public TicExceptionAgentConfigParser(string m) : base(1002, m) { } }
    class TicExceptionServerConfigIO : TicException { public TicExceptionServerConfigIO(string m) : base(1003, m) { } }
    class TicExceptionServerConfigParser : TicException { public TicExceptionServerConfigParser(string m) : base(1004, m) { } }

    static class FileUtility
    {
        /// <summary>The files of a queue folder matching the pattern, oldest first (none when the folder is missing).</summary>
        public static IEnumerable<System.IO.FileInfo> GetFileList(string path, string searchPattern)
        {
            var dir = new System.IO.DirectoryInfo(path);
            if (!dir.Exists) return new System.IO.FileInfo[0];
            var files = new List<System.IO.FileInfo>(dir.GetFiles(searchPattern));
            files.Sort((a, b) => a.CreationTimeUtc.CompareTo(b.CreationTimeUtc));
            return files;
        }
    }

    /// <summary>The log_filters of TIC_agent_MDR.xml: a log type a filter names with included="false" is left out.</summary>
    class FilterManager
    {
        public static readonly FilterManager Instance = new FilterManager();
        private XMLLogFilter[] m_filters = new XMLLogFilter[0];

        public void LoadConfig(XMLLuwakAgentConfig conf)
        {
            m_filters = (conf == null ? null : conf.logFilters) ?? new XMLLogFilter[0];
        }

        public bool IncludeLogType(string logType)
        {
            foreach (XMLLogFilter f in m_filters)
                if (f.logType == logType) return f.included;
            return true;
        }

        /// <summary>The sub-type filters match fields of a log body; CMLog keeps the body as text only.</summary>
        public bool IncludeLogType(CMLog log)
        {
            return true;
        }
    }

    /// <summary>
    /// The db_logs collection of TIC_agent_MDR.xml: every db_check_interval_sec each enabled item whose period_mins
    /// has passed runs its sql on the console database; the rows (JSON) go to a data file of each Luwak server
    /// (GetDataFilePath: "name.dat" when overwrite, else "name.ticks.dat").
    /// </summary>
    class DbCollectManager
    {
        public static readonly DbCollectManager Instance = new DbCollectManager();
        private static readonly log4net.ILog LOGGER = log4net.LogManager.GetLogger(typeof(DbCollectManager));
        private XMLDBLog[] m_items = new XMLDBLog[0];
        private readonly Dictionary<string, DateTime> m_lastRun = new Dictionary<string, DateTime>();
        private System.Threading.Timer m_timer;

        public void LoadConfig(XMLLuwakAgentConfig conf) { m_items = (conf == null ? null : conf.db_logs) ?? new XMLDBLog[0]; }
        public void Start() { m_timer = new System.Threading.Timer(_ => Collect(), null, 0, LuwakAgentConfigManager.Instance.DB_CHECK_INTERVAL_SEC * 1000); }
        public void Stop() { m_timer?.Dispose(); m_timer = null; }

        private void Collect()
        {
            lock (m_lastRun)
                foreach (XMLDBLog item in m_items)
                {
                    if (!item.enable || (m_lastRun.TryGetValue(item.name, out DateTime last) && (DateTime.Now - last).TotalMinutes < item.period_mins))
                        continue;
                    try
                    {
                        var rows = new List<Dictionary<string, object>>();
                        using (IAutoConn conn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
                        using (var cmd = new System.Data.SqlClient.SqlCommand(item.sql, conn.SqlConn) { CommandTimeout = LuwakAgentConfigManager.Instance.DB_COMMAND_TIMEOUT_SEC })
                        using (var reader = cmd.ExecuteReader())
                            while (reader.Read())
                            {
                                var row = new Dictionary<string, object>();
                                for (int i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                rows.Add(row);
                            }
                        string json = new JavaScriptSerializer().Serialize(rows);
                        foreach (KeyValuePair<string, LuwakInstance> luwak in LuwakManager.Instance.Luwaks)
                            System.IO.File.WriteAllText(LuwakAgentConfigManager.Instance.GetDataFilePath(luwak.Value.Name, item.name, item.overwrite), json);
                        m_lastRun[item.name] = DateTime.Now;
                        LOGGER.InfoFormat("Collected {0}: {1} row(s)", item.name, rows.Count);
                    }
                    catch (Exception e) { LOGGER.ErrorFormat("Collect {0} failed: {1}", item.name, e.Message); }
                }
        }
    }

    /// <summary>
    /// Sends what DbCollectManager collected: every db_sender_interval_sec each data file of each Luwak server goes as
    /// a multipart upload (SendDataMultiPart) and is deleted once sent; a file older than db_file_max_day is dropped.
    /// </summary>
    class DbDataSender
    {
        private static readonly log4net.ILog LOGGER = log4net.LogManager.GetLogger(typeof(DbDataSender));
        private System.Threading.Timer m_timer;
        private readonly object m_lock = new object();

        public void Start() { m_timer = new System.Threading.Timer(_ => Send(), null, 0, LuwakAgentConfigManager.Instance.DB_SENDER_INTERVAL_SEC * 1000); }
        public void Stop() { m_timer?.Dispose(); m_timer = null; }

        private void Send()
        {
            lock (m_lock)
                foreach (KeyValuePair<string, LuwakInstance> pair in LuwakManager.Instance.Luwaks)
                    foreach (System.IO.FileInfo f in FileUtility.GetFileList(LuwakAgentConfigManager.Instance.GetDataPath(pair.Value.Name), "*" + LuwakAgentConfigManager.EXT_NAME_DATA))
                    {
                        if (f.LastWriteTime < DateTime.Now.AddDays(-LuwakAgentConfigManager.Instance.DB_FILE_MAX_DAY))
                            f.Delete();
                        else if (!pair.Value.SendDataMultiPart(f.FullName, null, pair.Value.URL).Result)
                        {
                            LOGGER.ErrorFormat("Stop sending data to Luwak {0} at {1}", pair.Value.Name, f.Name);
                            break;
                        }
                        else
                            f.Delete();
                    }
        }
    }

    /// <summary>Whether the MDR service is on: registered and enabled in the console's MDR settings (tb_MDRSettings).</summary>
    class CMUtility
    {
        public static readonly CMUtility Instance = new CMUtility();

        public bool CheckMDRServiceStatus()
        {
            var settings = new MDRSettings(ConnectionPoolSingleton.Instance().ConnPool);
            return !settings.IsAnyErr && settings.RegisterStatus == eRegisterStatus.Registered && settings.bEnabled;
        }
    }

    /// <summary>The console database pool: sizes under the LogProcessor key (as MDRProcessor.NET reads them).</summary>
    class ConnectionPoolSingleton
    {
        private static ConnectionPoolSingleton s_instance;
        public readonly TmConnectionPool ConnPool;

        private ConnectionPoolSingleton()
        {
            int max = Convert.ToInt32(TMCMRegistry.GetValue(@"\Package\TMCM\LogProcessor", "DbPoolMax", 200));
            int min = Convert.ToInt32(TMCMRegistry.GetValue(@"\Package\TMCM\LogProcessor", "DbPoolMin", 10));
            int timeout = Convert.ToInt32(TMCMRegistry.GetValue(@"\Package\TMCM\LogProcessor", "DbPoolMaxTimeout", 50));
            ConnPool = new TmConnectionPool(max, min, timeout, new SystemConnectionStrings("/WebApp", "db_CMConnectionString"));
        }

        public static ConnectionPoolSingleton Instance()
        {
            return s_instance ?? (s_instance = new ConnectionPoolSingleton());
        }
    }
}

namespace AlmeZo.Luwak.Utility
{
    static class CSCheckOSBitness
    {
        public static bool Is64BitOperatingSystem() { return Environment.Is64BitOperatingSystem; }
    }

    /// <summary>A Windows service's state through ServiceController (Mono's answers here).</summary>
    class CommonUtility
    {
        public static readonly CommonUtility Instance = new CommonUtility();

        public ServiceControllerStatus ServiceStatus(string name)
        {
            using (var sc = new ServiceController(name)) return sc.Status;
        }
    }
}
