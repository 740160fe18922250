using System.Collections.Generic;
using Newtonsoft.Json;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility
{
    /// <summary>
    /// The settings of a syslog server
    /// </summary>
    public class SyslogServerSettingEntity
    {
        /// <summary>
        /// The server ID setting begin from number 1.
        /// </summary>
        public string ServerID { get; set; }

        /// <summary>
        /// The flag shows setting this syslog server is enabled or not.
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// The address of syslog server
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// The port number of syslog server
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// The connection type of server connection.
        /// </summary>
        public SyslogServreConnectProtocol ConnectProtocol { get; set; }

        /// <summary>
        /// This flag shows whether the remote Syslog server certificate is checked if the Protocol is set to SSL_TCP
        /// </summary>
        public bool ByPassRemoteCert { get; set; }

        /// <summary>
        /// This flag shows whether using proxy server or not.
        /// </summary>
        public bool EnableProxy { get; set; }

        /// <summary>
        /// The Syslog message data format which will be forwarded to syslog server.
        /// </summary>
        public SyslogFormat SyslogOutputFormat { get; set; }

        /// <summary>
        /// The frequency of syslog server will receive syslog messages.
        /// </summary>
        public ScheduleFrequency Frequency { get; set; }

        /// <summary>
        /// The last time messages were forwarded successfully
        /// </summary>
        public string LastSuccessTime { get; set; }

        /// <summary>
        /// The certificate information of syslog server
        /// </summary>
        public CertificateInfo CertificateInfo { get; set; }

        /// <summary>
        /// The setting of enabled/disabled syslog group events
        /// </summary>
        [JsonProperty(PropertyName = "Group")]
        public List<SyslogEventInfo> GroupList { get; set; }

        /// <summary>
        /// The setting of enabled/disabled syslog sub group events
        /// </summary>
        [JsonProperty(PropertyName = "Event")]
        public List<SyslogEventInfo> EventList { get; set; }

#region "Constructor"
        /// <summary>
        /// This is constructor of SyslogServerSettingEntity.
        /// </summary>
        public SyslogServerSettingEntity()
        {
            // The defaults describe a disabled UDP server with CEF output and no address.
            ServerID = "1";
            Enable = false;
            Address = null;
            Port = 0;
            ConnectProtocol = SyslogServreConnectProtocol.UDP;
            ByPassRemoteCert = true;
            EnableProxy = false;
            SyslogOutputFormat = SyslogFormat.CEF;
            Frequency = new ScheduleFrequency();
            LastSuccessTime = string.Empty;
            // This stays null until the service fills it from the certificate utility.
            CertificateInfo = null;
            // Both lists start empty because GetAllSettings adds entries into them directly
            // without a null check.
            GroupList = new List<SyslogEventInfo>();
            EventList = new List<SyslogEventInfo>();
        }
#endregion
    }
}
