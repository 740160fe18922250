// Written from its callers (126 ScanFileHelper, ServerAliveInfoDataTable; 135 message senders), imported
// as Core.Common.CommonDefinition.CommandSetting.
using Newtonsoft.Json.Linq;

namespace Core.Common.CommonDefinition.CommandSetting
{
    /// <summary>The IoC log kinds ScanFileHelper converts: the scan file types of ScanFileType (IOC, IOC_QUICKINV, DISKSCAN_IOC).</summary>
    public enum IoCLogType
    {
        GENERAL_LOG = 3,
        DISK_ACCESS_LOG = 6,
        INSTANT_DEBUG_LOG = 99,
    }

    /// <summary>The reply standing for a server that failed (read back by 124's TsErrorRespAggregator).</summary>
    public class ErrorServerResponseContent
    {
        public int httpCode { get; set; }
        public int codeType { get; set; }
        public string serverName { get; set; }
        public string serverGuid { get; set; }
        public int statusCode { get; set; }
        public string message { get; set; }
        public JObject content { get; set; }
    }
}
