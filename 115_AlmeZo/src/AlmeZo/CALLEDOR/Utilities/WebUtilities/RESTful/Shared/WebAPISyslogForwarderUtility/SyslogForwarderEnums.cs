/*
 * Shared enum values for the syslog forwarder: output formats, validation results, event group and
 * subgroup ids, and the proxy and server transport protocols.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility
{

    public enum SyslogFormat
    {
        CALLEDOR,
        CEF,
        LEEF
    };

    public enum ValidateErrorCode
    {
        /// <summary>
        /// Zero marks success, so a default-initialized ValidateErrorCode reads as Valid.
        /// </summary>
        Valid = 0,
        ProxyIsNotEnable = 1,
        Socks4andSocks5ProxyAreNotSetMsg = 2,
        ExceedTheMaximum = 3,
        NotBase64String = 4,
        NotX509CertFormat = 5
    }

    public enum SyslogGroupId
    {
        SecurityLog = 1,    // security log
        ProductionLog = 2   // product log
    }

    public enum SyslogSubGroupId
    {
        SystemEvent = 1,
        NetworkEvent = 2,
        DataProtectionEvent = 3,
        ManagedProductEvent = 4
    }

    public enum ProxyConnectProtocol

    {
        /// <summary>
        /// NONE is zero, so an unset ProxyConnectProtocol means no proxy.
        /// </summary>
        NONE = 0,
        HTTP = 1,
        SOCK4 = 2,
        SOCK5 = 3,
    };

    public enum SyslogServreConnectProtocol
    {
        /// <summary>
        /// The later members get the implicit values 1 and 2.
        /// </summary>
        UDP = 0,
        TCP,
        SecureTCP
    };
}
