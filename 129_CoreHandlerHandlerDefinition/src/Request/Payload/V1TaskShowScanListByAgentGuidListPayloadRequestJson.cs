/*
 * Carries a scan-list request with status, scan and task type lists, pagination and an optional
 * filter, and validates the type lists as soon as Json.NET finishes deserializing.
 * GetFilterByFirstItem turns the first filter into a numeric type and string value.
 * GetAgentInfoListDictByCriteria uses that pair to narrow a per-server agent map to the agents
 * matching the criteria. The logger and agent utility this narrowing relies on are created by
 * factories once per request object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using log4net;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Status;
using Core.Common.CommonDefinition.Type;
using TaskType = Core.Common.CommonDefinition.Status.TaskType;
using Core.Common.CommonDefinition.Entity;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Common.CommonDefinition.Log;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskShowScanListByAgentGuidListPayloadRequestJson : RequestJson
    {
        public class RequestPayload
        {
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public int scanStatus { get; set; }
            public List<int> scanType { get; set; }
            public List<int> taskType { get; set; }
            public PaginationPayloadRequestJson pagination { get; set; }
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public List<FilterPayloadRequestJson> filter { get; set; }

            /// <summary>
            /// Runs after deserialization: scanType must be non-empty, and every scanType and
            /// taskType entry must be a defined value of its enum, else InvalidInputPayload is
            /// thrown. Both lists are read without null checks, so the request must carry them; an
            /// empty taskType list passes.
            /// </summary>
            [OnDeserialized]
            private void OnDeserializedMethod(StreamingContext context)
            {
                if(scanType.Count <= 0)
                {
                    throw new BaseApiError(CMEFErrorCode.InvalidInputPayload, "Empty scan type list.");
                }

                foreach(var item in scanType)
                {
                    if(!System.Enum.IsDefined(typeof(ScanType), item))
                    {
                        throw new BaseApiError(CMEFErrorCode.InvalidInputPayload, string.Format("Invalid scan type({0})", item));
                    }
                }

                foreach(var item in taskType)
                {
                    if(!System.Enum.IsDefined(typeof(TaskType), item))
                    {
                        throw new BaseApiError(CMEFErrorCode.InvalidInputPayload, string.Format("Invalid task type({0})", item));
                    }
                }
            }

        }

        public RequestPayload Payload { get; set; }
        public FilterPayloadRequestJson GetFirstFilter()
        {
            return Payload.filter[0];
        }
        /// <summary>
        /// Only hostname, IP, scan name and scan description filters are accepted here, all as JSON
        /// strings; a missing or empty filter list yields the not-specified type and an empty
        /// value.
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
            filterType = (int)enAgentFilterType;
            switch (enAgentFilterType)
            {
                case AgentFilterType.AgentFilterByHostname:
                case AgentFilterType.AgentFilterByIp:
                case AgentFilterType.AgentFilterByScanName:
                case AgentFilterType.AgentFilterByScanDescription:
                {
                    if (filter.value.Type != JTokenType.String)
                    {
                        throw new BaseApiError(CMEFErrorCode.InvalidFilterParameter, "Filter value type error.");
                    }
                    filterValue = FilterPayloadRequestJson.PreProcessFilterValue(filter.value.ToString());
                    return;
                }
                default:
                {
                    throw new BaseApiError(CMEFErrorCode.InvalidFilterParameter, "Filter type error.");
                }
            };
        }

        /// <summary>
        /// Replaces both ref arguments with new objects; the incoming serverTuidList is ignored and
        /// only serverTuid2AgentList is read. For each server, its agents' Guids are converted with
        /// ConvertGuidToTuid and intersected, ignoring case, with the keys of the dictionary
        /// returned for the criteria. Servers with no match are dropped.
        /// </summary>
        public void GetAgentInfoListDictByCriteria(int filterType, string filterValue, ref List<string> serverTuidList, ref MyDictionary<string, List<EndpointEntity>> serverTuid2AgentList)
        {
            MyDictionary<string, List<EndpointEntity>> myDictionary = new MyDictionary<string, List<EndpointEntity>>();
            List<string> resultServerTuidList = new List<string>();
            List<string> agentGuidListByCriteria = new List<string>(m_agentUtil.GetAgentGuid2ServerTuidDictByCriteria(filterType, filterValue).Keys);
            m_log.Debug(string.Format("[agentGuidListByCriteria.Count]={0}", agentGuidListByCriteria.Count));
            foreach (var item in serverTuid2AgentList)
            {
                List<string> intersect1 =
                    item.Value.Select(
                        agent =>
                            m_agentUtil.ConvertGuidToTuid(agent.Guid)
                        ).ToList();


                // Intersect returns distinct elements of the first list, so duplicates collapse
                // and the converted id keeps its own casing. Example: converted [A, B, A] against
                // keys [a, c] gives [A], so the server maps to one entity whose Guid is A.
                List<string> intersect = intersect1.Intersect(
                        agentGuidListByCriteria,
                        System.StringComparer.InvariantCultureIgnoreCase).ToList();

                // The new entities carry only Guid, set to the converted id rather than the
                // original agent Guid.
                List<EndpointEntity> endpointResult = intersect.Select(element => new EndpointEntity { Guid = element }).ToList();
                if (intersect.Count > 0)
                {
                    myDictionary.Add(item.Key, endpointResult); //serverguid, agentguidList(filtered)
                    resultServerTuidList.Add(item.Key);
                }
            }

            serverTuid2AgentList = myDictionary;
            serverTuidList = resultServerTuidList;
        }

        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IAgentUtil m_agentUtil = CommandUtilFactory.CreateAgentUtil();
    }
}
