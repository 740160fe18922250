namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility
{
    /// <summary>
    /// The certificate information of a syslog server
    /// </summary>
    public class CertificateInfo
    {
        /// <summary>
        /// The subject the certificate is issued to
        /// </summary>
        public string IssueTo { get; set; }

        /// <summary>
        /// The issuer of the certificate
        /// </summary>
        public string IssueBy { get; set; }

        /// <summary>
        /// The end of the validity period
        /// </summary>
        public string ValidTo { get; set; }

        /// <summary>
        /// The start of the validity period
        /// </summary>
        public string ValidFrom { get; set; }

#region "Constructor"
        /// <summary>
        /// This is constructor of CertificateInfo.
        /// </summary>
        public CertificateInfo()
        {
            // All four start empty rather than null, so a record built without certificate data
            // serializes as empty strings.
            IssueTo = string.Empty;
            IssueBy = string.Empty;
            ValidTo = string.Empty;
            ValidFrom = string.Empty;
        }
#endregion
    }
}
