/*
 * Refreshes the status of scan summaries that are not yet complete. It first gets the Windows
 * servers with a status check and passes their GUIDs to the local TUID status pre-update. It then
 * lists the ids of incomplete scan summaries and sends them in batches of 20 id ranges. Each batch
 * whose lookup finds records goes as one synchronous PUT, through TsDefaultCmdDirector, carrying
 * the distinct scan-summary and server GUIDs. The helpers log and rethrow, so the first failing
 * batch stops the rest, and Process logs the error and still returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SchedulerHandler.Interface;
using log4net;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.CmService;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HandlerDefinition.Request;
using CommonDefinition;
using Core.Common.CommonDefinition.Log;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using Core.Handler.HttpCmdHandler;
using Core.Handler.HttpCmdDirector;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util;
using Core.Utility.CommandUtil.Util.Interface;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace SchedulerHandler.Task
{
    public class ScheduleScanSummaryStatusUpdate : JobHandler, IStaticJob
    {
        private readonly IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();

        private static readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        
        public bool Process()
        {
            m_log.Debug(">>");
            try
            {
                // 更新本地端 TUID 狀態
                List<string> serverGuidList = new List<string>();
                ParmDictionary opts = new ParmDictionary().SetString("URL", "V1/Task/ScheduleScanSummaryStatusUpdate");
                // serverGuidList is still empty when passed here and is filled from the returned
                // servers afterwards.
                List<TMCMServerEntity> winServerList = m_serverUtil.GetWinServerEntityListWithStatusChecking(serverGuidList, opts);
                if (winServerList.Count > 0)
                {
                    foreach (var server in winServerList) 
                    {
                        serverGuidList.Add(server.ServerID); // this ServerID is ServerGuid actually ; value ex. "431E87DC-3850-47B2-94DE-056ADBFAB66F"
                    }
                }

                m_scanSummaryUtil.PreUpdateServerTuidScanSummaryStatus(serverGuidList);

                // 找本地所有Uncomplete的ScanSummaryGuid
                List<long> checkList = m_scanSummaryUtil.GetScanSummaryIdByUncompleteStatus();

                // With nothing incomplete, no remote request is made.
                if (checkList.Count == 0)
                {
                    return true;
                }
                UpdateUncompleteStatusByScanSummaryIdList(checkList);
            }
            catch (Exception ex)
            {
                m_log.Error(string.Format("<< [msg]={0}", ex));
            }
            return true;
        }

        /// <summary>
        /// Splits the id list into slices of 20 and passes each slice's first and last id as a
        /// range, so the list order sets the ranges. Example: 45 ids give updateTimes 2, the ranges
        /// [0..19] and [20..39], then a remainder range [40..44].
        /// </summary>
        public void UpdateUncompleteStatusByScanSummaryIdList(List<long> ScanSummaryIdList) 
        {
            m_log.Debug(">>");
            try
            {
                int batchSize = 20;
                int updateTimes = ScanSummaryIdList.Count / batchSize;
                m_log.Debug(string.Format(">> batchSize={0}, updateTimes={1}", batchSize, updateTimes));
				long startScanSummaryId;
				long endScanSummaryId;
                for (int i = 0; i < updateTimes; i++)
                {
					startScanSummaryId = ScanSummaryIdList[i * batchSize];
					endScanSummaryId = ScanSummaryIdList[(i + 1) * batchSize - 1];
					UpdateUncompleteStatusWithBatch(startScanSummaryId, endScanSummaryId);
				}
				// Runs only when the count is not a multiple of 20; exactly 40 ids give two full
				// batches and no remainder.
				if (ScanSummaryIdList.Count > updateTimes * batchSize)
                {
                    startScanSummaryId = ScanSummaryIdList[updateTimes * batchSize];
                    endScanSummaryId = ScanSummaryIdList[ScanSummaryIdList.Count - 1];
                    UpdateUncompleteStatusWithBatch(startScanSummaryId, endScanSummaryId);
				}
            }
            catch (Exception ex)
            {
                m_log.Error(string.Format("<< [msg]={0}", ex));
                throw;
            }
        }

		/// <summary>
		/// Reads the incomplete records within the id range; if there are none, no request is sent.
		/// </summary>
		public void UpdateUncompleteStatusWithBatch(long startScanSummaryId, long endScanSummaryId) 
        {
            m_log.Debug(string.Format(">> startScanSummaryId={0}, endScanSummaryId={1}", startScanSummaryId, endScanSummaryId));
            try
            {
                List<ParmDictionary> result = m_scanSummaryUtil.GetScanSummaryListByUncompleteStatus(startScanSummaryId, endScanSummaryId);
                if (result.Count == 0)
                {
                    return;
                }
                // Call Remote server API
                ParmDictionary param = GetPayloadForUpdateFromRemoteServers(result);
                TsDefaultCmdDirector handler = new TsDefaultCmdDirector();
                // The director's return value is not used; the remote servers are expected to
                // report their status through that API.
                handler.Process(param); // only for sending request to remote servers
            }
            catch (Exception ex)
            {
                m_log.Error(string.Format("<< [msg]={0}", ex));
                throw;
            }
        }

        /// <summary>
        /// Collects the distinct scan-summary GUIDs and server GUIDs, each in order of first
        /// appearance, into the Payload of a synchronous task request.
        /// </summary>
        public ParmDictionary GetPayloadForUpdateFromRemoteServers(List<ParmDictionary> result)
        {
            m_log.Debug(">>");
            try {
                List<string> scanSummaryGuidList = new List<string>();
                List<string> serverGuidList = new List<string>();
                foreach (var item in result)
                {
                    if (!scanSummaryGuidList.Contains(item.GetString("ScanSummaryGuid")))
                    {
                        scanSummaryGuidList.Add(item.GetString("ScanSummaryGuid"));
                    }
                    if (!serverGuidList.Contains(item.GetString("ServerGuid")))
                    {
                        serverGuidList.Add(item.GetString("ServerGuid"));
                    }
                }

                JArray scanSummaryGuidArray = (JArray)JToken.FromObject(scanSummaryGuidList);
                JArray serverGuidArray = (JArray)JToken.FromObject(serverGuidList);
                string userGuid = "00000000-0000-0000-0000-000000000000";
                TMCM_UserInfo userInfo = new TMCM_UserInfo()
                {
                    userGuid = userGuid
                };
                string httpMethod = "PUT";
                string url = "V1/Task/ShowScanSummaryListForBatchUpdate"; // 這個URL是開放出來給ScheduleScanSummaryStatusUpdate做使用
                JObject request = JObject.Parse(@"{
                                              'IsSync': true,
                                              'Url': '" + url + @"',
                                              'TaskType': 4,
                                              'Payload': {}
                                            }");
                // The JSON template is parsed with an empty Payload object so these two arrays can
                // be attached after parsing.
                request["Payload"]["scanSummaryGuid"] = scanSummaryGuidArray;
                request["Payload"]["serverGuid"] = serverGuidArray;

                // The URL is set both inside the request body and as the routing URL for the
                // director.
                return new ParmDictionary().SetString("HttpMethod", httpMethod)
                        .SetTMCM_UserInfo("UserInfo", userInfo)
                        .SetJObject("Request", request)
                        .SetString("URL", url);
            }
            catch (Exception ex)
            {
                m_log.Error(string.Format("<< [msg]={0}", ex));
                throw;
            }
        }
    }//end of class ScheduleScanSummaryStatusUpdate
}//end of namespace SchedulerHandler.Task
