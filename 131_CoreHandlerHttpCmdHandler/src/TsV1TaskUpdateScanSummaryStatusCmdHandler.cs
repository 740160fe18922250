/*
 * Prepares a batch refresh of scan summary statuses and hands it to the default command director.
 * The scan summaries to refresh are either the running ones of a given scan schedule or the GUIDs
 * listed in the payload. Their servers' GUIDs are added to the payload, and the request URL is
 * switched to the batch update list command. The scan summary utility is told which servers are
 * online before the director runs. When no scan summary GUIDs are found, a response with a false
 * result is returned instead.
 */
using Core.Common.CommonDefinition.CmService;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Handler.HttpCmdDirector;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskUpdateScanSummaryStatusCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        /// <summary>
        /// Receives the rewritten request parameters and produces the final result of Process.
        /// </summary>
        private readonly TsDefaultCmdDirector director = new TsDefaultCmdDirector();
        protected TMCM_UserInfo m_userInfo;
        private readonly IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();


        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            ParmDictionary resultKJ;
            JObject reqObj;
            string reqURL = "";

            m_userInfo = parms.GetTMCM_UserInfo("UserInfo");
            reqObj = parms.GetJObject("Request");

            string scanScheduleIdPath = GetPathScanScheduleId();
            JToken scanScheduleIdToken;
            // When a scanScheduleId is present, the running summaries of that schedule replace any
            // scanSummaryGuid list the caller sent. If none are running, the list becomes empty
            // and the request ends below as not updated.
            if (m_helper.GetJsonToken(scanScheduleIdPath, reqObj, out scanScheduleIdToken))
            {
                long scanScheduleId = scanScheduleIdToken.ToObject<long>();
                var runningScanSummaryKJList = m_scanSummaryUtil.GetRunningScanSummaryListByScanScheduleId(m_userInfo.userGuid, scanScheduleId);
                JArray scanSummaryGuidArr = new JArray();
                foreach (var scanShceuleKJ in runningScanSummaryKJList)
                {
                    scanSummaryGuidArr.Add(scanShceuleKJ.GetString("ScanSummaryGuid"));
                }
                reqObj["Payload"]["scanSummaryGuid"] = scanSummaryGuidArr;
            }


            string pathScanSummaryGuid = GetPathtScanSummaryGuid();

            JToken token;
            // Requests that have neither a schedule id nor a scanSummaryGuid field end here
            // without reaching the director.
            if (!m_helper.GetJsonToken(pathScanSummaryGuid, reqObj, out token))
            {
                m_log.Debug("<< No updated. ScanSummaryGuid field not found.");
                return GenerateResponseForNotUpdate();
            }
            List<string> scanSummaryGuidList = token.ToObject<List<string>>();
            if (scanSummaryGuidList.Count == 0)
            {
                m_log.Debug("<< No updated. Empty ScanSummaryGuid List");
                return GenerateResponseForNotUpdate();
            }
            // Each server GUID the utility returns is copied into a JSON array so it can be stored
            // under "serverGuid" in the payload.
            List<string> sptSvrGuidList = m_scanSummaryUtil.GetServerListByScanSummaryGuidList(scanSummaryGuidList);
            JArray arr = new JArray();
            foreach (string sptSvrGuid in sptSvrGuidList)
            {
                arr.Add(sptSvrGuid);
            }
            reqObj["Payload"]["serverGuid"] = arr;

            ReplaceURL(ref reqObj, ref reqURL);

            // Get online status during the update.
            List<string> onlineServerGuidList = new List<string>();
            List<ParmDictionary> ServerList = new List<ParmDictionary>();
            // ServerList is used as the current online set: each entry's "ServerGuid" is
            // collected, and an empty list passes an empty set to
            // PreUpdateServerTuidScanSummaryStatus.
            m_serverUtil.GetWinTMCMSDKServerInfo(out ServerList);

            if (ServerList.Count > 0)
            {
                foreach (ParmDictionary sptSvrKJ in ServerList)
                {
                    onlineServerGuidList.Add(sptSvrKJ.GetString("ServerGuid"));
                }
            }
            m_scanSummaryUtil.PreUpdateServerTuidScanSummaryStatus(onlineServerGuidList);

            // The director gets the batch update URL through the "URL" parameter set here, after
            // ReplaceURL has also written it into the request's "Url" field.
            parms.SetString("URL", reqURL);
            resultKJ = director.Process(parms);
            m_log.Debug(string.Format("<< [result]={0}", string.Join(",", resultKJ)));
            return resultKJ;
        }

        /// <summary>
        /// Both outputs are set to the same fixed command path, whatever the incoming request asked
        /// for.
        /// </summary>
        protected void ReplaceURL(ref JObject requestObj, ref string url)
        {
            url = "V1/Task/ShowScanSummaryListForBatchUpdate";
            requestObj["Url"] = "V1/Task/ShowScanSummaryListForBatchUpdate";
        }

        /// <summary>
        /// Dotted path given to GetJsonToken to find the schedule id inside the request object.
        /// </summary>
        public string GetPathScanScheduleId()
        {
            return "Payload.scanScheduleId";
        }

        public string GetPathtScanSummaryGuid()
        {
            return "Payload.scanSummaryGuid";
        }

        /// <summary>
        /// Builds a fresh dictionary holding only a "Response" whose result data is false.
        /// </summary>
        protected ParmDictionary GenerateResponseForNotUpdate()
        {
            var resultKJ = new ParmDictionary();
            string resultStr = new V1TaskUpdateScanSummaryStatusResultDataResponseJson(false).Serialize2String();
            var resObj = m_helper.CreateResponse(resultStr);
            resultKJ.SetJObject("Response", resObj.GetJObject("Response"));
            return resultKJ;
        }
    }
}
