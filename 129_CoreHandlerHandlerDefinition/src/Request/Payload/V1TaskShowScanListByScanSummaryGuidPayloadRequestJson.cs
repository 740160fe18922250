/*
 * Incoming query for scans by summary guid, with helpers that turn its filter into agent
 * selections. Deserialization requires a non-empty scanType list whose entries are all defined
 * ScanType values. GetFilterByFirstItem reduces the first filter entry to a type code and string
 * value. A caller can pass that pair to GetAgentInfoListDictByCriteria, which asks the agent
 * utility for matching agents and regroups them by server.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Type;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.CommandUtil;
using System;
using System.Linq;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskShowScanListByScanSummaryGuidPayloadRequestJson: RequestJson
    {
        public class RequestPayload
        {
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public int scanStatus { get; set; }

            public List<int> scanType { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public List<string> scanSummaryGuid { get; set; }

            public PaginationPayloadRequestJson pagination { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public List<FilterPayloadRequestJson> filter { get; set; }

            /// <summary>
            /// Runs after members are filled. A missing or empty scanType list, or any entry not
            /// defined in ScanType, throws BaseApiError and stops deserialization.
            /// </summary>
            [OnDeserialized]
            private void OnDeserializedMethod(StreamingContext context)
            {
                if (this.scanType == null || this.scanType.Count <= 0)
                {
                    throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqFormatError, "Empty scan type list.");
                }

                foreach (int eachScanType in this.scanType)
                {
                    if (!System.Enum.IsDefined(typeof(ScanType), eachScanType))
                    {
                        throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqFormatError, string.Format("Invalid scan type({0})", eachScanType));
                    }
                }
            }
        }

        public RequestPayload Payload { get; set; }

        private readonly log4net.ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        /// <summary>
        /// Created per instance and used only by GetAgentInfoListDictByCriteria.
        /// </summary>
        private readonly IAgentUtil m_agentUtil = CommandUtilFactory.CreateAgentUtil();

        public FilterPayloadRequestJson GetFirstFilter()
        {
            return this.Payload.filter[0];
        }


        /// <summary>
        /// A null or empty filter gives -1 and an empty value. AuthKey, HostnameKeyword, IpRange
        /// and OSType are accepted when the value is a JSON string, and that value goes through
        /// PreProcessFilterValue. MachineType, Platform and any other type throw, with
        /// agentFilterType already set.
        /// </summary>
        public void GetFilterByFirstItem(ref int agentFilterType, ref string agentFilterValue)
        {
            if ((this.Payload.filter == null) || (this.Payload.filter.Count == 0))
            {
                agentFilterType = -1;
                agentFilterValue = "";
            }
            else
            {
                AgentFilterType filterType;
                this.GetFirstFilter().GetFilterTypeInfo(out filterType);

                agentFilterType = (int)filterType;
                switch (filterType)
                {
                    case AgentFilterType.AuthKey:
                    case AgentFilterType.HostnameKeyword:
                    case AgentFilterType.IpRange:
                    case AgentFilterType.OSType:                      
                        {
                            if (this.GetFirstFilter().value.Type != Newtonsoft.Json.Linq.JTokenType.String)
                            {
                                throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqPayloadError, "Filter value type error.");
                            }
                            agentFilterValue = FilterPayloadRequestJson.PreProcessFilterValue(this.GetFirstFilter().value.ToString());
                            break;
                        }

                    case AgentFilterType.MachineType:
                    case AgentFilterType.Platform:
                    default:
                        {
                            throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqPayloadError, "Filter type error.");
                        }
                }
            }
        }

        /// <summary>
        /// Builds a map from server guid to endpoint list out of the agent utility's
        /// agent-to-server map for filterType and filterValue. For example, {A1:S1, A2:S1, A3:S2}
        /// yields S1:[A1,A2] and S2:[A3], plus a two-item server list in no fixed order.
        /// </summary>
        public void GetAgentInfoListDictByCriteria(bool hasFilter, int filterType, string filterValue,  ref List<string> serverTuidList, out MyDictionary<string, List<EndpointEntity>> serverGuid2AgentList)
        {
            serverGuid2AgentList = new MyDictionary<string, List<EndpointEntity>>();
            HashSet<string> serverTuidSet = new HashSet<string>();

            MyDictionary<string, string> agentGuid2ServerTuidDictByCriteria = m_agentUtil.GetAgentGuid2ServerTuidDictByCriteria(filterType, filterValue);
            m_log.Debug(string.Format("[agentGuid2ServerTuidDictByCriteria.Count]={0}", agentGuid2ServerTuidDictByCriteria.Count));

            foreach (KeyValuePair<string, string> agentServerPair in agentGuid2ServerTuidDictByCriteria)
            {
                string serverGuid = agentServerPair.Value;
                string agentGuid = agentServerPair.Key;

                // For a known server, an endpoint is added for the agent unless the list already
                // holds an equal one, as judged by EndpointEntity's equality.
                if (serverGuid2AgentList.ContainsKey(serverGuid))
                {
                    List<EndpointEntity> endpointEntityList = serverGuid2AgentList[serverGuid];
                    EndpointEntity endpoint = new EndpointEntity
                    {
                        Guid = agentGuid
                    };

                    if (!endpointEntityList.Contains(endpoint))
                    {
                        endpointEntityList.Add(endpoint);
                        serverGuid2AgentList[serverGuid] = endpointEntityList;
                    }
                }
                else
                {
                    // The first agent seen for a server starts that server's list.
                    List<EndpointEntity> endpointEntityList = new List<EndpointEntity>
                    {
                        new EndpointEntity
                        {
                            Guid = agentGuid
                        }
                    };
                    serverGuid2AgentList.Add(serverGuid, endpointEntityList);
                }
                // The set keeps each server once, however many agents it has.
                serverTuidSet.Add(serverGuid);

            }
            // The ref list is replaced rather than appended to, so whatever the caller passed in
            // is discarded.
            serverTuidList = serverTuidSet.ToList<string>();
            m_log.Debug(string.Format("[serverTuidList.Count]={0}", serverTuidList.Count));
        }
    }

}
