/*
 * Defines the XML layout of the agent configuration for XmlSerializer: a luwak_agent_config root
 * holding agent_setting plus wrapped lists of log filters, product filters and database log items.
 * Field initializers supply the value used when an element or attribute is absent from the file,
 * and lists that are absent stay null.
 */
using System.Xml.Serialization;

namespace TicAgent4MDR
{
    [XmlRoot("luwak_agent_config")]
    public class XMLLuwakAgentConfig
    {
        [XmlElement("agent_setting")]
        public XMLAgentSetting agentSetting = null;

        /// <summary>
        /// A wrapped list such as &lt;log_filters&gt;&lt;log_filter log_type="..."
        /// included="false"/&gt;&lt;/log_filters&gt;. Each item can carry its own sub_filters list.
        /// </summary>
        [XmlArray("log_filters")]
        [XmlArrayItem("log_filter")]
        public XMLLogFilter[] logFilters = null;

        [XmlArray("product_filters")]
        [XmlArrayItem("product")]
        public XMLProductFilter[] productFilters = null;

        [XmlArray("db_logs")]
        [XmlArrayItem("db_log_item")]
        public XMLDBLog[] db_logs = null;
    }

    /// <summary>
    /// Fields without attributes map to child elements named exactly like the field, for example
    /// &lt;log_queue_size&gt;3000&lt;/log_queue_size&gt;. A missing element keeps the initializer
    /// shown.
    /// </summary>
    public class XMLAgentSetting
    {
        public bool debug_backup_raw_log = false;
        public bool debug_backup_static_data = false;

        public int log_receive_interval_sec = 1;
        public int socket_time_out_sec = 5;
        public int socket_receive_time_out_sec = 60;
        public int send_file_interval_ms = 1000;

        public int log_queue_size = 3000;
        public int log_send_interval_sec = 1;
        public int log_send_force_sec = 60;
        public int log_resend_interval_sec = 60;
        public int log_queue_max_file = 50;
        public int log_file_max_day = 3;

        public int db_check_interval_sec = 60;
        public int db_snapshot_interval_hr = 24;
        public int db_sender_interval_sec = 60;
        public int db_command_timeout_sec = 180;
        public int db_file_max_day = 7;

        public int config_reload_timer_sec = 300;
        public int status_saver_timer_sec = 60;

    }

    public class XMLLogFilter
    {
        [XmlAttribute("log_type")]
        public string logType = string.Empty;

        [XmlAttribute("included")]
        public bool included = true;

        [XmlArray("sub_filters")]
        [XmlArrayItem("sub_filter")]
        public XMLLogFilterSubType[] subTypes = null;
    }

    public class XMLLogFilterSubType
    {
        [XmlAttribute("name_id")]
        public string subNameId = string.Empty;

        /// <summary>
        /// XmlElement on an array drops the wrapper, so each item is a repeated &lt;sub_filter_item
        /// value="..." included="..."/&gt; placed directly inside &lt;sub_filter&gt;.
        /// </summary>
        [XmlElement("sub_filter_item")]
        public XMLLogFilterSubTypeItem[] items = null;
    }

    public class XMLLogFilterSubTypeItem
    {
        [XmlAttribute("value")]
        public string value = string.Empty;

        [XmlAttribute("included")]
        public bool included = true;
    }

    public class XMLProductFilter
    {
        [XmlAttribute("value")]
        public string value = string.Empty;

        [XmlAttribute("included")]
        public bool included = true;
    }

    public class XMLDBLog
    {
        [XmlAttribute("name")]
        public string name;

        /// <summary>
        /// Attribute fields without initializers fall back to false, 0 or null when the attribute
        /// is missing.
        /// </summary>
        [XmlAttribute("overwrite")]
        public bool overwrite;

        [XmlAttribute("period_mins")]
        public long period_mins;

        [XmlAttribute("enable")]
        public bool enable;

        /// <summary>
        /// With no attribute mapping, the query text is read from a child element named sql.
        /// </summary>
        public string sql = string.Empty;

        [XmlAttribute("send_type")]
        public string send_type;

        /// <summary>
        /// A shallow copy made by MemberwiseClone. Every field is a string or a value type, so the
        /// copy shares only immutable strings with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

}
