/*
 * Exports pending detection notifications: each public method passes a fixed event key to
 * GenericEventNotification, which has IsNeedToDoTask run that key's stored procedure and return
 * its rows. Each row is serialised to JSON and sent as a GET request to a URL that
 * ReadWebConnectionData builds from the registry and configuration XML. The reply supplies an
 * exported file name, which UpdateStatusToDB saves per JobID2. SetConnectionPool must be called
 * first; until then IsNeedToDoTask fails in its catch and nothing is exported. The pool, web
 * client and address fields are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Web;
using log4net;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using Microsoft.Win32;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    /// <summary>
    /// Holds the per-instance event-to-procedure map; all other state is static.
    /// </summary>
    class DDINotification
    {
        /// <summary>
        /// Maps an event key to the stored procedure that lists its pending notifications; filled
        /// lazily by initEventSPDict, so it stays empty until the first IsNeedToDoTask call.
        /// </summary>
        private Dictionary<string, string> m_EventSPDict = new Dictionary<string, string>();

        private static ILog m_log = LogManager.GetLogger(typeof(DDINotification));

        /// <summary>
        /// Null until SetConnectionPool runs; both IsNeedToDoTask and GenericEventNotification take
        /// connections from it.
        /// </summary>
        private static IConnectionPool m_dbConnPool = null;

        /// <summary>
        /// Created anew at the start of each export run in GenericEventNotification and disposed
        /// when that run's row loop finishes.
        /// </summary>
        private static WebClientExt m_webClient;

        private static string m_strWebAddress;

        private static string m_strProtocol;

        private static string m_strPort;

        private static string m_strHTTPSPort;

        /// <summary>
        /// A reply must begin with this prefix to count as a success; the text after it is taken as
        /// the exported file name.
        /// </summary>
        private const string EXPORT_SUCCESS_TOKEN = "__CALLEDOR_EXPORT_SUCCESS__";

        private const string REGISTRY_HIVE_KEY = "HKEY_LOCAL_MACHINE\\SOFTWARE\\AlmeZo\\DALVADEX\\";

        /// <summary>
        /// Used both as the default command timeout and as the lower bound for a configured one.
        /// </summary>
        private const int DEFAULT_DB_COMMAND_TIMEOUT_IN_SEC = 180;

        /// <summary>
        /// Constructor
        /// </summary>
        public DDINotification()
        {
        }

        /// <summary>
        /// Init Event- stored procedure dictionary
        /// </summary>
        private void initEventSPDict()
        {
            // Guard against refilling: Dictionary.Add throws on a duplicate key, so a second call
            // would fail without it.
            if (m_EventSPDict.Count > 0)
                return;
            m_EventSPDict.Add("VIRTUAL_ANALYSIS_DETECTION", "sp_DDI_VirtualAnalysisDetectionNotification");
            m_EventSPDict.Add("HIGH_RISK_DETECTION", "sp_DDI_HighRiskDetectionNotification");
            m_EventSPDict.Add("SHA1_DENY_DETECTION", "sp_DDI_SHA1DenyDetectionNotification");
            m_EventSPDict.Add("KNOWN_ATTACK_DETECTION", "sp_DDI_KnownAttackDetectionNotification");
            m_EventSPDict.Add("POTENTIAL_EXPLOIT_FOUND", "sp_DDI_PotentialExploitFoundNotification");
            m_EventSPDict.Add("STEALTH_PROGRAMS_FOUND", "sp_DDI_StealthProgramsFoundNotification");
            m_EventSPDict.Add("WORMS_VIRUS_PROPAGATION_FOUND", "sp_DDI_WormsVirusPropagationFoundNotification");
            m_EventSPDict.Add("CORRELATED_INCIDENTS", "sp_DDI_CorrelatedIncidentsNotification");
        }

        /// <summary>
        /// Stores the pool behind the IConnectionPool interface; it must run before any
        /// notification method.
        /// </summary>
        public static void SetConnectionPool(TmConnectionPool connPool)
        {
            m_dbConnPool = connPool;
            m_log.Info("[DDINotification]: Set connection pool.");
        }

        /// <summary>
        /// FindRegistryKeyValueString
        /// </summary>
        /// <param name="strKey">string</param>
        /// <returns>string</returns>
        private string FindRegistryKeyValue(string strKey, string strDefaultValue)
        {
            // Registry.GetValue returns the default when the value name is missing; the cast
            // throws if the stored value is not a string.
            return (string)Registry.GetValue(REGISTRY_HIVE_KEY, strKey, strDefaultValue);
        }

        /// <summary>
        /// Read web connection data from xml configuration
        /// </summary>
        /// <returns></returns>
        private string ReadWebConnectionData()
        {
            #region read web configuration file
            string strWebPort = string.Empty;
            try
            {
                // Everything in this try feeds the catch below, which resets the protocol and
                // ports only; m_strWebAddress keeps whatever value it already held.
                m_strWebAddress = FindRegistryKeyValue("WebAddress", "127.0.0.1");
                SystemConfigurationXmlWrapper sysConfigXml = new SystemConfigurationXmlWrapper();
                sysConfigXml.LoadFromFile("");
                m_strProtocol = sysConfigXml.GetValueByParameterName("m_strProtocol");
                m_strPort = sysConfigXml.GetValueByParameterName("m_uiWebServer_Port");
                m_strHTTPSPort = sysConfigXml.GetValueByParameterName("m_uiWebServer_Https_Port");
            }
            catch
            {
                m_log.Warn("Read web connection data failed, use default values");
                m_strProtocol = "https";
                m_strHTTPSPort = "443";
                m_strPort = "80";
            }

            // Any protocol other than exactly "https", including a null one, picks the plain port,
            // e.g. the fallback values give https with port 443.
            if (m_strProtocol == "https")
                strWebPort = m_strHTTPSPort;
            else
                strWebPort = m_strPort;
            // Address and port are joined in directly, leaving three placeholders for
            // string.Format: action, event ID and URL-encoded data.
            string strFormatString = m_strProtocol + "://" + m_strWebAddress + ":" + strWebPort + "/Webapp/AdHocQuery/AdHocQuery_Processor.aspx?Action={0}&EventID={1}&data={2}";
            #endregion
            return strFormatString;
        }

        /// <summary>
        /// Check if event is enabled or -1
        /// </summary>
        /// <param name="strEvent"></param>
        /// <returns></returns>
        private bool IsNeedToDoTask(string strEvent, out DataTable result)
        {
            // Must run before the lookups into m_EventSPDict below.
            initEventSPDict();
            DataTable dt = new DataTable();
            SqlDataAdapter adpt = null;
            SqlCommand cmd = null;
            bool ret = false;
            int iADNotificatinDbCommandTimeoutInSec = DEFAULT_DB_COMMAND_TIMEOUT_IN_SEC;
            // Created before the try so the caller gets an empty, non-null table even when the
            // query fails.
            result = new DataTable();
            try
            {
                SystemConfigurationXmlWrapper sysConfigXml = new SystemConfigurationXmlWrapper();
                sysConfigXml.LoadFromFile("");
                string strTimeoutValuse = sysConfigXml.GetValueByParameterName("m_iADNotificationDBCommandTimeoutInSec");
                if (strTimeoutValuse != null || strTimeoutValuse != "")
                {
                    // A parsed value below 180 is raised to 180, e.g. "60" gives 180 and "600"
                    // stays 600; an unparsable or null string gives 180.
                    if(int.TryParse(strTimeoutValuse, out iADNotificatinDbCommandTimeoutInSec))
                    {
                        iADNotificatinDbCommandTimeoutInSec = (iADNotificatinDbCommandTimeoutInSec < DEFAULT_DB_COMMAND_TIMEOUT_IN_SEC) ? DEFAULT_DB_COMMAND_TIMEOUT_IN_SEC : iADNotificatinDbCommandTimeoutInSec;
                    }
                    else
                    {
                        iADNotificatinDbCommandTimeoutInSec = DEFAULT_DB_COMMAND_TIMEOUT_IN_SEC;
                    }
                }
                
            }
            catch (Exception ex)
            {
                iADNotificatinDbCommandTimeoutInSec = DEFAULT_DB_COMMAND_TIMEOUT_IN_SEC;
                m_log.Error("[DDINotification]: Read m_iADNotificationDBCommandTimeoutInSec failed, use default value:" + iADNotificatinDbCommandTimeoutInSec, ex);
            }

            try
            {
                // The connection is released at the end of the using block; rows are read fully
                // into result before that.
                using (IAutoConn autoConn = m_dbConnPool.GetConnection())
                {
                    // An event key missing from m_EventSPDict throws KeyNotFoundException here,
                    // which the catch below turns into a false return.
                    m_log.DebugFormat("[DDINotification]: strEvent={0}, sp={1}", strEvent, m_EventSPDict[strEvent].ToString());
                    cmd = new SqlCommand();
                    cmd.Connection = autoConn.SqlConn;
                    cmd.CommandText = m_EventSPDict[strEvent].ToString();
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = iADNotificatinDbCommandTimeoutInSec;
                    m_log.InfoFormat("[DDINotification]: cmd.CommandTimeout = {0} sec", cmd.CommandTimeout);
                    adpt = new SqlDataAdapter(cmd);
                    // Fill copies every row the procedure returns into result; ret becomes true
                    // only when at least one row arrived.
                    adpt.Fill(result);

                    if (result.Rows.Count > 0)
                    {
                        ret = true;
                        m_log.InfoFormat("[DDINotification]: get notification list success");
                    }
                    else
                    {
                        m_log.DebugFormat("[DDINotification]: {0} returns no record", m_EventSPDict[strEvent].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a null pool, unknown key or SQL error, is only logged, and
                // the false return makes the caller treat it as no work.
                m_log.Error("[DDINotification]: IsNeedToDoTsak() Failed", ex);
            }
            finally
            {
                // Only the local dt and the adapter are disposed here; result is handed back to
                // the caller.
                dt.Clear();
                dt.Dispose();
                if (adpt != null)
                    adpt.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Generic Data Exporting
        /// </summary>
        /// <param name="strEvent">string</param>
        /// <returns>bool</returns>
        private bool GenericEventNotification(string strEvent)
        {
            m_log.DebugFormat("================== DDI Notification start ===================");
            bool retValue = true;
            string strJobID2 = string.Empty;
            string strSID = string.Empty;
            string strAdvSearchID = string.Empty;
            string strFileName = string.Empty;
            string strFormatString = string.Empty;
            DataTable dt = null;

            m_log.DebugFormat("[DDINotification] strEvent={0}", strEvent);
            // A false result covers both "no rows" and "query failed", and in both cases the
            // method returns true without exporting.
            if (!IsNeedToDoTask(strEvent, out dt))
            {
                m_log.Info("[DDINotification]: Do not need to do exporting job");
                return true;
            }
            string strCmd = string.Empty;
            strFormatString = ReadWebConnectionData();
            m_webClient = new WebClientExt(10 * 60 * 1000);
            // This callback is process-wide through ServicePointManager and stays set after the
            // method ends; it accepts certificates without policy errors, or any certificate when
            // the request URI is a loopback address.
            ServicePointManager.ServerCertificateValidationCallback = delegate(object s, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None || (s is HttpWebRequest && ((HttpWebRequest)s).RequestUri.IsLoopback); };
            m_log.Info("[DDINotification]: *********************** START TO EXPORTING ***********************");
            // One connection is held for all status updates of this run; an exception from
            // GetConnection is not caught here and leaves the method.
            using (IAutoConn m_AutoConn = m_dbConnPool.GetConnection())
            {
                strFileName = string.Empty;
                foreach (DataRow dtRow in dt.Rows)
                {
                    Dictionary<string, string> jsonDict = new Dictionary<string, string>();
                    string jsonStmt = string.Empty;
                    // Each row must carry a JobID2 column; a missing column throws outside the
                    // per-row try, which ends the whole run.
                    strJobID2 = dtRow["JobID2"].ToString();
                    foreach (DataColumn dtCol in dt.Columns)
                    {
                        // DateTime columns use the invariant culture so the text does not vary
                        // with machine locale; a DBNull in such a column fails the cast and ends
                        // the run.
                        if (dtCol.DataType == typeof(DateTime))
                        {
                            m_log.Info("[DDINotification] :DateTime");
                            jsonDict.Add(dtCol.ColumnName, ((DateTime)dtRow[dtCol]).ToString(CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            m_log.Info("[DDINotification] :others");
                            // Other columns use ToString, so a DBNull becomes an empty string in
                            // the JSON.
                            jsonDict.Add(dtCol.ColumnName, dtRow[dtCol].ToString());
                       }
                    }
                    #region SummaryToExport
                    // Produces a flat JSON object whose keys are the column names and whose values
                    // are all strings.
                    jsonStmt = Newtonsoft.Json.JsonConvert.SerializeObject(jsonDict);
                    // UrlEncode keeps the JSON's quotes and braces intact inside the data query
                    // parameter.
                    string strExportURL = string.Format(strFormatString, "SummaryToExportDDI", strEvent, HttpUtility.UrlEncode(jsonStmt));
                    m_log.Info("[DDINotification]: strExportURL = " + strExportURL);
                    try
                    {
                        DateTime startTime = DateTime.Now;
                        strFileName = m_webClient.DownloadString(strExportURL);
                        DateTime endTime = DateTime.Now;
                        TimeSpan exportTs = endTime.Subtract(startTime);
                        m_log.InfoFormat("[DDINotification]: End of exporting, {0}", strFileName);
                        // e.g. a reply "__CALLEDOR_EXPORT_SUCCESS__a.csv" leaves "a.csv" after the
                        // prefix is stripped below.
                        if (!strFileName.StartsWith(EXPORT_SUCCESS_TOKEN))
                        {
                            // A null name is written as DBNull by UpdateStatusToDB; the status
                            // flag passed is true either way, so a failed export shows only in the
                            // file name.
                            strFileName = null;
                            m_log.ErrorFormat("[DDINotification]: Exporting failed.");
                        }
                        else
                        {
                            // filtering
                            strFileName = strFileName.Substring(EXPORT_SUCCESS_TOKEN.Length, strFileName.Length - EXPORT_SUCCESS_TOKEN.Length);
                            m_log.InfoFormat("[DDINotification]: Exported file: {0}", strFileName);
                        }

                        // update to db
                        UpdateStatusToDB(m_AutoConn.SqlConn, strJobID2, strFileName, true, strEvent);

                    }
                    catch (Exception ex)
                    {
                        // A thrown request skips UpdateStatusToDB for this row, leaving its stored
                        // status unchanged; the loop continues with the next row.
                        m_log.Error("[DDINotification]: Exporting failed with exception.", ex);
                    }
                    #endregion //SummaryToExport
                }
            }

            // Not reached when an exception escapes the loop above.
            m_webClient.Dispose();
            m_log.Info("[DDINotification]: ********************** END OF EXPORTING ***************************");
            m_log.DebugFormat("================== DDI Notification end ===================");
            return retValue;
        }
        /// <summary>
        /// Virtual Analyzer Detection Event Notification
        /// </summary>
        /// <returns></returns>
        public bool VADNotification()
        {
            // Each wrapper passes one key that must match an entry in m_EventSPDict; otherwise
            // IsNeedToDoTask fails and nothing is exported.
            return GenericEventNotification("VIRTUAL_ANALYSIS_DETECTION");
        }

        /// <summary>
        /// Runs the export for HIGH_RISK_DETECTION through sp_DDI_HighRiskDetectionNotification.
        /// </summary>
        public bool HighRiskDetectionNotification()
        {
            return GenericEventNotification("HIGH_RISK_DETECTION");
        }

        /// <summary>
        /// Runs the export for SHA1_DENY_DETECTION.
        /// </summary>
        public bool SHA1DenyDetectionNotification()
        {
            return GenericEventNotification("SHA1_DENY_DETECTION");
        }

        /// <summary>
        /// Runs the export for KNOWN_ATTACK_DETECTION.
        /// </summary>
        public bool KnownAttackDetectionNotification()
        {
            return GenericEventNotification("KNOWN_ATTACK_DETECTION");
        }

        /// <summary>
        /// Runs the export for POTENTIAL_EXPLOIT_FOUND.
        /// </summary>
        public bool PotentialExploitFoundNotification()
        {
            return GenericEventNotification("POTENTIAL_EXPLOIT_FOUND");
        }

        /// <summary>
        /// Runs the export for STEALTH_PROGRAMS_FOUND.
        /// </summary>
        public bool StealthProgramsFoundNotification()
        {
            return GenericEventNotification("STEALTH_PROGRAMS_FOUND");
        }

        /// <summary>
        /// Runs the export for WORMS_VIRUS_PROPAGATION_FOUND.
        /// </summary>
        public bool WormsVirusPropagationFoundNotification()
        {
            return GenericEventNotification("WORMS_VIRUS_PROPAGATION_FOUND");
        }

        /// <summary>
        /// Runs the export for CORRELATED_INCIDENTS.
        /// </summary>
        public bool CorrelatedIncidentsNotification()
        {
            return GenericEventNotification("CORRELATED_INCIDENTS");
        }        

        /// <summary>
        /// Update status and export file to DB
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="strJobID2"></param>
        /// <param name="strFileName"></param>
        /// <param name="bResult"></param>
        /// <param name="strEvent"></param>
        /// <returns></returns>
        private bool UpdateStatusToDB(SqlConnection conn,
                                       string strJobID2,
                                       string strFileName,
                                       bool bResult,
                                       string strEvent)
        {
            // Returns false when any step throws; the only shown caller does not read the result.
            bool retValue = true;
            try
            {
                // Maps the flag to the integer stored as @Status: true gives 1, false gives 0.
                int iResult = (bResult == true) ? 1 : 0;
                SqlCommand dbCmd = new SqlCommand();
                dbCmd.CommandType = CommandType.StoredProcedure;
                dbCmd.CommandText = "sp_DDI_UpdateNotificationStatus";
                // The caller's connection is used as is; ExecuteNonQuery needs it open.
                dbCmd.Connection = conn;
                dbCmd.Parameters.Add("@JobID2", SqlDbType.VarChar).Value = strJobID2;
                // A parameter whose Value is null is not sent at all, so a missing file name is
                // passed explicitly as DBNull.
                if (strFileName == null)
                {
                    dbCmd.Parameters.Add("@FileName", SqlDbType.VarChar).Value = System.DBNull.Value;
                }
                else
                {
                    dbCmd.Parameters.Add("@FileName", SqlDbType.VarChar).Value = strFileName;
                }
                dbCmd.Parameters.Add("@Status", SqlDbType.Int).Value = iResult;
                // The event key goes in as NVarChar of up to 256 characters alongside the job ID.
                dbCmd.Parameters.Add("@EventID", SqlDbType.NVarChar, 256).Value = strEvent;
                m_log.InfoFormat("[DDINotification]: Update state to {0} on JobID2({1})", iResult, strJobID2);
                dbCmd.ExecuteNonQuery();
                dbCmd.Dispose();
                dbCmd = null;
            }
            catch (Exception ex)
            {
                m_log.Error("[DDINotification]: UpdateStatusToDB() failed!", ex);
                retValue = false;
            }
            return retValue;
        }
    }
}
