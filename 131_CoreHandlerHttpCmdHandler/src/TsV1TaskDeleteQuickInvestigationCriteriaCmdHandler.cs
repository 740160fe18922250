/*
 * Deletes one quick investigation criteria for the calling user, identified by the criteriaId in
 * the request payload. It returns a new dictionary whose only entry is the empty "Response"
 * JObject built by the helper.
 */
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
    /// V1/Task/DeleteQuickInvestigationCriteria
    /// </summary>
    public class TsV1TaskDeleteQuickInvestigationCriteriaCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly QuickInvestigationCriteriaUtil m_quickInvestigationCriteriaUtil = new QuickInvestigationCriteriaUtil();
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private TMCM_UserInfo m_userInfo;

        public ParmDictionary Process(ParmDictionary parms)
        {
            #region V1/Task/DeleteQuickInvestigationCriteria Description
            /*
            Delete QuickInvestigationCriteria

            Input:

                {
                    "Payload": {
                        "criteriaId": 2
                    }
                }
                
            Output:
            {}
            */
            #endregion

            m_log.Debug(">>");
            // A fresh dictionary, so no entries from the incoming parms appear in the result.
            ParmDictionary result = new ParmDictionary();
            m_userInfo = parms.GetTMCM_UserInfo("UserInfo");
            JObject request = parms.GetJObject("Request");
            // The value is converted to long, so the example input 2 becomes 2L. When
            // Payload.criteriaId is absent, SelectToken returns null, and no BaseApiError is
            // raised for that case here.
            var Id = request.SelectToken("Payload.criteriaId").ToObject<long>();

            // The user GUID is passed together with the ID; how it scopes the deletion is decided
            // inside DeleteCriteria.
            m_quickInvestigationCriteriaUtil.DeleteCriteria(m_userInfo.userGuid, Id);

            // Only the "Response" entry of the helper's dictionary is copied into result.
            ParmDictionary emptyResponse = m_helper.CreateEmptyResponse();
            result.SetJObject("Response", emptyResponse.GetJObject("Response"));
            
            m_log.Debug(string.Format("<< [result]={0}", string.Join(",", result)));
            return result;
        }
    }
}
