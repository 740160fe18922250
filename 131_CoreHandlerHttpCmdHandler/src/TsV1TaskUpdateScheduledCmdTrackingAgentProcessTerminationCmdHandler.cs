/*
 * Polls each Windows server for pending process termination results and records them. It first
 * updates timed-out retrievers, then counts unfinished retriever rows for every server and pages
 * through them in batches. For each page it builds a ShowAgentProcessTerminationResult request,
 * runs it through EntryDecorator and sends it with DefaultMsgSender to that one server. Returned
 * results update the command tracking status, insert result rows and update the retriever records.
 * The send repeats while a full batch comes back, with a sleep between tries, and the method ends
 * by returning an empty Response.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Log;
using Newtonsoft.Json.Linq;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.ServerMsgSender;
using Core.Utility.Decorator.Entry;
using log4net;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler
{
    /// <summary>
    /// Update cmd task tracking by querying the agent process termination results
    /// </summary>
    public class TsV1TaskUpdateScheduledCmdTrackingAgentProcessTerminationCmdHandler :ICmdHandler
    {

        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private readonly IProcessTerminationUtil m_processTerminationUtil = CommandUtilFactory.CreateProcessTerminationUtil();
        private readonly IResponseUtil m_responseUtil = CommandUtilFactory.CreateResponseUtil();
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();
        private readonly EntryDecorator m_entryDecorator = new EntryDecorator();
        private readonly DefaultMsgSender m_sender = new DefaultMsgSender();
        private TMCM_UserInfo m_userInfo;
        

        /// <summary>
        /// Placed as URL in the decorated request; the same value also appears as Url in the
        /// request template.
        /// </summary>
        private const string URL_FOR_SHOW_AGENT_PROCESS_TERMINATION_RESULT = "V1/Task/ShowAgentProcessTerminationResult";

        /// <summary>
        /// Config category under which the three tuning keys below are read.
        /// </summary>
        private const string CATEGORY = "/Utility/CommandTracking/ProcessTermination/";
        private const string KEY = "RetrieveBatchSize";
        private const string KEY2 = "GetNotCompletedPTSummaryBatchSize";
        private const string KEY3 = "SleepMiliSec";
        /// <summary>
        /// Read once per instance, falling back to the given default strings (100, 100 and 1000).
        /// Convert.ToInt32 throws if a stored value is not an integer.
        /// </summary>
        private int m_defaultRetrieveBatchSize = Convert.ToInt32(CommandUtilFactory.CreateConfigUtil().GetDefaultConfig(CATEGORY, KEY, Convert.ToString(100)));
        /// <summary>
        /// Page size for reading unfinished retriever rows per server.
        /// </summary>
        private int m_defaultGetNotCompletedPTSummaryBatchSize = Convert.ToInt32(CommandUtilFactory.CreateConfigUtil().GetDefaultConfig(CATEGORY, KEY2, Convert.ToString(100)));
        /// <summary>
        /// Delay in milliseconds after each send in the retrieve loop.
        /// </summary>
        private int m_defaultSleepMiliSec = Convert.ToInt32(CommandUtilFactory.CreateConfigUtil().GetDefaultConfig(CATEGORY, KEY3, Convert.ToString(1000)));

        public ParmDictionary Process(ParmDictionary parms) {
            List<TMCMServerEntity> servers = new List<TMCMServerEntity>();
            // Passed empty to the server lookup, then reused for each page to hold just the
            // current server's GUID.
            List<string> serverGuidList = new List<string>();
            List<string> processTerminationSummaryGuidList = new List<string>();
            List<ParmDictionary> processTerminationCmdTrackingRetrieverInfoList = new List<ParmDictionary>();
            MyDictionary<string, ParmDictionary> processTerminationSummaryGuid2ProcessTerminationCmdTrackingRetrieverDic = new MyDictionary<string, ParmDictionary>();
            List<TMCMServerEntity> processTerminationServers = new List<TMCMServerEntity>();
            ParmDictionary result = new ParmDictionary();
            JObject request = new JObject();
            // Fixed to false. It is passed to the server lookup, and its negation is sent as
            // CanSkip=true on every send.
            bool shouldCheckUser = false;
            string httpMethod = "";
            string url = "";

            m_log.Debug(">> UpdateScheduledCmdTrackingAgentProcessTermination::Process");

            m_userInfo = parms.GetTMCM_UserInfo("UserInfo");
            request = parms.GetJObject("Request");
            httpMethod = parms.GetString("HttpMethod");
            url = parms.GetString("URL");

            // Runs before any polling so timed-out retrievers are updated first. Its output list
            // is overwritten for each page later.
            if (CMEFErrorResult.IsFailed(m_processTerminationUtil.UpdateTimedOutProcessTerminationCmdTrackingRetriever(out processTerminationCmdTrackingRetrieverInfoList)))
            {
                throw new BaseApiError(CMEFErrorCode.QueryAgentProcessTerminationCmdTrackingFailed, "UpdateTimedOutProcessTerminationCmdTrackingRetriever Failed.");
            }

            // An empty GUID list and shouldCheckUser=false are passed; if no server comes back,
            // the whole run fails with NoValidServerFound.
            servers = m_serverUtil.GetWinServerEntityListWithStatusCheckingWithFilter(serverGuidList, parms, shouldCheckUser);
            if (servers.Count == 0)
            {
                throw new BaseApiError(CMEFErrorCode.NoValidServerFound, "UpdateTimedOutProcessTerminationCmdTrackingRetriever Failed.");
            }

            foreach (var server in servers)
            {
                string serverGuid = server.ServerID;
                int notCompletedPTSummaryCount = 0;

                // Servers are handled one after another, so a failed count here throws after
                // earlier servers' updates have already been written.
                if (CMEFErrorResult.IsFailed(m_processTerminationUtil.GetNotCompletedProcessTerminationCmdTrackingRetrieverCount(serverGuid, out notCompletedPTSummaryCount)))
                {
                    throw new BaseApiError(CMEFErrorCode.QueryAgentProcessTerminationCmdTrackingFailed, "GetNotCompletedProcessTerminationCmdTrackingRetrieverCount Failed.");
                }
                
                // Servers with nothing pending are skipped without sending any request.
                if (notCompletedPTSummaryCount == 0)
                {
                    m_log.Debug(string.Format(">> [server={0}-{1}-{2}][notCompletedCount=0][SKIP]", server.DisplayName, server.ServerName, server.ServerID));
                    continue;
                }

                int pageSize = m_defaultGetNotCompletedPTSummaryBatchSize;
                // Ceiling division: 250 pending rows with a page size of 100 give (250 + 99) / 100
                // = 3 pages.
                int pageCount = (notCompletedPTSummaryCount + pageSize - 1) / pageSize;
                
                for (int currentPage = 1; currentPage <= pageCount; currentPage++) {
                    // The start index is 1-based, so with a page size of 100, pages 1, 2 and 3
                    // start at 1, 101 and 201.
                    int startIdx = (currentPage - 1) * pageSize + 1;
                    serverGuidList = new List<string> { server.ServerID };
                    int retSumCount = m_defaultGetNotCompletedPTSummaryBatchSize;

                    // Fills the retriever list for this page, replacing the list from the timeout
                    // step.
                    m_processTerminationUtil.GetNotCompletedProcessTerminationCmdTrackingRetriever(serverGuid, startIdx, retSumCount, out processTerminationCmdTrackingRetrieverInfoList);

                    // The GUID list and the GUID-to-retriever map both come from this page; the
                    // map keeps the first row for a repeated GUID.
                    processTerminationSummaryGuidList = GetProcessTerminationSummaryGuidByList(processTerminationCmdTrackingRetrieverInfoList);
                    processTerminationSummaryGuid2ProcessTerminationCmdTrackingRetrieverDic = GetProcessTerminationSummaryGuid2ProcessTerminationCmdTrackingRetrieverDicByList(processTerminationCmdTrackingRetrieverInfoList);

                    // Throws InvalidParam if the page returned no rows, because an empty summary
                    // GUID list is rejected.
                    JObject requestShowAgentProcessTerminationResult = GetRequestShowAgentProcessTerminationResult(serverGuidList, processTerminationSummaryGuidList);

                    // The decorator gets the request, URL and user, plus whatever
                    // processTerminationServers holds, which is empty before the first send. The
                    // send below sets Servers to the current server.
                    result = m_entryDecorator.Process(new ParmDictionary().SetJObject("Request", requestShowAgentProcessTerminationResult)
                                                            .SetString("URL", URL_FOR_SHOW_AGENT_PROCESS_TERMINATION_RESULT)
                                                            .SetTMCMServerEntityList("Servers", processTerminationServers)
                                                            .SetTMCM_UserInfo("UserInfo", m_userInfo)
                                                            );

                    // Declared outside the do-while so the loop condition can read it.
                    int retrieveCount = 0;

                    // The loop keeps sending while a full batch comes back. With a batch size of
                    // 100, a reply of 100 items triggers another send, while 37 items ends the
                    // loop.
                    do
                    {
                        processTerminationServers = new List<TMCMServerEntity> { server };

                        // The send result replaces result, so the next iteration re-sends this
                        // returned dictionary with HttpMethod, Servers and CanSkip set again.
                        result = m_sender.Send(result.SetString("HttpMethod", httpMethod)
                                                     .SetTMCMServerEntityList("Servers", processTerminationServers)
                                                     .SetBool("CanSkip", !shouldCheckUser));

                        // Reset so that an iteration without a success response ends the loop.
                        retrieveCount = 0;
                        List<ParmDictionary> successResponses = result.GetParmDictionaryList("Response");
                        List<ParmDictionary> errorResponses = result.GetParmDictionaryList("ErrorResponse");

                        

                        if (successResponses.Count > 0)
                        {

                            // Only the first success response is read.
                            JObject successResponse = successResponses[0].GetJObject("Response");

                            m_log.Debug(string.Format("[successResponses={0}]", successResponse.ToString()));

                            retrieveCount = m_responseUtil.GetResponseProcessTerminationInfoCount(successResponse);

                            
                            if (retrieveCount == 0)
                            {
                                m_log.Debug(string.Format(">> [processTerminationInfoCount={0}][SKIP]", retrieveCount));
                                // In a do-while, continue jumps straight to the condition and
                                // skips the sleep. With retrieveCount 0, the loop ends unless the
                                // configured batch size is also 0.
                                continue;
                            }

                            // Path Data.content[0].content.processTerminationResult; a missing
                            // level throws here.
                            JArray processTerminationResult = (JArray)successResponse["Data"]["content"][0]["content"]["processTerminationResult"];
                            foreach (JObject eachPTResult in processTerminationResult)
                            {
                                string psGuid = eachPTResult["processTerminationSummaryGuid"].ToString();
                                JArray agentStatus = (JArray)eachPTResult["processTerminationInfo"];
                                // A summary GUID not found in this page's map yields an empty
                                // dictionary, and so an empty CmdTrackingGuid.
                                ParmDictionary eachPTRetrieverInfo = processTerminationSummaryGuid2ProcessTerminationCmdTrackingRetrieverDic.ContainsKey(psGuid) ? processTerminationSummaryGuid2ProcessTerminationCmdTrackingRetrieverDic[psGuid] : new ParmDictionary();
                                string cmdTrackingGuid = eachPTRetrieverInfo.ContainsKey("CmdTrackingGuid") ? eachPTRetrieverInfo.GetString("CmdTrackingGuid") : "";
                                m_processTerminationUtil.UpdateAgentCmdTrackingStatus(cmdTrackingGuid, agentStatus);
                                m_processTerminationUtil.BulkInsertProcessTerminationResult(psGuid, agentStatus);
                                // Called once per result entry, each time with the server GUID and
                                // the whole result array.
                                m_processTerminationUtil.BulkUpdateProcessTerminationCmdTrackingRetriever(serverGuid, processTerminationResult);
                            }
                        }

                        // Pause between sends, taken on every pass except after the continue
                        // above.
                        System.Threading.Thread.Sleep(m_defaultSleepMiliSec);

                    } while (retrieveCount == m_defaultRetrieveBatchSize);
                }

            }

            // Sets Response on the last send's dictionary, which keeps its other entries. If no
            // page ran at all, result is still the empty dictionary created at the top.
            ParmDictionary emptyResponse = m_helper.CreateEmptyResponse();
            result.SetJObject("Response", emptyResponse.GetJObject("Response"));

            m_log.Debug(string.Format("<< [result]={0}", string.Join(",", result)));
            return result;
        }


        /// <summary>
        /// Collects ProcessTerminationSummaryGuid from each retriever row in order, duplicates
        /// included.
        /// </summary>
        protected List<string> GetProcessTerminationSummaryGuidByList(List<ParmDictionary> processTerminationCmdTrackingRetrieverInfoList)
        {
            List<string> processTerminationSummaryGuidList = new List<string>();
            foreach (ParmDictionary eachTrackingDic in processTerminationCmdTrackingRetrieverInfoList)
            {
                processTerminationSummaryGuidList.Add(eachTrackingDic.GetString("ProcessTerminationSummaryGuid"));
            }
            return processTerminationSummaryGuidList;
        }

        /// <summary>
        /// Maps each summary GUID to the CmdTrackingGuid of its first row; later rows with the same
        /// GUID are ignored.
        /// </summary>
        protected MyDictionary<string, string> GetProcessTerminationSummaryGuid2CmdTrackingGuidDicByList(List<ParmDictionary> processTerminationCmdTrackingRetrieverInfoList)
        {
            MyDictionary<string, string> psGuid2CmdTrackingGuidDic = new MyDictionary<string, string>();
            foreach (ParmDictionary eachTrackingDic in processTerminationCmdTrackingRetrieverInfoList)
            {
                string psGuid = eachTrackingDic.GetString("ProcessTerminationSummaryGuid");
                string cmdTrackingGuid = eachTrackingDic.GetString("CmdTrackingGuid");
                if (!psGuid2CmdTrackingGuidDic.ContainsKey(psGuid))
                {
                    psGuid2CmdTrackingGuidDic.Add(psGuid, cmdTrackingGuid);
                }
            }
            return psGuid2CmdTrackingGuidDic;
        }

        /// <summary>
        /// Maps each summary GUID to the first retriever row carrying it, so Process can look up
        /// the CmdTrackingGuid for each returned result.
        /// </summary>
        protected MyDictionary<string, ParmDictionary> GetProcessTerminationSummaryGuid2ProcessTerminationCmdTrackingRetrieverDicByList(List<ParmDictionary> processTerminationCmdTrackingRetrieverInfoList)
        {
            MyDictionary<string, ParmDictionary> psGuid2PSInfoDic = new MyDictionary<string, ParmDictionary>();
            foreach (ParmDictionary eachTrackingDic in processTerminationCmdTrackingRetrieverInfoList)
            {
                string psGuid = eachTrackingDic.GetString("ProcessTerminationSummaryGuid");
                if (!psGuid2PSInfoDic.ContainsKey(psGuid))
                {
                	psGuid2PSInfoDic.Add(psGuid, eachTrackingDic);
                }
            }
            return psGuid2PSInfoDic;
        }

        /// <summary>
        /// Builds the request for one server's pending summaries. Both lists must be non-empty, or
        /// InvalidParam is thrown before anything is built.
        /// </summary>
        protected JObject GetRequestShowAgentProcessTerminationResult(List<string> serverTuidList, List<string> processTerminationSummaryGuidList)
        {
            if (serverTuidList.Count == 0)
            {
                throw new BaseApiError(CMEFErrorCode.InvalidParam, "Empty request serverGuidList");
            }

            if (processTerminationSummaryGuidList.Count == 0)
            {
                throw new BaseApiError(CMEFErrorCode.InvalidParam, "Empty request processTerminationSummaryGuidList");
            }

            JObject request = new JObject();
            // The template fixes the shape, and all three payload fields are overwritten below, so
            // the 100 here is replaced by the configured RetrieveBatchSize.
            request = JObject.Parse(@"{
                                                    'Url': 'V1/Task/ShowAgentProcessTerminationResult',
                                                    'Payload': {
                                                        'serverGuid': [],
                                                        'batchSize': 100,
                                                        'processTerminationInfo':[]
                                                    }
                                                }");

            request["Payload"]["serverGuid"] = new JArray(serverTuidList);

            // Requesting the same size the loop condition compares against lets a full reply
            // signal that more results may be waiting.
            request["Payload"]["batchSize"] = m_defaultRetrieveBatchSize;

            // Summary GUIDs are sent as plain strings in processTerminationInfo.
            request["Payload"]["processTerminationInfo"] = new JArray(processTerminationSummaryGuidList);
            

            return request;
        }

    }
}
