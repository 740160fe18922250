/*
 * Request for a process-termination task. It names target servers and agents, the processes to
 * terminate, and optional agent filters. After deserialization, server GUIDs are uppercased, and
 * `isFirstQuery` is derived from whether `metadataAgentQueryGuid` was supplied.
 * `GetFilterByFirstItem` reads only the first filter and uses `FilterPayloadRequestJson` to turn
 * it into a filter type code and a string value.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Type;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Utility.CommandUtil.Util;
using Core.Utility.CommandUtil.Util.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Core.Handler.HandlerDefinition.Request
{
    public class V1TaskCreateProcessTerminationPayloadRequestJson : RequestJson
    {
        /// <summary>
        /// This typed `Payload` has the same name as the base `JObject` `Payload` and hides it.
        /// Code holding this class sees `RequestPayload`, while code holding a `RequestJson`
        /// reference sees the base property.
        /// </summary>
        public RequestPayload Payload { get; set; }


        public class RequestPayload
        {
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public List<string> serverGuid { get; set; } = new List<string>();

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public JToken agentGuid { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string metadataAgentQueryGuid { get; set; } = "";

            /// <summary>
            /// Whatever the input says, this flag is overwritten after deserialization: it becomes
            /// true when `metadataAgentQueryGuid` is missing or empty.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public bool isFirstQuery { get; set; } = true;

            public string suspiciousObjectName { get; set; }

            public List<TerminationInfoJson> terminationInfoList { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public List<FilterPayloadRequestJson> filter { get; set; }

            [OnDeserialized]
            private void OnDeserializedMethod(StreamingContext context)
            {
                // Uppercases each GUID, e.g. `"abc-1"` becomes `"ABC-1"`, and replaces the list
                // with the converted copy.
                serverGuid = serverGuid.ConvertAll(o => o.ToUpper());
                isFirstQuery = string.IsNullOrEmpty(metadataAgentQueryGuid);
            }
        }

        public class TerminationInfoJson
        {
            public int name { get; set; }

            public string value { get; set; }
        }


        /// <summary>
        /// Indexes without a check, so an empty or null filter list throws here.
        /// `GetFilterByFirstItem` guards against both before calling it.
        /// </summary>
        public FilterPayloadRequestJson GetFirstFilter()
        {
            return Payload.filter[0];
        }

        /// <summary>
        /// Sets `filterType` to -1 and `filterValue` to `""` when no filters exist. Otherwise it
        /// uses only the first filter and ignores any others.
        /// </summary>
        public void GetFilterByFirstItem(ref int filterType, ref string filterValue)
        {
            if (Payload.filter == null || Payload.filter.Count == 0)
            {
                filterType = -1;
                filterValue = "";
            }
            else
            {
                AgentFilterType agentFilterType;
                var filter = GetFirstFilter();
                filter.GetFilterTypeInfo(out agentFilterType);
                filterType = (int)agentFilterType;
                switch (agentFilterType)
                {
                    // Name-or-IP filters are free text, so the raw token text is escaped rather
                    // than parsed. The other types delegate to the parser for that shape.
                    case AgentFilterType.NameOrIp:
                        filterValue = FilterPayloadRequestJson.PreProcessFilterValue(filter.value.ToString());
                        break;
                    case AgentFilterType.MachineType:
                        filter.GetAgentMachineTypeInfo(out filterValue);
                        break;
                    case AgentFilterType.IpRange:
                        filter.GetAgentIpRangeInfo(out filterValue);
                        break;
                    case AgentFilterType.OsType:
                        filter.GetAgentOSTypeInfo(out filterValue);
                        break;
                    // A filter type that the enum defines but that is not handled above is
                    // rejected here.
                    default:
                        throw new BaseApiError(CMEFErrorCode.ApiRequestParamFormatError, "Select all type error.");
                }
            }
        }
    }
}
