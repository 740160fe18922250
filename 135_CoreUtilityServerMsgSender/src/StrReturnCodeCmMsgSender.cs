/*
 * Sends one CM-style request to every target server in parallel, waits for replies within a
 * configured timeout, and splits them into success and error lists by the return code in each
 * reply body. Send checks the method name and server list. SendMessage then builds a connector per
 * server through PreSendRequest and starts it with SendRequestAsync on a background task, without
 * waiting for replies. PostSendRequest blocks on the base class's m_allDone event, with
 * TimeoutCallback registered against m_defaultTimeout, and CollectWebResponses sorts each
 * connector by status and return code. Failure bodies become error entries carrying the code and
 * message found at Meta.ErrorCode and Meta.ErrorMsg.
 */
using Core.Common.CommonDefinition.CommandSetting;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json.Linq;
using Core.Utility.BaseUtil.WebConnector;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Response;
using Core.Common.CommonDefinition.Extensions;
using Core.Common.CommonDefinition.Log;
using System.Web;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.ServerMsgSender
{
    public class StrReturnCodeCmMsgSender : Interface.AServerMsgSender
    {
        private const string CATEGORY = "/Utility/ServerMsgSender/StrReturnCodeCmMsgSender/";
        private const string KEY = "Timeout";
        private readonly ICookieUtil m_cookieUtil = CommandUtilFactory.CreateCookieUtil();
        private readonly IRequestUtil m_requestUtil = CommandUtilFactory.CreateRequestUtil();
        private readonly IConfigUtil m_configUtil = CommandUtilFactory.CreateConfigUtil();
        private static readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// Reads the timeout in milliseconds from configuration under CATEGORY and KEY, defaulting
        /// to DEFAULT_TIMEOUT_MILLISECOND; a non-numeric configured value makes Convert.ToInt32
        /// throw, so construction fails.
        /// </summary>
        public StrReturnCodeCmMsgSender()
        {
            m_defaultTimeout = Convert.ToInt32(m_configUtil.GetDefaultConfig(CATEGORY, KEY, Convert.ToString(DEFAULT_TIMEOUT_MILLISECOND)));
        }
        #region Functions
        public override ParmDictionary Send(ParmDictionary parms)
        {
            m_log.Debug(">>");
            m_parms = parms;
            List<ParmDictionary> successResponses = null, errorResponses;

            var result = new ParmDictionary();
            try
            {
                string httpApiMethod = parms.GetString(ParmCommon.HttpApiMethod);

                if (string.IsNullOrEmpty(httpApiMethod))
                {
                    m_log.Error("<< Payload.httpApiMethod undefined!");
                    throw new BaseApiError(CMEFErrorCode.UnExpectedError, "Payload.httpApiMethod undefined!");
                }

                List<TMCMServerEntity> servers = parms.GetTMCMServerEntityList(ParmCommon.Servers);
                // Sets the base class's m_maxCount to the number of target servers before any
                // request is started.
                m_maxCount = servers.Count;

                if (m_maxCount > 0)
                {
                    SendMessage(httpApiMethod, servers, parms, out successResponses, out errorResponses);
                }
                else
                {
                    m_log.Error("<< Invalid Parms - There are no alive servers / There are no target servers");
                    throw new BaseApiError(CMEFErrorCode.CMEF_SERVERS_IS_EMPTY, "There are no alive servers / There are no target servers");
                }

                result.SetParmDictionaryList(ParmCommon.Response, successResponses)
                      .SetParmDictionaryList(ParmCommon.ErrorResponse, errorResponses)
                      .SetString(ParmCommon.HttpApiMethod, httpApiMethod)
                      .SetBool(ParmCommon.IsStreamingQuery, false)
                      .SetBool(ParmCommon.IsCmResp, true);
            }
            catch (BaseApiError)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.UnExpectedError, "Cannot connect to servers", e);
            }

            m_log.Debug($"<< result={result.ToString()}");
            return result;
        }

        public override AWebConnector PreSendRequest(string httpMethod, TMCMServerEntity serverEntity, ParmDictionary parms, JObject reqJsonObj, HttpContext currentHttpContext = null, int contentId = -1)
        {
            m_log.Debug(">>");

            // The target path comes from the request's Url property, and the query-string content
            // is built from the whole request object.
            string url = (string)reqJsonObj["Url"];
            string contents = GetQueryStrContentByRequest(reqJsonObj);
            // The address is derived from the server's protocol, host and port together with the
            // path, the method and the generic content, so it is fixed before the IOCBackend
            // content replacement below.
            string ipAddress = m_helper.GetCmServerAddress(serverEntity.Protocol, serverEntity.Host, serverEntity.Port, url, httpMethod, contents);
            CookieContainer cookieContainer = m_cookieUtil.GetCookieContainer(ipAddress, currentHttpContext);
            m_log.Debug($"CookieContainer={cookieContainer.ToString()}");
            string contentType = GetContentType(httpMethod, url);

            // POST requests whose path contains IOCBackend (case-sensitive) get their content from
            // the IOCBackend-specific builder; GetContentType already gave them application/json.
            if (url.Contains("IOCBackend") && httpMethod.ToUpper() == "POST")
            {
                contents = GetQueryStrContentByRequestForIOCBackend(reqJsonObj);
            }

            m_log.Debug($"[ipAddress]={ipAddress};[serverId]={serverEntity.ServerID}");

            // SendMessage passes the same parms object for every server, so these keys are
            // overwritten on each call and hold the last server's values after the loop; this
            // dictionary then also reaches PostSendRequest.
            parms.SetString(ParmCommon.URL, url)
                 .SetString(ParmCommon.IpAddress, ipAddress)
                 .SetString(ParmCommon.Content, contents)
                 .SetInt(ParmCommon.TimeOut, m_defaultTimeout)
                 .SetString(ParmCommon.HttpMethod, httpMethod)
                 .SetString(ParmCommon.ContentType, contentType)
                 .SetTMCMServerEntity(ParmCommon.ServerEntity, serverEntity);

            AWebConnector connector = WebConnectorFactory.CreateDefaultWebConnector(null);

            // The connector reports back through WebResponseCallback and the two builders given
            // here; BuildErrorJsonResponse is this class's override.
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

            var t = await connector.SendRequestAsync();

            return t;
        }

        public override void PostSendRequest(ParmDictionary parms, List<AWebConnector> connectors, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            m_log.Debug(">>");

            // The callback runs once, with the connectors as its state, either when m_allDone is
            // signalled or when m_defaultTimeout milliseconds pass first. WaitOne has no timeout
            // of its own, so this thread resumes only once m_allDone is set.
            m_waitHandle = ThreadPool.RegisterWaitForSingleObject(m_allDone, TimeoutCallback, connectors, m_defaultTimeout, true);

            m_allDone.WaitOne();

            // Removes the registration so the thread pool stops tracking m_allDone for this call.
            m_waitHandle.Unregister(null);

            m_log.Debug("Finish ...");

            CollectWebResponses(parms, connectors, out successResponses, out errorResponses);
        }
        #endregion
        #region Utilities
        public void SendMessage(string httpMethod, List<TMCMServerEntity> servers, ParmDictionary parms, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            var connectors = new List<AWebConnector>();
            AWebConnector connector = null;
            JObject request = parms.GetJObject(ParmCommon.Request);
            // Captured here because HttpContext.Current is tied to the request thread and would be
            // null inside Task.Run.
            HttpContext currentHttpContext = HttpContext.Current;

            Task task = Task.Run(() =>
            {
                try
                {
                    // create and send outbound AsyncRequest
                    foreach (var serverEntity in servers)
                    {
                        // Each call gets a new JObject built from request rather than request
                        // itself; a server whose PreSendRequest returns null is left out of
                        // connectors.
                        if (null != (connector = PreSendRequest(httpMethod, serverEntity, parms, new JObject(request), currentHttpContext)))
                        {
                            connectors.Add(connector);
                            // Wait(0) returns at once, so the send is started and left running;
                            // replies are gathered later by PostSendRequest.
                            SendRequestAsync(connector).Wait(0);
                        }
                    }

                    // Send has already rejected an empty server list, so this is reached only when
                    // no connector was created.
                    if (connectors.Count <= 0)
                    {
                        m_log.Error("<< There are no target servers");
                        throw new BaseApiError(CMEFErrorCode.CMEF_SERVERS_IS_EMPTY, "There are no target servers");
                    }
                }
                catch (BaseApiError)
                {
                    throw;
                }
                catch (Exception e)
                {
                    m_log.Error($"<< Exception={e.Message}");
                    throw new BaseApiError(CMEFErrorCode.UnExpectedError, "Send Message Failed", e);
                }
            });

            // Waiting here lasts until every request is started;
            // exceptions thrown in the task surface through this wait.
            m_log.TryCatchLogThrow(() => { return task.Wait(Timeout.Infinite); });

            // Runs only after the task above has finished starting every request, so connectors is
            // complete by then.
            PostSendRequest(parms, connectors, out successResponses, out errorResponses);
        }

        /// <summary>
        /// Returns application/json for any GET, and for any path containing IOCBackend whatever
        /// the method; everything else is form-encoded. Example: a POST to a path containing
        /// IOCBackend gets JSON, while a POST to any other path gets form encoding.
        /// </summary>
        protected string GetContentType(string httpApiMethod, string url)
        {
            if (httpApiMethod.ToUpper() == "GET" || url.Contains("IOCBackend"))
            {
                return "application/json";
            }
            return "application/x-www-form-urlencoded";
        }

        protected string GetQueryStrContentByRequest(JObject reqJsonObj)
        {
            return m_requestUtil.GetQueryStrRequestData(reqJsonObj);
        }

        protected string GetQueryStrContentByRequestForIOCBackend(JObject reqJsonObj)
        {
            return m_requestUtil.GetQueryStrRequestDataForIOCBackend(reqJsonObj);
        }

        /// <summary>
        /// A connector counts as a success only when its status is DONE and the helper accepts its
        /// return code. For the rest, a response equal to an empty JSON object is dropped from both
        /// lists. A DONE reply with a failing code is wrapped by BuildPluginErrorResponse, while a
        /// connector in any other status keeps its Response as it stands.
        /// </summary>
        protected override void CollectWebResponses(ParmDictionary parms, List<AWebConnector> connectors, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            m_log.Debug(">>");

            var nonResponseObj = new JObject();

            successResponses = new List<ParmDictionary>();
            errorResponses = new List<ParmDictionary>();

            foreach (var c in connectors)
            {
                if (c.Status == ConnectorStatus.DONE && m_helper.IsSuccessStrReturnCodeCmResponseContent(c.Response))
                {
                    // 成功回應
                    successResponses.Add(new ParmDictionary().SetJObject(ParmCommon.Response, c.Response)
                                                                      .SetString(ParmCommon.ServerGuid, c.ServerId)
                                                                      .SetString(ParmCommon.ServerDisplayName, c.ServerDisplayName)
                                                                      .SetBool(ParmCommon.IsCmResp, true));
                }
                else
                {
                    // 失敗或OFFLINE回應
                    if (!JToken.DeepEquals(c.Response, nonResponseObj)) // deserialization succeed
                    {
                        var errorRespContent = c.Status == ConnectorStatus.DONE ? BuildPluginErrorResponse(c.Response, c.ServerDisplayName, c.ServerId) : c.Response;

                        errorResponses.Add(new ParmDictionary().SetJObject(ParmCommon.Response, errorRespContent)
                                                                .SetString(ParmCommon.ServerGuid, c.ServerId)
                                                                .SetString(ParmCommon.ServerDisplayName, c.ServerDisplayName)
                                                                .SetBool(ParmCommon.IsCmResp, true));
                    }
                }
            }
        }
        /// <summary>
        /// Used for replies that arrived but carry a failing return code, so httpCode is fixed at
        /// 200. The code and message come from Meta.ErrorCode and Meta.ErrorMsg in the body, which
        /// is kept as content.
        /// </summary>
        protected override JObject BuildPluginErrorResponse(JObject resp, string serverName, string serverTuid)
        {
            var serverResp = new ErrorServerResponseContent() { httpCode = (int)HttpStatusCode.OK, serverName = serverName, serverGuid = serverTuid };

            int retCode;
            string retMessage;
            m_helper.GetCmErrorCodeFromResponse(resp, "Meta.ErrorCode", "Meta.ErrorMsg", out retCode, out retMessage);

            serverResp.statusCode = retCode;
            serverResp.codeType = (int)EResponseErrCodeType.CmReturnCode;
            serverResp.message = retMessage;
            serverResp.content = resp;

            var errorObj = JObject.FromObject(serverResp);

            m_log.Debug($"<< [errorObj]={errorObj.ToString(Newtonsoft.Json.Formatting.None)}");
            return errorObj;
        }
        /// <summary>
        /// Used when the request itself fails: httpCode is the real HTTP status, and the code and
        /// message are looked up in the body if it parses as JSON.
        /// </summary>
        public override JObject BuildErrorJsonResponse(string content, string serverName, string serverTuid, HttpStatusCode status, string msg = "")
        {
            m_log.Debug(">>");

            var respObj = new JObject();

            if (!m_helper.TryParseJObject(content, ref respObj))
            {
                // An unparseable body becomes an empty object, so the code lookup runs on {} and
                // the original text is not kept in content.
                respObj = JObject.Parse("{}");
            }

            var serverResp = new ErrorServerResponseContent()
            {
                httpCode = (int)status,
                serverName = serverName,
            };

            int retCode;
            string retMessage;
            m_helper.GetCmErrorCodeFromResponse(respObj, "Meta.ErrorCode", "Meta.ErrorMsg", out retCode, out retMessage);

            serverResp.statusCode = retCode;
            serverResp.codeType = (int)EResponseErrCodeType.CmReturnCode;
            serverResp.message = retMessage;
            serverResp.content = respObj;

            var ret = JObject.FromObject(serverResp);

            m_log.Debug($"<< [response]={ret.ToString(Newtonsoft.Json.Formatting.None)}");
            return ret;
        }
        #endregion
    }
}
