/*
 * Writes the ServerDisplayName parameter into the response at Data.serverName. Cutting Ts and
 * SRDecorator from the class name leaves DataVvVserverName, and VvV becomes a dot.
 * SingleResponseDecorator selects this class only when that property already exists.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator.Interface;

namespace Core.Utility.Decorator.SingleResponse.Property
{
    public class TsDataVvVserverNameSRDecorator : IConcretedDecorator
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private BaseDecorator m_base;
        private string m_path;
        private readonly DecoratorHelper m_helper = new DecoratorHelper();

        public TsDataVvVserverNameSRDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join(m_base.DefaultJsonSep, m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix, GetType().Name).Split(new string[] { m_base.PropertySep }, StringSplitOptions.RemoveEmptyEntries));
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug($">> [m_path]={m_path};");

            ParmDictionary results = new ParmDictionary();

            JObject responseObj = parms.GetJObject("Response");
            string serverDisplayName = parms.GetString("ServerDisplayName");

            m_log.Debug($">> BEFORE Decoration={responseObj.ToString(Formatting.None)}");

            // Overwrites the existing value on the same JObject; a missing Data object makes the
            // call return false and leaves the response as it was.
            m_helper.SetValueToJsonToken("Data.serverName", serverDisplayName, responseObj);

            m_log.Debug($">> AFTER Decoration={responseObj.ToString(Formatting.None)}");
            // The new dictionary holds only Response, so no other parameter reaches the caller.
            results.SetJObject("Response", responseObj);
            return results;
        }
    }
}
