/*
 * Adds an agentEntity array to the first content object of the response, with one {guid} object
 * for each value under its agentGuid token. This produces the content.agentEntity shape that the
 * agent-info decorator reads for several URLs. When Data.content[0].content.agentGuid is absent,
 * the response is passed back untouched.
 */
using System.Collections.Generic;
using System.Linq;

using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator.Interface;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Utility.Decorator.AggregatedResponse.Api
{
    public class TsAgentEntityARDecorator : IConcretedDecorator
    {
        private readonly log4net.ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly IDecoratorHelper m_helper = DecoratorFactory.CreateDecoratorHelper ();
        private BaseDecorator m_base;
        private string m_path;

        public TsAgentEntityARDecorator (BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join (m_base.DefaultJsonSep, m_helper.GetDecoratedPropertyString (m_base.DeractorPrefix, m_base.DeractorPostfix, GetType ().Name).Split (new string[] { m_base.PropertySep }, System.StringSplitOptions.RemoveEmptyEntries));
        }

        public ParmDictionary Decorate (ParmDictionary parms)
        {
            m_log.Debug ($">> [m_path]={m_path}");

            ParmDictionary retParms = new ParmDictionary ();

            JObject jsonResponse = parms.GetJObject ("Response");

            m_log.Debug ($">> BEFORE Decoration={jsonResponse.ToString (Formatting.None)}");

            if (!m_helper.GetJsonToken ("Data.content[0].content.agentGuid", jsonResponse, out JToken contentToken))
            {
                retParms.SetJObject ("Response", jsonResponse);
                return retParms;
            }

            // Select enumerates the children of the agentGuid token, so an array like ["a","b"]
            // becomes [{guid:"a"},{guid:"b"}]; a single non-array value has no children and gives
            // an empty list.
            List<JObject> jsonContentList = contentToken.Select (x => JObject.FromObject (new {
                guid = (string) x
            })).ToList ();

            JToken showContentTokenHelper;
            // The return value is not checked because the agentGuid lookup above already succeeded
            // under this same path.
            m_helper.GetJsonToken ("Data.content[0].content", jsonResponse, out showContentTokenHelper);

            // Any existing agentEntity property on the content object is overwritten, and
            // jsonResponse, which holds this object, is what gets returned.
            showContentTokenHelper["agentEntity"] = JArray.FromObject (jsonContentList);

            retParms.SetJObject ("Response", jsonResponse);

            m_log.Debug ($">> AFTER Decoration={jsonResponse.ToString (Formatting.None)}");

            return retParms;
        }
    }
}
