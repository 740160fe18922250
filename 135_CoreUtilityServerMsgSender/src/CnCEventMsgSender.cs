/*
 * Posts a form request to the URL in the parameters and returns the parsed JSON reply under the
 * "data" key. The form carries fixed module and action fields plus the caller's data range and
 * criteria, and the request sends the cookies obtained for that URL and the current HTTP context.
 * Send does the whole round trip synchronously and on its own. The three per-connector overrides
 * do no request work of their own, and PostSendRequest always yields two empty lists.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Core.Utility.BaseUtil.WebConnector;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.ServerMsgSender
{
    public class CnCEventMsgSender : Interface.AServerMsgSender
    {
        /// <summary>
        /// Supplies the cookie container that Send attaches to its request, looked up by URL and
        /// HTTP context.
        /// </summary>
        private readonly ICookieUtil m_cookieUtil = CommandUtilFactory.CreateCookieUtil();
        private static readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        
        #region Functions
        public override ParmDictionary Send(ParmDictionary parms)
        {
            m_log.Debug(">>");
            m_parms = parms;
            var outputParms = new ParmDictionary();
            string data_range = parms.GetString(ParmCommon.CaEventNotifyContentDataRange);
            string criteria = parms.GetString(ParmCommon.CaEventNotifyContentCriteria);
            string url = parms.GetString(ParmCommon.Url);

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

                // HttpContext.Current is bound to the request thread, so it is read here on the
                // calling thread; outside an ASP.NET request it is null, and that null is what the
                // cookie lookup receives.
                HttpContext currentHttpContext = System.Web.HttpContext.Current;
                CookieContainer cookieContainer = m_cookieUtil.GetCookieContainer(url, currentHttpContext);

                req.CookieContainer = cookieContainer;
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded; charset=utf-8";

                // Builds name=value pairs joined by '&', each value URL-encoded; the last pair has
                // no trailing separator.
                StringBuilder postData = new StringBuilder();
                postData.Append("module=" + HttpUtility.UrlEncode("modTMLS") + "&");
                postData.Append("act=" + HttpUtility.UrlEncode("CncLog") + "&");
                postData.Append("WID=" + HttpUtility.UrlEncode("2000") + "&");
                postData.Append("T=" + HttpUtility.UrlEncode("2000") + "&");
                postData.Append("restfulpath=" + HttpUtility.UrlEncode("TMLSWidget/CncLog") + "&");
                postData.Append("datarange=" + HttpUtility.UrlEncode(data_range) + "&");
                postData.Append("criteria=" + HttpUtility.UrlEncode(criteria));

                // ContentLength must be the UTF-8 byte count, not the character count, and must be
                // set before the request stream is opened; a non-ASCII character in the criteria
                // takes two or more bytes.
                byte[] requestBytes = Encoding.UTF8.GetBytes(postData.ToString());
                req.ContentLength = requestBytes.Length;

                using (var st = req.GetRequestStream())
                {
                    st.Write(requestBytes, 0, requestBytes.Length);
                }

                using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
                {
                    string result = new StreamReader(response.GetResponseStream()).ReadToEnd();

                    if (!string.IsNullOrEmpty(result))
                    {
                        // The cast needs a JSON object at the top level; a top-level JSON array
                        // fails the cast and ends in the catch below.
                        outputParms.SetJObject("data", (JObject)JsonConvert.DeserializeObject(result));
                    }
                    else
                    {
                        // Thrown inside the try, so the catch below wraps it again; the caller
                        // sees the outer message with this error as the inner exception.
                        throw new BaseApiError(CMEFErrorCode.CEF_REQ_PROCESS_ERROR, "Failed to parse C&C callback event response.");
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure, including an HTTP error status (which makes GetResponse throw),
                // is reported under the same error code.
                throw new BaseApiError(CMEFErrorCode.CEF_REQ_PROCESS_ERROR, "Failed to process C&C callback event.", e);
            }

            m_log.Debug("<<");
            return outputParms;
        }

        public override AWebConnector PreSendRequest(string httpMethod, TMCMServerEntity serverEntity,  ParmDictionary parms, JObject reqJsonObj, HttpContext currentHttpContext = null, int contentId = -1)
        {
            m_log.Debug(">>");

            // Creates a connector from the factory without building a request on it.
            AWebConnector connector = WebConnectorFactory.CreateDefaultWebConnector(null);
            m_log.Debug("<<");

            return connector;
        }

        public override async Task<bool> SendRequestAsync(AWebConnector connector)
        {
            m_log.Debug(">>");

            var t = await connector.SendRequestAsync();

            return t;
        }

        public override void PostSendRequest(ParmDictionary parms, List<AWebConnector> connectors, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            m_log.Debug(">>");

            successResponses = new List<ParmDictionary>();
            errorResponses = new List<ParmDictionary>();

            m_log.Debug("<<");
        }
        #endregion
    }
}
