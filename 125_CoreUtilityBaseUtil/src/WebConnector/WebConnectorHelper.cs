/*
 * Supplies JSON parsing and request checks for connectors behind a swappable interface. Once a
 * shared helper is set with SetDefaultWebConnectorHelper, WebConnectorHelperFactory returns it.
 * Until then, it returns a fresh WebConnectorHelper on each call.
 */
using System;

using log4net;
using Newtonsoft.Json.Linq;

using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

using Core.Utility.BaseUtil;
using Core.Utility.BaseUtil.WebConnector;

using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Error;

namespace Core.Utility.BaseUtil.WebConnector
{
    public class WebConnectorHelperFactory
    {
        public static IWebConnectorHelper CreateDefaultWebConnectorHelper(IWebConnectorHelper connectorHelper = null)
        {
            if (m_webConnectorHelper != null)
            {
                return m_webConnectorHelper;
            }
            else
            {
                return new WebConnectorHelper();
            }
        }

        public static void SetDefaultWebConnectorHelper(IWebConnectorHelper connectorHelper)
        {
            m_webConnectorHelper = connectorHelper;
        }
        private static IWebConnectorHelper m_webConnectorHelper;
    }

    public class WebConnectorHelper : IWebConnectorHelper
    {
        private static readonly ILog 
                                    m_log = LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// Any parse failure, including a null string, returns false and leaves jsonObj as it was.
        /// </summary>
        public bool TryParseJObject(string json, ref JObject jsonObj)
        {
            try
            {
                jsonObj = JObject.Parse(json);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool IsValidURI(string uri, out Uri uriResult)
        {
            return Uri.TryCreate(uri, UriKind.Absolute, out uriResult)
                   && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Case-insensitive, so get and GET both count. A null method throws.
        /// </summary>
        public bool IsGetMethod(string method)
        {
            if("GET" == method.ToUpper())
            {
                return true;
            }

            return false;
        }
    }
}
