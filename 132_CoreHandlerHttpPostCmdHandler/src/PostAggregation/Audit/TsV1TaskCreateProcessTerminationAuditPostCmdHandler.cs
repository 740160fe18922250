/*
 * Writes one audit entry when a process-termination task is created. It reads the request JSON,
 * response JSON and user info from the parameter dictionary and requires
 * Payload.suspiciousObjectName in the request. It asks PostCmdHandlerHelper for the operation
 * result from the response, then logs IES_CreateProcessTermination_TerminateObject with the object
 * name as its only argument.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpPostCmdHandler.PostAggregation.Audit.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Newtonsoft.Json.Linq;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation.Audit
{
    public class TsV1TaskCreateProcessTerminationAuditPostCmdHandler : IAuditPostCmdHandler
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

            JToken suspiciousObjNameJToken;

            // A missing name stops the audit with AUDIT_ERROR before anything is written, so an
            // entry is never logged without an object name.
            if (!this.m_helper.GetJsonToken("Payload.suspiciousObjectName", reqJObj, out suspiciousObjNameJToken))
            {
                this.m_log.Error($"<< Cannot get required property {"Payload.suspiciousObjectName"} in  {reqJObj}");
                throw new BaseApiError(CMEFErrorCode.AUDIT_ERROR, $"Failed to write audit log, Cannot get required property {"Payload.suspiciousObjectName"}");
            } 

            string suspiciousObjName = suspiciousObjNameJToken.ToObject<string>();

            // The outcome is read only from the response; the request supplies just the name.
            var result = this.m_helper.GetUserOperationResult(resJObj);
            var args = new string[] { suspiciousObjName };
            this.m_auditingUtil.WriteAuditLog("IES_CreateProcessTermination_TerminateObject", result, args, userInfo);
        }
    }
}
