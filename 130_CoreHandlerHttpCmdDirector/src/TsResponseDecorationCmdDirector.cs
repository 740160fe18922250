/*
 * Applies the aggregated-response decorator to a copy of the incoming dictionary. URL is set from
 * the request object rather than taken from the incoming URL key.
 */
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.Decorator.AggregatedResponse;
using log4net;
using Newtonsoft.Json.Linq;

namespace Core.Handler.HttpCmdDirector
{
    public class TsResponseDecorationCmdDirector : IHttpCommandDirector
    {
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            JObject requestObj;
            // Works on a new dictionary built from parms, so the URL below is set on that
            // dictionary and not on parms itself.
            ParmDictionary entry = new ParmDictionary(parms);

            requestObj = entry.GetJObject("Request");
            // The request util derives the URL from the Request JObject.
            entry = m_aggregatedDecorator.Process(entry.SetString("URL", m_requestUtil.GetRequestUrl(requestObj)));

            return entry;
        }

        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly AggregatedResponseDecorator m_aggregatedDecorator = new AggregatedResponseDecorator();
        private readonly IRequestUtil m_requestUtil = CommandUtilFactory.CreateRequestUtil();
    }
}
