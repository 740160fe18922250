/*
 * Handles a request that marks one saved quick-investigation criterion as just used. It reads the
 * caller's user info and the required Payload.criteriaId from the request, and passes the user
 * GUID and id to QuickInvestigationCriteriaUtil to update the last-used time. The reply is an
 * empty response placed under the "Response" key.
 */
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil.Util;
using log4net;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskSetQuickInvestigationCriteriaLastUsedTimeCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        private readonly QuickInvestigationCriteriaUtil m_quickInvestigationCriteriaUtil = new QuickInvestigationCriteriaUtil();

        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();

        private TMCM_UserInfo m_userInfo;

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");

            ParmDictionary result = new ParmDictionary();

            m_userInfo = parms.GetTMCM_UserInfo("UserInfo");

            var payload = parms.GetJObject("Request");
            // criteriaId is required. If the token is missing, the request ends with an
            // invalid-argument BaseApiError before any update is attempted.
            if (!m_helper.GetJsonToken("Payload.criteriaId", payload, out JToken criteriaId_)) // REQUIRED
                throw new BaseApiError(CMEFErrorCode.CMI_TdkGeneralModelClient_InvalidArgument, "Failed to get Payload.criteriaId.");
            // ToObject<long> converts the token the way Json.NET does, so a value that cannot
            // become a long throws here and never reaches the update.
            long criteriaId = criteriaId_.ToObject<long>();

            m_quickInvestigationCriteriaUtil.UpdateCriteriaLastUsedTime(m_userInfo.userGuid, criteriaId);

            // Only the "Response" entry of the helper's empty response is copied into the result.
            ParmDictionary response = m_helper.CreateEmptyResponse();
            result.SetJObject("Response", response.GetJObject("Response"));
            m_log.Debug(string.Format("<< [result]={0}", string.Join(",", new object[] { result })));
            return result;
        }
    }
}
