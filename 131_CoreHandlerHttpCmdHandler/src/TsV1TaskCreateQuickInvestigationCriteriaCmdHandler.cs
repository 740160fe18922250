/*
 * Validates and stores a quick investigation criteria for the calling user. The payload must carry
 * criteriaName and criteriaContent, and criteriaContent is itself a JSON string. That string must
 * parse to an object containing a criteria.item array of 1 to 10 entries. Only then is the raw
 * string passed to QuickInvestigationCriteriaUtil.CreateCriteria. The returned dictionary, with a
 * "Response" JObject added, becomes the result, and every validation failure is logged and thrown
 * as BaseApiError.
 */
using System;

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
    /// V1/Task/CreateQuickInvestigationCriteria
    /// </summary>
    public class TsV1TaskCreateQuickInvestigationCriteriaCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly QuickInvestigationCriteriaUtil m_quickInvestigationCriteriaUtil = new QuickInvestigationCriteriaUtil();
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private TMCM_UserInfo m_userInfo;

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            m_userInfo = parms.GetTMCM_UserInfo("UserInfo");
            JObject request = parms.GetJObject("Request");

            // Reused for each lookup below; every GetJsonToken call overwrites it.
            JToken jsonToken;

            // 1. Handle Payload.criteriaName
            if (!m_helper.GetJsonToken("Payload.criteriaName", request, out jsonToken))
            {
                m_log.Error("<< Empty Payload.criteriaName");
                throw new BaseApiError(CMEFErrorCode.InvalidParam, "Incorrect parameters");
            }
            // The token is converted to a string as it stands, so its content is not checked
            // beyond being present.
            string criteriaName = jsonToken.ToObject<string>();

            // 2. Handle Payload.criteriaContent

            if (!m_helper.GetJsonToken("Payload.criteriaContent", request, out jsonToken))
            {
                m_log.Error("<< Empty Payload.criteriaContent");
                throw new BaseApiError(CMEFErrorCode.InvalidParam, "Incorrect parameters");
            }
            string criteriaContent = jsonToken.ToObject<string>();
            
            // 3. Check Payload.criteriaContent's jsonString

            JObject criteria; 

            try
            {
                // A string that is not JSON, or JSON whose root is not an object, throws here and
                // is reported as InvalidFormat rather than InvalidParam.
                criteria = JObject.Parse(criteriaContent);
            }
            catch(Exception ex)
            {
                m_log.Error(string.Format("<< Invalid input criteria content format. exception={0}", ex));
                throw new BaseApiError(CMEFErrorCode.InvalidFormat, "Invalid input format");
            }

            // The path is searched in the parsed content, not in the request, so it addresses
            // Payload.criteriaContent.criteria.item.
            if (!m_helper.GetJsonToken("criteria.item", criteria, out jsonToken))
            {
                m_log.Error("<< Empty criteria.item");
                throw new BaseApiError(CMEFErrorCode.InvalidParam, "Incorrect parameters");
            }

            // The type test runs first, so the JArray casts only ever see an array. For example, 0
            // items or 11 items are rejected, while 1 through 10 pass.
            if (jsonToken.Type != JTokenType.Array ||
                ((JArray)jsonToken).Count <= 0 ||
                ((JArray)jsonToken).Count > 10)
            {
                m_log.Error("<< The input Payload.criteriaContent.criteria.item has a invalid format.");
                throw new BaseApiError(CMEFErrorCode.InvalidFormat, "Invalid input format");
            }

            // The original criteriaContent string is stored, not the parsed JObject, so the text
            // is kept exactly as sent.
            ParmDictionary jsonCreateCriteria = m_quickInvestigationCriteriaUtil.CreateCriteria(m_userInfo.userGuid, m_userInfo.username, criteriaName, criteriaContent);
            
            // Prepare response results
            string resultDataJson = new V1TaskCreateQuickInvestigationCriteriaResultDataResponseJson(jsonCreateCriteria).Serialize2String();
            ParmDictionary response = m_helper.CreateResponse(resultDataJson);

            // Only the "Response" entry of the helper's dictionary is copied onto the util's
            // result. Callers therefore get the stored criteria fields plus the response body.
            jsonCreateCriteria.SetJObject("Response", response.GetJObject("Response"));

            m_log.Debug(string.Format("<< [resultDataJson]={0}", resultDataJson));

            return jsonCreateCriteria;
        }
    }
}
