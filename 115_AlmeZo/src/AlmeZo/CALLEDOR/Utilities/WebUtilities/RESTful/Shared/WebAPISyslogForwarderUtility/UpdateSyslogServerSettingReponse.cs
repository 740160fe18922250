using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility
{
    /// <summary>
    /// Response paramters class for REST API: PUT /v1/cminterscvice/settings/syslog 
    /// </summary>
    public class UpdateSyslogServerSettingReponse
    {
        /// <summary>
        /// Create or update certificate result error code
        /// </summary>
        public GeneralError ErrorCode { get; set; }

        /// <summary>
        /// The certificate information of target server
        /// </summary>
        public CertificateInfo CertificateInfo { get; set; }

#region "Constructor"
        /// <summary>
        /// This is constructor of UpdateSyslogServerSettingReponse.
        /// </summary>
        public UpdateSyslogServerSettingReponse()
        {
            // CertificateInfo stays null unless the server setting was written; ErrorCode keeps
            // its enum default until the service sets it.
            CertificateInfo = null;
        }
#endregion
    }
}
