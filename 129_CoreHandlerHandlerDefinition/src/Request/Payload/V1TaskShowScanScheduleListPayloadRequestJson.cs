/*
 * Carries a scan-schedule list request with scan types, pagination and an optional filter, and
 * maps the first filter to a numeric type and string value for the query.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Type;
using Newtonsoft.Json.Linq;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskShowScanScheduleListPayloadRequestJson : RequestJson
    {
        public class RequestPayload
        {
            /// <summary>
            /// DisallowNull lets these properties be absent but rejects an explicit JSON null
            /// during deserialization.
            /// </summary>
            [JsonProperty(Required = Required.DisallowNull)]
            public List<int> scanType { get; set; }

            [JsonProperty(Required = Required.DisallowNull)]
            public PaginationPayloadRequestJson pagination { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public List<FilterPayloadRequestJson> filter { get; set; }
        }

        public RequestPayload Payload { get; set; }
        /// <summary>
        /// Assumes a non-empty filter list; GetFilterByFirstItem calls it only after checking the
        /// list.
        /// </summary>
        public FilterPayloadRequestJson GetFirstFilter()
        {
            return Payload.filter[0];
        }
        /// <summary>
        /// Only the first filter counts; a null or empty list gives the not-specified type and an
        /// empty value. Scan name, description and owner must be JSON strings and go through
        /// PreProcessFilterValue. Method and frequency types are converted by their
        /// FilterPayloadRequestJson helpers, and any other type throws InvalidFilterParameter.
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
            // filterType is assigned before the switch, so it holds the parsed type even when the
            // default branch throws.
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
                case AgentFilterType.AgentFilterByScanFrequencyType:
                {
                    filter.GetScanFrequencyTypeInfo(out filterValue);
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
