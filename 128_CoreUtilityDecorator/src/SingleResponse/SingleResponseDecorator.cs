/*
 * Runs the single-response decoration pipeline in two stages. First come the property decorators,
 * chosen by which encoded paths exist in the response. Then come the API decorators that the
 * config lists for the upper-cased URL. Each decorator's Response feeds the next, and only the
 * final response is returned.
 */
using log4net;
using Newtonsoft.Json.Linq;
using System.Reflection;

using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using System.Text;
using Core.Utility.Decorator.Properties;

namespace Core.Utility.Decorator.SingleResponse
{
    public class SingleResponseDecorator: BaseDecorator
    {
        private string m_namespace;
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// The postfix, config name and fallback config text must be set before the two loading
        /// calls, which read them. The Property classes are scanned, and API decorator names from
        /// the config are prefixed with this namespace plus Api.
        /// </summary>
        public SingleResponseDecorator() : base()
        {
            m_namespace = GetType().Namespace + ".";
            m_deractorPostfix = "SRDecorator";
            m_config_file_name = "SingleResponseDecorator.config";
            m_config_file = Encoding.UTF8.GetString(Resources.SingleResponseDecorator);

            GetDecorators(Assembly.GetExecutingAssembly(), GetType().Namespace, DEFAULT_SUBNAMESPACE_PROPERTY);
            ReadDecoratorConfig("", m_namespace + DEFAULT_SUBNAMESPACE_API + ".");
        }

        public override ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug($">>");

            ParmDictionary results = new ParmDictionary();
            JObject responseObj;
            object[] decorateParms;

            string decorator;
            string apiUrl = "";

            responseObj = parms.GetJObject("Response");
            apiUrl = parms.GetString("URL").ToUpper();

            #region Decorations that are specific to property

            GetPropertyDecorators(responseObj, m_deractorPostfix);

            // Property decorator names are short, so the Property namespace is prepended here. API
            // names already carry their namespace from the config.
            decorator = m_namespace + DEFAULT_SUBNAMESPACE_PROPERTY + ".";

            foreach (var name in m_propertyDecorators)
            {
                m_log.Debug($"Process decoration by decorator ({decorator + name})");

                // Each call gets a copy of the caller's parameters with Response set to the latest
                // response.
                decorateParms = new object[] {
                    new ParmDictionary(parms).SetJObject("Response", responseObj)
                };
                results = (ParmDictionary)DecorateProperty(this, decorator + name, decorateParms);
                responseObj = results.GetJObject("Response");
            }

            #endregion

            #region Decorations that are specific to api

            decorator = m_namespace + DEFAULT_SUBNAMESPACE_API + ".";

            // Both the config keys and apiUrl are upper-cased, so this lookup ignores case; an
            // unlisted URL skips the API stage.
            if (m_apiDecoratorDictionary.ContainsKey(apiUrl))
            {
                foreach (var name in m_apiDecoratorDictionary[apiUrl])
                {
                    m_log.Debug($"Process decoration by api decorator ({name})");

                    // Here the copied parameters are extended with the previous decorator's
                    // results rather than being given responseObj directly.
                    decorateParms = new object[] {
                        new ParmDictionary(parms).ExtendParmDictionary(results)
                    };
                    results = (ParmDictionary)DecorateProperty(this, name, decorateParms);
                    responseObj = results.GetJObject("Response");
                }
            }

            #endregion

            results = new ParmDictionary().SetJObject("Response", responseObj);
            return results;
        }
    }
}
