/*
 * One saved quick investigation criteria entry: a numeric id, a name, the criteria content as a
 * string, and creation and last-use times kept as strings.
 */
using Newtonsoft.Json;
using System;

namespace Core.Common.CommonDefinition.Response
{
    public class QuickInvestigationCriteriaResponseContent
    {
        [JsonProperty(Order = 1)]
        public Int64 criteriaId { get; set; }

        [JsonProperty(Order = 2)]
        public String criteriaName { get; set; }

        [JsonProperty(Order = 3)]
        public String criteriaContent { get; set; }

        [JsonProperty(Order = 4)]
        public String createTime { get; set; }

        [JsonProperty(Order = 5)]
        public String lastUsedTime { get; set; }

    }
}
