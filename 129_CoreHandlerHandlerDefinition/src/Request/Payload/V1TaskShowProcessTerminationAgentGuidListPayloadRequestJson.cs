/*
 * Incoming query for agent guids tied to process termination. Deserialization validates the
 * payload and derives isFirstQuery. GetFilterByFirstItem converts the first filter entry into a
 * type code and value and accepts only AuthKey filters.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Type;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskShowProcessTerminationAgentGuidListPayloadRequestJson : RequestJson
    {
        public class RequestPayload
        {
            public PaginationPayloadRequestJson pagination { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public List<FilterPayloadRequestJson> filter { get; set; }

            /// <summary>
            /// Any value the client sends is overwritten after deserialization from
            /// metadataAgentQueryGuid.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public bool isFirstQuery { get; set; }

            /// <summary>
            /// Runs once all members below are filled, whatever their declaration order. An empty
            /// or absent metaHashId throws BaseApiError. So does a targetType that TargetType does
            /// not define; an absent targetType keeps -1.
            /// </summary>
            [OnDeserialized]
            private void OnDeserializedMethod(StreamingContext context)
            {
                if (string.IsNullOrEmpty(metaHashId))
                {
                    throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqFormatError, string.Format("Invalid metaHashId({0})", metaHashId));
                }

                if (!System.Enum.IsDefined(typeof(TargetType), targetType))
                {
                    throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqFormatError, string.Format("Invalid targetType({0})", targetType));
                }

                // The query counts as the first one exactly when metadataAgentQueryGuid is absent
                // or empty.
                this.isFirstQuery = string.IsNullOrEmpty(this.metadataAgentQueryGuid);
            }

            public string metaHashId { get; set; } = "";
            public int targetType { get; set; } = -1;
            public int targetValue { get; set; } = -1;
            public string metadataAgentQueryGuid { get; set; } = "";

        }

        public RequestPayload Payload { get; set; }

        /// <summary>
        /// Requires filter to have an entry; inside this class it is called only after
        /// GetFilterByFirstItem has checked that.
        /// </summary>
        public FilterPayloadRequestJson GetFirstFilter()
        {
            return this.Payload.filter[0];
        }

        /// <summary>
        /// A null or empty filter gives type -1 and an empty value. Only AuthKey is accepted, and
        /// its value must be a JSON string, so a numeric value such as 5 throws BaseApiError. Any
        /// other type throws too, after filterType has been written.
        /// </summary>
        public void GetFilterByFirstItem(ref int filterType, ref string filterValue)
        {
            if ((this.Payload.filter == null) || (this.Payload.filter.Count == 0))
            {
                filterType = -1;
                filterValue = "";
            }
            else
            {
                AgentFilterType agentFilterType;
                this.GetFirstFilter().GetFilterTypeInfo(out agentFilterType);

                filterType = (int)agentFilterType;
                switch (agentFilterType)
                {
                    case AgentFilterType.AuthKey:
                        {
                            if (this.GetFirstFilter().value.Type != Newtonsoft.Json.Linq.JTokenType.String)
                            {
                                throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqPayloadError, "Filter value type error.");
                            }
                            filterValue = FilterPayloadRequestJson.PreProcessFilterValue(this.GetFirstFilter().value.ToString());
                            break;
                        }
                    default:
                        {
                            throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqPayloadError, "Filter type error.");
                        }
                }
            }
        }
    }
}
