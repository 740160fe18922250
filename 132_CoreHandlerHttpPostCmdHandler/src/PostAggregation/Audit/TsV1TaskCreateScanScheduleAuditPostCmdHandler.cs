/*
 * Writes the audit entry for a created scan schedule. Process pulls the request, response and user
 * info from the parameter dictionary and takes the operation result from the response. It requires
 * Payload.scanType and Payload.name in the request and logs one event whose only argument is the
 * schedule name. The event name comes from GetEventNameByScanType, so the scan type is validated
 * before the name is looked up.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Auditing;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Type;
using Core.Handler.HttpPostCmdHandler.PostAggregation.Audit.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Newtonsoft.Json.Linq;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation.Audit
{
    public class TsV1TaskCreateScanScheduleAuditPostCmdHandler : IAuditPostCmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IAuditingUtil m_auditingUtil = CommandUtilFactory.CreateAuditingUtil();
        private readonly PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();
        public void Process(ParmDictionary parms)
        {
            this.m_log.Debug($">> [parms]={parms.ToString()}");

            JObject reqJObj = parms.GetJObject("Request");

            JObject resJObj = parms.GetJObject("Response");

            var userInfo = parms.GetTMCM_UserInfo("UserInfo");

            // Read from the response before the payload checks; if a later required property is
            // missing, AUDIT_ERROR is still thrown and no entry is written.
            UserOperationResult userOperationResult =
                this.m_helper.GetUserOperationResult(resJObj);

            JToken scanTypeJToken;

            if (!this.m_helper.GetJsonToken("Payload.scanType", reqJObj, out scanTypeJToken))
            {
                this.m_log.Error($"<< Cannot get required property {"Payload.scanType"} in  {reqJObj}");
                throw new BaseApiError(CMEFErrorCode.AUDIT_ERROR, $"Failed to write audit log - Cannot get required property {"Payload.scanType"}");
        }

            // ToObject converts the JSON token to the ScanType enum; the allowed values are
            // enforced only afterwards, by GetEventNameByScanType.
            ScanType scanType = scanTypeJToken.ToObject<ScanType>();

            string eventName = GetEventNameByScanType(scanType);

            JToken scanScheduleNameJToken;

            if (!this.m_helper.GetJsonToken("Payload.name", reqJObj, out scanScheduleNameJToken))
            {
                this.m_log.Error($"<< Cannot get required property {"Payload.name"} in  {reqJObj}");
                throw new BaseApiError(CMEFErrorCode.AUDIT_ERROR, $"Failed to write audit log - Cannot get required property {"Payload.name"}");
        }

            string scanScheduleName = scanScheduleNameJToken.ToString();

            string[] args = { scanScheduleName };
            this.m_auditingUtil.WriteAuditLog(eventName, userOperationResult, args, userInfo);
        }

        /// <summary>
        /// BOOT_UP_SCAN maps to IES_CreateScan_GenRCA. DAILY_SCAN, WEEKLY_SCAN, MONTHLY_SCAN and
        /// USER_DEFINED_SCAN map to IES_CreateScanSchedule_CreateScheduleInv. Every other value is
        /// logged and thrown as INVALID_ARGUMENT.
        /// </summary>
        private string GetEventNameByScanType(ScanType scanType)
        {
            string result;
            if(scanType == ScanType.BOOT_UP_SCAN)
            {
                result = "IES_CreateScan_GenRCA";

            }
            else if ((scanType == ScanType.DAILY_SCAN) || (scanType == ScanType.WEEKLY_SCAN) || (scanType == ScanType.MONTHLY_SCAN) || (scanType == ScanType.USER_DEFINED_SCAN))
            {
                result = "IES_CreateScanSchedule_CreateScheduleInv";
            }
            else
            {
                this.m_log.Error($"<< Invalid scan type {scanType}");
                throw new BaseApiError(CMEFErrorCode.INVALID_ARGUMENT, $"Failed to write audit log - [errorMsg]=Invalid scan type {scanType}");
        }
            return result;
        }
        }
}
