/*
 * Prepares a request for post-aggregation handling without sending anything to servers. It
 * resolves the user's accessible agents on the selected servers, decorates a fresh entry with them
 * and hands that to the post-aggregation handler, whose dictionary is returned. An empty JObject
 * is placed under Response on both the incoming dictionary and the decorated one. The handler
 * therefore starts from an empty response rather than from aggregated server replies.
 */
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Handler.HttpPostCmdHandler.PostAggregation;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.Decorator.Entry;
using log4net;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdDirector
{
    public class TsDefaultCmefCmdDirector : IHttpCommandDirector
    {
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            TMCM_UserInfo userInfo = parms.GetTMCM_UserInfo("UserInfo");
            JObject requestObj;
            JObject responseObj = new JObject();
            string requestURL = "";
            List<TMCMServerEntity> servers;

            requestObj = parms.GetJObject("Request");
            // This writes into the caller's dictionary, so the caller sees the same empty Response
            // object. The same instance is passed to the handler below.
            parms.SetJObject("Response", responseObj);
            requestURL = parms.GetString("URL");
            servers = parms.GetTMCMServerEntityList("Servers");

            // Server entities become TUIDs, which the user util uses to look up the agents this
            // user may access. The result goes to both the decorator and the handler.
            IUserUtil userUtil = Core.Utility.CommandUtil.CommandUtilFactory.CreateUserUtil(userInfo);
            string[] serverTuids = userUtil.GetServerTuidListByTMCMServerEntityList(servers).ToArray();
            var accessibleAgentInfo = userUtil.GetAccessibleAgentInfo(serverTuids); 

            parms = m_entryDecorator.Process(new ParmDictionary()
                .SetJObject("Request", requestObj)
                .SetString("URL", requestURL)
                .SetTMCM_UserInfo("UserInfo", userInfo)
                .SetTMCMServerEntityList("Servers", servers)
                .SetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo", accessibleAgentInfo)
            );

            parms = m_aggregatedPostCmdHandler.ProcessCommand(parms
                .SetJObject("Request", requestObj)
                .SetTMCM_UserInfo("UserInfo", userInfo)
                .SetJObject("Response", responseObj)
                .SetString("URL", requestURL)
                .SetTMCMServerEntityList("Servers", servers)
                .SetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo", accessibleAgentInfo)
            );

            return parms;
        }

        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly EntryDecorator m_entryDecorator = new EntryDecorator();
        private readonly PostAggCmdHandler m_aggregatedPostCmdHandler = new PostAggCmdHandler();
    }
}
