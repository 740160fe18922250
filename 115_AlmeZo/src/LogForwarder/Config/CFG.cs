/*
 * String constants that name the INI sections and keys the log forwarder reads and writes, plus
 * date formats and fixed file and folder names. Keys are grouped by the section they belong to.
 * Several constants share the same text, such as "system" for two section names and "severity" for
 * two keys, and some differ only in case, such as "Enable" and "enable".
 */
namespace LogForwarder.Config
{
    static class CFG
    {
        public const string CFG_SEC_TEST = "test";
        public const string CFG_SEC_SYS = "system";
        public const string CFG_SEC_SCHEDULE = "scheduler";
        public const string CFG_SEC_DEST = "destination";
        public const string CFG_SEC_SOURCE = "source";

        /// <summary>
        /// Keys used in the "test" section.
        /// </summary>
        public const string CFG_KEY_TEST_TIMER = "test_timer";
        public const string CFG_KEY_TEST_REC_NUM = "test_record_number";

        public const string CFG_KEY_SYS_MODE = "mode";
        public const string CFG_KEY_SYS_LOG_SLEEP_TIME = "log_sleep_time";
        public const string CFG_KEY_SYS_FACILITY = "facility";
        public const string CFG_KEY_SYS_SEVERITY = "severity";
        public const string CFG_KEY_SYS_LOG_COMMIT_COUNT = "log_commit_count";
        public const string CFG_KEY_SYS_PROTOCOL_TYPE = "ProtocolType";
        public const string CFG_KEY_SYS_ENABLE = "Enable";

        /// <summary>
        /// Per-event key written to each section of a data source profile; a newly created section
        /// gets it with the value "0".
        /// </summary>
        public const string CFG_KEY_EVENT_ENABLE = "enable";

        public const string CFG_KEY_SCHEDULE_H = "hours";
        public const string CFG_KEY_SCHEDULE_M = "minutes";
        public const string CFG_KEY_SCHEDULE_LST = "LastSuccessTime";

        /// <summary>
        /// Destination keys for the syslog server connection.
        /// </summary>
        public const string CFG_KEY_BIND_IP = "bind_ip";
        public const string CFG_KEY_DEST_IP = "ip";
        public const string CFG_KEY_DEST_PORT = "port";
        public const string CFG_KEY_DEST_PROTOCOL = "Protocol"; // For security syslog server, the supported protocols include UDP, TCP, TLS.
        public const string CFG_KEY_DEST_BYPASS_REMOTE_CERT = "ByPassRemoteCert";
        public const string CFG_KEY_DEST_ENCODING_CODEPAGE = "EncodingCodePage";
        public const string CFG_KEY_PASSING_PING_BEFORE_CONNECTION = "passingPingSyslogServer";
        public const string CFG_KEY_ENABLE_PROXY = "enableProxy";

        /// <summary>
        /// Keys that describe a data source, including its database login and its run status.
        /// </summary>
        public const string CFG_KEY_SOURCE_NAME = "source_name";
        public const string CFG_KEY_SOURCE_SERVER = "server";
        public const string CFG_KEY_SOURCE_DATABASE = "database";
        public const string CFG_KEY_SOURCE_LOGIN = "login_id";
        public const string CFG_KEY_SOURCE_SAVE_PASS = "save_password";
        public const string CFG_KEY_SOURCE_PASSWORD = "password";
        public const string CFG_KEY_SOURCE_SRC_TYPE = "src_type";
        public const string CFG_KEY_SOURCE_LAST_TRIGGER_TIME = "last_trigger_time";
        public const string CFG_KEY_SOURCE_LAST_STATUS = "last_running_status";

        /// <summary>
        /// Keys read from each event section of events.ini; param_id, param_time and param_value
        /// supply the key names or values that new profile sections are seeded with.
        /// </summary>
        public const string EVENT_INFO_ID = "event_id";
        public const string EVENT_INFO_NAME = "name";
        public const string EVENT_INFO_SCRIPT_FILE = "script_file";
        public const string EVENT_INFO_TYPE = "type";
        public const string EVENT_INFO_CFG_NAME = "cfg_name";
        public const string EVENT_INFO_PARAM = "param";
        public const string EVENT_INFO_DONT_SHOW = "dont_show";
        public const string EVENT_INFO_SEVERITY = "severity";
        public const string EVENT_INFO_ID_PARAM = "param_id";
        public const string EVENT_INFO_TIME_PARAM = "param_time";
        public const string EVENT_INFO_PARAM_VALUE = "param_value";
        /// <summary>
        /// These flags are compared with the exact string "1" when the supported-format lists are
        /// built, and the same text is used as the dictionary keys there.
        /// </summary>
        public const string EVENT_INFO_SUPPORTED_CEF_FORMAT = "support_CEF_format";
        public const string EVENT_INFO_SUPPORTED_CM_FORMAT = "support_CM_format";
        public const string EVENT_INFO_PARAM_TIME_TYPE = "param_time_Type";

        public const string EVENT_GROUP_ID = "GroupId";
        public const string EVENT_SUB_GROUP_ID = "SubGroupId";

        // Date time format of the data (ISO 8601, UTC with milliseconds)
        public const string DATA_DATETIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.fffZ";
        /// <summary>
        /// Has minute precision only, unlike DATA_DATETIME_FORMAT, which keeps seconds and
        /// milliseconds; T and Z are copied as literal characters in both.
        /// </summary>
        public const string SYSLOG_PREFIX_DATETIME_FORMAT = "yyyy-MM-ddTHH:mmZ";

        public const string CEF_HEADER_NAME = "CEF_HEADER_NAME";
        public const string CEF_HEADER_DEVICE_EVENT_CLASS_ID = "CEF_HEADER_DEVICE_EVENT_CLASS_ID";

        /// <summary>
        /// Has the same text as CFG_SEC_SYS.
        /// </summary>
        public const string LOGFORWARDER_SEC_SYS = "system";
        public const string LOGFORWARDER_KEY_SYS_RESTART_CMSERVICE_TIMEOUT_MS = "restartCMServiceTimeOutms";
    }

    /// <summary>
    /// Fixed file and folder names; the working folder is a relative path with Windows backslashes
    /// and a trailing separator, so a file name can be appended directly.
    /// </summary>
    static class LogForwarderCommonDef
    {
        public const string CertFileName = "RemoteServer.cer";
        public const string PaticalWorkingFolder = @"WebUI\WebApp\App_Data\LogForwarder\";
        public const string Socks4 = "socks4";
        public const string Socks5 = "socks5";
    }
}
