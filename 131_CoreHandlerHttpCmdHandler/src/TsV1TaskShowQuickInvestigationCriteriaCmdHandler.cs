/*
 * Lists the calling user's quick investigation criteria. It calls
 * QuickInvestigationCriteriaUtil.GetAllCriteria with the user GUID and a count of 10. The values
 * of the returned dictionary are serialized through the result-data response type and wrapped by
 * the helper. A new dictionary holding only that "Response" is returned.
 */
using System.Collections.Generic;

using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Log;

using log4net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Response;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util;

using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler
{
    /// <summary>
    /// V1/Task/ShowQuickInvestigationCriteria
    /// </summary>
    public class TsV1TaskShowQuickInvestigationCriteriaCmdHandler : ICmdHandler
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
            // Fixed at 10; this handler reads nothing from the request, so the caller cannot
            // change the count.
            int showCount = 10;

            // Only the Values of the returned dictionary are kept, copied into a list in its
            // enumeration order; the keys are dropped.
            string resultDataJson = new V1TaskShowQuickInvestigationCriteriaResultDataResponseJson(new List<ParmDictionary>(m_quickInvestigationCriteriaUtil.GetAllCriteria(m_userInfo.userGuid, showCount).Values)).Serialize2String();
            ParmDictionary response = m_helper.CreateResponse(resultDataJson);

            // Copying just the "Response" entry into a fresh dictionary keeps the incoming parms
            // entries out of the result.
            result.SetJObject("Response", response.GetJObject("Response"));

            m_log.Debug(string.Format("<< [resultDataJson]={0}", resultDataJson));
            return result;
        }
    }
}
