// Written from its callers (142 ServerService, 125-135): a managed server as the Core pipeline reads it.
namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    public class TMCMServerEntity
    {
        public string ServerID { get; set; }
        public string ServerName { get; set; }
        public string DisplayName { get; set; }
        public string ProductID { get; set; }
        public string Protocol { get; set; }
        public string Host { get; set; }
        public string Port { get; set; }
        public TMCMSingleSignOnInfo SSO { get; set; }
        /// <summary>Extra JSON the Core layer attaches (server alive / SSO status).</summary>
        public string Others { get; set; }
    }

    /// <summary>Base of the SDK's own exceptions (SCOConnectionException).</summary>
    public class TmcmException : System.Exception
    {
        public TmcmException(string message) : base(message) { }
    }
}
