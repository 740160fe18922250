/*
 * Splits the scan-summary targets named in a request into succeeded and failed sets and writes
 * both back into the response. The request holds, at a path each subclass supplies, an object
 * keyed by server id whose values are arrays of scan-summary items. Each item is keyed by its
 * scanSummaryId, else its scanScheduleId, else its GUID joined to its agent GUID. Items under
 * servers listed in the response's ErrorServers form the failed set, and every other item forms
 * the success set. GetResponseWithSuccessAndFailedList runs these steps in that order, and the
 * ID-list helpers then read the success set.
 */
using CommonDefinition.Interface;
using Core.Common.CommonDefinition.Paramter;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using CommonDefinition = Core.Common.CommonDefinition;
using CommonDefinitionLog = Core.Common.CommonDefinition.Log;
using CommonDefinitionError = Core.Common.CommonDefinition.Error;
using CoreHttpPostCmdHandler = Core.Handler.HttpPostCmdHandler;
using HttpPostCmdHandlerAggregationCmdHandlerInterface = Core.Handler.HttpPostCmdHandler.Aggregation.CmdHandler.Interface;
using log4net;

namespace Core.Handler.HttpPostCmdHandler.Aggregation.CmdHandler
{
    /// <summary>
    /// Subclasses override GetPathRequestScanSummaryId to name the request path. No field changes
    /// during a call, so calls share only the helper.
    /// </summary>
    public abstract class APostCmdHandler : HttpPostCmdHandlerAggregationCmdHandlerInterface.IPathRequestScanSummaryId, HttpPostCmdHandlerAggregationCmdHandlerInterface.IRequestTargetListScanSummary
    {
        private readonly ILog m_log = CommonDefinitionLog.LogFactory.CreateLogger("OSCE_iES");
        protected PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();

        public virtual string GetPathRequestScanSummaryId() { return null; }

        /// <summary>
        /// Changes and returns the same response object: Data is created if absent, then
        /// successTargetList and failedTargetList are overwritten. For example, items 1 and 2 under
        /// server A and item 3 under failed server B give successTargetList [1,2] and
        /// failedTargetList [3]. The success set is also handed back through the out parameter.
        /// </summary>
        public virtual JObject GetResponseWithSuccessAndFailedList(JObject request, JObject response, out Dictionary<string, JObject> AllSuccessTargetList)
        {
            JObject responseResult = response;

            Dictionary<string, JObject> AllTargetList = GetRequestAllTargetList(request);

            Dictionary<string, JObject> FailedTargetList = GetRequestAllFailedTargetList(request, response);

            AllSuccessTargetList = GetRequestAllSuccessTargetList(AllTargetList, FailedTargetList);

            // ensure data structure to avoid exception unexpectedly
            if (responseResult["Data"] == null)
            {
                responseResult["Data"] = new JObject();
            }
            responseResult["Data"]["successTargetList"] = (AllSuccessTargetList.Values.Count > 0) ? new JArray(AllSuccessTargetList.Values) : new JArray();
            responseResult["Data"]["failedTargetList"] = (FailedTargetList.Values.Count > 0) ? new JArray(FailedTargetList.Values) : new JArray();

            return responseResult;
        }

        /// <summary>
        /// Walks every server entry and every item in its array, keeping only the first item seen
        /// for each key. A null or empty filter keeps all servers; otherwise only items under
        /// server keys in the filter are kept. Throws BaseApiError when the subclass path is not
        /// found in the request.
        /// </summary>
        public virtual Dictionary<string, JObject> GetRequestAllTargetList(JObject request, List<string> serverTuidContainsFilter = null)
        {
            serverTuidContainsFilter = serverTuidContainsFilter ?? new List<string>();
            Dictionary<string, JObject> AllTargetList = new Dictionary<string, JObject>();

            JToken payloadDetailRequestToken = null;
            string pathRequestScanSummaryId = GetPathRequestScanSummaryId();
            if (!(m_helper.GetJsonToken(pathRequestScanSummaryId, request, out payloadDetailRequestToken)))
            {
                m_log.Error($"<< Request payload missing [{pathRequestScanSummaryId}] property");
                throw new CommonDefinitionError.BaseApiError(CommonDefinitionError.CMEFErrorCode.REQUEST_PAYLOAD_MISSING_MANDATORY_DATA_FIELDS, $"Request payload missing [{pathRequestScanSummaryId}] property");
            }

            foreach (KeyValuePair<string, JToken> serverTuidScanSummaryListPair in (payloadDetailRequestToken as JObject))
            {
                string serverTuid = serverTuidScanSummaryListPair.Key;

                string KeyOfScanSummaryInfo;
                foreach (JObject itemScanSummary in (serverTuidScanSummaryListPair.Value as JArray))
                {
                    KeyOfScanSummaryInfo = GetKeyOfScanSummaryInfo(itemScanSummary);
                    if (!AllTargetList.ContainsKey(KeyOfScanSummaryInfo))
                    {
                        if (serverTuidContainsFilter.Count <= 0 || serverTuidContainsFilter.Contains(serverTuid))
                        {
                            AllTargetList.Add(KeyOfScanSummaryInfo, itemScanSummary);
                        }
                    }
                }
            }
            return AllTargetList;
        }

