/*
 * Runs the entry-stage decoration pipeline for an API request, then filters the request's target
 * agents by access rights and, for some APIs, by disabled status. The constructor loads decorator
 * types from this assembly and reads a config embedded as a resource. Process runs the property
 * decorators selected from the request, each receiving the Request produced by the one before. It
 * then runs the API decorators listed for the upper-cased URL, and finally FilterInvalidAgent.
 * That last step rewrites the payload's agentGuid, adds status fields, and throws a BaseApiError
 * when no agent is left.
 */
using System;
using System.Collections.Generic;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator.Interface;
using Core.Utility.Decorator.Properties;
using System.Text;
using System.Linq;
using System.Reflection;
using log4net;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Entity;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Newtonsoft.Json.Linq;
using Core.Common.CommonDefinition.Error;

namespace Core.Utility.Decorator.Entry
{
    public class EntryDecorator : BaseDecorator
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        private readonly IAgentUtil m_agentUtil = CommandUtilFactory.CreateAgentUtil();

        private readonly IRequestUtil m_requestUtil = CommandUtilFactory.CreateRequestUtil();

        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();

        /// <summary>
        /// NameSpace
        /// </summary>
        private string m_namespace;

        /// <summary>
        /// Api 需要檢查 Disable 的列表
        /// </summary>
        private List<string> m_configCheckDisableStatusApiList;

        /// <summary>
        /// Api 略過檢查的名單
        /// </summary>
        private List<string> m_configByPassCheckingApiList;

        /// <summary>
        /// Api 需要額外進行 Mac 檢查的列表
        /// </summary>
        private List<string> m_configMacCheckingApiList;

        public EntryDecorator()
        {
            // The trailing dot lets sub-namespaces such as Property. and Api. be appended to form
            // full type names.
            m_namespace = GetType().Namespace + ".";
            m_deractorPostfix = "EntryDecorator";
            m_config_file_name = "EntryDecorator.config";
            // The config content is taken from the embedded EntryDecorator resource, decoded as
            // UTF-8.
            m_config_file = Encoding.UTF8.GetString(Resources.EntryDecorator);

            GetDecorators(Assembly.GetExecutingAssembly(), GetType().Namespace, DEFAULT_SUBNAMESPACE_PROPERTY);
            ReadDecoratorConfig("", $"{m_namespace}Api.");

            // 在 EntryDecorator 需要進行 DISABLE 檢查的 API
            m_configCheckDisableStatusApiList = new List<string> { "V1/Task/CreateScan",
                                                                   "V1/Task/CreateScanSchedule",
                                                                   "V1/Task/CreateProcessTermination" };

            // APIs listed here skip both the access filtering and the disabled-status filtering.
            m_configByPassCheckingApiList = new List<string> { "V1/Task/CreateQuickScan" };

            // For these APIs, the agents of Mac server entries are merged onto the matching
            // accessible Windows server keys before filtering.
            m_configMacCheckingApiList = new List<string> { "V1/Task/ShowQuickScanCmdList",
                                                            "V1/Task/ShowMetadataAgentGuidList",
                                                            "V1/Task/ShowMetadataAgentCountList" };
        }

        public override ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");

            ParmDictionary result = new ParmDictionary();
            JObject request = parms.GetJObject("Request");
            // The URL is upper-cased only for the API decorator lookup; the filtering step reads
            // URL from parms again unchanged.
            string url = parms.GetString("URL").ToUpper();
            TMCM_UserInfo ui = parms.GetTMCM_UserInfo("UserInfo");

            GetPropertyDecorators(request, m_deractorPostfix);

            #region 執行 Decorator
            string nameSpace = $"{m_namespace}Property.";
            foreach (string decorator in m_propertyDecorators)
            {
                m_log.Debug($"Process decoration by decorator ({nameSpace + decorator})");

                // Each property decorator gets a fresh copy of parms carrying the latest Request
                // and the user info. Changes therefore chain through Request, while the other keys
                // stay as the caller passed them.
                var args = new object[] { new ParmDictionary(parms).SetJObject("Request", request).SetTMCM_UserInfo("UserInfo", ui) };
                result = (ParmDictionary)DecorateProperty(this, nameSpace + decorator, args);
                request = result.GetJObject("Request");
            }

