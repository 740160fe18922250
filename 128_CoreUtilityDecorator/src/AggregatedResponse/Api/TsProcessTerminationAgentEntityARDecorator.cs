using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using static Core.Common.CommonDefinition.Log.LogFactory;

namespace Core.Utility.Decorator.AggregatedResponse.Api
{
    /// <summary>
    /// This decorator is design for /webapp/api/V1/Agent/UpdateSPEnabled and
    /// /webapp/api/V1/Agent/UpdateMultiAgentSPEnabled APIs because during OSCE server
    /// working process, OSCE will send to OSCE agent and let the correspinding agent
    /// has process termination information. However, OSCE API response does not 
    /// like process termination information to API client. In addition, we can not 
    /// setting the custom filter using json path to promote Json to be more universal.
    /// This decorator can deal with it.
    /// </summary>
    public class TsProcessTerminationAgentEntityARDecorator : IConcretedDecorator
    {
        private readonly ILog m_log = CreateLogger("OSCE_iES");
        private readonly IDecoratorHelper m_helper = DecoratorFactory.CreateDecoratorHelper();

        private BaseDecorator m_base;
        private string m_path;

        public TsProcessTerminationAgentEntityARDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join
                        (
                            m_base.DefaultJsonSep,
                            m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix, GetType().Name)
                                .Split(new string[] { m_base.PropertySep }, StringSplitOptions.RemoveEmptyEntries)
                        );
        }

        /// <summary>
        /// The termination list replaces agentEntity entirely. Any agentEntity already present is
        /// lost, and terminationAgentEntity is left as an empty object rather than removed.
        /// </summary>
        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug($">> [m_path]={m_path}");

            ParmDictionary converParms = new ParmDictionary();
            JObject response = parms.GetJObject("Response");

            m_log.Debug($">> BEFORE Decoration={response.ToString(Formatting.None)}");

            if (!m_helper.GetJsonToken("Data.content[0].content.terminationAgentEntity", response, out JToken resultToken))
            {
                converParms.SetJObject("Response", response);
                return converParms;
            }

            // Each element is copied into a new JObject. An element that is not an object makes
            // FromObject throw.
            var tempAgentEntityResultList = resultToken.Select(x => { return JObject.FromObject(x); }).ToList();

            // The return value is ignored here. The termination path was already found under this
            // content node, so it is assumed to exist.
            m_helper.GetJsonToken("Data.content[0].content", response, out JToken contentToken);
            contentToken["agentEntity"] = JArray.FromObject(tempAgentEntityResultList);
            contentToken["terminationAgentEntity"] = new JObject();

            converParms.SetJObject("Response", response);

            m_log.Debug($">> AFTER Decoration={response.ToString(Formatting.None)}");

            return converParms;
        }
    }
}
