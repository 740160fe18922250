/*
 * Builds the outgoing create-scan request. The outer wrapper sets the task routing fields and
 * passes four inputs to CreateScanRequestPayload. That constructor copies the schedule and
 * criteria values, looks up each agent's server guid and groups agent guids under it. Server guid
 * lookups go through a static cache shared by every payload instance, so a ServerListId resolved
 * once is not looked up again by later payloads. The scan type decides which inherited criteria
 * member is filled, and an unsupported type stops construction with BaseApiError.
 */
using Newtonsoft.Json;
using Core.Common.CommonDefinition.Type;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;

using System;
using System.Collections.Generic;
using System.Text;
using Core.Common.CommonDefinition.Error;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskCreateScanPayloadRequestJson : RequestJson
    {
        [JsonProperty(Order = 4, NullValueHandling = NullValueHandling.Ignore)]
        public CreateScanRequestPayload Payload { get; set; }

        public V1TaskCreateScanPayloadRequestJson()
        {
        }

        /// <summary>
        /// Constructor used to send a scan, with taskType defaulting to 4 and isSync to true. All
        /// dictionary parsing, server lookups and criteria selection happen inside the payload
        /// constructor, so its exceptions surface from here.
        /// </summary>
        public V1TaskCreateScanPayloadRequestJson(ParmDictionary scanScheduleDic, ParmDictionary scanCriteriaDic, List<string> serverGuidList, List<ParmDictionary> agentDicList, string url, bool isSync = true, int taskType = 4)
        {
            this.TaskType = taskType;
            this.IsSync = isSync;
            this.Url = url;

            this.Payload = new CreateScanRequestPayload(scanScheduleDic, scanCriteriaDic, serverGuidList, agentDicList);
        }
    }


    public class CreateScanRequestPayload : CreateScanCriteriaPayloadRequestJson
    {
        public int scanType { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long scanScheduleId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string scanScheduleGuid { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? timeout { get; set; }

        public string name { get; set; }

        public TimeRange timeRange { get; set; } = new TimeRange();

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<FilterPayloadRequestJson> selectAll { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> serverGuid { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Newtonsoft.Json.Linq.JToken agentGuid { get; set; }

        /// <summary>
        /// Order 14 places criteriaId after the members that carry no explicit order, which
        /// Json.NET treats as order -1.
        /// </summary>
        [JsonProperty(Order = 14, NullValueHandling = NullValueHandling.Ignore)]
        public long criteriaId { get; set; }

        /// <summary>
        /// Created per instance and used only by the constructor to turn a ServerListId into its
        /// server guid on a cache miss.
        /// </summary>
        private IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();
        /// <summary>
        /// Static, so the map outlives each payload and is shared by all instances. Keys are the
        /// id's decimal string, so id 7 is stored under "7".
        /// </summary>
        private static MyDictionary<string, string> serverGuidDicCache = new MyDictionary<string, string>();
        private readonly log4net.ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        public CreateScanRequestPayload()
        {
        }

        /// <summary>
        /// Agents are grouped by server before the scan type is checked, so an unsupported type
        /// still pays for the server lookups before it throws.
        /// </summary>
        public CreateScanRequestPayload(ParmDictionary scanScheduleDic, ParmDictionary scanCriteriaDic, List<string> serverGuidList, List<ParmDictionary> agentDicList)
        {
            this.name = scanScheduleDic.GetString("name");
            this.scanType = scanScheduleDic.GetInt("scanType");
            // Start and end are read as integers and stored as decimal strings in the unix-time
            // fields; rangeType keeps its "ANY" default.
            this.timeRange.startUnixTime = scanScheduleDic.GetInt("startDate").ToString();
            this.timeRange.endUnixTime = scanScheduleDic.GetInt("endDate").ToString();
            this.scanScheduleId = scanScheduleDic.GetLong("scanScheduleId");
            this.scanScheduleGuid = scanScheduleDic.GetString("scanScheduleGuid");
            this.criteriaId = scanCriteriaDic.GetLong("criteriaId");
            this.serverGuid = serverGuidList;


            // Gathers agent guids per server guid. Take agents A1 and A2 on ServerListId 3 and A3
            // on ServerListId 5, where 3 resolves to S1 and 5 to S2: the result is {S1:[A1,A2],
            // S2:[A3]}.
            MyDictionary<string, List<string>> agentGuidDict = new MyDictionary<string, List<string>>();
            foreach (ParmDictionary eachAgentDic in agentDicList)
            {
                m_log.Debug(string.Format("Inset into cache, key={0}", eachAgentDic.GetInt("ServerListId").ToString()));

                string serverGuid;
                // On a cache miss the server utility fetches the list entry and its ServerGuid is
                // stored, so later agents with the same id skip the lookup.
                if (!serverGuidDicCache.TryGetValue(eachAgentDic.GetInt("ServerListId").ToString(), out serverGuid))
                {
                    int serverListId = eachAgentDic.GetInt("ServerListId");
                    serverGuid = m_serverUtil.GetServerListByServerListId(serverListId).GetString("ServerGuid");
                    m_log.Debug(string.Format("Inset into cache, serverListId.ToString()={0}", serverListId.ToString()));
                    serverGuidDicCache.Add(serverListId.ToString(), serverGuid);
                }
                // The bucket is created the first time a server guid appears. Agent guids are
                // appended in input order, and duplicates are kept.
                if (!agentGuidDict.ContainsKey(serverGuid))
                {
                    agentGuidDict[serverGuid] = new List<string>();
                }
                string agentGuid = eachAgentDic.GetString("AgentGuid");
                agentGuidDict[serverGuid].Add(agentGuid);
            }
            // With no agents, agentGuid stays null and NullValueHandling.Ignore drops it from the
            // JSON. Otherwise the dictionary is serialized and reparsed into a JObject to fit the
            // JToken member.
            if (agentGuidDict.Count > 0)
            {
                this.agentGuid = Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(agentGuidDict));
            }

            // Each scan type fills exactly one criteria member. Retrospective and registry scans
            // parse criteriaContent as a JSON object, and the three file-based types build
            // FileContentCriteria from the whole criteria dictionary.
            switch (this.scanType)
            {
                case (int)ScanType.RetrospectiveScan:
                    {
                        this.retroCriteria = Newtonsoft.Json.Linq.JObject.Parse(scanCriteriaDic.GetString("criteriaContent"));
                        break;
                    }
                case (int)ScanType.RegistryScan:
                    {
                        this.registryCriteria = Newtonsoft.Json.Linq.JObject.Parse(scanCriteriaDic.GetString("criteriaContent"));
                        break;
                    }
                case (int)ScanType.FileContentScan:
                case (int)ScanType.SystemFileScan:
                case (int)ScanType.ServerFileScan:
                    {
                        this.fileContentCriteria = new FileContentCriteria(scanCriteriaDic);
                        break;
                    }
                default:
                    {
                        throw new BaseApiError(CMEFErrorCode.Taskmgr_Get_Task_Parameters_Failed, string.Format("Get scan criteria failed. Unsupported scanType={0}", this.scanType));
                    }
            }
        }

        /// <summary>
        /// Only the first selectAll entry is read. A null or empty list gives type -1 and an empty
        /// value. agentFilterType is written before the switch, so when an unsupported type throws,
        /// the caller's variable already holds that type.
        /// </summary>
        public void GetSelectAllFilterByFirstItem(ref int agentFilterType, ref string agentFilterValue)
        {
            if((this.selectAll == null) || (this.selectAll.Count == 0))
            {
                agentFilterType = -1;
                agentFilterValue = "";
            }
            else
            {
                AgentFilterType filterType;
                String valueStr;
                this.selectAll[0].GetFilterTypeInfo(out filterType);
                
                agentFilterType = (int)filterType;
                switch(filterType)
                {
                    case AgentFilterType.AuthKey:
                        {
                            // AuthKey takes the entry's raw value through PreProcessFilterValue.
                            // MachineType, IpRange and OSType get their string from the entry's
                            // own helper.
                            agentFilterValue = FilterPayloadRequestJson.PreProcessFilterValue(this.selectAll[0].value.ToString());
                            break;
                        }
                    case AgentFilterType.MachineType:
                        {
                            this.selectAll[0].GetAgentMachineTypeInfo(out valueStr);
                            agentFilterValue = valueStr;
                            break;
                        }
                    case AgentFilterType.IpRange:
                        {
                            this.selectAll[0].GetAgentIpRangeInfo(out valueStr);
                            agentFilterValue = valueStr;
                            break;
                        }
                    case AgentFilterType.OSType:
                        {
                            this.selectAll[0].GetAgentOSTypeInfo(out valueStr);
                            agentFilterValue = valueStr;
                            break;
                        }
                    default:
                        {
                            throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqPayloadError, "Select all type error.");
                        }

                }
            }
        }
    }

    /// <summary>
    /// Time window for the outgoing payload. rangeType defaults to "ANY", and each bound is omitted
    /// while null, so the constructor above emits only the unix-time pair.
    /// </summary>
    public class TimeRange
    {
        public string rangeType { get; set; } = "ANY";
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string startTime { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string endTime { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string startUnixTime { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string endUnixTime { get; set; }
    }
}
