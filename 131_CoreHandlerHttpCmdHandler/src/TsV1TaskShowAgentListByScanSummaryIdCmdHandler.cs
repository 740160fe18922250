/*
 * Returns one page of agents that belong to a scan summary, filtered by the first filter item in
 * the request and scoped to the calling user. The deserialized request supplies paging, the
 * summary id and the filter. IAgentUtil gives the filtered count and the page, and
 * IScanSummaryUtil gives the summary's full agent count. The page is serialized with a
 * completeness flag, decorated by TsResponseDecorationCmdDirector using the user info and the
 * original request, and only the "Response" entry is returned.
 */
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HandlerDefinition.Response;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Handler.HttpCmdDirector;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Newtonsoft.Json;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowAgentListByScanSummaryIdCmdHandler: ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private readonly TsResponseDecorationCmdDirector director = new TsResponseDecorationCmdDirector();
        private readonly IScanSummaryUtil scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");

            var result = new ParmDictionary();

            IAgentUtil agentUtil = CommandUtilFactory.CreateAgentUtil();
            // Defaults that reach the agent queries when GetAgentFilterByFirstItem does not
            // overwrite them.
            int conditionFilterType = -1;
            string conditionFilterValue = "";
            TMCM_UserInfo userInfo = parms.GetTMCM_UserInfo("UserInfo");
            var requestJObject = parms.GetJObject("Request");
            V1TaskShowAgentListPayloadRequestJson request = JsonConvert.DeserializeObject<V1TaskShowAgentListPayloadRequestJson>(requestJObject.ToString());

            int offset = request.Payload.pagination.offset;
            int limit = request.Payload.pagination.limit;
            // A missing Payload or scanSummaryId falls back to 0. Ids of 0 or below raise an
            // invalid-argument error before any lookup.
            var scanSummaryId = request.Payload?.scanSummaryId ?? 0;
            if (scanSummaryId <= 0)
                throw new BaseApiError(CMEFErrorCode.CMI_TdkGeneralModelClient_InvalidArgument, "Payload.scanSummaryId format error.");

            request.GetAgentFilterByFirstItem(ref conditionFilterType, ref conditionFilterValue);
            // The count and the page share the summary id, filter and user, so the total reflects
            // every matching agent, not just the returned slice.
            var totalAgentNum = agentUtil.GetFilteredAgentInfoListCountByScanSummaryId(scanSummaryId, conditionFilterType, conditionFilterValue, userInfo);
            var agentInfoList = agentUtil.GetFilteredAgentInfoListByScanSummaryId(scanSummaryId, conditionFilterType, conditionFilterValue, offset, limit, userInfo);
            // The summary's agent count is looked up by id alone, without filter or user.
            var totalAgentNumInScanSummary = scanSummaryUtil.GetAgentCountByScanSummaryId(scanSummaryId);

            var isCompleteResult = true;
            // A mismatch marks the result incomplete. For example, 12 agents in the summary with 9
            // matching the filter or visible to the user gives false, and 12 against 12 gives
            // true.
            if(totalAgentNumInScanSummary != totalAgentNum)
            {
                isCompleteResult = false;
            }
            var resultDataJson = new V1TaskShowAgentListByScanSummaryIdResultDataResponseJson(agentInfoList, offset, limit, totalAgentNum, isCompleteResult).Serialize2String();
            ParmDictionary response = m_helper.CreateResponse(resultDataJson);
            // User info and the original request JObject are added to the response before the
            // director processes it.
            response = director.Process(response.SetTMCM_UserInfo("UserInfo", userInfo).SetJObject("Request", requestJObject));

            result.SetJObject("Response", response.GetJObject("Response"));
            m_log.Debug(string.Format("<< [resultDataJson]={0}", resultDataJson));
            return result;

        }
    }
}
