/*
 * Holds one rule's GUID and name as a lightweight pair.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule.DataModels
{
    public class RuleEssentialModel
    {
        public string ruleGuid { get; set; }

        public string ruleName { get; set; }
    }
}
