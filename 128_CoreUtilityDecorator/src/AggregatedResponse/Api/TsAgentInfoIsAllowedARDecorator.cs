using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.Decorator.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using static Core.Common.CommonDefinition.Log.LogFactory;
using static Core.Common.CommonDefinition.CommonModuleDefinition;

namespace Core.Utility.Decorator.AggregatedResponse.Api
{
    /// <summary>
    /// This decorator is design for /webapp/api/V1/Task/ShowAgentListByScanSummaryId and
    /// /webapp/api/V1/Task/ShowAgentListByScanScheduleId APIs which can not find 
    /// the specific content of Agent and Scan in Json Response. Because the both
    /// APIs put those contents in different element of Response Json,
    /// </summary>
    public class TsAgentInfoIsAllowedARDecorator : IConcretedDecorator
    {
        private readonly ILog m_log = CreateLogger("OSCE_iES");
        private readonly DecoratorHelper m_helper = new DecoratorHelper();
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();
        private readonly IRequestUtil m_requestUtil = CommandUtilFactory.CreateRequestUtil();
        private readonly IAgentUtil agentUtil = CommandUtilFactory.CreateAgentUtil();
        
        private TMCM_UserInfo m_userInfo;
        private IUserUtil m_userUtil;

        private BaseDecorator m_base;
        private string m_path;

        /// <summary>
        /// The path is built by splitting the decorated property string on PropertySep, dropping
        /// empty pieces, and joining them with DefaultJsonSep. It is only written to the debug log.
        /// </summary>
        public TsAgentInfoIsAllowedARDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join
                        (
                            m_base.DefaultJsonSep,
                            m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix, GetType().Name)
                                .Split(new string[] { m_base.PropertySep }, StringSplitOptions.RemoveEmptyEntries)
                        );
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug($">> [m_path]={m_path};");

            // User info is read on every call and the user util is rebuilt from it, because one
            // decorator instance may serve several users.
            m_userInfo = parms.GetTMCM_UserInfo("UserInfo");
            m_userUtil = CommandUtilFactory.CreateUserUtil(m_userInfo);

            ParmDictionary converParms = new ParmDictionary();
            JObject response = parms.GetJObject("Response");
            JObject request = parms.GetJObject("Request");

            converParms.SetJObject("Response", response);

            m_log.Debug($">> BEFORE Decoration={response.ToString(Formatting.None)}");

            if (m_helper.GetJsonToken("Data.content[0].content.agentEntity", response, out JToken token))
            {
                // This is "ScanSummary", "ScanSchedule" or "". With "", the reflection lookups
                // below find no method, and the Invoke call throws.
                var requestApiUrl = GetScanSummaryOrScanSchedule(request["Url"].ToString());
                var requestApiIdName = "GetRequest" + requestApiUrl + "Id"; /*requestApiIdName is GetRequestScanSummaryId or GetRequestScanScheduleId*/
                // The request util method is picked by name through reflection, so renaming
                // GetRequestScanSummaryId or GetRequestScanScheduleId breaks this without a
                // compile error. The result is unboxed to long, so the method must return exactly
                // long.
                var requestApiId = (long)m_requestUtil.GetType().GetMethod(requestApiIdName).Invoke(m_requestUtil, new object[] { request });

                var uaidName = "GetServerListBy" + requestApiUrl + "Id"; /*uaidName is GetServerListByScanSummaryId or GetServerListByScanScheduleId*/
                // The server util is also called by reflection. The method must take (long, user
                // info, module) and return Dictionary<string, ParmDictionary>, whose keys are
                // passed on as server TUIDs.
                Dictionary<string, ParmDictionary> serverDictionary = (Dictionary<string, ParmDictionary>)m_serverUtil.GetType().GetMethod(uaidName).
                                                                        Invoke(
                                                                            m_serverUtil,
                                                                            new object[] { requestApiId, m_userInfo, CommonModuleDefinition.MODULE.TASK });
                
                
                List<string> accessibleAgentTuidList = m_userUtil.GetAccessibleAgentTuidList(serverDictionary.Keys.ToArray());
                List<string> accessibleAgentGuidList = agentUtil.ConvertTuidListToGuidList(accessibleAgentTuidList);

                JArray originalAgentEntityArray = GetResponseAgentEntityList(response);
                JArray accessibleAgentEntityArray = new JArray();

                
                foreach (var originalAgentEntity in originalAgentEntityArray)
                {
                    // Each agentGuid is lowercased before lookup, so the converted GUID list is
                    // expected to be lowercase. An entity with no agentGuid makes ToString throw.
                    if (accessibleAgentGuidList.Contains(originalAgentEntity["agentGuid"].ToString().ToLower()))
                    {
                        accessibleAgentEntityArray.Add(originalAgentEntity);
                    }
                }

                // The whole array is replaced, not edited in place. Entities the user cannot
                // access are dropped, and the original order is kept.
                response["Data"]["content"][0]["content"]["agentEntity"] = accessibleAgentEntityArray;
            }

