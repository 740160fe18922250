/*
 * Post-processing for scan deletion after the servers have answered. When a Response is present,
 * Process builds an updated response and a success list. Payload.actionType then selects one of
 * three branches: delete local scan schedules and their schedule jobs, delete scan summaries by
 * id, or delete scan-summary/agent links. In each branch only entries from the success list are
 * deleted. The summary and agent branches first store lookup dictionaries of the targets in parms.
 * An unrecognised actionType throws BaseApiError with RequestBodyIncorrect.
 */
using Core.Utility.CommandUtil.Util;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Error;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.CmService;
using Core.Common.CommonDefinition.Entity;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HttpPostCmdHandler.Aggregation.CmdHandler;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation
{
    public class TsV1TaskDeleteScanPostCmdHandler : APostCmdHandler, Interface.IPostCmdHandler, Aggregation.CmdHandler.Interface.IPathRequestScanSummaryId
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();
        private readonly IScanScheduleUtil m_scanScheduleUtil = CommandUtilFactory.CreateScanScheduleUtil();

        private IAgentUtil m_agentUtil = CommandUtilFactory.CreateAgentUtil();
        /// <summary>
        /// For delete POST command, if successful to delete the record from local database, need to update delete date in the response.
        /// If actionType = 1 ->  delete scan schedule
        /// If actionType = 2 -> delete scan summary
        /// If actionType = 3 -> delete scan summary + agent
        /// </summary>
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(string.Format(">> [parms]={0}", parms));
            JObject request = parms.GetJObject("Request");
            TMCM_UserInfo userInfo = parms.GetTMCM_UserInfo("UserInfo");
           
            // Without a Response, parms is returned as received and nothing is deleted.
            if(parms.ContainsKey("Response"))
            {
                JObject response = parms.GetJObject("Response");
                Dictionary<string, JObject> successList;
                // successList is filled by this call, and each branch below deletes only what it
                // holds.
                JObject updatedResponse = GetResponseWithSuccessAndFailedList(request, response, out successList);
                // Throws before any deletion if Payload.actionType is missing.
                int actionType = GetRequestPayloadActionType(request);
                switch (actionType)
                {
                    case 1:
                        DeleteScanSchedulePostHandle(request, userInfo, successList);
                        break;
                    case 2:
                        // Called before the deletes below, so it reads the summaries while they
                        // are still stored.
                        SetToDeleteScanSummaryInfoToParms(parms, request, userInfo);
                        foreach (long scanSummaryId in GetScanSummaryIdList(successList))
                        {
                            m_scanSummaryUtil.DeleteScanSummaryById(userInfo, scanSummaryId);
                        }
                        break;
                    case 3:
                        // The agent and summary lookups are stored before the links are deleted.
                        SetToDeleteAgentAndScanSummaryInfoToParms(parms, request, userInfo);
                        List<Tuple<string,string>> listAgentGuidAndScanSummaryGuid = GetTupleListAgentGuidAndScanSummaryGuid(successList);
                        m_scanSummaryUtil.DeleteScanSummaryAgentByGuid(userInfo, listAgentGuidAndScanSummaryGuid);
                        break;
                    default:
                        m_log.Error(string.Format("<< Request Payload.actionType={0} is incorrect!", actionType));
                        throw new BaseApiError(CMEFErrorCode.RequestBodyIncorrect, string.Format("Request Payload.actionType={0} is incorrect!", actionType));
                }
                
                // Response is replaced only after a valid branch has run; the default branch
                // throws first and leaves it unchanged.
                parms.SetJObject("Response", updatedResponse);
            }
            m_log.Debug("<<");
            return parms;
        }

        /// <summary>
        /// Only schedule ids that are both in the Payload and in the success list are handled; a
        /// missing Payload or id list throws. Each id is deleted in its own call, so rowEffected
        /// applies to that one schedule. The schedule job is removed only when the local delete
        /// affected a row.
        /// </summary>
        public void DeleteScanSchedulePostHandle(JObject request, TMCM_UserInfo userInfo, Dictionary<string, JObject> successList)
        {
            // Reads scanScheduleIds from Payload and keeps those the servers reported as deleted; a
            // missing Payload or a missing id list throws here.
            List<long> listScanScheduleId = JsonConvert.DeserializeObject<V1TaskDeleteScanSchedulePayloadRequestJson>(request["Payload"].ToString()).scanScheduleIds.Intersect(GetScanScheduleIdList(successList)).ToList();
            List<ParmDictionary> listScheduleScanSchedule = new List<ParmDictionary>();
            string userGuid = userInfo.userGuid;
            int i = 0;
            foreach (long scanScheduleId in listScanScheduleId)
            {
                // Read before deleting so that its cmJobGuid is still available for the job
                // removal.
                ParmDictionary originScheduleScanSchedule = m_scanScheduleUtil.GetScanScheduleByScanScheduleId(scanScheduleId, userGuid);
                //It's ok if scan schedule doesn't exist
                List<long> listId = new List<long>() { scanScheduleId };
                int rowEffected;
                List<ParmDictionary> listDeletedScanSchedule;
                m_scanScheduleUtil.DeleteScanScheduleByIds(userInfo, listId, out rowEffected, out listDeletedScanSchedule);
                if (rowEffected > 0)
                {
                    IScheduleJobService scheduleJobService = CmServiceFactory.CreateScheduleJobService();
                    string cmJobGuid = originScheduleScanSchedule.GetString("cmJobGuid");
                    // The job guid comes from the schedule read before the delete.
                    scheduleJobService.DeleteScheduleJob(cmJobGuid);
                    //successful to delete scan schedule, update response
                    ParmDictionary parm = listDeletedScanSchedule[0];
                    parm.SetBool("isDeleted", true);
                    listScheduleScanSchedule.Add(parm);

                }
                else
                {
                    //not exist or failed to delete scan schedule, do nothing
                    ParmDictionary parm = new ParmDictionary();
                    parm.SetBool("isDeleted", false);
                    listScheduleScanSchedule.Add(parm);
                }

                i++;
            }
        }

        /// <summary>
        /// Supplies the request path where the scan summary targets of a delete request are listed.
        /// </summary>
        public override string GetPathRequestScanSummaryId()
        {
            return "Payload.deleteScanInfo";
        }

        /// <summary>
        /// A missing Payload.actionType is logged and thrown as BaseApiError with
        /// RequestBodyIncorrect; otherwise the value is converted to int.
        /// </summary>
        protected int GetRequestPayloadActionType(JObject request)
        {
            string actionTypePath = "Payload.actionType";
            JToken actionType;
            if (!m_helper.GetJsonToken(actionTypePath, request, out actionType))
            {
                m_log.Error(string.Format("<< Invalid Parms - [errorMsg]=Missing Payload.actionType in request"));
                throw new BaseApiError(CMEFErrorCode.RequestBodyIncorrect, "Missing Payload.actionType in request");
            }
            return actionType.ToObject<int>();
        }

        /// <summary>
        /// Item1 is scanSummaryGuid and Item2 is agentGuid, taken from each value; the dictionary
        /// keys are not used.
        /// </summary>
        protected List<Tuple<string,string>> GetTupleListAgentGuidAndScanSummaryGuid(Dictionary<string, JObject> ScanSummaryTargetList)
        {
            List<Tuple<string, string>> listResult = new List<Tuple<string, string>>();
            foreach (KeyValuePair<string, JObject> pair in ScanSummaryTargetList)
            {
                listResult.Add(new Tuple<string,string>(pair.Value["scanSummaryGuid"].ToString(), pair.Value["agentGuid"].ToString()));
            }
            return listResult;
        }

        /// <summary>
        /// Collects the scanSummaryId values under Payload.deleteScanInfo and loads those summaries
        /// for the user. It stores them under scanSummaryInfoDic, keyed by the id as a string;
        /// ScanSummaryId 42 becomes key "42".
        /// </summary>
        protected void SetToDeleteScanSummaryInfoToParms(ParmDictionary parms, JObject request, TMCM_UserInfo userInfo)
        {
            List<string> listDeleteScanSummaryId = m_helper.GetScanSummaryStringValuePropListFromRequest("scanSummaryId", "Payload.deleteScanInfo", request, false);
            List<ParmDictionary> listDeleteScanSummary = m_scanSummaryUtil.GetScanSummaryInIdList(listDeleteScanSummaryId, userInfo.userGuid);
            
            MyDictionary<string, ParmDictionary> dictDeleteScanSummary = new MyDictionary<string, ParmDictionary>();
            foreach (var scanSummary in listDeleteScanSummary)
            {
                dictDeleteScanSummary.Add(scanSummary.GetLong("ScanSummaryId").ToString(), scanSummary);
            }
            parms.SetParmDictionaryDictionary("scanSummaryInfoDic", dictDeleteScanSummary);
        }

        /// <summary>
        /// Builds two lookups from the deleteScanInfo entries. endpointInfoDic holds agent endpoint
        /// info keyed by upper-cased guid. scanSummaryInfoDic holds summaries keyed by upper-cased
        /// ScanSummaryGuid. It uses the same parms key as the summary-only branch.
        /// </summary>
        protected void SetToDeleteAgentAndScanSummaryInfoToParms(ParmDictionary parms, JObject request, TMCM_UserInfo userInfo)
        {
            List<JObject> listScanSummaryTarget = m_helper.GetScanSummaryObjectListFromRequest("Payload.deleteScanInfo", request);

            // Distinct removes repeated agent guids before each is converted to a tuid for the
            // endpoint query; the comparison is case-sensitive.
            List<EndpointEntity> listAgentGuid = listScanSummaryTarget.Select(x=>(string)x["agentGuid"]).Distinct().ToList().Select(x => new EndpointEntity { Guid = m_agentUtil.ConvertGuidToTuid(x) }).ToList();

            List<EndpointInfo> listAgentInfo = m_agentUtil.GetEndpointInfoByGuidList(listAgentGuid, (int)ProductType.Win, (int)ProductVersion.Win, userInfo, true);

            MyDictionary<string, EndpointInfo> dictAgentInfo = new MyDictionary<string, EndpointInfo>();

            foreach (var agentInfo in listAgentInfo)
            {
                // The client tuid is converted back to a guid and upper-cased, so keys line up
                // however the guid was cased in the request.
                dictAgentInfo.Add(m_agentUtil.ConvertTuidToGuid(agentInfo.ClientGuid).ToUpper(), agentInfo);
            }
            parms.SetTMCMEndpointInfoDictionary("endpointInfoDic", dictAgentInfo);

            List<string> listScanSummaryGuid = listScanSummaryTarget.Select(x => (string)x["scanSummaryGuid"]).Distinct().ToList();
            List<ParmDictionary> listDeleteScanSummary = m_scanSummaryUtil.GetScanSummaryInGuidList(listScanSummaryGuid, userInfo.userGuid);

            MyDictionary<string, ParmDictionary> dictDeleteScanSummary = new MyDictionary<string, ParmDictionary>();
            foreach (var scanSummary in listDeleteScanSummary)
            {
                // Keys are upper-cased so that summary guids can be looked up regardless of case.
                dictDeleteScanSummary.Add(scanSummary.GetString("ScanSummaryGuid").ToUpper(), scanSummary);
            }
            parms.SetParmDictionaryDictionary("scanSummaryInfoDic", dictDeleteScanSummary);
        }
    }
}
