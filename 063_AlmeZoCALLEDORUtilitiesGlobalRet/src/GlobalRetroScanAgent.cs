/*
 * Calls a remote retro-scan HTTP API through libcurl (CurlSharp) to manage users and to queue,
 * track and fetch on-demand scan reports. Init must run first: it reads a system ID and several
 * settings from SQL Server tables into instance fields, then starts libcurl's global state. Each
 * public RS method checks the init flag and its arguments, keeps only the JSON fields the endpoint
 * needs (CheckRequiredFields), builds a URI from the stored server base, and sends it through
 * CurlWrapper. It then compares the HTTP status with the status it expects. CurlWrapper adds
 * headers, proxy, digest credentials, TLS checks and timeouts, and collects the body either in a
 * StringBuilder held on the instance or in a temporary file. RSOnDemandScanReport pages through a
 * report and merges each page's details with ExtractReports.
 */
using System;
using System.Text;
using System.IO;
using CurlSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace AlmeZo.CALLEDOR.Utilities.GlobalRetroScanWrapper
{

    public partial class GlobalRetroScanAgent
    {
        /// <summary>
        /// Static, so one logger serves every instance; messages start with the calling method's
        /// name, found through reflection.
        /// </summary>
        private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof(GlobalRetroScanAgent));
        static readonly int RESP_BODY_LEN = 50000;

        /// <summary>
        /// Becomes true only in Init, once the four required values are loaded and Curl.GlobalInit
        /// succeeds; while it is false every RS method returns FUNC_NOT_INIT before touching the
        /// network.
        /// </summary>
        bool m_bInit;
        string m_connStr;
        /// <summary>
        /// Holds the first SYS_SystemID read from tb_SystemInfo; CurlWrapper puts it between the
        /// decrypted account and password in the digest credentials.
        /// </summary>
        string m_TMCMGUID;
        /// <summary>
        /// Server base URI; Init strips one trailing "/" so that the "{0}/pub/..." formats in the
        /// RS methods produce a single slash.
        /// </summary>
        string m_IGServer;
        /// <summary>
        /// Account and password are held in their stored, encrypted form and are only decrypted
        /// inside CurlWrapper when the credentials string is built.
        /// </summary>
        string m_IGAccount;
        string m_IGPassword;

        /// <summary>
        /// Proxy settings as strings from tb_SystemConfiguration: only the exact value "1" turns
        /// the proxy on, and the protocol is matched case-insensitively against http, socks4 and
        /// socks5.
        /// </summary>
        string m_strProxyEnable;
        string m_strProxyProtocol;
        string m_strProxyServer;		
        string m_strProxyPort;	
        string m_strProxyUserName;		
        string m_strProxyPassword;

        /// <summary>
        /// Only the exact value "1" enables libcurl verbose output routed to OnDebugFunc; when the
        /// row is absent this stays empty and no error is logged for it.
        /// </summary>
        string m_strDebugGlobalRetroScan;

        /// <summary>
        /// Both timeouts are in seconds; the constructor sets them and nothing shown changes them
        /// later.
        /// </summary>
        int    m_RetroScanTimeoutInSec; 
        int    m_RetroScanConnTimeoutInSec; 

        /// <summary>
        /// Receives response chunks from OnWriteData; CurlWrapper clears it before each transfer,
        /// so it holds only the latest non-file response and is shared by every call on the
        /// instance.
        /// </summary>
        StringBuilder m_sbCurlResp;

        #region "Constructor"
        /// <summary>
        /// Sets every string field to string.Empty so that Init's emptiness checks and the later
        /// Equals and Length calls never see null before the configuration is loaded.
        /// </summary>
        public GlobalRetroScanAgent()
        {
            m_bInit = false;

            m_connStr = string.Empty;
            m_TMCMGUID = string.Empty;
            m_IGServer = string.Empty;
            m_IGAccount = string.Empty;
            m_IGPassword = string.Empty;

            m_strProxyEnable = string.Empty;
            m_strProxyProtocol = string.Empty;
            m_strProxyServer = string.Empty;
            m_strProxyPort = string.Empty;
            m_strProxyUserName = string.Empty;
            m_strProxyPassword = string.Empty;

            m_strDebugGlobalRetroScan = string.Empty;

            m_RetroScanTimeoutInSec = 60;       /* maximum 60 seconds to execute the transfer */
            m_RetroScanConnTimeoutInSec = 5;    /* maximum 5 seconds to establish connection */ 

            m_sbCurlResp = new StringBuilder(); 
        }
        #endregion

        #region "Install / Uninstall"

        /// <summary>
        /// Returns true only when the system ID, server, account and password are all non-empty and
        /// libcurl's global init succeeds. Database failures are logged, not thrown, and leave the
        /// values empty, which then fails the sanity check.
        /// </summary>
        public bool Init(string connStr)
        {
            bool bRet = false;

            // A second call returns false without re-reading configuration or calling GlobalInit
            // again, so settings changed in the database are not picked up by an instance that is
            // already initialized.
            if (m_bInit)
            {
                m_logger.WarnFormat("{0}: has already been initialized", System.Reflection.MethodBase.GetCurrentMethod().Name);
                return bRet;
            }

            /*
             * initialize configurations
             */

            m_connStr  = connStr;

            // The using block disposes the connection even when Open or the query throws; the
            // catch below runs inside it.
            SqlConnection conn = new SqlConnection(connStr);

            using (conn)
            {
                try
                {
                    conn.Open();

                    SqlDataReader rdr = null;

                    // Only the first row is read; GetString throws if the column is NULL or not a
                    // string, and that exception lands in the catch below.
                    using (SqlCommand cmd = new SqlCommand("SELECT TOP 1 SYS_SystemID FROM tb_SystemInfo", conn))
                    {
                        rdr = cmd.ExecuteReader();
                        if (rdr.Read())
                        {
                            m_TMCMGUID = rdr.GetString(0);
                        }
                        else
                        {
                            m_logger.ErrorFormat("{0}: failed to get (tb_SystemInfo)", 
                                                    System.Reflection.MethodBase.GetCurrentMethod().Name);
                        }
                    }
                    rdr.Close();
                    conn.Close();
                }
                catch (Exception e)
                {
                    // The exception is swallowed, so m_TMCMGUID stays empty and the sanity check
                    // further down fails Init.
                    m_logger.ErrorFormat("{0}: failed with exception ({1}), callstack ({2})", 
                                                              System.Reflection.MethodBase.GetCurrentMethod().Name, 
                                                              e.Message, e.StackTrace);
                }
            }

            // Exactly one trailing "/" is removed: "abc/" becomes "abc", while "abc//" becomes
            // "abc/".
            m_IGServer = GetSysConfigByNameFromDB(connStr, "m_IGServer");
            m_IGServer = RemoveFromEnd(m_IGServer, "/");

            // Each GetSysConfigByNameFromDB call opens its own connection, so loading these ten
            // settings means ten separate round trips; a missing row yields string.Empty.
            m_IGAccount = GetSysConfigByNameFromDB(connStr, "m_IGAccount");

            m_IGPassword = GetSysConfigByNameFromDB(connStr, "m_IGPassword");

            m_strProxyEnable = GetSysConfigByNameFromDB(connStr, "m_uiUseProxyToUpdate");
            m_strProxyProtocol = GetSysConfigByNameFromDB(connStr, "m_uiProxyProtocol");
            // m_connStr was assigned from connStr above, so these lookups query the same database
            // as the ones before them.
            m_strProxyServer = GetSysConfigByNameFromDB(m_connStr, "m_strProxyServer");
            m_strProxyPort = GetSysConfigByNameFromDB(m_connStr, "m_strProxyPort");
            m_strProxyUserName = GetSysConfigByNameFromDB(m_connStr, "m_strProxyUserName");
            m_strProxyPassword = GetSysConfigByNameFromDB(m_connStr, "m_strProxyPassword");

            m_strDebugGlobalRetroScan = GetSysConfigByNameFromDB(m_connStr, "m_strDebugGlobalRetroScan");

            /*
             * sanity check and initialize curl library
             */
            if (string.Empty != m_TMCMGUID && 
                    string.Empty != m_IGServer && string.Empty != m_IGAccount && string.Empty != m_IGPassword)
            {
                // Proxy and debug settings are optional and are not checked here; only the system
                // ID and the three server values decide whether libcurl gets initialized.
                try
                {
                    Curl.GlobalInit(CurlInitFlag.All);
                    // The flag is set only after GlobalInit returns without throwing, so a failed
                    // global init leaves the instance unusable and Init returns false.
                    m_bInit = true;
                    bRet = true;
                    m_logger.InfoFormat("{0}: initialized successfully", System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
                catch (Exception e)
                {
                    m_logger.InfoFormat("{0}: failed to initialize, exception ({1}), callstack ({2})", 
                                    System.Reflection.MethodBase.GetCurrentMethod().Name, 
                                    e.Message, e.StackTrace);
                }
            }
            else
            {
                // Reached when any of the four required values is empty; m_bInit stays false, so
                // later RS calls stop at their init check.
                m_logger.ErrorFormat("{0}: failed to initialize", System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

            return bRet;
        }

        /// <summary>
        /// Returns false and does nothing when Init never succeeded; otherwise releases libcurl's
        /// global state and reports whether that call threw.
        /// </summary>
        public bool Deinit()
        {
            bool bRet = false;

            if (!m_bInit) {
                m_logger.WarnFormat("{0}: has not been initialized", 
                                        System.Reflection.MethodBase.GetCurrentMethod().Name);
                return bRet;
            }

            try
            {
                // Pairs with the GlobalInit in Init; CurlWrapper creates CurlEasy handles that
                // rely on that global state.
                Curl.GlobalCleanup();
                bRet = true;
                m_logger.InfoFormat("{0}: uninitialized successfully", System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("{0}: failed to uninitialize, exception ({1}), callstack ({2})", 
                                        System.Reflection.MethodBase.GetCurrentMethod().Name, 
                                        e.Message, e.StackTrace);
            }

            return bRet;
        }

        /// <summary>
        /// Creates a new EncryptDecrypt for each call and returns NewDecryptStr's result; it is
        /// applied to the account, password, proxy password and any X-User-Key header value.
        /// </summary>
        private static string DecryptString(string str)
        {
            WebUtilities.EncryptDecrypt crypt = new WebUtilities.EncryptDecrypt();
            return crypt.NewDecryptStr(str);
        }

        /// <summary>
        /// Returns the Value column of the first tb_SystemConfiguration row whose Name matches, or
        /// string.Empty when there is no row or when the connection, the query or GetString throws.
        /// </summary>
        private static string GetSysConfigByNameFromDB(string connStr, string strName)
        {
            string strVal = string.Empty;

            SqlConnection conn = new SqlConnection(connStr);

            using (conn)
            {
                try
                {
                    conn.Open();

                    SqlDataReader rdr = null;
                                
                    using (SqlCommand cmd = new SqlCommand(
                            "SELECT Value from tb_SystemConfiguration WHERE Name = @Name", 
                            conn)) {
                        // The name goes in as a parameter rather than being spliced into the SQL
                        // text.
                        cmd.Parameters.AddWithValue("@Name", strName);
                        rdr = cmd.ExecuteReader();
                        // Only the first matching row is used; any further rows with the same Name
                        // are ignored.
                        if (rdr.Read())
                        {
                            strVal = rdr.GetString(0);
                        }
                        else  {
                            // The debug setting is optional, so a missing row for that one name is
                            // not logged; every other missing name logs an error.
                            if (!strName.Equals("m_strDebugGlobalRetroScan")) {
                                m_logger.ErrorFormat("{0}: failed to get ({1}) from tb_SystemConfiguration", 
                                                        System.Reflection.MethodBase.GetCurrentMethod().Name, 
                                                        strName);
                            }
                        }
                    }

                    rdr.Close();
                    conn.Close();
                }
                catch (Exception e)
                {
                    // The same exemption applies to exceptions: a failing lookup of the debug
                    // setting returns string.Empty silently.
                    if (!strName.Equals("m_strDebugGlobalRetroScan")) {
                        m_logger.ErrorFormat("{0}: failed to get ({1}) from tb_SystemConfiguration, exception ({2}), callstack ({3})", 
                                                        System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                        strName,
                                                        e.Message, e.StackTrace);
                    }
                }
            }

            return strVal;
        }

        /// <summary>
        /// Removes a single occurrence of suffix from the end, for example ("a/b/", "/") gives
        /// "a/b"; an empty suffix always matches and returns s unchanged, and a null s throws.
        /// </summary>
        public static string RemoveFromEnd(string s, string suffix)
        {
            if (s.EndsWith(suffix))
            {
                return s.Substring(0, s.Length - suffix.Length);
            }

            return s;
        }

        #endregion

        #region "Helper"

        /// <summary>
        /// Parses strReq as a JSON object and builds a new object that holds only the listed
        /// fields, in list order; any other fields are dropped. Returns FUNC_RET_SUCC with
        /// strRefinedReq set, FUNC_REQ_FORMAT_ERR on the first missing field, or FUNC_REQ_PARSE_ERR
        /// when parsing throws. The RS methods treat a result of 0 as success.
        /// </summary>
        static int CheckRequiredFields(string[] sRequiredFields, string strReq, ref string strRefinedReq)
        {
            int iRet = (int)apiRetVal.FUNC_RET_SUCC;

            strRefinedReq = string.Empty;

            try
            {
                bool bRetCheck = false;

                // Throws for empty text, for a null string or for JSON that is not an object, such
                // as an array; the catch maps all of these to FUNC_REQ_PARSE_ERR.
                JObject jsonReq = JObject.Parse(strReq);

                JObject jsonRefinedReq = new JObject();

                // For example, fields {"X-User-Key"} with input {"X-User-Key":"k","extra":1} gives
                // {"X-User-Key":"k"}, so the extra field never reaches the request.
                foreach (var sRequiredField in sRequiredFields)
                {
                    // The indexer returns null only when the property is absent; a property whose
                    // JSON value is null still passes and is copied.
                    if (null == jsonReq[sRequiredField])
                    {
                        m_logger.ErrorFormat("{0}: Cannot find fields ({1}) in request body ({2})", 
                                                     System.Reflection.MethodBase.GetCurrentMethod().Name, 
                                                     sRequiredField, strReq);
                        // Stops at the first missing field, so only that one is logged even if
                        // others are also missing.
                        bRetCheck = true;
                        break;
                    }

                    // The original JToken is passed, keeping its type, so numbers, arrays and
                    // objects reach the request as they were given.
                    jsonRefinedReq.Add(sRequiredField, jsonReq[sRequiredField]);
                }

                if (false == bRetCheck)
                {
                    strRefinedReq = jsonRefinedReq.ToString();
                }
                else {
                    // strRefinedReq stays string.Empty on this path, so a caller that ignores the
                    // code would send an empty header or body.
                    iRet = (int)apiRetVal.FUNC_REQ_FORMAT_ERR;
                    m_logger.ErrorFormat("{0}: failed with error code ({1})", 
                                                  System.Reflection.MethodBase.GetCurrentMethod().Name, 
                                                  iRet);
                }
            }
            catch (Exception e)
            {
                // strRefinedReq was cleared before the try, so it is empty on this path as well.
                iRet = (int)apiRetVal.FUNC_REQ_PARSE_ERR;
                m_logger.ErrorFormat("{0}: failed with error code ({1}), exception ({2}), callstack ({3})", 
                                                          System.Reflection.MethodBase.GetCurrentMethod().Name, 
                                                          iRet, 
                                                          e.Message, e.StackTrace);
            }

            return iRet;
        }

        /*
         * iCurrentPage starts from 1
         */
        static int ExtractReports(string respBody, 
                                            ref int iCurrentPage, ref int iTotalPages, ref JArray JArrAllDetails) {
            // Appends one page's detail entries to JArrAllDetails and sets iTotalPages from the
            // response. Returns FUNC_REPORT_FORMAT_ERR when "pages" or a "detail" array is
            // missing, FUNC_REPORT_PAGE_ERR when "pages" lacks current or total or when current
            // differs from iCurrentPage, and FUNC_REPORT_PARSE_ERR when anything throws.
            // iCurrentPage is passed by ref but never changed here.
            int iRet = (int)apiRetVal.FUNC_RET_SUCC;

            try {
                JObject jsonResp = JObject.Parse(respBody);
                
                // "detail" must be present and must be a JSON array; a "pages" value that is not
                // an object makes the cast below throw and yields FUNC_REPORT_PARSE_ERR.
                if (null != jsonResp["pages"] && 
                                  null != jsonResp["detail"] && JTokenType.Array == jsonResp["detail"].Type) {
                    JObject jsonPages = (JObject)jsonResp["pages"];
                    
                    // The page number is compared through its string form, so a current of 2
                    // matches only when iCurrentPage is 2; non-numeric text throws in int.Parse.
                    if (null != jsonPages["current"] && null != jsonPages["total"] && 
                                        int.Parse(jsonPages["current"].ToString()) == iCurrentPage) { /* page index starts from 1 */
                        // For example, {"pages":{"current":2,"total":3},"detail":[a,b]} with
                        // iCurrentPage 2 sets iTotalPages to 3 and appends a and b.
                        iTotalPages = int.Parse(jsonPages["total"].ToString());

                        // Each element is cast to JObject, so a non-object entry throws partway
                        // through, and the entries already appended from this page remain in
                        // JArrAllDetails.
                        foreach (JObject jsonDetail in (JArray)jsonResp["detail"]) {
                            JArrAllDetails.Add(jsonDetail);
                        }

                        m_logger.InfoFormat("{0}: current ({1}), total ({2})", 
                                                           System.Reflection.MethodBase.GetCurrentMethod().Name, 
                                                           iCurrentPage, iTotalPages);
                    }
                    else {
                        iRet = (int)apiRetVal.FUNC_REPORT_PAGE_ERR;
                        m_logger.ErrorFormat("{0}: failed with incorrect report page, error code ({1}), response body ({2})", 
                                                                    System.Reflection.MethodBase.GetCurrentMethod().Name, 
                                                                    iRet, 
                                                                    respBody);
                    }
                }
                else {
                    iRet = (int)apiRetVal.FUNC_REPORT_FORMAT_ERR;
                    m_logger.ErrorFormat("{0}: failed with incomplete report ({1})", 
                                                                    System.Reflection.MethodBase.GetCurrentMethod().Name, 
                                                                    respBody);
                }
            }
            catch (Exception e)
            {
                // Covers parse failures, failed casts and int.Parse errors; iTotalPages keeps its
                // previous value.
                iRet = (int)apiRetVal.FUNC_REPORT_PARSE_ERR;
                m_logger.ErrorFormat("{0}: failed with exception ({1}), callstack ({2})", 
                                                                System.Reflection.MethodBase.GetCurrentMethod().Name, 
                                                                e.Message, e.StackTrace);
            }

            return iRet;
        }

        /// <summary>
        /// libcurl write callback for in-memory responses: decodes each chunk as UTF-8 into
        /// m_sbCurlResp. Returning size * nmemb tells libcurl that every byte was consumed; any
        /// other value would make libcurl abort the transfer.
        /// </summary>
        private int OnWriteData(byte[] buf, int size, int nmemb, object extraData)
        {
            m_sbCurlResp.Append( Encoding.UTF8.GetString(buf));

            // For example, 1 × 1024 bytes returns 1024.
            return size * nmemb;
        }

        /// <summary>
        /// libcurl write callback for file responses; extraData is the char[] path that CurlWrapper
        /// stores in WriteData. Each chunk is decoded as UTF-8 and appended, and the file is
        /// reopened for every chunk.
        /// </summary>
        private int OnWriteDataFile(byte[] buf, int size, int nmemb, object extraData)
        {
            // Rebuilds the path string from the char array; the cast throws if WriteData holds
            // anything other than char[].
            string strFilePath = new string((char[])extraData);
            if (!File.Exists(strFilePath)) {    /* create file if not exsit */
                using (StreamWriter sw = File.CreateText(strFilePath)) {
                    sw.Close();
                }
            }

            // AppendText would also create a missing file, so after the existence check above the
            // file always exists and the chunk lands at its end.
            using (StreamWriter sw = File.AppendText(strFilePath))
            {
                string line = Encoding.UTF8.GetString(buf);

                sw.Write(line);

                sw.Close();
            }

            return  size * nmemb;
        }

        /// <summary>
        /// Returns the index of the first byte equal to byteToFind, or -1 when there is none.
        /// </summary>
        private int GetFirstOccurance(byte[] byteArray, byte byteToFind)
        {
            return Array.IndexOf(byteArray, byteToFind);
        }

        /// <summary>
        /// Set as libcurl's debug callback only when m_strDebugGlobalRetroScan is "1"; it logs
        /// every info type, including header and data events, at Info level.
        /// </summary>
        public void OnDebugFunc(CurlInfoType infoType, string message, int size, object extraData)
        {
            m_logger.InfoFormat("infoType ({0}) message ({1})", infoType,  message);
        }

        /// <summary>
        /// Sends one HTTP request and returns FUNC_RET_SUCC when no exception occurs; any exception
        /// from header parsing, option setup, the transfer or file handling becomes FUNC_CURL_ERR.
        /// respCode is the HTTP status libcurl reports, and callers compare it with their expected
        /// value. With bVerboseLite the body goes through a temp file and is appended to respBody;
        /// otherwise respBody is replaced from m_sbCurlResp.
        /// </summary>
        int CurlWrapper(enHTTPMethod enMethod, string strUri, bool bVerboseLite, 
                                string reqHeader, string reqBody, ref uint respCode, ref string respBody)
        {
            int iRet = (int)apiRetVal.FUNC_RET_SUCC;

            int iCurlRespCodeHTTP = 0;
            try
            {
                using (CurlSharp.CurlEasy easy = new CurlSharp.CurlEasy())
                {
                    using (CurlSharp.CurlSlist slist = new CurlSharp.CurlSlist()) {
                        // Content-Type is always sent, even for GET and DELETE, which carry no
                        // body.
                        slist.Append("Content-Type: application/json;charset=UTF-8");

                        // Only RSOnDemandScanReport sets bVerboseLite, which also switches the
                        // body capture to the temp file further down.
                        if (bVerboseLite) {
                            slist.Append("X-Verbose: Lite");
                        }

                        /*
                         * insert all http header key-values
                         */
                        if (string.Empty != reqHeader) {
                            // reqHeader must be a JSON object; its properties become "Name:Value"
                            // lines, and a non-object or invalid JSON throws into the outer catch.
                            foreach (JToken jsonHeader in JObject.Parse(reqHeader).Properties())   {
                                JProperty jsonHeaderItem = jsonHeader as JProperty;
                                // Only this exact, case-sensitive name has its value decrypted
                                // before sending; every other header value is sent as given.
                                if (jsonHeaderItem.Name.Equals("X-User-Key")) {
                                    slist.Append(jsonHeaderItem.Name + ":" + DecryptString(jsonHeaderItem.Value.ToString()));
                                }
                                else {
                                    slist.Append(jsonHeaderItem.Name + ":" + jsonHeaderItem.Value);
                                }
                            }
                        }

                        easy.HttpHeader = slist;

                        // Methods other than these four set no method option, so libcurl's default
                        // GET is used.
                        if (enHTTPMethod.GET == enMethod) {
                            easy.SetOpt(CurlOption.HttpGet, 1);
                        }
                        else if (enHTTPMethod.POST == enMethod) {
                            easy.SetOpt(CurlOption.HttpPost, 1);
                            easy.SetOpt(CurlOption.PostFields, reqBody);
                            // The size is the UTF-8 byte count, not the character count: a body
                            // holding "é" is 1 character but 2 bytes, and libcurl must be told 2.
                            easy.SetOpt(CurlOption.PostFieldSize, Encoding.UTF8.GetByteCount(reqBody));   
                        }
                        else if (enHTTPMethod.PUT == enMethod) {
                            // CustomRequest only replaces the verb; the body is still sent through
                            // PostFields, as for POST.
                            easy.SetOpt(CurlOption.CustomRequest, "PUT");
                            easy.SetOpt(CurlOption.PostFields, reqBody);
                            easy.SetOpt(CurlOption.PostFieldSize, Encoding.UTF8.GetByteCount(reqBody));   
                        }
                        else if (enHTTPMethod.DELETE == enMethod) {
                            // No PostFields are set, so DELETE goes without a body even if reqBody
                            // is not empty.
                            easy.SetOpt(CurlOption.CustomRequest, "DELETE");   
                        }

                        #region "Proxy"
                            // With any protocol other than the three names below, no proxy type is
                            // set and libcurl's default applies; server and port are still
                            // applied.
                            if (m_strProxyEnable.Equals("1")) {
                            if (m_strProxyProtocol.ToLower().Equals("http")) {
                                easy.SetOpt(CurlOption.ProxyType, CurlProxyType.Http);
                            }
                            else if (m_strProxyProtocol.ToLower().Equals("socks4")) {
                                easy.SetOpt(CurlOption.ProxyType, CurlProxyType.Socks4);
                            }
                            else if (m_strProxyProtocol.ToLower().Equals("socks5")) {
                                easy.SetOpt(CurlOption.ProxyType, CurlProxyType.Socks5);
                            }

                            easy.SetOpt(CurlOption.Proxy, m_strProxyServer);
                            // The port is passed in the string form read from configuration.
                            easy.SetOpt(CurlOption.ProxyPort, m_strProxyPort);

                            // Proxy credentials are set only when a user name exists; an empty
                            // stored password sends "user:" with nothing after the colon.
                            if (m_strProxyUserName.Length > 0) {
                                if (m_strProxyPassword.Length > 0) {
                                    easy.SetOpt(CurlOption.ProxyUserPwd, m_strProxyUserName + ":" + 
                                                                                                DecryptString(m_strProxyPassword));
                                } else {
                                    easy.SetOpt(CurlOption.ProxyUserPwd, m_strProxyUserName + ":");
                                }
                            }
                        }
                        #endregion

                        // Forces digest authentication for the server credentials built below.
                        easy.SetOpt(CurlOption.HttpAuth, CurlHttpAuth.Digest);
                        easy.SetOpt(CurlOption.UserPwd, 
                                                        DecryptString(m_IGAccount) + @"\" + m_TMCMGUID + ":" + DecryptString(m_IGPassword));                      
                                                                                                            /* domain\GUID:password */
                        easy.SetOpt(CurlOption.Url, strUri);

                        // Peer verification 1 checks the server certificate chain; host
                        // verification 2 also requires the certificate name to match the host in
                        // the URI.
                        easy.SetOpt(CurlOption.SslVerifyPeer, 1L);
                        easy.SetOpt(CurlOption.SslVerifyHost, 2L);

                        // Timeout caps the whole transfer at 60 seconds and ConnectTimeout caps
                        // connection setup at 5 seconds, using the constructor's values.
                        easy.SetOpt(CurlOption.Timeout, m_RetroScanTimeoutInSec); 
                        easy.SetOpt(CurlOption.ConnectTimeout, m_RetroScanConnTimeoutInSec);

                        /*
                         * wrap write data callback
                         */
                        m_sbCurlResp.Clear();

                        // The file name is GRS_ plus local time down to ten-thousandths of a
                        // second, relative to the current working directory, so two transfers
                        // started in the same tick would share a file.
                        string strCurTime = DateTime.Now.ToString("yyyyMMddHHmmssffff");
                        string strFilePath = string.Format("GRS_{0}", strCurTime); /* create file in the current working directory */
                        // The path goes to OnWriteDataFile as a char array through WriteData; the
                        // in-memory path passes no extra data.
                        if (bVerboseLite) {
                              easy.WriteFunction = OnWriteDataFile;
                            char [] CharArrFilePath = strFilePath.ToCharArray();
                            easy.WriteData = CharArrFilePath;
                        }
                        else {
                            easy.WriteFunction = OnWriteData;
                        }

                        /*
                         * wrap debugging info callback
                         */
                        if (m_strDebugGlobalRetroScan.Equals("1")) {
                            // Verbose output goes to OnDebugFunc rather than to stderr.
                            easy.SetOpt(CurlOption.Verbose, 1);
                            easy.DebugFunction = OnDebugFunc;
                        }

                        // The CurlCode result is not checked here; when no HTTP response arrives
                        // libcurl reports status 0, which callers then see as a mismatch with
                        // their expected status.
                        easy.Perform();

                        // libcurl reports the status as an int; it is cast to uint to match the
                        // callers' parameter type.
                        easy.GetInfo(CurlInfo.ResponseCode, ref iCurlRespCodeHTTP);
                        respCode = (uint)iCurlRespCodeHTTP;

                        // If the server sent no body, OnWriteDataFile never ran and the file does
                        // not exist, so File.OpenText throws and the call returns FUNC_CURL_ERR.
                        if (bVerboseLite) {
                            /* 
                             * parse file and retrieve into respBody 
                             */
                            using (StreamReader sr = File.OpenText(strFilePath)) {
                                string strLine = "";
                                StringBuilder sbFileContent = new StringBuilder();

                                // ReadLine drops line endings, so the lines are joined with no
                                // separators; JSON bodies survive this because line breaks are
                                // only whitespace between tokens.
                                while ((strLine = sr.ReadLine()) != null)
                                {
                                    sbFileContent.Append(strLine);
                                }

                                // Appends to whatever the caller passed in; RSOnDemandScanReport
                                // always passes an empty string, so the result is just this page.
                                respBody = respBody + sbFileContent.ToString();
                            }

                            /*
                             * delete file since it has been copied to respBody
                             */
                            File.Delete(strFilePath);
                        }
                        else {
                            /*
                             * copy StringBuilder to respBody without checking respCode 
                             * since it is checked somewhere else
                             */
                            respBody = m_sbCurlResp.ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // respCode and respBody keep whatever values they had at the point of failure, and
                // a temp file created before the failure is not deleted here.
                iRet = (int)apiRetVal.FUNC_CURL_ERR;
                m_logger.ErrorFormat(
                        "{0}: failed with error code ({1}), exception ({2}) callstack ({3})",
                        System.Reflection.MethodBase.GetCurrentMethod().Name, iRet,
                        e.Message, e.StackTrace);
            }

            return iRet;
        }
        #endregion

        #region "Calling Interface"
        /// <summary>
        /// POSTs a new user built from sReqBody and expects 201. Returns FUNC_NOT_INIT,
        /// FUNC_ARG_ERR, FUNC_REQ_BODY_ERR, FUNC_CURL_ERR or FUNC_CURL_CODE_ERR, or 0 when the
        /// status is 201; respCode and respBody carry the server's reply whenever the transfer
        /// itself succeeded.
        /// </summary>
        public int RSCreateUser(string sReqBody, ref uint respCode, ref string respBody) {
            m_logger.InfoFormat("{0}: arguments sReqBody ({1})", System.Reflection.MethodBase.GetCurrentMethod().Name, sReqBody);

            int iRet = (int)apiRetVal.FUNC_RET_SUCC;
            if (!m_bInit) {
                iRet = (int)apiRetVal.FUNC_NOT_INIT;
                m_logger.ErrorFormat("{0}: failed with uninitialized error, error code ({1})", 
                                                 System.Reflection.MethodBase.GetCurrentMethod().Name, 
                                                 iRet);
                return iRet;
            }

            // Only string.Empty is rejected here; a null body gets past this check and then fails
            // parsing in CheckRequiredFields.
            if (string.Empty == sReqBody) {
                iRet = (int)apiRetVal.FUNC_ARG_ERR;
                m_logger.ErrorFormat("{0}: failed with invalid function arguments, error code ({1})", 
                                                 System.Reflection.MethodBase.GetCurrentMethod().Name, 
                                                 iRet);
                return iRet;
            }

            // The outputs are reset only after the argument checks, so an early return leaves the
            // caller's previous values untouched.
            respCode = 0;
            respBody = string.Empty;

            // No X-User-Key header is needed for this call; only digest credentials and the three
            // body fields identify the request.
            string strUri = string.Format("{0}/pub/retro-scan/api/v2/user", m_IGServer);
            string strReqHeader = string.Empty;
            string strReqBody = string.Empty;

            // Any other field the caller supplies is dropped before sending.
            string [] sRequiredFields = new string [] {"product_name", "product_version", "aggregated_guid"};
            iRet = CheckRequiredFields(sRequiredFields, sReqBody, ref strReqBody); 

            // Any failure code from CheckRequiredFields, whether a format or a parse error, is
            // replaced by the single FUNC_REQ_BODY_ERR.
            if (0 == iRet) {
                uint uiExpectedRespCode = 201;

                bool bVerboseLite = false;
                uint uiCurlRespCode = 0;
                string strCurlRespBody = string.Empty;

                iRet = CurlWrapper(enHTTPMethod.POST, strUri, bVerboseLite, strReqHeader, strReqBody, 
                                                                             ref uiCurlRespCode, ref strCurlRespBody);
                if (0 == iRet) {
                    respCode = uiCurlRespCode;
                    respBody = strCurlRespBody;

                    // On a status mismatch the server's code and body are still returned, so the
                    // caller can inspect the error reply.
                    if (uiExpectedRespCode != respCode) {
                        iRet = (int)apiRetVal.FUNC_CURL_CODE_ERR;
                    }
                }
            }
            else {
                iRet = (int)apiRetVal.FUNC_REQ_BODY_ERR;
            }

            // The response body is deliberately logged as "-" here, unlike some later methods that
            // log it in full.
            m_logger.InfoFormat("{0}: end with iRet ({1}), uiExpectedRespCode ({2}), respCode ({3}), respBody(-)",
                                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                                    iRet, (uint)201,  respCode);
            return iRet;
        }

        /// <summary>
        /// Sends DELETE to user/{sUserID} with only the X-User-Key header and expects 200; header
        /// problems of any kind return FUNC_REQ_HEADER_ERR.
        /// </summary>
        public int RSDeleteUser(string sUserID, string sReqHeader, ref uint respCode, ref string respBody) {
            m_logger.InfoFormat("{0}", System.Reflection.MethodBase.GetCurrentMethod().Name);

            int iRet = (int)apiRetVal.FUNC_RET_SUCC;
            if (!m_bInit) {
                iRet = (int)apiRetVal.FUNC_NOT_INIT;
                m_logger.ErrorFormat(
                        "{0}: failed with uninitialized error, error code ({1})",
                        System.Reflection.MethodBase.GetCurrentMethod().Name, iRet);
                return iRet;
            }

            // sUserID is inserted into the URI as given, with no URL encoding, so it must already
            // be safe for a path segment.
            if (string.Empty == sUserID || string.Empty == sReqHeader) {
                iRet = (int)apiRetVal.FUNC_ARG_ERR;
                m_logger.ErrorFormat(
                        "{0}: failed with invalid function arguments, error code ({1})",
                        System.Reflection.MethodBase.GetCurrentMethod().Name, iRet);
                return iRet;
            }

            respCode = 0;
            respBody = string.Empty;

            string strUri = string.Format("{0}/pub/retro-scan/api/v2/user/{1}", m_IGServer, sUserID);
            string strReqHeader = string.Empty;
            string strReqBody = string.Empty; // that'is empty for deleting user

            // The X-User-Key value passes through CheckRequiredFields unchanged and is decrypted
            // only when CurlWrapper writes the header.
            string [] sRequiredFields = new string [] {"X-User-Key"};
            iRet = CheckRequiredFields(sRequiredFields, sReqHeader, ref strReqHeader); 

            if (0 == iRet) {
                uint uiExpectedRespCode = 200;

                bool bVerboseLite = false;
                uint uiCurlRespCode = 0;
                string strCurlRespBody = string.Empty;

                iRet = CurlWrapper(enHTTPMethod.DELETE, strUri, bVerboseLite, strReqHeader, strReqBody,
                                                                            ref uiCurlRespCode, ref strCurlRespBody);
                if (0 == iRet) {
                    respCode = uiCurlRespCode;
                    respBody = strCurlRespBody;

                    if (uiExpectedRespCode != respCode) {
                        iRet = (int)apiRetVal.FUNC_CURL_CODE_ERR;
                    }
                }
            } else {
                // Shares the same output contract as RSCreateUser: respCode is 0 and respBody is
                // empty whenever no request was sent.
                iRet = (int)apiRetVal.FUNC_REQ_HEADER_ERR;
            }

            m_logger.InfoFormat("{0}: end with iRet ({1}), uiExpectedRespCode ({2}), respCode ({3}), respBody(-)",
                                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                                    iRet, (uint)200,  respCode);
            return iRet;;
        }

        /// <summary>
        /// PUTs {"aggregated_guid": ...} to user/{sUserID} and expects 200. The header is validated
        /// before the body, so a request with both wrong reports FUNC_REQ_HEADER_ERR.
        /// </summary>
        public int RSAddUserGUID(string sUserID, string sReqHeader, string sReqBody, 
                                                                                                ref uint respCode, ref string respBody) {
            m_logger.InfoFormat("{0}: arguments sReqBody ({1})", System.Reflection.MethodBase.GetCurrentMethod().Name, sReqBody);

            int iRet = (int)apiRetVal.FUNC_RET_SUCC;
            if (!m_bInit) {
                iRet = (int)apiRetVal.FUNC_NOT_INIT;
                m_logger.ErrorFormat("{0}: failed with uninitialized error, error code ({1})",
                                               System.Reflection.MethodBase.GetCurrentMethod().Name, iRet);
                return iRet;
            }

            if (string.Empty == sUserID || string.Empty == sReqHeader || string.Empty == sReqBody) {
                iRet = (int)apiRetVal.FUNC_ARG_ERR;
                m_logger.ErrorFormat("{0}: failed with invalid function arguments, error code ({1})",
                                              System.Reflection.MethodBase.GetCurrentMethod().Name, iRet);
                return iRet;
            }

            respCode = 0;
            respBody = string.Empty;

            string strUri = string.Format("{0}/pub/retro-scan/api/v2/user/{1}", m_IGServer, sUserID);
            string strReqHeader = string.Empty;
            string strReqBody = string.Empty;

            // Header and body are refined separately, so only X-User-Key goes out as a header and
            // only aggregated_guid goes out in the body.
            string [] sRequiredFieldsHeader = new string [] {"X-User-Key"};
            string [] sRequiredFieldsBody = new string [] {"aggregated_guid"};
            iRet = CheckRequiredFields(sRequiredFieldsHeader, sReqHeader, ref strReqHeader); 
            if (0 == iRet) {
                iRet = CheckRequiredFields(sRequiredFieldsBody, sReqBody, ref strReqBody); 
                if (0 == iRet) {
                    uint uiExpectedRespCode = 200;

                    bool bVerboseLite = false;
                    uint uiCurlRespCode = 0;
                    string strCurlRespBody = string.Empty;

                    iRet = CurlWrapper(enHTTPMethod.PUT, strUri, bVerboseLite, strReqHeader, strReqBody, 
                                                            ref uiCurlRespCode, ref strCurlRespBody);
                    if (0 == iRet) {
                        respCode = uiCurlRespCode;
                        respBody = strCurlRespBody;

                        if (uiExpectedRespCode != respCode) {
                            iRet = (int)apiRetVal.FUNC_CURL_CODE_ERR;
                        }
                    }
                }
                else {
                    // Reached only when the header passed and the body failed, so header errors
                    // always take priority.
                    iRet = (int)apiRetVal.FUNC_REQ_BODY_ERR;
                }
            }
            else {
                iRet = (int)apiRetVal.FUNC_REQ_HEADER_ERR;
            }

            m_logger.InfoFormat("{0}: end with iRet ({1}), uiExpectedRespCode ({2}), " + 
                                  "respCode ({3}), respBody({4})", 
                                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                                    iRet, (uint)200,  respCode, respBody);

            return iRet;
        }

        /// <summary>
        /// Removes a GUID by PUTting to user/delete/{sUserID} rather than by using DELETE, so the
        /// body with aggregated_guid can be sent; it expects 200 and follows the same
        /// header-then-body checks as RSAddUserGUID.
        /// </summary>
        public int RSDeleteUserGUID(string sUserID, string sReqHeader, string sReqBody, 
                                                                ref uint respCode, ref string respBody) {
            m_logger.InfoFormat("{0}: arguments sReqBody ({1})", System.Reflection.MethodBase.GetCurrentMethod().Name, sReqBody);

            int iRet = (int)apiRetVal.FUNC_RET_SUCC;
            if (!m_bInit) {
                iRet = (int)apiRetVal.FUNC_NOT_INIT;
                m_logger.ErrorFormat(
                            "{0}: failed with uninitialized error, error code ({1})",
                            System.Reflection.MethodBase.GetCurrentMethod().Name, iRet);
                return iRet;
            }

            if (string.Empty == sUserID || string.Empty == sReqHeader || string.Empty == sReqBody) {
                iRet = (int)apiRetVal.FUNC_ARG_ERR;
                m_logger.ErrorFormat("{0}: failed with invalid function arguments, error code ({1})",
                                            System.Reflection.MethodBase.GetCurrentMethod().Name, iRet);
                return iRet;
            }

            respCode = 0;
            respBody = string.Empty;

            string strUri = string.Format("{0}/pub/retro-scan/api/v2/user/delete/{1}", m_IGServer, sUserID);
            string strReqHeader = string.Empty;
            string strReqBody = string.Empty;

            string [] sRequiredFieldsHeader = new string [] {"X-User-Key"};
            string [] sRequiredFieldsBody = new string [] {"aggregated_guid"};
            iRet = CheckRequiredFields(sRequiredFieldsHeader, sReqHeader, ref strReqHeader); 
            if (0 == iRet) {
                iRet = CheckRequiredFields(sRequiredFieldsBody, sReqBody, ref strReqBody); 

                if (0 == iRet) {
                    uint uiExpectedRespCode = 200;

                    bool bVerboseLite = false;
                    uint uiCurlRespCode = 0;
                    string strCurlRespBody = string.Empty;

                    // PUT is used because CurlWrapper sends no body for DELETE.
                    iRet = CurlWrapper(enHTTPMethod.PUT, strUri, bVerboseLite, strReqHeader, strReqBody, 
                                                                     ref uiCurlRespCode, ref strCurlRespBody);
                    if (0 == iRet) {
                            respCode = uiCurlRespCode;
                            respBody = strCurlRespBody;

                        if (uiExpectedRespCode != respCode) {
                            iRet = (int)apiRetVal.FUNC_CURL_CODE_ERR;
                        }
                    }
                } else {
                    iRet = (int)apiRetVal.FUNC_REQ_BODY_ERR;
                }
            } else {
                iRet = (int)apiRetVal.FUNC_REQ_HEADER_ERR;
            }

            m_logger.InfoFormat("{0}: end with iRet ({1}), uiExpectedRespCode ({2}), respCode ({3}), respBody({4})",
                                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                                    iRet, (uint)200,  respCode, respBody);
            return iRet;
        }

        /// <summary>
        /// GETs user/{sUserID} with the X-User-Key header and expects 200; the user ID is not
        /// written to the log.
        /// </summary>
        public int RSUserInfo(string sUserID, string sReqHeader, ref uint respCode, ref string respBody) {
            m_logger.InfoFormat("{0}: arguments sUserID (-)", System.Reflection.MethodBase.GetCurrentMethod().Name);

            int iRet = (int)apiRetVal.FUNC_RET_SUCC;
            if (!m_bInit) {
                iRet = (int)apiRetVal.FUNC_NOT_INIT;
                m_logger.ErrorFormat("{0}: failed with uninitialized error, error code ({1})",
                                                    System.Reflection.MethodBase.GetCurrentMethod().Name, iRet);
                return iRet;
            }

            if (string.Empty == sUserID || string.Empty == sReqHeader) {
                iRet = (int)apiRetVal.FUNC_ARG_ERR;
                m_logger.ErrorFormat("{0}: failed with invalid function arguments, error code ({1})",
                                                    System.Reflection.MethodBase.GetCurrentMethod().Name, iRet);
                return iRet;
            }

            respCode = 0;
            respBody = string.Empty;

            string strUri = string.Format("{0}/pub/retro-scan/api/v2/user/{1}", m_IGServer, sUserID);
            string strReqHeader = string.Empty;
            string strReqBody = string.Empty;

            string [] sRequiredFields = new string [] {"X-User-Key"};
            iRet = CheckRequiredFields(sRequiredFields, sReqHeader, ref strReqHeader); 
            if (0 == iRet) {
                uint uiExpectedRespCode = 200;

                bool bVerboseLite = false;
                uint uiCurlRespCode = 0;
                string strCurlRespBody = string.Empty;

                // strReqBody stays empty, and the GET branch of CurlWrapper ignores it anyway.
                iRet = CurlWrapper(enHTTPMethod.GET, strUri, bVerboseLite, strReqHeader, strReqBody,
                                                                     ref uiCurlRespCode, ref strCurlRespBody);
                if (0 == iRet) {
                    respCode = uiCurlRespCode;
                    respBody = strCurlRespBody;

                    if (uiExpectedRespCode != respCode) {
                        iRet = (int)apiRetVal.FUNC_CURL_CODE_ERR;
                    }
                }
            } else {
                iRet = (int)apiRetVal.FUNC_REQ_HEADER_ERR;
            }

            m_logger.InfoFormat("{0}: end with iRet ({1}), uiExpectedRespCode ({2}), respCode ({3}), respBody(-)",
                                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                                    iRet, (uint)200,  respCode);
            return iRet;
        }

        /// <summary>
        /// POSTs a new on-demand report request and expects 201; the body must contain user_id,
        /// report_name and targets, and any other fields are dropped.
        /// </summary>
        public int RSOnDemandScanAdd(string sReqHeader, string sReqBody, ref uint respCode, ref string respBody) {
            m_logger.InfoFormat("{0}: arguments sReqBody (-)", System.Reflection.MethodBase.GetCurrentMethod().Name);

            int iRet = (int)apiRetVal.FUNC_RET_SUCC;
            if (!m_bInit) {
                iRet = (int)apiRetVal.FUNC_NOT_INIT;
                m_logger.ErrorFormat("{0}: failed with uninitialized error, error code ({1})",
                                                                System.Reflection.MethodBase.GetCurrentMethod().Name, iRet);
                return iRet;
            }

            if (string.Empty == sReqHeader || string.Empty == sReqBody) {
                iRet = (int)apiRetVal.FUNC_ARG_ERR;
                m_logger.ErrorFormat("{0}: failed with invalid function arguments, error code ({1})",
                                   System.Reflection.MethodBase.GetCurrentMethod().Name, iRet);
                return iRet;
            }

            respCode = 0;
            respBody = string.Empty;

            // No ID appears in the path; the target of the request is identified only by the body
            // fields.
            string strUri = string.Format("{0}/pub/retro-scan/api/v2/on-demand/report", m_IGServer);
            string strReqHeader = string.Empty;
            string strReqBody = string.Empty;

            string [] sRequiredFieldsHeader = new string [] {"X-User-Key"};
            string [] sRequiredFieldsBody = new string [] {"user_id", "report_name", "targets"};
            iRet = CheckRequiredFields(sRequiredFieldsHeader, sReqHeader, ref strReqHeader); 
            if (0 == iRet) {
                iRet = CheckRequiredFields(sRequiredFieldsBody, sReqBody, ref strReqBody); 

                if (0 == iRet) {
                    // Creation answers 201, unlike the status and report calls, which expect 200.
                    uint uiExpectedRespCode = 201;

                    bool bVerboseLite = false;
                    uint uiCurlRespCode = 0;
                    string strCurlRespBody = string.Empty;

                    iRet = CurlWrapper(enHTTPMethod.POST, strUri, bVerboseLite, strReqHeader, strReqBody,
                                                                            ref uiCurlRespCode, ref strCurlRespBody);
                    if (0 == iRet) {
                        respCode = uiCurlRespCode;
                        respBody = strCurlRespBody;

                        if (uiExpectedRespCode != respCode) {
                            iRet = (int)apiRetVal.FUNC_CURL_CODE_ERR;
                        }
                    }
                } else {
                    iRet = (int)apiRetVal.FUNC_REQ_BODY_ERR;
                }
            } else {
                iRet = (int)apiRetVal.FUNC_REQ_HEADER_ERR;
            }
            m_logger.InfoFormat("{0}: end with iRet ({1}), uiExpectedRespCode ({2}), respCode ({3}), respBody({4})",
                                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                                    iRet, (uint)201,  respCode, respBody);

            return iRet;
        }

        /// <summary>
        /// Queries report status with PUT, so that the JSON body can carry user_id and reports, and
        /// expects 200.
        /// </summary>
        public int RSOnDemandScanStatus(string sReqHeader, string sReqBody, ref uint respCode, ref string respBody) {
            m_logger.InfoFormat("{0}: arguments sReqBody (-)", System.Reflection.MethodBase.GetCurrentMethod().Name);

            int iRet = (int)apiRetVal.FUNC_RET_SUCC;
            if (!m_bInit) {
                iRet = (int)apiRetVal.FUNC_NOT_INIT;
                m_logger.ErrorFormat("{0}: failed with uninitialized error, error code ({1})",
                                                            System.Reflection.MethodBase.GetCurrentMethod().Name, iRet);
                return iRet;
            }

            if (string.Empty == sReqHeader || string.Empty == sReqBody) {
                iRet = (int)apiRetVal.FUNC_ARG_ERR;
                m_logger.ErrorFormat("{0}: failed with invalid function arguments, error code ({1})",
                                                                System.Reflection.MethodBase.GetCurrentMethod().Name, iRet);
                return iRet;
            }

            respCode = 0;
            respBody = string.Empty;

            string strUri = string.Format("{0}/pub/retro-scan/api/v2/on-demand/report/status", m_IGServer);
            string strReqHeader = string.Empty;
            string strReqBody = string.Empty;

            string [] sRequiredFieldsHeader = new string [] {"X-User-Key"};
            // Both fields are copied with their JSON types intact, so "reports" can stay an array.
            string [] sRequiredFieldsBody = new string [] {"user_id", "reports"};
            iRet = CheckRequiredFields(sRequiredFieldsHeader, sReqHeader, ref strReqHeader); 
            if (0 == iRet) {
                iRet = CheckRequiredFields(sRequiredFieldsBody, sReqBody, ref strReqBody); 

                if (0 == iRet) {
                    uint uiExpectedRespCode = 200;

                    bool bVerboseLite = false;
                    uint uiCurlRespCode = 0;
                    string strCurlRespBody = string.Empty;

                    iRet = CurlWrapper(enHTTPMethod.PUT, strUri, bVerboseLite, strReqHeader, strReqBody,
                                                                      ref uiCurlRespCode, ref strCurlRespBody);
                    if (0 == iRet) {
                        respCode = uiCurlRespCode;
                        respBody = strCurlRespBody;

                        if (uiExpectedRespCode != respCode) {
                            iRet = (int)apiRetVal.FUNC_CURL_CODE_ERR;
                        }
                    }
                } else {
                    iRet = (int)apiRetVal.FUNC_REQ_BODY_ERR;
                }
            } else {
                iRet = (int)apiRetVal.FUNC_REQ_HEADER_ERR;
            }
            m_logger.InfoFormat("{0}: end with iRet ({1}), uiExpectedRespCode ({2}), respCode ({3}), respBody({4})",
                                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                                    iRet, (uint)200,  respCode, respBody);

            return iRet;
        }

        /// <summary>
        /// Fetches every page of report sReportID and returns all detail entries as one compact
        /// JSON array in sAllReports. Stops at the first failing page and returns that page's code,
        /// with sAllReports left empty; respCode holds the status of the last page requested.
        /// </summary>
        public int RSOnDemandScanReport(string sReportID, string sReqHeader, 
                                                    ref uint respCode, ref string sAllReports){
            m_logger.InfoFormat("{0}: arguments sReportID ({1})",
                                            System.Reflection.MethodBase.GetCurrentMethod().Name, sReportID);

            int iRet = (int)apiRetVal.FUNC_RET_SUCC;
            if (!m_bInit) {
                iRet = (int)apiRetVal.FUNC_NOT_INIT;
                m_logger.ErrorFormat("{0}: failed with uninitialized error, error code ({1})",
                                                            System.Reflection.MethodBase.GetCurrentMethod().Name, iRet);
                return iRet;
            }

            if (string.Empty == sReportID || string.Empty == sReqHeader) {
                iRet = (int)apiRetVal.FUNC_ARG_ERR;
                m_logger.ErrorFormat("{0}: failed with invalid function arguments, error code ({1})",
                                                            System.Reflection.MethodBase.GetCurrentMethod().Name, iRet);
                return iRet;
            }

            respCode = 0;
            sAllReports = string.Empty;

            // Collects detail entries across pages; ExtractReports appends to it by reference on
            // each successful page.
            JArray JArrAllDetails = new JArray();

            bool bCompleteReport = false;

            /* page index starts from 1 
             */
            int iCurrentPage = 0;
            // Stays 0 until the first successful page reports its total.
            int iTotalPages = 0;

            // For example, with a total of 3 the loop requests pages 1, 2 and 3, stopping when 3 <
            // 3 fails; a failure on page 2 stops the loop with bCompleteReport false.
            do {
                bCompleteReport = false;
                // Starting at 0 and incrementing first makes the first request ask for page 1.
                iCurrentPage++; /* page index starts from 1 */

                string strRespBody = string.Empty;

                // Report ID and page number become path segments, so page 2 of report R is
                // requested at on-demand/report/R/2.
                string strUri = string.Format("{0}/pub/retro-scan/api/v2/on-demand/report/{1}/{2}", 
                                                            m_IGServer, sReportID, iCurrentPage); /* page index starts from 1 */
                string strReqHeader = string.Empty;
                string strReqBody = string.Empty;

                string [] sRequiredFieldsHeader = new string [] {"X-User-Key"};
                // The header is re-validated on every page even though it never changes within the
                // loop.
                iRet = CheckRequiredFields(sRequiredFieldsHeader, sReqHeader, ref strReqHeader); 
                if (0 == iRet) {
                    uint uiExpectedRespCode = 200;

                    // Verbose-lite sends the X-Verbose: Lite header and routes the body through a
                    // temp file that CurlWrapper deletes after reading.
                    bool bVerboseLite = true;
                    uint uiCurlRespCode = 0;
                    string strCurlRespBody = string.Empty;

                    iRet = CurlWrapper(enHTTPMethod.GET, strUri, bVerboseLite, strReqHeader, strReqBody,
                                                                            ref uiCurlRespCode, ref strCurlRespBody);
                    if (0 == iRet) {
                        // Overwritten on each page, so after the loop it holds the status of the
                        // last page tried.
                        respCode = uiCurlRespCode;
                        strRespBody = strCurlRespBody;

                        if (uiExpectedRespCode != respCode) {
                            iRet = (int)apiRetVal.FUNC_CURL_CODE_ERR;
                        }
                    }
                } else {
                    iRet = (int)apiRetVal.FUNC_REQ_HEADER_ERR;
                }

                if (0 == iRet) { /* extract reports */
                    // ExtractReports also checks that the server labelled this page with the
                    // number that was requested.
                    iRet = ExtractReports(strRespBody, ref iCurrentPage, ref iTotalPages, ref JArrAllDetails);
                    if (0 == iRet) {
                        bCompleteReport = true;
                    }
                }

                // The loop continues only while the last page succeeded and more pages remain; a
                // reported total of 0 or 1 ends it after page 1.
                m_logger.InfoFormat("{0}: in do-while loop, bCompleteReport({1}), iCurrentPage ({2}), iTotalPages ({3})",
                                                                            System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                                            bCompleteReport, iCurrentPage, iTotalPages);
            } while (bCompleteReport && (iCurrentPage < iTotalPages));

            // Reached with 0 only when the last page succeeded; any earlier failure code passes
            // straight through.
            if (0 == iRet) {
                // Guards against totals that the loop cannot reach: a first page reporting total 0
                // leaves iCurrentPage 1 ≠ 0, which gives FUNC_REPORT_FORMAT_ERR.
                if (bCompleteReport && (iCurrentPage == iTotalPages)) {
                    // Formatting.None produces a single-line array of every page's detail objects
                    // in page order.
                    sAllReports = JArrAllDetails.ToString(Formatting.None);
                }
                else {
                    // No partial result is returned: sAllReports stays empty even though some
                    // details were collected.
                    iRet = (int)apiRetVal.FUNC_REPORT_FORMAT_ERR;
                    m_logger.ErrorFormat("{0}: failed with incomplete report pages, error code ({1}), " + 
                                                "iCurrentPage ({2}), iTotalPages ({3})",
                                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                iRet, iCurrentPage, iTotalPages);
                }
            }

            m_logger.InfoFormat("{0}: end with iRet ({1}), uiExpectedRespCode ({2}), respCode ({3}), sAllReports({4})",
                                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                                    iRet, (uint)200,  respCode, sAllReports);

            return iRet;
        }
        #endregion
    }
}