            // This check runs on its own, not as an else branch. A response holding both arrays
            // gets both filtered, and the scan filter uses the servers passed in "Servers" rather
            // than the scan id.
            if (m_helper.GetJsonToken("Data.content[0].content.scanEntity", response, out token))
            {
                List<TMCMServerEntity> tmcmServerEntities = parms.GetTMCMServerEntityList("Servers");
                m_userUtil = CommandUtilFactory.CreateUserUtil(m_userInfo);
                var serverTuidArray = m_userUtil.GetServerTuidListByTMCMServerEntityList(tmcmServerEntities).ToArray();
                List<string> accessibleAgentTuidList = m_userUtil.GetAccessibleAgentTuidList(serverTuidArray);
                List<string> accessibleAgentGuidList = agentUtil.ConvertTuidListToGuidList(accessibleAgentTuidList);

                JArray originalScanEntityArray = GetResponseScanEntityList(response);
                JArray accessibleScanEntityArray = new JArray();

                foreach (var originalScanEntity in originalScanEntityArray)
                {
                    if (accessibleAgentGuidList.Contains(originalScanEntity["agentGuid"].ToString().ToLower()))
                    {
                        accessibleScanEntityArray.Add(originalScanEntity);
                    }
                }

                response["Data"]["content"][0]["content"]["scanEntity"] = accessibleScanEntityArray;
            }

            converParms.SetJObject("Response", response);

            m_log.Debug($">> AFTER Decoration={response.ToString(Formatting.None)}");

            return converParms;
        }


        /// <summary>
        /// Get the array of Agent Entity from response. If no agent entity in the response which mean
        /// the specific device which user selected has been removed from OSCE, will
        /// return a empty array.
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        protected JArray GetResponseAgentEntityList(JObject response)
        {
            JArray agentEntityList = JArray.Parse("[]");
            string agentEntityArrayPath = "Data.content[0].content.agentEntity";

            if (m_helper.GetJsonToken(agentEntityArrayPath, response, out JToken token))
            {
                agentEntityList = response.SelectToken(agentEntityArrayPath).ToObject<JArray>();
            }

            return agentEntityList;
        }


        /// <summary>
        /// Get the array of Scan Entity from response. If no scan entity in the response which mean
        /// the specific device which user selected has been removed from OSCE, will
        /// return a empty array.
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        protected JArray GetResponseScanEntityList(JObject response)
        {
            JArray scanEntityList = JArray.Parse("[]");
            string scanEntityArrayPath = "Data.content[0].content.scanEntity";

            if (m_helper.GetJsonToken(scanEntityArrayPath, response, out JToken token))
            {
                scanEntityList = response.SelectToken(scanEntityArrayPath).ToObject<JArray>();
            }

            return scanEntityList;
        }

        /// <summary>
        /// Check the Url of Api which decorator works on is ScanSchedule or ScanSummary.
        /// </summary>
        /// <param name="ApiUrl">The Api Url path which decorator works on.</param>
        /// <returns>
        /// "ScanSchedule" indicate the Url is involved "/webapp/V1/Task/ShowAgentListByScanScheduleId" 
        /// "ScanSummary" indicate the Url is involved "/webapp/V1/Task/ShowAgentListByScanSummaryId"
        /// </returns>
        protected string GetScanSummaryOrScanSchedule(string ApiUrl)
        {
            string Result = "";
            Regex reg = new Regex("V1/Task/ShowAgentListBy(.*)Id");
            var matchResult = reg.Match(ApiUrl);
            if (matchResult.Success)
            {
                string str = matchResult.Groups[1].Value;
                Result = (str == "ScanSummary" || str == "ScanSchedule") ? str : "";
            }
            return Result;
        }
    }

}
