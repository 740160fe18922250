/*
 * Sends one MDR command to the product's task controller as a form POST. The constructor reads the
 * target's protocol, host and port from the database and a request timeout from system
 * configuration, then seeds the ServerID field. Callers add fields with AddOrUpdate and call
 * DeployCommandToProxy, which posts the fields, cuts the reply down to its first JSON object and
 * maps network failures to CloudDispatchStatus codes. Reset drops every field, ServerID included.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Reflection;
using System.Web;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using CalledorWebApiSessionID = AlmeZo.CALLEDOR.Web.Utilities;
using log4net;
using System.Net.Security;

namespace AlmeZo.CALLEDOR.MDRProcessor.NET
{
    public class MDRWSIHandler
    {
        private static ILog m_log = LogManager.GetLogger(typeof(MDRWSIHandler));
        private readonly IConnectionPool m_dbConnPool;
        private readonly string m_serverGUID;
        /// <summary>
        /// Maps each field name to its ready-made "name=encoded value" pair. A repeated key
        /// replaces the earlier pair, and the payload is these pairs joined with &amp;.
        /// </summary>
        Dictionary<String, String> kvs_ = new Dictionary<string,string>();
        /// <summary>
        /// These defaults are used only when the connection-info query returns no rows; a query
        /// error aborts construction instead.
        /// </summary>
        private string m_protocol = "https";
        private string m_server = "127.0.0.1";
        /// <summary>
        /// Holds the port as text, straight from the sCloudPort column.
        /// </summary>
        private string m_prot = "443";

        /// <summary>
        /// Request timeout in seconds, converted to milliseconds when the request is built. It
        /// stays 60 if the setting cannot be read or parsed.
        /// </summary>
        private int m_MDR_DeployProductTimeout = 60;
        
        public MDRWSIHandler(IConnectionPool m_dbConnPool, string m_serverGUID)
        {
            this.m_dbConnPool = m_dbConnPool;
            this.m_serverGUID = m_serverGUID;
            // Connection info is loaded first, so a database failure throws out of the constructor
            // before the timeout is read or ServerID is added.
            loadProductProxyConnectionInfo();
            loadTimeoutSetting();
            AddOrUpdate("ServerID", m_serverGUID);
        }

        void loadTimeoutSetting()
        {
            try
            {
                SystemConfigurationXmlWrapper sysConfig = new SystemConfigurationXmlWrapper();
                sysConfig.LoadFromFile("");

                // int.Parse throws on a missing or non-numeric value; the catch below logs it and
                // the previous timeout is kept.
                m_MDR_DeployProductTimeout = int.Parse(sysConfig.GetValueByParameterName("m_MDR_DeployProductTimeout"));

                sysConfig.ClearResource();
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("{0}: Load Timeout setting failed .ex={1}", MethodBase.GetCurrentMethod().Name, e.ToString());
            }
            m_log.DebugFormat("{0}: m_MDR_DeployProductTimeout({1})", MethodBase.GetCurrentMethod().Name, m_MDR_DeployProductTimeout);
        }

        void loadProductProxyConnectionInfo()
        {
            using (IAutoConn autoConn = m_dbConnPool.GetConnection())
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_GetConnectionInfo", autoConn.SqlConn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The target GUID is passed as a varchar of length 36, the length of a
                        // GUID in its standard text form.
                        cmd.Parameters.Add("@TargetGuid", SqlDbType.VarChar, 36).Value = m_serverGUID;
                        using (DataTable tb = new DataTable("ConnectionInfo"))
                        {
                            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                            {
                                da.Fill(tb);
                                if (tb.Rows.Count > 0)
                                {
                                    // Only the first row is used when several come back.
                                    DataRow row = tb.Rows[0];
                                    m_protocol = row["sCloudProtocol"].ToString();
                                    m_server = row["sCloudServer"].ToString();
                                    m_prot = row["sCloudPort"].ToString();
                                }
                                else
                                {
                                    m_log.ErrorFormat("{0}: There is no proxy settings in db, using default setting.", MethodBase.GetCurrentMethod().Name);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    m_log.ErrorFormat("{0}: Get product proxy failed. ex={1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                    // Rethrown after logging so the caller learns that no connection info could be
                    // loaded.
                    throw;
                }
            }
        }
        /// <summary>
        /// Returns the first balanced {...} block by counting braces from the first '{'. For
        /// "x{a{b}}y" the scan starts at index 1, the count runs 1, 1, 2, 2, 1, 0 and reaches zero
        /// at index 6, which gives "{a{b}}". If the text holds no '{', the scan starts at 0 and the
        /// count is zero after the first character, so only that character is returned.
        /// </summary>
        string getFirstJson(string strResult)
        {
            int CurlyBracketNum = 0;
            int Start, End = 0;
            int StartFlag = 0;
            if ( strResult.IndexOf("{") >= 0 )
            {
                StartFlag = strResult.IndexOf("{");
            }

            for (int i = StartFlag; i < strResult.Length; i++)
            {
                if (strResult[i] == '{')
                {
                    CurlyBracketNum++;
                }
                else if (strResult[i] == '}')
                {
                    CurlyBracketNum--;
                }
                if (CurlyBracketNum == 0)
                {
                    End = i;
                    break;
                }
            }
            return strResult.Substring(StartFlag, End + 1 - StartFlag);
        }
        /// <summary>
        /// Returns 0 on a response. On network errors it returns a
        /// CloudDispatchStatus code with an empty result.
        /// </summary>
        public int DeployCommandToProxy(out string strResult)
        {
            try
            {
                // The values were already URL-encoded by AddOrUpdate, so turning the joined pairs
                // into ASCII bytes keeps them intact.
                List<string> temp = new List<string>(kvs_.Values);
                string payload = string.Join("&", temp.ToArray());
                byte[] encodedPayload = System.Text.Encoding.ASCII.GetBytes(payload);
                
                string strTaskURI = "";

                strTaskURI = string.Format("{0}://{1}:{2}/WebApp/widget/task_controller.php", m_protocol, m_server, m_prot);  
                #region Telemetry trace policy log
                
                if ( m_log.IsInfoEnabled) 
                {
                    // Used only for logging. The payload is parsed back, and a nested Parameters
                    // query string is expanded into its own keys. A Parameters value "a=1&b=2" set
                    // through AddOrUpdate is therefore logged as a (1) and b (2) rather than as
                    // one encoded value.
                    NameValueCollection qscoll = HttpUtility.ParseQueryString(payload);
                    if (string.IsNullOrEmpty(qscoll.Get("Parameters")) == false)
                    {
                        qscoll.Add(HttpUtility.ParseQueryString(HttpUtility.UrlDecode(qscoll.Get("Parameters"))));
                        qscoll.Remove("Parameters");
                    }
                    m_log.InfoFormat("[{0}]: TaskURI({1}) ", MethodBase.GetCurrentMethod().Name, strTaskURI);
                    foreach (string Keys in qscoll.AllKeys)
                    {
                        m_log.InfoFormat("[{0}]: {1} ({2}) ", MethodBase.GetCurrentMethod().Name, Keys, qscoll.Get(Keys));
                    }
                     
                    

                }
                #endregion
                HttpWebRequest oWebRequest = WebRequest.Create(strTaskURI) as HttpWebRequest;
                oWebRequest.Method = "POST";
                oWebRequest.ContentType = "application/x-www-form-urlencoded";
                oWebRequest.ContentLength = encodedPayload.Length;
                // The request timeout is in milliseconds, so the default 60 seconds becomes 60000.
                oWebRequest.Timeout = m_MDR_DeployProductTimeout * 1000;


                CalledorWebApiSessionID.WebApiSessionIDHelper oWebApiSession = new CalledorWebApiSessionID.WebApiSessionIDHelper();
                // The session and validation headers are attached before GetRequestStream, because
                // HttpWebRequest rejects header changes once the body is being written.
                oWebApiSession.AttachWebApiSessionID(m_protocol, m_server, m_prot, ref oWebRequest);
                oWebApiSession.AttachWGFValidationItem(null, m_protocol, m_server, m_prot, ref oWebRequest);

                using (Stream outputStream = oWebRequest.GetRequestStream())
                {
                    outputStream.Write(encodedPayload, 0, encodedPayload.Length);
                }

                using (HttpWebResponse oHTTPWebResponse = oWebRequest.GetResponse() as HttpWebResponse)
                using (Stream oStreamReader = oHTTPWebResponse.GetResponseStream())
                using (StreamReader oStreamReader1 = new StreamReader(oStreamReader))
                {
                    string rawResult = oStreamReader1.ReadToEnd();
                    m_log.DebugFormat("{0}, To({1}), Status Code={2} Result({3})", MethodBase.GetCurrentMethod().Name, strTaskURI, oHTTPWebResponse.StatusCode.ToString(), rawResult);

                    // Anything before the first '{' or after its matching '}' is dropped before
                    // the result is logged and returned.
                    strResult = getFirstJson(rawResult);
                    m_log.DebugFormat("{0}, To({1}), Result({2})", MethodBase.GetCurrentMethod().Name, strTaskURI, strResult);

                    #region Telemetry trace policy log
                    
                    if ( m_log.IsInfoEnabled )
                    {
                        m_log.InfoFormat("[{0}]: Response StatusCode:{1}, Description:{2} Content({3}) "
                                , MethodBase.GetCurrentMethod().Name
                                , oHTTPWebResponse.StatusCode.ToString()
                                , oHTTPWebResponse.StatusDescription
                                , strResult);
                    }
                    #endregion
                    // 0 on a reply, which parseDeployResult then reads. Non-2xx responses normally
                    // throw WebException first and come back as FailConnection.
                    return 0;
                }
                
            }
            catch (WebException e)
            {
                m_log.ErrorFormat("[{0}] DeployCommandToProxy e.Status:{1}, WebException: {2}", MethodBase.GetCurrentMethod().Name, e.Status, e.ToString());
                strResult = string.Empty;
                // A timeout gets its own status, and every other web failure maps to
                // FailConnection.
                if (e.Status == WebExceptionStatus.Timeout)
                {
                    return (int)CloudDispatchStatus.Timeout;
                }
                else
                {
                    return (int)CloudDispatchStatus.FailConnection;
                }
                
            }
            catch (Exception e )
            {
                m_log.ErrorFormat("[{0}] DeployCommandToProxy Exception: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                strResult = string.Empty;
                return (int)CloudDispatchStatus.FailConnection;
               
            }
        }
        /// <summary>
        /// Each call URL-encodes the value and stores the whole pair; for key "Task" and value "a
        /// b" the stored entry is "Task=a+b".
        /// </summary>
        public void AddOrUpdate(string key, string value)
        {
            kvs_[key] = string.Format("{0}={1}", key, HttpUtility.UrlEncode(value));
        }
        /// <summary>
        /// Drops every field, including the ServerID added by the constructor, so ServerID must be
        /// added again before the next deploy for it to be sent.
        /// </summary>
        public void Reset()
        {
            kvs_ = new Dictionary<string, string>();
        }
    }
}
