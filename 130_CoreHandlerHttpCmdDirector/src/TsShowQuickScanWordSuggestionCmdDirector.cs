/*
 * Handles a quick-scan word-suggestion request. It reads the target server GUIDs from the request
 * payload and resolves them to server entities with status checking. It then sends the request,
 * with a keyword limit, through a dedicated sender. The replies pass through connection
 * post-handling, aggregation, post-aggregation handling and response decoration, each taking the
 * dictionary the previous stage returned. No per-user agent map is built: servers come from the
 * payload, not from a Servers key.
 */
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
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
using System;
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdDirector
{
    public class TsShowQuickScanWordSuggestionCmdDirector : IHttpCommandDirector
    {
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            List<string> serverTuidList = null;
            TMCM_UserInfo userInfo = parms.GetTMCM_UserInfo("UserInfo");
            JObject requestObj = parms.GetJObject("Request");
            string httpMethod = "";
            string requestURL = "";
            int keywordMaxCount = 0;

            httpMethod = parms.GetString("HttpMethod");
            requestURL = parms.GetString("URL");
            // KeywordMaxCount is read here and forwarded only to the sender.
            keywordMaxCount = parms.GetInt("KeywordMaxCount");

            // Throws BaseApiError if the server GUIDs cannot be read from the payload, which ends
            // the request before any server lookup.
            ParseRequestPayload(requestObj, out serverTuidList);

            // The full incoming parms is passed with the GUID list, so the lookup has every
            // incoming key available.
            var servers = m_serverUtil.GetWinServerEntityListWithStatusChecking(serverTuidList, parms);

            parms = m_entryDecorator.Process(new ParmDictionary()
                .SetJObject("Request", requestObj)
                .SetString("URL", requestURL)
                .SetTMCMServerEntityList("Servers", servers)
                .SetTMCM_UserInfo("UserInfo", userInfo)
                );

            parms = m_sender.Send(parms
                .SetString("HttpMethod", httpMethod)
                .SetTMCM_UserInfo("UserInfo", userInfo)
                .SetTMCMServerEntityList("Servers", servers)
                .SetInt("KeywordMaxCount", keywordMaxCount)
                );
            // Captured right after the send, before the connection handler replaces parms, and set
            // again for the aggregator.
            var response = parms.GetParmDictionaryList("Response");
            var errorResponse = parms.GetParmDictionaryList("ErrorResponse");
            bool isStreamingQuery = parms.GetBool("IsStreamingQuery");

            parms = m_connCmdHandler.ProcessCommand(parms
                .SetTMCM_UserInfo("UserInfo", userInfo)
                .SetString("URL", requestURL)
                .SetString("HttpMethod", httpMethod)
                );

            parms = m_aggregator.Process(parms
                .SetParmDictionaryList("Response", response)
                .SetParmDictionaryList("ErrorResponse", errorResponse)
                .SetBool("IsStreamingQuery", isStreamingQuery)
                );
            parms = m_aggregatedPostCmdHandler.ProcessCommand(parms
                .SetJObject("Request", requestObj)
                .SetTMCM_UserInfo("UserInfo", userInfo)
                .SetString("URL", requestURL)
                .SetTMCMServerEntityList("Servers", servers)
            );

            parms = m_aggregatedDecorator.Process(parms
                .SetString("URL", requestURL)
                .SetString("ContentId", "")
                .SetBool("HasMore", false)
            );

            return parms;
        }
        /// <summary>
        /// Reads the server GUID list from Payload.serverGuid in the request JSON, passing an empty
        /// list as the default, and upper-cases every entry. Example: a serverGuid of ["ab12"]
        /// yields ["AB12"].
        /// </summary>
        private void ParseRequestPayload(JObject requestObj, out List<string> serverTuidList)
        {
            // A null requestObj fails here, before the try, so it surfaces as a
            // NullReferenceException rather than as BaseApiError.
            m_log.Debug($">> [requestObj]={requestObj.ToString(Formatting.None)}");
            //查询资讯时指定的terminal的Id
            serverTuidList = new List<string>();
            // Any failure while reading or upper-casing the list is rethrown as BaseApiError with
            // FailToParseRequestURI, with the original exception attached.
            try
            {
                serverTuidList = m_helper.GetStringListFromJsonObject(requestObj, "Payload.serverGuid", new List<string>());
                serverTuidList = m_helper.ConvertToUpperCaseStringList(serverTuidList);

                m_log.Debug($">> [serverGuidList]={string.Join(", ", serverTuidList.ToArray())}");
            }
            catch (Exception ex)
            {
                throw new BaseApiError(CMEFErrorCode.FailToParseRequestURI, "Can not get server guid list from api request", ex);
            }
        }

        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly EntryDecorator m_entryDecorator = new EntryDecorator();
        private readonly IServerMsgSender m_sender = ServerMsgSenderFactory.CreateQuickScanWordSuggestionMsgSender();
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();
        private readonly HttpCmdDirectorHelper m_helper = new HttpCmdDirectorHelper();
        private readonly ResponseAggregator m_aggregator = new ResponseAggregator();
        private readonly AggregatedResponseDecorator m_aggregatedDecorator = new AggregatedResponseDecorator();
        private readonly PostAggCmdHandler m_aggregatedPostCmdHandler = new PostAggCmdHandler();
        private readonly PostConnCmdHandler m_connCmdHandler = new PostConnCmdHandler();
    }
}
