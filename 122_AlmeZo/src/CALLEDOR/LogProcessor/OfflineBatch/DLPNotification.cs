/*
 * Runs a scheduled export job and records the result of each user's export. A stored procedure
 * first decides whether an export is due and supplies the period, format, template and user scope.
 * A database function then lists the users to export for. For each user, an HTTP GET to a local
 * web page produces the export, and the returned file name is written back through a status
 * procedure. ScheduleTask drives this whole path, and SetConnectionPool must be called before it
 * because every database step uses the shared static pool. After the loop, the last-notification
 * time is stamped in a settings table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Security;
using System.Web;
using Microsoft.Win32;
using log4net;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    /// <summary>
    /// WebClient whose requests carry a configurable timeout in milliseconds. The default
    /// constructor uses 100000 ms (100 s), and ScheduleTask builds one with 600000 ms (10 minutes).
    /// </summary>
    public class WebClientExt : WebClient
    {
        int m_iTimeout;
        DateTime d = DateTime.MinValue;

        public int Timeout { get { return m_iTimeout; } set { m_iTimeout = value; } }

        /// <summary>
        /// Each request that DownloadString and the other WebClient calls create passes through
        /// here and picks up the current m_iTimeout. Changing Timeout later affects only requests
        /// created after the change.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request != null)
                request.Timeout = m_iTimeout;
            return request;
        }

        public WebClientExt() { m_iTimeout = 100000; }
        public WebClientExt(int iTimeout) { m_iTimeout = iTimeout; }
    }

    internal class DLPNotification
    {
        private static ILog m_log = LogManager.GetLogger(typeof(DLPNotification));
        /// <summary>
        /// Shared by all instances and set only through SetConnectionPool. If it is still null, the
        /// exception inside IsNeedToDoTsak is caught and logged, so ScheduleTask returns true
        /// without exporting.
        /// </summary>
        private static IConnectionPool m_dbConnPool = null;
        /// <summary>
        /// Created for each ScheduleTask run that gets past the task-list check, and disposed at
        /// the end of that run.
        /// </summary>
        private static WebClientExt m_webClient = null;
        /// <summary>
        /// Host, protocol and the two ports are filled by ReadWebConnectionData and joined into the
        /// export URL template.
        /// </summary>
        private static string m_strWebAddress;
        private static string m_strProtocol;
        private static string m_strPort;
        private static string m_strHTTPSPort;
        /// <summary>
        /// The export page puts this prefix at the start of its response on success; the rest of
        /// the response is taken as the exported file name.
        /// </summary>
        private const string EXPORT_SUCCESS_TOKEN = "__CALLEDOR_EXPORT_SUCCESS__";

        /// <summary>
        /// Stores the pool in a static field, so one call serves every DLPNotification instance.
        /// </summary>
        public static void SetConnectionPool(TmConnectionPool connPool)
        {
            m_dbConnPool = connPool;
            m_log.Info("[DLPNotification]: Set connection pool.");
        }

        /// <summary>
        /// Reads a string value under the product key in HKEY_LOCAL_MACHINE. Registry.GetValue
        /// returns the default when the value name is absent, and null when the key itself does not
        /// exist.
        /// </summary>
        private string FindRegistryKeyValue(string strKey, string strDefaultValue)
        {
            return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS\", strKey, strDefaultValue);
        }

        /// <summary>
        /// Builds a composite format string for the export page. Protocol, host and port come from
        /// configuration, and the eleven placeholders {0} to {10} are filled later by string.Format
        /// in ScheduleTask. On any exception the protocol falls back to https with ports 443 and
        /// 80, while m_strWebAddress keeps whatever value it held before the failure.
        /// </summary>
        private string ReadWebConnectionData()
        {
            string strPort = String.Empty;
            try
            {
                m_strWebAddress = FindRegistryKeyValue("WebAddress", "127.0.0.1");
                SystemConfigurationXmlWrapper xmlConfig = new SystemConfigurationXmlWrapper();
                xmlConfig.LoadFromFile("");

                m_strProtocol = xmlConfig.GetValueByParameterName("m_strProtocol");
                m_strPort = xmlConfig.GetValueByParameterName("m_uiWebServer_Port");
                m_strHTTPSPort = xmlConfig.GetValueByParameterName("m_uiWebServer_Https_Port");
            }
            catch
            {
                m_log.Warn("Read web connection data failed, use default values");
                m_strProtocol = "https";
                m_strHTTPSPort = "443";
                m_strPort = "80";
            }

            strPort = (m_strProtocol == "https") ? m_strHTTPSPort : m_strPort;
            return m_strProtocol + "://" + m_strWebAddress + ":" + strPort + "/Webapp/AdHocQuery/AdHocQuery_Processor.aspx?Action={0}&UserGuid={1}&From={2}&To={3}&DomainAccount={4}&IsCompOfficer={5}&Format={6}&Template={7}&Range={8}&UserScope={9}&IsIncidentReviewer={10}";
        }

        /// <summary>
        /// Sets the last-notification setting to the database's local time, formatted by CONVERT
        /// style 120 (yyyy-mm-dd hh:mi:ss). Exactly one row is expected, and any other count is
        /// only logged. Exceptions are logged and swallowed, so the caller always continues.
        /// </summary>
        private void UpdateTimeRecord()
        {
            try
            {
                using (var conn = m_dbConnPool.GetConnection())
                {
                    string commandText = "UPDATE tb_EventCenterSetting " +
                        "SET SettingValue = CONVERT(VARCHAR(36), dbo.fn_GetCALLEDORLocalTime(), 120) " +
                        "WHERE Event_ID = 'DLP_INCIDENT_SCHEDULED_SUMMARY' AND SettingField = 'IDCB_LastNotification'";
                    var sqlCmd = new SqlCommand {
                        CommandType = CommandType.Text,
                        CommandText = commandText,
                        Connection = conn.SqlConn
                    };

                    int recCount = sqlCmd.ExecuteNonQuery();
                    if (recCount != 1)
                    {
                        m_log.ErrorFormat("[DLPNotification]: Update time record (tb_EventCenterSetting) failed !, iRowCount = {0}", recCount);
                    }
                    sqlCmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                m_log.Error("[DLPNotification]: Update time record (tb_EventCenterSetting) failed !", ex);
            }
        }

        /// <summary>
        /// Asks the stored procedure whether an export is due and, if so, fills the ref arguments.
        /// It returns true only when the procedure returns exactly one row whose
        /// TriggerAttachmentProcess is "1" (csv) or "2" (xls). Any other value, another row count
        /// or an exception returns false and leaves the arguments as passed.
        /// </summary>
        private bool IsNeedToDoTsak(ref string strDateFrom, ref string strDateTo, ref string strFormat,
            ref string strTemplate, ref string strRange, ref string strUserScope)
        {
            DataTable dataTable = new DataTable();
            SqlDataAdapter sqlDataAdapter = null;
            SqlCommand cmd = null;
            bool bResult = false;
            // Command timeout in seconds. Configuration may raise it but never lower it below 180.
            int Timeout = 180;

            try
            {
                SystemConfigurationXmlWrapper systemConfig = new SystemConfigurationXmlWrapper();
                systemConfig.LoadFromFile("");
                string timeoutStr = systemConfig.GetValueByParameterName("m_iADNotificationDBCommandTimeoutInSec");
                if (timeoutStr != null || timeoutStr != "")
                {
                    if (Int32.TryParse(timeoutStr, out Timeout))
                    {
                        // Values below 180 are raised: a configured 60 becomes 180 and 300 stays
                        // 300. A non-numeric value also gives 180.
                        Timeout = Timeout < 180 ? 180 : Timeout;
                    }
                    else
                    {
                        Timeout = 180;
                    }
                }
            }
            catch (Exception ex)
            {
                Timeout = 180;
                m_log.Error("[DLPNotification]: Read m_iADNotificationDBCommandTimeoutInSec failed, use default value:" + Timeout, ex);
            }

            try
            {
                using (var conn = m_dbConnPool.GetConnection())
                {
                    cmd = new SqlCommand();
                    cmd.Connection = conn.SqlConn;
                    cmd.CommandText = "sp_DLP_ScheduledIncidentNotification";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = Timeout;
                    m_log.InfoFormat("[DLPNotification]: cmd.CommandTimeout = {0} sec", cmd.CommandTimeout);
                    sqlDataAdapter = new SqlDataAdapter(cmd);
                    sqlDataAdapter.Fill(dataTable);

                    // Zero rows or several rows are logged as an error and lead to false.
                    if (dataTable.Rows.Count == 1)
                    {
                        // For csv, only the period and user scope are read; template and range
                        // keep the caller's values, which are empty when called from ScheduleTask.
                        if (dataTable.Rows[0]["TriggerAttachmentProcess"].ToString().CompareTo("1") == 0)
                        {
                            strFormat = "csv";
                            strDateFrom = dataTable.Rows[0]["DurationStart"].ToString();
                            strDateTo = dataTable.Rows[0]["DurationEnd"].ToString();
                            strUserScope = dataTable.Rows[0]["DLPUserScope"].ToString();
                            bResult = true;
                        }
                        else if (dataTable.Rows[0]["TriggerAttachmentProcess"].ToString().CompareTo("2") == 0)
                        {
                            strFormat = "xls";
                            // For xls, Range carries the localized display name looked up in
                            // StringTable.xml for the configured language, and the template file
                            // comes from the procedure's row.
                            SystemConfigurationXmlWrapper systemConfig = new SystemConfigurationXmlWrapper(true);
                            String strLanguage = systemConfig.GetValueByParameterName("m_strTMS_Language");
                            systemConfig.ClearResource();
                            StringTableXmlWrapper dlpTplStrTable = new StringTableXmlWrapper(strLanguage);
                            dlpTplStrTable.LoadFromFile("StringTable.xml");
                            string identifierForSheetName = dlpTplStrTable.GetDisplayNameByID("RawLog", "SLF_PRODUCT_TVCS", "Internal");
                            dlpTplStrTable.ClearResource();
                            strRange = identifierForSheetName;
                            strTemplate = dataTable.Rows[0]["XLSTemplateFile"].ToString();
                            strDateFrom = dataTable.Rows[0]["DurationStart"].ToString();
                            strDateTo = dataTable.Rows[0]["DurationEnd"].ToString();
                            strUserScope = dataTable.Rows[0]["DLPUserScope"].ToString();
                            bResult = true;
                        }
                    }
                    else
                    {
                        m_log.Error("[DLPNotification]: sp_DLP_ScheduledIncidentNotification returns wrong table");
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.Error("[DLPNotification]: IsNeedToDoTsak() Failed", ex);
            }
            finally
            {
                // Runs on success and failure alike. The adapter is disposed only if it was
                // created before any exception.
                dataTable.Clear();
                dataTable.Dispose();

                if (sqlDataAdapter != null)
                    sqlDataAdapter.Dispose();
            }

            m_log.InfoFormat("[DLPNotification]: userScope = {0} ", strUserScope);
            return bResult;
        }

        /// <summary>
        /// Deletes each file directly inside ExportTmp under the install path; subfolders are not
        /// touched. A file that cannot be deleted is logged and skipped so the rest are still
        /// tried. A configuration or folder failure is logged once and ends the method.
        /// </summary>
        private void EmptyFolder()
        {
            m_log.Warn("[DLPNotification]: call EmptyFolder()");
            try
            {
                SystemConfigurationXmlWrapper oXmlConfiguration = new SystemConfigurationXmlWrapper();
                oXmlConfiguration.LoadFromFile("");
                string strPath = oXmlConfiguration.GetValueByParameterName("m_strTMS_InstallPath") + @"ExportTmp\";

                foreach (string strFile in System.IO.Directory.GetFiles(strPath))
                {
                    try
                    {
                        System.IO.File.Delete(strFile);
                    }
                    catch (Exception e)
                    {
                        m_log.WarnFormat("[DLPNotification]: Delete file \"{0}\" failed", strFile);
                        m_log.Warn(e.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.Warn("[DLPNotification]: EmptyFolder folder failed!", ex);
            }
        }

        /// <summary>
        /// Reports a job's outcome through the status procedure on a connection the caller owns and
        /// keeps open. A null file name is sent as SQL NULL, and bResult maps to Status 1 or 0.
        /// Returns false only when the call throws; the exception is logged, not rethrown.
        /// </summary>
        private bool UpdateStatusToDB(SqlConnection conn, string strJobID2, string strFileName, bool bResult)
        {
            bool bSuccess = true;
            try
            {
                int iResult = bResult ? 1 : 0;
                SqlCommand cmd = new SqlCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "sp_DLP_UpdateNotificationStatus";
                cmd.Connection = conn;
                cmd.Parameters.Add("@JobID2", SqlDbType.VarChar).Value = strJobID2;

                if (strFileName == null)
                    cmd.Parameters.Add("@FileName", SqlDbType.VarChar).Value = DBNull.Value;
                else
                    cmd.Parameters.Add("@FileName", SqlDbType.VarChar).Value = strFileName;

                cmd.Parameters.Add("@Status", SqlDbType.Int).Value = iResult;

                m_log.InfoFormat("[DLPNotification]: Update state to {0} on JobID2({1})", iResult, strJobID2);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                cmd = null;
            }
            catch (Exception e)
            {
                m_log.Error("[DLPNotification]: UpdateStatusToDB() failed!", e);
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Runs one export cycle and, whenever it returns normally, returns true, including when
        /// nothing is due, when the task list is empty or unreadable, and when single exports fail.
        /// The steps run in this order: the due check with its parameters, then the URL template
        /// and web client, then the task list, then the per-user exports, and last the time stamp.
        /// </summary>
        public bool ScheduleTask()
        {
            bool bResult = true;
            string strDateFrom = string.Empty;
            string strDateTo = string.Empty;
            string strFormat = string.Empty;
            string strTemplate = string.Empty;
            string strRange = string.Empty;
            string strUserGuid = string.Empty;
            string strJobID2 = string.Empty;
            string strDomainAccount = string.Empty;
            string strIsCompOfficer = string.Empty;
            string strIsIncidentReviewer = string.Empty;
            string strExportedFile = string.Empty;
            string strCompOfficerExportedFile = string.Empty;
            string strUserScope = string.Empty;
            string strExportURL = string.Empty;

            SqlDataReader sqlDataReader = null;
            DataTable dtTaskList = null;

            if (!IsNeedToDoTsak(ref strDateFrom, ref strDateTo, ref strFormat, ref strTemplate, ref strRange, ref strUserScope))
            {
                m_log.Info("[DLPNotification]: Do not need to do exporting job");
                return true;
            }

            strExportURL = ReadWebConnectionData();
            m_webClient = new WebClientExt(600000);

            // Replaces the process-wide certificate check. A certificate is accepted when it has
            // no policy errors, or with any errors when the request URI is a loopback address such
            // as the default 127.0.0.1. The setting stays in force after this method returns.
            ServicePointManager.ServerCertificateValidationCallback = (s, cert, chain, sslPolicyErrors) =>
                sslPolicyErrors == SslPolicyErrors.None
                || (s is HttpWebRequest && ((HttpWebRequest)s).RequestUri.IsLoopback);

            m_log.Info("[DLPNotification]: ============== START TO EXPORTING ==============");

            try
            {
                using (var conn = m_dbConnPool.GetConnection())
                {
                    // Each row describes one user job: UserGuid, JobID2, DomainAccount, and the
                    // compliance-officer and incident-reviewer flags.
                    string commandText = "SELECT * FROM dbo.fn_DLP_GetLogExportingList()";
                    SqlCommand cmd = new SqlCommand(commandText, conn.SqlConn);
                    cmd.CommandType = CommandType.Text;
                    sqlDataReader = cmd.ExecuteReader();
                    // The table is created only when rows exist. An empty list and a failed query
                    // both leave dtTaskList null, which ends the run before EmptyFolder and
                    // UpdateTimeRecord.
                    if (sqlDataReader != null && sqlDataReader.HasRows)
                    {
                        dtTaskList = new DataTable();
                        dtTaskList.Load(sqlDataReader);
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.Error("[DLPNotification]: Exporting failed with exception.", ex);
            }
            finally
            {
                if (sqlDataReader != null)
                    sqlDataReader.Close();
            }

            if (dtTaskList == null)
            {
                m_log.Warn("[DLPNotification]: no Guid in dtTaskList");
                return bResult;
            }

            bool bExported = false;
            // One connection is held for the whole loop and used by every status update.
            using (var conn = m_dbConnPool.GetConnection())
            {
                // Clears leftover files from the export folder before the first export of this
                // run.
                EmptyFolder();

                for (int i = 0; i < dtTaskList.Rows.Count; i++)
                {
                    m_log.InfoFormat("[DLPNotification]: =====> [EXPORT][{0}]", i);
                    // Reset per row so a value from the previous user is not carried over.
                    strExportedFile = string.Empty;

                    strUserGuid = dtTaskList.Rows[i]["UserGuid"].ToString();
                    strJobID2 = dtTaskList.Rows[i]["JobID2"].ToString();
                    strDomainAccount = dtTaskList.Rows[i]["DomainAccount"].ToString();
                    strIsCompOfficer = dtTaskList.Rows[i]["IsComplianceOfficer"].ToString();
                    strIsIncidentReviewer = dtTaskList.Rows[i]["IsIncidentReviewer"].ToString();

                    m_log.InfoFormat("[DLPNotification]: strUserGuid = {0}, strJobID2 = {1}, strDomainAccount = {2}, strIsCompOfficer = {3}, strIsIncidentReviewer = {4} ",
                        strUserGuid, strJobID2, strDomainAccount, strIsCompOfficer, strIsIncidentReviewer);
                    // Fills the eleven placeholders with Action fixed to SummarytoExportDLP.
                    // Free-text values are URL-encoded, while UserGuid and the two flags are
                    // inserted as read.
                    string strURL = string.Format(strExportURL, "SummarytoExportDLP", strUserGuid,
                        HttpUtility.UrlEncode(strDateFrom), HttpUtility.UrlEncode(strDateTo), HttpUtility.UrlEncode(strDomainAccount),
                        strIsCompOfficer, HttpUtility.UrlEncode(strFormat), HttpUtility.UrlEncode(strTemplate),
                        HttpUtility.UrlEncode(strRange), HttpUtility.UrlEncode(strUserScope), strIsIncidentReviewer);

                    m_log.Info("[DLPNotification]: strExportURL = " + strURL);

                    try
                    {
                        // Users with both flags "0" are never exported or recorded. Once one
                        // compliance officer's export has succeeded, later compliance officers are
                        // skipped without a status update. Example: officer A, officer B, reviewer
                        // C gives: A is exported, B is skipped, C is exported.
                        if ((bExported == true
                            && strIsCompOfficer == "1")
                            || (strIsCompOfficer == "0" && strIsIncidentReviewer == "0"))
                        {
                            strExportedFile = strCompOfficerExportedFile;
                            if (strIsCompOfficer == "0" && strIsIncidentReviewer == "0")
                            {
                                m_log.InfoFormat("[DLPNotification]: skip exporting and updating DB for Non Compliance Officer and Non Incident Reviewer");
                            }
                            else
                            {
                                m_log.InfoFormat("[DLPNotification]: skip exporting and updating DB for Compliance Officer");
                            }
                            continue;
                        }

                        DateTime startTime = DateTime.Now;
                        m_log.InfoFormat("[DLPNotification]:[{0}] Start to export for {1}", i, strDomainAccount);
                        // Blocks for up to the 10-minute client timeout. A timeout or HTTP error
                        // throws into the catch below, which logs it and moves to the next row
                        // without updating that job's status.
                        strExportedFile = m_webClient.DownloadString(strURL);
                        TimeSpan duration = DateTime.Now.Subtract(startTime);
                        m_log.InfoFormat("[DLPNotification]:[{0}] End of exporting for {1}. TimeSpan: ({2}:{3}:{4}.{5})",
                            i, strDomainAccount, duration.Hours, duration.Minutes, duration.Seconds, duration.Milliseconds);

                        // The response must begin with the success token. Otherwise the file name
                        // becomes null, and the job is still recorded, with a NULL file name.
                        if (!strExportedFile.StartsWith(EXPORT_SUCCESS_TOKEN))
                        {
                            strExportedFile = null;
                            m_log.ErrorFormat("[DLPNotification]: Exporting failed ({0})", strDomainAccount);
                        }
                        else
                        {
                            // Strips the token and keeps the remainder; for example, the token
                            // followed by report.csv gives report.csv.
                            strExportedFile = strExportedFile.Substring(EXPORT_SUCCESS_TOKEN.Length, strExportedFile.Length - EXPORT_SUCCESS_TOKEN.Length);
                            m_log.InfoFormat("[DLPNotification]: Exported file: {0}", strExportedFile);
                            // Only the first successful compliance-officer export with a non-empty
                            // UserGuid is remembered, and it enables the skip rule above for the
                            // remaining officers.
                            if (!bExported && strIsCompOfficer == "1" && strUserGuid != "")
                            {
                                bExported = true;
                                strCompOfficerExportedFile = strExportedFile;
                            }
                        }

                        // Status is always sent as 1 here. Success or failure is shown only by
                        // whether the file name is null.
                        UpdateStatusToDB(conn.SqlConn, strJobID2, strExportedFile, true);
                    }
                    catch (Exception ex)
                    {
                        m_log.Error("[DLPNotification]: Exporting failed with exception.", ex);
                    }
                }
            }

            // Runs after the loop whatever the per-row outcomes were.
            UpdateTimeRecord();

            m_webClient.Dispose();

            if (dtTaskList != null)
            {
                dtTaskList.Clear();
                dtTaskList.Dispose();
            }

            m_log.Info("[DLPNotification]: ============== END OF EXPORTING ==============");
            return bResult;
        }
    }
}
