/*
 * Writes audit entries after a delete-scan request, one entry per item named in the request.
 * Process reads Payload.actionType and sends the work to one of three methods: scan schedules,
 * scan summaries, or scan-summary/agent pairs. Each method gathers display names from the request,
 * from lookup tables already placed in the parameter dictionary, or by querying the scan-summary
 * and agent utilities. It then matches every requested item against the response's
 * Data.successTargetList and Data.failedTargetList to set its result. Items found in neither list
 * are logged as failed, and names that cannot be resolved are logged as "N/A".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common.CommonDefinition.Auditing;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Type;
using Core.Handler.HttpPostCmdHandler.PostAggregation.Audit.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation.Audit
{
    public class TsV1TaskDeleteScanAuditPostCmdHandler : IAuditPostCmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IAuditingUtil m_auditingUtil = CommandUtilFactory.CreateAuditingUtil();
        private readonly IAgentUtil m_agentUtil = CommandUtilFactory.CreateAgentUtil();
        private readonly IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();
        private readonly PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();


        /// <summary> Process </summary>
        /// 
        /// <param name="parms"> The parms </param>
        public void Process(ParmDictionary parms)
        {
            this.m_log.Debug($">> [parms]={parms.ToString()}");

            JObject reqJObj = parms.GetJObject("Request");

            JToken actionTypeJToken;
            // Both a missing actionType and one that cannot convert raise AUDITING_LOG_ERROR, so
            // nothing is logged for a request of unknown kind.
            if (!this.m_helper.GetJsonToken("Payload.actionType", reqJObj, out actionTypeJToken))
            {
                this.m_log.Error($"<< Cannot get required property {"Payload.actionType"} in {reqJObj}");
                throw new BaseApiError(CMEFErrorCode.AUDITING_LOG_ERROR, "Failed to write auditing log");
            }

            DeleteScanActionType actionType;
            try
            {
                // ToObject throws when the token cannot become the enum; the catch turns any such
                // exception into the same AUDITING_LOG_ERROR.
                actionType = actionTypeJToken.ToObject<DeleteScanActionType>();
            }
            catch (Exception)
            {
                this.m_log.Error($"<< Cannot convert {actionTypeJToken} to DeleteScanActionType");
                throw new BaseApiError(CMEFErrorCode.AUDITING_LOG_ERROR, "Failed to write auditing log");
            }

            switch (actionType)
            {
                case DeleteScanActionType.SCAN_SUMMARY_AGENT:
                    this.ProcessActionTypeScanSummaryAgent(parms);
                    break;
                case DeleteScanActionType.SCAN_SUMMARY:
                    this.ProcessActionTypeScanSummary(parms);
                    break;
                case DeleteScanActionType.SCAN_SCHEDULE:
                    this.ProcessActionTypeScanSchedule(parms);
                    break;
                // An action type that converts but is not one of the three handled values writes
                // no entry and raises no error.
                default:
                    break;
            }
        }

        /// <summary>
        /// Logs IES_DeleteScanSchedule_DeleteScheduleInv once per schedule listed in
        /// Payload.deleteScanInfo, with the schedule's "name" from the request as the argument.
        /// </summary>
        private void ProcessActionTypeScanSchedule(ParmDictionary parms)
        {
            JObject reqJObj = parms.GetJObject("Request");
            JObject resJObj = parms.GetJObject("Response");
            var userInfo = parms.GetTMCM_UserInfo("UserInfo");

            // Keyed by scanScheduleId, so the loop below visits each requested schedule id once,
            // and its value holds that entry's other request properties.
            MyDictionary<string, ParmDictionary> scanScheduleInConfigDict = this.m_helper.GetScanSummaryInfoDictFromRequest("scanScheduleId", "Payload.deleteScanInfo", reqJObj);

            // Both lists hold the scanScheduleId values from the response target lists; membership
            // is an exact, case-sensitive string match.
            List<string> successList = this.m_helper.GetScanSummaryStringValuePropListInTargetListFromResponse("scanScheduleId", "Data.successTargetList", resJObj);
            List<string> failList = this.m_helper.GetScanSummaryStringValuePropListInTargetListFromResponse("scanScheduleId", "Data.failedTargetList", resJObj);

            foreach (var config in scanScheduleInConfigDict)
            {
                string scanScheduleId = config.Key;
                string scanScheduleName = config.Value.GetString("name");
                string[] args = { scanScheduleName };
                
                UserOperationResult result;
                // The success list is checked first, so an id present in both lists is logged as
                // succeeded. An id in neither list, for example one the response never mentions,
                // is logged as failed.
                if (successList.Contains(scanScheduleId))
                {
                    result = UserOperationResult.SUCCEEDED;
                }
                else if (failList.Contains(scanScheduleId))
                {
                    result = UserOperationResult.FAILED;
                }
                else
                {
                    result = UserOperationResult.FAILED;
                }

                this.m_auditingUtil.WriteAuditLog("IES_DeleteScanSchedule_DeleteScheduleInv", result, args, userInfo);
            }
        }

        /// <summary>
        /// Logs IES_DeleteScan_DeleteOneTimeInv once per requested scanSummaryId, with the
        /// summary's name as the argument.
        /// </summary>
        private void ProcessActionTypeScanSummary(ParmDictionary parms)
        {
            JObject reqJObj = parms.GetJObject("Request");
            JObject resJObj = parms.GetJObject("Response");
            var userInfo = parms.GetTMCM_UserInfo("UserInfo");
            

            // Ids come from the request, so every requested summary gets an entry whether or not
            // the response mentions it.
            List<string> deleteScanSummaryIds = this.m_helper.GetScanSummaryStringValuePropListFromRequest("scanSummaryId", "Payload.deleteScanInfo", reqJObj, false);

            MyDictionary<string, ParmDictionary> scanSummaryInfoDic = new MyDictionary<string, ParmDictionary>();
            // A "scanSummaryInfoDic" already present in parms is used as is, and no query is made;
            // otherwise the summaries are fetched by id for the current user.
            if (parms.ContainsKey("scanSummaryInfoDic"))
            {
                scanSummaryInfoDic = parms.GetParmDictionaryDictionary("scanSummaryInfoDic");
            }
            else
            {
                List<ParmDictionary> scanSummaryInList = this.m_scanSummaryUtil.GetScanSummaryInIdList(deleteScanSummaryIds, userInfo.userGuid);
                foreach (var scanSummaryInfo in scanSummaryInList)
                {
                    // The numeric ScanSummaryId is turned into a string key so it can match the
                    // string ids from the request, e.g. 42 becomes "42".
                    scanSummaryInfoDic.Add(scanSummaryInfo.GetLong("ScanSummaryId").ToString(),
                        scanSummaryInfo);
                }
            }
            
            List<string> successList = this.m_helper.GetScanSummaryStringValuePropListInTargetListFromResponse("scanSummaryId", "Data.successTargetList", resJObj);
            List<string> failList = this.m_helper.GetScanSummaryStringValuePropListInTargetListFromResponse("scanSummaryId", "Data.failedTargetList", resJObj);

            foreach (var scanSummaryId in deleteScanSummaryIds)
            {
                // A summary missing from the lookup, such as one the query did not return, is
                // logged with the name "N/A" instead of failing.
                string scanSummaryName = scanSummaryInfoDic.ContainsKey(scanSummaryId) ? scanSummaryInfoDic[scanSummaryId].GetString("Name") : "N/A";
                string[] args = { scanSummaryName };

                UserOperationResult result;
                if (successList.Contains(scanSummaryId))
                {
                    result = UserOperationResult.SUCCEEDED;
                }
                else if (failList.Contains(scanSummaryId))
                {
                    result = UserOperationResult.FAILED;
                }
                else
                {
                    result = UserOperationResult.FAILED;
                }

                this.m_auditingUtil.WriteAuditLog("IES_DeleteScan_DeleteOneTimeInv", result, args, userInfo);
            }
      
        }

        /// <summary>
        /// Logs IES_DeleteScan_DeleteRcaEndpoint once per scan-summary/agent object in the request,
        /// with the summary name and the agent's IP address list as arguments.
        /// </summary>
        private void ProcessActionTypeScanSummaryAgent(ParmDictionary parms)
        {

            JObject reqJObj = parms.GetJObject("Request");
            JObject resJObj = parms.GetJObject("Response");
            var userInfo = parms.GetTMCM_UserInfo("UserInfo");

            List<JObject> scanSummaryAgentObjectList = this.m_helper.GetScanSummaryObjectListFromRequest("Payload.deleteScanInfo", reqJObj);

            MyDictionary<string, EndpointInfo> endpointInfoDict = new MyDictionary<string, EndpointInfo>();

            // As with scan summaries, an "endpointInfoDic" supplied in parms replaces the endpoint
            // query entirely.
            if (parms.ContainsKey("endpointInfoDic"))
            {
                endpointInfoDict = parms.GetTMCMEndpointInfoDictionary("endpointInfoDic");
            }
            else
            {
                // Each agent is queried only once even when it appears under several summaries.
                List<string> distinctAgentGuidList = scanSummaryAgentObjectList.Select(x => (string)x["agentGuid"])
                    .Distinct().ToList();

                // Request GUIDs are converted with ConvertGuidToTuid for the query, and the
                // returned ClientGuid is converted back with ConvertTuidToGuid so the table is
                // keyed by GUID.
                List<EndpointEntity> endpointInEntityList = distinctAgentGuidList.Select(x => new EndpointEntity {Guid = this.m_agentUtil.ConvertGuidToTuid(x)}).ToList();
                List<EndpointInfo> endpointInInfoList = this.m_agentUtil.GetEndpointInfoByGuidList(endpointInEntityList, 15, 9, userInfo, true);
                foreach (var endpointInfo in endpointInInfoList)
                {
                    // Keys are upper-cased here, and lookups below upper-case the request value
                    // too, so matching ignores letter case.
                    endpointInfoDict.Add(this.m_agentUtil.ConvertTuidToGuid(endpointInfo.ClientGuid).ToUpper(), endpointInfo);
                }
            }
            
            MyDictionary<string, ParmDictionary> scanSummaryInfoDict = new MyDictionary<string, ParmDictionary>();

            if (parms.ContainsKey("scanSummaryInfoDic"))
            {
                scanSummaryInfoDict = parms.GetParmDictionaryDictionary("scanSummaryInfoDic");
            }
            else
            {
                // Distinct summary GUIDs are fetched in one query for the current user, and the
                // results are keyed by upper-cased ScanSummaryGuid to match the lookup below.
                List<string> distinctScanSummaryGuidList = scanSummaryAgentObjectList.Select(x => (string)x["scanSummaryGuid"])
                    .Distinct().ToList();
                List<ParmDictionary> scanSummaryInfoList = this.m_scanSummaryUtil.GetScanSummaryInGuidList(distinctScanSummaryGuidList, userInfo.userGuid);
                foreach (var scanSummaryInfo in scanSummaryInfoList)
                {
                    scanSummaryInfoDict.Add(scanSummaryInfo.GetString("ScanSummaryGuid").ToUpper(),
                        scanSummaryInfo);
                }
        }

            List<JObject> successList = this.m_helper.GetScanSummaryObjectListInTargetListFromResponse("Data.successTargetList", resJObj);
            List<JObject> failList = this.m_helper.GetScanSummaryObjectListInTargetListFromResponse("Data.failedTargetList", resJObj);

            foreach (var scanSummaryAgent in scanSummaryAgentObjectList)
            {
                // Both values are upper-cased only for the table lookups; the original object is
                // still what is compared against the response lists.
                string agentGuid = scanSummaryAgent["agentGuid"].ToString().ToUpper();
                string scanSummaryGuid = scanSummaryAgent["scanSummaryGuid"].ToString().ToUpper();

                // An agent or summary missing from its table yields "N/A" for that argument, so an
                // entry is still written.
                string agentIp = endpointInfoDict.ContainsKey(agentGuid) ? endpointInfoDict[agentGuid].IPAddressList : "N/A";
                string scanSummaryName = scanSummaryInfoDict.ContainsKey(scanSummaryGuid) ? scanSummaryInfoDict[scanSummaryGuid].GetString("Name") : "N/A";

                // Argument order is name first, then IP address list.
                string[] args = {scanSummaryName, agentIp};

                UserOperationResult result;

                // Success is checked first; an object in neither response list is logged as
                // failed, as in the other two methods.
                if (this.m_helper.IsJObjectInList(scanSummaryAgent, successList))
                {
                    result =  UserOperationResult.SUCCEEDED;
                }
                else if (this.m_helper.IsJObjectInList(scanSummaryAgent, failList))
                {
                    result = UserOperationResult.FAILED;
                }
                else
                {
                    result = UserOperationResult.FAILED; /* default result */
                }
                this.m_auditingUtil.WriteAuditLog("IES_DeleteScan_DeleteRcaEndpoint", result, args, userInfo);

            }
        }

    }

}
