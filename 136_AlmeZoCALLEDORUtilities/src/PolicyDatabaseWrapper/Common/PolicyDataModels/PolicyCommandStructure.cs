/*
 * Declares data shapes that Newtonsoft.Json maps to and from JSON: a managed_settings array of
 * component entries, each with a name, a version and a list of resource IDs, and a source-setting
 * wrapper whose DDCloud member nests a status string and an account record.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PolicyDatabaseWrapper.Common.PolicyDataModels
{
    public class PolicyProfileManagedSetting
    {
        [JsonProperty(PropertyName = ("managed_settings"))]
        public List<PolicyProfileManagedSettingDetail> managedSettingsDetails { get; set; }
    }

    public class PolicyProfileManagedSettingDetail
    {
        [JsonProperty(PropertyName = ("wcomponent_name"))]
        public string wcomponent_name { get; set; }

        [JsonProperty(PropertyName = ("wcomponent_version"))]
        public string wcomponent_version { get; set; }
        /// <summary>
        /// The C# name and the JSON key are the same here, so the attribute only keeps the key
        /// fixed if the property is ever renamed.
        /// </summary>
        [JsonProperty(PropertyName = ("resourceIds"))]
        public List<string> resourceIds { get; set; }
    }

    public class PolicyCmdVASourceParm
    {
        public class Vasourcesetting
        {
            public string Type { get; set; }
            /// <summary>
            /// JsonIgnore leaves ServerID, like the three other ignored members below, out of both
            /// written and read JSON, so these values exist only when set in code.
            /// </summary>
            [JsonIgnore]
            public string ServerID { get; set; }
            public string ServiceURL { get; set; }
            public string APIKey { get; set; }
            public Ddcloud DDCloud { get; set; }
            [JsonIgnore]
            public string VASourceID { get; set; }
            [JsonIgnore]
            public string ServerDisplayName { get; set; }
            [JsonIgnore]
            public string VASourceServerDisplayName { get; set; }
        }

        public class Ddcloud
        {
            public string calledor_ddc_status { get; set; }
            public Account account { get; set; }
        }

        public class Account
        {
            public string uuid { get; set; }
            public string apiKey { get; set; }
            public string apiServer { get; set; }
            public string fileSandboxQuota { get; set; }
            public string fileSandboxInstance { get; set; }
        }

        public Vasourcesetting VASourceSetting { get; set; }
    }
}
