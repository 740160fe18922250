/*
 * Handles a request that may reach only the agents a user can access. It resolves the user's
 * accessible agents on the selected servers, decorates a fresh entry and sends it. It then runs
 * connection post-handling, response aggregation, post-aggregation handling and response
 * decoration, in that order. Each stage gets the dictionary returned by the previous one, so user
 * info, URL, HTTP method, servers and agent info are set on it again before the next call. The
 * response decorator's dictionary is the result.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Handler.HttpPostCmdHandler.PostAggregation;
using Core.Handler.HttpPostCmdHandler.PostConnection;
using Core.Utility.Aggregator;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.Decorator.AggregatedResponse;
using Core.Utility.Decorator.Entry;
using Core.Utility.ServerMsgSender;
using Core.Utility.ServerMsgSender.Interface;
using log4net;
using Newtonsoft.Json.Linq;
using System.Linq;
using Core.Common.CommonDefinition.Entity;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdDirector
{
    public class TsAccessControlCmdDirector : IHttpCommandDirector
    {
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            TMCM_UserInfo userInfo = parms.GetTMCM_UserInfo("UserInfo");
            JObject requestObj = parms.GetJObject("Request");
            string httpMethod = "";
            string requestURL = "";

            httpMethod = parms.GetString("HttpMethod");
            requestURL = parms.GetString("URL");
            var servers = parms.GetTMCMServerEntityList("Servers");

            // Server entities are turned into their TUIDs, and the user util uses them to look up
            // the agents this user may access. The same map goes to the decorator, the sender and
            // the post-aggregation handler.
            IUserUtil userUtil = Core.Utility.CommandUtil.CommandUtilFactory.CreateUserUtil(userInfo);
            string[] serverTuids = userUtil.GetServerTuidListByTMCMServerEntityList(servers).ToArray();
            var accessibleAgentInfo = userUtil.GetAccessibleAgentInfo(serverTuids); 

            // A new dictionary is built here, so incoming keys other than those set below are not
            // carried into the decorated entry. HttpMethod is added only later, at the send.
            parms = m_entryDecorator.Process(new ParmDictionary()
                .SetJObject("Request", requestObj)
                .SetString("URL", requestURL)
                .SetTMCM_UserInfo("UserInfo", userInfo)
                .SetTMCMServerEntityList("Servers", servers)
                .SetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo", accessibleAgentInfo)
                );

            parms = m_sender.Send(parms
                .SetString("HttpMethod", httpMethod)
                .SetTMCM_UserInfo("UserInfo", userInfo)
                .SetTMCMServerEntityList("Servers", servers)
                .SetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo", accessibleAgentInfo)
                );
            // Response, ErrorResponse and IsStreamingQuery are captured right after the send,
            // before the connection handler replaces parms, and are set again for the aggregator.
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
            parms = m_aggregatedCmdHandler.ProcessCommand(parms
                .SetJObject("Request", requestObj)
                .SetTMCM_UserInfo("UserInfo", userInfo)
                .SetString("URL", requestURL)
                .SetTMCMServerEntityList("Servers", servers)
                .SetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo", accessibleAgentInfo)
            );

            // The decorator is told there is no content id and no further page (HasMore false).
            parms = m_aggregatedDecorator.Process(parms
                .SetString("URL", requestURL)
                .SetString("ContentId", "")
                .SetBool("HasMore", false)
            );

            return parms;
        }

        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly EntryDecorator m_entryDecorator = new EntryDecorator();
        private readonly IServerMsgSender m_sender = ServerMsgSenderFactory.CreateDefaultMsgSender();
        private readonly ResponseAggregator m_aggregator = new ResponseAggregator();
        private readonly AggregatedResponseDecorator m_aggregatedDecorator = new AggregatedResponseDecorator();
        private readonly PostAggCmdHandler m_aggregatedCmdHandler = new PostAggCmdHandler();
        private readonly PostConnCmdHandler m_connCmdHandler = new PostConnCmdHandler();
    }
}
