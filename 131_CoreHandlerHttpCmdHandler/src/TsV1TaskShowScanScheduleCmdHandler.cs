/*
 * Shows a single scan schedule for the requesting user. The schedule id is read from the request
 * payload, put into a query dictionary and passed with the user's GUID to the scan schedule
 * utility, and the utility's result is serialized into the "Response" entry.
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
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowScanScheduleCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IScanScheduleUtil m_scanScheduleUtil = CommandUtilFactory.CreateScanScheduleUtil();
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        /// <summary>
        /// Overwritten at the start of every Process call, so it holds the user of the latest
        /// request.
        /// </summary>
        private TMCM_UserInfo m_userInfo;

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            var result = new ParmDictionary();

            m_userInfo = parms.GetTMCM_UserInfo("UserInfo");

            // Only the "Payload" object is deserialized here, so the payload type holds
            // scanScheduleId at its top level rather than under a Payload property.
            string reqJson = parms.GetJObject("Request")["Payload"].ToString();
            var pyldReq = JsonConvert.DeserializeObject<V1TaskShowScanSchedulePayloadRequestJson>(reqJson);
            long scanScheduleId = pyldReq.scanScheduleId;

            var pyldreqkj = new ParmDictionary();
            pyldreqkj.SetLong("scanScheduleId", scanScheduleId);
            // The same list query that the schedule list handler uses is narrowed here to one
            // schedule id, with isShowAllCriteria set to 1.
            pyldreqkj.SetInt("isShowAllCriteria", 1);

            var rv = m_scanScheduleUtil.GetScanScheduleListByQueryKVP(m_userInfo.userGuid, pyldreqkj);
            string resultDataJson = new V1TaskShowScanScheduleResultDataResponseJson(rv).Serialize2String();

            var resObj = m_helper.CreateResponse(resultDataJson);
            result.SetJObject("Response", resObj.GetJObject("Response"));

            m_log.Debug(string.Format("<< [resultDataJson]={0}", resultDataJson));
            return result;
        }
    }
}
