/*
 * Holds one endpoint's descriptive fields as plain auto-properties with no checks or defaults, so
 * every string starts as null and every number or flag as zero or false.
 */
namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    public class EndpointInfo
    {
        public string ClientGuid { get; set; }
        public string MachineGuid { get; set; }
        public string MachineType { get; set; }
        public string MachineTypeDisplayName { get; set; }
        public string MachineName { get; set; }
        /// <summary>
        /// The address lists are single strings; nothing here splits or parses them, so callers
        /// must agree on the separator themselves.
        /// </summary>
        public string IPAddressList { get; set; }
        public string MACAddressList { get; set; }
        public string OSType { get; set; }
        public string OSTypeDisplayName { get; set; }
        public string ServerGuid { get; set; }
        public int ProductType { get; set; }
        public int ProductPluginID { get; set; }
        public int IsolateStatus { get; set; }
        public string IsolateStatusDisplayName { get; set; }
        public bool IsOnline { get; set; }
        public bool IsEnable { get; set; }
        public bool IsImportant { get; set; }
        /// <summary>
        /// LabelGuids is likewise one string rather than a collection.
        /// </summary>
        public string LabelGuids { get; set; }
        public string UserGuid { get; set; }
        public string UserName { get; set; }
        public string UserProxyMail { get; set; }
    }
}
