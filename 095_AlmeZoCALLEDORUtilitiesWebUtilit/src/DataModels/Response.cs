/*
 * Defines the JSON shapes that the MDR backend resource returns to clients. The list responses
 * share one pattern: a root holds the records under "Data" and a GeneralMeta under "Meta", and the
 * task and inquiry roots also carry a total count. The resource passes an empty root to the
 * database utility to fill, then sets its Meta. Task records describe a task and its target count,
 * and the matching command records describe each targeted agent, with its host, IP addresses and
 * user. Timestamps are kept as strings and are not parsed here.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIMDRBackendUtility.DataModels
{
    /// <summary>
    /// These properties have no JsonProperty attributes, so the keys are exactly Result, ErrorCode
    /// and ErrorMsg. All three are strings, and ReturnCodeUtility sets Result to "1" or "0".
    /// </summary>
    public class GeneralMeta
    {
        public string Result { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
    }

    /// <summary>
    /// Used on its own for update responses, which return only a status and no data.
    /// </summary>
    public class GeneralMetaRoot
    {
        [JsonProperty(PropertyName = "Meta")]
        public GeneralMeta meta { get; set; }
    }

    public class MDR_PendingTaskInfoListRoot
    {
        [JsonProperty(PropertyName = "Data")]
        public List<MDR_PendingTaskInfo> pendingTaskInfoList { get; set; }

        /// <summary>
        /// An int, so a response missing this key deserializes to 0 rather than null.
        /// </summary>
        [JsonProperty(PropertyName = "TotalTaskCount")]
        public int totalTaskCount { get; set; }

        [JsonProperty(PropertyName = "Meta")]
        public GeneralMeta meta { get; set; }
    }

    public class MDR_PendingTaskInfo
    {
        [JsonProperty(PropertyName = "WarningCounts")]
        public int warningCounts { get; set; }

        [JsonProperty(PropertyName = "TaskID")]
        public string taskId { get; set; }

        [JsonProperty(PropertyName = "Description")]
        public string description { get; set; }

        /// <summary>
        /// The JSON key "Command" binds to taskType. Renaming the property leaves the wire format
        /// unchanged, but changing PropertyName breaks the mapping.
        /// </summary>
        [JsonProperty(PropertyName = "Command")]
        public string taskType { get; set; }

        [JsonProperty(PropertyName = "Created")]
        public string createTime { get; set; }

        /// <summary>
        /// Pending tasks use the key "Expired", while history tasks use "ExpirationTime"; the two
        /// must stay distinct.
        /// </summary>
        [JsonProperty(PropertyName = "Expired")]
        public string expirationTime { get; set; }

        /// <summary>
        /// The flag is held as a short number rather than a bool, as are the importance flags on
        /// command records.
        /// </summary>
        [JsonProperty(PropertyName = "IsExpandable")]
        public short isExpandable { get; set; }

        [JsonProperty(PropertyName = "FileCollection")]
        public List<string> fileCollection { get; set; }

        /// <summary>
        /// The "Targets" key binds to pendingCount here, but to targetCount on history task
        /// records.
        /// </summary>
        [JsonProperty(PropertyName = "Targets")]
        public int pendingCount { get; set; }
    }

    public class MDR_PendingCommandInfoListRoot
    {
        [JsonProperty(PropertyName = "Data")]
        public List<MDR_PendingCommandInfo> pendingCommandInfoList { get; set; }

        [JsonProperty(PropertyName = "Meta")]
        public GeneralMeta meta { get; set; }
    }       

    public class MDR_PendingCommandInfo
    {
        [JsonProperty(PropertyName = "CommandID")]
        public string commandId { get; set; }

        [JsonProperty(PropertyName = "TaskID")]
        public string taskId { get; set; }

        [JsonProperty(PropertyName = "Hostname")]
        public string hostName { get; set; }

        [JsonProperty(PropertyName = "IsImportantAgent")]
        public short isImportantAgent { get; set; }
        
        /// <summary>
        /// A list, because one host can carry several addresses.
        /// </summary>
        [JsonProperty(PropertyName = "IPAddress")]
        public List<string> ipAddress { get; set; }

        [JsonProperty(PropertyName = "User")]
        public string user { get; set; }

        [JsonProperty(PropertyName = "IsImportantUser")]
        public short isImportantUser { get; set; }

        [JsonProperty(PropertyName = "AgentStatus")]
        public string agentStatus { get; set; }
    }

    public class MDR_HistoryTaskInfoListRoot
    {
        [JsonProperty(PropertyName = "Data")]
        public List<MDR_HistoryTaskInfo> historyTaskInfoList { get; set; }

        [JsonProperty(PropertyName = "TotalTaskCount")]
        public int totalTaskCount { get; set; }

        [JsonProperty(PropertyName = "Meta")]
        public GeneralMeta meta { get; set; }
    }

    public class MDR_HistoryTaskInfo
    {
        [JsonProperty(PropertyName = "TaskID")]
        public string taskId { get; set; }

        [JsonProperty(PropertyName = "Description")]
        public string description { get; set; }

        [JsonProperty(PropertyName = "Command")]
        public string taskType { get; set; }

        [JsonProperty(PropertyName = "FileCollection")]
        public List<string> fileCollection { get; set; }

        [JsonProperty(PropertyName = "IsExpandable")]
        public short isExpandable { get; set; }

        [JsonProperty(PropertyName = "TaskStatus")]
        public string taskStatus { get; set; }

        [JsonProperty(PropertyName = "Created")]
        public string createdDateTime { get; set; }

        [JsonProperty(PropertyName = "ExpirationTime")]
        public string expiredDateTime { get; set; }

        [JsonProperty(PropertyName = "LastUpdated")]
        public string lastUpdatedDateTime { get; set; }

        [JsonProperty(PropertyName = "Targets")]
        public int targetCount { get; set; }
    }

    public class MDR_HistoryCommandInfoListRoot
    {
        [JsonProperty(PropertyName = "Data")]
        public List<MDR_HistoryCommandInfo> historyCommandInfoList { get; set; }

        [JsonProperty(PropertyName = "Meta")]
        public GeneralMeta meta { get; set; }
    }

    public class MDR_HistoryCommandInfo
    {
        [JsonProperty(PropertyName = "CommandID")]
        public string commandId { get; set; }

        [JsonProperty(PropertyName = "CommandStatus")]
        public string commandStatus { get; set; }

        [JsonProperty(PropertyName = "Hostname")]
        public string hostName { get; set; }

        [JsonProperty(PropertyName = "IsImportantAgent")]
        public short isImportantAgent { get; set; }

        [JsonProperty(PropertyName = "IPAddress")]
        public List<string> ipAddress { get; set; }

        [JsonProperty(PropertyName = "User")]
        public string user { get; set; }

        [JsonProperty(PropertyName = "IsImportantUser")]
        public short isImportantUser { get; set; }

        /// <summary>
        /// The JSON key "TriggeredTime" binds to the property triggeredDateTimeTime.
        /// </summary>
        [JsonProperty(PropertyName = "TriggeredTime")]
        public string triggeredDateTimeTime { get; set; }

        [JsonProperty(PropertyName = "TriggeredBy")]
        public string triggeredBy { get; set; }

        [JsonProperty(PropertyName = "LastUpdated")]
        public string lastUpdatedDateTime { get; set; }              
    }

    public class MDR_AdditionalInqueryInfoListRoot
    {
        [JsonProperty(PropertyName = "Data")]
        public List<MDR_AdditionalInqueryInfo> additionalInqueryInfoList { get; set; }

        /// <summary>
        /// Inquiry lists report their total under "TotalInquiryCount", not "TotalTaskCount".
        /// </summary>
        [JsonProperty(PropertyName = "TotalInquiryCount")]
        public int totalInquiryCount { get; set; }

        [JsonProperty(PropertyName = "Meta")]
        public GeneralMeta meta { get; set; }
    }

    public class MDR_AdditionalInqueryInfo
    {
        [JsonProperty(PropertyName = "StartTime")]
        public string startTime { get; set; }

        [JsonProperty(PropertyName = "EndTime")]
        public string endTime { get; set; }

        /// <summary>
        /// This key starts lower-case, unlike the others. Both the raw status and the display
        /// status are kept, as are the raw and display target types.
        /// </summary>
        [JsonProperty(PropertyName = "rawStatus")]
        public string rawStatus { get; set; }

        [JsonProperty(PropertyName = "Status")]
        public string status { get; set; }

        [JsonProperty(PropertyName = "Type")]
        public string taskType { get; set; }

        [JsonProperty(PropertyName = "TargetType")]
        public string targetType { get; set; }

        [JsonProperty(PropertyName = "RawTargetType")]
        public string rawTargetType { get; set; }

        [JsonProperty(PropertyName = "Agents")]
        public List<string> agents { get; set; }
    }             

    /// <summary>
    /// Without attributes this serializes with the lower-case keys "data" and "meta", unlike the
    /// "Meta" key on the other roots.
    /// </summary>
    public class MDRSetting_Resp
    {
        public MDR_Settings data { get; set; }
        public GeneralMeta meta { get; set; }
    }

    /// <summary>
    /// Without attributes the JSON keys are the property names as written: ori_ip, ori_hostname and
    /// ori_guid.
    /// </summary>
    public class MatchCriteria
    {
        public string ori_ip { get; set; }
        public string ori_hostname { get; set; }
        public string ori_guid { get; set; }
    }
}
