/*
 * Posts an activation key, user name, entity GUIDs and command IDs as a form to the
 * DeployACWithCommandIDs endpoint on the local web server, and logs the reply. SendDeployCmd reads
 * the system configuration twice through the two GetWebServerConnectionInfo overloads: once for
 * the full base URL and once for the separate protocol, loopback address and port. It obtains a
 * web API session ID before it attaches the session and WGF items to the request. Any failure is
 * logged and rethrown to the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using AlmeZo.CALLEDOR.Web.Utilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using Microsoft.Win32;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule
{
    using log4net;

    /// <summary>
    /// To call web service running on Tomcat
    /// </summary>
    public class WebServiceClient
    {
        /// <summary>
        /// A single static logger serves every instance and the nested client class.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(typeof(WebServiceClient));

        private string m_webServerHostName = string.Empty;

        /// <summary>
        /// Web client that attaches the given cookie container to every request
        /// </summary>
        internal class CookieAwareWebClient : WebClient
        {
            /// <summary>
            /// cookie
            /// </summary>
            private CookieContainer m_cookieContainer;

            /// <summary>
            /// The caller owns the container, so requests made through this client share its
            /// cookies, and a cookie set by one response is sent on later requests.
            /// </summary>
            public CookieAwareWebClient(CookieContainer cc)
            {
                m_cookieContainer = cc;
            }

            /// <summary>
            /// overrider GetWebRequest method and attach cookie in param
            /// </summary>
            /// <param name="address"></param>
            /// <returns></returns>
            protected override WebRequest GetWebRequest(Uri address)
            {
                // The cast only succeeds for http or https addresses; a request for any other
                // scheme would throw InvalidCastException here.
                HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
                request.CookieContainer = m_cookieContainer;
                return request;
            }
        }

        /// <summary>
        /// ctor
        /// </summary>
        public WebServiceClient()
        {
        }

        /// <summary>
        /// use new API, call cloud service C# web service
        /// </summary>
        /// <param name="ac">ACKey</param>
        /// <param name="username">CALLEDOR login user name</param>
        /// <param name="entityGuids">comma separated string, contains products' entity guid in CALLEDOR DB</param>
        public void SendDeployCmd(string ac, string username, string entityGuids, string wsiCommandIDs = "")
        {
            try
            {
                // The ternary writes the key itself only when it is null or empty; any other key
                // is logged as "****".
                m_log.InfoFormat("SendDeployCmd: Post AC key to sCloudService, user: {0}, AC: {1}, entities: {2}, wsiCommandID: {3}",
                    username, string.IsNullOrEmpty(ac) ? ac : "****", entityGuids, wsiCommandIDs);

                WebApiSessionIDHelper sessionHelper = new WebApiSessionIDHelper();
                string callServiceUrl = string.Format("{0}/WebApp/sCloudService.asmx/DeployACWithCommandIDs", GetWebServerConnectionInfo(true));

                //Gets a session ID for the upcoming web API call
                sessionHelper.GetNewWebApiSessionID();
                string strProtocol = string.Empty;
                string strFinalPort = string.Empty;
                string strWebAddress = string.Empty;

                // This reads the configuration again to get the parts separately. The session
                // helper takes them, and the certificate callback below compares the request host
                // against strWebAddress.
                GetWebServerConnectionInfo(ref strProtocol, ref strWebAddress, ref strFinalPort, true);

                ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                {
                    HttpWebRequest webRequest = sender as HttpWebRequest;
                    return sslPolicyErrors == SslPolicyErrors.None
                        || (webRequest != null && string.Equals(webRequest.RequestUri.Host, strWebAddress, StringComparison.OrdinalIgnoreCase));
                };
                m_log.InfoFormat("SendDeployCmd: uri = {0}", callServiceUrl);
                string strPostData = string.Format("userName={0}&ac={1}&entityGuids={2}&commandIDs={3}",
                    username, ac, entityGuids, wsiCommandIDs);

                // The byte count sets ContentLength below, so the body written must be exactly
                // this array.
                byte[] data = Encoding.ASCII.GetBytes(strPostData);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(callServiceUrl);
                // The request gets a fresh cookie container of its own, which the session helper
                // receives by ref along with the request.
                request.CookieContainer = new CookieContainer();

                // Attaches web API session ID and token to web request for Web API call
                sessionHelper.AttachWebApiSessionID(strProtocol, strWebAddress, strFinalPort, ref request);

                // Attaches the WGF token to web request for Web API call
                sessionHelper.AttachWGFValidationItem(null, strProtocol, strWebAddress, strFinalPort, ref request);

                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded;";
                request.ContentLength = data.Length;
                // The value is in milliseconds, so 60000 is 60 seconds; it covers GetRequestStream
                // and GetResponse.
                request.Timeout = 60000;

                // The body has to be fully written and the stream disposed before GetResponse is
                // called.
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                // GetResponse throws WebException for error statuses, which the catch below logs
                // and rethrows. Other success codes fall through without reading the body.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream getStream = response.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(getStream))
                            {
                                string result = reader.ReadToEnd();
                                m_log.DebugFormat("SendDeployCmd: To({0}), Result({1})", callServiceUrl, result);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("SendDeployCmd: Send deploy command to sCloudService error: {0}", ex.ToString());
                // A bare throw rethrows the exception with its original stack trace intact.
                throw;
            }
        }

        private void GetWebServerConnectionInfo(ref string strProtocol, ref string strWebAddress, ref string strFinalPort, bool isLoopBack = false)
        {
            string webServerHttpsPort;
            string webServerPort;
            try
            {
                SystemConfigurationXmlWrapper config = new SystemConfigurationXmlWrapper();
                config.LoadFromFile("");
                strProtocol = config.GetValueByParameterName("m_strProtocol");
                webServerPort = config.GetValueByParameterName("m_uiWebServer_Port");
                webServerHttpsPort = config.GetValueByParameterName("m_uiWebServer_Https_Port");
                if (!isLoopBack)
                {
                    strWebAddress = config.GetValueByParameterName("m_strWebServer_HostName");
                }
                else
                {
                    strWebAddress = config.GetValueByParameterName("m_strLoopBackIP");
                }
            }
            catch
            {
                m_log.Warn("Read web connection data failed, use default values instead");
                strProtocol = "https";
                webServerHttpsPort = "443";
                webServerPort = "80";
                strWebAddress = "127.0.0.1";
            }
            // Only an exact lowercase "https" picks the HTTPS port. For example, "http" with ports
            // 8080 and 4343 yields 8080, while "HTTPS" also yields 8080.
            strFinalPort = strProtocol == "https" ? webServerHttpsPort : webServerPort;
        }

        private string GetWebServerConnectionInfo(bool isLoopBack = false)
        {
            string strProtocol = string.Empty;
            string strWebAddress = string.Empty;
            string strFinalPort = string.Empty;
            GetWebServerConnectionInfo(ref strProtocol, ref strWebAddress, ref strFinalPort, isLoopBack);

            return strProtocol + "://" + strWebAddress + ":" + strFinalPort;
        }

        private string GetSystemConfigFileName()
        {
            string calledorHome = GetCalledorHomeDirectory();
            m_log.InfoFormat("The CALLEDOR's install path: " + calledorHome);
            return calledorHome + @"\SystemConfiguration.xml";
        }

        private string GetCalledorHomeDirectory()
        {
            return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "HomeDirectory", string.Empty).ToString();
        }
    }
}
