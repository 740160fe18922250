/*
 * Replaces the response content at Data.content[0].content with CAS info built from it. This
 * happens only for the show-footprint-chain task URL and only when the request enables CAS. It
 * edits the ParmDictionary it was given and stores the response back under Response.
 */
using log4net;
using Newtonsoft.Json.Linq;
using System;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using CommonDefinition.Interface;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.Decorator.Interface;
using CommonDefinition;
using Core.Utility.CommandUtil;

namespace Core.Utility.Decorator.SingleResponse.Api
{
    public class TsCasInfoDecorator : IConcretedDecorator
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly BaseDecorator m_base;
        private readonly string m_path;
        private readonly DecoratorHelper m_helper = new DecoratorHelper();
        private readonly IJsonHelper m_jsonHelper = CommonDefinationFactory.CreateJsonHelper();

        public TsCasInfoDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            // m_path is derived from the class name and only appears in the debug log.
            m_path = string.Join(m_base.DefaultJsonSep, m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix, GetType().Name).Split(new string[] { m_base.PropertySep }, StringSplitOptions.RemoveEmptyEntries));
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug($">> [m_path]={m_path};");

            ParmDictionary results = parms;
            var request = parms.GetJObject("Request");
            var response = parms.GetJObject("Response");
            // The URL comes from the request payload, not the URL parameter, and is upper-cased so
            // the match ignores case. A missing URL becomes an empty string and falls to default.
            string url = m_jsonHelper.GetStringFromJsonObject(request, "Payload.asynRequest.Url", string.Empty).ToUpper();

            switch (url)
            {
                case "V1/TASK/SHOWFOOTPRINTCHAIN":
                    results = DecorateCasInfo(request, response, results);
                    break;
                default:
                    return results;
            }

            return results;
        }

        private ParmDictionary DecorateCasInfo(JObject reqObj, JObject respObj, ParmDictionary result)
        {
            bool isCasEnabled = IsCasEnabled(reqObj);
            if (!isCasEnabled)
            {
                return result;
            }
   
            // The builder gets the current content, or an empty object when it is absent. It also
            // gets the CAS flag, which is always true at this point.
            var casInfo = CommandUtilFactory.CreateCasInfoBuilder(m_jsonHelper.GetJObjectFromJsonObject(respObj,"Data.content[0].content", new JObject()), isCasEnabled)
                .Build();

            var content = respObj.SelectToken("Data.content[0].content");
            // Without a content token nothing is replaced, and the response is stored as it was.
            content?.Replace(casInfo);

            result.SetJObject("Response", respObj);

            return result;
        }

        protected bool IsCasEnabled(JObject reqObj)
        {
            // A missing flag counts as disabled.
            return m_jsonHelper.GetBoolFromJsonObject(reqObj, "Payload.asynRequest.Payload.casEnabled", false);
        }
    }
}
