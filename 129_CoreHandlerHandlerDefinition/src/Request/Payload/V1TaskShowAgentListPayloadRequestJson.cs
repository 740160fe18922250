/*
 * Carries the payload of an agent-list request: an optional filter list, pagination, and scan
 * summary and scan schedule ids. It also turns the first filter into a numeric filter type plus a
 * string value. Callers use GetAgentFilterByFirstItem, which checks for a missing or empty list
 * before reading the first entry through GetFirstAgentFilter.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Type;
using Newtonsoft.Json.Linq;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskShowAgentListPayloadRequestJson : RequestJson
    {
        public class RequestPayload
        {
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public List<FilterPayloadRequestJson> filter { get; set; }
            public PaginationPayloadRequestJson pagination { get; set; }

            /// <summary>
            /// The ids are non-nullable longs, so a JSON null is skipped and an id left unset reads
            /// as 0.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public long scanSummaryId { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public long scanScheduleId { get; set; }

        }

        public RequestPayload Payload { get; set; }
        /// <summary>
        /// Indexes the list directly, so Payload and a non-empty filter list are required;
        /// GetAgentFilterByFirstItem checks the list before calling it.
        /// </summary>
        public FilterPayloadRequestJson GetFirstAgentFilter()
        {
            return Payload.filter[0];
        }
        /// <summary>
        /// Only the first filter is read; any further entries are ignored.
        /// </summary>
        public void GetAgentFilterByFirstItem(ref int agentFilterType, ref string agentFilterValue)
        {
            if (Payload.filter == null || Payload.filter.Count == 0) // not specified
            {
                agentFilterType = (int)AgentFilterType.AgentFilterNotSpecified;
                agentFilterValue = "";
                return;
            }

            AgentFilterType enAgentFilterType;
            FilterPayloadRequestJson agentFilter = GetFirstAgentFilter();
            agentFilter.GetFilterTypeInfo(out enAgentFilterType);
            // The type is written to the ref argument before validation, so it already holds the
            // parsed type when the default branch throws.
            agentFilterType = (int)enAgentFilterType;
            switch (enAgentFilterType)
            {
                case AgentFilterType.AgentFilterByHostname:
                case AgentFilterType.AgentFilterByOSVersion:
                case AgentFilterType.AgentFilterByDisplayName:
                case AgentFilterType.AgentFilterByIp:
                case AgentFilterType.AgentFilterByMacAddress:
                {
                    // Text filters must hold a JSON string; numbers, arrays or objects are
                    // rejected rather than converted.
                    if (agentFilter.value.Type != JTokenType.String)
                    {
                        throw new BaseApiError(CMEFErrorCode.InvalidFilterParameter, "Filter value type error.");
                    }
                    agentFilterValue = FilterPayloadRequestJson.PreProcessFilterValue(agentFilter.value.ToString());
                    return;
                }
                // Machine type, IP range and OS type values are checked and turned into strings by
                // their own FilterPayloadRequestJson helpers.
                case AgentFilterType.AgentFilterByMachineType:
                {
                    agentFilter.GetAgentMachineTypeInfo(out agentFilterValue);
                    return;
                }
                case AgentFilterType.AgentFilterByIpRange:
                {
                    agentFilter.GetAgentIpRangeInfo(out agentFilterValue);
                    return;
                }
                case AgentFilterType.AgentFilterByOsType:
                {
                    agentFilter.GetAgentOSTypeInfo(out agentFilterValue);
                    return;
                }
                default:
                {
                    throw new BaseApiError(CMEFErrorCode.InvalidFilterParameter, "Agent filter type error.");
                }
            };
        }
    }
}
