/*
 * Holds one iAC rule body as Json.NET-friendly properties, with JObject and JArray for the nested
 * content and selectors. ToGeneralJsonObject and the copy constructor both yield only the general
 * rule fields and leave out rules, ruleGuid, raw and rawGuid.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule.DataModels
{
    public class RuleBodyModel
    {
        public string ruleName { get; set; }

        public string ruleMethod { get; set; }

        public string ruleType { get; set; }

        public bool isReportOnly { get; set; }

        public string trustedLevel { get; set; }

        public JObject ruleContent { get; set; }

        public JArray sourceSelectors { get; set; }

        public JArray originalSourceSelectors { get; set; }

        public JArray rules { get; set; }

        public string ruleGuid { get; set; }

        public string raw { get; set; }

        public string rawGuid { get; set; }

        /// <summary>
        /// Serializes every public property into a JObject and then strips the identity and raw
        /// fields; a key that is absent is simply not removed.
        /// </summary>
        public JObject ToGeneralJsonObject()
        {
            var jObj = JObject.FromObject(this);
            jObj.Remove("rules");
            jObj.Remove("ruleGuid");
            jObj.Remove("raw");
            jObj.Remove("rawGuid");

            return jObj;
        }

        /// <summary>
        /// The JObject and JArray properties copy references, so the new model shares its nested
        /// JSON with the source; rules, ruleGuid, raw and rawGuid stay null.
        /// </summary>
        public RuleBodyModel(RuleBodyModel model)
        {
            ruleName = model.ruleName;
            ruleMethod = model.ruleMethod;
            ruleType = model.ruleType;
            isReportOnly = model.isReportOnly;
            trustedLevel = model.trustedLevel;
            ruleContent = model.ruleContent;
            sourceSelectors = model.sourceSelectors;
            originalSourceSelectors = model.originalSourceSelectors;
        }

        public RuleBodyModel()
        {
        }
    }
}
