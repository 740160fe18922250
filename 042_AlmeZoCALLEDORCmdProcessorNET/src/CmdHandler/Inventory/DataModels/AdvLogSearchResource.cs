/*
 * Groups twelve advanced-search filter properties, six prefixed AdvU_ and six prefixed AdvE_, each
 * a list of string lists with a getter and setter.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.CmdProcessor.NET.CmdHandler.Inventory.DataModels
{
    public class AdvLogSearchResource
    {
        // endpoints user
        public List<List<string>> AdvU_ThreatType { get; set; }
        public List<List<string>> AdvU_SecurityThreat { get; set; }
        public List<List<string>> AdvU_Importance { get; set; }
        public List<List<string>> AdvU_ActionStatus { get; set; }
        public List<List<string>> AdvU_Compliance { get; set; }
        public List<List<string>> AdvU_ADSite { get; set; }
        // endpoint
        public List<List<string>> AdvE_ThreatType { get; set; }
        public List<List<string>> AdvE_SecurityThreat { get; set; }
        public List<List<string>> AdvE_Importance { get; set; }
        public List<List<string>> AdvE_ActionStatus { get; set; }
        public List<List<string>> AdvE_Compliance { get; set; }
        public List<List<string>> AdvE_ADSite { get; set; }

        /// <summary>
        /// The constructor sets nothing, so every list stays null until assigned, and readers must
        /// check for null before enumerating.
        /// </summary>
        public AdvLogSearchResource() { }
    }
}
