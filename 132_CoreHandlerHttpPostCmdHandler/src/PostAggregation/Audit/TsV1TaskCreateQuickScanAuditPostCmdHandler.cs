/*
 * Writes one audit record after a quick-scan creation request. It reads the request, the response
 * and the user info from the parameters. The helper derives the operation result from the
 * response. The request's Payload.criteriaKvp string is passed as the only audit parameter.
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

using LogFactory = Core.Common.CommonDefinition.Log.LogFactory;

using log4net;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation.Audit
{
    public class TsV1TaskCreateQuickScanAuditPostCmdHandler : IAuditPostCmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IAuditingUtil m_auditingUtil = CommandUtilFactory.CreateAuditingUtil();
        private readonly IJsonHelper m_jsonHelper = CommonDefinition.CommonDefinationFactory.CreateJsonHelper();
        private readonly PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();
        public void Process(ParmDictionary parms)
        {
            m_log.Debug($">> [{nameof(parms)}]={parms.ToString()}");

            JObject request = parms.GetJObject("Request");
            JObject response = parms.GetJObject("Response");
            TMCM_UserInfo userInfo = parms.GetTMCM_UserInfo("UserInfo");

            UserOperationResult rc = m_helper.GetUserOperationResult(response);
            // When criteriaKvp is missing, the default is used, so the audit call still receives
            // exactly one parameter.
            string criteria = m_jsonHelper.GetStringFromJsonObject(request, "Payload.criteriaKvp", string.Empty);
            string[] param = new string[] { criteria };

            m_auditingUtil.WriteAuditLog("IES_CreateQuickScan_StartQuickInv", rc, param, userInfo);
        }
    }
}
