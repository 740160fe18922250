/*
 * Fans one request out to every server in the Servers list and gathers their replies into success
 * and error lists. Send checks the HTTP method and the server count. SendMessage then runs a
 * worker task: for each server, PreSendRequest writes the address, content, timeout and content
 * type into the shared parameters and builds a connector, and SendRequestAsync starts it without
 * waiting. PostSendRequest then blocks on the m_allDone event with the configured timeout
 * registered against it, and CollectWebResponses sorts each connector's reply.
 * BuildErrorJsonResponse and BuildPluginErrorResponse put failed replies into one common error
 * object layout.
 */
using Core.Common.CommonDefinition.CommandSetting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

using Newtonsoft.Json.Linq;
using log4net;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

using Core.Common.CommonDefinition.Extensions;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Response;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.ServerMsgSender.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.BaseUtil.WebConnector;

namespace Core.Utility.ServerMsgSender
{
    public class TraditionalCmMsgSender : AServerMsgSender
    {
        private static readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// The helpers are created once per instance from the factory; the cookie util supplies a
        /// cookie container per server address in PreSendRequest.
        /// </summary>
        private readonly ICookieUtil m_cookieUtil = CommandUtilFactory.CreateCookieUtil();

        private readonly IRequestUtil m_requestUtil = CommandUtilFactory.CreateRequestUtil();

        private readonly IConfigUtil m_configUtil = CommandUtilFactory.CreateConfigUtil();

        /// <summary>
        /// Config section and key for the per-request timeout read in the constructor.
        /// </summary>
        private const string CATEGORY = "/Utility/ServerMsgSender/TraditionalCmMsgSender/";

        private const string KEY = "Timeout";

        public TraditionalCmMsgSender()
        {
            // Reads the timeout in milliseconds, with the base class default passed as the
            // fallback value; a non-numeric setting makes Convert.ToInt32 throw during
            // construction.
            m_defaultTimeout = Convert.ToInt32(m_configUtil.GetDefaultConfig(TraditionalCmMsgSender.CATEGORY, TraditionalCmMsgSender.KEY,
                    Convert.ToString(AServerMsgSender.DEFAULT_TIMEOUT_MILLISECOND)));
        }

        public override ParmDictionary Send(ParmDictionary parms)
        {
            m_log.Debug(">>");
            m_parms = parms;

            List<ParmDictionary> successResponses, errorResponses;
            ParmDictionary reply = new ParmDictionary();

            try
            {
                string httpMethod = parms.GetString("HttpApiMethod");
                // A missing or empty HttpApiMethod is rejected before any server is contacted.
                if (String.IsNullOrEmpty(httpMethod))
                {
                    m_log.Error("<< Payload.httpApiMethod undefined!");
                    throw new BaseApiError(CMEFErrorCode.API_E_INVALID_INPUT_PARM, "Payload.httpApiMethod undefined!");
                }
                var servers = parms.GetTMCMServerEntityList("Servers");
                // m_maxCount records how many servers are targeted; zero means there is nothing to
                // send and is reported as SYS_E_CALL_CM_FAILED.
                m_maxCount = servers.Count;

                /* Send message to CMs */
                if (m_maxCount > 0)
                {
                    SendMessage(httpMethod, servers, parms, out successResponses, out errorResponses);
                }
                else
                {
                    m_log.Error("<< Invalid Parms - There are no alive servers / There are no target servers");
                    throw new BaseApiError(CMEFErrorCode.SYS_E_CALL_CM_FAILED, "There are no alive servers / There are no target servers");
                }

                /* update reply to subsequent flow */
                reply.SetParmDictionaryList("Response", successResponses)
                    .SetParmDictionaryList("ErrorResponse", errorResponses)
                    .SetString("HttpApiMethod", httpMethod)
                    .SetBool("IsStreamingQuery", false)
                    .SetBool("IsCmResp", true);
            }
            catch (BaseApiError)
            {
                // A BaseApiError is rethrown unchanged to keep its error code; any other exception
                // becomes API_E_INVALID_INPUT_PARM.
                throw;
            }
            catch (Exception ex)
            {
                throw new BaseApiError(CMEFErrorCode.API_E_INVALID_INPUT_PARM, "Cannot connect to servers", ex);
            }

            m_log.Debug(String.Format("<< result={0}", reply.ToString()));
            return reply;
        }

