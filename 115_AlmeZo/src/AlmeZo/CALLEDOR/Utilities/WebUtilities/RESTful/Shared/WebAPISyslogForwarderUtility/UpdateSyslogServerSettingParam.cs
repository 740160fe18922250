using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility
{
    /// <summary>
    /// Request paramters class for REST API: PUT /v1/cmservice/settings/syslog 
    /// </summary>
    public class UpdateSyslogServerSettingParam
    {
        /// <summary>
        /// The server ID setting begin from number 1.
        /// </summary>
        [JsonIgnore]
        public string ServerID { get; set; }

        /// <summary>
        /// The flag shows setting this syslog server is enabled or not.
        /// </summary>
        [Required(ErrorMessage = "Enable is required")]
        public bool? Enable { get; set; }

        /// <summary>
        /// The address of syslog server
        /// </summary>
        [Required(ErrorMessage = "Address is required")]
        [StringLength(256, ErrorMessage = "Max length of Address is 256")]
        public string Address { get; set; }

        /// <summary>
        /// The port number of syslog server
        /// </summary>
        [Required(ErrorMessage = "Port is required")]
        public int? Port { get; set; }

        /// <summary>
        /// The connection type of server connection. (1) Protocol.UDP (2) Protocol.TCP (3) Protocol.SSL_TCP
        /// </summary>
        [Required(ErrorMessage = "ConnectProtocol is required")]
        public SyslogServreConnectProtocol? ConnectProtocol { get; set; }

        /// <summary>
        /// This flag shows whether CALLEDOR will check the remote Syslog server certificate if the Protocol is set to SSL_TCP
        /// </summary>
        [Required(ErrorMessage = "ByPassRemoteCert is required")]
        public bool? ByPassRemoteCert { get; set; }

        /// <summary>
        /// This flag shows whether using proxy server or not. 
        /// </summary>
        [Required(ErrorMessage = "EnableProxy is required")]
        public bool? EnableProxy { get; set; }

        /// <summary>
        /// The Syslog message data format which will be forwarded to syslog server. Can be (0) CEF or (1) LEEF.
        /// </summary>
        [Required(ErrorMessage = "SyslogOutputFormat is required")]
        public SyslogFormat? SyslogOutputFormat { get; set; }

        /// <summary>
        /// The frequency of syslog server will receive syslog messages. 
        /// </summary>
        [Required(ErrorMessage = "Frequency is required")]
        public ScheduleFrequency Frequency { get; set; }

        /// <summary>
        /// This is target server certificate file content. It should be a base64 string.
        /// </summary>
        public string CertificateContent { get; set; }

        /// <summary>
        /// The setting of enabled/disabled syslog group events
        /// </summary>
        [JsonProperty(PropertyName = "Group")]
        [CollectionValidation(IsRequired = false)]
        public List<SyslogEventInfo> GroupList { get; set; }

        /// <summary>
        /// The setting of enabled/disabled syslog sub group events
        /// </summary>
        [JsonProperty(PropertyName = "Event")]
        [CollectionValidation(IsRequired = false)]
        public List<SyslogEventInfo> EventList { get; set; }

#region "Constructor"
        /// <summary>
        /// This is constructor of UpdateSyslogServerSettingParam.
        /// </summary>
        public UpdateSyslogServerSettingParam()
        {
            // ServerID is JsonIgnore, so the request body never sets it. The target id is the
            // serverId argument passed to UpdateSettingByServerId.
            ServerID = "1";
            // Nullable fields start null so that Required can tell an omitted value from a false
            // or zero one.
            Enable = null;
            Address = null;
            Port = null;
            ConnectProtocol = null;
            ByPassRemoteCert = null;
            EnableProxy = null;
            SyslogOutputFormat = null;
            // Frequency starts null, so an omitted schedule fails Required here and again in
            // IsNewSettingDataValid.
            Frequency = null;
            // Empty means no certificate was supplied; IsNewSettingDataValid skips certificate
            // validation for null or empty content.
            CertificateContent = string.Empty;
            // When Group or Event is left out, the lists stay empty and the later Concat produces
            // an empty event list.
            GroupList = new List<SyslogEventInfo>(0);
            EventList = new List<SyslogEventInfo>(0);
        }
#endregion
    }
}
