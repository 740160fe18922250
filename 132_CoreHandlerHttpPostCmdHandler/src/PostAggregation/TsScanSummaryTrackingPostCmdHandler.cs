/*
 * Records a created scan in local storage after the scan request has been sent to servers and
 * their replies merged into Response. Process takes the scan summary guid from the response. It
 * finds or creates the scan criteria and creates one scan summary row. It then links agents to the
 * summary for each server whose guid appears in the response data, and links every server not
 * listed in ErrorServers. When ErrorServers is non-empty, the raw request and response are also
 * stored. If the response Code is non-zero and the request has no scanScheduleId, nothing is
 * recorded.
 */
using CommonDefinition;
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Utility.CommandUtil.Util;
using Core.Common.CommonDefinition.Paramter;

using Newtonsoft.Json.Linq;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Core.Common.CommonDefinition.Log;
using Core.Utility.CommandUtil;
using CommonDefinition.Interface;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Entity;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Handler.HandlerDefinition.Request;
using Core.Handler.HandlerDefinition.Request.Payload;
using Newtonsoft.Json;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation
{
    public class TsScanSummaryTrackingPostCmdHandler : Interface.IPostCmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();
        private readonly PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();

        private readonly IAgentUtil m_agentUtil = CommandUtilFactory.CreateAgentUtil();
        private readonly IRequestUtil m_requestUtil = CommandUtilFactory.CreateRequestUtil();
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();
        private readonly IJsonHelper m_jsonHelper = CommonDefinationFactory.CreateJsonHelper();
        private readonly IScanCriteriaUtil m_scanCriteriaUtil = CommandUtilFactory.CreateScanCriteriaUtil();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(string.Format(">> [parms]={0}", parms));
            #region Get Request json
            JObject request = parms.GetJObject("Request");
            JObject response = parms.GetJObject("Response");
            #endregion

            // The whole request JSON is deserialized so that TaskType and the Payload fields can
            // be read as typed properties.
            V1TaskCreateScanPayloadRequestJson trackingObj = JsonConvert.DeserializeObject<V1TaskCreateScanPayloadRequestJson>(request.ToString());

            #region Get Response parameter
            // Empty string when Data.content[0].content.scanSummaryGuid is absent.
            String scanSummaryGuid = GetResponseScanSummaryGuid(response);
            // 0 when Payload or scanScheduleId is missing; a value above 0 is treated as a
            // scheduled run below.
            long scheduleScanScheduleId = trackingObj.Payload?.scanScheduleId ?? 0;

            // Stays 0 unless every server failed on a scheduled run, in which case it becomes 3.
            int isScheduleScan = 0;

            // A present, non-zero top-level Code counts as all servers failed.
            if (IsAllServersFailed(response))
            {
                if (scheduleScanScheduleId > 0)
                {
                    // For a scheduled run the summary is still created, using this fixed guid in
                    // place of the response guid.
                    scanSummaryGuid = "99999999-0000-0000-0000-000000000001";  
                    isScheduleScan = 3;
                }
                else 
                {
                    // Returns parms as received, so no summary, criteria or links are written.
                    m_log.Info("<< [Skip ScanSummaryTracking]=AllServersResponseFailed and not triggered by schedule job");
                    return parms;
                }  
            }
            #endregion

            TMCM_UserInfo userInfo = parms.GetTMCM_UserInfo("UserInfo");
            
            #region Get Request parameter
            int taskType = trackingObj.TaskType;
            string scanName = trackingObj.Payload?.name ?? "";
            int scanType = trackingObj.Payload?.scanType ?? 0;
            // The default is used when Payload or timeout is null.
            int timeout = trackingObj.Payload?.timeout ?? 0x15180;
            // 0 when the request selects all targets, otherwise 1.
            int actionType = (m_requestUtil.GetRequestIsSelectAll(request) ? 0 : 1);

            MyDictionary<string, List<string>> dictServerTuidAgentGuidList = m_requestUtil.GetRequestServerTuid2AgentGuidList(request);
            List<TMCMServerEntity> listTMCMServerEntity = parms.GetTMCMServerEntityList("Servers");

            #region Save Criteria

            string criteriaType;
            string criteriaParm;
            string criteriaName;
            // The criteria type, parameter and name all depend on scanType.
            trackingObj.Payload.GetCriteriaInfo(scanType, out criteriaType, out criteriaParm, out criteriaName);

            // Reuses a matching stored criteria or creates one; its id is read from the returned
            // dictionary.
            m_scanCriteriaUtil.FirstOrCreateScanCriteria(criteriaType, criteriaParm, out ParmDictionary criteria, criteriaName);
            long criteriaId = criteria.GetLong("criteriaId");
            #endregion

            // A missing ErrorServers becomes an empty array. It is stored on the summary as
            // compact JSON, e.g. "[]".
            var errorServers = m_jsonHelper.GetJArrayFromJsonObject(response, "ErrorServers", new JArray());
            long scanSummaryId = m_scanSummaryUtil.CreateScanSummary(userInfo, scanSummaryGuid, scanName, scanType, taskType, actionType, timeout, criteriaId, scheduleScanScheduleId, isScheduleScan, errorServers.ToString(Newtonsoft.Json.Formatting.None)).GetLong("ScanSummaryId");


            // When the request names no server-to-agent targets, the accessible agents supplied in
            // parms are used instead, with their ids converted by GetServerTuid2AgentGuidList.
            if (dictServerTuidAgentGuidList.Count == 0 )
            {
                MyDictionary< string, List<EndpointEntity>> dictTMCMAngentInfo = parms.GetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo");
                dictServerTuidAgentGuidList = GetServerTuid2AgentGuidList(dictTMCMAngentInfo);
            }

            foreach (KeyValuePair<string, List<string>> pair in dictServerTuidAgentGuidList)
            {
                string serverTuid = pair.Key;
                // Agents are linked only for servers that pass IsServerResponseSuccess; the others
                // are skipped silently.
                if (IsServerResponseSuccess(serverTuid, response))
                {
                    List<string> AccessibleAngentGuids = pair.Value;
                    m_log.Debug(string.Format(" [ScanSummaryId]={0};[serverAccessibleAgentGuids]={1}", scanSummaryId, string.Join(",", AccessibleAngentGuids)));
                    // The server tuid is resolved to the local ServerListId that the agent links
                    // need.
                    int serverId = m_serverUtil.GetServerListByServerTuid(serverTuid).GetInt("ServerListId");
                    m_scanSummaryUtil.CreateBulkAgentGuidScanSummary(AccessibleAngentGuids, serverId, scanSummaryId);
                }
            }

            // Server links are built separately from agent links, from the Servers list minus
            // ErrorServers.
            if (listTMCMServerEntity.Count > 0)
            {
                List<string> listSucessfulServersTuid = GetSucessfulServerTuidList(listTMCMServerEntity, errorServers);
                m_scanSummaryUtil.CreateBulkServerTuidScanSummary(listSucessfulServersTuid, scanSummaryId);
            }

            #endregion

            // Only responses with at least one ErrorServers entry keep a copy of the request and
            // response.
            if (IsResponseContainsError(response))
            {
                m_scanSummaryUtil.CreateScanSummaryResponse(scanSummaryId, request.ToString(), response.ToString());
            }

            m_log.Debug("<<");
            return parms;
        }

        /// <summary>
        /// Keeps each server key and converts each endpoint's Guid with ConvertTuidToGuid, keeping
        /// the order of the endpoint list.
        /// </summary>
        private MyDictionary<string, List<string>> GetServerTuid2AgentGuidList(MyDictionary<string, List<EndpointEntity>> dictTMCMAccessibleAgentInfo)
        {
            MyDictionary<string, List<string>> dictServerTuidAgentGuidList = new MyDictionary<string, List<string>>();
            foreach (KeyValuePair<string, List<EndpointEntity>> pair in dictTMCMAccessibleAgentInfo)
            {
                dictServerTuidAgentGuidList.Add(pair.Key, pair.Value.Select(agent => m_agentUtil.ConvertTuidToGuid(agent.Guid)).ToList());
            }
            return dictServerTuidAgentGuidList;
        }

        /// <summary>
        /// Returns "" when the path is absent; otherwise the string at that path, which may be null
        /// if the token is JSON null.
        /// </summary>
        protected String GetResponseScanSummaryGuid(JObject response)
        {
            string scanSummaryGuid = "";
            string propertyPath = "Data.content[0].content.scanSummaryGuid";
            JToken token;
            if (m_helper.GetJsonToken(propertyPath, response, out token))
            {
                scanSummaryGuid = response.SelectToken(propertyPath)?.ToObject<string>();
            }
            
            return scanSummaryGuid;
        }

        /// <summary>
        /// The match is case-insensitive because both sides are lower-cased, but each server id
        /// keeps its original casing. For example, servers "A" and "B" with ErrorServers
        /// [{"serverGuid":"a"}] give ["B"]. Every ErrorServers entry must carry serverGuid.
        /// </summary>
        protected List<string> GetSucessfulServerTuidList(List<TMCMServerEntity> listTMCMServerEntity, JArray errorServers)
        {
            List<string> listServerTuid = new List<string>();
            if (listTMCMServerEntity.Count == 0)
            {
                return listServerTuid;
            }
            List<String> listErrorTuid = new List<string>();

            if (errorServers.Count > 0)
            {
                foreach (var serverInfo in errorServers)
                {
                    listErrorTuid.Add(serverInfo["serverGuid"].ToString().ToLower());
                }
            }

            foreach (TMCMServerEntity tmcmServerEntity in listTMCMServerEntity)
            {
                string currentServerTuid = tmcmServerEntity.ServerID;
                if (!listErrorTuid.Contains(currentServerTuid.ToLower()))
                {
                    listServerTuid.Add(currentServerTuid);
                }
            }
            return listServerTuid;
        }

        /// <summary>
        /// True only when ErrorServers exists and has at least one child token.
        /// </summary>
        protected bool IsResponseContainsError(JObject response)
        {
            bool IsContainsError = false;
            string propertyPath = "ErrorServers";
            JToken token;
            if (m_helper.GetJsonToken(propertyPath, response, out token) && token.Count() > 0)
            {
                IsContainsError = true;
            }
            return IsContainsError;
        }

        /// <summary>
        /// A missing Code counts as not failed; any non-zero integer counts as failed.
        /// </summary>
        protected bool IsAllServersFailed(JObject response)
        {
            bool AllServersFailed = false;
            string propertyPath = "Code";
            JToken token;
            if (m_helper.GetJsonToken(propertyPath, response, out token) && token.ToObject<int>() != 0)
            {
                AllServersFailed = true;
            }
            return AllServersFailed;
        }
        /// <summary>
        /// False when Data.serverGuid is absent. Otherwise this is a substring test, so the tuid
        /// counts as successful if it appears anywhere inside that string value.
        /// </summary>
        protected bool IsServerResponseSuccess(string ServerTuid, JObject response)
        {
            bool IsSucessful = false;
            string propertyPath = "Data.serverGuid";
            JToken token;
            if (!m_helper.GetJsonToken(propertyPath, response, out token))
            {
                return IsSucessful;
            }
            else if (token.ToObject<string>().Contains(ServerTuid))
            {
                IsSucessful = true;
            }
            return IsSucessful;
        }
    }
}
