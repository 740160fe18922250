/*
 * Carries one rule with camelCase property names, a trust value named extendedTrust, and its
 * content as a raw JSON object.
 */
using Newtonsoft.Json.Linq;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule
{
    public class AgentFormatModel
    {
        public string ruleGuid { get; set; }

        public string ruleName { get; set; }

        public string ruleType { get; set; }

        public string extendedTrust { get; set; }

        public string ruleMethod { get; set; }

        public JObject ruleContent { get; set; }
    }
}
