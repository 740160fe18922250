/*
 * Models the MDR settings exchanged as JSON: recipient selections, registration details, the last
 * polling and update times, and the enable and auto-approve switches. A second small model carries
 * only the Enabled flag. Several C# names differ from their JSON keys, so the JsonProperty names,
 * not the member names, set the wire format.
 */
using Newtonsoft.Json;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIMDRBackendUtility.DataModels
{
    /// <summary>
    /// Each selection, for users and for contact groups, and both the selected and the
    /// all-available sets, arrives as one string rather than a list.
    /// </summary>
    public class MDR_Recipients
    {
        [JsonProperty(PropertyName = "SelectedUserAccountList")]
        public string Recipient_Users { get; set; }

        [JsonProperty(PropertyName = "SelectedContactGroupList")]
        public string Recipient_Groups { get; set; }

        [JsonProperty(PropertyName = "AllSelectedUserAccountList")]
        public string Available_Users { get; set; }

        [JsonProperty(PropertyName = "AllSelectedContactGroupList")]
        public string Available_Groups { get; set; }
    }

    public class MDR_Settings
    {
        /// <summary>
        /// Recipients is a public field, not a property; Newtonsoft still reads and writes it under
        /// the "Recipients" key because of the attribute.
        /// </summary>
        [JsonProperty(PropertyName = "Recipients")]
        public MDR_Recipients Recipients;

        [JsonProperty(PropertyName = "LastDeployCertCTID")]
        public string LastDeployCertCTID { get; set; }

        [JsonProperty(PropertyName = "isOldTICAgentInstalled")]
        public bool IsOldAgentExist { get; set; }

        [JsonProperty(PropertyName = "Enabled")]
        public bool Enabled { get; set; }

        [JsonProperty(PropertyName = "AutoApprove")]
        public bool AutoApproval { get; set; }

        [JsonProperty(PropertyName = "ServiceToken")]
        public string ServiceToken { get; set; }

        [JsonProperty(PropertyName = "SenderID")]
        public string SenderID { get; set; }
        
        /// <summary>
        /// MDRBackendResource.IsRegistered relies on this value alone: a null or empty address
        /// counts as not registered.
        /// </summary>
        [JsonProperty(PropertyName = "ServerAddr")]
        public string ServerAddress { get; set; }

        [JsonProperty(PropertyName = "RegisterTime")]
        public string RegisterTime { get; set; }

        [JsonProperty(PropertyName = "LastTaskPollingTime")]
        public string LastTaskPollingTime { get; set; }

        [JsonProperty(PropertyName = "LastTaskUpdateTime")]
        public string LastTaskUpdateTime { get; set; }
    }

    /// <summary>
    /// Uses the same "Enabled" key as MDR_Settings, so the same JSON flag binds to either model.
    /// </summary>
    public class MDR_Enabled
    {
        [JsonProperty(PropertyName = "Enabled")]
        public bool Enabled { get; set; }
    }
}
