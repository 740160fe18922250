/*
 * Defines XML-serializable request and response shapes for a cloud analysis service, a database
 * manager for a local analysis task list, and an HTTP client that signs and sends requests to that
 * service. DDCloudHttpClient reads its service settings and proxy settings once, in its
 * constructor. Callers then set Host, Method, Uri, QueryString, RequestBody and Headers and call
 * DownloadData or the public Send, and both of these pass into one private Send. That private Send
 * builds a handler and client, the URI, the body and the headers, including an HMAC-SHA256
 * Signature Authorization header from GenerateSignatureBase64String, then sends the request
 * synchronously and maps the status to DDCLOUD_ERROR_TYPE. DDCloudAnalysisListManager opens a new
 * SqlConnection for every call; its list read, update and add methods log errors and return
 * normally, while GetCalledorGuid rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Net;
using System.Reflection;
using System.Xml.Serialization;
using System.Net.Http;
using System.Security.Cryptography;

using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using log4net;

using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using System.Net.Http.Headers;
using System.Net.Security;

namespace AlmeZo.CALLEDOR.Utilities.DDCloud
{
    #region DDCloud Settings
    /// <summary>
    /// Settings for the service. DDCloudHttpClient uses three of them: ApiServer is the base URL
    /// unless it is empty, ClientUUID becomes the keyId in the Authorization header, and ApiKey is
    /// the HMAC key for the signature.
    /// </summary>
    public class DDCloudSettings
    {
        public Int32 EnableStatus { set; get; }
        public string ClientUUID { set; get; }
        public string ApiKey { set; get; }
        public string ApiServer { set; get; }
        public Int32 FileSandboxQuota { set; get; }
        public Int32 FileSandboxInstance { set; get; }
        public string TMCMAC { set; get; }
        public string DDCloudAC { set; get; }
        public string LastSampleAnalysisTime { set; get; }
    }
    #endregion

    #region DDCloud HttpClient
    /// <summary>
    /// One query parameter. Because these are kept in a list rather than a dictionary, repeated
    /// keys and their order survive into the query string that Send builds, and Send URL-encodes
    /// only Value.
    /// </summary>
    public class DDCloudQueryStringObject
    {
        public string Key { set; get; }
        public string Value { set; get; }
    }
    #endregion

    #region DDCloud Register API Request Body
    /// <summary>
    /// Wraps the register request body. Because the nested account type carries XmlRoot with no
    /// element name, serializing it directly gives a root element named account with productAc and
    /// ddcloudAc child elements.
    /// </summary>
    public class DDCloudRegisterParm
    {
        public account Parm { set; get; }

        [XmlType(AnonymousType = true)]
        [XmlRoot(Namespace = "", IsNullable = false)]
        public class account
        {
            private string productAcField;

            private string ddcloudAcField;

            public string productAc
            {
                get
                {
                    return this.productAcField;
                }
                set
                {
                    this.productAcField = value;
                }
            }
            public string ddcloudAc
            {
                get
                {
                    return this.ddcloudAcField;
                }
                set
                {
                    this.ddcloudAcField = value;
                }
            }
        }
    }
    #endregion

    #region DDCloud Register API Response Body
    
    /// <summary>
    /// Shape of the register response. fileSandboxQuota and fileSandboxInstance are int, so
    /// XmlSerializer fails to deserialize an element whose text is not an integer.
    /// </summary>
    public class DDCloudRegisterResp
    {
        public account Resp { set; get; }

        [XmlType(AnonymousType = true)]
        [XmlRoot(Namespace = "", IsNullable = false)]
        public class account
        {
            private string uuidField;

            private string apiKeyField;

            private string apiServerField;

            private int fileSandboxQuotaField;

            private int fileSandboxInstanceField;

            public string uuid
            {
                get
                {
                    return this.uuidField;
                }
                set
                {
                    this.uuidField = value;
                }
            }

            public string apiKey
            {
                get
                {
                    return this.apiKeyField;
                }
                set
                {
                    this.apiKeyField = value;
                }
            }

            public string apiServer
            {
                get
                {
                    return this.apiServerField;
                }
                set
                {
                    this.apiServerField = value;
                }
            }

            public int fileSandboxQuota
            {
                get
                {
                    return this.fileSandboxQuotaField;
                }
                set
                {
                    this.fileSandboxQuotaField = value;
                }
            }

            public int fileSandboxInstance
            {
                get
                {
                    return this.fileSandboxInstanceField;
                }
                set
                {
                    this.fileSandboxInstanceField = value;
                }
            }
        }
    }
    #endregion

    #region DDCloud API List
    /// <summary>
    /// XmlType renames this type to samples for XML mapping. The nested SampleItem carries only the
    /// task ID of each sample.
    /// </summary>
    [XmlType("samples")]
    public class AnalysisListSamples
    {
        /// <summary>
        /// XmlElement on the list makes each sampleItem element sit directly under samples, with no
        /// wrapping list element; no sampleItem elements gives an empty list.
        /// </summary>
        [XmlElement("sampleItem")]
        public List<SampleItem> sampleItemList { get; set; }
        public string lastSampleAnalysisTime { get; set; }
        public int sampleCount { get; set; }

        public class SampleItem
        {
            public string taskId { get; set; }
        }
    }
    #endregion

    #region DDCloud API Summary
    /// <summary>
    /// Maps a summaries document. Each summaryItem element becomes one SummaryItem, and those
    /// elements appear directly under the root.
    /// </summary>
    [XmlType("summaries")]
    public class Analysis_Summary
    {
        [XmlElement("summaryItem")]
        public List<SummaryItem> summaryItemList { get; set; }
    }
    
    public class SummaryItem
    {
        public string id { get; set; }
        public string taskId { get; set; }
        public int taskStatus { get; set; }
        public string taskType { get; set; }
        /// <summary>
        /// Nested element that holds the analysis result of one task. It stays null when the
        /// element is absent.
        /// </summary>
        [XmlElement("analysisSummary")]
        public AnalysisSummary analysisSummary{ get; set; }
    }
    
    public class AnalysisSummary
    {
        public string analysisCompletionTime { get; set; }
        public int riskLevel { get; set; }
        public int isRansomware { get; set; }
        public string trueFileType { get; set; }
        /// <summary>
        /// Each of these three lists is a container element holding repeated children, e.g.
        /// detectionNameList wrapping several detectionName elements, which become the List members
        /// of the classes below.
        /// </summary>
        [XmlElement("detectionNameList")]
        public DetectionNameList detectionNameList { get; set; }
        [XmlElement("threatTypeList")]
        public ThreatTypeList threatTypeList { get; set; }
        [XmlElement("analysisViolationList")]
        public AnalysisViolationList analysisViolationList { get; set; }
    }

    public class DetectionNameList
    {
        [XmlElement("detectionName")]
        public List<string> detectionName { get; set; }
    }
    
    public class ThreatTypeList
    {
        [XmlElement("threatType")]
        public List<string> threatType { get; set; }
    }
    
    public class AnalysisViolationList
    {
        [XmlElement("analysisViolation")]
        public List<AnalysisViolation> analysisViolation { get; set; }
    }
    
    public class AnalysisViolation
    {
        public int categoryId { get; set; }
        public string violatedPolicyName { get; set; }
    }
    #endregion

    #region DDCloud Analysis List
    /// <summary>
    /// One task row of the local analysis list. GetAnalysisList fills every property except
    /// SampleAnalysisTime, which it leaves null.
    /// </summary>
    public class DDCloud_AnalysisList
    {
        public string TaskID { get; set; }
        public int PullStatus { get; set; }
        public string SampleAnalysisTime { get; set; }
        public string BlackListContent { get; set; }
        public DateTime CreateTime { set; get; }
        public DateTime LastUpdateTime { set; get; }
    }
    #endregion

    #region DDCloud Update API Request Body
    /// <summary>
    /// Update request body: an account element holding repeated accountItem elements, each with op,
    /// ddcloudAc and productAc, so one request can carry several account operations.
    /// </summary>
    public class DDCloudUpdateParm
    {
        public account Parm { set; get; }

        [XmlType(AnonymousType = true)]
        [XmlRoot(Namespace = "", IsNullable = false)]
        public class account
        {
            private accountAccountItem[] accountItemField;

            /// <summary>
            /// XmlElement on the array writes each accountItem directly under account, with no
            /// wrapper element.
            /// </summary>
            [XmlElement("accountItem")]
            public accountAccountItem[] accountItem
            {
                get
                {
                    return this.accountItemField;
                }
                set
                {
                    this.accountItemField = value;
                }
            }
        }

        [XmlType(AnonymousType = true)]
        public class accountAccountItem
        {
            private string opField;

            private string ddcloudAcField;

            private string productAcField;

            public string op
            {
                get
                {
                    return this.opField;
                }
                set
                {
                    this.opField = value;
                }
            }

            public string ddcloudAc
            {
                get
                {
                    return this.ddcloudAcField;
                }
                set
                {
                    this.ddcloudAcField = value;
                }
            }

            public string productAc
            {
                get
                {
                    return this.productAcField;
                }
                set
                {
                    this.productAcField = value;
                }
            }
        }
    }
    #endregion

    #region DDCloud Analysis List Manager
    /// <summary>
    /// Reads and writes the analysis task list through stored procedures. Only the connection
    /// string is kept, so each method opens, uses and closes its own connection.
    /// </summary>
    public class DDCloudAnalysisListManager
    {
        private static readonly ILog m_log = LogManager.GetLogger(typeof(DDCloudAnalysisListManager));
        private string m_conn;
        /// <summary>
        /// Applied only to the update and add commands, in seconds; the list query and the GUID
        /// query keep the command's default timeout.
        /// </summary>
        private const int SQL_TIMEOUT = 30;

        public DDCloudAnalysisListManager(string connectionStr)
        {
            m_conn = connectionStr;
        }

        /// <summary>
        /// Returns at most count rows for the given pull status, and count 0 means all rows. For
        /// example, count 5 against 12 returned rows adds indices 1 to 5 and breaks at 6, while a
        /// negative count returns an empty list. Any exception is logged, and the rows collected
        /// before it are still returned.
        /// </summary>
        public List<DDCloud_AnalysisList> GetAnalysisList(Int32 pullStatus, int count)
        {
            m_log.DebugFormat("[DDCloud SO] {0} >>>> Enter {1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            List <DDCloud_AnalysisList> lAnalysisList = new List<DDCloud_AnalysisList>();
            int index = 1;

            try
            {
                using (SqlConnection conn = new SqlConnection(m_conn))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_DDCloud_QueryAnalysisList", conn))
                    {
                        using (DataTable dt = new DataTable())
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Add("@PullStatus", SqlDbType.SmallInt).Value = pullStatus;

                            conn.Open();
                            using (SqlDataAdapter adap = new SqlDataAdapter(cmd))
                            {
                                adap.Fill(dt);
                            }

                            // Zero is turned into the full row count here, so the index check
                            // below never stops the loop early.
                            if (count == 0)
                            {
                                count = dt.Rows.Count;
                            }
                            foreach (DataRow item in dt.Rows)
                            {
                                // index is 1-based, so this check lets exactly count rows through.
                                if (index > count)
                                {
                                    break;
                                }

                                DDCloud_AnalysisList analysisObject = new DDCloud_AnalysisList();
                                analysisObject.TaskID = item["TaskID"].ToString();
                                // PullStatus comes from the argument, not from the row, since the
                                // procedure is queried for that one status.
                                analysisObject.PullStatus = pullStatus;
                                analysisObject.BlackListContent = item["BlackListContent"].ToString();
                                // Both dates go through ToString and are then parsed with the
                                // current culture. A DBNull becomes an empty string, which makes
                                // Convert.ToDateTime throw FormatException; the outer catch
                                // handles it and keeps the rows added before.
                                analysisObject.CreateTime = Convert.ToDateTime(item["CreateTime"].ToString());
                                analysisObject.LastUpdateTime = Convert.ToDateTime(item["LastUpdateTime"].ToString());
                                lAnalysisList.Add(analysisObject);

                                index++;
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                m_log.ErrorFormat("[DDCloud SO] {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, err.ToString());
            }

            m_log.DebugFormat("[DDCloud SO] {0} <<<< Leave {1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return lAnalysisList;
        }

        /// <summary>
        /// Updates one task's pull status and blacklist content. It returns normally whether or not
        /// the update succeeded, so a failure shows only in the log.
        /// </summary>
        public void UpdateAnalysisList(string taskId, PullStatus pullStatus, string blackListContent)
        {
            m_log.DebugFormat("[DDCloud SO] {0} >>>> Enter {1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            using (SqlConnection conn = new SqlConnection(m_conn))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("sp_DDCloud_UpdateAnalysisList", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = SQL_TIMEOUT;
                        // The task ID is sent as varchar(100), and the blacklist content below as
                        // nvarchar(max) through size -1.
                        cmd.Parameters.Add("@TaskID", SqlDbType.VarChar, 100).Value = taskId;
                        cmd.Parameters.Add("@PullStatus", SqlDbType.SmallInt).Value = pullStatus;
                        cmd.Parameters.Add("@BlackListContent", SqlDbType.NVarChar, -1).Value = blackListContent;
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException err)
                {
                    m_log.ErrorFormat("[DDCloud SO] {0} >>>> Enter {1} : Execute sp_DDCloud_UpdateAnalysisList SQL Exception: {2} ", 
                        this.GetType().Name, MethodBase.GetCurrentMethod().Name, err.ToString());
                }
                catch (Exception err)
                {
                    m_log.ErrorFormat("[DDCloud SO] {0} >>>> Enter {1} : Exception: {2} ",
                        this.GetType().Name, MethodBase.GetCurrentMethod().Name, err.ToString());
                }
            }

            m_log.DebugFormat("[DDCloud SO] {0} <<<< Leave {1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Adds task IDs together with the last sample analysis time in one procedure call. Errors
        /// are logged and not rethrown.
        /// </summary>
        public void AddAnalysisList(string taskIdList, string lastSampleAnalysisTime)
        {
            m_log.DebugFormat("[DDCloud SO] {0} >>>> Enter {1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            using (SqlConnection conn = new SqlConnection(m_conn))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("sp_DDCloud_AddAnalysisList", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = SQL_TIMEOUT;
                        // The whole ID list travels in one string, sent as varchar(max) through
                        // size -1, so the number of IDs does not limit the parameter.
                        cmd.Parameters.Add("@TaskIDList", SqlDbType.VarChar, -1).Value = taskIdList;
                        // The time is passed as text in a 30-character varchar, not as a date
                        // type.
                        cmd.Parameters.Add("@LastSampleAnalysisTime", SqlDbType.VarChar, 30).Value = lastSampleAnalysisTime;
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException err)
                {
                    m_log.ErrorFormat("[DDCloud SO] {0} >>>> Enter {1} : Execute sp_DDCloud_AddAnalysisList SQL Exception: {2} ",
                        this.GetType().Name, MethodBase.GetCurrentMethod().Name, err.ToString());
                }
                catch (Exception err)
                {
                    m_log.ErrorFormat("[DDCloud SO] {0} >>>> Enter {1} : Exception: {2} ",
                        this.GetType().Name, MethodBase.GetCurrentMethod().Name, err.ToString());
                }
            }

            m_log.DebugFormat("[DDCloud SO] {0} <<<< Leave {1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Reads the GUID column from the first row of tb_SystemInfo. Unlike the other methods, it
        /// logs and then rethrows, so callers must handle failure. NOLOCK reads without taking
        /// shared locks.
        /// </summary>
        public string GetCalledorGuid()
        {
            m_log.DebugFormat("[DDCloud SO] {0} >>>> Enter {1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            string queryCmd = @"SELECT SYS_SystemID_Guid FROM tb_SystemInfo WITH(NOLOCK)";
            // The compiler accepts this unassigned local only because the else branch below
            // throws, so every path that reaches the return has set guid.
            SqlGuid guid;

            try
            {
                using (SqlConnection conn = new SqlConnection(m_conn))
                {
                    using (SqlCommand cmd = new SqlCommand(queryCmd, conn))
                    {
                        cmd.CommandType = CommandType.Text;

                        conn.Open();

                        using (SqlDataReader sdr = cmd.ExecuteReader())
                        {
                            if (sdr.Read())
                            {
                                // A NULL column gives SqlGuid.Null rather than an exception, and
                                // its ToString returns the text "Null".
                                guid = sdr.GetSqlGuid(0);
                            }
                            else
                            {
                                // An empty table is turned into an exception, which the catch
                                // below logs and passes on.
                                throw new Exception("GetCalledorGuid: 2 Exception: Can't read CALLEDOR's GUID from tb_SystemInfo");
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Only the exception message is logged here, not the stack trace.
                m_log.ErrorFormat("GetCalledorGuid: 1 Exception: {0}", err.Message);
                throw err;
            }
            m_log.DebugFormat("[DDCloud SO] {0} <<<< Leave {1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return guid.ToString();
        }
    }
    #endregion

    #region Other DDCloud Object
    #region DDCloud Http Client
    /// <summary>
    /// Sends one request for each Send call, using a new HttpClient and handler that are disposed
    /// at the end. The public properties are request state that the caller sets before each call,
    /// so one instance can serve several requests if those properties are reset between calls.
    /// </summary>
    public class DDCloudHttpClient
    {
        /// <summary>
        /// Result of Send. OK covers any 2xx; 4xx maps to SYSTEM_INTERNAL_ERROR and 5xx to
        /// SERVICE_NOT_AVAILABLE. Any other non-success status, such as a 3xx when redirects are
        /// not followed, leaves OK with no body read.
        /// </summary>
        public enum DDCLOUD_ERROR_TYPE
        {
            OK = 0,
            SERVICE_NOT_AVAILABLE = -1,
            SYSTEM_INTERNAL_ERROR = -2
        }

        #region Properties
        private readonly ILog m_log = LogManager.GetLogger(typeof(DDCloudHttpClient));
        private readonly DDCloudSettings m_DDCloudSettings;
        private readonly TMCMExternalProxySettings m_ProxySettings;
        /// <summary>
        /// Used as the server address only when ApiServer is empty and Host is not set.
        /// </summary>
        private readonly string m_DefaultDDCloudServerURL;
        /// <summary>
        /// When set, this replaces both ApiServer and the default URL as the base address.
        /// </summary>
        public string Host { get; set; }
        /// <summary>
        /// HTTP verb. It is compared case-insensitively against GET, and it is upper-cased in the
        /// signing string.
        /// </summary>
        public string Method { get; set; }
        /// <summary>
        /// Request path; Send adds a leading slash if it is missing. Any query string is appended
        /// to it and is covered by the signature.
        /// </summary>
        public string Uri { get; set; }
        /// <summary>
        /// Base64 of the file bytes when Content-Type is application/octet-stream; otherwise it is
        /// sent as UTF-8 text.
        /// </summary>
        public string RequestBody { get; set; }
        public List<DDCloudQueryStringObject> QueryString { get; set; }
        /// <summary>
        /// Content-Type and Content-Disposition shape the body. User-Agent, Date, Host and
        /// Authorization are skipped because Send computes them, and any other entry becomes a
        /// client default header.
        /// </summary>
        public Dictionary<string, string> Headers { get; set; }
        #endregion Properties

        #region constructor
        /// <summary>
        /// Settings are read from the database here, once, so later changes to the stored settings
        /// need a new instance.
        /// </summary>
        public DDCloudHttpClient()
        {
            DDCloudSettingsManager objSettings = new DDCloudSettingsManager(Config.ConnectionString);
            m_DDCloudSettings = objSettings.GetSettings();
            m_DefaultDDCloudServerURL = objSettings.GetDefaultServerURL();
            m_ProxySettings = Config.ExternalProxySettings;
        }
        #endregion constructor

        #region Send via parameters HttpStatusCode & ResponseBody
        /// <summary>
        /// Returns the raw response bytes and discards the response headers. On a non-success
        /// status, responseBody keeps the value the caller passed in.
        /// </summary>
        public void DownloadData(
            ref HttpStatusCode httpStatusCode,
            ref byte[] responseBody,
            out DDCLOUD_ERROR_TYPE errorType,
            bool needAuth = true)
        {
            Dictionary<string, string> dicRespHeaders = new Dictionary<string, string>();
            errorType = DDCLOUD_ERROR_TYPE.OK;
            Send(ref httpStatusCode, ref responseBody, ref errorType, ref dicRespHeaders, needAuth);
        }
        #endregion Send via parameters HttpStatusCode & ResponseBody

        #region Send via parameters HttpStatusCode, ResponseBody & respHeaders
        /// <summary>
        /// Decodes the body as UTF-8 only when bytes were read; otherwise responseBody keeps the
        /// caller's value, e.g. on a 4xx or an empty 2xx body.
        /// </summary>
        public void Send(
            ref HttpStatusCode httpStatusCode,
            ref string responseBody,
            out DDCLOUD_ERROR_TYPE errorType,
            out Dictionary<string, string> respHeaders,
            bool needAuth = true)
        {
            respHeaders = new Dictionary<string, string>();
            byte[] respBody = null;
            errorType = DDCLOUD_ERROR_TYPE.OK;
            Send(ref httpStatusCode, ref respBody, ref errorType, ref respHeaders, needAuth);
            if (respBody != null && respBody.Length > 0)
            {
                responseBody = Encoding.UTF8.GetString(respBody);
            }
        }
        #endregion Send via parameters HttpStatusCode, ResponseBody & respHeaders

        #region Send by HttpClient with parameters HttpStatusCode, ResponseBody & respHeaders
        /// <summary>
        /// Transport failures are not caught here: the blocking .Result wraps them in
        /// AggregateException and passes them to the caller. An invalid base URL or a body that is
        /// not base64 also throws out of this method.
        /// </summary>
        private void Send(
            ref HttpStatusCode httpStatusCode,
            ref byte[] responseBody,
            ref DDCLOUD_ERROR_TYPE errorType,
            ref Dictionary<string, string> respHeaders,
            bool needAuth)
        {
            errorType = DDCLOUD_ERROR_TYPE.OK;
            HttpMessageHandler httpMessageHandler = null;
            HttpClient htpClient = null;

            // Precedence is Host, then ApiServer, then the default URL; for example, empty
            // ApiServer and empty Host give the default URL.
            string hostURL = string.IsNullOrEmpty(m_DDCloudSettings.ApiServer) ? m_DefaultDDCloudServerURL : m_DDCloudSettings.ApiServer;
            if (!string.IsNullOrEmpty(Host))
            {
                // Use Host as server address if value not null
                hostURL = Host;
            }

            // 1.Generate httpMessageHandler
            if (m_ProxySettings.isEnable)
            {
                m_log.DebugFormat("DDCloudHttpClient.Send: [Proxy] server = {0}", m_ProxySettings.server);
                m_log.DebugFormat("DDCloudHttpClient.Send: [Proxy] port = {0}", m_ProxySettings.port);
                m_log.DebugFormat("DDCloudHttpClient.Send: [Proxy] type = {0}", m_ProxySettings.type);
                m_log.DebugFormat("DDCloudHttpClient.Send: [Proxy] account = {0}", m_ProxySettings.account);
                m_log.DebugFormat("DDCloudHttpClient.Send: [Proxy] password = {0}", string.IsNullOrEmpty(m_ProxySettings.password) ? string.Empty : "****");
                // The type is compared case-sensitively. Only socks4 and socks5 use the SOCKS
                // handlers, and any other value goes through a WebProxy.
                if (m_ProxySettings.type == "socks4" || m_ProxySettings.type == "socks5")
                {
                    // Connect and read/write timeouts are given in milliseconds, 60000 = 60 s,
                    // matching the 60 s client timeout set later.
                    var settings = new SocksSharp.Proxy.ProxySettings
                    {
                        Host = m_ProxySettings.server,
                        Port = m_ProxySettings.port,
                        ConnectTimeout = 60000,
                        ReadWriteTimeOut = 60000,
                    };

                    if (m_ProxySettings.type == "socks5")
                    {
                        // Credentials are attached only for socks5; the socks4 branch builds a
                        // Socks4a handler without them.
                        if (!string.IsNullOrEmpty(m_ProxySettings.account))
                        {
                            settings.Credentials = new NetworkCredential(
                                m_ProxySettings.account,
                                (string.IsNullOrEmpty(m_ProxySettings.password)) ? string.Empty : m_ProxySettings.password);
                        }

                        // The callback accepts a server certificate only when sslPolicyErrors is
                        // None.
                        httpMessageHandler = new SocksSharp.ProxyClientHandler<SocksSharp.Proxy.Socks5>(settings)
                        {
                            ServerCertificateCustomValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None
                        };
                    }
                    else
                    {
                        httpMessageHandler = new SocksSharp.ProxyClientHandler<SocksSharp.Proxy.Socks4a>(settings)
                        {
                            ServerCertificateCustomValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None
                        };
                    }
                }
                else
                {
                    // An HTTP proxy at server:port, with credentials only when an account is
                    // configured and an empty password when none is set.
                    var proxyObj = new WebProxy(m_ProxySettings.server, m_ProxySettings.port);
                    if (!string.IsNullOrEmpty(m_ProxySettings.account))
                    {
                        proxyObj.Credentials = new NetworkCredential(
                            m_ProxySettings.account,
                            (string.IsNullOrEmpty(m_ProxySettings.password)) ? string.Empty : m_ProxySettings.password);
                    }

                    // Redirects are not followed, so a 3xx reaches the status mapping below
                    // unchanged. GZip responses are decompressed before the body is read.
                    httpMessageHandler = new HttpClientHandler()
                    {
                        Proxy = proxyObj,
                        AutomaticDecompression = DecompressionMethods.GZip,
                        AllowAutoRedirect = false
                    };

                }
            }
            else
            {
                httpMessageHandler = new HttpClientHandler()
                {
                    AutomaticDecompression = DecompressionMethods.GZip,
                    AllowAutoRedirect = false,
                };
            }

            // 2.Generate HttpClient
            if (httpMessageHandler != null)
            {
                htpClient = new HttpClient(httpMessageHandler);
            }
            else
            {
                htpClient = new HttpClient();
            }
            
            // new Uri throws UriFormatException when the chosen host URL is not absolute, e.g. a
            // bare host name with no scheme.
            htpClient.BaseAddress = new Uri(hostURL);
            // A request that does not finish within 60 s fails with a timeout inside the blocking
            // .Result.
            htpClient.Timeout = new TimeSpan(0, 0, 60);

            // 3.Generate Uri with Query String
            string completeURI = // ex: /api/submitFile/detonate
                Uri.StartsWith("/") ? Uri : "/" + Uri;
            // completeURI always starts with '/', e.g. Uri "api/x" becomes "/api/x"; a null Uri
            // throws at StartsWith.
            string strQueryString = string.Empty;
            
            m_log.DebugFormat("DDCloudHttpClient.Send: Server address = {0}", hostURL);
            m_log.DebugFormat("DDCloudHttpClient.Send: API Url={0}, Method={1}", completeURI, Method);

            HttpContent reqContent = null;
            // A query string is built only for GET with a non-null list. For GET with a null
            // QueryString, control falls to the body branch, so a non-empty RequestBody is still
            // attached.
            if (Method.ToUpper() == "GET" && QueryString != null)
            {
                List<string> queryStings = new List<string>();
                foreach (DDCloudQueryStringObject item in QueryString)
                {
                    // Only values are URL-encoded, and keys are written as they are; e.g. Key
                    // "id", Value "a b" gives "id=a+b".
                    queryStings.Add(string.Format("{0}={1}", item.Key, System.Web.HttpUtility.UrlEncode(item.Value)));
                }

                strQueryString = string.Join("&", queryStings);
                // An empty list gives an empty string, and then no '?' is appended.
                if (!string.IsNullOrEmpty(strQueryString))
                {
                    completeURI = string.Format("{0}?{1}", completeURI, strQueryString);
                }

                m_log.DebugFormat("DDCloudHttpClient.Send: Query string={0}", strQueryString);
            }
            else if (!string.IsNullOrEmpty(RequestBody))// Generate Content / RequestBody for submitFile detonate api
            {
                // Set Content-Type if exist
                string reqContentType = "application/xml";
                // Content-Type defaults to application/xml when the caller gives none.
                if (Headers != null && Headers.ContainsKey("Content-Type"))
                {
                    reqContentType = Headers["Content-Type"];
                }


                // This is an exact string match, so a value with parameters such as a charset goes
                // to the text branch.
                if (reqContentType == "application/octet-stream")
                {
                    // Generate content with file content
                    string contentDisposition = "attachment; filename*=UTF-8''NONAME";
                    // Without a caller value, the file is sent under the fixed name NONAME.
                    if (Headers != null && Headers.ContainsKey("Content-Disposition"))
                    {
                        contentDisposition = Headers["Content-Disposition"].ToString();
                    }

                    // RequestBody must be valid base64, or FromBase64String throws FormatException
                    // out of Send.
                    reqContent = new ByteArrayContent(Convert.FromBase64String(RequestBody));
                    // Removing before adding leaves exactly one value for each header on the
                    // content.
                    reqContent.Headers.Remove("Content-Type");
                    reqContent.Headers.Remove("Content-Disposition");
                    reqContent.Headers.Add("Content-Type", reqContentType);
                    reqContent.Headers.Add("Content-Disposition", contentDisposition);

                    m_log.DebugFormat("DDCloudHttpClient.Send: Content-Type={0}, Request body size={1}",
                        reqContentType, Convert.FromBase64String(RequestBody).LongLength);
                }
                else
                {
                    // Generate content with XML string content (ex: submitFile/Result)
                    reqContent = new StringContent(RequestBody, Encoding.UTF8, reqContentType);
                    // StringContent sets Content-Type to the chosen type plus a utf-8 charset.
                    m_log.DebugFormat("DDCloudHttpClient.Send: Content-Type={0}, Request body={1}",
                        reqContentType, RequestBody);
                }
            }

            // 4.Generate HttpRequestMessage
            HttpRequestMessage reqMessage = new HttpRequestMessage(new HttpMethod(Method), completeURI);
            // A body is attached only when one of the two branches above built content.
            if (reqContent != null)
            {
                reqMessage.Content = reqContent;
            }
            
            // 5.Append Request(HTTP) Header
            if (Headers != null && Headers.Count > 0)
            {
                foreach (KeyValuePair<string, string> item in Headers)
                {
                    // These names are skipped here because Send sets them below, or because they
                    // belong on the content headers; the match is case-insensitive.
                    if ((item.Key.ToLower() != "user-agent")
                        && (item.Key.ToLower() != "date")
                        && (item.Key.ToLower() != "host")
                        && (item.Key.ToLower() != "authorization")
                        && (item.Key.ToLower() != "content-type")
                        && (item.Key.ToLower() != "content-disposition"))
                    {
                        if (item.Key.ToLower() == "accept")
                        {
                            htpClient.DefaultRequestHeaders.Accept.Clear();
                            // An Accept value replaces any previous Accept entries instead of
                            // being added to them.
                            htpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(item.Value));
                        }
                        else if (item.Key.ToLower() == "accept-encoding")
                        {
                            // This caller value is cleared again in step 7, where gzip replaces
                            // it, so it does not reach the wire.
                            htpClient.DefaultRequestHeaders.AcceptEncoding.Clear();
                            htpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue(item.Value));
                        }
                        else
                        {
                            htpClient.DefaultRequestHeaders.Add(item.Key, item.Value);
                        }
                    }
                }
            }

            // Set default host name on HTTP Header
            if ((htpClient.BaseAddress.Port != 443 && htpClient.BaseAddress.Scheme == "https")
                || (htpClient.BaseAddress.Port != 80 && htpClient.BaseAddress.Scheme == "http"))
            {
                // The port appears in Host only when it is not the scheme's default: https on 8443
                // gives "h:8443", while https on 443 gives "h". This same string is signed, so it
                // must match what the server sees.
                htpClient.DefaultRequestHeaders.Host = string.Format("{0}:{1}",
                    htpClient.BaseAddress.Host, htpClient.BaseAddress.Port);
            }
            else
            {
                htpClient.DefaultRequestHeaders.Host = htpClient.BaseAddress.Host;
            }

            // Set default date on HTTP Header
            htpClient.DefaultRequestHeaders.Date = DateTimeOffset.UtcNow;
            // The Date header set just above is the one signed below. User-Agent takes the form
            // name/version_build from the registry.
            htpClient.DefaultRequestHeaders.UserAgent.ParseAdd(string.Format("CALLEDOR/{0}_{1}",
                CommonRegistry.GetCalledorVersion(),
                CommonRegistry.GetCalledorBuildNumber()));

            // With needAuth false, no Authorization header is sent. Otherwise the signature covers
            // the request line, host and date, and keyId is ClientUUID. Trace of the date: UtcNow
            // has offset zero, so .DateTime is the UTC clock time with Kind Unspecified;
            // ToLocalTime treats it as UTC and converts it to local, and the signer's
            // ToUniversalTime restores the same UTC instant.
            if (needAuth)
            {
                // 6.Set Authorization according to uri, host and date
                htpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Signature", string.Format(
                    "keyId=\"{0}\",algorithm=\"hmac-sha256\",headers=\"request-line host date\",signature=\"{1}\"",
                    m_DDCloudSettings.ClientUUID,
                    GenerateSignatureBase64String(completeURI, htpClient.DefaultRequestHeaders.Host, htpClient.DefaultRequestHeaders.Date.Value.DateTime.ToLocalTime())));
            }

            // 7.Append compress (GZip) Header
            htpClient.DefaultRequestHeaders.AcceptEncoding.Clear();
            // gzip is always requested, whatever the caller passed. X-DDC-Client-Id, added next,
            // carries the system ID GUID read through the connection string.
            htpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));

            // Append system ID on HTTP Header
            htpClient.DefaultRequestHeaders.Add("X-DDC-Client-Id",
                CALLEDORMachineInfo.GetSystemIDGuid(Config.ConnectionString));

            // Log debug message for all header information
            foreach (var item in htpClient.DefaultRequestHeaders)
            {
                m_log.DebugFormat("DDCloudHttpClient.Send: [Request][DefaultRequest-Header] {0}={1}", item.Key, item.Value.FirstOrDefault());
            }

            // All headers above go on the client defaults, so nothing is added to
            // reqMessage.Headers in this method.
            foreach (var item in reqMessage.Headers)
            {
                m_log.DebugFormat("DDCloudHttpClient.Send: [Request][Header] {0}={1}", item.Key, item.Value.FirstOrDefault());
            }

            if ((reqMessage.Content != null) && (reqMessage.Content.Headers != null))
            {
                foreach (var item in reqMessage.Content.Headers)
                {
                    m_log.DebugFormat("DDCloudHttpClient.Send: [Request][Content-Header] {0}={1}", item.Key, item.Value.FirstOrDefault());
                }

                if (reqMessage.Content.Headers.ContentType != null)
                {
                    m_log.DebugFormat("DDCloudHttpClient.Send: [Request][Header][ContentType]={0}", reqMessage.Content.Headers.ContentType.ToString());
                }
            }

            // 8.Send Request
            // 9.Process response
            HttpResponseMessage respMessage = htpClient.SendAsync(reqMessage).Result;
            // The call blocks until the response arrives or the 60 s timeout expires.
            m_log.DebugFormat("DDCloudHttpClient.Send: HTTP status code = {0}", respMessage.StatusCode);

            httpStatusCode = respMessage.StatusCode;
            
            // The body is read only for 2xx, and a 2xx always leaves errorType OK.
            if (respMessage.IsSuccessStatusCode)
            {
                responseBody = respMessage.Content.ReadAsByteArrayAsync().Result;
            }
            else if ((httpStatusCode >= HttpStatusCode.BadRequest) && (httpStatusCode < HttpStatusCode.InternalServerError))
            {
                // 4xx Error
                errorType = DDCLOUD_ERROR_TYPE.SYSTEM_INTERNAL_ERROR;
            }
            else if (httpStatusCode >= HttpStatusCode.InternalServerError)
            {
                // Covers every status of 500 or above.
                errorType = DDCLOUD_ERROR_TYPE.SERVICE_NOT_AVAILABLE;
            }

            // Copy response header to output parameter
            foreach (var item in respMessage.Headers)
            {
                // Only the first value of each header name is kept, and only response headers are
                // copied, not content headers such as Content-Type.
                if (!respHeaders.ContainsKey(item.Key))
                {
                    respHeaders.Add(item.Key, item.Value.FirstOrDefault());
                }
            }

            // The client and the handler are disposed at the end of each call, so every Send
            // builds a fresh pair.
            if (htpClient != null)
            {
                htpClient.Dispose();
            }

            if (httpMessageHandler != null)
            {
                httpMessageHandler.Dispose();
            }
        }
        #endregion Send by HttpClient

        #region private function GenerateSignatureBase64String
        /// <summary>
        /// GenerateSignatureBase64String uses Base64Encoded HMAC SHA256 algorithm to sign the request
        /// </summary>
        private string GenerateSignatureBase64String(
            string uriPath,
            string host,
            DateTime httpDate)
        {
            // Step 1: Create "Signing String"
            string signature = string.Empty;
            // The query string is part of uriPath, so it is signed too; e.g. Method "get" and
            // "/api/x?a=1" give "GET /api/x?a=1 HTTP/1.1".
            string reqLine = string.Format("{0} {1} HTTP/1.1", Method.ToUpper(), uriPath);
            // The signed text is three lines joined by '\n': the request line, "host: h" and
            // "date: " followed by the RFC 1123 ("R") form of the UTC time, which is whole
            // seconds, like the Date header.
            string signingString = string.Format("{0}\nhost: {1}\ndate: {2}",
                reqLine, host, httpDate.ToUniversalTime().ToString("R"));
            m_log.DebugFormat("GenerateSignatureBase64String: message=\n{0}\n", signingString);

            // Step 2: Apply "HMAC-SHA256" use secret hash (Key)
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(m_DDCloudSettings.ApiKey)))
            {
                // The key is the UTF-8 bytes of ApiKey as stored, not base64-decoded. The 32-byte
                // HMAC-SHA256 digest encodes to a 44-character base64 string.
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(signingString)));
            }

            m_log.DebugFormat("GenerateSignatureBase64String: signature={0}", signature);
            return signature;
        }
        #endregion
    }
    #endregion
    #endregion
}
