/*
 * Data contracts for the module status reply, serialized by Newtonsoft.Json with key names fixed
 * by JsonProperty. ModuleStatusResponse nests ServerStatus, which nests ApexOneStatus under the
 * key "ApexOne" and ApexOneMacStatus under "ApexOneMac", giving a body shaped like
 * {"IsEnableSampleSubmission":false,"ServerStatus":{"ApexOne":{...},"ApexOneMac":{...}},"HaveSaaSApexOneServer":false}.
 * Every nested object is created by a field initializer, so a new response serializes with all
 * flags false and no null branches unless a setter assigns null.
 */
using Newtonsoft.Json;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared
{
    public class ApexOneStatus
    {
        private bool m_HaveiVPLicense;

        [JsonProperty(PropertyName = "HaveiVPLicense")]
        public bool HaveiVPLicense
        {
            get { return m_HaveiVPLicense; }
            set { m_HaveiVPLicense = value; }
        }

        private bool m_HaveiACLicense;

        [JsonProperty(PropertyName = "HaveiACLicense")]
        public bool HaveiACLicense
        {
            get { return m_HaveiACLicense; }
            set { m_HaveiACLicense = value; }
        }

        private bool m_HaveiESLicense;

        [JsonProperty(PropertyName = "HaveiESLicense")]
        public bool HaveiESLicense
        {
            get { return m_HaveiESLicense; }
            set { m_HaveiESLicense = value; }
        }
    }

    public class ApexOneMacStatus
    {
        private bool m_HaveiESLicense;

        [JsonProperty(PropertyName = "HaveiESLicense")]
        public bool HaveiESLicense
        {
            get { return m_HaveiESLicense; }
            set { m_HaveiESLicense = value; }
        }
    }

    public class ServerStatus
    {
        private ApexOneStatus m_ApexOneStatus = new ApexOneStatus();

        /// <summary>
        /// The JSON key is "ApexOne" rather than the property name, so clients read these three
        /// flags under that key.
        /// </summary>
        [JsonProperty(PropertyName = "ApexOne")]
        public ApexOneStatus ApexOneStatus
        {
            get { return m_ApexOneStatus; }
            set { m_ApexOneStatus = value; }
        }

        private ApexOneMacStatus m_ApexOneMacStatus = new ApexOneMacStatus();

        /// <summary>
        /// Serialized under "ApexOneMac"; this type carries only the HaveiESLicense flag.
        /// </summary>
        [JsonProperty(PropertyName = "ApexOneMac")]
        public ApexOneMacStatus ApexOneMacStatus
        {
            get { return m_ApexOneMacStatus; }
            set { m_ApexOneMacStatus = value; }
        }
    }

    public class ModuleStatusResponse
    {
        /// <summary>
        /// Created here so callers can assign response.ServerStatus.ApexOneStatus flags straight
        /// after constructing the response.
        /// </summary>
        private ServerStatus m_ServerStatus = new ServerStatus();

        private bool m_IsEnableSampleSubmission;
        [JsonProperty(PropertyName = "IsEnableSampleSubmission")]
        public bool IsEnableSampleSubmission
        {
            get { return m_IsEnableSampleSubmission; }
            set { m_IsEnableSampleSubmission = value; }
        }

        [JsonProperty(PropertyName = "ServerStatus")]
        public ServerStatus ServerStatus
        {
            get { return m_ServerStatus; }
            set { m_ServerStatus = value; }
        }

        private bool m_HaveSaaSApexOneServer;
        [JsonProperty(PropertyName = "HaveSaaSApexOneServer")]
        public bool HaveSaaSApexOneServer
        {
            get { return m_HaveSaaSApexOneServer; }
            set { m_HaveSaaSApexOneServer = value; }
        }
    }
}
