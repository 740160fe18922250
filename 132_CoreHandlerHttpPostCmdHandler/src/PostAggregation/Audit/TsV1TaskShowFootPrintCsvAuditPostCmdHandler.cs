/*
 * Writes one audit record after a footprint CSV export request. Only the response and the user
 * info are read, and the helper derives the operation result from the response. The record carries
 * no parameters, so nothing from the request reaches the audit entry. Each call writes exactly one
 * entry, whether the operation succeeded or failed.
 */
using Core.Common.CommonDefinition.Auditing;
using CommonDefinition.Interface;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpPostCmdHandler.PostAggregation.Audit.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

using Core.Common.CommonDefinition.Log;

using CommonDefinition = Core.Common.CommonDefinition;
using LogFactory = Core.Common.CommonDefinition.Log.LogFactory;

using log4net;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation.Audit
{
    public class TsV1TaskShowFootPrintCsvAuditPostCmdHandler : IAuditPostCmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IAuditingUtil m_auditingUtil = CommandUtilFactory.CreateAuditingUtil();
        private readonly PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();

        public void Process(ParmDictionary parms)
        {
            m_log.Debug($">> [{nameof(parms)}]={parms.ToString()}");

            JObject response = parms.GetJObject("Response");
            TMCM_UserInfo userInfo = parms.GetTMCM_UserInfo("UserInfo");

            UserOperationResult rc = m_helper.GetUserOperationResult(response);

            // The record has no substitution values, so an empty array is passed rather than null.
            string[] param = new string[] {
            };
            m_auditingUtil.WriteAuditLog("IES_ShowFootPrintCsv_ExportArtifactsDetails", rc, param, userInfo);
        }
    }
}
