/*
 * Returns one page of agents that belong to a scan schedule, filtered by the request's first
 * filter item and scoped to the calling user. The request is deserialized to read paging, the
 * schedule id and the filter. IAgentUtil supplies both the filtered count and the page, and
 * IScanScheduleUtil supplies the schedule's full agent count. The page is serialized with a
 * completeness flag and passed through TsResponseDecorationCmdDirector along with the user info
 * and the original request. Only the director's "Response" entry is returned.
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
    public class TsV1TaskShowAgentListByScanScheduleIdCmdHandler: ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private readonly TsResponseDecorationCmdDirector director = new TsResponseDecorationCmdDirector();
        private readonly IScanScheduleUtil scanScheduleUtil = CommandUtilFactory.CreateScanScheduleUtil();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");

            var result = new ParmDictionary();

            IAgentUtil agentUtil = CommandUtilFactory.CreateAgentUtil();
            // These are the values the agent queries receive if GetAgentFilterByFirstItem leaves
            // its ref arguments unchanged.
            int conditionFilterType = -1;
            string conditionFilterValue = "";
            TMCM_UserInfo userInfo = parms.GetTMCM_UserInfo("UserInfo");
            var requestJObject = parms.GetJObject("Request");
            V1TaskShowAgentListPayloadRequestJson request = JsonConvert.DeserializeObject<V1TaskShowAgentListPayloadRequestJson>(requestJObject.ToString());

            int offset = request.Payload.pagination.offset;
            int limit = request.Payload.pagination.limit;

            // A missing Payload or scanScheduleId becomes 0. Any id of 0 or less is rejected with
            // an invalid-argument error before any query runs.
            var scanScheduleId = request.Payload?.scanScheduleId ?? 0;
            if (scanScheduleId <= 0)
                throw new BaseApiError(CMEFErrorCode.CMI_TdkGeneralModelClient_InvalidArgument, "Payload.scanScheduleId format error.");

            request.GetAgentFilterByFirstItem(ref conditionFilterType, ref conditionFilterValue);
            // The count and the page use the same schedule, filter and user, so totalAgentNum is
            // the size of the whole filtered set that offset and limit page through.
            var totalAgentNum = agentUtil.GetFilteredAgentInfoListCountByScanScheduleId(scanScheduleId, conditionFilterType, conditionFilterValue, userInfo);
            var agentInfoList = agentUtil.GetFilteredAgentInfoListByScanScheduleId(scanScheduleId, conditionFilterType, conditionFilterValue, offset, limit, userInfo);
            // This count takes only the schedule id, with no filter or user.
            var totalAgentNumInScanSchedule = scanScheduleUtil.GetAgentCountByScanScheduleId(scanScheduleId);

            // The flag is false whenever the filtered, user-scoped count differs from the
            // schedule's own count. For example, 40 agents in the schedule with 35 matching gives
            // false, while 40 and 40 gives true.
            var isCompleteResult = true;
            if(totalAgentNumInScanSchedule != totalAgentNum)
            {
                isCompleteResult = false;
            }
            var resultDataJson = new V1TaskShowAgentListByScanScheduleIdResultDataResponseJson(agentInfoList, offset, limit, totalAgentNum, isCompleteResult).Serialize2String();
            ParmDictionary response = m_helper.CreateResponse(resultDataJson);
            // The director receives the built response together with the user info and the
            // original request JObject.
            response = director.Process(response.SetTMCM_UserInfo("UserInfo", userInfo).SetJObject("Request", requestJObject));

            result.SetJObject("Response", response.GetJObject("Response"));
            m_log.Debug(string.Format("<< resultDataJson={0}", resultDataJson));
            return result;

        }
    }
}