        public override AWebConnector PreSendRequest(string httpMethod, TMCMServerEntity serverEntity, ParmDictionary parms, JObject reqJsonObj, HttpContext currentHttpContext = null, int contentId = -1)
        {
            m_log.Debug(">>");
            string url = (string)reqJsonObj["Url"];

            // Form-style content is built for every request first; the IOCBackend POST case below
            // replaces it.
            string content = GetQueryStrContentByRequest(reqJsonObj);
            // The address combines protocol, host, port and path, and it also keys the cookie
            // container, so cookies are kept per server address.
            string ipAddress = m_helper.GetCmServerAddress(serverEntity.Protocol, serverEntity.Host, serverEntity.Port, url, httpMethod, content);
            CookieContainer cookieContainer = m_cookieUtil.GetCookieContainer(ipAddress, currentHttpContext);
            m_log.Debug(String.Format("CookieContainer={0}", cookieContainer.ToString()));

            /* get content type */
            string contentType = GetContentType(httpMethod, url);

            // ToUpper makes the method check case-insensitive, so "post" also takes this branch.
            if (url.Contains("IOCBackend") && httpMethod.ToUpper() == "POST")
            {
                content = GetQueryStrContentByRequestForIOCBackend(reqJsonObj);
            }

            m_log.Debug(String.Format("[ipAddress]={0};[serverId]={1}", ipAddress, serverEntity.ServerID));

            // These keys are written into the same parms object for every server, overwriting the
            // previous server's values. BuildRequest is called right after, before the next
            // server's values replace them.
            parms.SetString("URL", url)
                .SetString("IpAddress", ipAddress)
                .SetString("Content", content)
                .SetInt("TimeOut", m_defaultTimeout)
                .SetString("HttpMethod", httpMethod)
                .SetString("ContentType", contentType)
                .SetTMCMServerEntity("ServerEntity", serverEntity);

            var connector = WebConnectorFactory.CreateDefaultWebConnector(null);
            // Hands the connector this class's callbacks, so a failed HTTP answer is shaped by
            // BuildErrorJsonResponse below.
            connector.BuildRequest(parms,
                new WebCallback(WebResponseCallback),
                new BuildErrorJsonResponseFunc(BuildErrorJsonResponse),
                new BuildOfflineJsonResponseFunc(BuildOfflineJsonResponse),
                cookieContainer);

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

            // Registers TimeoutCallback with the connectors as its state. Because executeOnlyOnce
            // is true, it runs at most once: when m_allDone is set or when m_defaultTimeout
            // milliseconds pass.
            m_waitHandle = ThreadPool.RegisterWaitForSingleObject(m_allDone, TimeoutCallback, connectors, m_defaultTimeout, true);
            // Blocks the calling thread until m_allDone is signalled; responses are collected only
            // after this returns.
            m_allDone.WaitOne();
            // Unregistering after the wait stops the registration from outliving this call.
            m_waitHandle.Unregister(null);
            m_log.Debug("Finish ...");
            CollectWebResponses(parms, connectors, out successResponses, out errorResponses);
        }

        public void SendMessage(string httpMethod, List<TMCMServerEntity> servers, ParmDictionary parms,
                                out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            List<AWebConnector> connectors = new List<AWebConnector>();
            AWebConnector connector = null;
            // The request JSON is read once; each server below gets its own copy through new
            // JObject(request), so no server's handling touches another's copy.
            var request = parms.GetJObject("Request");
            // HttpContext.Current is read here on the calling thread, because the body of Task.Run
            // runs on a pool thread and passes this captured value to PreSendRequest instead.
            var currentHttpContext = HttpContext.Current;

            var task = Task.Run(() =>
            {
                try
                {
                    TMCMServerEntity server;

                    /* send asynchronously to each server */
                    foreach (TMCMServerEntity entity in servers)
                    {
                        server = entity;
                        connector = PreSendRequest(httpMethod, server, parms, new JObject(request), currentHttpContext);
                        if (connector != null)
                        {
                            connectors.Add(connector);
                            // Wait(0) starts the send and returns at once without waiting for the
                            // reply; PostSendRequest does the waiting.
                            SendRequestAsync(connector).Wait(0);
                        }
                    }

                    // Reached only when every PreSendRequest call returned null, since Send
                    // already rejects an empty server list.
                    if (connectors.Count <= 0)
                    {
                        m_log.Error("<< There are no target servers");
                        throw new BaseApiError(CMEFErrorCode.SYS_E_CALL_CM_FAILED, "There are no target servers");
                    }
                }
                catch (BaseApiError)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    m_log.Error(String.Format("<< Exception={0}", ex.Message));
                    throw new BaseApiError(CMEFErrorCode.API_E_INVALID_INPUT_PARM, "Send Message Failed", ex);
                }
            });
            // This waits until every request is started; exceptions from the task (including
            // "no target servers") surface here.
            m_log.TryCatchLogThrow(() => task.Wait());

            /* Before Parse Response, Merge and Parse them */
            PostSendRequest(parms, connectors, out successResponses, out errorResponses);
        }

        protected string GetContentType(string httpApiMethod, string url)
        {
            // ToUpper makes the check case-insensitive; IOCBackend paths get JSON whatever the
            // method.
            if (httpApiMethod.ToUpper() == "GET" || url.Contains("IOCBackend"))
                return "application/json";
            else
                return "application/x-www-form-urlencoded";
        }

