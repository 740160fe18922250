/*
 * Updates stored scan summaries to the status the request asks for, once the aggregated Response
 * is present. The inherited helper splits the response into success and failed entries and returns
 * an updated copy. The summary ids come from that result. The status comes from
 * Payload.scanSummaryStatus, and the update runs under the request's user. The updated copy then
 * replaces Response in parms.
 */
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpPostCmdHandler.Aggregation.CmdHandler;
using Core.Handler.HttpPostCmdHandler.Interface;
using Core.Handler.HttpPostCmdHandler.Aggregation.CmdHandler.Interface;
using Core.Utility.CommandUtil.Util;
using log4net;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation
{
    public class TsV1TaskSetScanSummaryStatusPostCmdHandler : APostCmdHandler, IPostCmdHandler, IPathRequestScanSummaryId
    {
        /// <summary>
        /// Get log instance.
        /// </summary>
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// Get ScanSummary utility.
        /// </summary>
        private ScanSummaryUtil m_scanSummaryUtil = new ScanSummaryUtil();

        /// <summary>
        /// Main Process
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(string.Format(">> [parms]={0}", parms.ToString()));
            var request = parms.GetJObject("Request");
            var userInfo = parms.GetTMCM_UserInfo("UserInfo");
            // With no Response in parms nothing is updated, and parms is returned untouched.
            if (parms.ContainsKey("Response"))
            {
                var response = parms.GetJObject("Response");

                Dictionary<string, JObject> scanSummarySuccessAndFailedList;
                // The inherited helper reads ids from the request path given by
                // GetPathRequestScanSummaryId below.
                JObject updatedResponse = GetResponseWithSuccessAndFailedList(request, response, out scanSummarySuccessAndFailedList);
                List<long> scanSummaryIdList = GetScanSummaryIdList(scanSummarySuccessAndFailedList);
                int setScanStatus = GetRequestScanStatus(request);
                m_scanSummaryUtil.UpdateScanSummaryScanStatusById(userInfo, scanSummaryIdList, setScanStatus);

                parms.SetJObject("Response", updatedResponse);
            }
            m_log.Debug("<<");
            return parms;
        }


        /// <summary>
        /// Returns 0 when Payload.scanSummaryStatus is absent. Otherwise the token is converted to
        /// int, which throws on a non-numeric value.
        /// </summary>
        protected int GetRequestScanStatus(JObject request)
        {
            //預設值 0
            int scanStatus = 0;
            var path = "Payload.scanSummaryStatus";
            JToken token;
            if (m_helper.GetJsonToken(path, request, out token))
            {
                scanStatus = request.SelectToken(path).ToObject<int>();
            }
            return scanStatus;
        }

        public override string GetPathRequestScanSummaryId()
        {
            // The request path for scan summary ids, overriding the base class value.
            return "Payload.scanSummaryStatusInfo";
        }
    }
}
