/*
 * Replaces a list of AD object GUIDs in the request payload with a per-server map of agent GUIDs.
 * Decorate reads Payload.adResource and asks the agent utility to resolve those GUIDs, for the
 * calling user, into a dictionary keyed by server tuid. It then optionally subtracts
 * Payload.exceptionGuid from every server's list and writes the map back as Payload.agentGuid. The
 * edits go straight into the payload object held by the incoming request, so the returned
 * dictionary carries that same modified request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Core.Common.CommonDefinition.Paramter;
using log4net;
using log4net.Core;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Json;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition;
using Core.Utility.Decorator.Interface;

namespace Core.Utility.Decorator.Entry.Api
{
    public class TsADResourceEntryDecorator
    {
        private BaseDecorator m_base;
        private string m_path;
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private DecoratorHelper m_helper = new DecoratorHelper();
        private ATaskUtil m_taskUtil = CommandUtilFactory.CreateTaskUtil();
        private IAgentUtil agentUtil = CommandUtilFactory.CreateAgentUtil();

        public TsADResourceEntryDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            // The path joins the segments of the decorated property string, split on PropertySep,
            // using DefaultJsonSep; empty segments are dropped, so consecutive separators
            // collapse.
            m_path = string.Join(m_base.DefaultJsonSep,
                   m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix,
                   GetType().Name).Split(new string[] { m_base.PropertySep }, StringSplitOptions.RemoveEmptyEntries));
        } 

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            ParmDictionary rstParms = new ParmDictionary();
            string url = parms.GetString("URL");
            JObject jObjReq = parms.GetJObject("Request");
            JObject jObjPlayloadBody = new JObject();
            // jObjRequest is the same JObject as Request.Payload, not a copy, so the Remove and
            // Add calls below change the request that is returned.
            JObject jObjRequest = (JObject)jObjReq["Payload"];
            string userGuid = parms.GetTMCM_UserInfo("UserInfo").userGuid;

            // Without an adResource array the request passes through untouched, and the original
            // parms instance is returned instead of a new dictionary.
            if ((JArray)jObjReq["Payload"]["adResource"] == null)
            {
                return parms;
            }
            else
            {
                var adResource = (JArray)jObjReq["Payload"]["adResource"];
                var adResourceList = new List<string>();

                foreach (JToken jToken in adResource)
                {
                    var adResourceItem = (string)jToken;
                    adResourceList.Add(adResourceItem);
                }

                // Resolution is scoped to the user GUID taken from UserInfo; the result maps each
                // server tuid to the agent GUIDs under it.
                var serverTuid2AgentGuidListDict = agentUtil.GetServerTuid2AgentGuidListDictByADObjectGuidList(userGuid, adResourceList);

                jObjRequest.Remove("adResource");
                var exceptionGuidList = new List<string>();

                // Exceptions are applied only when present. Except also removes duplicates, and
                // servers left with no agents are dropped: with t1=[a,b,c], t2=[b] and exceptions
                // [b], the map becomes t1=[a,c] only.
                if ((JArray)jObjReq["Payload"]["exceptionGuid"] != null)
                {
                    foreach (JToken jToken in (JArray)jObjReq["Payload"]["exceptionGuid"])
                    {
                        var exceptionGuidItem = (string)jToken;
                        exceptionGuidList.Add(exceptionGuidItem);
                    }

                    jObjRequest.Remove("exceptionGuid");

                    var newServerTuid2AgentGuidListDict = new Dictionary<string, List<string>>();

                    foreach (var serverTuid2AgentGuidList in serverTuid2AgentGuidListDict)
                    {
                        var newAgentGuidList = serverTuid2AgentGuidList.Value.Except(exceptionGuidList).ToList();

                        if (newAgentGuidList.Count() > 0)
                        {
                            newServerTuid2AgentGuidListDict.Add(serverTuid2AgentGuidList.Key, newAgentGuidList);
                        }
                    }

                    serverTuid2AgentGuidListDict = newServerTuid2AgentGuidListDict;
                }

                jObjRequest.Add(new JProperty("agentGuid", JObject.FromObject(serverTuid2AgentGuidListDict)));
                jObjPlayloadBody.Add(new JProperty("Payload", jObjRequest));
                jObjPlayloadBody.Add(new JProperty("Url", url));

                rstParms.SetJObject("Request", jObjReq);

                return rstParms;
            }
        }
    }
}
