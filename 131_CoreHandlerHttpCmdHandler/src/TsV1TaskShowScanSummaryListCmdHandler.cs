/*
 * Answers a scan summary list query. It reads the user and the JSON request from parms, builds
 * filter arguments, and fetches one page of summaries plus the total count using the same
 * arguments. The serialized result is returned under the Response key, where HttpCmdHandler then
 * converts server TUIDs back into GUIDs.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Response;
using Core.Common.CommonDefinition.Status;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil.Util;
using Core.Common.CommonDefinition.Log;
using log4net;
using Newtonsoft.Json;
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowScanSummaryListCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private readonly ScanSummaryUtil m_scanSummaryUtil = new ScanSummaryUtil();

        /// <summary>
        /// Reassigned from parms at the start of every Process call, so it reflects only the latest
        /// call.
        /// </summary>
        private TMCM_UserInfo m_userInfo;

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            ParmDictionary result = new ParmDictionary();
            int count = 0;
            m_userInfo = parms.GetTMCM_UserInfo("UserInfo");

            var request = JsonConvert.DeserializeObject<V1TaskShowScanSummaryListPayloadRequestJson>(parms.GetJObject("Request").ToString());
            // Payload may be absent for these two values, which then fall back to an empty list
            // and 0.
            List<int> scanTypeArr = request.Payload?.scanType ?? new List<int>();
            long scanScheduleId = request.Payload?.scanScheduleId ?? 0;

            // Unlike the lines above, pagination is read without null checks, so Payload and
            // pagination must both be present.
            int offset = request.Payload.pagination.offset;
            int limit = request.Payload.pagination.limit;

            //Filter
            int filterType = -1;
            string filterValue = "";

            ParmDictionary argListKVP = new ParmDictionary();
            // Filters are added only when given; an empty scanType list or a scanScheduleId of 0
            // or less leaves its key out.
            if (scanTypeArr.Count > 0)
            {
                argListKVP.SetIntList("scanTypeIntList", scanTypeArr);
            }
            if (scanScheduleId > 0)
            {
                argListKVP.SetLong("scanScheduleId", scanScheduleId);
            }

            // filterType and filterValue start at -1 and empty before the request receives them by
            // reference.
            request.GetFilterByFirstItem(ref filterType, ref filterValue);
            // Results are always requested in descending order.
            argListKVP.SetBool("isDesc", true);
            argListKVP.SetInt("FilterType", filterType);
            argListKVP.SetString("FilterValue", filterValue);
            m_log.Debug($"[filterType]={filterType}, [filterValue]={filterValue}");

            // The page and the count use the same argListKVP, so the total matches the filtered
            // set the page comes from.
            var list = m_scanSummaryUtil.GetScanSummaryWithServerTuidByQueryKVP(m_userInfo.userGuid, offset, limit, argListKVP);
            //For total count
            count = m_scanSummaryUtil.GetScanSummaryCountByQueryKVP(m_userInfo.userGuid, argListKVP);

            // The page, its offset and limit, and the total count are serialized together into one
            // JSON string.
            var resultDataJson = new V1TaskShowScanSummaryListResultDataResponseJson(list, offset, limit, count).Serialize2String();
            ParmDictionary parmDictionary = m_helper.CreateResponse(resultDataJson);
            // Only the Response object from the helper's result is copied; ProcessCommand looks
            // for that key before converting server identifiers.
            result.SetJObject("Response", parmDictionary.GetJObject("Response"));

            m_log.Debug($"<< [resultDataJson]={resultDataJson}");
            return result;
        }
    }
}
