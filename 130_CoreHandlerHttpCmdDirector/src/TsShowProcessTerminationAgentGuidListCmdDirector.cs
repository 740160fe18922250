/*
 * Returns one page of agent entities per server for a process-termination query, working in two
 * phases. It first validates limit and offset, looks up the agents the user may access on each
 * requested server, and optionally narrows them with a filter. Only servers that still have agents
 * are asked for counts, using the count URL. When the per-server agent counts are valid and
 * positive, a second, paginated request fetches the page itself. Otherwise a single empty response
 * carrying the metadata agent query guid stands in. Both paths then go through the post-connection
 * handler, the aggregator, the aggregated-response decorator and finally the post-aggregation
 * handler, which also receives limit, offset and the total count.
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
using Core.Handler.HttpPostCmdHandler.PostConnection;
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
    public class TsShowProcessTerminationAgentGuidListCmdDirector : IHttpCommandDirector
    {
        #region [Components]

        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly EntryDecorator m_entryDecorator = new EntryDecorator();
        private readonly AServerMsgSender m_sender = new DefaultMsgSender();
        private readonly PaginationProcessTerminationMsgSender m_paginationSender = new PaginationProcessTerminationMsgSender();
        private readonly ResponseAggregator m_aggregator = new ResponseAggregator();
        private readonly AggregatedResponseDecorator m_aggregatedDecorator = new AggregatedResponseDecorator();
        private readonly PostAggCmdHandler m_aggregatedCmdHandler = new PostAggCmdHandler();
        private readonly PostConnCmdHandler m_connCmdHandler = new PostConnCmdHandler();
        private readonly HttpCmdDirectorHelper m_helper = new HttpCmdDirectorHelper();
        /// <summary>
        /// Replaced at the start of every Process call with a user util built from that call's user
        /// info, so this field holds per-call state on a shared instance.
        /// </summary>
        private IUserUtil m_userUtil;
        private readonly IAgentUtil m_agentUtil = CommandUtilFactory.CreateAgentUtil();

        #endregion
        
        /// <summary>
        /// totalCount stays 0 and the empty response is used whenever the count phase yields
        /// nothing, so the post-aggregation handler always gets a total.
        /// </summary>
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            var directorResult = new ParmDictionary();
            List<ParmDictionary> respParmList;
            List<ParmDictionary> errRespParmList = new List<ParmDictionary>();

            var totalCount = 0;
            var isStreamingQuery = false;
            var hasMore = false;
            var willSkipEmptyResponse = false;

            var userInfo = parms.GetTMCM_UserInfo(KeyName.UserInfo);

            var requestObj = parms.GetJObject(KeyName.Request);
            var method = parms.GetString(KeyName.HttpMethod);
            var url = parms.GetString(KeyName.URL);
            var urlForShowCount = parms.GetString(KeyName.URLForShowCount);
            var metaDataAgentQueryGuid = parms.GetString(KeyName.MetaDataAgentQueryGuid);

            var servers = parms.GetTMCMServerEntityList(KeyName.Servers);

             
            var limit = parms.GetInt(KeyName.Limit);
            var offset = parms.GetInt(KeyName.Offset);

            var isFirstQuery = parms.GetBool(KeyName.IsFirstQuery);
            var hasFilter = parms.GetBool(KeyName.HasFilter);
            var filterType = parms.GetInt(KeyName.FilterType);
            var filterValue = parms.GetString(KeyName.FilterValue);

                
            // A limit of zero is rejected here along with negative values; for example, limit 0
            // with offset 0 throws ILLEGAL_INPUT_REQUEST before any server is contacted.
            if (limit <= 0 || offset < 0)
            {
                var errMsg = string.Format("Illegal limit ({0}) or offset ({1}) in request payload", limit, offset);
                m_log.Error(string.Format("<< {0}", errMsg));
                throw new BaseApiError(CommonTMEFErrors.ILLEGAL_INPUT_REQUEST, errMsg);
            }

            m_userUtil = CommandUtilFactory.CreateUserUtil(userInfo);

            // The accessible-agent lookup is keyed by these server ids; the loop below checks it
            // with upper-cased ServerID values.
            var serverTuidList = m_userUtil.GetServerTuidListByTMCMServerEntityList(servers).ToArray();

            var server2AgentDictionary = m_userUtil.GetAccessibleAgentInfo(serverTuidList);


            // The filtered dictionary replaces the unfiltered one, so both the real-server check
            // and both send phases see only matching agents.
            if (hasFilter)
            {
                //filter in all scan server and return it
                server2AgentDictionary = m_agentUtil.GetServer2AgentEntityListByCriteria(server2AgentDictionary, filterType, filterValue);
            }

            //this real server list will have data
            var realServerList = new List<TMCMServerEntity>();
            foreach (var info in servers)
            {
                // A server is kept only if it has an entry with at least one agent. Servers the
                // filter emptied drop out here, and the original order of servers is preserved.
                if (server2AgentDictionary.ContainsKey(info.ServerID.ToUpper()) &&
                    server2AgentDictionary[info.ServerID.ToUpper()].Count > 0)
                {
                    realServerList.Add(info);
                }
            }
            m_log.Debug(string.Format(" [offset]={0};[limit]={1};[hasFilter]={2};[filterType]={3};[filterValue]={4}", offset, limit, hasFilter, filterType, filterValue));
            m_log.Debug(string.Format(" [isFirstQuery]={0}, [realServerList]={1}", isFirstQuery, string.Join(", ", realServerList.Select(x => x.ServerID).ToList())));
            // Count phase: a copy of the request object goes to the count URL with the first-query
            // flag and metadata guid, so the later page request can start again from the untouched
            // requestObj.
            var newRequestObj = directorResult
                .SetJObject(KeyName.Request, new JObject(requestObj))
                .SetString(KeyName.URL, urlForShowCount)
                .SetTMCM_UserInfo(KeyName.UserInfo, userInfo)
                .SetTMCMServerEntityList(KeyName.Servers, realServerList)
                .SetBool(KeyName.IsFirstQuery, isFirstQuery)
                .SetString(KeyName.MetaDataAgentQueryGuid, metaDataAgentQueryGuid);
                
            directorResult = m_entryDecorator.Process(newRequestObj);
            
            // The guid is re-read from the decorated request's Payload, so the page request and
            // any empty response carry the value the entry decorator left there.
            metaDataAgentQueryGuid = directorResult.GetJObject(KeyName.Request)["Payload"]["metadataAgentQueryGuid"].ToString();

            // With no real servers nothing is sent, and directorResult remains the entry
            // decorator's output for the later stages.
            if (realServerList.Count > 0)
            {
                // CanSkip is false, and the agent dictionary is passed so the sender has the
                // per-server agent lists.
                directorResult = m_sender.Send(directorResult.SetString(KeyName.HttpMethod, method)
                    .SetTMCMServerEntityList(KeyName.Servers, realServerList)
                    .SetBool(KeyName.CanSkip, false)
                    .SetTMCMEndpointEntityListDictionary(KeyName.AgentInfo, server2AgentDictionary));

                respParmList = directorResult.GetParmDictionaryList(KeyName.Response);
                errRespParmList = directorResult.GetParmDictionaryList(KeyName.ErrorResponse);
                isStreamingQuery = directorResult.GetBool(KeyName.IsStreamingQuery);

                // If the count query gave no responses but did give errors, respParmList keeps the
                // sender's empty list so only the errors reach the aggregator.
                if (respParmList.Count > 0)
                {
                    List<ParmDictionary> serverScanCountList;
                    // Counts are collected in the order of realServerList; totalCount is the sum
                    // across servers.
                    var collectServerAgentCountListResult = CollectTerminationAgentListTotalCount(respParmList, realServerList, out totalCount, out serverScanCountList);
                    if (CMEFErrorResult.IsSucceed(collectServerAgentCountListResult) && serverScanCountList.Count > 0)
                    {
                        //cuase cannot share object, must build new object
                        directorResult = new ParmDictionary();
                        // Page phase: a fresh dictionary with another copy of the request targets
                        // the listing URL, with IsFirstQuery forced to false.
                        var newRequest = directorResult
                            .SetJObject(KeyName.Request, new JObject(requestObj))
                            .SetString(KeyName.URL, url)
                            .SetTMCM_UserInfo(KeyName.UserInfo, userInfo)
                            .SetBool(KeyName.IsFirstQuery, false)
                            .SetString(KeyName.MetaDataAgentQueryGuid, metaDataAgentQueryGuid);

                        // The pagination sender gets the per-server counts to place limit and
                        // offset across servers. It also gets the count phase's error responses,
                        // so the error list read back afterwards can include them.
                        var newRequestEntryResult = m_entryDecorator.Process(newRequest);

                        //send request
                        directorResult = m_paginationSender.Send(newRequestEntryResult.SetString(KeyName.HttpMethod, method)
                            .SetInt(KeyName.Limit, limit)
                            .SetInt(KeyName.Offset, offset)
                            .SetTMCMServerEntityList(KeyName.Servers, realServerList)
                            .SetParmDictionaryList(KeyName.ServerCounts, serverScanCountList)
                            .SetParmDictionaryList(KeyName.ErrorResponse, errRespParmList)
                            .SetTMCMEndpointEntityListDictionary(KeyName.AgentInfo, server2AgentDictionary)
                            .SetBool(KeyName.CanSkip, false)
                            );
                        respParmList = directorResult.GetParmDictionaryList(KeyName.Response);
                        errRespParmList = directorResult.GetParmDictionaryList(KeyName.ErrorResponse);
                        isStreamingQuery = directorResult.GetBool(KeyName.IsStreamingQuery);

                    }else if (CMEFErrorResult.IsFailed(collectServerAgentCountListResult))
                    {
                        // A failed count collection aborts the whole request with a
                        // response-processing error instead of returning partial data.
                        m_log.Error("<< Cannot collect scan total count");
                        throw new BaseApiError(CommonTMEFErrors.RESPONSE_PROCESSING_ERROR, "Failed to get termination agent total count");
                    }else
                    {
                        // This branch runs when collection succeeded but no server reported a
                        // positive agent count.
                        respParmList = BuildEmptyResponseList(metaDataAgentQueryGuid);
                    }
                }else if (errRespParmList.Count <= 0)
                {
                    respParmList = BuildEmptyResponseList(metaDataAgentQueryGuid);
                }
            }
            else
            {
                respParmList = BuildEmptyResponseList(metaDataAgentQueryGuid);
            }

            // Whichever branch ran, the post-connection handler works on the latest
            // directorResult; its response list is then overwritten with respParmList for
            // aggregation.
            var connResult = m_connCmdHandler.ProcessCommand(directorResult
                .SetTMCM_UserInfo(KeyName.UserInfo, userInfo)
                .SetString(KeyName.URL, url)
                .SetString(KeyName.HttpMethod, method));           

            var aggregateResult = m_aggregator.Process(connResult
                .SetParmDictionaryList(KeyName.Response, respParmList)
                .SetParmDictionaryList(KeyName.ErrorResponse, errRespParmList)
                .SetBool(KeyName.IsStreamingQuery, isStreamingQuery)
                .SetBool(KeyName.WillSkipEmptyResponse, willSkipEmptyResponse));

            // ContentId is empty and HasMore false because this query is paged with limit and
            // offset, not streamed.
            var aggregatedDeocratorResult = m_aggregatedDecorator.Process(aggregateResult.SetString(KeyName.URL, url).SetString(KeyName.ContentId, "")
                .SetBool(KeyName.HasMore, hasMore));

            // Receives the original servers list, not realServerList, together with the paging
            // values and total count.
            var aggregatedResult = m_aggregatedCmdHandler.ProcessCommand(
                aggregatedDeocratorResult.SetJObject(KeyName.Request,requestObj)
                .SetTMCM_UserInfo(KeyName.UserInfo, userInfo).SetString(KeyName.URL, url)
                .SetInt(KeyName.Limit, limit)
                .SetInt(KeyName.Offset, offset)
                .SetInt(KeyName.TotalCount, totalCount)
                .SetTMCMServerEntityList(KeyName.Servers, servers));

            return aggregatedResult;
        }
        /// <summary>
        /// In the first pass, each response's agent count is read from
        /// "Data.content[0].content.targetValue[0].agentCount" and kept under its upper-cased
        /// server guid if it is positive. The second pass walks serverList in order and builds one
        /// count entry per server that has a count. For example, counts A=5, B=0 and C=3 with
        /// servers [A,B,C] give entries A:5 and C:3 and a total of 8, wrapped in a single summary
        /// entry. Any exception is logged and reported as RESPONSE_PROCESSING_ERROR.
        /// </summary>
        private CMEFErrorCode CollectTerminationAgentListTotalCount(List<ParmDictionary> responseParmList, List<TMCMServerEntity> serverList, out int total, out List<ParmDictionary> serverAgentCountList)
        {
            m_log.Debug(">>");
            var retrun = CMEFErrorCode.Success;
            JObject serverResp;
            JToken countToken = null;
            var count = 0;
            var total_count = 0;
            var hashServerTuid = "";
            var serverCountDictionary = new Dictionary<string, int>(); //server guid, count
            var serverCountList = new List<ParmDictionary>();
            serverAgentCountList = new List<ParmDictionary>();
            total = 0;
            try
            {
                //just get the valid info, store in serverCountDictionary
                foreach (var respParm in responseParmList)
                {
                    serverResp = respParm.GetJObject(KeyName.Response);
                    hashServerTuid = respParm.GetString(KeyName.ServerGuid).ToUpper();

                    // Responses without this token are skipped silently, so that server gets no
                    // count entry.
                    if ( m_helper.GetJsonToken("Data.content[0].content.targetValue[0].agentCount", serverResp, out countToken))
                    {
                        
                        count = countToken.ToObject<int>();                        
                        if ((count) > 0)
                        {
                            // If two responses share a server guid, the later positive count
                            // replaces the earlier one.
                            serverCountDictionary[hashServerTuid] = count;
                        }

                    }
                }

                foreach (var srv in serverList)
                {
                    // Reset for every server, so total_count only ever holds one server's count
                    // before it is added to total.
                    total_count = 0;
                    hashServerTuid =  srv.ServerID.ToUpper();
                    if (serverCountDictionary.ContainsKey(hashServerTuid))
                    {
                        total_count += serverCountDictionary[hashServerTuid];
                        // The entry keeps the server id in its original case, while lookups use
                        // the upper-cased form.
                        serverCountList.Add(new ParmDictionary()
                            .SetString(KeyName.ServerGuid, srv.ServerID)
                            .SetInt(KeyName.Count, serverCountDictionary[hashServerTuid])
                        );
                        total = total + total_count;
                    }
                }

                // The output list stays empty when no server has a positive count, which sends
                // Process down the empty-response branch.
                if (serverCountList.Count > 0)
                {
                    serverAgentCountList.Add(new ParmDictionary()
                        .SetParmDictionaryList(KeyName.ServerCounts, serverCountList)
                        .SetInt(KeyName.TotalCount, total)
                        );
                }
            }
            catch (Exception e)
            {
                // By this point total and the output list may already hold part of the data, but
                // Process throws on this failure code without using them.
                m_log.Error(string.Format("<< Exception={0}", e));
                retrun = CommonTMEFErrors.RESPONSE_PROCESSING_ERROR;
            }
            return retrun;
        }
        /// <summary>
        /// Builds a one-item response list from a default response, with an empty agent array and
        /// the given metadata guid written into the first content object.
        /// </summary>
        private List<ParmDictionary> BuildEmptyResponseList( string metadataAgentQueryGuid)
        {
                DefaultCEFResponse emptyServerResponse = new DefaultCEFResponse();
                var scanCountList = new JArray();

                // The cast relies on the default response's first content entry being a JObject;
                // the two fields are written into that object before it is serialized.
                var content = emptyServerResponse.Data.content[0].content as JObject;
                content["agentEntity"] = scanCountList;
                content["metadataAgentQueryGuid"] = metadataAgentQueryGuid;

                return new List<ParmDictionary>()
                {
                    new ParmDictionary().SetJObject(KeyName.Response, JObject.FromObject(emptyServerResponse))
                };
        }
    }


   
}
