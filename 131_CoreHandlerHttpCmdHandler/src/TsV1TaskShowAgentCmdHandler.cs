/*
 * Returns details for the agents named in the request, together with a total agent count. The
 * agent GUIDs are read from the request, converted to TUIDs and wrapped as EndpointEntity objects.
 * These go to IAgentUtil.GetAgentInfo, and the agent dictionaries it returns are serialized with
 * the count into the response.
 */
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using System.Collections.Generic;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Handler.HandlerDefinition.Response;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using System.Linq;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowAgentCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();

        private readonly IRequestUtil m_requetUtil = CommandUtilFactory.CreateRequestUtil();

        private readonly IAgentUtil agentUtil = CommandUtilFactory.CreateAgentUtil();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");

            var payload = parms.GetJObject("Request");

            // GetAgentCount is called with no request data, so the total does not depend on which
            // GUIDs were asked for.
            int totalAgentNum = agentUtil.GetAgentCount();

            List<string> agentGuidList = m_requetUtil.GetRequestAgentGuidList(payload);
            List<ParmDictionary> agentList = new List<ParmDictionary>();

            m_log.Debug(string.Format("agentGuidList={0}", string.Join(",", agentGuidList)));

            // When the request names no agents, agentList stays empty and the response carries
            // only the total count.
            if (agentGuidList.Count > 0)
            {
                List<string> agentTuidList = agentUtil.ConvertGuidListToTuidList(agentGuidList);
                List<EndpointEntity> EndpointEntityList = new List<EndpointEntity>();
                foreach (string agentTuid in agentTuidList)
                {
                    // The converted TUID, not the original GUID, is stored in the entity's Guid
                    // property that GetAgentInfo receives.
                    EndpointEntity endpointEntity = new EndpointEntity { Guid = agentTuid };
                    EndpointEntityList.Add(endpointEntity);
                }
                // isStatusChecked is passed by ref, so GetAgentInfo may change it, but its value
                // is not read afterwards. Values.ToList() drops the dictionary keys and keeps only
                // the agent entries, in the dictionary's enumeration order.
                bool isStatusChecked = true;
                agentList = agentUtil.GetAgentInfo(EndpointEntityList, ref isStatusChecked, true).Values.ToList();
            }



            string resultDataJson = new V1TaskShowAgentResultDataResponseJson(agentList, totalAgentNum).Serialize2String();
            ParmDictionary response = m_helper.CreateResponse(resultDataJson);

            m_log.Debug(string.Format("<< [responseContent]={0}", resultDataJson));
            return response;
        }
    }
}
