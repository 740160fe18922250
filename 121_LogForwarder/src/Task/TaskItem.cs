/*
 * Holds the configuration and runtime state of one log-forwarding task: the event info and
 * settings it was built from, severity and facility numbers, log server and database connection
 * details, status, and commit count and send interval. The two-argument constructor copies Enabled
 * from the settings, starts the task in the Waiting status, then loads an ID-mapping file and a
 * string-table file from the CM home directory. Do is a virtual hook that returns false here, for
 * derived types to override.
 */
using System.IO;
using LogForwarder.Utilities;
using LogForwarder.Config;
using LogForwarder.Network;
using LogForwarder.DataProvider;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace LogForwarder.Task
{
    class TaskItem
    {
        public bool _enabled;
        private EventSettingItem _eventSetting;
        private EventInfoItem _eventInfo;

        private int _severity;
        private int _facility;
        private LogServerInfo _logServInfo;
        private dbConnectInfo _dbInfo;
        private TaskStatus _status;
        private int _logCommitCount;
        private int _logSendInterval;

        public string EventId { get { return _eventInfo.GetCFG("event_id"); } }
        /// <summary>
        /// Joins the app data directory with the configured script_file; if that value is already a
        /// rooted path, Path.Combine returns it unchanged.
        /// </summary>
        public string Script_file { get { return Path.Combine(DataSrcProfile.AppDataDir, _eventInfo.GetCFG("script_file")); } }
        public bool Shutdown { get { return bShutdown; } set { bShutdown = value; } }

        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public EventSettingItem EventSetting { get { return _eventSetting; } set { _eventSetting = value; } }
        public EventInfoItem EventInfo { get { return _eventInfo; } set { _eventInfo = value; } }

        public int Severity { get { return _severity; } set { _severity = value; } }
        public int Facility { get { return _facility; } set { _facility = value; } }
        public LogServerInfo LogServInfo { get { return _logServInfo; } set { _logServInfo = value; } }
        public dbConnectInfo DbInfo { get { return _dbInfo; } set { _dbInfo = value; } }
        public TaskStatus Status { get { return _status; } set { _status = value; } }
        public int LogCommitCount { get { return _logCommitCount; } set { _logCommitCount = value; } }
        public int LogSendInterval { get { return _logSendInterval; } set { _logSendInterval = value; } }

        public TaskItem() { }

        public TaskItem(EventInfoItem info, EventSettingItem setting)
        {
            _eventInfo = info;
            _eventSetting = setting;
            // Enabled is copied once, so later changes to the settings object do not reach this
            // task.
            _enabled = setting.Enabled;
            _status = TaskStatus.Waiting;
            // Runs only in this constructor; a TaskItem made with the parameterless one keeps
            // IDMapping and StringTable null.
            InitWrapperObjects();
        }
        private bool bShutdown = false;

        private IDMappingWrapper idMappingObj;
        private StringTableXmlWrapper stringTableObj;

        public IDMappingWrapper IDMapping
        {
            get
            {
                return idMappingObj;
            }
        }
        public StringTableXmlWrapper StringTable
        {
            get
            {
                return stringTableObj;
            }
        }

        private void InitWrapperObjects()
        {
            string cmhome = CMConfiguration.GetCMHomePath();

            // Each constructed TaskItem calls LoadFromFile again on whatever instance
            // GenericSingleton returns.
            idMappingObj = GenericSingleton<IDMappingWrapper>.GetInstance();
            // The backslash separator builds a Windows-style path under the CM home directory.
            string filepath = string.Format(@"{0}\idMapping.xml", cmhome);
            idMappingObj.LoadFromFile(filepath);

            stringTableObj = GenericSingleton<StringTableXmlWrapper>.GetInstance();
            string stringTablePath = string.Format(@"{0}\stringTable.xml", cmhome);
            stringTableObj.LoadFromFile(stringTablePath);
        }

        public delegate bool WorkerFunc();

        /// <summary>
        /// The base version ignores stopFunc and reports false.
        /// </summary>
        public virtual bool Do(WorkerFunc stopFunc) { return false; }
        ~TaskItem() { }
    }
}
