/*
 * Drives a process-termination request across the servers a user selected. It resolves which
 * agents the user may reach on each server and, when all agents are selected, can narrow them by a
 * filter. It then keeps only the servers that still have at least one agent. That reduced server
 * list and the agent map go through the entry decorator and the sender. The replies then pass
 * through connection post-handling, aggregation, post-aggregation handling and response
 * decoration, each stage taking the dictionary the previous one returned. IsSelectAll,
 * IsFirstQuery and MetaDataAgentQueryGuid are read from the incoming dictionary and forwarded to
 * the decorator.
 */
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
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common.CommonDefinition.Entity;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdDirector
{
    public class TsCreateProcessTerminationCmdDirector : IHttpCommandDirector
    {
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            TMCM_UserInfo userInfo = parms.GetTMCM_UserInfo("UserInfo");
            JObject requestObj = parms.GetJObject("Request");
            string httpMethod = parms.GetString("HttpMethod");
            string requestURL = parms.GetString("URL");
            var servers = parms.GetTMCMServerEntityList("Servers");
            // FilterType and FilterValue only take effect when IsSelectAll and HasFilter are both
            // true.
            bool isSelectAll = parms.GetBool("IsSelectAll");
            bool hasFilter = parms.GetBool("HasFilter");
            int filterType = parms.GetInt("FilterType");
            string filterValue = parms.GetString("FilterValue");
            string metadataAgentQueryGuid = parms.GetString("MetaDataAgentQueryGuid");
            bool isFirstQuery = parms.GetBool("IsFirstQuery");

            IUserUtil userUtil = Core.Utility.CommandUtil.CommandUtilFactory.CreateUserUtil(userInfo);
            string[] serverTuids = userUtil.GetServerTuidListByTMCMServerEntityList(servers).ToArray();
            var accessibleAgentInfo = userUtil.GetAccessibleAgentInfo(serverTuids);
            // The filter applies only when IsSelectAll and HasFilter are both set. Otherwise the
            // user's full accessible map is kept unchanged.
            if (isSelectAll && hasFilter)
            {
                accessibleAgentInfo = m_agentUtil.GetServer2AgentEntityListByCriteria(accessibleAgentInfo, filterType, filterValue);
            }

            // Keeps the servers that still have agents after the access and filter checks, looking
            // each one up by its upper-cased ServerID. Example: servers A and B with a map of A to
            // two agents and B to none gives a list holding only A. A server missing from the map
            // is dropped as well. Incoming order is kept.
            var realServerList = new List<TMCMServerEntity>();
            foreach (var server in servers)
            {
                if (accessibleAgentInfo.ContainsKey(server.ServerID.ToUpper()) && accessibleAgentInfo[server.ServerID.ToUpper()].Count > 0)
                {
                    realServerList.Add(server);
                }
            }
            m_log.Debug($" [hasFilter]={hasFilter};[filterType]={filterType};[filterValue]={filterValue}, [isFirstQuery]={isFirstQuery}");
            m_log.Debug($" [metadataAgentQueryGuid]={metadataAgentQueryGuid}, [realServerList]={string.Join(", ", realServerList.Select(x => x.ServerID).ToList())}");

            // The decorator and the sender get realServerList, so servers left with no agents are
            // not part of what is sent.
            parms = m_entryDecorator.Process(new ParmDictionary()
                .SetJObject("Request", requestObj)
                .SetString("URL", requestURL)
                .SetTMCM_UserInfo("UserInfo", userInfo)
                .SetBool("IsSelectAll", isSelectAll)
                .SetTMCMServerEntityList("Servers", realServerList)
                .SetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo", accessibleAgentInfo)
                .SetBool("IsFirstQuery", isFirstQuery)
                .SetString("MetaDataAgentQueryGuid", metadataAgentQueryGuid)
                );

            parms = m_sender.Send(parms
                .SetString("HttpMethod", httpMethod)
                .SetTMCM_UserInfo("UserInfo", userInfo)
                .SetTMCMServerEntityList("Servers", realServerList)
                .SetBool("IsSelectAll", isSelectAll)
                .SetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo", accessibleAgentInfo)
                );
            // These are captured before the connection handler replaces parms, then set again for
            // the aggregator.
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
            // The post-aggregation handler is given the original servers list, not realServerList,
            // together with the agent map, which may have been filtered.
            parms = m_aggregatedCmdHandler.ProcessCommand(parms
                .SetJObject("Request", requestObj)
                .SetTMCM_UserInfo("UserInfo", userInfo)
                .SetString("URL", requestURL)
                .SetTMCMServerEntityList("Servers", servers)
                .SetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo", accessibleAgentInfo)
            );

            parms = m_aggregatedDecorator.Process(parms
                .SetString("URL", requestURL)
                .SetString("ContentId", "")
                .SetBool("HasMore", false)
            );

            return parms;
        }

        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly EntryDecorator m_entryDecorator = new EntryDecorator();
        private readonly AServerMsgSender m_sender = new DefaultMsgSender();
        private readonly ResponseAggregator m_aggregator = new ResponseAggregator();
        private readonly AggregatedResponseDecorator m_aggregatedDecorator = new AggregatedResponseDecorator();
        private readonly PostAggCmdHandler m_aggregatedCmdHandler = new PostAggCmdHandler();
        private readonly PostConnCmdHandler m_connCmdHandler = new PostConnCmdHandler();
        /// <summary>
        /// Used only by the select-all filter step.
        /// </summary>
        private readonly IAgentUtil m_agentUtil = CommandUtilFactory.CreateAgentUtil();
    }
}
