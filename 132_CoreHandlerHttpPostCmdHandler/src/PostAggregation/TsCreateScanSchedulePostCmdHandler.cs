/*
 * Creates a scan schedule from a create-schedule request, together with the per-agent and
 * per-server records it needs. Process parses the request payload, turns the start and end dates
 * into UTC timestamps, and checks them. It then registers a CM schedule job from the cron
 * expression. Next it finds or creates the scan criteria and stores the schedule row. Agent links
 * come from the request's server-to-agent map, or from every accessible agent when that map is
 * empty, and server links come from the Servers list. The stored schedule data is serialized into
 * the Response.
 */
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HandlerDefinition.Response;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Handler.HttpPostCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation
{
    public class TsCreateScanSchedulePostCmdHandler : IPostCmdHandler
    {
        /// <summary>
        /// Get log instance.
        /// </summary>
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// Gets PostCmdHandlerHelper
        /// </summary>
        private readonly PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();

        /// <summary>
        /// Get agent utility.
        /// </summary>
        private readonly IAgentUtil m_agentUtil = CommandUtilFactory.CreateAgentUtil();

        /// <summary>
        /// Get request utility.
        /// </summary>
        private readonly IRequestUtil m_requestUtil = CommandUtilFactory.CreateRequestUtil();

        /// <summary>
        /// Get server utility.
        /// </summary>
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();

        /// <summary>
        /// Get ScanScheduleUtil utility.
        /// </summary>
        private readonly IScanScheduleUtil m_scanScheduleUtil = CommandUtilFactory.CreateScanScheduleUtil();

        /// <summary>
        /// Get DateTimeUtil utility.
        /// </summary>
        private readonly IDatetimeUtil m_datetimeUtil = CommandUtilFactory.CreateDatetimeUtil();

        /// <summary>
        /// Get CrontabUtil utility.
        /// </summary>
        private readonly ICrontabUtil m_crontabUtil = CommandUtilFactory.CreateCrontabUtil();

        /// <summary>
        /// Get ScanCriteria utility.
        /// </summary>
        private readonly IScanCriteriaUtil m_scanCriteriaUtil = CommandUtilFactory.CreateScanCriteriaUtil();

        /// <summary>
        /// Create scan schedule.
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ParmDictionary Process(ParmDictionary parms)
        {
            // Reads UserInfo, Request, Servers and ServersAccessibleAgentInfo from parms, so the
            // caller must supply all four keys.
            m_log.Debug(string.Format(">> [parms]={0}", parms.ToString()));

            JObject jsonRequest;
            ParmDictionary response = new ParmDictionary();

            var userInfo = parms.GetTMCM_UserInfo("UserInfo");
            jsonRequest = parms.GetJObject("Request");

            var listServers = parms.GetTMCMServerEntityList("Servers");
            var serverAccessibleAgentsInfo = parms.GetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo");
            var pb1 = JsonConvert.DeserializeObject<V1TaskCreateScanSchedulePayloadRequestJson>(jsonRequest.ToString());

            // A scanScheduleGuid supplied in the payload is kept; otherwise a fresh Guid becomes
            // the schedule's identity.
            var scanScheduleGuid = pb1.Payload?.scanScheduleGuid ?? Guid.NewGuid().ToString();
            var name = pb1.Payload.name;
            var userTimezone = pb1.Payload.userTimezone;
            var scanType = pb1.Payload.scanType;
            var crontabCmExpression = String.Empty;
            var repeatType = pb1.Payload.scheduleCriteria.repeatType;
            var repeatValue = pb1.Payload.scheduleCriteria.repeatValue;
            // A select-all request stores status 0; any other request stores 1.
            var scheduleStatus = m_requestUtil.GetRequestIsSelectAll(jsonRequest) ? 0 : 1;

            int startDatetime, endDatetime, year, month, day, hour, minutes, seconds, timezone;
            timezone = pb1.Payload.userTimezone;

            pb1.Payload.GetScheduleCriteriaStartDateInfo(out year, out month, out day, out hour, out minutes, out seconds);
            // The start and end dates are converted with the user's timezone and cast to int. Both
            // therefore compare as UTC timestamps in the check below.
            startDatetime = (int)m_datetimeUtil.Datetime2UtcTimestamp(year, month, day, hour, minutes, seconds, timezone);
            pb1.Payload.GetScheduleCriteriaEndDateInfo(out year, out month, out day, out hour, out minutes, out seconds);
            endDatetime = (int)m_datetimeUtil.Datetime2UtcTimestamp(year, month, day, hour, minutes, seconds, timezone);

            var timeout = pb1.Payload.timeout;
            // The cron expression is built from repeatType and repeatValue. It feeds both the CM
            // job and the stored schedule row.
            crontabCmExpression = m_crontabUtil.Convert2CmCronExpression(repeatType, repeatValue);
            // The range must be strictly increasing, so equal start and end also fail. For
            // example, start 1000 and end 1000 throws.
            if (startDatetime >= endDatetime)
            {
                throw new BaseApiError(CMEFErrorCode.InvalidArgument_CreateScanSchedule, "Start date should not bigger than or equal to end date.");
            }

            // An agentGuid given as a single scalar is rejected, while an array or object passes.
            // In Newtonsoft an explicit JSON null is also a JValue, so it is rejected too.
            if (jsonRequest["Payload"]["agentGuid"] != null && jsonRequest["Payload"]["agentGuid"] is JValue)
            {
                throw new BaseApiError(CMEFErrorCode.InvalidArgument_CreateScanSchedule, "Incorrect agentGuid parameter format.");
            }

            var cmScheduleJobName = String.Empty;
            var isSuccess = false;
            // The CM job is registered before any database row is written. If registration fails,
            // the method throws and nothing has been stored.
            m_scanScheduleUtil.AddCMScheduleJob(userInfo.userGuid, crontabCmExpression, out cmScheduleJobName, out isSuccess);
            if (isSuccess == false)
            {
                throw new BaseApiError(CMEFErrorCode.ScheduleJobCMScheduleJobAddScheduleJobFail, "Add CM Schedule Job failed.");
            }

            // The returned CM job name is what gets stored as the schedule's criteria string.
            var scheduleCriteria = cmScheduleJobName;
            string criteriaDescription, criteriaName, criteriaParmJson;
            pb1.Payload.GetCriteriaInfo(scanType, out criteriaName, out criteriaDescription, out criteriaParmJson);
            ParmDictionary criteriaResult;
            // An existing criteria matching the name and parameters is reused, or a new one is
            // created. Its criteriaId links the schedule to it.
            m_scanCriteriaUtil.FirstOrCreateScanCriteria(criteriaName, criteriaDescription, out criteriaResult, criteriaParmJson);
            var criteriaId = criteriaResult.GetLong("criteriaId");
            // The schedule row is created with an empty scanTuid.
            var scanTuid = String.Empty;
            ParmDictionary createDataResult = m_scanScheduleUtil.CreateScanSchedule(userInfo, scanScheduleGuid, scheduleCriteria, crontabCmExpression, name, userTimezone, scanTuid, repeatType, repeatValue, scheduleStatus, startDatetime, endDatetime, scanType, timeout, criteriaId, 1);
            // scanScheduleId from the new row is the key for all agent and server link records
            // below.
            var scanscheduleId = createDataResult.GetLong("scanScheduleId");

            //Create all jobs into database.
            MyDictionary<string, List<string>> serverTuid2AgentGuidList = m_requestUtil.GetRequestServerTuid2AgentGuidList(jsonRequest);
            // An empty server-to-agent map means every agent each server can reach is linked.
            // Those agent ids arrive as TUIDs and are converted to GUIDs first.
            if (serverTuid2AgentGuidList.Count == 0)
            {
                foreach (KeyValuePair<string, List<EndpointEntity>> serverAccessibleAgents in serverAccessibleAgentsInfo)
                {
                    List<string> agentGuids = serverAccessibleAgents.Value.Select(agent => m_agentUtil.ConvertTuidToGuid(agent.Guid)).ToList();
                    // Each server TUID key is resolved to its ServerListId, because the link
                    // records store that id.
                    int serverId = m_serverUtil.GetServerListByServerTuid(serverAccessibleAgents.Key).GetInt("ServerListId");
                    m_scanScheduleUtil.CreateBulkAgentGuidScanSchedule(agentGuids, serverId, scanscheduleId);
                }
            }
            else
            {
                // When the request maps servers to agents, those agent GUID lists are stored as
                // given, one bulk call per server.
                foreach (KeyValuePair<string, List<string>> serverTuid2AgentGuid in serverTuid2AgentGuidList)
                {
                    var agentGuidList = serverTuid2AgentGuid.Value;
                    int serverId = m_serverUtil.GetServerListByServerTuid(serverTuid2AgentGuid.Key).GetInt("ServerListId");
                    m_scanScheduleUtil.CreateBulkAgentGuidScanSchedule(agentGuidList, serverId, scanscheduleId);
                }
            }

            //Create server_tuid_scan_schedule record.
            if (listServers.Count > 0)
            {
                // Links the schedule to every server in the Servers parameter. This step is
                // skipped when that list is empty.
                List<string> serverTuids = GetServerTuid(listServers);
                m_scanScheduleUtil.CreateBulkServerTuidScanSchedule(serverTuids, scanscheduleId);
            }

            // The response is built from the stored schedule data returned by CreateScanSchedule,
            // then wrapped under the Response key.
            var strResponse = new V1TaskCreateScanScheduleResultDataResponseJson(createDataResult).Serialize2String();
            var jObjResponse = m_helper.CreateResponse(strResponse);
            response.SetJObject("Response", jObjResponse.GetJObject("Response"));

            m_log.Debug("<<");
            return response;
        }

        /// <summary>
        /// Collects the ServerID of each server entity in input order. An empty input gives an
        /// empty list.
        /// </summary>
        protected List<string> GetServerTuid(List<TMCMServerEntity> listTMCMServerEntity)
        {
            List<string> lstServerTuid = new List<string>();

            if (listTMCMServerEntity.Count == 0)
            {
                return lstServerTuid;
            }
            else
            {
                foreach (TMCMServerEntity tmcmSrv in listTMCMServerEntity)
                {
                    lstServerTuid.Add(tmcmSrv.ServerID);
                }
                return lstServerTuid;
            }
        }
    }
}