            nameSpace = $"{m_namespace}Api.";
            if (m_apiDecoratorDictionary.ContainsKey(url))
            {
                foreach (string decorator in m_apiDecoratorDictionary[url])
                {
                    m_log.Debug($"Process decoration by api decorator ({decorator})");

                    // API decorators receive parms extended with the whole previous result, so
                    // extra keys returned by earlier decorators are passed along.
                    result = (ParmDictionary)DecorateProperty(this, decorator, new object[] { new ParmDictionary(parms).ExtendParmDictionary(result) });
                    request = result.GetJObject("Request");
                }
            }

            // reset request
            result = parms.SetJObject("Request", request);
            #endregion

            // 處理 Rbac / CheckDisable 的檢查
            FilterInvalidAgent(ref result, ui);
            return result;
        }

        /// <summary>
        /// 處理 Rbac / CheckDisable 的檢查
        /// </summary>
        /// <param name="parms">common param</param>
        /// <param name="userInfo">userInfo</param>
        protected void FilterInvalidAgent(ref ParmDictionary parms, TMCM_UserInfo userInfo)
        {
            // The user utility is built for this caller's user info and answers the access queries
            // below.
            IUserUtil userUtil = CommandUtilFactory.CreateUserUtil(userInfo);

            JObject request = parms.GetJObject("Request");
            string url = parms.GetString("URL");

            List<string> serverGuidList;
            // The map is usually keyed by server. The keys "string" and "array" are treated later
            // as marking a single-GUID or plain-array agentGuid rather than a server.
            Dictionary<string, List<string>> serverTuid2AgentGuidListDic = m_requestUtil.GetRequestServerTuid2AgentGuidListDict(request, out serverGuidList);

            // I.   如果 Request 的 Payload Array 為空，直接返回，讓該支 API 去檢查失敗行為。(因為有些 API 允許空陣列)
            if (serverTuid2AgentGuidListDic.Count == 0)
            {
                // In this early exit, none of the isDisable, isNoRbac or isSelectAll fields are
                // added to the payload.
                return;
            }

            // II.  檢查目前發 API 是否在忽略名單內,  並跳出不執行後續流程(QuickScan 在此寫死)。
            if (!m_configByPassCheckingApiList.Contains(url))
            {
                List<string> agentTuidListWithRBAC;
                string[] quickScanCmdServerTuidList;
                // If ServersAccessibleAgentInfo is present, access is taken from that map.
                // Otherwise, the accessible servers and agents are looked up through the user
                // utility from the Servers list.
                if (parms.ContainsKey("ServersAccessibleAgentInfo"))
                {
                    MyDictionary<string, List<EndpointEntity>> accessibleServerTuid2AgentEntityListDic = parms.GetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo");

                    // 於需要 Mac 檢查的 API 進行 Mac 端的權限檢查
                    if (m_configMacCheckingApiList.Contains(url))
                    {
                        List<TMCMServerEntity> tmcmWinServerEntityListInRequest = m_serverUtil.GetServerListOfMacNWin(parms, true, false, false, false);
                        var winServerTuid2WinServerMac = userUtil.GetAccessibleWinServerTuid2MacServerEntityList(tmcmWinServerEntityListInRequest);
                        // The per-server lists are flattened into one list; within each key, the
                        // Windows agents come before the Mac ones.
                        agentTuidListWithRBAC = GetWinAndMacServerTuid2EndpointGuidListDic(accessibleServerTuid2AgentEntityListDic, winServerTuid2WinServerMac)
                                                .Values.SelectMany(x => x.Select(y => y)).ToList();
                        // Only servers with an entry in the accessible map count, so requested
                        // agents on any other server are filtered out.
                        quickScanCmdServerTuidList = accessibleServerTuid2AgentEntityListDic.Keys.Select(x => x).ToArray();
                    }
                    else
                    {
                        agentTuidListWithRBAC = accessibleServerTuid2AgentEntityListDic.Values.SelectMany(x => x.Select(y => y.Guid)).ToList();
                        quickScanCmdServerTuidList = accessibleServerTuid2AgentEntityListDic.Keys.Select(x => x).ToArray();
                    }
                }
                else
                {
                    List<TMCMServerEntity> tmcmServerEntityListInRequest = parms.GetTMCMServerEntityList("Servers");
                    quickScanCmdServerTuidList = userUtil.GetServerTuidListByTMCMServerEntityList(tmcmServerEntityListInRequest).ToArray();
                    agentTuidListWithRBAC = userUtil.GetAccessibleAgentTuidList(quickScanCmdServerTuidList);
                }

                _FilterInvalidAgent(ref parms, agentTuidListWithRBAC, quickScanCmdServerTuidList.ToList(), serverTuid2AgentGuidListDic);
            }
        }

        /// <summary>
        /// 處理 Rbac / CheckDisable 的檢查
        /// </summary>
        protected void _FilterInvalidAgent(ref ParmDictionary parms, List<string> agentTuidListWithRBAC, List<string> serverIdList, Dictionary<string, List<string>> serverTuid2AgentGuidListDict)
        {
            JObject request = parms.GetJObject("Request");
            string url = parms.GetString("URL");

            bool isDisable = false;
            // The access list is converted to GUID form so it can be compared with the GUIDs in
            // the request.
            List<string> agentGuidListWithRBAC = m_agentUtil.ConvertTuidListToGuidList(agentTuidListWithRBAC);
            Dictionary<string, List<string>> finalServerTuid2AgentGuidListDic;
            // The returned flag is reported as isNoRbac and selects the error thrown when no agent
            // is left.
            bool isNoRBAC = m_agentUtil.GetFilteredValidAgentByAgentGuidList(agentGuidListWithRBAC, serverIdList, serverTuid2AgentGuidListDict, out finalServerTuid2AgentGuidListDic);
            // This map is sent back as unaccessibleAgentGuid.
            Dictionary<string, List<string>> exceptServerTuid2AgentTuidListDict = m_agentUtil.GetExceptServerTuid2AgentTuidListDict(serverTuid2AgentGuidListDict, finalServerTuid2AgentGuidListDic);

            // When no agent is left, the call throws only if isNoRBAC is true; otherwise
            // processing continues with the empty map.
            if (finalServerTuid2AgentGuidListDic.Count == 0)
            {
                // 權限檢查
                FilterInvalidAgentThrowException(isNoRBAC);
            }

            bool isCheckDisableSelectAll = false;
            Dictionary<string, List<string>> disableServerTuid2AgentGuidListDict;
            Dictionary<string, List<string>> exceptServerTuid2AgentGuidListDict = new Dictionary<string, List<string>>();
            if (m_configCheckDisableStatusApiList.Contains(url))
            {
                // An "array" entry with an empty list is treated as select all. The map is rebuilt
                // from every accessible server's agents, converted to GUIDs, so
                // ServersAccessibleAgentInfo must be present in this case.
                if (finalServerTuid2AgentGuidListDic.ContainsKey("array") && finalServerTuid2AgentGuidListDic["array"].Count == 0)
                {
                    var accessibleServerTuid2AgentEntityListDic = parms.GetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo"); // 每個 Server 有權限的 AgentTuid 清單
                    finalServerTuid2AgentGuidListDic = new Dictionary<string, List<string>>();
                    foreach (KeyValuePair<string, List<EndpointEntity>> dic in accessibleServerTuid2AgentEntityListDic)
                    {
                        finalServerTuid2AgentGuidListDic.Add(dic.Key, dic.Value.Select(x => m_agentUtil.ConvertTuidToGuid(x.Guid)).ToList());
                    }
                    isCheckDisableSelectAll = true;
                }
                // The out map is what is written to agentGuid below. The difference computed next
                // is sent as disableAgentGuid.
                isDisable = m_agentUtil.GetFilteredEnableAgentByAgentGuidList(finalServerTuid2AgentGuidListDic, out disableServerTuid2AgentGuidListDict);
                exceptServerTuid2AgentGuidListDict = m_agentUtil.GetExceptServerTuid2AgentTuidListDict(finalServerTuid2AgentGuidListDic, disableServerTuid2AgentGuidListDict);
            }
            else
            {
                // 因為不見得所有的 Api 都有 disable 的問題，如果沒有 Disable 的問題存在，直接拿檢查過的清單打包就好
                disableServerTuid2AgentGuidListDict = finalServerTuid2AgentGuidListDic;
            }

            // An empty map throws according to the two flags. For example, isNoRBAC false with
            // isDisable true gives DisableAgentError, while both false throws nothing.
            if (disableServerTuid2AgentGuidListDict.Count == 0)
            {
                // 權限檢查
                FilterInvalidAgentThrowException(isNoRBAC, isDisable);
            }

            m_log.Debug($"isDisable={isDisable}, isNoRbac={isNoRBAC}");
            // 打包封包回傳
            var payload = (JObject)request["Payload"];
            // The shape of the payload follows the key. "string" writes the first GUID as a plain
            // string, "array" writes a JSON array, and anything else writes an object keyed by
            // server.
            if (disableServerTuid2AgentGuidListDict.ContainsKey("string"))
            {
                payload["agentGuid"] = disableServerTuid2AgentGuidListDict["string"][0];
            }
            else if (disableServerTuid2AgentGuidListDict.ContainsKey("array"))
            {
                payload["agentGuid"] = JArray.FromObject(disableServerTuid2AgentGuidListDict["array"]);
            }
            else
            {
                payload["agentGuid"] = JObject.FromObject(disableServerTuid2AgentGuidListDict);
            }
            // JObject.Add throws if the property already exists, so the incoming payload must not
            // already carry these fields.
            payload.Add("isDisable", isDisable);
            payload.Add("isNoRbac", isNoRBAC);
            payload.Add("isSelectAll", isCheckDisableSelectAll && !(isDisable || isNoRBAC)); // 如果有任何的 Exception 這一項都必須為 false
            payload.Add("unaccessibleAgentGuid", JObject.FromObject(exceptServerTuid2AgentTuidListDict));
            payload.Add("disableAgentGuid", JObject.FromObject(exceptServerTuid2AgentGuidListDict));

            request["Payload"] = payload;
            parms.SetJObject("Request", request);
        }

        /// <summary>
        /// 取得 Windows 及 Mac 的 ServerTuid 及 EndpointGuid List DIC
        /// </summary>
        /// <param name="winServerTuid2EndpointEntityListDic">win server 有權限的 agent 資訊</param>
        /// <param name="macServerTuid2EndpointEntityListDic">mac server 有權限的 agent 資訊</param>
        /// <returns>win server 和 mac server 的 agent 清單</returns>
        protected MyDictionary<string, List<string>> GetWinAndMacServerTuid2EndpointGuidListDic(MyDictionary<string, List<EndpointEntity>> winServerTuid2EndpointEntityListDic, MyDictionary<string, List<EndpointEntity>> macServerTuid2EndpointEntityListDic)
        {
            // Keys come only from the Windows map, so Mac entries under a key absent there are
            // dropped. For example, Windows {S1:[a]} and Mac {S1:[b],S2:[c]} give S1 with a then
            // b, both converted, and S2 is left out.
            MyDictionary<string, List<string>> result = new MyDictionary<string, List<string>>();
            foreach (KeyValuePair<string, List<EndpointEntity>> winServerAgentEntityListDic in winServerTuid2EndpointEntityListDic)
            {
                List<string> winAgentGuidList = winServerAgentEntityListDic.Value.Select(y => m_agentUtil.ConvertTuidToGuid(y.Guid)).ToList();
                if (macServerTuid2EndpointEntityListDic.ContainsKey(winServerAgentEntityListDic.Key))
                {
                    List<string> macAgentGuidList = macServerTuid2EndpointEntityListDic[winServerAgentEntityListDic.Key].Select(y => m_agentUtil.ConvertTuidToGuid(y.Guid)).ToList();
                    winAgentGuidList.AddRange(macAgentGuidList);
                }

                result.Add(winServerAgentEntityListDic.Key, winAgentGuidList);
            }

            return result;
        }

        /// <summary>
        /// 丟出 Agent 權限檢查 exception
        /// </summary>
        /// <param name="isNoRbac">是否沒有權限</param>
        /// <param name="isDisable">是否為 Disable</param>
        public void FilterInvalidAgentThrowException(bool isNoRbac, bool isDisable = false)
        {
            // The combined case is tested first because each single-flag branch would otherwise
            // catch it. When both flags are false, the method returns without throwing.
            if (isNoRbac && isDisable)
            {
                throw new BaseApiError(CMEFErrorCode.AgentNotValidError,
                            "The target Security Agents either do not have Endpoint Sensor enabled or your logon account does not have sufficient access permissions.");
            }
            else if (isNoRbac)
            {
                throw new BaseApiError(CMEFErrorCode.NoRbacError,
                            "The logon account does not have sufficient permission to access the target Security Agents.");
            }
            else if (isDisable)
            {
                throw new BaseApiError(CMEFErrorCode.DisableAgentError,
                            "The target Security Agents do not have Endpoint Sensor enabled.");
            }
        }
    }

}