        /// <summary>
        /// Picks an item's identity by priority. scanSummaryId wins outright, then scanScheduleId.
        /// Only when neither exists are scanSummaryGuid and agentGuid joined with a dash. For
        /// example, GUID g1 and agent a1 give "g1-a1", while an item with scanSummaryId 42 gives
        /// "42" whatever else it holds.
        /// </summary>
        protected string GetKeyOfScanSummaryInfo(JObject itemScanSummary)
        {
            string key = "";

            string pathGetString = "scanSummaryId";
            JToken jtokenScanSummaryId;
            if (m_helper.GetJsonToken(pathGetString, itemScanSummary, out jtokenScanSummaryId))
            {
                return jtokenScanSummaryId.ToString();
            }

            pathGetString = "scanScheduleId";
            JToken jtokenScanScheduleId;
            if (m_helper.GetJsonToken(pathGetString, itemScanSummary, out jtokenScanScheduleId))
            {
                return jtokenScanScheduleId.ToString();
            }

            pathGetString = "scanSummaryGuid";
            JToken jtokenScanSummaryGuid;
            if (m_helper.GetJsonToken(pathGetString, itemScanSummary, out jtokenScanSummaryGuid))
            {
                key += jtokenScanSummaryGuid.ToString();
            }

            pathGetString = "agentGuid";
            JToken jtokenAgentGuid;
            if (m_helper.GetJsonToken(pathGetString, itemScanSummary, out jtokenAgentGuid))
            {
                key += "-" + jtokenAgentGuid.ToString();
            }

            return key;
        }

        /// <summary>
        /// Collects serverGuid from each ErrorServers entry, so each entry needs that property. It
        /// then reuses GetRequestAllTargetList with those GUIDs as the server filter, so failed
        /// items carry the same keys as the full set.
        /// </summary>
        public virtual Dictionary<string, JObject> GetRequestAllFailedTargetList(JObject request, JObject response)
        {
            Dictionary<string, JObject> FailedTargetList = new Dictionary<string, JObject>();

            JToken errorServers;
            List<string> failedServerList = new List<string>();
            if (!m_helper.GetJsonToken("ErrorServers", response, out errorServers)) { return FailedTargetList; }

            foreach (JObject itemErrorServer in (errorServers as JArray))
            {
                failedServerList.Add(itemErrorServer["serverGuid"].ToString());
            }
            // A non-empty filter is needed here. An empty filter would select every server, so an
            // empty ErrorServers array yields an empty failed set.
            if (failedServerList.Count <= 0) { return FailedTargetList; }
            FailedTargetList = GetRequestAllTargetList(request, failedServerList);
            return FailedTargetList;
        }

        /// <summary>
        /// Takes the set difference by key: an item succeeds only when its key is absent from the
        /// failed set. A key that also appears under a failed server therefore counts as failed,
        /// even if it was first seen under a healthy one.
        /// </summary>
        public virtual Dictionary<string, JObject> GetRequestAllSuccessTargetList(Dictionary<string, JObject> AllTargetList, Dictionary<string, JObject> AllFailedTargetList)
        {
            Dictionary<string, JObject> AllSuccessTargetList = new Dictionary<string, JObject>();

            foreach (KeyValuePair<string, JObject> itemScanSummaryKvp in AllTargetList)
            {
                if (!AllFailedTargetList.ContainsKey(itemScanSummaryKvp.Key))
                {
                    AllSuccessTargetList.Add(itemScanSummaryKvp.Key, itemScanSummaryKvp.Value);
                }
            }

            return AllSuccessTargetList;
        }

        /// <summary>
        /// Every entry must hold a scanSummaryId that converts to long. The order follows the
        /// dictionary's enumeration.
        /// </summary>
        public virtual List<long> GetScanSummaryIdList(Dictionary<string, JObject> AllSuccessTargetList)
        {
            List<long> scanSummaryIdList = new List<long>();
            foreach (KeyValuePair<string, JObject> itemScanSummary in AllSuccessTargetList)
            {
                scanSummaryIdList.Add(itemScanSummary.Value["scanSummaryId"].ToObject<long>());
            }
            return scanSummaryIdList;
        }

        /// <summary>
        /// Works like GetScanSummaryIdList but reads scanScheduleId, which each entry must carry.
        /// </summary>
        public virtual List<long> GetScanScheduleIdList(Dictionary<string, JObject> AllSuccessTargetList)
        {
            List<long> scanSummaryIdList = new List<long>();
            foreach (KeyValuePair<string, JObject> itemScanSummary in AllSuccessTargetList)
            {
                scanSummaryIdList.Add(itemScanSummary.Value["scanScheduleId"].ToObject<long>());
            }
            return scanSummaryIdList;
        }
    }
}
