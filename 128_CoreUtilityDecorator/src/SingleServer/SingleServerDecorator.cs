/*
 * Runs the single-server decorator chain over a request. The constructor loads the embedded config
 * and registers the decorators from this assembly. Process passes the request first through each
 * property decorator found for it, then through the API decorators configured for the upper-cased
 * URL. Each step sees the request produced by the step before, and only the final request and a
 * validity flag are returned.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using log4net;
using Core.Utility.Decorator.Properties;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using System.Text;
using static Core.Common.CommonDefinition.Log.LogFactory;
using TMCM_UserInfo = AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.TMCM_UserInfo;

namespace Core.Utility.Decorator.SingleServer
{
    public class SingleServerDecorator : BaseDecorator
    {
        private string m_namespace;

        private readonly ILog m_log = CreateLogger("OSCE_iES");

        public SingleServerDecorator()
        {
            // Namespace prefix, ending in a dot, used to build the Property. and Api. decorator
            // names.
            m_namespace = GetType().Namespace + ".";
            m_deractorPostfix = "SSDecorator";
            m_config_file_name = "SingleServerDecorator.config";
            // The config text comes from an embedded resource, decoded as UTF-8.
            m_config_file = Encoding.UTF8.GetString(Resources.SingleServerDecorator);

            GetDecorators(Assembly.GetExecutingAssembly(), GetType().Namespace, DEFAULT_SUBNAMESPACE_PROPERTY);
            ReadDecoratorConfig("", m_namespace + "Api.");
        }

        public override ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");

            ParmDictionary decoratedParms = new ParmDictionary();

            JObject request;
            string decoratorName = "";
            string url = "";
            bool isValidRequest = true;
            // An empty user info is passed on when the parameters carry no UserInfo.
            TMCM_UserInfo userInfo = new TMCM_UserInfo();

            // 1. Init Variable
            request = parms.GetJObject("Request");
            url = parms.GetString("URL").ToUpper();
            
            if (parms.ContainsKey("UserInfo"))
            {
                userInfo = parms.GetTMCM_UserInfo("UserInfo");
            }

            GetPropertyDecorators(request, m_deractorPostfix);
            decoratorName = m_namespace + "Property.";

            // 2. Process decoration of each property in paramDictionary.
            foreach (var decoratorProperty in m_propertyDecorators)
            {
                m_log.Debug($"Process decoration by decorator ({decoratorName + decoratorProperty})");

                // 2.1 Convert parameters by base decorator
                object[] decoratorParms = new object[]
                    {
                        new ParmDictionary(parms)
                            .SetJObject("Request", request)
                            .SetTMCM_UserInfo("UserInfo", userInfo)
                    };

                // 2.2 Call property decoration
                decoratedParms = (ParmDictionary) DecorateProperty(this, decoratorName + decoratorProperty, decoratorParms);
                // Taking the returned Request means the next decorator, which gets a new copy of
                // the original parameters plus this request and the user info, sees the changes
                // made so far.
                request = decoratedParms.GetJObject("Request");
                // The key's presence, whatever its value, marks the request invalid, and nothing
                // later sets the flag back to true.
                if (decoratedParms.ContainsKey("IsValidRequest"))
                {
                    isValidRequest = false;
                }
            }

            // 3. Process decoration of Api URL based on the decorator config.
            decoratorName = m_namespace + "Api.";
            if (m_apiDecoratorDictionary.ContainsKey(url))
            {
                // Each API decorator receives a copy of the original parameters extended with the
                // latest decorator output.
                foreach (var decoratorApi in m_apiDecoratorDictionary[url])
                {
                    m_log.Debug($"Process decoration by api decorator ({decoratorApi})");

                    // 3.1 Convert parameters by base decorator
                    object[] decoratorParms = new object[]
                        {
                            new ParmDictionary(parms).ExtendParmDictionary(decoratedParms)
                        };

                    // 3.2 Call API decoration
                    decoratedParms = (ParmDictionary) DecorateProperty(this, decoratorApi, decoratorParms);
                    request = decoratedParms.GetJObject("Request");

                    if (decoratedParms.ContainsKey("IsValidRequest"))
                    {
                        isValidRequest = false;
                    }

                }
            }

            // Only Request and IsValidRequest are returned; any other keys set by the decorators
            // are dropped.
            decoratedParms = new ParmDictionary().
                                SetJObject("Request", request).
                                SetBool("IsValidRequest", isValidRequest);

            return decoratedParms;
        }
    }
}
