/*
 * Returns one page of the requesting user's scan schedules. Optional scan type filters, the
 * pagination offset and limit, and one filter type and value from the request are packed into a
 * single query dictionary. That dictionary drives both the list query and the count query, so the
 * page and the counts reflect the same filters. The page and both counts are serialized together
 * into the "Response" entry.
 */
using Core.Common.CommonDefinition.CmService;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HandlerDefinition.Response;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Handler.HttpPostCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.ServerMsgSender;
using Core.Utility.ServerMsgSender.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowScanScheduleListCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IScanScheduleUtil m_scanScheduleUtil = CommandUtilFactory.CreateScanScheduleUtil();
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private TMCM_UserInfo m_userInfo;

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            var result = new ParmDictionary();

            m_userInfo = parms.GetTMCM_UserInfo("UserInfo");

            string reqJson = parms.GetJObject("Request").ToString();
            var pyldReq = JsonConvert.DeserializeObject<V1TaskShowScanScheduleListPayloadRequestJson>(reqJson);
            // A missing payload or a missing scan type list becomes an empty list, which means no
            // scan type filter is applied.
            List<int> scanTypeList = pyldReq.Payload?.scanType ?? new List<int>();

            var pyldreqkj = new ParmDictionary();
            // The key is added only when there are types to filter on, so the utility never sees
            // an empty list under "scanTypeIntList".
            if (scanTypeList.Count > 0)
            {
                pyldreqkj.SetIntList("scanTypeIntList", scanTypeList);
            }

            int offset = pyldReq.Payload.pagination.offset;
            int limit = pyldReq.Payload.pagination.limit;
            // The values -1 and an empty string are passed to the utility unless
            // GetFilterByFirstItem overwrites them through its ref parameters.
            int filterType = -1;
            string filterValue = "";
            pyldReq.GetFilterByFirstItem(ref filterType, ref filterValue);
            pyldreqkj.SetInt("offset", offset);
            pyldreqkj.SetInt("limit", limit);
            pyldreqkj.SetInt("FilterType", filterType);
            pyldreqkj.SetString("FilterValue", filterValue);
            
            var rv = m_scanScheduleUtil.GetScanScheduleListByQueryKVP(m_userInfo.userGuid, pyldreqkj);
            int totalNum = 0;
            int filteredNum = 0;
            // Both counts come from the same query dictionary as the page above, and they are
            // passed with the offset and limit to the response object.
            m_scanScheduleUtil.GetScanScheduleCountByQueryKVP(m_userInfo.userGuid, pyldreqkj, out totalNum, out filteredNum);
            string resultDataJson = new V1TaskShowScanScheduleListResultDataResponseJson(rv, offset, limit, totalNum, filteredNum).Serialize2String();

            var resObj = m_helper.CreateResponse(resultDataJson);
            result.SetJObject("Response", resObj.GetJObject("Response"));

            m_log.Debug(string.Format("<< [resultDataJson]={0}", resultDataJson));
            return result;
        }
    }
}
