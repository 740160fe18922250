/*
 * Expands a select-all process-termination request into an explicit agent list for one server.
 * When IsSelectAll is true, Decorate looks up the upper-cased ServerGuid in
 * ServersAccessibleAgentInfo and writes the converted Guid of each accessible endpoint into
 * Payload.agentGuid. A missing server entry leaves the payload alone and flags
 * IsValidRequest=false. When IsSelectAll is false, the request passes through with the agents the
 * caller chose. The request JSON is logged before and after the change.
 */
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.CommandUtil.Util;
using Core.Utility.Decorator.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Error = Core.Common.CommonDefinition.Error;

namespace Core.Utility.Decorator.SingleServer.Api
{
    /// <summary>
    /// TsCreateProcessTerminationSSDecorator
    /// </summary>
    public class TsCreateProcessTerminationSSDecorator : IConcretedDecorator
    {
        private readonly ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly AgentUtil m_agentUtil = new Utility.CommandUtil.Util.AgentUtil();

        private BaseDecorator m_base;

        /// <summary>
        /// TsCreateProcessTerminationSSDecorator
        /// </summary>
        /// <param name="baseDecorator"></param>
        public TsCreateProcessTerminationSSDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
        }

        /// <summary>
        /// Decorate
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug(">>");
            var result = new ParmDictionary();

            var request = parms.GetJObject("Request");

            m_log.Debug($">> BEFORE Decoration={request.ToString(Formatting.None)}");

            if (parms.GetBool("IsSelectAll"))
            {
                MyDictionary<string, List<EndpointEntity>> myEndpointEntityListDict = parms.GetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo");
                // Keys of ServersAccessibleAgentInfo have to be upper-case for this lookup to
                // succeed.
                string serverTuid = parms.GetString("ServerGuid").ToUpper();

                if (myEndpointEntityListDict.ContainsKey(serverTuid))
                {
                    var agentGuidEntityList = myEndpointEntityListDict[serverTuid].Select(agent => m_agentUtil.ConvertTuidToGuid(agent.Guid)).ToList();
                    // Overwrites whatever agentGuid held; for example, two accessible endpoints
                    // give a two-element array. Payload must already be an object.
                    request["Payload"]["agentGuid"] = JArray.FromObject(agentGuidEntityList);
                }
                else
                {
                    result.SetBool("IsValidRequest", false);
                }
            }

            result.SetJObject("Request", request);

            m_log.Debug($">> AFTER Decoration={request.ToString(Formatting.None)}");
            return result;
        }

    }
}
