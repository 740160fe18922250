/*
 * Returns the running scan summaries of one scan schedule for the calling user. The request is
 * deserialized twice. First it is read as a RequestJson envelope, then its Payload is read as
 * V1TaskShowRunningScanSummaryListByScanScheduleIdPayloadRequestJson to get scanScheduleId.
 * IScanSummaryUtil is queried with the user GUID and that id, and the serialized result is placed
 * under "Response".
 */
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Request;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HandlerDefinition.Response;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Common.CommonDefinition.Error;
using log4net;
using Newtonsoft.Json;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowRunningScanSummaryListByScanScheduleIdCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();

        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();

        /// <summary>
        /// Overwritten at the start of each Process call before it is read.
        /// </summary>
        private TMCM_UserInfo m_userInfo;

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");

            var result = new ParmDictionary();

            m_userInfo = parms.GetTMCM_UserInfo("UserInfo");
            RequestJson reqJson = JsonConvert.DeserializeObject<RequestJson>(parms.GetJObject("Request").ToString());
            // The Payload is turned back into text and parsed on its own to get the typed
            // scanScheduleId.
            var requestJson = JsonConvert.DeserializeObject<V1TaskShowRunningScanSummaryListByScanScheduleIdPayloadRequestJson>(reqJson.Payload.ToString());
            long scanScheduleId = requestJson.scanScheduleId;

            // The query is scoped by both the user GUID and the schedule id, so the same id can
            // yield different lists for different users.
            string resultDataJson = new V1TaskShowRunningScanSummaryListByScanScheduleIdResultDataResponseJson(m_scanSummaryUtil.GetRunningScanSummaryListByScanScheduleId(m_userInfo.userGuid, scanScheduleId)).Serialize2String();

            ParmDictionary response = m_helper.CreateResponse(resultDataJson);
            result.SetJObject("Response", response.GetJObject("Response"));

            m_log.Debug(string.Format("<< [resultDataJson]={0}", resultDataJson));

            return result;
        }
    }
}