        /* Convert content attribute from request json to form fields so that CM can recognize it*/
        protected string GetQueryStrContentByRequest(JObject reqJsonObj)
        {
            return m_requestUtil.GetQueryStrRequestData(reqJsonObj);
        }

        protected string GetQueryStrContentByRequestForIOCBackend(JObject reqJsonObj)
        {
            return m_requestUtil.GetQueryStrRequestDataForIOCBackend(reqJsonObj);
        }

        /* Rewrite CollectWebResponses method, save all responses to ParmDictionary */
        protected override void CollectWebResponses(ParmDictionary parms, List<AWebConnector> connectors, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            m_log.Debug(">>");

            ParmDictionary eachResponse;
            // nullResponse is the empty object {}. Connectors whose response equals it have
            // nothing to report and are left out of both lists.
            JObject nullResponse = new JObject();

            successResponses = new List<ParmDictionary>();
            errorResponses = new List<ParmDictionary>();

            foreach (var connector in connectors)
            {
                /* construct response object */
                /* success response */
                if (connector.Status == ConnectorStatus.CONNECTOR_RESPONSED && m_helper.IsSuccessTraditionalCmResponseContent(connector.Response))
                {
                    eachResponse = (new ParmDictionary())
                        .SetJObject("Response", connector.Response)
                        .SetString("ServerGuid", connector.ServerId)
                        .SetString("ServerDisplayName", connector.ServerDisplayName)
                        .SetBool("IsCmResp", true);
                    successResponses.Add(eachResponse);
                }
                else if (!JToken.DeepEquals(connector.Response, nullResponse)) /* error response */
                {
                    // For a server that answered, the body is reshaped by
                    // BuildPluginErrorResponse; for any other status, the object already on the
                    // connector is used as it is.
                    JObject errObj = (connector.Status == ConnectorStatus.CONNECTOR_RESPONSED) ?
                                      BuildPluginErrorResponse(connector.Response, connector.ServerDisplayName, connector.ServerId) :
                                      connector.Response;
                    eachResponse = (new ParmDictionary())
                        .SetJObject("Response", errObj)
                        .SetString("ServerGuid", connector.ServerId)
                        .SetString("ServerDisplayName", connector.ServerDisplayName)
                        .SetBool("IsCmResp", true);
                    errorResponses.Add(eachResponse);
                }
            }
        }

        /// <summary>
        /// Wraps a reply that arrived but reported a failure. httpCode is fixed at 200 because the
        /// HTTP call itself worked, statusCode and message come from Meta.ErrorCode and
        /// Meta.ErrorMsg, and the original reply is nested under content.
        /// </summary>
        protected override JObject BuildPluginErrorResponse(JObject resp, string serverName, string serverTuid)
        {
            var content = new ErrorServerResponseContent()
            {
                httpCode = 200,
                serverName = serverName,
                serverGuid = serverTuid
            };

            // The helper fills both out parameters; -1 and the empty string are only initial
            // values.
            int cmStatusCode = -1;
            string cmMessage = "";
            m_helper.GetCmErrorCodeFromResponse(resp, "Meta.ErrorCode", "Meta.ErrorMsg", out cmStatusCode, out cmMessage);

            content.statusCode = cmStatusCode;
            content.codeType = (int)CMEFCodeType.SYSTEM;
            content.message = cmMessage;
            content.content = resp;

            var errorObj = JObject.FromObject(content);
            m_log.Debug(string.Format("<< [errorObj]={0}", errorObj.ToString(Newtonsoft.Json.Formatting.None)));
            return errorObj;
        }

        /// <summary>
        /// Called for failed HTTP answers. httpCode carries the real HTTP status, for example 500
        /// for a server error, alongside any Meta.ErrorCode and Meta.ErrorMsg found in the body.
        /// </summary>
        public override JObject BuildErrorJsonResponse(string content, string serverName, string serverTuid, HttpStatusCode status, string msg = "")
        {
            m_log.Debug(">>");
            JObject jsonContent = new JObject();
            // A body that is not a JSON object, such as an HTML error page, falls back to an empty
            // object, so the error object is still built.
            if (!m_helper.TryParseJObject(content, ref jsonContent))
            {
                jsonContent = JObject.Parse("{}");
            }
            var errContent = new ErrorServerResponseContent()
            {
                httpCode = (int)status,
                serverName = serverName
            };

            int cmStatusCode = -1;
            string cmMessage = "";
            m_helper.GetCmErrorCodeFromResponse(jsonContent, "Meta.ErrorCode", "Meta.ErrorMsg", out cmStatusCode, out cmMessage);

            errContent.statusCode = cmStatusCode;
            errContent.codeType = (int)CMEFCodeType.SYSTEM;
            errContent.message = cmMessage;
            errContent.content = jsonContent;

            var response = JObject.FromObject(errContent);
            m_log.Debug(string.Format("<< [response]={0}", response.ToString(Newtonsoft.Json.Formatting.None)));
            return response;
        }
    }
}
