/*
 * Runs a scheduler-triggered scan job identified by its job GUID and creator GUID. Process loads
 * the matching scan schedule. If there is none, it deletes the scheduler job and returns true.
 * Otherwise it compares the current Unix time with the schedule's startDate and endDate. Before
 * the start it throws, inside the window it sends a CreateScan POST through the access-control
 * handler, and after the end it deletes the scheduler job and clears the schedule's job link.
 * Every exception is logged and turns into a false result.
 */
using System;
using System.Collections.Generic;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.CmService;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HttpCmdHandler;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SchedulerHandler.Interface;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using TaskType = Core.Common.CommonDefinition.Type.TaskType;

namespace SchedulerHandler.Task
{
    /// <summary>
    /// 執行Scheduler傳進來的Job
    /// </summary>
    public class ScheduleTaskJobHandler : JobHandler, IDynamicJob
    {
        private static readonly log4net.ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly IScanScheduleUtil m_scanScheduleUtil = CommandUtilFactory.CreateScanScheduleUtil();
        private readonly IScanCriteriaUtil m_scanCriteriaUtil = CommandUtilFactory.CreateScanCriteriaUtil();
        private readonly IScheduleJobService m_scheduleJobService = CmServiceFactory.CreateScheduleJobService();
        private readonly ITMCMUserInfoService m_tmcmUserInfoService = CmServiceFactory.CreateTMCMUserInfoService();

        public bool Process(Dictionary<string, string> dictParm)
        {
            m_log.Debug($@">>");

            try
            {
                bool result = true;
                string jobDescriptionStr;
                // TryGetValue leaves the out variable null when a key is missing, so a missing
                // JobGUID or CreatorGUID reaches the lookup as null.
                dictParm.TryGetValue("JobDescription", out jobDescriptionStr);

                string cmJobGuidStr;
                dictParm.TryGetValue("JobGUID", out cmJobGuidStr);

                string cmAccountGuidStr;
                dictParm.TryGetValue("CreatorGUID", out cmAccountGuidStr);

                m_log.Debug($@">> [jobGuid={cmJobGuidStr}][creatorGuid={cmAccountGuidStr}]");

                ParmDictionary scanScheduleDic = m_scanScheduleUtil.GetScanScheduleByCmJobGuid(cmJobGuidStr, cmAccountGuidStr);
                //若scanScheduleDic為empty，表示CMAgent DB和iES Console DB相異
                //此時執行刪除同步動作
                if (scanScheduleDic.IsEmptyDictionary())
                {
                    m_scheduleJobService.DeleteScheduleJob(cmJobGuidStr);                    
                    m_log.Debug($@"<< ScanSchedule not exists. [jobGuid={cmJobGuidStr}]");

                    return result;
                }

                // ToUnixTimeSeconds counts from the UTC epoch whatever the local offset, so Now
                // and UtcNow give the same value here.
                var currentUTCTimestamp = (int)DateTimeOffset.Now.ToUnixTimeSeconds() ;
                var startDateUTCTimestamp = scanScheduleDic.GetInt("startDate");
                var endDateUTCTimestamp = scanScheduleDic.GetInt("endDate");
                var timePeriodStatus = _GetTimePeriodStatus(currentUTCTimestamp, startDateUTCTimestamp, endDateUTCTimestamp);

                _HandleTimePeriod(scanScheduleDic, timePeriodStatus, cmJobGuidStr, cmAccountGuidStr);

                m_log.Debug($@"<< Success. [timePeriodStatus={timePeriodStatus}]");
                return result;
            }
            catch (Exception e)
            {
                m_log.Error($@"<< Failed. [msg={e.ToString()}]");
                return false;
            }
        }

        /// <summary>
        /// Maps the status from _GetTimePeriodStatus to an action. That method only produces -1, 0
        /// or 1, so the default branch is reached only by other callers.
        /// </summary>
        protected void _HandleTimePeriod(ParmDictionary scanScheduleDic, int timePeriodStatus, string cmJobGuid, string CMAccountGuid)
        {
            switch (timePeriodStatus)
            {
                default:
                    return;

                case -1:    //currentDateTime < scheduleStartDateTime
                    // This throw is caught in Process, which then logs the error and returns
                    // false.
                    throw new BaseApiError(CMEFErrorCode.Failed_InvalidTimePeriod, "Failed");
                case 0:     //scheduleStartDateTime < currentDateTime 
                    _HandleInBetweenTimePeriod(scanScheduleDic, cmJobGuid, CMAccountGuid);
                    break;
                case 1:     //scheduleEndDateTime < currentDateTime
                    _HandleAfterTimePeriod(scanScheduleDic, cmJobGuid, CMAccountGuid);
                    break;
            } 
        }

