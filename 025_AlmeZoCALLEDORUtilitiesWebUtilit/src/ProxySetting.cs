/*
 * Carries proxy configuration from a JSON reply, split into four key groups by prefix: EXT_, WTP_,
 * INT_ and SPS_, plus CCFR_ENABLE. Every property is a plain get/set over a private field, and
 * Json.NET maps it by the name in its JsonProperty attribute. PostDataToOSCE deserializes a
 * PROXY_SETTING reply into ProxySettingObject, whose Setting is this class, and returns it through
 * its out parameter. Flags, protocols and ports are ints, while servers, users and the *_PWD_ENC
 * values are strings.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.SingleConsoleUtility
{
    using Newtonsoft.Json;

    public class ProxySetting
    {
        #region Proxy Setting - External
        /// <summary>
        /// Flags here are ints exactly as sent in the JSON, not bools. This class gives no meaning
        /// to particular values.
        /// </summary>
        [JsonProperty(PropertyName = "USE_EXT_PROXY")]
        public int EnableExternalProxy
        {
            get { return enableExternalProxy_; }
            set { enableExternalProxy_ = value; }
        }

        /// <summary>
        /// The protocol is an int code passed through unchanged, and nothing in this class defines
        /// what its values mean.
        /// </summary>
        [JsonProperty(PropertyName = "EXT_PROXY_PROTOCOL")]
        public int ExternalProxyProtocol
        {
            get { return externalProxyProtocol_; }
            set { externalProxyProtocol_ = value; }
        }

        [JsonProperty(PropertyName = "EXT_PROXY_SERVER")]
        public string ExternalProxyServer
        {
            get { return externalProxyServer_; }
            set { externalProxyServer_ = value; }
        }

        /// <summary>
        /// The port is any int taken from the JSON. No range check is applied, and a missing key
        /// gives 0.
        /// </summary>
        [JsonProperty(PropertyName = "EXT_PROXY_PORT")]
        public int ExternalProxyPort
        {
            get { return externalProxyPort_; }
            set { externalProxyPort_ = value; }
        }

        [JsonProperty(PropertyName = "EXT_PROXY_USER")]
        public string ExternalProxyUser
        {
            get { return externalProxyUser_; }
            set { externalProxyUser_ = value; }
        }

        /// <summary>
        /// Each group has three password fields, PWD_SET, PWD_EDITED and PWD_ENC, kept as
        /// independent properties. Nothing here ties the two flags to whether the string is empty.
        /// </summary>
        [JsonProperty(PropertyName = "EXT_PROXY_PWD_SET")]
        public int IsExternalProxyPasswordSet
        {
            get { return isExternalProxyPasswordSet_; }
            set { isExternalProxyPasswordSet_ = value; }
        }

        [JsonProperty(PropertyName = "EXT_PROXY_PWD_EDITED")]
        public int IsExternalProxyPasswordEdited
        {
            get { return isExternalProxyPasswordEdited_; }
            set { isExternalProxyPasswordEdited_ = value; }
        }

        /// <summary>
        /// The PWD_ENC value is stored exactly as the JSON string holds it, with no encoding or
        /// decoding done in this class.
        /// </summary>
        [JsonProperty(PropertyName = "EXT_PROXY_PWD_ENC")]
        public string ExternalProxyPassword
        {
            get { return externalProxyPassword_; }
            set { externalProxyPassword_ = value; }
        }
        #endregion

        #region Proxy Setting - WTP
        /// <summary>
        /// The WTP group has only enable, user and password keys. It has no server, port or
        /// protocol of its own.
        /// </summary>
        [JsonProperty(PropertyName = "WTP_ENABLE")]
        public int EnableClientProxy
        {
            get { return enableClientProxy_; }
            set { enableClientProxy_ = value; }
        }

        [JsonProperty(PropertyName = "WTP_USER")]
        public string ClientProxyUser
        {
            get { return clientProxyUser_; }
            set { clientProxyUser_ = value; }
        }

        [JsonProperty(PropertyName = "WTP_PWD_SET")]
        public int IsClientProxyPasswordSet
        {
            get { return isClientProxyPasswordSet_; }
            set { isClientProxyPasswordSet_ = value; }
        }

        [JsonProperty(PropertyName = "WTP_PWD_EDITED")]
        public int IsClientProxyPasswordEdited
        {
            get { return isClientProxyPasswordEdited_; }
            set { isClientProxyPasswordEdited_ = value; }
        }

        [JsonProperty(PropertyName = "WTP_PWD_ENC")]
        public string ClientProxyPassword
        {
            get { return clientProxyPassword_; }
            set { clientProxyPassword_ = value; }
        }
        #endregion

        #region Proxy Setting - Internal
        /// <summary>
        /// The INT_ group mirrors the EXT_ layout key for key and differs only in its prefix.
        /// </summary>
        [JsonProperty(PropertyName = "USE_INT_PROXY")]
        public int EnableInternalProxy
        {
            get { return enableInternalProxy_; }
            set { enableInternalProxy_ = value; }
        }

        [JsonProperty(PropertyName = "INT_PROXY_PROTOCOL")]
        public int InternalProxyProtocol
        {
            get { return internalProxyProtocol_; }
            set { internalProxyProtocol_ = value; }
        }

        [JsonProperty(PropertyName = "INT_PROXY_SERVER")]
        public string InternalProxyServer
        {
            get { return internalProxyServer_; }
            set { internalProxyServer_ = value; }
        }

        [JsonProperty(PropertyName = "INT_PROXY_PORT")]
        public int InternalProxyPort
        {
            get { return internalProxyPort_; }
            set { internalProxyPort_ = value; }
        }

        [JsonProperty(PropertyName = "INT_PROXY_USER")]
        public string InternalProxyUser
        {
            get { return internalProxyUser_; }
            set { internalProxyUser_ = value; }
        }

        [JsonProperty(PropertyName = "INT_PROXY_PWD_SET")]
        public int IsInternalProxyPasswordSet
        {
            get { return isInternalProxyPasswordSet_; }
            set { isInternalProxyPasswordSet_ = value; }
        }

        [JsonProperty(PropertyName = "INT_PROXY_PWD_EDITED")]
        public int IsInternalProxyPasswordEdited
        {
            get { return isInternalProxyPasswordEdited_; }
            set { isInternalProxyPasswordEdited_ = value; }
        }

        [JsonProperty(PropertyName = "INT_PROXY_PWD_ENC")]
        public string InternalProxyPassword
        {
            get { return internalProxyPassword_; }
            set { internalProxyPassword_ = value; }
        }
        #endregion

        #region SPS Proxy Setting
        /// <summary>
        /// CCFR_ENABLE is a separate flag beside USE_SPS_PROXY. Both are read independently, and
        /// neither is checked against the other.
        /// </summary>
        [JsonProperty(PropertyName = "CCFR_ENABLE")]
        public int IsSupportSPSProxy
        {
            get { return isSupportSPSProxy_; }
            set { isSupportSPSProxy_ = value; }
        }

        [JsonProperty(PropertyName = "USE_SPS_PROXY")]
        public int EnableSPSProxy
        {
            get { return enableSPSProxy_; }
            set { enableSPSProxy_ = value; }
        }

        [JsonProperty(PropertyName = "SPS_PROXY_SERVER")]
        public string SPSProxyServer
        {
            get { return spsProxyServer_; }
            set { spsProxyServer_ = value; }
        }

        /// <summary>
        /// Unlike the EXT_ and INT_ groups, the SPS group has no protocol key.
        /// </summary>
        [JsonProperty(PropertyName = "SPS_PROXY_PORT")]
        public int SPSProxyPort
        {
            get { return spsProxyPort_; }
            set { spsProxyPort_ = value; }
        }

        [JsonProperty(PropertyName = "SPS_PROXY_USER")]
        public string SPSProxyUser
        {
            get { return spsProxyUser_; }
            set { spsProxyUser_ = value; }
        }

        /// <summary>
        /// The SPS group carries the user twice, as SPS_PROXY_USER and SPS_PROXY_USER_ENC. This
        /// class treats them as two unrelated fields.
        /// </summary>
        [JsonProperty(PropertyName = "SPS_PROXY_USER_ENC")]
        public string SPSProxyEncryptedUser
        {
            get { return spsProxyEncryptedUser_; }
            set { spsProxyEncryptedUser_ = value; }
        }

        [JsonProperty(PropertyName = "SPS_PROXY_PWD_SET")]
        public int IsSPSProxyPasswordSet
        {
            get { return isSPSProxyPasswordSet_; }
            set { isSPSProxyPasswordSet_ = value; }
        }

        [JsonProperty(PropertyName = "SPS_PROXY_PWD_EDITED")]
        public int IsSPSProxyPasswordEdited
        {
            get { return isSPSProxyPasswordEdited_; }
            set { isSPSProxyPasswordEdited_ = value; }
        }

        [JsonProperty(PropertyName = "SPS_PROXY_PWD_ENC")]
        public string SPSProxyPassword
        {
            get { return spsProxyPassword_; }
            set { spsProxyPassword_ = value; }
        }
        #endregion

        /// <summary>
        /// String fields start as string.Empty, so a new instance, or a reply missing a key, yields
        /// "" rather than null. A key present with a JSON null is still set to null under
        /// Json.NET's default handling. Int fields start at 0.
        /// </summary>
        private int enableExternalProxy_;
        private int externalProxyProtocol_;
        private string externalProxyServer_ = string.Empty;
        private int externalProxyPort_;
        private string externalProxyUser_ = string.Empty;
        private int isExternalProxyPasswordSet_;
        private int isExternalProxyPasswordEdited_;
        private string externalProxyPassword_ = string.Empty;

        /// <summary>
        /// PostDataToOSCE logs some of these at debug level right after deserialization: the WTP
        /// and INT_ enable and user values, the INT_ server and port, and the SPS enable, server,
        /// port and user.
        /// </summary>
        private int enableClientProxy_;
        private string clientProxyUser_ = string.Empty;
        private int isClientProxyPasswordSet_;
        private int isClientProxyPasswordEdited_;
        private string clientProxyPassword_ = string.Empty;

        private int enableInternalProxy_;
        private int internalProxyProtocol_;
        private string internalProxyServer_ = string.Empty;
        private int internalProxyPort_;
        private string internalProxyUser_ = string.Empty;
        private int isInternalProxyPasswordSet_;
        private int isInternalProxyPasswordEdited_;
        private string internalProxyPassword_ = string.Empty;

        /// <summary>
        /// The SPS block has nine fields against eight for EXT_ and INT_. It adds the second user
        /// field and CCFR_ENABLE and has no protocol.
        /// </summary>
        private int isSupportSPSProxy_;
        private int enableSPSProxy_;
        private string spsProxyServer_ = string.Empty;
        private int spsProxyPort_;
        private string spsProxyUser_ = string.Empty;
        private string spsProxyEncryptedUser_ = string.Empty;
        private int isSPSProxyPasswordSet_;
        private int isSPSProxyPasswordEdited_;
        private string spsProxyPassword_ = string.Empty;
    }
}
