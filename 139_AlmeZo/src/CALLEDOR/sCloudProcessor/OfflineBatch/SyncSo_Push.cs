/*
 * Pushes blacklist records to a hub server. InitialAndSetConnectionPool must run first: it stores
 * the database pool, reads this system's GUID and loads the settings, all into static fields that
 * every later step reads. StartToPush reloads the settings, and continues only for the Edge role
 * with a registration result of "1" and once the configured interval has passed since the last
 * push time stored in the database. It then fetches rows from a stored procedure, writes them as
 * XML, and POSTs them through libcurl with custom headers signed by a SHA-1 checksum over the API
 * key and the header values. Only an HTTP 200 reply counts as a successful push.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Data.SqlTypes;
using log4net;
using AlmeZo.CALLEDOR.Utilities.DB;
using log4net.Config;
using CurlSharp;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using System.Net;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.SuspiciousObjectsModule;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.sCloudProcessor.OfflineBatch
{
    class SyncSo_Push
    {
        /// <summary>
        /// Header names sent with the push. Only names that begin with Header_CnC_PREFIX can go
        /// into the checksum.
        /// </summary>
        const string Header_ProtocolVersion = "X-DTAS-ProtocolVersion";
        const string Header_ProductName = "X-DTAS-ProductName";
        const string Header_ClientHostname = "X-DTAS-ClientHostname";
        const string Header_ClientUUID = "X-DTAS-ClientUUID";
        const string Header_SourceID = "X-DTAS-SourceID";
        const string Header_SourceName = "X-DTAS-SourceName";
        const string Header_LastQueryID = "X-DTAS-LastQueryID";
        const string Header_Time = "X-DTAS-Time";
        const string Header_Challenge = "X-DTAS-Challenge";
        const string Header_Checksum = "X-DTAS-Checksum";
        const string Header_CnC_PREFIX = "X-DTAS";
        /// <summary>
        /// When a header dictionary holds this key, its comma-separated value replaces the default
        /// checksum order in m_strHeaderNames.
        /// </summary>
        const string Header_CheckSumCalculatingOrder = "X-DTAS-ChecksumCalculatingOrder";

        static readonly ILog m_log = LogManager.GetLogger(typeof(SyncSo_Push));

        static IConnectionPool m_dbConnPool = null;
        static SystemConfigurationXmlWrapper m_sysConfig = null;
        static string m_strCalledorGuid = string.Empty;

        static string m_strHubRestfulUri = string.Empty;
        static string m_strPushPath = "/web_service/sample_upload/push_black_lists";
        static string m_strHubRestfulApiKey = string.Empty;
        static string m_strRole = string.Empty;
        private static bool m_boolCalledorSoDist_UseProxyToHub = false;
        static string m_strProxyProtocol = string.Empty;
        static string m_strProxyServer = string.Empty;
        static string m_strProxyPort = string.Empty;
        static string m_strProxyUserName = string.Empty;
        static string m_strProxyPassword = string.Empty;

        /// <summary>
        /// Default checksum order. generateHeaders sets only ProtocolVersion, ClientUUID, Time and
        /// Challenge, so the other names are skipped because they are absent from the dictionary.
        /// </summary>
        static string[] m_strHeaderNames = new string[]
            { Header_ProtocolVersion, Header_ProductName, Header_ClientHostname,
            Header_ClientUUID, Header_SourceID, Header_SourceName, Header_LastQueryID,
            Header_Time, Header_Challenge };

        /// <summary>
        /// 2097152 = 2 × 1024 × 1024 bytes, the fixed size of the response buffer that OnWriteData
        /// fills.
        /// </summary>
        private const int RESP_BODY_LEN = 2097152; // Set max to 2M
        /// <summary>
        /// Starting capacity of the stream that GenerateHeaderChecksum hashes. The stream grows
        /// past it when needed.
        /// </summary>
        private const int m_iDefaultsize = 4096;


        /// <summary>
        /// Clears and reloads the configuration on every call, so edits to the file take effect at
        /// the next check. On an exception, the fields read before the failure keep their new
        /// values and the rest keep their old ones. Both callers ignore the return value.
        /// </summary>
        static bool ReadSettingsFromSystemConf()
        {
            if (m_sysConfig == null)
            {
                m_sysConfig = new SystemConfigurationXmlWrapper(true);
            }
            try
            {
                m_sysConfig.ClearResource();
                m_sysConfig.LoadFromFile(string.Empty);
                m_strHubRestfulUri = m_sysConfig.GetValueByParameterName("m_strCalledorSoDist_HubCalledorRestfulUri").Trim();
                m_log.DebugFormat("[SyncSo_Push]: m_strCalledorSoDist_HubCalledorRestfulUri = {0}", m_strHubRestfulUri);
                m_strHubRestfulApiKey = m_sysConfig.GetValueByParameterName("m_strCalledorSoDist_HubCalledorApikey").Trim();
                // Only whether a key is present is logged; the key itself is masked.
                m_log.DebugFormat("[SyncSo_Push]: m_strCalledorSoDist_HubCalledorApikey = [{0}]", string.IsNullOrWhiteSpace(m_strHubRestfulApiKey) ? string.Empty : "XXXXXXXX");
                m_strRole = m_sysConfig.GetValueByParameterName("m_strCalledorSoDist_Role");
                m_log.DebugFormat("[SyncSo_Push]: m_strCalledorSoDist_Role = {0}", m_strRole);
                string strCalledorSoDist_UseProxyToHub = m_sysConfig.GetValueByParameterName("m_strCalledorSoDist_UseProxyToHub");
                // Only the exact string "1" turns the proxy on. Values such as "true" or " 1"
                // leave it off.
                if(strCalledorSoDist_UseProxyToHub == "1")
                {
                    m_boolCalledorSoDist_UseProxyToHub = true;
                } else {
                    m_boolCalledorSoDist_UseProxyToHub = false;
                }
                m_log.DebugFormat("[SyncSo_Push]: m_strCalledorSoDist_UseProxyToHub = {0}", strCalledorSoDist_UseProxyToHub);
                m_log.DebugFormat("[SyncSo_Push]: m_boolCalledorSoDist_UseProxyToHub = {0}", m_boolCalledorSoDist_UseProxyToHub.ToString());
                m_strProxyProtocol = m_sysConfig.GetValueByParameterName("m_uiProxyProtocol");
                m_log.DebugFormat("[SyncSo_Push]: m_strProxyProtocol = {0}", m_strProxyProtocol);
                m_strProxyServer = m_sysConfig.GetValueByParameterName("m_strProxyServer");
                m_log.DebugFormat("[SyncSo_Push]: m_strProxyServer = {0}", m_strProxyServer);
                m_strProxyPort = m_sysConfig.GetValueByParameterName("m_strProxyPort");
                m_log.DebugFormat("[SyncSo_Push]: m_strProxyPort = {0}", m_strProxyPort);
                m_strProxyUserName = m_sysConfig.GetValueByParameterName("m_strProxyUserName");
                m_log.DebugFormat("[SyncSo_Push]: m_strProxyUserName = {0}", m_strProxyUserName);
                m_strProxyPassword = m_sysConfig.GetValueByParameterName("m_strProxyPassword");
                m_log.DebugFormat("[SyncSo_Push]: m_strProxyPassword = [{0}]", string.IsNullOrWhiteSpace(m_strProxyPassword) ? string.Empty : "XXXXXXXX");
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("[SyncSo_Push]: Read values from SystemConfiguration.xml unsuccessfully.\n{0}\n{1}", e.Message, e.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The pool must be stored before GetCalledorGuid, which reads through it. The GUID is read
        /// once here and reused as the XML SourceUUID and the ClientUUID header.
        /// </summary>
        public static void InitialAndSetConnectionPool(TmConnectionPool connPool)
        {
            m_log.Info("[SyncSo_Push]: InitialAndSetConnectionPool -> Set connection pool and initial values");
            m_dbConnPool = connPool;
            m_strCalledorGuid = GetCalledorGuid();
            m_log.DebugFormat("[SyncSo_Push]: CALLEDOR GUID: {0}", m_strCalledorGuid);

            ReadSettingsFromSystemConf();
        }

        /// <summary>
        /// Exceptions are logged and rethrown, so a database failure here ends StartToPush with an
        /// exception instead of returning false.
        /// </summary>
        static DataTable GetBlackList()
        {
            var dtBlacklist = new DataTable(); ;
            using (var conn = m_dbConnPool.GetConnection())
            {
                try
                {
                    using (var cmd = new SqlCommand("sp_GetBlacklistRestJournal", conn.SqlConn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Timeout of 300 seconds for the stored procedure.
                        cmd.CommandTimeout = 300;

                        var adapter = new SqlDataAdapter(cmd);
                        adapter.Fill(dtBlacklist);
                    }
                }
                catch (SqlException e)
                {
                    m_log.ErrorFormat("{0}: SQL Exception: {1}", MethodBase.GetCurrentMethod().Name, e.Message);
                    throw e;
                }
                catch (Exception e)
                {
                    m_log.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, e.Message);
                    throw e;
                }
            }
            return dtBlacklist;
        }

        /// <summary>
        /// Returns the first column of the first row as a GUID string. It returns an empty string
        /// when the table has no row or the value is NULL, and rethrows any error. The reader is
        /// closed before the connection goes back to the pool.
        /// </summary>
        static string GetCalledorGuid()
        {
            string strSql = "SELECT SYS_SystemID_Guid FROM tb_SystemInfo WITH(NOLOCK)";
            string strCalledorGuid = string.Empty;

            using (var conn = m_dbConnPool.GetConnection())
            {
                try
                {
                    SqlDataReader queryReader = null;
                    SqlGuid calledorGuid;
                    using (var cmd = new SqlCommand(strSql, conn.SqlConn))
                    {
                        cmd.CommandType = CommandType.Text;
                        queryReader = cmd.ExecuteReader();
                        if (queryReader.Read())
                        {
                            calledorGuid = queryReader.GetSqlGuid(0);
                            if (!calledorGuid.IsNull)
                            {
                                strCalledorGuid = calledorGuid.ToString();
                            }
                        }
                        queryReader.Close();
                    }
                }
                catch (Exception e)
                {
                    m_log.ErrorFormat("[SyncSo_Push]: GetCalledorGuid: Exception: {0}\n{1}", e.Message, e.StackTrace);
                    throw e;
                }
            }
            return strCalledorGuid;
        }

        /// <summary>
        /// Builds Return version="1.0", then SourceUUID, then REPORTS holding one REPORT per row.
        /// Each REPORT has one element per non-null column, named after the column. For example, a
        /// row with Name="x" and a NULL SubmitTime becomes
        /// &lt;REPORT&gt;&lt;Name&gt;x&lt;/Name&gt;&lt;/REPORT&gt;.
        /// </summary>
        static string composeBlackListXml(DataTable records)
        {
            var xmlString = string.Empty;
            try
            {
                var memStream = new MemoryStream();
                using (var xmlWriter = new XmlTextWriter(memStream, Encoding.UTF8))
                {
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement("Return");
                    xmlWriter.WriteAttributeString("version", "1.0");

                    xmlWriter.WriteElementString("SourceUUID", m_strCalledorGuid);

                    xmlWriter.WriteStartElement("REPORTS");
                    for (var i = 0; i < records.Rows.Count; ++i)
                    {
                        xmlWriter.WriteStartElement("REPORT");
                        for (var j = 0; j < records.Columns.Count; ++j)
                        {
                            var strName = records.Columns[j].ColumnName;
                            var objValue = records.Rows[i][j];
                            // Columns that are NULL are left out completely instead of being
                            // written as empty elements.
                            if (objValue != DBNull.Value)
                            {
                                // Column names are matched case-insensitively, so the two time
                                // columns get a fixed format, with the invariant culture's "/" and
                                // ":", instead of the culture-dependent ToString.
                                if (strName.ToLower() == "submittime" || strName.ToLower() == "analyzetime")
                                {
                                    xmlWriter.WriteElementString(strName, Convert.ToDateTime(objValue).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                                }
                                else
                                {
                                    xmlWriter.WriteElementString(strName, objValue.ToString());
                                }
                            }
                        }
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();

                    // Flush must happen before the read. The read must also happen inside the
                    // using block, because disposing the writer closes the memory stream.
                    xmlWriter.Flush();
                    // Encoding.UTF8 makes the writer emit a byte-order mark. The reader detects
                    // and drops it, so the string starts at the XML declaration.
                    var sr = new StreamReader(memStream, Encoding.UTF8, true);
                    memStream.Seek(0, SeekOrigin.Begin);
                    xmlString = sr.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                m_log.Error("SQLException", e);
                throw e;
            }
            return xmlString;
        }

        /// <summary>
        /// The checksum is SHA-1 over the API key followed by the values of the chosen headers, as
        /// 40 lowercase hex characters. For example, with key K and the four headers from
        /// generateHeaders, the hashed text is K + "1.3" + guid + time + challenge.
        /// </summary>
        public static string GenerateHeaderChecksum(string strAPIKey, Dictionary<string, string> dictHeaders)
        {
            string strConcatString = strAPIKey;
            string strHeaderChecksum = string.Empty;

            List<string> headerNames = null;

            if (dictHeaders.ContainsKey(Header_CheckSumCalculatingOrder))
            {
                // Names from the order header are trimmed in the loop below, so "A, B" and "A,B"
                // give the same order.
                headerNames = new List<string>(dictHeaders[Header_CheckSumCalculatingOrder].Split(','));
                m_log.DebugFormat("[SyncSo_Push]: Defined CheckSumOrder. The order of the header is : {0}", dictHeaders[Header_CheckSumCalculatingOrder]);
            }
            else
            {
                headerNames = new List<string>(m_strHeaderNames);
            }

            foreach (var headerName in headerNames)
            {
                string key = headerName.Trim();
                if (!key.StartsWith(Header_CnC_PREFIX)) continue;
                if (!dictHeaders.ContainsKey(key)) continue;
                // The checksum header is always skipped, so a checksum already in the dictionary
                // never feeds into its own value.
                if (key.CompareTo(Header_Checksum) == 0) continue;
                m_log.DebugFormat("[SyncSo_Push][header]: {0}", key);
                m_log.DebugFormat("[SyncSo_Push][value]: {0}", dictHeaders[key]);
                strConcatString += dictHeaders[key];
            }
            // The key is masked in the log by replacing its length of leading characters with a
            // fixed mask.
            m_log.DebugFormat("[SyncSo_Push][the final strConcatString]:\n{0}",
                string.IsNullOrEmpty(strAPIKey) ? strConcatString : "XXXXXXXX" + strConcatString.Substring(strAPIKey.Length));

            // StreamWriter writes UTF-8 with no byte-order mark, so the hashed bytes are exactly
            // the UTF-8 form of the concatenated text.
            var sha1Obj = new SHA1CryptoServiceProvider();
            using (var stream = GenerateStreamFromString(strConcatString))
            {
                strHeaderChecksum = BitConverter.ToString(sha1Obj.ComputeHash(stream)).Replace("-", "").ToLower();
            }

            return strHeaderChecksum;
        }

        /// <summary>
        /// Time is whole seconds since the Unix epoch; Convert.ToInt32 rounds the fractional
        /// seconds to the nearest integer. Challenge is a new GUID on each call. The checksum is
        /// added last, because it is computed over the headers already in the dictionary.
        /// </summary>
        static Dictionary<string, string> generateHeaders()
        {
            var cntElapsedTime = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            var outHeaders = new Dictionary<string, string>();
            outHeaders[Header_ProtocolVersion] = "1.3";
            outHeaders[Header_ClientUUID] = m_strCalledorGuid;
            outHeaders[Header_Time] = Convert.ToInt32(cntElapsedTime.TotalSeconds).ToString();
            outHeaders[Header_Challenge] = Guid.NewGuid().ToString();

            outHeaders[Header_Checksum] = GenerateHeaderChecksum(m_strHubRestfulApiKey, outHeaders);
            return outHeaders;
        }

        /// <summary>
        /// Reloads the settings first, so role and registration changes in the file take effect on
        /// the next run. The role must equal the enum name "Edge" exactly, and the trimmed
        /// registration result must equal "1".
        /// </summary>
        bool CheckRoleAndRegistrationStatus()
        {
            ReadSettingsFromSystemConf();
            EnumHubControlManagerRole hubControlMgrRole = EnumHubControlManagerRole.Edge;
            if(m_strRole != hubControlMgrRole.ToString())
            {
                return false;
            }
            string strRegisResult = m_sysConfig.GetValueByParameterName("m_iCalledorSoDist_edgeRegisterResult").Trim();
            if( strRegisResult != "1")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when the task is skipped or there are no rows to send. It returns false
        /// only when a push was attempted and did not get HTTP 200. The sync-period check records
        /// the new push time before the push is sent, so a failed push waits a full interval before
        /// the next attempt.
        /// </summary>
        public bool StartToPush()
        {
            m_log.DebugFormat("[SyncSo_Push] Enter StartToPush()...");

            if (!CheckRoleAndRegistrationStatus())
            {
                m_log.DebugFormat("[SyncSo_Push] just skip this task -> the current role and registration status are not valid to perform this task");
                return true;
            }

            if (!CheckHubControlManagerSyncPeriod())
            {
                m_log.DebugFormat("[SyncSo_Push] just skip this task -> the current time is less than period setting");
                return true;
            }

            // Start to get BlackList from DB
            var dtBlackList = GetBlackList();
            if (dtBlackList.Rows.Count > 0)
            {
                m_log.DebugFormat("[SyncSo_Push] dtBlackList Record Count:{0}", dtBlackList.Rows.Count);

                String sjBlackList = composeBlackListXml(dtBlackList);
                m_log.DebugFormat("[SyncSo_Push] composeBlackListXml:{0}", sjBlackList);

                //Send SO to Control Manager(Master)
                var strURL = "https://" + m_strHubRestfulUri + m_strPushPath;
                var dictRetHeaders = generateHeaders();

                m_log.DebugFormat("[SyncSo_Push] strURL:{0}", strURL);

                uint uintHttpRespCode = 0;
                string strPushSoResponse = string.Empty;
                // If CurlWrapper catches an exception, it still returns true while
                // uintHttpRespCode stays 0. That value fails the 200 test below, so the result is
                // false.
                if (CurlWrapper(strURL, dictRetHeaders, sjBlackList, ref uintHttpRespCode, ref strPushSoResponse))
                {
                    if (uintHttpRespCode == (uint)HttpStatusCode.OK)
                    {
                        m_log.DebugFormat("[SyncSo_Push]: Response Body: {0}", strPushSoResponse);

                        return true;
                    }
                    else
                    {
                        m_log.ErrorFormat("[SyncSo_Push]: uintHttpRespCode ({0})", uintHttpRespCode);
                        return false;
                    }
                }
                return false;
            }
            else
            {
                m_log.DebugFormat("[SyncSo_Push] No Blacklist");
                return true;
            }
        }

        /// <summary>
        /// Returns true only when a row exists for the key. With no row, strValue becomes empty. If
        /// an exception occurs, strValue keeps whatever the caller passed in. The reader is closed
        /// in finally before the connection goes back to the pool.
        /// </summary>
        bool ReadValueFromDb(string strKey, ref string strValue)
        {
            m_log.InfoFormat("[SyncSo_Push]: ===> ReadValueFromDb, strKey={0}", strKey);
            bool ret = false;
            SqlDataReader dbReader = null;

            using (var conn = m_dbConnPool.GetConnection())
            {
                try
                {
                    using (var cmd = new SqlCommand("SELECT Value FROM tb_SystemConfiguration WHERE Name = @p_key", conn.SqlConn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.AddWithValue("@p_key", SqlDbType.VarChar).Value = strKey;

                        dbReader = cmd.ExecuteReader();
                        if (dbReader.Read())
                        {
                            strValue = dbReader["Value"].ToString();
                            ret = true;
                        }
                        else
                        {
                            strValue = string.Empty;
                            ret = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    m_log.ErrorFormat("[SyncSo_Push]: ReadValueFromDb failed, key={0}, value={1}\n{2}\n{3}", strKey, strValue, e.Message, e.StackTrace);
                    ret = false;
                }
                finally{
                    if (dbReader != null)
                    {
                        dbReader.Close();
                    }
                }
            }

            m_log.InfoFormat("[SyncSo_Push]: ReadValueFromDb key={0}, value={1}", strKey, strValue);
            return ret;
        }

        /// <summary>
        /// With no stored push time, it records now and reports due, so the first run pushes at
        /// once. Example: a stored time of 10:00:00 with interval 300 is due from 10:05:00, and a
        /// due check records now as the next stored time. The time is written and parsed with the
        /// current culture, and a value that does not parse throws out of here.
        /// </summary>
        public bool CheckHubControlManagerSyncPeriod()
        {
            // Runs the same role check as CheckRoleAndRegistrationStatus, so this method is never
            // due for a role other than Edge even when called on its own.
            EnumHubControlManagerRole hubControlMgrRole = EnumHubControlManagerRole.Edge;
            if (m_strRole != hubControlMgrRole.ToString())
            {
                return false;
            }

            string strLastPushTime = string.Empty;
            bool ret = false;
            DateTime updateTime;
            int interval = 60 * 5; //default value is 5 minutes, 300 seconds

            ret = this.ReadValueFromDb("m_iCalledorSoDist_edgeLastPushTime", ref strLastPushTime);
            if (ret)
            {
                // A stored row with an empty value counts as "pushed just now". This case is not
                // due until a full interval has passed, unlike a missing row.
                updateTime = string.IsNullOrEmpty(strLastPushTime) ? DateTime.Now : DateTime.Parse(strLastPushTime.Trim());
            }
            else
            {
                updateTime = DateTime.Now;
                InsertValueToDb("m_iCalledorSoDist_edgeLastPushTime", DateTime.Now.ToString());
                return true;
            }

            // The same variable is reused to read the interval setting.
            strLastPushTime = string.Empty;
            ret = this.ReadValueFromDb("m_strCalledorSoDist_Interval", ref strLastPushTime);
            if (ret)
            {
                // When parsing fails, interval ends up 0. Zero is reset to 300 and written back to
                // both the database and the XML. A negative value is kept, which makes every check
                // due.
                int.TryParse(strLastPushTime.Trim(), out interval);
                if (interval == 0)
                {
                    interval = 60 * 5;
                    InsertValueToDb("m_strCalledorSoDist_Interval", interval.ToString());
                    UpdateValueToXml("m_strCalledorSoDist_Interval", interval.ToString());
                }
            }

            // Example: last push at 10:00:00 with interval 300; at 10:04:59 the check is not due,
            // and from 10:05:00 it is.
            if (DateTime.Now < updateTime.AddSeconds(interval))
            {
                return false;
            }
            InsertValueToDb("m_iCalledorSoDist_edgeLastPushTime", DateTime.Now.ToString());
            return true;
        }

        /// <summary>
        /// Writes through the shared configuration wrapper. Failures are logged and reported as
        /// false, and the caller ignores the result.
        /// </summary>
        bool UpdateValueToXml(string strKey, string strValue)
        {
            m_log.InfoFormat("[SyncSo_Push]: ===> UpdateValueToXml, strKey={0}, strValue={1}", strKey, strValue);
            try
            {
                m_sysConfig.SetValueByName(strKey, strValue);
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("[SyncSo_Push]: Failed to update {0}({1})\n{2}\n{3}", strKey, strValue, e.Message, e.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Despite its name, this calls sp_Update_SystemConfiguration. It returns true only when
        /// exactly one row is affected, and any error gives false.
        /// </summary>
        bool InsertValueToDb(string strKey, string strValue)
        {
            m_log.InfoFormat("[SyncSo_Push]: ===> InsertValueToDb, strKey={0}, strValue={1}", strKey, strValue);
            bool ret = false;

            using (var conn = m_dbConnPool.GetConnection())
            {
                try
                {
                    using (var cmd = new SqlCommand("sp_Update_SystemConfiguration", conn.SqlConn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 256).Value = strKey;
                        cmd.Parameters.Add("@Value", SqlDbType.NVarChar).Value = strValue;

                        ret = (cmd.ExecuteNonQuery() == 1) ? true : false;
                    }
                }
                catch (Exception e)
                {
                    m_log.ErrorFormat("[SyncSo_Push]: InsertValueToDb failed, key={0}, value={1}\n{2}\n{3}", strKey, strValue, e.Message, e.StackTrace);
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// The stored proxy password is decrypted only here, just before the proxy credentials are
        /// built.
        /// </summary>
        static string DecryptString(string str)
        {
            EncryptDecrypt e = new EncryptDecrypt();
            return e.NewDecryptStr(str);
        }

        /// <summary>
        /// Calls GlobalInit and GlobalCleanup on every call; cleanup runs in finally once init
        /// succeeds. Returns false when init or Perform fails. Any other exception is logged and
        /// true is returned, leaving respCode and strRespBody unchanged. The response body comes
        /// from the zero-filled buffer, up to its first zero byte.
        /// </summary>
        bool CurlWrapper(string strHubRestfulUri,
                         Dictionary<string, string> dictRetHeaders,
                         string strReqBody,
                         ref uint respCode,
                         ref string strRespBody)
        {
            CurlCode rc;
            var httpRespCode = 0;
            
            //Initial curl library
            rc = Curl.GlobalInit(CurlInitFlag.All);
            if (rc != CurlCode.Ok)
            {
                m_log.ErrorFormat("[SyncSo_Push]: Curl.GlobalInit() return error ({0})", rc.ToString());
                return false;
            }
            try
            {
                using (var easy = new CurlEasy())
                {
                    using (var headers = new CurlSharp.CurlSlist())
                    {
                        // Content-Type goes first, then each dictionary entry is added as "Name:
                        // Value".
                        headers.Append("Content-Type: text/html;charset=UTF-8");
                        var respBody = new byte[RESP_BODY_LEN];
                        Array.Clear(respBody, 0, RESP_BODY_LEN);
                        foreach (var header in dictRetHeaders)
                        {
                            headers.Append(header.Key + ": " + header.Value);
                        }
                        easy.HttpHeader = headers;
                        easy.SetOpt(CurlOption.HttpPost, 1);
                        easy.SetOpt(CurlOption.PostFields, strReqBody);
                        // The size is given in UTF-8 bytes, not characters. For example, "é"
                        // counts as 2, which matches the bytes libcurl sends.
                        easy.SetOpt(CurlOption.PostFieldSize, System.Text.Encoding.UTF8.GetByteCount(strReqBody));
                        easy.SetOpt(CurlOption.Url, strHubRestfulUri);
                        // Peer verification is on, and level 2 for host verification requires the
                        // certificate name to match the host.
                        easy.SetOpt(CurlOption.SslVerifyPeer, 1);
                        easy.SetOpt(CurlOption.SslVerifyHost, 2);
                        // The proxy is used only when the flag is set and protocol, server and
                        // port are all non-blank. For a protocol other than http, socks4 or
                        // socks5, the proxy address is still set but the type is left at libcurl's
                        // default.
                        if (m_boolCalledorSoDist_UseProxyToHub 
                            && !string.IsNullOrWhiteSpace(m_strProxyProtocol)
                            && !string.IsNullOrWhiteSpace(m_strProxyServer)
                            && !string.IsNullOrWhiteSpace(m_strProxyPort))
                        {
                            if (m_strProxyProtocol.ToLower().Equals("http"))
                            {
                                easy.SetOpt(CurlOption.ProxyType, CurlProxyType.Http);
                            }
                            else if (m_strProxyProtocol.ToLower().Equals("socks4"))
                            {
                                easy.SetOpt(CurlOption.ProxyType, CurlProxyType.Socks4);
                            }
                            else if (m_strProxyProtocol.ToLower().Equals("socks5"))
                            {
                                easy.SetOpt(CurlOption.ProxyType, CurlProxyType.Socks5);
                            }

                            easy.SetOpt(CurlOption.Proxy, m_strProxyServer);
                            easy.SetOpt(CurlOption.ProxyPort, m_strProxyPort);
                            // Credentials take the form "user:password". With an empty stored
                            // password, "user:" is sent. Without a user name, no credentials are
                            // set.
                            if (m_strProxyUserName.Length > 0)
                            {
                                if (m_strProxyPassword.Length > 0)
                                {
                                    easy.SetOpt(CurlOption.ProxyUserPwd, 
                                                String.Format("{0}:{1}", m_strProxyUserName, DecryptString(m_strProxyPassword)));
                                }
                                else
                                {
                                    easy.SetOpt(CurlOption.ProxyUserPwd, 
                                                String.Format("{0}:", m_strProxyUserName));
                                }
                            }
                        }
                        // Each incoming chunk is appended into respBody at its first zero byte.
                        easy.WriteFunction = OnWriteData;
                        easy.WriteData = respBody;
                        rc = easy.Perform();
                        if (rc != CurlCode.Ok)
                        {
                            m_log.ErrorFormat("[SyncSo_Push]: easy.Perform() return error ({0})", rc.ToString());
                            return false;
                        }

                        easy.GetInfo(CurlInfo.ResponseCode, ref httpRespCode);
                        respCode = (uint)httpRespCode;

                        // The body length is the index of the first zero byte. A body containing a
                        // zero byte is cut off there, and a buffer with no zero byte gives -1,
                        // which yields an empty string.
                        var bodyLength = GetFirstOccurance(respBody, 0);
                        if (bodyLength > 0)
                        {
                            var temp = new byte[bodyLength];
                            Array.Copy(respBody, temp, bodyLength);
                            strRespBody = Encoding.UTF8.GetString(temp);
                        }
                        else
                        {
                            strRespBody = string.Empty;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("{0}: failed with curlCode ({1}), exception ({2}) callstack ({3})",
                    MethodBase.GetCurrentMethod().Name, rc.ToString(), e.Message, e.StackTrace);
            }
            finally
            {
                Curl.GlobalCleanup();
            }

            return true;
        }

        /// <summary>
        /// The writer is not disposed, because disposing it would close the stream. Position is
        /// reset to 0 so the hash reads from the start.
        /// </summary>
        private static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream(m_iDefaultsize);
            var sw = new StreamWriter(stream);
            sw.Write(s);
            sw.Flush();
            stream.Position = 0;
            return stream;
        }

        // define a callback function to receive the response body sent back by the server
        private int OnWriteData(byte[] buf, int size, int nmemb, object extraData)
        {
            // extraData is the respBody buffer passed in through WriteData. Its first zero byte
            // marks where the data written so far ends.
            var bufsize = (byte[])extraData;
            // A chunk is accepted only when it is strictly smaller than the free space. For
            // example, 16384 bytes into an empty buffer: 16384 < 2097152 - 0, so it is copied at
            // index 0. Returning 0 makes libcurl abort the transfer, so Perform reports an error.
            if (size * nmemb < RESP_BODY_LEN - GetFirstOccurance(bufsize, 0))
            {
                buf.CopyTo((byte[])extraData, GetFirstOccurance(bufsize, 0));
                return size * nmemb;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns -1 when the byte is absent.
        /// </summary>
        private int GetFirstOccurance(byte[] byteArray, byte byteToFind)
        {
            return Array.IndexOf(byteArray, byteToFind);
        }

    }
}
