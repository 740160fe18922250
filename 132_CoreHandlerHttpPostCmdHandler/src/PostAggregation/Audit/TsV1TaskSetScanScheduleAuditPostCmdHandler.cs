/*
 * Writes the audit entry for enabling or disabling a scan schedule. Process requires
 * Payload.status in the request and Data.content[0].content.scanScheduleAlteredEntity in the
 * response, throwing AUDIT_ERROR if either is missing. The altered-entity list decides the outcome
 * and supplies the schedule name, while the status chooses between the enable and disable event
 * names.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpPostCmdHandler.PostAggregation.Audit.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Handler.HandlerDefinition.Response.ResultData.Common;
using log4net;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Core.Common.CommonDefinition.Auditing;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation.Audit
{
    public class TsV1TaskSetScanScheduleAuditPostCmdHandler : IAuditPostCmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IAuditingUtil m_auditingUtil = CommandUtilFactory.CreateAuditingUtil();
        private readonly IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();

        private readonly PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();
        public void Process(ParmDictionary parms)
        {
            this.m_log.Debug($">> [parms]={parms.ToString()}");

            JObject reqJObj = parms.GetJObject("Request");
            JObject resJObj = parms.GetJObject("Response");
            var userInfo = parms.GetTMCM_UserInfo("UserInfo");
            
            JToken statusJToken;
            // The request is checked first, so a request without status fails before the response
            // is inspected.
            if (!this.m_helper.GetJsonToken("Payload.status",reqJObj,out statusJToken))
            {
                this.m_log.Error($"<< Cannot get required property {"Payload.status"} in {reqJObj}");
                throw new BaseApiError(CMEFErrorCode.AUDIT_ERROR, $"Failed to write audit log - Cannot get required property {"Payload.status"}");
            }

            JToken scanScheduleAlteredEntityJToken;

            if (!this.m_helper.GetJsonToken("Data.content[0].content.scanScheduleAlteredEntity", resJObj, out scanScheduleAlteredEntityJToken))
            {
                this.m_log.Error($"<< Cannot get required property {"Data.content[0].content.scanScheduleAlteredEntity"} in {resJObj}");
                throw new BaseApiError(CMEFErrorCode.AUDIT_ERROR, $"Failed to write audit log - Cannot get required property {"Data.content[0].content.scanScheduleAlteredEntity"}");
            }

            // The altered entities are read into the same entity type used for scan schedule list
            // responses, so only its fields, such as name, are available.
            List<ShowScanScheduleListResultDataResponseJson.ScanScheduleEntity> scanScheduleEntityList = scanScheduleAlteredEntityJToken.ToObject<List<ShowScanScheduleListResultDataResponseJson.ScanScheduleEntity>>();

            string scanScheduleName = "N/A";
            string eventName = "IES_UpdateScanSummaryStatus_EnableScheduleInv";

            UserOperationResult result;

            // Exactly one altered schedule counts as success and supplies the name. Zero or
            // several entries give FAILED with the name "N/A", e.g. an empty list logs a failed
            // entry for "N/A".
            if (scanScheduleEntityList.Count == 1)
            {
                scanScheduleName = scanScheduleEntityList[0].name;
                result = UserOperationResult.SUCCEEDED;
            }
            else
            {
                result = UserOperationResult.FAILED;
            }

            // Only a status of 0 selects the disable event; any other integer, such as 1 or 2,
            // keeps the enable event set above.
            if (statusJToken.ToObject<int>() == 0)
            {
                eventName = "IES_UpdateScanSummaryStatus_DisableScheduleInv";
            }

            // The single argument is the schedule name, or "N/A" when the outcome failed.
            string[] args = {scanScheduleName};
            this.m_auditingUtil.WriteAuditLog(eventName, result, args, userInfo);
            this.m_log.Debug($"<<");
        }
    }


}
