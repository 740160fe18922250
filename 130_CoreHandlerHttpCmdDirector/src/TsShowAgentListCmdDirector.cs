/*
 * Decorates a response that is already in the incoming dictionary, with no send or aggregation
 * step.
 */
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Utility.Decorator.AggregatedResponse;
using log4net;
using Newtonsoft.Json.Linq;

namespace Core.Handler.HttpCmdDirector
{
    public class TsShowAgentListCmdDirector : IHttpCommandDirector
    {
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            ParmDictionary entry = new ParmDictionary();
            JObject response;
            string requestURL = "";

            response = parms.GetJObject("Response");
            requestURL = parms.GetString("URL");

            // Only URL and Response come from parms, with ContentId empty and HasMore false. Every
            // other incoming key, such as user info or request, is left out of what the decorator
            // sees.
            entry = m_aggregatedDecorator.Process(new ParmDictionary()
                .SetString("URL", requestURL)
                .SetString("ContentId", "")
                .SetBool("HasMore", false)
                .SetJObject("Response", response));

            return entry;
        }

        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly AggregatedResponseDecorator m_aggregatedDecorator = new AggregatedResponseDecorator();
    }
}
