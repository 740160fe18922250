/*
 * Reconciles local scan schedule and scan summary data with the registered servers and the remote
 * scan state. Process works in three ordered phases. First it purges schedule rows whose server
 * TUIDs are unregistered. Second, for summaries tied to unregistered servers, it reads their IDs
 * and GUIDs, purges the summaries and server alive info, and then updates status by the saved
 * GUIDs. Third, for each Windows server returned by the status check, it pages through completed
 * summaries, asks the remote side for their status with a PUT, and deletes the matching local
 * summaries. Any exception is logged and makes Process return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Handler.HttpCmdHandler;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SchedulerHandler.Interface;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace SchedulerHandler.Task
{
    public class ScanDataSynJobHandler : JobHandler, IStaticJob
    {
        private const string CATEGORY = "/SchedulerHandler/Task/ScanDataSyn/";
        private const string KEY_BATCH_QUERY_SIZE = "BatchQuerySize";
        private const string KEY_SLEEP_MS = "SleepMs";
        /// <summary>
        /// Status value compared against each entry in the remote response. A scan GUID with this
        /// status is added to the local delete list.
        /// </summary>
        private const int SCAN_STATUS_UTILITY_ERROR = 5;
        private static readonly log4net.ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly IScanScheduleUtil m_scanScheduleUtil = CommandUtilFactory.CreateScanScheduleUtil();
        private readonly IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();
        private readonly IServerAliveInfoUtil m_serverAliveInfoUtil = CommandUtilFactory.CreateServerAliveInfoUtil();

        /// <summary>
        /// Field initializers run before the JobHandler base constructor body, so these two reads
        /// happen before LoadDefaultConfigs is called. A missing key yields the default, 100 rows
        /// or 1000 ms. A non-numeric stored value makes Convert.ToInt32 throw while the handler is
        /// being constructed.
        /// </summary>
        private int m_batchQuerySize = Convert.ToInt32(CommandUtilFactory.CreateConfigUtil().GetDefaultConfig(CATEGORY, KEY_BATCH_QUERY_SIZE, Convert.ToString(100)));
        private int m_sleepMs = Convert.ToInt32(CommandUtilFactory.CreateConfigUtil().GetDefaultConfig(CATEGORY, KEY_SLEEP_MS, Convert.ToString(1000)));

        public bool Process()
        {
            m_log.Debug(@">>");
            try
            {
                bool result = true;

                //將不存在iES Server 中的資料刪除
                List<string> allUnregisteredServerTuidList = m_scanScheduleUtil.GetUnregisteredServerTuidList();
                if (allUnregisteredServerTuidList.Count > 0)
                {
                    foreach (string itm in allUnregisteredServerTuidList)
                    {
                        int purgedItems;
                        // Each purge call gets a new, empty ParmDictionary. The purged-item count
                        // it returns is not used.
                        ParmDictionary purgeKvp = new ParmDictionary();
                        m_scanScheduleUtil.PurgeScanScheduleByPurgeKVP(itm, purgeKvp, out purgedItems);
                    }
                }


                allUnregisteredServerTuidList = m_scanSummaryUtil.GetUnregisteredServerTuidList();
                if (allUnregisteredServerTuidList.Count > 0)
                {
                    // The IDs and then the GUIDs are read before the purge loop runs, so the GUID
                    // list reflects rows that existed before the purge.
                    List<long> scanSummaryIdByServerTuidList = m_scanSummaryUtil.GetScanSummaryIdListByServerTuidList(allUnregisteredServerTuidList);
                    List<string> scanSummaryGuidByScanSummaryIdList = m_scanSummaryUtil.GetScanSummaryGuidListByScanSummaryIdList(scanSummaryIdByServerTuidList);

                    foreach (string tuid in allUnregisteredServerTuidList)
                    {
                        int purgedItems;
                        ParmDictionary purgeKvp = new ParmDictionary();
                        m_scanSummaryUtil.PurgeScanSummaryByPurgeKVP(tuid, purgeKvp, out purgedItems);
                    }

                    m_serverAliveInfoUtil.PurgeServerAliveInfoByServerTuidList(allUnregisteredServerTuidList);

                    //刪除此次process下來，在iESServer中被刪掉的資料
                    m_scanSummaryUtil.UpdateScanSummaryStatusFromServerTuidScanSummaryByScanSummaryGuidList(scanSummaryGuidByScanSummaryIdList);
                }



                List <string> cmdOutPutList = new List<string>();
                // The URL entry is passed to the Windows-server status check. The output list is
                // filled by that call.
                ParmDictionary parms4Process = new ParmDictionary()
                                            .SetString("URL", "V1/Task/ScanDataSynJobHandler");
                List<TMCMServerEntity> winServerEntities = m_serverUtil.GetWinServerEntityListWithStatusChecking(cmdOutPutList,
                    parms4Process);


                foreach (TMCMServerEntity obj in winServerEntities)
                {
                    int totalCount = 0;

                    int pageNo = 1;
                    int offset = 0;
                    int pageSize = m_batchQuerySize;
                    // Each server's ServerID is used as the TUID filter for its completed-summary
                    // pages.
                    string serverTuid = obj.ServerID;

                    do
                    {
                        // Example with pageSize 100: page 1 reads offset 0, page 2 reads offset
                        // 100, and so on. The loop stops at the first page that yields no GUIDs.
                        offset = (pageNo - 1)*pageSize;
                        List<ParmDictionary> scanSummaryList = m_scanSummaryUtil.GetCompletedScanSummaryList(offset, pageSize, serverTuid);
                        List<string> scanSummaryGuidList = _GetScanSummaryGuidList(scanSummaryList);
                        totalCount = scanSummaryGuidList.Count;
                        if (totalCount > 0)
                        {
                            _HandleIsPurgedStatusUpdate(scanSummaryGuidList);
                        }

                        pageNo += 1;
                        // The sleep runs after every page, including the final empty one. Three
                        // full pages at the default settings cost four seconds of sleep.
                        System.Threading.Thread.Sleep(m_sleepMs);
                    } while (totalCount > 0);
                }


                m_log.Debug(@"<< Success.");
                return result;
            }
            catch (Exception e)
            {
                m_log.Error($@"<< Failed={e.ToString()}");
                return false;
            }
        }


        /// <summary>
        /// Sends the GUID batch to the remote batch-status endpoint and deletes the local summaries
        /// the response marks for purge. The request is a PUT with an empty TMCM_UserInfo, and its
        /// URL is taken from the payload object. The handler's Response JObject is passed on to
        /// _GetSummaryGuidNeedToPurgeList.
        /// </summary>
        protected void _HandleIsPurgedStatusUpdate(List<string> completedScanSummaryGuidList)
        {
            var parms = new V1TaskShowScanSummaryStatusForBatchUpdatePayloadRequestJson(completedScanSummaryGuidList);
            var payloadString = parms.Serialize2String();
            var processParms = new ParmDictionary();
            var jobject = JObject.Parse(payloadString);
            processParms.SetJObject("Request", jobject);
            var newUserBase = new AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.TMCM_UserInfo();
            processParms.SetTMCM_UserInfo("UserInfo", newUserBase);
            processParms.SetString("HttpMethod", "PUT");
            processParms.SetString("URL", parms.Url);

            TsDefaultCmdHandler cmdHandler = new TsDefaultCmdHandler();

            var outPut = cmdHandler.Process(processParms);
            var responseJObject = outPut.GetJObject("Response");

            //parse content
            var removeGuidList = _GetSummaryGuidNeedToPurgeList(responseJObject, completedScanSummaryGuidList);
            ParmDictionary updatedKvp = new ParmDictionary();

            // The delete runs only when at least one GUID qualifies. The updated key-value set
            // stays empty.
            if (removeGuidList.Count > 0)
            {
                int purgedItems;
                m_scanSummaryUtil.DeleteScanSummaryByDeleteKVPByGuidList(removeGuidList, updatedKvp, out purgedItems);
            }
        }

        /// <summary>
        /// Builds the purge list from the remote response. It collects GUIDs whose status equals
        /// SCAN_STATUS_UTILITY_ERROR, plus requested GUIDs that are absent from the response. If
        /// the expected token path is missing, it logs and returns an empty list, so nothing is
        /// deleted on that page.
        /// </summary>
        protected List<string> _GetSummaryGuidNeedToPurgeList(JObject responseJObject, List<string> completedScanSummaryGuidList)
        {
            var needToBePurgedList = new List<string>();

            // The summary status list is expected as the nested content of the first element of
            // Data.content.
            var tt = responseJObject.SelectToken("Data.content[0].content");
            if (tt == null)
            {
                m_log.Info($@"There are some error in all queried iES Servers, Scheduled Purge Mechanism will skip this time.");
                return new List<string>();
            }

            var scanSummaryEntityStatusList = JsonConvert.DeserializeObject<V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson>(
                    tt.ToString()
                    ).scanSummaryEntityStatusList;

            var containedList = new List<string>();

            foreach (var itm in scanSummaryEntityStatusList)
            {
                containedList.Add(itm.scanGuid);

                if (itm.status == SCAN_STATUS_UTILITY_ERROR)
                {
                    needToBePurgedList.Add(itm.scanGuid);    
                }
            }

            //清除已被刪除的 + 找不到的
            var excepted = completedScanSummaryGuidList.Except(containedList).ToList();
            // Example: a request for [A,B,C] with a response of A at status 5 and B at status 1
            // gives contained [A,B], error list [A] and absent [C], so the result is [A,C]. Except
            // also removes duplicates within the absent part.
            return needToBePurgedList.Concat(excepted).ToList();
        }

        /// <summary>
        /// Extracts the ScanSummaryGuid of each row, keeping row order. An empty input gives an
        /// empty list, which ends the paging loop in Process.
        /// </summary>
        protected List<string> _GetScanSummaryGuidList(List<ParmDictionary> scanSummaryList)
        {
            List<string> scanSummaryGuidList = new List<string>();
            foreach (ParmDictionary itm in scanSummaryList)
            {
                scanSummaryGuidList.Add(itm.GetString("ScanSummaryGuid"));
            }

            return scanSummaryGuidList;
        }
    }
}
