/*
 * Sends a single HTTP request to a managed server and delivers the reply to a registered callback,
 * either as JSON or as a JSON error built by a caller-supplied delegate. BuildRequest reads the
 * settings from a ParmDictionary, registers the callback and error builders, creates the request,
 * attaches SSO cookies and writes the body. SendRequestAsync then performs the call once, moving
 * Status from INIT to RUNNING and then to SUCCESS or FAILED. Dispose settles any unfinished state
 * and aborts the request. Status and the response are passed by ref to the callback, so it can
 * read and change both.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Timers;
using System.Threading.Tasks;
using System.Net.NetworkInformation;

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
    public class WebConnector : AWebConnector
    {
        #region const variable
        private static readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        #endregion

        #region Public Property
        /// <summary>
        /// Set only through RegisterWebCallback. It is invoked after a response is read, after a
        /// WebException, and by SendRequestToOfflineServer.
        /// </summary>
        public    WebCallback           HttpWebCallback         { get; private set; }
        public    BuildErrorJsonResponseFunc
                                        BuildErrorJsonRespFunc  { get; private set; }
        public    BuildOfflineJsonResponseFunc  
                                        BuildOfflineJsonRespFunc{ get; private set; }
        /// <summary>
        /// Typed as WebRequest but created as HttpWebRequest in BuildRequest. It is null before
        /// BuildRequest, when IsRequest2Server is false, and after Dispose.
        /// </summary>
        public    WebRequest            HttpWebRequest          { get; private set; }
        #endregion

        /// <summary>
        /// Each connector asks the factory for a helper at construction. If a shared helper has
        /// been set through WebConnectorHelperFactory, that one is used; otherwise a new
        /// WebConnectorHelper is created.
        /// </summary>
        protected IWebConnectorHelper   WebConnectorHelper      { get; set; } = WebConnectorHelperFactory.CreateDefaultWebConnectorHelper(null);

        public WebConnector()
        {
        }

        #region Protected/Private Function

        /// <summary>
        /// Writes the body only for application/json; other content types are ignored here. A
        /// WebException while opening the request stream does not throw. Instead the connector is
        /// marked FAILED, the error reply is built, and the callback is invoked at once. Because
        /// Status is then no longer INIT, a later SendRequestAsync sends nothing. Any other
        /// exception becomes a BaseApiError.
        /// </summary>
        private void FillRequestContent(string payload, string contentType)
        {
            try
            {
                if (contentType == "application/json")
                {
                    using (var streamWriter = new StreamWriter(HttpWebRequest.GetRequestStream()))
                    {
                        streamWriter.Write(payload);
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                }
            }
            catch (WebException we)
            {
                Status = ConnectorStatus.FAILED;
                BuildErrorResponse(we);
                HttpWebCallback(ref m_status, ServerDisplayName, ServerEntity.ServerID, ref m_jResp);
                m_log.Warn(string.Format("<< WebException={0}, [response]={1}" , 
                                                                we.Message, 
                                                                Response.ToString(Newtonsoft.Json.Formatting.None))); 
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.GENERAL_ERROR, 
                                        "Cannot Insert content to the request", e);
            }
        }

        /// <summary>
        /// Parses the body as a JSON object, stores it in Response, marks SUCCESS, and returns the
        /// same response object it was given. A body that is not a JSON object, such as an array or
        /// plain text, fails in JObject.Parse. That failure surfaces as a BaseApiError and leaves
        /// Status at its previous value.
        /// </summary>
        public WebResponse ReadResponseContent(HttpWebResponse webResponse)
        {
            m_log.Debug(">>");
            string responseContent = "{}";

            try
            {
                responseContent = ReadResponseStream(webResponse);
                Response        = JObject.Parse(responseContent);
                m_log.Info(string.Format(" [m_serverId]={0}; [Response]={1}"  , 
                                                        ServerEntity.ServerID, 
                                                        Response.ToString(Newtonsoft.Json.Formatting.None)));

                Status = ConnectorStatus.SUCCESS;
            }
            catch (WebException we)
            {
                Status = ConnectorStatus.FAILED;
                // Only a WebException thrown while reading carries a server reply. Its response,
                // if there is one, becomes the error JSON.
                BuildErrorResponse(we.Response);
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.GENERAL_ERROR, 
                                        "Cannot get response content", e);
            }
            return webResponse;
        }

        /// <summary>
        /// Reads the whole stream. The debug log strips CRLF pairs, but the returned text keeps
        /// them.
        /// </summary>
        private string ReadResponseStream(HttpWebResponse webResponse)
        {
            string responseContent = "{}";

            using (var sr = new StreamReader(webResponse.GetResponseStream()))
            {
                responseContent = sr.ReadToEnd();
                m_log.Debug(string.Format(" ResponseStream={0}", responseContent.Replace("\r\n", string.Empty)));
            }

            return responseContent;
        }

        /// <summary>
        /// The error reply of a failed send: the server's error response, or, when there is no
        /// HTTP response at all (DNS or connect failure), an empty error body reported as 404 with
        /// the exception message.
        /// </summary>
        private void BuildErrorResponse(WebException we)
        {
            if (null != we.Response)
            {
                BuildErrorResponse(we.Response);
            }
            else
            {
                Response = BuildErrorJsonRespFunc("{}", 
                                                  ServerEntity.DisplayName, 
                                                  ServerEntity.ServerID, 
                                                  HttpStatusCode.NotFound, 
                                                  we.Message);
            }
        }

        /// <summary>
        /// A null response leaves Response unchanged. Otherwise the error body and the server's
        /// HTTP status code go to the registered error builder with an empty message.
        /// BuildErrorJsonRespFunc must therefore be registered before any failure is handled.
        /// </summary>
        private void BuildErrorResponse(WebResponse resp)
        {
            if (null != resp)
            {
                HttpWebResponse webResponse = (HttpWebResponse)resp;
                string responseError         = ReadResponseStream(webResponse);
                Response = BuildErrorJsonRespFunc(responseError, 
                                                  ServerEntity.DisplayName, 
                                                  ServerEntity.ServerID, 
                                                  webResponse.StatusCode, 
                                                  string.Empty);  
                m_log.Debug(string.Format("<< [status]={0};[response]={1}"  , 
                                                        webResponse.StatusCode, 
                                                        Response.ToString(Newtonsoft.Json.Formatting.None)));  
            }
        }
        #endregion
        #region Virtual Function
        /// <summary>
        /// If the request never reached SUCCESS or FAILED, Response becomes a 408 Request timeout
        /// error when isTimeOut is true, or an empty object otherwise. Finished results are left as
        /// they are. The request, if any, is then aborted and set to null.
        /// </summary>
        public override void Dispose(bool isTimeOut)
        {
            m_log.Debug(string.Format(">> [serverId]={0};[status]={1}", ServerEntity.ServerID, Status));
            if (!Status.Equals(ConnectorStatus.SUCCESS) && !Status.Equals(ConnectorStatus.FAILED))
            {
                if (isTimeOut)
                {
                    Response = BuildErrorJsonRespFunc("{}", 
                                                      ServerEntity.DisplayName, 
                                                      ServerEntity.ServerID, 
                                                      HttpStatusCode.RequestTimeout, 
                                                      "Request timeout.");
                }
                else
                {
                    Response = new JObject();
                }
            }

            if (null != HttpWebRequest)
            {
                HttpWebRequest.Abort();
                HttpWebRequest = null;
            }
            m_log.Debug(string.Format("<< [serverId]={0};[status]={1};[response]={2}", 
                                                        ServerEntity.ServerID, 
                                                        Status, 
                                                        Response.ToString(Newtonsoft.Json.Formatting.None)));
        }
        #endregion
        
        #region Public Function
        /// <summary>
        /// A collection of Name/Value that are defined as follows
        /// 
        /// Key                         Type
        /// --------------------        ---------
        /// URL                         string
        /// IpAddress                   string
        /// Content                     string
        /// ContentType                 string
        /// HttpMethod                  string
        /// TimeOut                     int
        /// ServerEntity                ServerEntity 
        /// </summary>
        public override bool BuildRequest(ParmDictionary parms, 
                                          WebCallback callback = null, 
                                          BuildErrorJsonResponseFunc func = null, 
                                          BuildOfflineJsonResponseFunc offlineFunc = null, 
                                          CookieContainer cookieContainer = null)
        {
            m_log.Debug(">>");
            // initialResult accumulates with &&, so once a step returns false, every later
            // Register call and SetSSOCookie is skipped. For example, a null callback leaves the
            // error and offline builders unregistered and no cookies attached. In that case the
            // method returns false without throwing.
            bool initialResult = true;

            try
            {
                // If the entity comes back null, reading its ServerID in the log line below
                // throws, and the error is wrapped as a GENERAL_ERROR BaseApiError.
                ServerEntity    = parms.GetTMCMServerEntity("ServerEntity");
                Url             = parms.GetString("URL");
                IpAddress       = parms.GetString("IpAddress");
                string content  = parms.GetString("Content");
                int timeout     = parms.GetInt("TimeOut");
                m_log.Info(string.Format("[url]={0};[ipAddress]={1};[timeout]={2};[serverId]={3}", 
                                                                                    Url,
                                                                                    IpAddress,
                                                                                    timeout, 
                                                                                    ServerEntity.ServerID));

                Uri uriResult;
                // The request target is IpAddress, not URL, so IpAddress must be an absolute http
                // or https address. In this method URL is only stored and logged.
                if (!WebConnectorHelper.IsValidURI(IpAddress, out uriResult))
                {
                    m_log.Error(string.Format("<< Cannot Connect to Server - Invalid URI ({0})", IpAddress));
                    throw new BaseApiError(CMEFErrorCode.INVALID_URI, 
                                                string.Format("Cannot Connect to Server - Invalid URI ({0})", IpAddress) );                    
                }
                initialResult = initialResult && RegisterWebCallback(callback);
                initialResult = initialResult && RegisterBuildErrorJsonResponseFunc(func);
                initialResult = initialResult && RegisterBuildOfflineJsonResponseFunc(offlineFunc);
                bool isRequest2Server = true;
                // Defaults to true. With false, no request object is created, and only the
                // settings and delegates are kept.
                if (parms.ContainsKey("IsRequest2Server"))
                {
                    isRequest2Server = parms.GetBool("IsRequest2Server");
                }

                m_log.Debug(string.Format("5 [isRequest2Server={0}]", isRequest2Server));
                if (isRequest2Server)
                {
                    // WebRequest.Create returns an HttpWebRequest for the http and https schemes
                    // already checked above, so the cast holds.
                    HttpWebRequest                  = (HttpWebRequest)WebRequest.Create(IpAddress);
                    HttpWebRequest.ContentType      = parms.GetString("ContentType");
                    HttpWebRequest.Method           = parms.GetString("HttpMethod");
                    m_log.Info(string.Format("[contentType]={0};[method]={1};[uriResult]={2}", 
                                                HttpWebRequest.ContentType, 
                                                HttpWebRequest.Method, 
                                                uriResult) );

                    initialResult = initialResult && SetSSOCookie(uriResult, cookieContainer);

                    // A body is written only when content is non-empty and the method is not GET.
                    // The content type is matched exactly, so a value such as application/json
                    // with a charset suffix falls to the default case and no body is sent.
                    if (!string.IsNullOrEmpty(content) && !WebConnectorHelper.IsGetMethod(HttpWebRequest.Method))
                    {
                        switch (HttpWebRequest.ContentType)
                        {
                            case "application/json":
                                FillRequestContent( content, HttpWebRequest.ContentType );
                                break;
                            case "application/x-www-form-urlencoded":
                                AddXWwwFormUrlencodedPostData( content );
                                break;
                            default: break;
                        }
                    }
                    // Assigns the process-wide certificate check on ServicePointManager, so it
                    // applies to every later HTTPS request in the application, not only this one.
                    // A certificate is accepted only when there are no SSL policy errors.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = 
                                                    delegate(object sender, 
                                                             System.Security.Cryptography.X509Certificates.X509Certificate certificate, 
                                                             System.Security.Cryptography.X509Certificates.X509Chain chain, 
                                                             System.Net.Security.SslPolicyErrors sslPolicyErrors) 
                                                    { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; }; 
                }

                IsInit = initialResult;
            }
            catch (BaseApiError)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.GENERAL_ERROR, 
                                        "Cannot initialize a server connector", e);
            }
            return IsInit;
        }

        /// <summary>
        /// Sends only when BuildRequest succeeded, a callback is registered, and Status is still
        /// INIT. Otherwise it does nothing and still returns true. The callback runs after the
        /// response is read, or after a WebException, with Status and Response already set.
        /// </summary>
        public override async Task<bool> SendRequestAsync()
        {
            m_log.Debug(">>");
            try
            {
                if (IsInit && null != HttpWebCallback && Status.Equals(ConnectorStatus.INIT))
                {
                    Status = ConnectorStatus.RUNNING;

                    // GetResponseAsync throws WebException for non-success HTTP status codes. This
                    // is how server errors reach the catch below along with their response body.
                    using (HttpWebResponse resp = (HttpWebResponse)await HttpWebRequest.GetResponseAsync())
                    {
                        ReadResponseContent(resp);
                        HttpWebCallback(ref m_status, 
                                        ServerEntity.DisplayName, 
                                        ServerEntity.ServerID, 
                                        ref m_jResp);
                    }
                }
            }
            catch (WebException we)
            {
                Status = ConnectorStatus.FAILED;
                BuildErrorResponse(we);
                HttpWebCallback(ref m_status, 
                                ServerEntity.DisplayName, 
                                ServerEntity.ServerID, 
                                ref m_jResp);
            }
            catch (BaseApiError)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.GENERAL_ERROR, 
                                        "Cannot send requests to the server", e);
            }
            return true;
        }

        /// <summary>
        /// Marks FAILED, builds the reply with the offline builder, and passes it to the callback
        /// without contacting the server. Both delegates must already be registered.
        /// </summary>
        public override void SendRequestToOfflineServer(JObject errorResponse, string content, HttpStatusCode status, string msg = "")
        {
            m_log.Debug(">>");
            Status = ConnectorStatus.FAILED;
            Response = BuildOfflineJsonRespFunc(errorResponse, 
                                                content, 
                                                ServerDisplayName, 
                                                ServerId, 
                                                status, 
                                                msg);
            HttpWebCallback(ref m_status, 
                            ServerDisplayName, 
                            ServerId, 
                            ref m_jResp);
            m_log.Debug("<<");
        }

        /// <summary>
        /// A null callback is rejected and leaves any earlier registration in place. The same holds
        /// for the two builder registrations below.
        /// </summary>
        public bool RegisterWebCallback(WebCallback callback)
        {
            if (null != callback)
            {
                HttpWebCallback = callback;
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool RegisterBuildErrorJsonResponseFunc(BuildErrorJsonResponseFunc func)
        {
            if (null != func)
            {
                BuildErrorJsonRespFunc = func;
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool RegisterBuildOfflineJsonResponseFunc(BuildOfflineJsonResponseFunc func)
        {
            if (null != func)
            {
                BuildOfflineJsonRespFunc = func;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the request's cookie container with one built from the server entity's SSO
        /// cookie object: one cookie per property, plus session_expired=no. It then copies any
        /// cookies the caller's container holds for the same URI. Each property value is cast to
        /// string, so a nested object or array in the SSO cookie makes the cast throw. Throws
        /// LACK_SSO_COOKIE when the entity has no SSO cookie object. If there is no HttpWebRequest,
        /// it does nothing and still returns true.
        /// </summary>
        public bool SetSSOCookie(Uri uri, CookieContainer cookieContainer)
        {
            HttpWebRequest httpReq = HttpWebRequest as HttpWebRequest;

            if (null != httpReq)
            {
                if (ServerEntity.SSO != null && ServerEntity.SSO.SSOCookie != null && ServerEntity.SSO.SSOCookie is JObject)
                {
                    JObject cookieContent = (JObject)ServerEntity.SSO.SSOCookie;
                    CookieContainer cookies = new CookieContainer();

                    foreach (var cookie in cookieContent)
                    {
                        cookies.Add(uri, new Cookie(cookie.Key, (string)cookie.Value));
                    }

                    //- Disable session timeout
                    cookies.Add(uri, new System.Net.Cookie("session_expired", "no"));

                    httpReq.CookieContainer = cookies;

                    if (cookieContainer != null)
                    {
                        var cc = cookieContainer.GetCookies(uri);
                        httpReq.CookieContainer.Add(cc);
                        m_log.Debug(string.Format("Add cookie. Number of CookieCollection: {0}", cc.Count));
                    }
                }
                else
                {
                    m_log.Error("<< Cannot get SSO cookie from server entity instance");
                    throw new BaseApiError(CMEFErrorCode.LACK_SSO_COOKIE, 
                                            "Cannot make request - Lack required session cookie");
                }
            }
            return true;
        }

        /// <summary>
        /// Encodes the form data as ASCII, so any non-ASCII character is sent as a question mark.
        /// Nothing is written for an empty body or before a request exists.
        /// </summary>
        protected void AddXWwwFormUrlencodedPostData(string postData)
        {
            if (HttpWebRequest != null && !String.IsNullOrEmpty(postData))
            {
                byte[] data = System.Text.Encoding.ASCII.GetBytes(postData);

                using (var stream = HttpWebRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
        }
        #endregion
    }
}
