/*
 * Holds the agent's settings as a lazily created single instance and lays out the local folder
 * tree that queued logs and static data are written to. LoadConfig records the path, hands it to
 * LuwakAgentConfig to read the settings, then calls SetupEnvironment, which makes one queue folder
 * and one data folder for each entry in LuwakManager.Instance.Luwaks, so LuwakManager.LoadConfig
 * has to run first. The Get...Path methods only combine strings under those folders and never
 * touch the disk. The upper-case properties read each setting from the loaded settings on every
 * call.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using log4net;

namespace TicAgent4MDR
{
    internal class LuwakAgentConfigManager
    {
        private readonly LuwakAgentConfig luwakAgentConf;

        /// <summary>
        /// Backed by a Lazy&lt;T&gt; in its default thread-safe mode, so the private constructor
        /// runs once, on first access, even when callers race.
        /// </summary>
        public static LuwakAgentConfigManager Instance { get {return lazy.Value;} }
        public void LoadConfig(string path)
        {
            // The path replaces the default name only here, and SetupEnvironment runs after every
            // load, so a later load also adds folders for any entries that are new by then.
            configName = path;
            luwakAgentConf.LoadAgentConfig(configName);
            SetupEnvironment();
        }

        public XMLLuwakAgentConfig XMLLuwakAgentConf{get{ return luwakAgentConf.XMLLuwakAgentConf;}}
        private string configName = "LuwakAgent.xml";

        private LuwakAgentConfigManager()
        {
            luwakAgentConf = new LuwakAgentConfig();
        }
        /// <summary>
        /// Relative paths resolve against the process's current directory, not the executable's
        /// folder. Luwaks is null until LuwakManager.LoadConfig has run, and the loop would then
        /// throw; when the service is disabled the dictionary is empty and only the three fixed
        /// folders are made.
        /// </summary>
        public void SetupEnvironment()
        {
            //Check Queue folder and data folder
            if(!System.IO.Directory.Exists(FOLDER_QUEUE)) System.IO.Directory.CreateDirectory(FOLDER_QUEUE);
            if(!System.IO.Directory.Exists(FOLDER_DATA)) System.IO.Directory.CreateDirectory(FOLDER_DATA);

            //Check remaining log files folder
            string sPath = System.IO.Path.Combine(FOLDER_QUEUE, REMAINING_LOG_FILENAME);
            // The remaining-log folder sits beside the per-entry queue folders, as
            // .\TicAgentForMDR\RawLog\ALL.
            if(!System.IO.Directory.Exists(sPath)) System.IO.Directory.CreateDirectory(sPath);

            foreach(var luwak in LuwakManager.Instance.Luwaks)
            {
                // Folders are named after each entry's Name, so the entry named MDRService gets
                // .\TicAgentForMDR\RawLog\MDRService and .\TicAgentForMDR\StaticData\MDRService.
                string s = System.IO.Path.Combine(FOLDER_QUEUE, luwak.Value.Name);
                if(!System.IO.Directory.Exists(s)) System.IO.Directory.CreateDirectory(s);
                s = System.IO.Path.Combine(FOLDER_DATA, luwak.Value.Name);
                if(!System.IO.Directory.Exists(s)) System.IO.Directory.CreateDirectory(s);
            }
        }

        public string GetQueuePath(string luwakName)
        {
            return System.IO.Path.Combine(LuwakAgentConfigManager.FOLDER_QUEUE, luwakName);
        }
        public string GetQueueLogFilePath(string luwakName)
        {
            // The name carries DateTime.Now.Ticks, counted in 100-nanosecond units, so successive
            // files sort by creation time; for MDRService it gives
            // RawLog\MDRService\MDRService.<ticks>.log. Nothing here creates the folder;
            // SetupEnvironment does that.
            return System.IO.Path.Combine(GetQueuePath(luwakName), luwakName + "." + System.DateTime.Now.Ticks.ToString() + LuwakAgentConfigManager.EXT_NAME_LOG);
        }
        public string GetDataPath(string luwakName)
        {
            return System.IO.Path.Combine(LuwakAgentConfigManager.FOLDER_DATA, luwakName);
        }
        /// <summary>
        /// With overwrite true the name is fixed, so every call returns the same path and writers
        /// reuse one file; with overwrite false a tick count is inserted. For example, dataType
        /// host gives StaticData\&lt;luwakName&gt;\host.&lt;ticks&gt;.dat, or host.dat when
        /// overwrite is true.
        /// </summary>
        public string GetDataFilePath(string luwakName, string dataType, bool overwrite)
        {
            string sFileName = dataType;
            if(!overwrite)
            {
                sFileName = sFileName + "." + System.DateTime.Now.Ticks.ToString();
            }
            sFileName = sFileName + LuwakAgentConfigManager.EXT_NAME_DATA;

            return System.IO.Path.Combine(GetDataPath(luwakName), sFileName);
        }

        /// <summary>
        /// These getters cache nothing: each one reads through luwakAgentConf on every call.
        /// </summary>
        public int LOG_RECEIVE_INTERVAL_SEC { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.log_receive_interval_sec;}}
        public int SOCKET_TIME_OUT_SEC { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.socket_time_out_sec;}}
        public int SOCKET_RECEIVE_TIME_OUT_SEC { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.socket_receive_time_out_sec;}}

        public int SEND_FILE_INTERVAL_MS { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.send_file_interval_ms;}} 
        
        public int LOG_QUEUE_SIZE { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.log_queue_size;}}
        public int LOG_SEND_INTERVAL_SEC { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.log_send_interval_sec;}}
        public int LOG_SEND_FORCE_SEC { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.log_send_force_sec;}}
        public int LOG_RESEND_INTERVAL_SEC { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.log_resend_interval_sec;}}
        public int LOG_QUEUE_MAX_FILE { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.log_queue_max_file;}}
        public int LOG_FILE_MAX_DAY { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.log_file_max_day;}}
        
        public int DB_CHECK_INTERVAL_SEC { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.db_check_interval_sec;}}
        public int DB_SNAPSHOT_INTERVAL_HR { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.db_snapshot_interval_hr;}} 
        public int DB_SENDER_INTERVAL_SEC { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.db_sender_interval_sec;}}
        public int DB_FILE_MAX_DAY { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.db_file_max_day;}}
        public int DB_COMMAND_TIMEOUT_SEC { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.db_command_timeout_sec;}}

        public int CONFIG_RELOAD_TIMER_SEC{ get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.config_reload_timer_sec;}}
        public int STATUS_SAVER_TIMER_SEC{ get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.status_saver_timer_sec;}}

        public bool DEBUG_BACKUP_RAW_LOG { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.debug_backup_raw_log;}}
        public bool DEBUG_BACKUP_STATIC_DATA { get{ return luwakAgentConf.XMLLuwakAgentConf.agentSetting.debug_backup_static_data;}}

        private static readonly Lazy<LuwakAgentConfigManager> lazy = new Lazy<LuwakAgentConfigManager>(()=> new LuwakAgentConfigManager());
        public static readonly string FOLDER_QUEUE = ".\\TicAgentForMDR\\RawLog";
        public static readonly string FOLDER_DATA = ".\\TicAgentForMDR\\StaticData";
        public static readonly string EXT_NAME_LOG = ".log";
        public static readonly string EXT_NAME_DATA = ".dat";
        public static readonly string EXT_NAME_SNAPSHOT = ".snp";
        public static readonly string REMAINING_LOG_FILENAME = "ALL";
        public static readonly string EXT_NAME_BACKUP = ".bak";
        /// <summary>
        /// Both are custom DateTime format strings. The first appends the UTC offset through zzz,
        /// in the form +08:00, and the second leaves it out.
        /// </summary>
        public static readonly string DATE_FORMAT = "yyyy-MM-dd'T'HH:mm:sszzz";
        public static readonly string DATE_FORMAT_NO_TIMEZONE = "yyyy-MM-dd'T'HH:mm:ss";
        public static readonly string PARAM_SNAPSHOT = "snapshot";
    }
}
