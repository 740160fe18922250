using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Text;

using System.Collections.Generic;

using log4net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.SingleConsoleUtility
{
    using AlmeZo.CALLEDOR.Utilities.Web;
    using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
    using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
    using AlmeZo.TMCM.Utilities.WebUtilities;

    /// <summary>
    /// Plain holder pairing an outgoing HttpWebRequest with an HttpSessionState, with no logic of
    /// its own.
    /// </summary>
    public class AsyncSessionState
    {
        public HttpWebRequest Request
        {
            get { return request_; }
            set { request_ = value; }
        }

        public HttpSessionState Session
        {
            get { return session_; }
            set { session_ = value; }
        }

        private HttpWebRequest request_;
        private HttpSessionState session_;
    }

    public class SingleSignOnUtility
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(SingleSignOnUtility));
        /// <summary>
        /// Returns a DataTable holding at most one tb_EntityInfo row: the one whose EI_EntityID
        /// equals the Value of the m_LocalOSCEGuid setting. The table is created before the try, so
        /// the result is never null. No match, or any exception, yields an empty table, and the
        /// exception is logged only at debug level.
        /// </summary>
        public static DataTable GetLocalOSCEInfo() 
        {
            DataTable resultTable = new DataTable();
            try
            {
                string sqlcmd = "SELECT TOP 1 * FROM tb_EntityInfo WITH(NOLOCK) WHERE EI_EntityID IN (SELECT Value FROM tb_SystemConfiguration WITH(NOLOCK) WHERE Name = 'm_LocalOSCEGuid')";
                m_logger.DebugFormat("sql statement = {0}", sqlcmd);
                using (var myConn = new System.Data.SqlClient.SqlConnection(new WebConnectionStrings("db_CMConnectionString").GetConnectionString()))
                {
                    using (var mySqlCommand = new System.Data.SqlClient.SqlCommand(sqlcmd, myConn)) 
                    {
                        using (var myDataAdapter = new System.Data.SqlClient.SqlDataAdapter(mySqlCommand))
                        {
                            // SqlDataAdapter.Fill opens the closed connection itself and closes it
                            // again, so no explicit Open is needed here.
                            myDataAdapter.Fill(resultTable);
                        }
                    }
                }
            }
            catch (Exception ex) 
            {
                m_logger.DebugFormat("Exception occurs: {0}", ex.ToString());
            }
            return resultTable;
        }
        /// <summary>
        /// Query some OSCE information and set it in session.
        /// </summary>
        public static void SetLocalOSCEConnInfo() 
        {
            m_logger.Info("SetLocalOSCEConnInfo ==>");

            // If the authentication information is stored in session, do not set again
            if (HttpContext.Current.Session["OSCEConnInfo"] != null)
            {
                // This early return makes the session key a per-session cache: once cookies are
                // stored, later calls reuse them and never authenticate again here.
                m_logger.Debug("Session[Global.SESSION_OSCE_CONNECTION_INFORMATION] is not null, do not set it again!");
                return;
            }

            // Precondition: the session holds the logged-in user under "UserInfo". A null entry
            // passes the cast but makes the LoginToken read below throw, and an object of another
            // type makes the cast itself throw.
            CALLEDOR_MembershipUser membershipUser = (CALLEDOR_MembershipUser)HttpContext.Current.Session["UserInfo"];

            // Load CommandID for OfficeScan Console from resource file
            IDMappingWrapper idMappingResource = (IDMappingWrapper)XmlResourceManager.GetIDMappingResource(HttpContext.Current.Server.MapPath("~/App_Data/IDMapping.xml"));
            // Fallback command ID used when IDMapping.xml cannot be loaded. Otherwise the ID is
            // looked up in that file by command, product and column name.
            int commandID = 1300;
            if (idMappingResource != null)
            {
                commandID = idMappingResource.GetIDbyNameFromIDMappingTable("EN_CMD_SSO_OFFICESCAN_CE", "SLF_PRODUCT_TVCS", "CommandID");
            }

            // Get local OfficeScan server information and get apInfo
            var localOSCEInfoResult = GetLocalOSCEInfo();
            // Returning here leaves "OSCEConnInfo" unset. The two-argument PostDataToOSCE
            // overloads then pass null as authParms, which the four-argument version rejects by
            // returning false.
            if (localOSCEInfoResult == null || localOSCEInfoResult.Rows.Count <= 0)
            {
                m_logger.Warn("There is not any local OfficeScan server information!");
                return;
            }

            // Generate OTP and get apInfo
            var otp = membershipUser.LoginToken;
            var nodeInfo = string.Empty;
            var apInfo = string.Empty;
            // Node info is built from the first row's EI_EntityID and EI_MenuVersion plus the
            // command ID. nodeInfo, apInfo and the login token all go by ref, and the apInfo left
            // by GetPageApInfo is what gets sent to the server next.
            membershipUser.GenerateNodeInfo(ref nodeInfo, eNode_Type.eNode_EntityInst, string.Empty, localOSCEInfoResult.Rows[0]["EI_EntityID"].ToString(), commandID, "SLF_PRODUCT_OFFICESCAN_CE", "SLF_PRODUCT_OFFICESCAN_CE", localOSCEInfoResult.Rows[0]["EI_MenuVersion"].ToString(), 1);
            membershipUser.GetPageApInfo(ref apInfo, ref otp, ref nodeInfo);

            m_logger.DebugFormat("apInfo length = {0}", apInfo == null ? 0 : apInfo.Length);

            // Authenticate local OfficeScan server and get CookieCollection as authentication result
            CookieCollection result = GetOSCEAuthCookies(HttpContext.Current.Request.Url.Scheme, "127.0.0.1", HttpContext.Current.Request.Url.Port, apInfo);
            if (result == null)
            {
                m_logger.Warn("Cannot get local OfficeScan server authentication cookies!");
                return;
            }

            // The CookieCollection object itself is stored. The two-argument PostDataToOSCE
            // overloads read it back from this key and send it as cookies.
            HttpContext.Current.Session["OSCEConnInfo"] = result;

            m_logger.Debug("Set local OfficeScan authentication cookies successfully!");

            m_logger.Info("SetLocalOSCEConnInfo <==");
        }

        /// <summary>
        /// Get OfficeScan server authentication cookies
        /// </summary>
        /// <param name="protocol">Server protocol: http, https</param>
        /// <param name="host">Server host</param>
        /// <param name="port">Server port</param>
        /// <param name="apInfo">apInfo from CALLEDOR</param>
        /// <returns>CookieCollection as authentication result, return null if failed</returns>
        public static CookieCollection GetOSCEAuthCookies(string protocol, string host, int port, string apInfo)
        {
            Uri url = new Uri(string.Format("{0}://{1}:{2}/ControlManager/SSO_PKI/console/html/cgi/cgiChkMasterPwd.exe", protocol, host, port));
            string calledorSSOCookie = string.Format("CALLEDOR_Protocol={0}:|CALLEDOR_HostName={1}|CALLEDOR_Port={2}|CALLEDOR_ApInfo={3}", url.Scheme, url.Host, url.Port, apInfo);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers = new WebHeaderCollection();

            // The local server may not have a valid name, so its certificate is accepted for loopback connections of this request only.
            request.ServerCertificateValidationCallback = delegate (object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) { return IsAcceptedServerCertificate(url, sslPolicyErrors); };

            request.Method = "Post";
            var cookieContainer = new CookieContainer();
            // The cookie is scoped to path /ControlManager on the target host. The same container
            // also collects the cookies the server sets in its response, and the result is read
            // from it afterwards.
            Cookie calledorCookie = new Cookie("CALLEDOR_SSO_COOKIE", calledorSSOCookie, "/ControlManager", url.Host);
            cookieContainer.Add(calledorCookie);
            request.CookieContainer = cookieContainer;

            request.ContentType = "application/x-www-form-urlencoded";
            // The body is empty: ContentLength is 0, and GetResponse is called without ever
            // opening the request stream.
            request.ContentLength = 0;

            CookieCollection result = null;
            // GetResponse throws on non-success HTTP status or network failure; the exception is
            // logged and null is returned.
            try
            {
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                if (m_logger.IsDebugEnabled == true)
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        m_logger.DebugFormat("Authentication response stream is {0}", sr.ReadToEnd());
                    }
                }

                // Only status 200 builds a result. Any other status that does not throw leaves
                // result null, just as a failure does.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    result = new CookieCollection();
                    // The container returns the cookies for this URL, including the
                    // CALLEDOR_SSO_COOKIE added above. The exact path comparison with
                    // "/ControlManager" drops it, together with any server cookie at that same
                    // path.
                    foreach (Cookie cookie in cookieContainer.GetCookies(url))
                    {
                        // Do not return ControlManager cookie(TMCMSSOClient2)
                        if (cookie.Path != "/ControlManager")
                        {
                            m_logger.Info("Cookies = " + cookie.Name);
                            // Only the name and value are copied, and domain, expiry and secure
                            // flags are left behind. The empty domain is filled in from the URI
                            // that PostDataToOSCE later passes to CookieContainer.Add.
                            Cookie tempCookie = new Cookie(cookie.Name, cookie.Value);
                            // For OfficeScan 11 & XG, OfficeScan cookies must use officescan path to do authentication.
                            tempCookie.Path = "/officescan";
                            result.Add(tempCookie);
                        }
                    }
                }
            }
            }
            catch (WebException ex)
            {
                // Only WebException is caught here, which covers network failures and error
                // statuses. Other exception types propagate to the caller.
                m_logger.ErrorFormat("Exception occurs when authenticating to OfficeScan server. {0}", ex.ToString());
                result = null;
            }

            // Set OSCE FeatureSet in Menu
            if (result != null)
            {
                // Each successful authentication runs the feature-key update. That method handles
                // its own SqlException, but its other exceptions reach this method's caller.
                SetOSCEFeatureSetIntoSCM(result);
            }
            else
            {
                m_logger.Info("OSCECookies is null, something may go wrong.");
            }
            
            return result;
        }

        /// <summary>
        /// Post data to OfficeScan
        /// The output parameter is a JSON string.
        /// </summary>
        /// <param name="url">URL with parameters</param>
        /// <param name="postDataList">POST data List</param>
        /// <returns>Return true if post successfully, otherwise return false</returns>
        public static bool PostDataToOSCE(string url, List<KeyValuePair<string, string>> postDataList)
        {
            m_logger.Info("PostDataToOSCE without authenticated parameters & output ==>");
            // Makes sure session cookies exist, then reads them back. If authentication failed,
            // the session value is null and the call returns false without sending anything.
            SetLocalOSCEConnInfo();
            var result = PostDataToOSCE(url, HttpContext.Current.Session["OSCEConnInfo"], postDataList);
            m_logger.Info("PostDataToOSCE without authenticated parameters & output <==");
            return result;
        }

        /// <summary>
        /// Post data to OfficeScan
        /// The output parameter is a JSON string.
        /// </summary>
        /// <param name="url">URL with parameters</param>
        /// <param name="postDataList">POST data List</param>
        /// <param name="output">output parameter</param>
        /// <returns>Return true if post successfully, otherwise return false</returns>
        public static bool PostDataToOSCE(string url, List<KeyValuePair<string, string>> postDataList, out object output)
        {
            m_logger.Info("PostDataToOSCE without authenticated parameters ==>");
            SetLocalOSCEConnInfo();
            // Same as the overload above, but keeps the output. It is whatever the four-argument
            // version assigns: a bare object when no settings block is found.
            var result = PostDataToOSCE(url, HttpContext.Current.Session["OSCEConnInfo"], postDataList, out output);
            m_logger.Info("PostDataToOSCE without authenticated parameters <==");
            return result;
        }


        /// <summary>
        /// Post data to OfficeScan
        /// The output parameter is a JSON string.
        /// </summary>
        /// <param name="url">URL with session params combined</param>
        /// <param name="authParms">Authentication parameters</param>
        /// <param name="postDataList">POST data List</param>
        /// <returns>Return true if post successfully, otherwise return false</returns>
        public static bool PostDataToOSCE(string url, object authParms, List<KeyValuePair<string, string>> postDataList)
        {
            m_logger.Info("PostDataToOSCE without output ==>");
            // The initial object is overwritten by the out call, and the output is then discarded,
            // so only the success flag reaches the caller.
            object output = new object();
            var result = PostDataToOSCE(url, authParms, postDataList, out output);
            m_logger.Info("PostDataToOSCE without output <==");
            return result;
         }

        /// <summary>
        /// Post data to OfficeScan
        /// The output parameter is a JSON string.
        /// </summary>
        /// <param name="url">URL with session params combined</param>
        /// <param name="authParms">Authentication parameters, CookieCollection as normal AU session method and string as temp session method</param>
        /// <param name="postDataList">POST data List</param>
        /// <param name="output">output parameter</param>
        /// <returns>Return true if post successfully, otherwise return false</returns>
        public static bool PostDataToOSCE(string url, object authParms, List<KeyValuePair<string, string>> postDataList, out object output)
        {
            m_logger.Info("PostDataToOSCE ==>");
            // output starts as a bare object and is replaced only for SPN_FEEDBACK_SETTING or
            // PROXY_SETTING replies. Callers therefore need to test its type, for example with as
            // FeedbackSettingObject, before using it.
            output = new object();
            bool result = false;

            // Uri parsing happens before the try, so a malformed url throws UriFormatException to
            // the caller instead of returning false.
            Uri uri = new Uri(url);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Headers = new WebHeaderCollection();
            request.ServerCertificateValidationCallback = delegate (object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) { return IsAcceptedServerCertificate(uri, sslPolicyErrors); };

            request.Method = "Post";

            // Join the string for POST with "postDataList"
            string postData = string.Join("&", Array.ConvertAll(postDataList.ToArray(), item => item.Key + "=" + item.Value));
            // Pairs are joined as key=value with "&" and no encoding, so [("a","1"),("b","2")]
            // gives "a=1&b=2" and an empty list gives "". Values must already be form-encoded.
            m_logger.DebugFormat("URL = {0}, postData = {1}", url, postData);

            var cookieContainer = new CookieContainer();
            request.CookieContainer = cookieContainer;
            // authParms decides how authentication travels. A CookieCollection goes into the
            // cookie container, a string is appended to the form body, and anything else, null
            // included, returns false before any network traffic.
            if (authParms is CookieCollection)
            {
                if (m_logger.IsDebugEnabled == true)
                {
                    foreach (Cookie cookie in (CookieCollection)authParms)
                    {
                        m_logger.DebugFormat("Cookie: name = {0}", cookie.Name);
                    }
                }
                cookieContainer.Add(uri, (CookieCollection)authParms);
            }
            else if (authParms is string)
            {
                if (!string.IsNullOrEmpty(postData))
                {
                    // The separator is added only when there is already data: "a=1" with authParms
                    // "sid=x" gives "a=1&sid=x", while an empty body gives just "sid=x".
                    postData = string.Format("{0}&", postData);
                }

                postData += (string)authParms;

                m_logger.DebugFormat("content = {0}", postData);
            }
            else
            {
                m_logger.Error("Incorrect parameter data format!");

                return false;
            }

            // Add this cookie for common call
            cookieContainer.Add(uri, new Cookie("session_expired", "no", "/officescan"));

            // Returns the specified ASCII byte array from a string
            byte[] data = Encoding.ASCII.GetBytes(postData);
            // Encoding.ASCII turns each non-ASCII character into "?" and uses one byte per
            // character, so the length logged here equals postData.Length.
            m_logger.DebugFormat("ASCII Bytes of encoded length is {0}", data.Length);
            m_logger.DebugFormat("ASCII Bytes of encoded content is {0}", Encoding.ASCII.GetString(data));

            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;

            // Writing the body sits inside the try below, so connection failures while sending
            // are logged and the method returns false.
            try
            {
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // If the OSCE returns a UTF-8 encoding stream, previous plugin version cannot process the stream correctly
                        //   if the JSON string has local string chars, such as Chinese
                        using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        {
                            string responseString = sr.ReadToEnd();
                            m_logger.DebugFormat("Response stream is {0}", responseString);
                            try
                            {
                                // Parse the response into JSON and handle different kinds of response separately.
                                JObject responseJson = JObject.Parse(responseString);
                                // A body that is not a JSON object, such as an array or HTML,
                                // makes Parse throw into the inner catch, leaving result false.
                                JToken responseObject = null;

                                // Old response format like {"RESULT":{"ERRCODE":0,"ERRMSG":"","CAPTION":"Success"}}
                                if ((responseObject = responseJson.SelectToken("RESULT.ERRCODE")) != null)
                                {
                                    // The checks run in order and the first key found wins, so a
                                    // reply with both RESULT.ERRCODE and RESULT.RET_CODE is judged
                                    // by ERRCODE alone. A value that cannot convert to int throws
                                    // into the inner catch.
                                    int errorCode = (int)responseObject;
                                    m_logger.DebugFormat("ERRCODE = {0}", errorCode);
                                    if (errorCode == 0)
                                    {
                                        result = true;
                                        m_logger.Debug("Post data to OfficeScan successfully!");
                                    }
                                }
                                // New response format like {"RESULT":{"RET_CODE":0,"RET_MESSAGE":""}}
                                else if ((responseObject = responseJson.SelectToken("RESULT.RET_CODE")) != null)
                                {
                                    int errorCode = (int)responseObject;
                                    m_logger.DebugFormat("RET_CODE = {0}, RET_MESSAGE = {1}", errorCode, responseJson["RESULT"]["RET_MESSAGE"].ToString());
                                    if (errorCode == 0)
                                    {
                                        result = true;
                                        m_logger.Debug("Post data to OfficeScan successfully!");
                                    }
                                }
                                // Response format for AU like {"POST_STATUS":"1","POST_MESSAGE":""}
                                else if ((responseObject = responseJson.SelectToken("POST_STATUS")) != null)
                                {
                                    // Here success is the string "1", unlike the RESULT formats
                                    // where 0 means success. A numeric 1 also converts to "1"
                                    // through the string cast.
                                    string errorCode = (string)responseObject;
                                    m_logger.DebugFormat("POST_STATUS = {0}", errorCode);
                                    if (errorCode == "1")
                                    {
                                        result = true;
                                        m_logger.Debug("Post data to OfficeScan successfully!");
                                    }
                                }
                                else if ((responseObject = responseJson.SelectToken("SPN_FEEDBACK_SETTING")) != null)
                                {
                                    // The whole reply is deserialized, not just the token, because
                                    // FeedbackSettingObject wraps the SPN_FEEDBACK_SETTING key
                                    // itself. result becomes true whatever the setting values are.
                                    FeedbackSettingObject fbsObj = JsonConvert.DeserializeObject<FeedbackSettingObject>(responseString);
                                    output = fbsObj;
                                    m_logger.DebugFormat("EnableFileFeedback = {0}, DetectionInterval = {1}, EnableLimitBandwidth = {2}, LimitBandwidth = {3}",
                                        fbsObj.Setting.EnableFileFeedback,
                                        fbsObj.Setting.DetectionInterval,
                                        fbsObj.Setting.EnableLimitBandwidth,
                                        fbsObj.Setting.LimitBandwidth);
                                    result = true;
                                }
                                else if ((responseObject = responseJson.SelectToken("PROXY_SETTING")) != null)
                                {
                                    // Same pattern for PROXY_SETTING with ProxySettingObject.
                                    // output is assigned before the debug line reads Setting.
                                    ProxySettingObject fbsObj = JsonConvert.DeserializeObject<ProxySettingObject>(responseString);
                                    output = fbsObj;
                                    m_logger.DebugFormat("EnableClientProxy = {0}, ClientProxyUser = {1}, EnableInternalProxy = {2}, InternalProxyServer = {3}, InternalProxyPort = {4}, InternalProxyUser = {5}, EnableSPSProxy = {6}, SPSProxyServer = {7}, SPSProxyPort = {8}, SPSProxyUser = {9}",
                                        fbsObj.Setting.EnableClientProxy,
                                        fbsObj.Setting.ClientProxyUser,
                                        fbsObj.Setting.EnableInternalProxy,
                                        fbsObj.Setting.InternalProxyServer,
                                        fbsObj.Setting.InternalProxyPort,
                                        fbsObj.Setting.InternalProxyUser,
                                        fbsObj.Setting.EnableSPSProxy,
                                        fbsObj.Setting.SPSProxyServer,
                                        fbsObj.Setting.SPSProxyPort,
                                        fbsObj.Setting.SPSProxyUser);
                                    result = true;
                                }
                                else
                                {
                                    // An unrecognised JSON object keeps result false and leaves
                                    // output as the bare object.
                                    m_logger.Debug("Unknown result format");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Parse and conversion failures are logged only at debug level,
                                // with the cookie names at info, and the method returns false.
                                m_logger.DebugFormat("Exception: {0}", ex.ToString());
                                m_logger.Debug("Response content is not a JSON string!");

                                foreach (Cookie cookie in cookieContainer.GetCookies(uri))
                                {
                                    m_logger.Info("Cookies = " + cookie.Name);
                                }
                            }
                        }
                    }
                    else
                    {
                        m_logger.ErrorFormat("OfficeScan server internal error - status code {0}", response.StatusCode.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // This outer catch covers opening and writing the request stream, error statuses
                // thrown by GetResponse, and network failures. Each of them returns false.
                m_logger.ErrorFormat("Exception occurs when posting data to OfficeScan server. {0}", ex.ToString());
            }

            m_logger.Info("PostDataToOSCE <==");

            return result;
        }

        private static bool IsAcceptedServerCertificate(Uri uri, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None || uri.IsLoopback;
        }

        /// <summary>
        /// Turns the FeatureEnableState cookie into a feature key list and hands it to the
        /// sp_UpdateMenuItemWithFeatureKey stored procedure. For the value
        /// "enableVirus@1,enableDLP@1" the list is "AV;DLP;", and "enableDLP@1" alone gives "DLP;".
        /// A missing cookie or no match gives "", and then the database is not called.
        /// </summary>
        public static void SetOSCEFeatureSetIntoSCM(CookieCollection cookies)
        {
            m_logger.Info("SetOSCEFeatureSetIntoSCM ==>");

            // Get Console Cookie and  Feature Set            
            Cookie featureCookie = cookies["FeatureEnableState"];
            // A missing cookie or a null value becomes an empty string, so the checks below never
            // see null. The collection itself must not be null.
            string tempFeatureSet = (featureCookie != null && featureCookie.Value != null) ? featureCookie.Value : string.Empty;
            string[] AVFeatures = { "enableDcs@1", "enableSpy@1", "enableVirus@1" };
            string DLPfeature = "enableDLP@1";
            string checkedFeature = "";
            m_logger.InfoFormat(" OSCE Feature State : {0} ", tempFeatureSet);
            if (tempFeatureSet.Length > 0)
            {
                foreach (string value in AVFeatures)
                {
                    // Matching is by substring anywhere in the cookie value. The break stops at
                    // the first hit, so "AV;" appears once however many of the three flags are
                    // present.
                    if (tempFeatureSet.Contains(value))
                    {
                        checkedFeature = "AV;";
                        break;
                    }
                }

                if (tempFeatureSet.Contains(DLPfeature))
                {
                    // DLP is appended after AV, so the order is always "AV;" then "DLP;". The
                    // longest possible list is 7 characters, well within the 1024-character
                    // parameter.
                    checkedFeature += "DLP;";
                }
            }
            m_logger.InfoFormat(" OSCE Feature Set : {0} ", checkedFeature);
            // Update Feature Key into CALLEDOR Database.
            if (checkedFeature.Length > 0) 
            {
                // Runs only with a non-empty list, so a server reporting none of these flags
                // leaves the database untouched by this method.
                try
                {
                    using (var myConn = new System.Data.SqlClient.SqlConnection(new WebConnectionStrings("db_CMConnectionString").GetConnectionString()))
                    {
                        using (var myCommand = new System.Data.SqlClient.SqlCommand("sp_UpdateMenuItemWithFeatureKey", myConn)) 
                        {
                            myCommand.CommandType = CommandType.StoredProcedure;
                            myCommand.Parameters.Add("@FeatureKeyList", SqlDbType.VarChar, 1024).Value = checkedFeature;
                            // The connection is opened explicitly, because ExecuteNonQuery, unlike
                            // the adapter Fill used earlier, does not open it.
                            myConn.Open();
                            myCommand.ExecuteNonQuery();
                        }
                    }                    
                }
                catch (System.Data.SqlClient.SqlException ex) 
                {
                    // Only SqlException is caught and logged with its message. Other exceptions
                    // propagate to GetOSCEAuthCookies and on to its caller.
                    m_logger.ErrorFormat (" Update Menu with OSCE Feature Set Fail : {0}", ex.Message);
                }
            }

            m_logger.Info("SetOSCEFeatureSetIntoSCM <==");
        }
    }
}
