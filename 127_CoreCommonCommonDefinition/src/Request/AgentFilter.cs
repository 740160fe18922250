/*
 * Carries one agent filter: the agent guids it can reach, the filter kind, and that kind's values.
 */
using Core.Common.CommonDefinition.Type;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Core.Common.CommonDefinition.Request
{
    public class AgentFilter
    {
        [JsonProperty(Order = 1)]
        public List<String> accessibleAgentGuidList;

        [JsonProperty(Order = 2)]
        public AgentFilterType type;

        [JsonProperty(Order = 3)]
        public AgentFilterValue value;

        /// <summary>
        /// False when JSON carried a number that names no AgentFilterType member.
        /// </summary>
        public Boolean IsValidAgentFilterType => Enum.IsDefined(typeof(AgentFilterType), type);
    }
}
