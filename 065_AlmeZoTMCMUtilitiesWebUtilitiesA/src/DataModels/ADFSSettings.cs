/*
 * JSON shapes for the ADFS settings. ADFSSettings, with its nested certificate summary, is what
 * GetADFSSettings returns, and ADFSSaveSetting is what SaveADFSSettings accepts. The JsonProperty
 * names set the JSON field names, which differ from the C# names for the server addresses.
 */
using Newtonsoft.Json;

namespace AlmeZo.TMCM.Utilities.WebUtilities.ADFS.DataModels
{
    public class ADFSSettings
    {
        [JsonProperty(PropertyName = "IsEnable")]
        public int IsEnable { get; set; }

        [JsonProperty(PropertyName = "IsChange")]
        public int IsChange { get; set; }

        [JsonProperty(PropertyName = "ServerIdentifierUri")]
        public string ServerIDUri { get; set; }

        [JsonProperty(PropertyName = "ServerSingleSignOnUrl")]
        public string ServerSSOUrl { get; set; }

        [JsonProperty(PropertyName = "ServerCertInfo")]
        public ADFSServerCertInfo ServerCert { get; set; }

        /// <summary>
        /// JsonIgnore keeps the raw base64 certificate out of serialized output, so only the
        /// ServerCertInfo summary is sent.
        /// </summary>
        [JsonIgnore]
        [JsonProperty(PropertyName = "ServerCertContent")]
        public string ServerCertBase64 { get; set; }
    }

    /// <summary>
    /// GetADFSSettings fills this summary. ValidFrom and ValidTo are preformatted strings, not
    /// dates.
    /// </summary>
    public class ADFSServerCertInfo
    {
        public string IssueTo { get; set; }
        public string IssueBy { get; set; }
        public string ValidFrom { get; set; }
        public string ValidTo { get; set; }
    }
    

    /// <summary>
    /// In a save request, an IsChange of 1 asks for the URIs and the certificate to be validated
    /// and stored. ServerCertContent may be PEM text with header lines and line breaks.
    /// </summary>
    public class ADFSSaveSetting
    {
        [JsonProperty(PropertyName = "IsEnable")]
        public int IsEnable { get; set; }

        [JsonProperty(PropertyName = "IsChange")]
        public int IsChange { get; set; }

        [JsonProperty(PropertyName = "ServerIdentifierUri")]
        public string ServerIDUri { get; set; }

        [JsonProperty(PropertyName = "ServerSingleSignOnUrl")]
        public string ServerSSOUrl { get; set; }

        [JsonProperty(PropertyName = "ServerCertContent")]
        public string ServerCertContent { get; set; }
    }    
}
