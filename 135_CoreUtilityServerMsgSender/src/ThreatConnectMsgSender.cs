/*
 * Posts a query string and API version as a URL-encoded form to the address in the
 * ThreatConnectFQDN parameter. It returns the address the server gives back in its
 * content-location response header, stored under ThreatConnectReportUrl. Send makes this single
 * request itself. The connector hooks return a bare default connector, pass straight through, or
 * yield empty response lists, so the multi-server flow is not used.
 */
using System.Threading.Tasks;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System;
using System.Web;
using Newtonsoft.Json.Linq;

using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Response;
using Core.Common.CommonDefinition.Log;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.ServerMsgSender.Interface;
using Core.Utility.BaseUtil.WebConnector;

using log4net;

namespace Core.Utility.ServerMsgSender
{
    public class ThreatConnectMsgSender : AServerMsgSender
    {
        private static readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        public override ParmDictionary Send(ParmDictionary parms)
        {
            m_log.Debug(">>");

            m_parms = parms;
            ParmDictionary reply = new ParmDictionary();
            string queryString = parms.GetString("queryString");
            string apiVersion = parms.GetString("apiVersion");
            string threatConnectUrl = parms.GetString("ThreatConnectFQDN");

            try
            {
                // The whole ThreatConnectFQDN value is the request address. A null or malformed
                // value makes WebRequest.Create throw, and the catch below turns that into the
                // common failure error.
                HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(threatConnectUrl);
                httpReq.Method = "POST";
                httpReq.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                // The query string and API version are URL encoded, so a value holding '&' or '='
                // stays inside its own form field.
                byte[] data = System.Text.Encoding.UTF8.GetBytes(string.Format("querystring={0}&apiversion={1}", HttpUtility.UrlEncode(queryString), HttpUtility.UrlEncode(apiVersion)));
                // ContentLength must be set before GetRequestStream is opened, and it must equal
                // the byte count of the encoded form body.
                httpReq.ContentLength = data.Length;

                using (Stream stream = httpReq.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                // GetResponse throws a WebException for error status codes, so only a successful
                // answer reaches the header check.
                using (HttpWebResponse strm = (HttpWebResponse)httpReq.GetResponse())
                {
                    string threatConnectResultUrl = strm.Headers["content-location"];

                    if (!string.IsNullOrEmpty(threatConnectResultUrl))
                    {
                        m_log.Debug(string.Format("[content-location][{0}]", threatConnectResultUrl));
                        reply.SetString("ThreatConnectReportUrl", threatConnectResultUrl);
                    }
                    else
                    {
                        // This error is raised inside the try, so the catch below wraps it again;
                        // callers see the "query ... failed" message with this error as its inner
                        // exception.
                        throw new BaseApiError(CMEFErrorCode.SYS_E_COMMON, "threat connect report url is empty.");
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure leaves as SYS_E_COMMON with the server address in the message,
                // including network errors and the empty-header case.
                throw new BaseApiError(CMEFErrorCode.SYS_E_COMMON, string.Format("query threat connect server [{0}] failed.", threatConnectUrl), e);
            }

            m_log.Debug("<<");
            return reply;
        }

        public override AWebConnector PreSendRequest(string httpMethod, TMCMServerEntity serverEntity, ParmDictionary parms, JObject reqJsonObj, HttpContext currentHttpContext = null, int contentId = -1)
        {
            m_log.Debug(">>");
            // Nothing is built on the connector here; the factory's default connector is returned
            // unchanged.
            AWebConnector connector = WebConnectorFactory.CreateDefaultWebConnector(null);
            m_log.Debug("<<");
            return connector;
        }

        public override async Task<bool> SendRequestAsync(AWebConnector connector)
        {
            m_log.Debug(">>");
            return await connector.SendRequestAsync();
        }

        public override void PostSendRequest(ParmDictionary parms, List<AWebConnector> connectors, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            m_log.Debug(">>");

            // The lists are empty because Send handles the single request itself and leaves
            // nothing to collect.
            successResponses = new List<ParmDictionary>();
            errorResponses = new List<ParmDictionary>();

            m_log.Debug("<<");
        }
    }
}
