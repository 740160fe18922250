/*
 * Enables or disables one scan schedule. It first writes the new status, and only when a row
 * changed does it read the schedule and delete its CM schedule job (status 0) or add one from its
 * cron expression (status 1). It then saves the job GUID on the schedule. A failed job call writes
 * the status back and throws. The changed schedule, if any, forms the response, and the request,
 * user and URL then go to the aggregated post handler.
 */
namespace Core.Handler.HttpCmdHandler
{
    using System.Collections.Generic;
    using Core.Common.CommonDefinition.Paramter;
    using Core.Common.CommonDefinition.Log;
    using Core.Common.CommonDefinition.Error;
    using Core.Handler.HttpCmdDirector.Interface;
    using Core.Handler.HttpCmdHandler.Interface;
    using Core.Handler.HandlerDefinition.Response.ResultData.Common;
    using log4net;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
    using Core.Handler.HttpPostCmdHandler.PostAggregation;
    using Core.Utility.CommandUtil;
    using Core.Utility.CommandUtil.Util.Interface;
    using Core.Handler.HandlerDefinition.Request.Payload;
    using PayloadV1TaskSetScanSchedulePayloadRequestJson = Core.Handler.HandlerDefinition.Request.Payload.V1TaskSetScanSchedulePayloadRequestJson;

    public class TsV1TaskSetScanScheduleCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger(LogFactory.Level1.OSCEiES);
        private readonly IScanScheduleUtil m_scanScheduleUtil = Core.Utility.CommandUtil.CommandUtilFactory.CreateScanScheduleUtil();
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private readonly PostAggCmdHandler m_aggregatedPostCmdHandler = new PostAggCmdHandler();
        /// <summary>
        /// Set at the start of each Process call; the schedule calls and the post handler read it.
        /// </summary>
        private TMCM_UserInfo m_userInfo;
        
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            JObject request;
            // The response is built in this new dictionary, not in the incoming parms.
            ParmDictionary result = new ParmDictionary();
            m_userInfo = parms.GetTMCM_UserInfo(ConstItem.V1_HTTP_PARM_KEY_USER_INFO);
            request = parms.GetJObject(ConstItem.V1_HTTP_PARM_KEY_REQUEST);
            string url = parms.GetString(ConstItem.V1_HTTP_PARM_KEY_URL);
            // Only the Payload part is deserialized, so a request without Payload fails here on
            // the null ToString call.
            PayloadV1TaskSetScanSchedulePayloadRequestJson obj = JsonConvert.DeserializeObject<PayloadV1TaskSetScanSchedulePayloadRequestJson>(request["Payload"].ToString());
            long scanScheduleId = obj.scanScheduleId;
            int status = obj.status;
            // Receives the number of rows the status update changed; zero skips all job work and
            // leaves the response list empty.
            int effectRow;
            //update cm schedule status
            m_scanScheduleUtil.SetScanScheduleStatusByScanScheduleId(m_userInfo, scanScheduleId, status, out effectRow);
            
            List<ParmDictionary> scanScheduleList = new List<ParmDictionary>();
            // Statuses other than 0 and 1 still update the row but add nothing to the response.
            if(effectRow>0)
            {
                var setCmScheduleJobPayload4ModifyDB = new ParmDictionary();

                // Read before any job change, so cmJobGuid here is the stored one and is what the
                // rollback below compares against.
                ParmDictionary scanScheduleProperties = m_scanScheduleUtil.GetScanScheduleByScanScheduleId(scanScheduleId, m_userInfo.userGuid);
                if (status == 0)//disable CM schedule job
                {
                    string cmJobGuid = scanScheduleProperties.GetString("cmJobGuid");
                    bool isDeleteScheduleJobSuccess;
                    // The outcome is reported through isDeleteScheduleJobSuccess, not by an
                    // exception.
                    m_scanScheduleUtil.DeleteCMScheduleJob(cmJobGuid, out isDeleteScheduleJobSuccess); //cm job guid
                    if (!isDeleteScheduleJobSuccess)
                    {
                        // The job was not deleted, so the status is set back to match the stored
                        // job guid (left unchanged) before this is thrown.
                        m_scanScheduleUtil.SetScanScheduleStatusByScanScheduleId(m_userInfo, scanScheduleId, string.IsNullOrEmpty(cmJobGuid) ? 0 : 1, out effectRow);
                        throw new BaseApiError(CMEFErrorCode.DeleteCMScheduleJobFailed, "Delete CM Schedule job failed.");
                    }
                    //Asyn modify DB
                    setCmScheduleJobPayload4ModifyDB.SetString("cmJobGuid", "");
                    // The stored job GUID is cleared. The properties added to the response were
                    // read earlier and still show the old GUID.
                    m_scanScheduleUtil.SetScanSchedule4CmJobByScanScheduleId(m_userInfo.userGuid, scanScheduleId, setCmScheduleJobPayload4ModifyDB);
                    scanScheduleList.Add(scanScheduleProperties);
                }
                else if (status == 1)//enable CM schedule job
                {
                    bool isAddScheduleJobSuccess;
                    string cmJobGuid;
                    // A new job is made from the stored cron expression, and its GUID comes back
                    // through cmJobGuid.
                    m_scanScheduleUtil.AddCMScheduleJob(m_userInfo.userGuid, scanScheduleProperties.GetString("cmCronExpression"), out cmJobGuid, out isAddScheduleJobSuccess);
                    if (!isAddScheduleJobSuccess)
                    {
                        // No new job exists, so as in the disable branch the status is set back to
                        // match the stored job guid before this is thrown.
                        m_scanScheduleUtil.SetScanScheduleStatusByScanScheduleId(m_userInfo, scanScheduleId, string.IsNullOrEmpty(scanScheduleProperties.GetString("cmJobGuid")) ? 0 : 1, out effectRow);
                        throw new BaseApiError(CMEFErrorCode.AddCMScheduleJobFailed, "Add CM Schedule job failed.");
                    }
                    else
                    {
                        // The new job GUID is stored on the schedule. As in the disable branch,
                        // the response entry holds the properties read before this change.
                        setCmScheduleJobPayload4ModifyDB.SetString("cmJobGuid", cmJobGuid);
                        m_scanScheduleUtil.SetScanSchedule4CmJobByScanScheduleId(m_userInfo.userGuid, scanScheduleId, setCmScheduleJobPayload4ModifyDB);
                        scanScheduleList.Add(scanScheduleProperties);
                    }
                }
            }
            //Response
            string content = new ShowScanScheduleAlteredListResultDataResponseJson(scanScheduleList).Serialize2String();
            // CreateResponse wraps the serialized list, and only its response JObject is copied
            // into result.
            ParmDictionary resultResp = m_helper.CreateResponse(content);
            result.SetJObject(ConstItem.V1_HTTP_PARM_KEY_RESPONSE, resultResp.GetJObject(ConstItem.V1_HTTP_PARM_KEY_RESPONSE));// Avoid pointers referencing the same address for 2 parameters. when we change one of them will change another at the same time.
            //Update DB
            m_aggregatedPostCmdHandler.ProcessCommand(result.SetJObject(ConstItem.V1_HTTP_PARM_KEY_REQUEST, request)
                                                            .SetTMCM_UserInfo(ConstItem.V1_HTTP_PARM_KEY_USER_INFO, m_userInfo)
                                                            .SetString(ConstItem.V1_HTTP_PARM_KEY_URL, url)
                                                     );
            // By this point result holds the response plus the request, user and URL that were set
            // for the post handler.
            m_log.Debug($"<< [resultDataJson]={content}");
            return result;
        }


    }
}
