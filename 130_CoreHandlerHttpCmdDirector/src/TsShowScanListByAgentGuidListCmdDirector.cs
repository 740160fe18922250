/*
 * Returns one page of scan entries across servers, grouped by the scan summaries passed in. It
 * works from scan summaries and a per-server agent dictionary that the caller supplies. Servers
 * without agents are dropped. A count request then asks each remaining server how many scans it
 * holds per summary. Positive counts drive a paginated request that fetches the page. When there
 * is nothing to count, a single empty response is used instead. The results then go through the
 * aggregator, the aggregated-response decorator and the post-aggregation handler, which receives
 * limit, offset, the total and the remaining servers.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Response;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Handler.HttpPostCmdHandler.PostAggregation;
using Core.Utility.Aggregator;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.Decorator.AggregatedResponse;
using Core.Utility.Decorator.Entry;
using Core.Utility.ServerMsgSender;
using Core.Utility.ServerMsgSender.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

#endregion

namespace Core.Handler.HttpCmdDirector
{
    public class TsShowScanListByAgentGuidListCmdDirector : IHttpCommandDirector
    {
        #region [Components]

        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly HttpCmdDirectorHelper m_helper = new HttpCmdDirectorHelper();
        private readonly EntryDecorator m_entryDecorator = new EntryDecorator();
        private readonly AServerMsgSender m_sender = new DefaultMsgSender();
        private readonly PaginationDefaultMsgSender m_paginationSender = new PaginationDefaultMsgSender();
        private readonly ResponseAggregator m_aggregator = new ResponseAggregator();
        private readonly AggregatedResponseDecorator m_aggregatedDecorator = new AggregatedResponseDecorator();
        private readonly PostAggCmdHandler m_aggregatedCmdHandler = new PostAggCmdHandler();
        /// <summary>
        /// Declared but not assigned anywhere in this class; agent access comes in ready-made
        /// through AgentInfo.
        /// </summary>
        private IUserUtil m_userUtil;

        #endregion

        /// <summary>
        /// No post-connection handler runs in this director; the send result goes straight to the
        /// aggregator.
        /// </summary>
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            var directorResult = new ParmDictionary();
            var userInfo = parms.GetTMCM_UserInfo(KeyName.UserInfo);
            var requestObj = parms.GetJObject(KeyName.Request);
            var method = parms.GetString(KeyName.HttpMethod);
            var url = parms.GetString(KeyName.URL);
            var urlForShowCount = parms.GetString(KeyName.URLForShowCount);
            var servers = parms.GetTMCMServerEntityList(KeyName.Servers);
            // The order of this list sets the order of the per-summary count entries handed to the
            // pagination sender.
            var scanSummaryList = parms.GetParmDictionaryList(KeyName.ScanSummary);
            var agentInfo = parms.GetTMCMEndpointEntityListDictionary(KeyName.AgentInfo);


            var limit = parms.GetInt(KeyName.Limit);
            var offset = parms.GetInt(KeyName.Offset);

            List<ParmDictionary> respParmList;
            List<ParmDictionary> errRespParmList = new List<ParmDictionary>();
            var totalCount = 0;
            var isStreamingQuery = false;
            var hasMore = false;
            var willSkipEmptyResponse = false;


            // Only negative values are rejected here. A limit of 0 passes this check but fails the
            // limit > 0 test below, so it yields the empty response without sending anything.
            if (limit < 0 || offset < 0)
            {
                var errMsg = string.Format("Illegal limit ({0}) or offset ({1}) in request payload", limit, offset);
                m_log.Error(string.Format("<< {0}", errMsg));
                throw new BaseApiError(CommonTMEFErrors.ILLEGAL_INPUT_REQUEST, errMsg);
            }

            //this real server list will have data
            var realServerList = new List<TMCMServerEntity>();
            // Lookups use the upper-cased ServerID. A server is kept only if the supplied
            // dictionary lists at least one agent for it, in the original server order.
            foreach (var info in servers)
            {
                if (agentInfo.ContainsKey(info.ServerID.ToUpper()) &&
                    agentInfo[info.ServerID.ToUpper()].Count > 0)
                {
                    realServerList.Add(info);
                }
            }

            // All three must hold before any request is sent; for example, an empty summary list
            // with limit 10 goes straight to the empty response.
            if (scanSummaryList.Count > 0 && limit > 0 && realServerList.Count > 0)
            {

                // A copy of the request goes to the count URL along with the scan summaries, so
                // the original requestObj stays unchanged for the page request.
                var newRequestObj = directorResult
                    .SetJObject(KeyName.Request, new JObject(requestObj))
                    .SetString(KeyName.URL, urlForShowCount)
                    .SetTMCMServerEntityList(KeyName.Servers, realServerList)
                    .SetTMCM_UserInfo(KeyName.UserInfo, userInfo)
                    .SetParmDictionaryList(KeyName.ScanSummary, scanSummaryList);

                var entryResult = m_entryDecorator.Process(newRequestObj);

                // CanSkip is false; the agent dictionary travels with the count request.
                directorResult = m_sender.Send(entryResult.SetString(KeyName.HttpMethod, method)
                    .SetTMCMServerEntityList(KeyName.Servers, realServerList)
                    .SetBool(KeyName.CanSkip, false)
                    .SetTMCMEndpointEntityListDictionary(KeyName.AgentInfo, agentInfo)
                    );

                respParmList = directorResult.GetParmDictionaryList(KeyName.Response);
                errRespParmList = directorResult.GetParmDictionaryList(KeyName.ErrorResponse);
                isStreamingQuery = directorResult.GetBool(KeyName.IsStreamingQuery);
                // No responses but some errors leaves respParmList as the sender's empty list, so
                // only the errors are aggregated.
                if (respParmList.Count > 0)
                {
                    List<ParmDictionary> scanCountList;
                    // totalCount becomes the sum of the per-summary totals, and scanCountList gets
                    // one entry for each summary with a positive count.
                    var collectTotalCountResult = CollectScanListTotalCount(respParmList, realServerList,
                        scanSummaryList, out totalCount, out scanCountList);
                    if (CMEFErrorResult.IsSucceed(collectTotalCountResult) && scanCountList.Count > 0)
                    {
                        directorResult = new ParmDictionary();
                        // Unlike the count phase, the page request receives requestObj itself and
                        // skips the entry decorator. The count phase's errors are passed in so
                        // they can come back in the returned error list.
                        directorResult = m_paginationSender.Send(directorResult
                            .SetString(KeyName.HttpMethod, method)
                            .SetJObject(KeyName.Request, requestObj)
                            .SetInt(KeyName.Limit, limit)
                            .SetInt(KeyName.Offset, offset)
                            .SetTMCMServerEntityList(KeyName.Servers, realServerList)
                            .SetParmDictionaryList(KeyName.ServerCounts, scanCountList)
                            .SetParmDictionaryList(KeyName.ErrorResponse, errRespParmList)
                            .SetTMCMEndpointEntityListDictionary(KeyName.AgentInfo, agentInfo)
                            .SetBool(KeyName.CanSkip, false)
                            );

                        respParmList = directorResult.GetParmDictionaryList(KeyName.Response);
                        errRespParmList = directorResult.GetParmDictionaryList(KeyName.ErrorResponse);
                        isStreamingQuery = directorResult.GetBool(KeyName.IsStreamingQuery);
                    }
                    else if (CMEFErrorResult.IsFailed(collectTotalCountResult))
                    {
                        // Failing to collect counts aborts the request rather than returning a
                        // partial page.
                        m_log.Error("<< Cannot collect scan total count");
                        throw new BaseApiError(CommonTMEFErrors.RESPONSE_PROCESSING_ERROR, "Cannot collect scan total count");
                    }
                    else
                    {
                        // Reached when collection succeeded but no summary had a positive count on
                        // any real server.
                        respParmList = BuildEmptyResponseList();
                    }
                }
                else if (errRespParmList.Count <= 0)
                {
                    // used to deal with some agent, cannot get scan summaryguid
                    respParmList = BuildEmptyResponseList();
                }
            }
            else
            {
                respParmList = BuildEmptyResponseList();
            }

            // Aggregates the latest directorResult, with respParmList taking the place of the
            // response list it holds.
            var aggregateResult = m_aggregator.Process(directorResult.SetParmDictionaryList(KeyName.Response, respParmList)
                .SetParmDictionaryList(KeyName.ErrorResponse, errRespParmList)
                .SetBool(KeyName.IsStreamingQuery, isStreamingQuery)
                .SetBool(KeyName.WillSkipEmptyResponse, willSkipEmptyResponse)
                );

            // ContentId is empty and HasMore false because this query is paged with limit and
            // offset; the decorator also receives the summary list.
            var aggregatedDeocratorResult = m_aggregatedDecorator.Process(aggregateResult.SetString(KeyName.URL, url).SetString(KeyName.ContentId, "")
                .SetBool(KeyName.HasMore, hasMore)
                .SetParmDictionaryList(KeyName.ScanSummary, scanSummaryList));

            // Receives realServerList under ServerEntity, not the full server list, along with the
            // paging values, total and summaries.
            var aggregatedResult = m_aggregatedCmdHandler.ProcessCommand(aggregatedDeocratorResult
                .SetTMCM_UserInfo(KeyName.UserInfo, userInfo)
                .SetString(KeyName.URL, url)
                .SetInt(KeyName.Limit, limit)
                .SetInt(KeyName.Offset, offset)
                .SetInt(KeyName.TotalCount, totalCount)
                .SetTMCMServerEntityList(KeyName.ServerEntity, realServerList)
                .SetParmDictionaryList(KeyName.ScanSummary, scanSummaryList)
                );
            
            return aggregatedResult;
        }
        /// <summary>
        /// First builds a map from upper-cased scan summary guid to upper-cased server guid to
        /// positive count, read from "Data.content[0].content.scanCountList" in each response. Then
        /// it walks the summary list in order, and within each summary the server list, emitting
        /// one entry per summary that has counts. For example, summaries [S1,S2] with S1 counts A=2
        /// and B=4 and S2 count B=1 give S1 total 6, S2 total 1 and an overall total of 7. An
        /// exception is logged and returns RESPONSE_PROCESSING_ERROR.
        /// </summary>
        private CMEFErrorCode CollectScanListTotalCount(List<ParmDictionary> responseParmList, List<TMCMServerEntity> serverList, List<ParmDictionary> scanSummaryParmList, out int total, out List<ParmDictionary> serverScanCountList)
        {
            m_log.Debug(">>");
            
            var returnCode = CMEFErrorCode.Success;
            JObject serverResp;
            JToken scanCountList = null;
            var total_count = 0;
            var hashServerTuid = "";
            var scanSummaryGuid = "";
            var scanSummaryCountDict = new Dictionary<string, Dictionary<string, int>>();
            var scanSummaryCount = new Dictionary<string, int>();
            var serverCountList = new List<ParmDictionary>();
            serverScanCountList = new List<ParmDictionary>();
            total = 0;
            try
            {
                //scanSummaryGuid: count for each server
                foreach (var respParm in responseParmList)
                {
                    serverResp = respParm.GetJObject(KeyName.Response);
                    hashServerTuid = respParm.GetString(KeyName.ServerGuid).ToUpper();

                    // A response without a scanCountList is skipped; if one is present, it is
                    // treated as a JArray.
                    if ( m_helper.GetJsonToken("Data.content[0].content.scanCountList", serverResp, out scanCountList))
                    {
                        foreach (JToken scanCountObj in (JArray) scanCountList)
                        {
                            scanSummaryGuid = scanCountObj["scanSummaryGuid"].ToString().ToUpper();
                            // Zero or negative counts are never stored, so a summary whose counts
                            // are all zero never gets a map entry and is left out of the output.
                            if ((int) scanCountObj["count"] > 0)
                            {
                                if (!scanSummaryCountDict.ContainsKey(scanSummaryGuid))
                                    scanSummaryCountDict[scanSummaryGuid] = new Dictionary<string, int>();
                                // If two responses share a server guid, the later count for the
                                // same summary replaces the earlier one.
                                scanSummaryCountDict[scanSummaryGuid][hashServerTuid] = (int) scanCountObj["count"];
                            }
                        }


                    }
                }

                /*To collect scanSummaryList info, sometimes, data will send many time, Make sure data is ordered, we fetch by order!!!!*/
                foreach (var summary in scanSummaryParmList)
                {
                    // Reset per summary, so each output entry's TotalCount covers only that
                    // summary, while total keeps adding across summaries.
                    total_count = 0;
                    scanSummaryGuid = summary.GetString(KeyName.ScanSummaryGuid);
                    // Summaries are matched case-insensitively by upper-casing, but the output
                    // keeps the summary guid as given.
                    if (scanSummaryCountDict.ContainsKey(scanSummaryGuid.ToUpper()))
                    {
                        serverCountList = new List<ParmDictionary>();
                        scanSummaryCount = scanSummaryCountDict[scanSummaryGuid.ToUpper()];
                        // Walking serverList rather than the map keeps per-server entries in the
                        // caller's server order.
                        foreach (var srv in serverList)
                        {
                            hashServerTuid = srv.ServerID.ToUpper();
                            if (scanSummaryCount.ContainsKey(hashServerTuid))
                            {
                                total_count += scanSummaryCount[hashServerTuid];
                                serverCountList.Add(new ParmDictionary()
                                        .SetString(KeyName.ServerGuid, srv.ServerID)
                                        .SetInt(KeyName.Count, scanSummaryCount[hashServerTuid])
                                    );
                            }
                        }

                        total = total + total_count;
                        serverScanCountList.Add(new ParmDictionary()
                            .SetParmDictionaryList(KeyName.ServerCounts, serverCountList)
                            .SetString(KeyName.ScanSummaryGuid, scanSummaryGuid)
                            .SetInt(KeyName.TotalCount, total_count));
                    }
                }
            }
            catch (Exception e)
            {
                m_log.Error(string.Format("<< Exception={0}", e));
                returnCode = CommonTMEFErrors.RESPONSE_PROCESSING_ERROR;
            }
            return returnCode;
        }
        /// <summary>
        /// Returns a one-item list whose response is a DefaultCEFResponse deserialized from an
        /// empty JSON object and converted back to a JObject, so it carries only that type's
        /// default values.
        /// </summary>
        private List<ParmDictionary> BuildEmptyResponseList()
        {
            return new List<ParmDictionary>() { new ParmDictionary().SetJObject(KeyName.Response, JObject.FromObject(JsonConvert.DeserializeObject<DefaultCEFResponse>("{}"))) };
        }
    }
}
