/*
 * Carries a scan-summary list request with optional scan types, schedule id and filter plus
 * pagination, and maps the first filter to a numeric type and string value.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Type;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskShowScanSummaryListPayloadRequestJson : RequestJson
    {
        public class RequestPayload
        {
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public List<int> scanType { get; set; }

            /// <summary>
            /// A JSON null is skipped for this non-nullable long, leaving it 0, the same as when it
            /// is absent.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public long scanScheduleId { get; set; }

            public PaginationPayloadRequestJson pagination { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public List<FilterPayloadRequestJson> filter { get; set; }
        }
        public RequestPayload Payload { get; set; }
        public FilterPayloadRequestJson GetFirstFilter()
        {
            return Payload.filter[0];
        }
        /// <summary>
        /// Reads only the first filter; a null or empty list gives the not-specified type and an
        /// empty value. Unlike the schedule list, no frequency filter is accepted. Scan name,
        /// description and owner need JSON strings, method type uses its helper, and everything
        /// else throws InvalidFilterParameter.
        /// </summary>
        public void GetFilterByFirstItem(ref int filterType, ref string filterValue)
        {
            if (Payload.filter == null || Payload.filter.Count == 0) // not specified
            {
                filterType = (int)AgentFilterType.AgentFilterNotSpecified;
                filterValue = "";
                return;
            }

            AgentFilterType enAgentFilterType;
            FilterPayloadRequestJson filter = GetFirstFilter();
            filter.GetFilterTypeInfo(out enAgentFilterType);
            // Set before the switch, so the caller's filterType already holds the parsed type if
            // an exception follows.
            filterType = (int)enAgentFilterType;
            switch (enAgentFilterType)
            {
                case AgentFilterType.AgentFilterByScanName:
                case AgentFilterType.AgentFilterByScanDescription:
                case AgentFilterType.AgentFilterByScanOwner:
                {
                    if (filter.value.Type != JTokenType.String)
                    {
                        throw new BaseApiError(CMEFErrorCode.InvalidFilterParameter, "Filter value type error.");
                    }
                    filterValue = FilterPayloadRequestJson.PreProcessFilterValue(filter.value.ToString());
                    return;
                }
                case AgentFilterType.AgentFilterByScanMethodType:
                {
                    filter.GetScanMethodTypeInfo(out filterValue);
                    return;
                }
                default:
                {
                    throw new BaseApiError(CMEFErrorCode.InvalidFilterParameter, "Filter type error.");
                }
            };
        }
    }
}
