/*
 * Fills Payload.agentGuid with a map from server tuid to the GUIDs of the endpoints listed under
 * that server. Decorate takes a per-server endpoint map from the ServersAccessibleAgentInfo
 * parameter and fetches a server list through the server utility. It then gets a second map of Mac
 * server entities, keyed by Windows server tuid, from
 * GetAccessibleWinServerTuid2MacServerEntityList. GetWinAndMacServerTuid2EndpointGuidListDic
 * merges the two maps and converts every endpoint identifier to a GUID, and the result replaces
 * the payload value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.Decorator.Interface;
using log4net;
using log4net.Core;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Common.CommonDefinition.Json;
using Newtonsoft.Json;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition;

namespace Core.Utility.Decorator.Entry.Api
{
    public class TsPayloadVvVagentGuidEntryDecorator : IConcretedDecorator
    {
        private BaseDecorator m_base;
        private string m_path;
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly IDecoratorHelper m_helper = DecoratorFactory.CreateDecoratorHelper();
        private readonly IAgentUtil m_agentUtil = CommandUtilFactory.CreateAgentUtil();
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();

        public TsPayloadVvVagentGuidEntryDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join(m_base.DefaultJsonSep,
                   m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix,
                   GetType().Name).Split(new string[] {m_base.PropertySep}, StringSplitOptions.RemoveEmptyEntries));
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug(string.Format(">> [m_path]={0}", m_path));
            var result = new ParmDictionary();
            // The user utility is created on each call from the request's UserInfo instead of
            // being kept in a field.
            var userUtil = CommandUtilFactory.CreateUserUtil(parms.GetTMCM_UserInfo("UserInfo"));

            JObject jObjReq = parms.GetJObject("Request");

            m_log.Debug(string.Format(">> BEFORE Decoration={0}", jObjReq.ToString(Newtonsoft.Json.Formatting.None)));


            var tuid2endpointEntityListDic = parms.GetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo");
            var webServerEntityList = m_serverUtil.GetServerListOfMacNWin(parms, true, false, true, false);
            var tuid2macServerEntityListDic = userUtil.GetAccessibleWinServerTuid2MacServerEntityList(webServerEntityList);
            var tuid2endpointGuidListDic = GetWinAndMacServerTuid2EndpointGuidListDic(tuid2endpointEntityListDic,
                tuid2macServerEntityListDic);
            // Any agentGuid value already in the payload is replaced by an object whose property
            // names are server tuids and whose values are GUID arrays.
            jObjReq["Payload"]["agentGuid"] = Newtonsoft.Json.Linq.JObject.FromObject(tuid2endpointGuidListDic);

            m_log.Debug(string.Format(">> AFTER Decoration={0}", jObjReq.ToString(Newtonsoft.Json.Formatting.None)));
            result.SetJObject("Request", jObjReq);
            return result;
        }

        /// <summary>
        /// Keys come only from the first map. Each server's endpoints are converted with
        /// ConvertTuidToGuid, and any endpoints under the same key in the second map are appended
        /// after them. Keys found only in the second map are dropped. Example: first {s1:[e1,e2]}
        /// and second {s1:[m1], s2:[m2]} give {s1:[g(e1),g(e2),g(m1)]}.
        /// </summary>
        protected MyDictionary<string, List<string>> GetWinAndMacServerTuid2EndpointGuidListDic(MyDictionary<string, List<EndpointEntity>> winServerTuid2EndpointEntityListDic, MyDictionary<string, List<EndpointEntity>> macServerTuid2EndpointEntityListDic)
        {
            var result = new MyDictionary<string, List<string>>();

            foreach (var i in winServerTuid2EndpointEntityListDic)
            {
                List<string> agentGuidList = i.Value.Select(y => m_agentUtil.ConvertTuidToGuid(y.Guid)).ToList();
                if (macServerTuid2EndpointEntityListDic.ContainsKey(i.Key))
                {
                    List<string> macAgentTuidList = macServerTuid2EndpointEntityListDic[i.Key].Select(y => m_agentUtil.ConvertTuidToGuid(y.Guid)).ToList();
                    agentGuidList.AddRange(macAgentTuidList);
                }

                result.Add(i.Key, agentGuidList);
            }

            return result;
        }
    }
}
