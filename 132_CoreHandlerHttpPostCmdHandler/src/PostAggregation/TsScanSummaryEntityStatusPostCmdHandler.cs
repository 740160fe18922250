/*
 * Fills gaps in a scan summary status response and removes duplicate entries from it. For each
 * server GUID that the helper reports as failed, the request's scan summary GUIDs that belong to
 * that server but are absent from Data.content[0].content.scanSummaryEntityStatusList are appended
 * with status 3. The list is then deduplicated by scan GUID, with status 5 overriding any other
 * status for the same GUID, and the result is written back into the response.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpPostCmdHandler.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Core.Common.CommonDefinition.Log;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Common.CommonDefinition;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation
{
    public class TsScanSummaryEntityStatusPostCmdHandler : IPostCmdHandler
    {
        private readonly IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();
        private readonly log4net.ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug($">> [parms]={parms}");
            JObject requestObj = parms.GetJObject("Request");
            JObject responseObj = parms.GetJObject("Response");

            List<string> reqScanSummaryGuidList = new List<string>();
            List<string> respScanSummaryGuidList = new List<string>();

            ParmDictionary retParms = parms;

            // Payload.scanSummaryGuid must be an array of strings. If Payload or the property is
            // missing, this line throws.
            reqScanSummaryGuidList = requestObj["Payload"]["scanSummaryGuid"].ToObject<List<string>>();

            // responseObj is passed by ref, so the helper may replace the object that the rest of
            // this method works on.
            List<string> errServerGuidList = m_helper.GetErrorServerGuidListFromResponse(ref responseObj);

            List<string> scanSummayGuidBelongToEntityList = new List<string>();
            List<string> scanSummayGuidDiffList = new List<string>();

            string eachServerGuid;
            foreach (var item in errServerGuidList)
            {
                // The three lists are reused across servers, so they are cleared at the start of
                // each pass.
                respScanSummaryGuidList.Clear();
                scanSummayGuidDiffList.Clear();
                scanSummayGuidBelongToEntityList.Clear();
                eachServerGuid = item;

                JToken contentToken;
                // Without the content node the method returns at once. Deduplication is skipped
                // and "Response" keeps the value it already had.
                if (responseObj.SelectToken("Data.content[0].content") != null)
                {
                    contentToken = responseObj.SelectToken("Data.content[0].content");
                }
                else
                {
                    return retParms;
                }

                string responseContentJsonString = contentToken.ToString();
                V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson respJson = new V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson();
                // The status list is read again from responseObj on each pass, so records appended
                // for earlier servers count as present for later ones. A null result becomes an
                // empty list.
                var cmStatusList = JsonConvert.DeserializeObject<V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson>(responseContentJsonString)?.scanSummaryEntityStatusList ?? new List<V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson.ScanSummaryEntityStatus>();
                foreach (var status in cmStatusList)
                {
                    respScanSummaryGuidList.Add(status.scanGuid);
                }
                // Only request GUIDs that the utility ties to this server are compared. When it
                // returns none, the diff list stays empty and nothing is appended.
                scanSummayGuidBelongToEntityList = m_scanSummaryUtil.SearchScanSummaryGuidListInAnotherScanSummaryGuidListByServerGuid(reqScanSummaryGuidList, eachServerGuid);
                if (scanSummayGuidBelongToEntityList.Count > 0)
                {
                    // Example: request GUIDs A and B belong to the server but the response holds
                    // only A, so B is added with status 3.
                    scanSummayGuidDiffList = scanSummayGuidBelongToEntityList.Except(respScanSummaryGuidList).ToList();
                }
                if (scanSummayGuidDiffList.Count > 0)
                {
                    AppendScanSummaryEntityStatusList(scanSummayGuidDiffList, 3, ref cmStatusList);
                    m_helper.SetValueToJsonToken("Data.content[0].content.scanSummaryEntityStatusList", cmStatusList, responseObj);
                }
            }
            // This runs once after all servers, including when the helper reported no failed
            // server.
            RemoveRepeatedItemsFromResponseObject(responseObj);

            retParms.SetJObject("Response", responseObj);
            m_log.Debug($"<< [result]={retParms}");
            return retParms;
        }

        /// <summary>
        /// Adds one record per missing GUID, in list order, each with scanId 1 and the given
        /// status. The list is changed in place.
        /// </summary>
        public void AppendScanSummaryEntityStatusList(List<string> MissingScanSummaryGuidList, int status, ref List<V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson.ScanSummaryEntityStatus> scanSummaryEntityStatusList)
        {
            V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson.ScanSummaryEntityStatus singlerecord;
            foreach (var scanSummaryGuid in MissingScanSummaryGuidList)
            {
                singlerecord = new V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson.ScanSummaryEntityStatus();
                singlerecord.scanId = 1;
                singlerecord.scanGuid = scanSummaryGuid;
                singlerecord.status = status;
                scanSummaryEntityStatusList.Add(singlerecord);
            }
        }

        /// <summary>
        /// Rebuilds the status list with one record per scan GUID. The first status seen for a GUID
        /// is kept unless a later duplicate has status 5, which then replaces it; a later status
        /// other than 5 never replaces an earlier one. For example, A:3, A:5, B:2, B:4 becomes A:5,
        /// B:2. Every rebuilt record gets scanId 1, and a missing list is written back as an empty
        /// one.
        /// </summary>
        public void RemoveRepeatedItemsFromResponseObject(JObject respObj)
        {
            List<string> scanSummaryGuidList = new List<string>();
            string responseContentJsonString = respObj.SelectToken("Data.content[0].content").ToString();
            V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson respJson = new V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson();
            var scanSummaryEntityStatusList = JsonConvert.DeserializeObject<V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson>(responseContentJsonString)?.scanSummaryEntityStatusList;
            if (scanSummaryEntityStatusList == null)
            {
                scanSummaryEntityStatusList = new List<V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson.ScanSummaryEntityStatus>();
            }
            Dictionary<string, int> scanSummEntStatDic = new Dictionary<string, int>();
            string eachScanGuid;
            int eachScanStatus;
            foreach (var status in scanSummaryEntityStatusList)
            {
                eachScanGuid = status.scanGuid;
                eachScanStatus = status.status;
                if (!scanSummEntStatDic.ContainsKey(eachScanGuid))
                {
                    scanSummEntStatDic.Add(eachScanGuid, eachScanStatus);
                }
                else
                {
                    if (scanSummEntStatDic.ContainsKey(eachScanGuid) && eachScanStatus == 5)
                    {
                        scanSummEntStatDic[eachScanGuid] = eachScanStatus;
                    }
                }
            }
            List<V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson.ScanSummaryEntityStatus> scanSummaryEntityStatusListNoRepeatedList = new List<V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson.ScanSummaryEntityStatus>();
            foreach (var item in scanSummEntStatDic)
            {
                V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson.ScanSummaryEntityStatus automicRecord = new V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson.ScanSummaryEntityStatus();
                automicRecord.scanId = 1;
                automicRecord.scanGuid = item.Key;
                automicRecord.status = item.Value;
                scanSummaryEntityStatusListNoRepeatedList.Add(automicRecord);
            }
            m_helper.SetValueToJsonToken("Data.content[0].content.scanSummaryEntityStatusList", scanSummaryEntityStatusListNoRepeatedList, respObj);
        }
    }
}
