/*
 * Request body for listing agents: a list of filters plus paging, written to JSON in that order.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Core.Common.CommonDefinition.Request
{
    public class ShowAgentListRequest
    {
        [JsonProperty(Order = 1)]
        public List<AgentFilter> filter;

        [JsonProperty(Order = 2)]
        public Pagination pagination;
    }
}
