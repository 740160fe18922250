/*
 * Collects RuleEssentialModel entries in insertion order and projects them as name or GUID arrays,
 * or as one JSON array.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule.DataModels
{
    public class RuleEssentialModelCollection
    {
        private readonly List<RuleEssentialModel> _ruleEssentialModels;

        public RuleEssentialModelCollection()
        {
            _ruleEssentialModels = new List<RuleEssentialModel>();
        }

        /// <summary>
        /// No null or duplicate check is made, so each call adds one entry.
        /// </summary>
        public void Add(RuleEssentialModel model)
        {
            _ruleEssentialModels.Add(model);
        }

        /// <summary>
        /// Both array methods project the same list in order, so index i of the name array and of
        /// the GUID array refer to the same entry.
        /// </summary>
        public string[] GetRuleNameArray()
        {
            return _ruleEssentialModels.Select(ruleItem => ruleItem.ruleName).ToArray();
        }

        public string[] GetRuleGuidArray()
        {
            return _ruleEssentialModels.Select(ruleItem => ruleItem.ruleGuid).ToArray();
        }

        /// <summary>
        /// Each entry becomes a JSON object with ruleGuid and ruleName keys.
        /// </summary>
        public JArray ToJArray()
        {
            return JArray.FromObject(_ruleEssentialModels);
        }

        public int Count
        {
            get
            {
                return _ruleEssentialModels.Count;
            }
        }
    }
}
