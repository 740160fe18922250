/*
 * Finds the TMCM install through the 32-bit registry view, reads protocol, port and host name from
 * SystemConfiguration.xml under that path, and reads two single values from the database given by
 * ConfigUtility. SendSOAPRequest ties these together: it gets the connection parts, builds a URL
 * under WebApp/sCloudService.asmx, posts the parameters as a form body and passes the response
 * text to ParseSOAPResponse. The install path, the connection parts and the account ID are cached
 * in static fields after the first successful lookup, so later calls skip the registry, file and
 * database; nothing in the class clears these caches.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml;
using System.Data;
using log4net;
using Microsoft.Win32;
using System.Net;
using System.Text;
using System.Web;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data;
using AlmeZo.CALLEDOR.Web.Utilities;

namespace QuariVo
{
    public class CommonUtility
    {
        private static ILog m_log = LogManager.GetLogger(typeof(CommonUtility));
        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE, which GetTMCMInstallPath opens in the 32-bit view.
        /// </summary>
        public const string TMCM_REG_ROOT = @"SOFTWARE\AlmeZo\TVCS";
        public const string TMCM_REG_KEY_INSTALL_PATH = @"HomeDirectory";
        public const string TMCM_REG_KEY_VERSION = @"Version";
        public const string TMCM_REG_KEY_BUILD_NUM = @"BuildVersion";
        public const int SOAP_REQUEST_TIMEOUT_IN_SECS = 60;
        /// <summary>
        /// Stays null until the registry key is found, so every call retries the registry until
        /// then.
        /// </summary>
        private static string m_strInstallPath;
        private static string m_strSuperUserName;
        private static string m_TMCMHostName;
        private static string m_TMCMPort;
        private static string m_TMCMProtocol;

        public enum PRODUCT_TYPE
        {
            MCP = 0,
            WSI = 1,
            SCO = 2
        };

        /// <summary>
        /// Zero means success and every failure value is negative, with -99 as the catch-all, so a
        /// test for &lt; 0 covers all failures.
        /// </summary>
        public enum SAAS_ERROR_CODE
        {
            SUCCESS = 0,
            INVLAID_PARAMTER = -1,
            NETWORK_ERROR = -2,
            DB_ERROR = -3,
            AC_KEY_NOT_SUPOORTED = -4,
            UNKNOWN_ERROR = -99,
        };

        public static string GetTMCMInstallPath()
        {
            m_log.DebugFormat("GetTMCMInstallPath: GetTMCMInstallPath() >>>");
            // Only the first successful lookup touches the registry; later calls return the cached
            // string.
            if (string.IsNullOrEmpty(m_strInstallPath))
            {
                m_log.DebugFormat("GetTMCMInstallPath: Initial to get TMCM install path.");
                // Registry32 selects the 32-bit view, so on 64-bit Windows the key is read from
                // the WOW6432Node branch.
                RegistryKey localMachineKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
                RegistryKey tmcmKey = localMachineKey.OpenSubKey(TMCM_REG_ROOT, false);
                // If the key is missing, the method returns null; Path.Combine then throws
                // ArgumentNullException in callers, which GetTMCMConnectInfo catches and turns
                // into false.
                if (tmcmKey != null)
                {
                    // The fallback path is used only when the key exists but has no HomeDirectory
                    // value; the cast expects a string value.
                    m_strInstallPath = (string)tmcmKey.GetValue(TMCM_REG_KEY_INSTALL_PATH, @"C:\Program Files (x86)\AlmeZo\Control Manager");
                }
            }
            m_log.DebugFormat("GetTMCMInstallPath: TMCM Install Path={0}", m_strInstallPath);
            m_log.DebugFormat("GetTMCMInstallPath: GetTMCMInstallPath() <<<");
            return m_strInstallPath;
        }

        public static bool GetTMCMConnectInfo(ref string strProtocol, ref string strHostName, ref string strPort)
        {
            m_log.DebugFormat("GetTMCMConnectInfo: GetTMCMConnectInfo() >>>");
            bool retValue = false;

            try
            {
                // The file is re-read unless all three values are cached, so a call that stopped
                // after caching only the protocol makes the next call read every value again.
                if (string.IsNullOrEmpty(m_TMCMHostName) || string.IsNullOrEmpty(m_TMCMPort) || string.IsNullOrEmpty(m_TMCMProtocol))
                {
                    XmlDocument document = new XmlDocument();
                    document.Load(Path.Combine(GetTMCMInstallPath(), "SystemConfiguration.xml"));

                    // Each setting is a P element under Document/MSG, picked by its Name
                    // attribute, with the setting in its Value attribute; a P without Value throws
                    // NullReferenceException, which the catch turns into false.
                    XmlNode nodeProtocol = document.SelectSingleNode("//Document/MSG/P[@Name='m_strProtocol']");
                    if (nodeProtocol == null)
                    {
                        m_log.ErrorFormat("GetTMCMConnectInfo: Cannot find attribute 'm_strProtocol' in SystemConfiguration.xml.");
                        return retValue;
                    }
                    m_TMCMProtocol = nodeProtocol.Attributes["Value"].Value;

                    // HTTPS is the default, and the comparison is case-sensitive: "http" reads
                    // m_uiWebServer_Port, while "https" or "HTTP" reads m_uiWebServer_Https_Port.
                    string strPortAttribue = "m_uiWebServer_Https_Port";
                    if (m_TMCMProtocol == "http")
                    {
                        strPortAttribue = "m_uiWebServer_Port";
                    }
                    XmlNode nodePort = document.SelectSingleNode(string.Format("//Document/MSG/P[@Name='{0}']", strPortAttribue));
                    if (nodePort == null)
                    {
                        m_log.ErrorFormat("GetTMCMConnectInfo: Cannot find attribute '{0}' in SystemConfiguration.xml.", strPortAttribue);
                        return retValue;
                    }
                    m_TMCMPort = nodePort.Attributes["Value"].Value;

                    XmlNode nodeHostName = document.SelectSingleNode("//Document/MSG/P[@Name='m_strWebServer_HostName']");
                    if (nodeHostName == null)
                    {
                        m_log.ErrorFormat("GetTMCMConnectInfo: Cannot find attribute 'm_strWebServer_HostName' in SystemConfiguration.xml.");
                        return retValue;
                    }
                    m_TMCMHostName = nodeHostName.Attributes["Value"].Value;
                }

                // The ref arguments are written only on success; on false they keep whatever the
                // caller passed in.
                strHostName = m_TMCMHostName;
                strPort = m_TMCMPort;
                strProtocol = m_TMCMProtocol;
                retValue = true;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("GetTMCMConnectInfo: Exception={0}", ex.ToString());
                retValue = false;
            }
            m_log.DebugFormat("GetTMCMConnectInfo: GetTMCMConnectInfo() <<<");

            return retValue;
        }

        public static int GetCmdProcessorListenPort()
        {
            m_log.DebugFormat("GetCmdProcessorListenPort: GetCmdProcessorListenPort() >>>");
            int retValue = -1;
            // NOLOCK reads without shared locks, so the row may reflect uncommitted changes.
            string strSQL = "SELECT PI_ListenPort AS ListenPort FROM dbo.tb_ProcessInfo WITH(NOLOCK) WHERE PI_Name = 'ID_CMD_PROCESSOR'";
            // There is no try block here, so connection and query errors reach the caller.
            using (SqlConnection conn = new SqlConnection(ConfigUtility.GetConnectionString()))
            {
                DataTable dt = new DataTable();
                conn.Open();
                SqlDataAdapter SDA = new SqlDataAdapter(new SqlCommand(strSQL, conn) { CommandType = CommandType.Text, CommandTimeout = 30 });
                SDA.Fill(dt);
                // Returns -1 when no ID_CMD_PROCESSOR row exists; otherwise it uses the first row,
                // and the cast needs an int value in that column.
                if (dt.Rows.Count > 0)
                {
                    retValue = (int)dt.Rows[0]["ListenPort"];
                }
            }
            m_log.DebugFormat("GetCmdProcessorListenPort: GetCmdProcessorListenPort() <<<");
            return retValue;
        }

        public static string GetSuperUserName()
        {
            m_log.DebugFormat("GetSuperUserGuid: GetSuperUserGuid() >>>");
            // If the query finds no row, the field stays null and the next call queries again.
            if (string.IsNullOrEmpty(m_strSuperUserName))
            {
                // If several accounts match, the first row the server returns is used, and its ID
                // is turned into a string.
                string strSQL = "SELECT ID FROM tb_Account WITH(NOLOCK) WHERE Type = 1 AND Category = 1";
                using (SqlConnection conn = new SqlConnection(ConfigUtility.GetConnectionString()))
                {
                    conn.Open();
                    DataTable dt = new DataTable();
                    SqlDataAdapter SDA = new SqlDataAdapter(new SqlCommand(strSQL, conn) { CommandType = CommandType.Text, CommandTimeout = 30 });
                    SDA.Fill(dt);
                    if (dt.Rows.Count > 0)
                    {
                        m_strSuperUserName = dt.Rows[0]["ID"].ToString();
                    }
                }
            }
            m_log.DebugFormat("GetSuperUserGuid: GetSuperUserGuid() <<<");
            return m_strSuperUserName;
        }

        /// <summary>
        /// Returns the text of the root element and all its descendants, so
        /// &lt;string&gt;{"Result":0}&lt;/string&gt; gives {"Result":0}; malformed or empty input
        /// is logged and gives an empty string.
        /// </summary>
        public static string ParseSOAPResponse(string strResponse)
        {
            m_log.DebugFormat("ParseSOAPResponse: ParseSOAPResponse() >>>");
            string retValue = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(strResponse);
                XmlElement root = doc.DocumentElement;
                if (root != null)
                {
                    retValue = root.InnerText;
                }
                else
                {
                    m_log.ErrorFormat("ParseSOAPResponse: Cannot find the soap response JSON in the HTTP response.");
                    retValue = String.Empty;
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("ParseSOAPResponse: Exception={0}", ex.ToString());
                retValue = String.Empty;
            }

            m_log.DebugFormat("ParseSOAPResponse: ParseSOAPResponse() <<<");
            return retValue;
        }

        /// <summary>
        /// Returns the parsed text for HTTP 200, an empty string for any other status that does not
        /// throw or when parsing fails, and null when connection info is missing or any exception
        /// occurs, so callers must handle both null and empty.
        /// </summary>
        public static string SendSOAPRequest(string strAPIName, Dictionary<string,string> dictParam)
        {
            m_log.DebugFormat("SendSOAPRequest: SendSOAPRequest() >>>");
            string retValue = string.Empty;
            try
            {                
                WebApiSessionIDHelper WGFHelper = new WebApiSessionIDHelper();
                string strProtocol = string.Empty;
                string strPort = string.Empty;
                string strHostName = string.Empty;

                string strPublicKeyFilePath = Path.Combine(GetTMCMInstallPath(), @"WebUI\download\SSO_PKI_PublicKey.pem");
                string strPrivateKeyFilePath = Path.Combine(GetTMCMInstallPath(), @"Certificate\SSO_PKI_PrivateKey.pem");

                if (GetTMCMConnectInfo(ref strProtocol, ref strHostName, ref strPort) == false)
                {
                    m_log.ErrorFormat("SendSOAPRequest: Fail to get TMCM connecting information.");
                    return null;
                }
                string strURI = String.Format(@"{0}://{1}:{2}/WebApp/sCloudService.asmx/{3}", strProtocol, strHostName, strPort, strAPIName);
                string strParam = string.Empty;
                // Each pair becomes key=value&, with the value URL-encoded, so {a:"x y"} gives
                // "a=x+y&". A null dictionary throws here and the method returns null.
                foreach (KeyValuePair<String, String> pair1 in dictParam)
                {
                    strParam += string.Format("{0}={1}&", pair1.Key, HttpUtility.UrlEncode(pair1.Value));
                }
                // UrlEncode output is ASCII, so ASCII encoding keeps the encoded values intact.
                byte[] bytePostData = Encoding.ASCII.GetBytes(strParam);

                m_log.DebugFormat("SendSOAPRequest: TMCM SOAP URI={0}", strURI);
                HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create(strURI);
                // A new cookie container is set before the helper calls, which receive the request
                // by reference together with the connection parts.
                oRequest.CookieContainer = new CookieContainer();
                // The helper calls must come before GetRequestStream, because HttpWebRequest
                // headers cannot be changed once the body has been started.
                WGFHelper.AttachWebApiSessionID(strProtocol, strHostName, strPort, ref oRequest);
                WGFHelper.AttachWGFValidationItem(null, strProtocol, strHostName, strPort, ref oRequest);
                oRequest.Method = "POST";
                oRequest.ContentType = "application/x-www-form-urlencoded;";
                // ContentLength must equal the number of bytes written below, or the request
                // fails.
                oRequest.ContentLength = bytePostData.Length;
                // 60 seconds in milliseconds, the same value as SOAP_REQUEST_TIMEOUT_IN_SECS.
                oRequest.Timeout = 60 * 1000;
                using (Stream stream = oRequest.GetRequestStream())
                {
                    stream.Write(bytePostData, 0, bytePostData.Length);
                }

                using (HttpWebResponse oResponse = (HttpWebResponse)oRequest.GetResponse())
                {
                    // GetResponse throws WebException for 4xx and 5xx, so the else branch sees
                    // only non-error statuses other than 200.
                    if (oResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream streamResponse = oResponse.GetResponseStream())
                        {
                            using (StreamReader stReader = new StreamReader(streamResponse))
                            {
                                string strRes = stReader.ReadToEnd();
                                m_log.DebugFormat("{0}: To({1}), Result({2})", MethodInfo.GetCurrentMethod().Name, strURI, strRes);
                                retValue = ParseSOAPResponse(strRes);
                            }
                        }
                        m_log.DebugFormat("SendSOAPRequest: SOAP response={0}", retValue);
                    }
                    else
                    {
                        m_log.ErrorFormat("SendSOAPRequest: Fail to send request to '{0}'. Http status code = {1}", strURI, (int)oResponse.StatusCode);
                    }
                }
            }
            catch (WebException weEx)
            {
                // When the server sent an error body, that body is logged instead of the exception
                // text; both paths return null.
                if (weEx.Response != null)
                {
                    using (Stream streamResponse = weEx.Response.GetResponseStream())
                    {
                        string strRes = new StreamReader(streamResponse).ReadToEnd();
                        m_log.ErrorFormat("SendSOAPRequest: Http exception={0}", strRes);
                        retValue = null;
                    }
                }
                else
                {
                    m_log.ErrorFormat("SendSOAPRequest: Http exception={0}", weEx.ToString());
                    retValue = null;
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("SendSOAPRequest: Exception={0}", ex.ToString());
                retValue = null;
            }
            m_log.DebugFormat("SendSOAPRequest: SendSOAPRequest() <<<");
            return retValue;
        }
    }
}
