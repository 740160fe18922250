/*
 * Returns one page of agents across the supported Windows servers the caller can access, filtered
 * by the request's first filter item. Server entities come from IServerUtil with status checking,
 * and IUserUtil narrows their ServerIDs to accessible TUIDs. IAgentUtil then returns both the
 * filtered count and the page. The serialized page goes through TsShowAgentListCmdDirector with
 * the request URL, and only its "Response" entry is returned.
 */
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.CmService;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HandlerDefinition.Response;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Handler.HttpCmdDirector;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Collections.Generic;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowAgentListCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");

            var result = new ParmDictionary();

            IAgentUtil agentUtil = CommandUtilFactory.CreateAgentUtil();
            IServerUtil serverUtil = CommandUtilFactory.CreateServerUtil();
            TsShowAgentListCmdDirector director = new TsShowAgentListCmdDirector();
            string URL = "";
            // These are the filter values used when GetAgentFilterByFirstItem leaves them as they
            // are.
            int conditionFilterType = -1;
            string conditionFilterValue = "";
            IUserUtil userUtil = CommandUtilFactory.CreateUserUtil(parms.GetTMCM_UserInfo("UserInfo"));
            JObject payload = parms.GetJObject("Request");
            URL = parms.GetString("URL");


            V1TaskShowAgentListPayloadRequestJson request = JsonConvert.DeserializeObject<V1TaskShowAgentListPayloadRequestJson>(payload.ToString());
            int offset = request.Payload.pagination.offset;
            int limit = request.Payload.pagination.limit;
            request.GetAgentFilterByFirstItem(ref conditionFilterType, ref conditionFilterValue);

            List<string> serverTuidList = new List<string>();
            // An empty serverTuidList is passed in, and the call is made with
            // includeOnlySupportServer set.
            var serverList = serverUtil.GetWinServerEntityListWithStatusChecking(serverTuidList, parms, includeOnlySupportServer: true);
            // Only each entity's ServerID is kept for the access check.
            var serverTuids = serverList.Select(x => x.ServerID).ToArray();
            // The list returned here, not serverList, is what both agent queries use, so agents
            // outside the user's access are never counted or listed.
            List<string> serverTuidList_ = userUtil.GetAccessibleAgentTuidList(serverTuids);

            // The count and the page use the same TUID list and filter, so the total covers every
            // matching agent and offset and limit select a slice of it.
            var totalAgentNum = agentUtil.GetFilteredAgentInfoListCount(serverTuidList_, conditionFilterType, conditionFilterValue);

            var resultDataJson = new V1TaskShowAgentListResultDataResponseJson(agentUtil.GetFilteredAgentInfoList(serverTuidList_, conditionFilterType, conditionFilterValue, offset, limit), offset, limit, totalAgentNum).Serialize2String();

            ParmDictionary response2 = m_helper.CreateResponse(resultDataJson);
            // The director receives the built response plus only the URL taken from the incoming
            // parameters.
            response2 = director.Process(response2.SetString("URL", URL));

            result.SetJObject("Response", response2.GetJObject("Response"));

            m_log.Debug(string.Format("<< [resultDataJson]={0}", resultDataJson));
            return result;
        }
    }
}
