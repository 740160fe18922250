/*
 * Shared helpers for the report wizard web pages: localized severity column names, date-range
 * formatting, file and directory locations, XML escaping, template and tree-node database access,
 * and cascade IPC calls. Most locations come from the system configuration file and are cached in
 * static fields on first use, with GetInstallPath as the base for the directory getters.
 * GetLoggerLocation supplies the Web.Config path that CasReportUtility hands to log4net on each
 * construction. The database helpers in ReportUtility open their own connection from
 * "db_CMConnectionString" per call, while CasReportUtility reuses one connection and command per
 * instance. ReportVersionAccessControl keeps static flags that its Init methods must set before
 * the getters mean anything.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Text;
using System.Xml;
using System.IO;

using log4net;



using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.TMCM.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>
    /// Holds constants and localized column names for report templates. Its static initializer
    /// reads HttpContext.Current, so the class must first be touched while a web request is
    /// running.
    /// </summary>
    public static class TemplateEnhance
    {
        public const string SeverityStringTable = "DDI_LogSeverity";
        public const string ECESeverityStringTable = "DDI_ECE_Severity";
        public const string SeverityPrefix = "DDI_LogSeverity_";
        public const string ECESeverityPrefix = "DDI_ECE_Severity_";
        public const string NotAvailableStringID = "DDI_PoC_Report_File_Not_Available";
        public const string NotAvailableStringTable = "DDI_PoC_Report";
        const string TempID_TOP10CnCServerMap = "A518AD8B-DCD6-4A9C-80BD-525250235DCF";
        public const int iECESeverityLevel = 10;
        /// <summary>
        /// Loaded once per application domain from App_Data/StringTable.xml under the site root,
        /// using the membership code page. Static initializers run in text order, so this field
        /// must stay above the two name lookups that use it.
        /// </summary>
        private static AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.StringTableXmlWrapper m_StringTable = (AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.StringTableXmlWrapper)XmlUtility.XmlResourceManager.GetStringTableResource(System.Web.HttpContext.Current.Server.MapPath("~/App_Data/StringTable.xml"), AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership.CALLEDOR_MembershipUser.CodePage);

        /// <summary>
        /// Localized header for the severity column, resolved once from the string table with the
        /// same code page as the table load.
        /// </summary>
        private static string m_SeverityColName = m_StringTable.GetDisplayNameByID("SuspiciousThreat_TOP10VADetection_Severity", "SLF_PRODUCT_TVCS", "AdHocField", AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership.CALLEDOR_MembershipUser.CodePage);
        private static string m_ECESeverityColName = m_StringTable.GetDisplayNameByID("SuspiciousThreat_TOP10AffectedHost_Host_Severity", "SLF_PRODUCT_TVCS", "AdHocField", AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership.CALLEDOR_MembershipUser.CodePage);

        /// <summary>
        /// Seeded with the one template ID that gets a map. The getter hands out this same list
        /// object, so an entry a caller adds is seen by every later caller.
        /// </summary>
        private static List<string> m_mapList = new List<string>(new string[] { TempID_TOP10CnCServerMap });

        public static List<string> ShowMapTmpIDList
        {
            get { return m_mapList; }
        }

        public static string SeverityColName
        {
            get { return m_SeverityColName; }
        }

        public static string ECESeverityColName
        {
            get { return m_ECESeverityColName; }
        }

        /// <summary>
        /// Script tags for the map pages. Their sources are relative paths two folders up, so they
        /// resolve only from pages two levels below the folder that holds js.
        /// </summary>
        public const string IncludeMapJS = "<script type=\"text/javascript\" src=\"../../js/highmaps.js\"></script>\n" +
            "<script type=\"text/javascript\" src=\"../../js/highmaps_page.js\"></script>\n" +
            "<script type=\"text/javascript\" src=\"../../js/world.js\"></script>\n";
    }

    /// <summary>
    /// Start and End are public fields with no check that Start precedes End. The string properties
    /// format them with the UtilityRes patterns, full date-time or date only.
    /// </summary>
    public class TimeRange
    {
        public DateTime Start;
        public DateTime End;

        public string StartTime
        {
            get { return Start.ToString(UtilityRes.DateTimePattern); }
        }

        public string EndTime
        {
            get { return End.ToString(UtilityRes.DateTimePattern); }
        }

        public string StartDay
        {
            get { return Start.ToString(UtilityRes.DatePattern); }
        }

        public string EndDay
        {
            get { return End.ToString(UtilityRes.DatePattern); }
        }
    }

    public class ReportUtility
    {
        /// <summary>
        /// Each cached path starts empty and is filled on its first getter call. If configuration
        /// gives an empty value, the file is read again on the next call.
        /// </summary>
        private static string m_InstallPath = string.Empty;
        private static string m_InstallLang = string.Empty;
        private static string m_ReportExportDir = string.Empty;
        private static string m_ReportTemplateDir = string.Empty;
        private static string m_CustomTemplateDir = string.Empty;
        private static string m_XsdPath = string.Empty;
        private static string m_LoggerLocation = string.Empty;
        private static string m_ServerUrl = string.Empty;
        /// <summary>
        /// Built once from the database by GetCM2TemplateDoc and then returned to every caller.
        /// </summary>
        private static XmlDocument m_CM2TemplateDoc;        // store the template info of cm2.5 for displaying

        private static TemplateProfileQuery m_TemplateProfileQuery;

        /// <summary>
        /// Every directory getter appends a relative path such as "WebUI\exports\" directly to this
        /// value, so the configured install path must end with a backslash.
        /// </summary>
        public static string GetInstallPath()
        {
            if (m_InstallPath == string.Empty)
            {
                SystemConfigurationXmlWrapper systemConfigWrapper = new SystemConfigurationXmlWrapper();
                systemConfigWrapper.LoadFromFile();

                m_InstallPath = systemConfigWrapper.GetValueByParameterName("m_strTMS_InstallPath");
            }
            return m_InstallPath;
        }

        public static string GetCMServerURL()
        {
            if (m_ServerUrl == string.Empty)
            {
                SystemConfigurationXmlWrapper systemConfigWrapper = new SystemConfigurationXmlWrapper();
                systemConfigWrapper.LoadFromFile();

                String ipStr = systemConfigWrapper.GetValueByParameterName("m_strLoopBackIP");
                String protocal = "http";
                String port = "";

                if (CALLEDOR_MembershipUser.WebSecurityLevel >= (int)AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership.CALLEDOR_WebSecurityLevel.Strict)
                {
                    protocal = "https";
                    port = systemConfigWrapper.GetValueByParameterName("m_uiWebServer_Https_Port");
                }
                else
                {
                    port = systemConfigWrapper.GetValueByParameterName("m_uiWebServer_Port");
                }
                m_ServerUrl = string.Format("{0}://{1}:{2}/", protocal, ipStr, port);
            }
            return m_ServerUrl;
        }

        public static string GetInstallLanguage()
        {
            if (m_InstallLang == string.Empty)
            {
                SystemConfigurationXmlWrapper systemConfigWrapper = new SystemConfigurationXmlWrapper();
                systemConfigWrapper.LoadFromFile();

                m_InstallLang = systemConfigWrapper.GetValueByParameterName("m_strTMS_Language");
            }
            return m_InstallLang;
        }

        /// <summary>
        /// Joins the install path with a schema path from configuration, so the configured value
        /// must be relative to the install folder.
        /// </summary>
        public static string GetXsdPath()
        {
            if (m_XsdPath == string.Empty)
            {
                SystemConfigurationXmlWrapper systemConfigWrapper = new SystemConfigurationXmlWrapper();
                systemConfigWrapper.LoadFromFile();

                m_XsdPath = GetInstallPath() + systemConfigWrapper.GetValueByParameterName("m_adhocQuerySchemaFilePath");
            }

            return m_XsdPath;
        }

        public static string GetReportExportDirectory()
        {
            if (m_ReportExportDir == string.Empty)
            {
                m_ReportExportDir = GetInstallPath() + @"WebUI\exports\OutputReports\";
            }
            return m_ReportExportDir;
        }

        /// <summary>
        /// Not cached, unlike the other directory getters: it calls GetInstallPath and rebuilds the
        /// string on each call.
        /// </summary>
        public static string GetReportOldExportDirectory()
        {
            return GetInstallPath() + @"WebUI\exports\";
        }

        public static string GetCustomTemplateDirectory()
        {
            if (m_CustomTemplateDir == string.Empty)
            {
                m_CustomTemplateDir = GetInstallPath() + @"WebUI\exports\Templates\Custom\";
            }
            return m_CustomTemplateDir;
        }

        public static string GetTemplateDirectory()
        {
            if (m_ReportTemplateDir == string.Empty)
            {
                m_ReportTemplateDir = GetInstallPath() + @"WebUI\exports\Templates\";
            }
            return m_ReportTemplateDir;
        }

        /// <summary>
        /// Points at the web application's Web.Config. CasReportUtility passes this path to
        /// log4net, so logging settings come from that file.
        /// </summary>
        public static string GetLoggerLocation()
        {
            if (m_LoggerLocation == string.Empty)
            {
                m_LoggerLocation = GetInstallPath() + @"WebUI\WebApp\Web.Config";
            }
            return m_LoggerLocation;
        }

        /// <summary>
        /// Chooses a unit by thresholds and truncates with integer division. Example: 1536 gives 1
        /// KB, 1048575 gives 1023 KB and 1048576 gives 1 MB. Negative sizes fall into the byte
        /// branch.
        /// </summary>
        public static string GetFileSizeOutput(int size)
        {
            if (1024 > size)
            {
                return string.Format(UtilityRes.Size_Byte, size.ToString());
            }
            else if (1048576 > size)
            {
                int kb = (size / 1024);
                return string.Format(UtilityRes.Size_KB, kb.ToString());
            }
            else
            {
                int mb = (size / 1048576);
                return string.Format(UtilityRes.Size_MB, mb.ToString());
            }
        }

        /// <summary>
        /// Accepts dates from 2000-01-01 00:00:00 through 2050-12-31 23:59:59, both ends included.
        /// Compare works on ticks, so 23:59:59.5 on the last day is rejected. The ref argument is
        /// only read.
        /// </summary>
        public static bool IsVaildateDate(ref DateTime input)
        {
            // verify time
            if (0 < DateTime.Compare(new DateTime(2000, 1, 1), input) ||
                0 > DateTime.Compare(new DateTime(2050, 12, 31, 23, 59, 59), input))
            {
                return false;
            }
            return true;
        }

        public static string ReviseXMLInput(string input)
        {
            // "&" is replaced first so the "&" in entities added by later steps is not escaped
            // again. Example: "a<b" becomes "a&lt;b"; escaping "&" last would turn that into
            // "a&amp;lt;b".
            return input.Replace("&", "&amp;").Replace(">", "&gt;").Replace("<", "&lt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        /// <summary>
        /// Undoes one pass of ReviseXMLInput. Example: "a&amp;lt;b" becomes "a&lt;b".
        /// </summary>
        public static string ReviseXMLOutput(string input)
        {
            // "&amp;" is decoded first, so a text that was escaped twice, such as "&amp;lt;",
            // decodes all the way to "<" instead of "&lt;".
            return input.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&gt;", ">");
        }

        /// <summary>
        /// Returns the cached document once one has loaded. A SQL or XML failure is rethrown before
        /// the cache is set, so the next call queries again. An empty table gives a TemplateSet
        /// element with no children.
        /// </summary>
        public static XmlDocument GetCM2TemplateDoc()
        {
            if (m_CM2TemplateDoc != null)
            {
                return m_CM2TemplateDoc;
            }

            XmlDocument doc = new XmlDocument();
            // With no resolver set, the document does not fetch external entities or DTDs while
            // loading.
            doc.XmlResolver = null;

            WebConnectionStrings cs = new WebConnectionStrings("db_CMConnectionString");
            doc = new XmlDocument();
            doc.XmlResolver = null;

            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = cs.GetConnectionString();
                SqlCommand cmd;
                try
                {
                    using (cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = "select RPT_TemplateID, RPT_TemplateName from dbo.tb_ReportTemplate";
                        conn.Open();
                        SqlDataReader dr = cmd.ExecuteReader();

                        StringBuilder configOutString = new StringBuilder();
                        configOutString.AppendLine("<TemplateSet version=\"2.5\">");
                        // Each row becomes an element with the name from column 1 and the integer
                        // ID from column 0. Example: row (7, "Daily") gives <Template name="Daily"
                        // ID="7" />.
                        while (dr.HasRows && dr.Read())
                        {
                            // The template name is escaped so that a quote, "&" or "<" in it keeps
                            // the built XML well formed.
                            configOutString.Append("<Template name=\"" + ReviseXMLInput(dr.GetString(1)) + "\" ");
                            configOutString.AppendLine(" ID=\"" + dr.GetInt32(0).ToString() + "\" />");
                        }
                        configOutString.Append("</TemplateSet>");
                        doc.LoadXml(configOutString.ToString());
                        // The cache is set only after LoadXml succeeds, so a document that fails
                        // to parse is never stored.
                        m_CM2TemplateDoc = doc;
                    }
                }
                catch (SqlException sqlEx)
                {
                    throw sqlEx;
                }
                catch (XmlException xmlEx)
                {
                    throw xmlEx;
                }
                finally
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                }
            }
            return m_CM2TemplateDoc;
        }

        /// <summary>
        /// Runs a parameterized delete on its own connection. The report type code is sent as plain
        /// decimal digits through format "D". A SqlException goes to the caller, and the finally
        /// block closes the connection if it is still open.
        /// </summary>
        public static void ClearSelectedTreeNode(string instanceID)
        {
            WebConnectionStrings wcs = new WebConnectionStrings("db_CMConnectionString");
            using (SqlConnection conn = new SqlConnection(wcs.GetConnectionString()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    try
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        cmd.CommandText = "Delete From tb_SelectedTreeNodes Where STN_ReferenceKey=@STN_ReferenceKey1 and STN_ReferenceKey=@STN_ReferenceKey2";
                        cmd.Parameters.Add("@STN_ReferenceKey1", System.Data.SqlDbType.VarChar).Value = ((int)(ResourceACLType.Report)).ToString("D");
                        cmd.Parameters.Add("@STN_ReferenceKey2", System.Data.SqlDbType.VarChar).Value = instanceID;
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                    catch (SqlException sqlEx)
                    {
                        throw sqlEx;
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits the comma list and runs the insert procedure once per trimmed entry on one open
        /// connection. Split keeps empty entries, so "a,,b" sends an empty string as the second
        /// GUID.
        /// </summary>
        public static bool InsertSelectedTreeNode(string instanceID, string nodeGuids)
        {
            WebConnectionStrings wcs = new WebConnectionStrings("db_CMConnectionString");
            using (SqlConnection conn = new SqlConnection(wcs.GetConnectionString()))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    try
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        string[] guids = nodeGuids.Split(',');
                        for (int i = 0; i < guids.Length; i++)
                        {
                            cmd.CommandText = String.Format("EXEC dbo.sp_InsertSelectedTreeNodes @Guid, @Type, @InstanceID");
                            // Clearing first leaves exactly the three parameters for this entry on
                            // the shared command.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add("@Guid", System.Data.SqlDbType.VarChar).Value = guids[i].Trim();
                            cmd.Parameters.Add("@Type", System.Data.SqlDbType.VarChar).Value = ((int)(ResourceACLType.Report)).ToString("D");
                            cmd.Parameters.Add("@InstanceID", System.Data.SqlDbType.VarChar).Value = instanceID;
                            cmd.ExecuteNonQuery();
                        }
                        conn.Close();
                    }
                    catch (SqlException)
                    {
                        // No transaction wraps the loop, so rows inserted before the failing entry
                        // stay in place while the caller gets false. Exceptions other than
                        // SqlException are not caught and reach the caller.
                        return false;
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Creates the query object on the first call and returns that same instance afterward.
        /// </summary>
        public static TemplateProfileQuery GetTemplateProfileQuery()
        {
            if (m_TemplateProfileQuery != null)
            {
                return m_TemplateProfileQuery;
            }

            m_TemplateProfileQuery = new TemplateProfileQuery();


            return m_TemplateProfileQuery;
        }

    }

    public static class SubscriptionUtility
    {
        /// <summary>
        /// Matches exact strings only. "2.5", "3.0" and "5.0" map to versions; anything else,
        /// including "2.50", " 2.5" or null, gives Unknown.
        /// </summary>
        public static TemplateVersion GetVersion(string ver)
        {
            TemplateVersion version;
            if (ver == "2.5")
            {
                version = TemplateVersion.CM25;
            }
            else if (ver == "3.0")
            {
                version = TemplateVersion.CM30;
            }
            else if (ver == "5.0")
            {
                version = TemplateVersion.CM50;
            }
            else
            {
                version = TemplateVersion.Unknown;
            }
            return version;
        }
    }

    /// <summary>
    /// One connection and one command serve every call on an instance. Each method opens the
    /// connection and closes it in finally, so calls on one instance must not overlap.
    /// </summary>
    public class CasReportUtility
    {
        private SqlConnection m_conn;
        private SqlCommand m_scmd;
        private IConnectionString m_ConnStr;
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(CasReportUtility));

        /// <summary>
        /// Each construction reconfigures log4net from the Web.Config path before the connection is
        /// built from the given connection string.
        /// </summary>
        public CasReportUtility(IConnectionString connStr)
        {
            InitLog4net();
            m_ConnStr = connStr;
            m_conn = new SqlConnection(m_ConnStr.GetConnectionString());
            m_scmd = new SqlCommand();
            m_scmd.Connection = m_conn;
        }

        private void InitLog4net()
        {
            log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(ReportUtility.GetLoggerLocation()));
        }

        /// <summary>
        /// Queues a report for deletion with status 0 and the server's local time. The connection
        /// must be closed on entry because opening an open SqlConnection throws; the finally block
        /// leaves it closed for the next call.
        /// </summary>
        public void InsertDeleteQueue(string itemid, int type)
        {
            try
            {
                m_conn.Open();
                m_scmd.Parameters.Clear();
                m_scmd.CommandText = "insert into tb_ReportDelQueue (RPT_ID,RPT_SubmitTime,RPT_Type,RPT_Status) values(@id, @time, @type, 0)";
                m_scmd.Parameters.Add("@id", System.Data.SqlDbType.Text, 36).Value = itemid;
                m_scmd.Parameters.Add("@time", System.Data.SqlDbType.DateTime).Value = System.DateTime.Now;
                m_scmd.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                m_scmd.ExecuteNonQuery();
            }
            catch (SqlException sqlEx)
            {
                // The failure is logged with the item ID before it is rethrown to the caller.
                m_logger.Error(string.Format("Insert delete queue error, instance ID = {0}", itemid), sqlEx);
                throw sqlEx;
            }
            finally
            {
                if (m_conn.State == ConnectionState.Open)
                {
                    m_conn.Close();
                }
            }
        }

        /// <summary>
        /// Reads the CAS processor port from the process information table on each call, then asks
        /// that port over IPC whether this server is a cascading child. Only socket errors are
        /// logged here before they are rethrown.
        /// </summary>
        public bool IsCascading()
        {
            bool isCas = false;
            try
            {
                int casProcPort = ProcessInfoTable.GetProcessInfoTable(m_ConnStr).ProcessesInfo["ID_CAS_PROCESSOR"].Port;
                CALLEDORCasProcessorIPC proxy = new CALLEDORCasProcessorIPC();
                isCas = proxy.IsCascadingChild(casProcPort);
            }
            catch (System.Net.Sockets.SocketException socketEx)
            {
                m_logger.Error(socketEx.Message);
                throw socketEx;
            }
            return isCas;
        }

        /// <summary>
        /// Sends the delete request through the report server IPC proxy to the port registered for
        /// "ID_CAS_PROCESSOR". Socket errors are logged and rethrown; nothing is returned.
        /// </summary>
        public void NotifyCasServerToUploadDelList()
        {
            try
            {
                int casProcPort = ProcessInfoTable.GetProcessInfoTable(m_ConnStr).ProcessesInfo["ID_CAS_PROCESSOR"].Port;
                CALLEDORReportServerIPC proxy = new CALLEDORReportServerIPC();
                proxy.DeletetReportAtServer(casProcPort);
            }
            catch (System.Net.Sockets.SocketException socketEx)
            {
                m_logger.Error(socketEx.Message);
                throw socketEx;
            }
        }
    }

    public class ReportVersionAccessControl
    {
        /// <summary>
        /// Both flags default to false and are held for the whole application domain; the Init
        /// methods set them.
        /// </summary>
        private static bool isDisableCM25Report = false;
        private static bool isEnableCustomerReport = false;

        /// <summary>
        /// A flag of "false", in any letter case, disables CM2.5 reports and switches every stored
        /// CM2.5 profile to Disable. Any other value clears the flag but does not re-enable
        /// profiles switched off earlier. A null flag throws.
        /// </summary>
        public static void InitReportAccess(IConnectionString connStr, string flag)
        {
            isDisableCM25Report = (flag.ToLower() == "false") ? true : false;
            OldProfileWrapper wrapper = new OldProfileWrapper(connStr);
            if (isDisableCM25Report)
            {
                wrapper.SwitchAllCM25ReportStatus(ProfileStatus.Disable);
            }
        }

        /// <summary>
        /// Only "true", in any letter case, enables customer reports; every other value disables
        /// them. The public setter below can also change the flag without this method.
        /// </summary>
        public static void InitCustomerReportAccess(string flag)
        {
            IsEnableCustomerReport = (flag.ToLower() == "true") ? true : false;
        }

        public static bool IsDisableCM25Report
        {
            get { return isDisableCM25Report; }
        }

        public static bool IsEnableCustomerReport
        {
            get { return isEnableCustomerReport; }
            set { isEnableCustomerReport = value; }
        }
    }
}
