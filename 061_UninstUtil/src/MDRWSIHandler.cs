using System;
using System.Linq;
using System.IO;
using System.Net;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.Collections.Generic;

using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace UninstUtil
{
    public class MDRWSIHandler
    {
        private static log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(MDRWSIHandler));

        private readonly IConnectionPool m_dbConnPool;
        private readonly string m_serverGUID;
        private string m_protocol = "https";
        private string m_server = "127.0.0.1";
        private string m_prot = "443";
        /// <summary>
        /// Request timeout in seconds; DeployCommandToProxy multiplies it by 1000, so 60 becomes
        /// 60000 ms.
        /// </summary>
        private int m_MDR_DeployProductTimeout = 60;
        /// <summary>
        /// Maps each field name to its finished "name=value" pair, so the values can be joined
        /// straight into the body.
        /// </summary>
        private Dictionary<string, string> kvs_ = new Dictionary<string, string>();

        #region Construction
        // Constructor
        public MDRWSIHandler(IConnectionPool m_dbConnPool, string m_serverGUID)
        {
            this.m_dbConnPool = m_dbConnPool;
            this.m_serverGUID = m_serverGUID;
            // The proxy lookup needs m_dbConnPool and m_serverGUID set first, and an exception it
            // rethrows aborts construction.
            loadProductProxyConnectionInfo();
            loadTimeoutSetting();
            this.AddOrUpdate("ServerID", m_serverGUID);
        }
        #endregion Construction

        private void loadTimeoutSetting()
        {
            // Errors while loading the configuration are only logged and do not abort
            // construction.
            try
            {
                AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper sys = new AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper();
                sys.LoadFromFile("");
                sys.ClearResource();
            }
            catch(Exception ex)
            {
                m_log.ErrorFormat("{0}: Load Timeout setting failed .ex={1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }

            m_log.DebugFormat("{0}: m_MDR_DeployProductTimeout({1})", System.Reflection.MethodBase.GetCurrentMethod().Name, m_MDR_DeployProductTimeout);

        }

        private void loadProductProxyConnectionInfo()
        {
            // The connection is acquired outside the try, so a failure to get one propagates
            // without the error log below.
            using (IAutoConn autoConn = m_dbConnPool.GetConnection())
            {
                try { 
                    using (SqlCommand command = new SqlCommand("sp_Policy_GetConnectionInfo", autoConn.SqlConn))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // VarChar(36) fits a GUID in its hyphenated text form. Only the first
                        // result row is read.
                        command.Parameters.Add("@TargetGuid", SqlDbType.VarChar, 36).Value = m_serverGUID;

                        using (DataTable table = new DataTable("ConnectionInfo"))
                        using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                        {
                            adapter.Fill(table);
                            if (table.Rows.Count > 0)
                            {
                                DataRow row = table.Rows[0];
                                m_protocol = row["sCloudProtocol"].ToString();
                                m_server = row["sCloudServer"].ToString();
                                m_prot = row["sCloudPort"].ToString();
                            }
                            else
                            {
                                m_log.ErrorFormat("{0}: There is no proxy settings in db, using default setting.", System.Reflection.MethodBase.GetCurrentMethod().Name);
                            }

                        }
                    }
                }
                catch(Exception ex)
                {
                    m_log.ErrorFormat("{0}: Get product proxy failed. ex={1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                    // Rethrown so that a failed query stops construction rather than falling back
                    // to the defaults; an empty result only logs.
                    throw;
                }
            }

        }

        #region public function

        // Deploy command to proxy
        public int DeployCommandToProxy(out string strResult)
        {
            try
            {
                // Pairs are joined in the dictionary's enumeration order, e.g.
                // act=command&commandtype=cmd_mdr_action. ASCII is enough because UrlEncode turns
                // every non-ASCII character of a value into %XX escapes.
                List<string> alCommandParams = new List<string>(kvs_.Values);
                string strCommandParams = string.Join("&", alCommandParams.ToArray());

                byte[] content = System.Text.Encoding.ASCII.GetBytes(strCommandParams);
                string strTaskURI = "";

                strTaskURI = string.Format("{0}://{1}:{2}/WebApp/widget/task_controller.php", this.m_protocol, this.m_server, this.m_prot);

                // Only the URI is logged. The parsing, which lifts a nested URL-encoded Parameters
                // field into the collection, runs only when info logging is on.
                if (m_log.IsInfoEnabled)
                {
                    NameValueCollection parameters = HttpUtility.ParseQueryString(strCommandParams);

                    if (!string.IsNullOrEmpty(parameters.Get("Parameters")))
                    {
                        parameters.Add(HttpUtility.ParseQueryString(HttpUtility.UrlDecode(parameters.Get("Parameters"))));
                        parameters.Remove("Parameters");
                    }
                    m_log.InfoFormat("[{0}]: TaskURI({1}) ", System.Reflection.MethodBase.GetCurrentMethod().Name, strTaskURI);
                }

                HttpWebRequest pReq = (HttpWebRequest)WebRequest.Create(strTaskURI);

                pReq.Method = "POST";
                pReq.ContentType = "application/x-www-form-urlencoded";
                pReq.ContentLength = content.Length;
                pReq.Timeout = m_MDR_DeployProductTimeout * 1000;

                // Accepts the server certificate only when validation reported no SSL policy
                // errors.
                pReq.ServerCertificateValidationCallback = delegate (object s, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };

                AlmeZo.CALLEDOR.Web.Utilities.WebApiSessionIDHelper sessionHelper = new AlmeZo.CALLEDOR.Web.Utilities.WebApiSessionIDHelper();
                // Both helper calls run before GetRequestStream, after which HttpWebRequest no
                // longer allows headers to be changed.
                sessionHelper.AttachWebApiSessionID(this.m_protocol, this.m_server, this.m_prot, ref pReq);
                sessionHelper.AttachWGFValidationItem(null, this.m_protocol, this.m_server, this.m_prot, ref pReq);
                using (Stream reqStream = pReq.GetRequestStream())
                {
                    reqStream.Write(content, 0, content.Length);
                }

                // GetResponse throws WebException for non-success HTTP status codes as well as for
                // network errors, so those reach the catch below.
                using (HttpWebResponse pResp = (HttpWebResponse)pReq.GetResponse())
                using (Stream dataStream = pResp.GetResponseStream())
                using (StreamReader reader = new StreamReader(dataStream))
                {
                    // Read and Get response result
                    string strResp = reader.ReadToEnd();

                    m_log.DebugFormat("{0}, To({1}), Result({2})", System.Reflection.MethodBase.GetCurrentMethod().Name, strTaskURI, strResp);

                    strResult = strResp;

                    return 0;
                }

            }
            catch (WebException webEx)
            {
                m_log.ErrorFormat("[{0}] DeployCommandToProxy WebException: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, webEx.ToString());
                strResult = string.Empty;
                // -2 marks a timeout so that parseDeployResult can report TIMEOUT; every other
                // failure returns -1 with an empty result.
                if (webEx.Status == WebExceptionStatus.Timeout)
                {
                    return -2;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}] DeployCommandToProxy Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                strResult = string.Empty;
                return -1;
            }
        }

        // Add Or Update KeyValue pair to WSI
        public void AddOrUpdate(string key, string value)
        {
            // Setting the same key again replaces its pair, so a field appears at most once. Only
            // the value is URL-encoded; the key is used as given.
            kvs_[key] = string.Format("{0}={1}", key, HttpUtility.UrlEncode(value));
        }

        // Clear WSI
        public void Reset()
        {
            // Drops every field, including the ServerID the constructor added, so ServerID must be
            // added again before the next deploy.
            kvs_ = new Dictionary<string, string>();
        }
        #endregion public function
    }
}