        /// <summary>
        /// The schedule is changed only when the scheduler job deletion reports success. On
        /// failure, the schedule keeps its cmJobGuid and status.
        /// </summary>
        protected void _HandleAfterTimePeriod(ParmDictionary scanScheduleDic, string cmJobGuid, string cmAccountGuid)
        {
            var result = m_scheduleJobService.DeleteScheduleJob(cmJobGuid);

            if (result)
            {
                ParmDictionary updatedScheduledDic = new ParmDictionary();
                //將關於cmJob相關資訊清空
                updatedScheduledDic.SetString("cmJobGuid", "");
                updatedScheduledDic.SetShort("status", 0);
                var scanScheduleId = scanScheduleDic.GetLong("scanScheduleId");
                m_scanScheduleUtil.SetScanSchedule4CmJobByScanScheduleId(cmAccountGuid, scanScheduleId, updatedScheduledDic );
            }
        }

        protected void _HandleInBetweenTimePeriod(ParmDictionary scanScheduleDic, string cmJobGuid, string cmAccountGuid)
        {
            // Process already returns early on an empty schedule, so this check only matters when
            // the method is called from elsewhere.
            if (scanScheduleDic.IsEmptyDictionary())
            {
                throw new BaseApiError(CMEFErrorCode.Failed, "Failed");
            }

            TsAccessControlCmdHandler ioaCmdHandler = new TsAccessControlCmdHandler();

            ParmDictionary parms;
            _PrepareV1TaskCreateScanParms(cmAccountGuid, scanScheduleDic, out parms);

            //don't need to check outPut
            ioaCmdHandler.Process(parms);
        }

        /// <summary>
        /// Assembles the CreateScan request: user info looked up by the creator GUID, the URL, the
        /// schedule's server TUIDs and agent list, and its scan criteria. These are serialized as a
        /// ScanNow task with the POST method. The server list is checked before the agent list, so
        /// when both are empty the server error is the one reported.
        /// </summary>
        protected void _PrepareV1TaskCreateScanParms( string cmAccountGuid, ParmDictionary scanScheduleDic, out ParmDictionary parms)
        {
            parms = new ParmDictionary();

            var newUserBase = m_tmcmUserInfoService.GetTMCMUserByGuid(cmAccountGuid);
            parms.SetTMCM_UserInfo("UserInfo", newUserBase);

            string url = @"V1/Task/CreateScan";
            parms.SetString("URL", url);

            long scanScheduleId = scanScheduleDic.GetLong("scanScheduleId");
            List<string> serverTuidList = m_scanScheduleUtil.GetServerTuidListByScanScheduleId(scanScheduleId);
            if (serverTuidList.Count == 0)
            {
                throw new BaseApiError(CMEFErrorCode.Failed_EmptyServerListExists, "Trigger schedule scan failed. Empty server list.");
            }

            List<ParmDictionary> agentInfoList = m_scanScheduleUtil.GetAgentListByScanScheduleId(scanScheduleId);
            if (agentInfoList.Count == 0)
            {
                throw new BaseApiError(CMEFErrorCode.Failed_EmptyAgentListExists, "Trigger schedule scan failed. Empty agent list.");
            }

            ParmDictionary criteriaDictionary;
            long criteriaId = scanScheduleDic.GetLong("criteriaId");
            m_scanCriteriaUtil.GetScanCriteriaById(criteriaId, out criteriaDictionary);

            V1TaskCreateScanPayloadRequestJson parmJson = new V1TaskCreateScanPayloadRequestJson(scanScheduleDic, criteriaDictionary, serverTuidList, agentInfoList, url, true, (int)TaskType.ScanNow);
            // The payload is serialized to a string and reparsed, so Request holds a JObject.
            parms.SetJObject("Request", JObject.Parse(parmJson.Serialize2String()));

            parms.SetString("HttpMethod", @"POST");

        }

        /// <summary>
        /// 檢查參數startDate和endDate是否符合scheduled Triggered condition
        /// </summary>
        /// <returns>-1：倒數Trigger的時間還沒到;0：倒數Trigger時間已到; 1: 倒數Trigger時間已過</returns>
        protected int _GetTimePeriodStatus(int currentUTCTimestamp, int startDateUTCTimestamp, int endDateUTCTimestamp)
        {
            // Both bounds are inclusive. With start 1000 and end 2000, time 999 gives -1, times
            // 1000 through 2000 give 0, and 2001 gives 1. The start test runs first, so when start
            // is after end, any time before start still yields -1.
            int timePeriodStatus = 0;
            if (currentUTCTimestamp < startDateUTCTimestamp)
            {
                timePeriodStatus = -1;
            }
            else if(currentUTCTimestamp > endDateUTCTimestamp)
            {
                timePeriodStatus = 1;
            }

            return timePeriodStatus;
        }

    }
}
