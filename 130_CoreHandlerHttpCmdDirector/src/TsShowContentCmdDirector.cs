/*
 * Serves a request to show content streamed from several servers. It reads the target server guids
 * from the request payload and checks them against server status. The decorated request goes out
 * through a streaming sender, and the content id and has-more flag it reports are kept for the
 * final decorator. The sender's response and error lists are captured before the post-connection
 * handler runs, then set back for the aggregator. The post-aggregation handler then runs, and the
 * aggregated-response decorator produces the returned dictionary.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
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

using Core.Common.CommonDefinition.Response;

#endregion

namespace Core.Handler.HttpCmdDirector
{
    /// <summary>
    /// Every component is created once per director instance, so all calls to Process on the same
    /// instance share them.
    /// </summary>
    public class TsShowContentCmdDirector : IHttpCommandDirector
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        /// <summary>
        /// Turns the guids parsed from the payload into server entities; its result, not the raw
        /// guid list, is what every later stage receives as Servers.
        /// </summary>
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();

        #region [Components]

        private readonly EntryDecorator m_entryDecorator = new EntryDecorator();
        private readonly AServerMsgSender m_sender = new StreamingMsgSender();
        private readonly ResponseAggregator m_aggregator = new ResponseAggregator();
        private readonly AggregatedResponseDecorator m_aggregatedDecorator = new AggregatedResponseDecorator();
        private readonly PostAggCmdHandler m_aggregatedCmdHandler = new PostAggCmdHandler();
        private readonly PostConnCmdHandler m_connCmdHandler = new PostConnCmdHandler();

        #endregion

        private readonly HttpCmdDirectorHelper m_helper = new HttpCmdDirectorHelper();

        #region [region methods]

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            // The user info is re-attached at several stages because each stage is handed a
            // dictionary built from the previous stage's result rather than the original parms.
            var userInfo = parms.GetTMCM_UserInfo(KeyName.UserInfo);

            var requestObj = parms.GetJObject(KeyName.Request);
            var method = parms.GetString(KeyName.HttpMethod);
            var url = parms.GetString(KeyName.URL);

            var lastContentId = "";
            var hasMore = false;

            List<string> serverTuidList;

            // Any failure while reading the guids surfaces here as an illegal-input error, before
            // any message is built or sent.
            ParseRequestPayload(requestObj, out serverTuidList);

            //check servers is a valid entity, if not remove it
            var servers = m_serverUtil.GetWinServerEntityListWithStatusChecking(serverTuidList, parms, true, true, null);
            
            // The entry decorator gets a fresh dictionary holding only the request, URL, servers
            // and user; the HTTP method is added afterwards, on its result.
            var entryResult = m_entryDecorator.Process(new ParmDictionary()
                                                      .SetJObject(KeyName.Request, requestObj)
                                                      .SetString(KeyName.URL, url)
                                                      .SetTMCMServerEntityList(KeyName.Servers, servers)
                                                      .SetTMCM_UserInfo(KeyName.UserInfo, userInfo));
            // The decorated result is reused as the send input, with the method and the checked
            // server list set on it.
            var senderResult = m_sender.Send(entryResult.SetString(KeyName.HttpMethod, method).SetTMCMServerEntityList(KeyName.Servers, servers));

            // Overwrites the empty-string and false defaults with whatever the sender reported, so
            // these defaults never reach the decorator.
            GetStreamingSenderResponses(senderResult, ref lastContentId, ref hasMore);

            // Read before senderResult is passed on and written to by the post-connection stage;
            // at the aggregation step these saved values are set again, so the aggregator works on
            // the sender's lists.
            var respParmList = senderResult.GetParmDictionaryList(KeyName.Response);
            var errRespParmList = senderResult.GetParmDictionaryList(KeyName.ErrorResponse);
            var isStreamingQuery = senderResult.GetBool(KeyName.IsStreamingQuery);

            var connResult = m_connCmdHandler.ProcessCommand(senderResult
                                                        .SetTMCM_UserInfo(KeyName.UserInfo, userInfo)
                                                        .SetString(KeyName.URL, url)
                                                        .SetString(KeyName.HttpMethod, method)
                                                        );
    
            var aggregateResult = m_aggregator.Process(connResult
                                                      .SetParmDictionaryList(KeyName.Response, respParmList)
                                                      .SetParmDictionaryList(KeyName.ErrorResponse, errRespParmList)
                                                      .SetBool(KeyName.IsStreamingQuery, isStreamingQuery)
                                                      );
            
            // Here the post-aggregation handler runs before the aggregated-response decorator, and
            // it gets the original request object back.
            var aggregatedResult = m_aggregatedCmdHandler.ProcessCommand(aggregateResult.SetTMCM_UserInfo(KeyName.UserInfo, userInfo).SetString(KeyName.URL, url).SetJObject(KeyName.Request, requestObj));  
            // Only this final decorator receives the content id and has-more flag taken from the
            // streaming sender.
            var aggregatedDecoratorResult = m_aggregatedDecorator.Process(aggregatedResult
                                                                 .SetString(KeyName.URL, url)
                                                                 .SetString(KeyName.ContentId, lastContentId)
                                                                 .SetBool(KeyName.HasMore, hasMore)
                                                                 .SetJObject(KeyName.Request,requestObj));


            return aggregatedDecoratorResult;
        }

        /// <summary>
        /// Copies the content id and has-more flag out of the sender result through ref parameters,
        /// so Process can keep them after that dictionary is passed on.
        /// </summary>
        private void GetStreamingSenderResponses(ParmDictionary result, ref string lastContentId, ref bool hasMore)
        {
            lastContentId = result.GetString(KeyName.ContentId);
            hasMore = result.GetBool(KeyName.HasMore);
        }

        /// <summary>
        /// Reads the list at "Payload.serverGuid", falling back to an empty list, and passes it
        /// through the helper's upper-case conversion. Any exception becomes a BaseApiError with
        /// ILLEGAL_INPUT_REQUEST that keeps the original as the inner exception.
        /// </summary>
        private void ParseRequestPayload(JObject requestObj, out List<string> serverTuidList)
        {
            serverTuidList = new List<string>();
            try
            {
                serverTuidList = m_helper.GetStringListFromJsonObject(requestObj, "Payload.serverGuid", new List<string>());
                serverTuidList = m_helper.ConvertToUpperCaseStringList(serverTuidList);
            }
            catch (Exception e)
            {
                throw new BaseApiError(CommonTMEFErrors.ILLEGAL_INPUT_REQUEST, "Can not get server guid list from api request", e);
            }
            
        }
        #endregion
    }
}
