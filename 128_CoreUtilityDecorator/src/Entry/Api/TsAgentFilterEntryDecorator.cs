/*
 * Rewrites a task request whose payload carries a select-all filter. The request JSON is read into
 * a scan-task payload type to find the filter. The per-server agent map in the parameters is then
 * narrowed by that filter, and the result replaces the payload's agentGuid. Without such a filter
 * the request passes through unchanged under the Request key of a new parameter set.
 */
using log4net;
using Core.Common.CommonDefinition.Log;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.CommandUtil;
using Core.Common.CommonDefinition.Entity;
using System.Collections.Generic;

namespace Core.Utility.Decorator.Entry.Api
{
    public class TsAgentFilterEntryDecorator
    {
        private BaseDecorator m_base;
        private string m_path;
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        private readonly DecoratorHelper m_helper = new DecoratorHelper();

        private readonly IAgentUtil m_agentUtil = CommandUtilFactory.CreateAgentUtil();

        public TsAgentFilterEntryDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            // m_path joins, with the base's JSON separator, the non-empty pieces of the helper's
            // decorated name for this class, split on the property separator; it is only written
            // to the log.
            m_path = string.Join(m_base.DefaultJsonSep, m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix, GetType().Name)
                                                                    .Split(new[] { m_base.PropertySep }, System.StringSplitOptions.RemoveEmptyEntries));
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug($">> [m_path]={m_path}");

            ParmDictionary result = new ParmDictionary();
            JObject request = new JObject();

            request = parms.GetJObject("Request");

            // 做一次轉換，把格式轉換成 V1TaskCreateScanPayloadRequestJson 以供轉換
            V1TaskCreateScanPayloadRequestJson requestData = JsonConvert.DeserializeObject<V1TaskCreateScanPayloadRequestJson>(request.ToString());
            int firstIndex = -1;
            string agentTuid = "";
            // firstIndex and agentTuid are filled by reference. If firstIndex is still -1
            // afterwards, the request has no select-all filter and the branch below is skipped.
            requestData.Payload.GetSelectAllFilterByFirstItem(ref firstIndex, ref agentTuid);

            // 當有 select all 的過濾條件時，依條件取得 agent 清單
            if (firstIndex != -1)
            {
                MyDictionary<string, List<EndpointEntity>> accessibleServerTuidListDict = parms.GetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo"); // 每個 Server 有權限的 AgentTuid 清單
                // The filtered map is keyed by server. An empty map means no agent matched the
                // criteria; it is rejected below so that no command is issued without a target.
                MyDictionary<string, List<string>> filteredServerTuid2AgentGuidListDic = m_agentUtil.GetFilteredServerTuid2AgentGuidListDic(accessibleServerTuidListDict, firstIndex, agentTuid);

                m_log.Debug($">> [filteredServerTuid2AgentGuidListDic.Count]={filteredServerTuid2AgentGuidListDic.Count}");
                // 禁止下達沒有任何對象的 API 命令
                if (filteredServerTuid2AgentGuidListDic.Count == 0)
                {
                    throw new BaseApiError(CMEFErrorCode.InvalidOSPCombination, "There is no agent with specific criteria");
                }

                // The map is serialized as an object keyed by server, for example
                // {"S1":["g1","g2"]}, and replaces whatever agentGuid held before.
                request["Payload"]["agentGuid"] = JObject.FromObject(filteredServerTuid2AgentGuidListDic);
            }

            result.SetJObject("Request", request);
            return result;
        }
    }
}
