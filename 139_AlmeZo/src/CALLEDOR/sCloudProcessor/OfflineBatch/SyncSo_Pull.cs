using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Data;
using System.Xml;
using System.Web;
using System.Messaging;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using log4net;
using System.Security.Cryptography;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.MCP;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.SuspiciousObjectsModule;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using System.Data.SqlTypes;
using System.Threading;
using CurlSharp;
using System.Runtime.InteropServices;
using AlmeZo.CALLEDOR.Utilities.DDCloud;


using AlmeZo.TMCM.Utilities.WebUtilities;
using CALLEDORRegistry = AlmeZo.TMCM.sCloudProcessor.TMCMRegistry;
namespace AlmeZo.CALLEDOR.sCloudProcessor.OfflineBatch
{
    #region Internal Const and Variable

    /// <summary>
    /// Holds no per-instance state: every field is static, so separate instances share one
    /// configuration, one connection pool and one query-ID cursor.
    /// </summary>
    internal class SyncSo_Pull
    {

        private static readonly ILog m_log =
            LogManager.GetLogger(typeof(SyncSo_Pull));

        #region Header

        /// <summary>
        /// Request header names sent to the hub; all begin with the prefix constant below, which
        /// GenerateHeaderChecksum uses to decide which headers feed the checksum.
        /// </summary>
        private const string Header_ProtocolVersion = "X-DTAS-ProtocolVersion";
        private const string Header_ProductName = "X-DTAS-ProductName";
        private const string Header_ClientHostname = "X-DTAS-ClientHostname";
        private const string Header_ClientUUID = "X-DTAS-ClientUUID";
        private const string Header_SourceID = "X-DTAS-SourceID";
        private const string Header_SourceName = "X-DTAS-SourceName";
        private const string Header_LastQueryID = "X-DTAS-LastQueryID";
        private const string Header_Time = "X-DTAS-Time";
        private const string Header_Challenge = "X-DTAS-Challenge";
        private const string Header_Checksum = "X-DTAS-Checksum";
        private const string Header_CnC_PREFIX = "X-DTAS";
        /// <summary>
        /// When a header dictionary contains this key, its comma-separated value replaces the
        /// default order used to build the checksum.
        /// </summary>
        private const string Header_CheckSumCalculatingOrder = "X-DTAS-ChecksumCalculatingOrder";

        #endregion

        // if anyone modifies the array, please take account of the GenerateHeaderChecksum function below
        private static string[] m_arrstrHeaderNames =
               new string[] 
                   {   
                       Header_ProtocolVersion,  
                       Header_ProductName,      
                       Header_ClientHostname,   
                       Header_ClientUUID,       
                       Header_SourceID,         
                       Header_SourceName,       
                       Header_LastQueryID,      
                       Header_Time,             
                       Header_Challenge       
                   };

        /// <summary>
        /// The only whitelist sync states StartToPull accepts; it resets any other stored value to
        /// "unfilled" through ResetPullWhietlistStatus.
        /// </summary>
        private static string[] m_arrstrValidSyncState =
               new string[] 
                   {   
                       "unfilled",  
                       "performed",      
                       "unhandled",
                       "syncing"
                   };


        /// <summary>
        /// Keyed by XML child element name; ComposeBlob skips and logs any element whose name is
        /// not a key here.
        /// </summary>
        private static Dictionary<string, McpKeyTypeInfo> m_dictReportMapping =
            new Dictionary<string, McpKeyTypeInfo>();

        /// <summary>
        /// Created lazily by whichever reader runs first; the readers clear and reload the file
        /// before reading, so values reflect the file at the time of the call.
        /// </summary>
        private static SystemConfigurationXmlWrapper m_sysConfig = null;
        /// <summary>
        /// Cursor sent in the LastQueryID header. The VA/UD loop reloads it from XML on each pass,
        /// while the whitelist loop starts it at "0" and each page moves it to the ID of that
        /// page's last REPORT.
        /// </summary>
        private static string m_strLastQueryId = "";

        /// <summary>
        /// Full request URI, rebuilt from the partial address before each kind of request;
        /// GetHubWhitelistVersion overwrites it, so StartToPull sets the whitelist URI only after
        /// that version check.
        /// </summary>
        private static string m_strHubRestfulUri = string.Empty;
        private static string m_strHubRestfulPartialAddress = string.Empty;
        /// <summary>
        /// Secret prepended to the checksum input and never sent as a header itself; logs only show
        /// whether it is set.
        /// </summary>
        private static string m_strHubRestfulApiKey = string.Empty;
        private static string m_strCalledorGuid = string.Empty;

        // the cached CM IP from OS registry
        private static string m_registryKey_IP = string.Empty;

        // the cached CM port from OS registry
        private static int? m_registryKey_Port = null;

        /// <summary>
        /// Set from the cached port the first time AnalyzeXmlandForwardToCgiDelegate runs: "http"
        /// for port 80, "https" for anything else.
        /// </summary>
        private static string m_strProtocol = string.Empty;

        //1 or more necessary initial values are not filled well
        private static bool m_bInitialStatus = false;

        //an edge or a hub
        private static string m_strRole = string.Empty;

        /// <summary>
        /// Fallback address for the local server when the cached IP is empty; ReadSettings replaces
        /// it with the configured value.
        /// </summary>
        private static string m_loopBackIP = "127.0.0.1";

        //whether to use proxy server to communicate to the hub
        private static bool m_boolCalledorSoDist_UseProxyToHub = false;

        //proxy server setting
        private static string m_strProxyProtocol = string.Empty;
        /// <summary>
        /// CurlWrapper sets no proxy option unless protocol, server and port are all non-blank and
        /// the use-proxy flag is on.
        /// </summary>
        private static string m_strProxyServer = string.Empty;
        private static string m_strProxyPort = string.Empty;
        private static string m_strProxyUserName = string.Empty;
        /// <summary>
        /// Read as stored and passed through DecryptString only when it is handed to libcurl.
        /// </summary>
        private static string m_strProxyPassword = string.Empty;

        #region Exported Helper Functions

        //set these internal static database singleton objects
        public static void InitialAndSetConnectionPool(TmConnectionPool connPool)
        {
            // Each step returns early on failure and leaves m_bInitialStatus false, which makes
            // StartToPull refuse to run. The pool must be set first because GetCalledorGuid and
            // ResetPullWhietlistStatus use the database.
            m_log.Info("[SyncSo_Pull]: InitialAndSetConnectionPool -> Set connection pool and initial values");

            // The pool must be in place before the steps below, since GetCalledorGuid and
            // ResetPullWhietlistStatus both open connections from it.
            m_dbConnPool = connPool;

            m_mcpBlackList = new McpBlackListUtility();
            // The blacklist utility builds its mapping table once here and is reused by every
            // later VA/UD pull.
            m_mcpBlackList.InitialMappingTable();
            // do not update id
            m_mcpBlackList.AddSkipKey("ID");

            // ReadSettings returns false on any exception while reading configuration, leaving the
            // class not ready.
            if (!ReadSettings())
            {
                return;
            }

            try
            {
                // GetCalledorGuid logs and rethrows database errors; catching them here keeps
                // initialization from throwing to its caller.
                m_strCalledorGuid = GetCalledorGuid();
            }
            catch (Exception)
            {
                return;
            }

            // Clears leftover temp whitelist rows and forces the state to "unfilled", so every
            // process start begins a fresh whitelist sync.
            if (!ResetPullWhietlistStatus())
            {
                return;
            }

            // Reached only when every step above succeeded; StartToPull returns false until this
            // flag is true.
            m_bInitialStatus = true;
        }

        #endregion

        #region Internal Variables

        /// <summary>
        /// Every database helper takes a connection from this pool inside a using block, so each
        /// connection goes back to the pool after one operation.
        /// </summary>
        private static IConnectionPool m_dbConnPool;

        private static McpBlackListUtility m_mcpBlackList;

        #endregion

        /// <summary>
        /// Cleans the temp whitelist table and then sets the sync state to "unfilled". If the
        /// cleanup fails, the state is left untouched and false is returned.
        /// </summary>
        private static bool ResetPullWhietlistStatus()
        {
            if (!CleanTable())
            {
                m_log.ErrorFormat("[SyncSo_Pull]: CleanTable() unsuccessfully");
                return false;
            }
            if (!UpdateSystemConfigurationBy_m_strCalledorSoDist_edgeWhitelistSyncState_With_unfilled())
            {
                m_log.ErrorFormat("[SyncSo_Pull]: set m_strCalledorSoDist_edgeWhitelistSyncState to 'unfilled' unsuccessfully");
                return false;
            }
            return true;
        }

        #region Internal Helper Functions

        /// <summary>
        /// Result of one whitelist page: bExecuteResult is whether the page was fetched and stored,
        /// and bMoreReport is whether the hub's MoreReport element was "1", which keeps the page
        /// loop going.
        /// </summary>
        public struct RetVal
        {
            public bool bExecuteResult;
            public bool bMoreReport;
        }
        #endregion

        /// <summary>
        /// Turns each child element of a report node into one MCP message entry through the mapping
        /// table. Empty strings and numbers that fail to parse are dropped silently; for example,
        /// text "70000" on a UInt16-mapped key fails TryParse because the maximum is 65535, so no
        /// entry is added for it.
        /// </summary>
        private AlmeZo.CALLEDOR.MCP.Message ComposeBlob(System.Xml.XmlNode xn)
        {
            AlmeZo.CALLEDOR.MCP.Message mReport = new AlmeZo.CALLEDOR.MCP.Message();
            for (int j = 0; j < xn.ChildNodes.Count; j++)
            {
                McpKeySet mKey = default(McpKeySet);
                string strKey = xn.ChildNodes[j].Name;
                string strValue = xn.ChildNodes[j].InnerText;
                if (m_dictReportMapping.ContainsKey(strKey) == false)
                {
                    m_log.WarnFormat("[SyncSo_Pull]: An unknown key: [{0}], its value: [{1}]", strKey, strValue);
                    continue;
                }
                mKey = m_dictReportMapping[strKey].McpKey;
                DataType mType = m_dictReportMapping[strKey].McpDataType;

                // An unmapped data type is only logged; the element contributes nothing to the
                // message.
                switch (mType)
                {
                    case DataType.MTString:
                        if ((strValue == null) || (strValue == string.Empty) || (strValue == ""))
                        {
                            continue;
                        }
                        mReport.Add((int)mKey, strValue);
                        break;
                    case DataType.MTUInt32:
                        UInt32 uintValue = 0;
                        if (!UInt32.TryParse(strValue, out uintValue))
                        {
                            continue;
                        }
                        mReport.Add((int)mKey, uintValue);
                        break;
                    case DataType.MTUInt16:
                        UInt16 uint16Value = 0;
                        if (!UInt16.TryParse(strValue, out uint16Value))
                        {
                            continue;
                        }
                        mReport.Add((int)mKey, uint16Value);
                        break;
                    default:
                        m_log.WarnFormat("[SyncSo_Pull]: An unknown type: [{0}]", (int)m_dictReportMapping[strKey].McpDataType);
                        break;
                }

            }//for
            return mReport;
        }

        /// <summary>
        /// Reloads SystemConfiguration.xml and copies every hub and proxy setting into the static
        /// fields. Only the hub address and the API key are trimmed, and any exception makes the
        /// method return false with the earlier values partly overwritten.
        /// </summary>
        private static bool ReadSettings()
        {
            if (m_sysConfig == null)
            {
                m_sysConfig = new SystemConfigurationXmlWrapper(true);
            }

            try
            {
                m_sysConfig.ClearResource();
                m_sysConfig.LoadFromFile("");

                m_strHubRestfulPartialAddress = m_sysConfig.GetValueByParameterName("m_strCalledorSoDist_HubCalledorRestfulUri").Trim();
                m_log.DebugFormat("[SyncSo_Pull]: m_strHubRestfulPartialAddress = {0}", m_strHubRestfulPartialAddress);

                m_strHubRestfulApiKey = m_sysConfig.GetValueByParameterName("m_strCalledorSoDist_HubCalledorApikey").Trim();
                // do not show the api key in the log
                m_log.DebugFormat("[SyncSo_Pull]: m_strCalledorSoDist_HubCalledorApikey = [{0}]", string.IsNullOrWhiteSpace(m_strHubRestfulApiKey) ? string.Empty : "XXXXXXXX");

                m_strRole = m_sysConfig.GetValueByParameterName("m_strCalledorSoDist_Role");
                m_log.DebugFormat("[SyncSo_Pull]: m_strCalledorSoDist_Role = {0}", m_strRole);

                m_loopBackIP = m_sysConfig.GetValueByParameterName("m_strLoopBackIP");
                m_log.DebugFormat("[SyncSo_Pull]: m_strLoopBackIP = {0}", m_loopBackIP);

                string calledorSoDist_UseProxyToHub = m_sysConfig.GetValueByParameterName("m_strCalledorSoDist_UseProxyToHub");
                // Only the exact text "1" turns the proxy on; values such as "true" or " 1" leave
                // it off.
                if (calledorSoDist_UseProxyToHub == "1")
                {
                    m_boolCalledorSoDist_UseProxyToHub = true;
                }
                else
                {
                    m_boolCalledorSoDist_UseProxyToHub = false;
                }
                m_log.DebugFormat("[SyncSo_Pull]: m_strCalledorSoDist_UseProxyToHub = {0}", calledorSoDist_UseProxyToHub);
                m_log.DebugFormat("[SyncSo_Pull]: m_boolCalledorSoDist_UseProxyToHub = {0}", m_boolCalledorSoDist_UseProxyToHub.ToString());

                m_strProxyProtocol   = m_sysConfig.GetValueByParameterName("m_uiProxyProtocol");
                m_log.DebugFormat("[SyncSo_Pull]: m_strProxyProtocol = {0}", m_strProxyProtocol);

                m_strProxyServer = m_sysConfig.GetValueByParameterName("m_strProxyServer");
                m_log.DebugFormat("[SyncSo_Pull]: m_strProxyServer = {0}", m_strProxyServer);

                m_strProxyPort = m_sysConfig.GetValueByParameterName("m_strProxyPort");
                m_log.DebugFormat("[SyncSo_Pull]: m_strProxyPort = {0}", m_strProxyPort);

                m_strProxyUserName = m_sysConfig.GetValueByParameterName("m_strProxyUserName");
                m_log.DebugFormat("[SyncSo_Pull]: m_strProxyUserName = {0}", m_strProxyUserName);

                m_strProxyPassword = m_sysConfig.GetValueByParameterName("m_strProxyPassword");
                // do not show password in the log
                m_log.DebugFormat("[SyncSo_Pull]: m_strProxyPassword = [{0}]", string.IsNullOrWhiteSpace(m_strProxyPassword) ? string.Empty : "XXXXXXXX");
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[SyncSo_Pull]: Read values from SystemConfiguration.xml unsuccessfully.\n{0}\n{1}",
                    ex.Message, ex.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike ReadSettings, a newly created wrapper is read without calling LoadFromFile; on
        /// later calls the file is cleared and reloaded. The value is returned trimmed.
        /// </summary>
        private static string ReadDataFromSysConfig(string strKey)
        {
            m_log.InfoFormat("[SyncSo_Pull]: ===> ReadDataFromSysConfig, strKey={0}", strKey);

            string strValue = string.Empty;

            if (m_sysConfig == null)
            {
                m_sysConfig = new SystemConfigurationXmlWrapper(true);
            }
            else
            {
                m_sysConfig.ClearResource();
                m_sysConfig.LoadFromFile("");
            }

            return m_sysConfig.GetValueByParameterName(strKey).Trim();
        }

        /// <summary>
        /// Same reload pattern as ReadDataFromSysConfig, but a stored "0" becomes an empty string,
        /// so the hub receives an empty LastQueryID header instead of "0".
        /// </summary>
        private static string ReadLastQueryIdFromXml(string strKey)
        {
            m_log.InfoFormat("[SyncSo_Pull]: ===> ReadLastQueryIdFromXml, strKey={0}", strKey);

            string strValue = string.Empty;

            if (m_sysConfig == null)
            {
                m_sysConfig = new SystemConfigurationXmlWrapper(true);
            }
            else
            {
                m_sysConfig.ClearResource();
                m_sysConfig.LoadFromFile("");
            }

            strValue = m_sysConfig.GetValueByParameterName(strKey).Trim();
            // if "0", then set it to empty
            if (strValue == "0")
            {
                strValue = "";
            }

            return strValue;
        }


        /// <summary>
        /// Writes through the shared wrapper, which ReadSettings has already created during
        /// initialization; any exception is logged and reported as false.
        /// </summary>
        private bool UpdateValueToXml(string strKey, string strValue)
        {
            m_log.InfoFormat("[SyncSo_Pull]: ===> UpdateValueToXml, strKey={0}, strValue={1}", strKey, strValue);
            try
            {
                m_sysConfig.SetValueByName(strKey, strValue);  
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[SyncSo_Pull]: Failed to update {0}({1})\n{2}\n{3}", strKey, strValue, ex.Message, ex.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when tb_SystemConfiguration has a row for the key. With no row,
        /// strValue is set to empty and false is returned; on an exception strValue keeps its
        /// incoming value. CheckHubControlManagerSyncPeriod relies on the false result to seed a
        /// missing row.
        /// </summary>
        private bool ReadValueFromDb(string strKey, ref string strValue)
        {
            m_log.InfoFormat("[SyncSo_Pull]: ===> ReadValueFromDb, strKey={0}", strKey);
            bool retVal = false;
            SqlDataReader reader = null;
            using (IAutoConn conn = m_dbConnPool.GetConnection())
            {
                try
                {
                    string sqlQuery = "SELECT Value FROM tb_SystemConfiguration WHERE Name = @p_key";
                    SqlCommand sCMD = new SqlCommand(sqlQuery, conn.SqlConn);

                    sCMD.CommandType = CommandType.Text;
                    sCMD.Parameters.AddWithValue("@p_key", SqlDbType.VarChar).Value = strKey;

                    reader = sCMD.ExecuteReader();

                    // Call Read before accessing data.
                    if (retVal = reader.Read())
                    {
                        strValue = reader["Value"].ToString();
                    }
                    else
                    {
                        strValue = string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("[SyncSo_Pull]: ReadValueFromDb failed, key={0}, value={1}\n{2}\n{3}",
                        strKey, strValue, ex.Message, ex.StackTrace);
                    retVal = false;
                }
                finally
                {
                    // Call Close when done reading.
                    if (reader != null)
                    {
                        // The reader is closed in finally so the pooled connection goes back
                        // without an open reader, even after an exception.
                        reader.Close();
                    }
                }
            }
            m_log.InfoFormat("[SyncSo_Pull]: ReadValueFromDb key={0}, value={1}", strKey, strValue);
            return retVal;
        }

        /// <summary>
        /// Runs the view-switch stored procedure; true means only that no exception was thrown.
        /// StartToPull calls it, before cleaning, when the previous whitelist sync is in the
        /// "performed" state.
        /// </summary>
        private static bool SwitchView()
        {
            m_log.InfoFormat("[SyncSo_Pull]: ===> SwitchView");

            bool retVal = false;
            using (IAutoConn conn = m_dbConnPool.GetConnection())
            {
                try
                {
                    SqlCommand sCMD = new SqlCommand("sp_SwitchView_ForWhitelistDist", conn.SqlConn);

                    sCMD.CommandType = CommandType.StoredProcedure;
                    sCMD.ExecuteNonQuery();
                    
                    retVal = true;
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("[SyncSo_Pull]: SwitchView failed \n{0}\n{1}",
                        ex.Message, ex.StackTrace);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Runs the stored procedure that empties the temp whitelist table; success means only that
        /// it did not throw.
        /// </summary>
        private static bool CleanTable()
        {
            m_log.InfoFormat("[SyncSo_Pull]: ===> CleanTable");

            bool retVal = false;
            using (IAutoConn conn = m_dbConnPool.GetConnection())
            {
                try
                {
                    SqlCommand sCMD = new SqlCommand("sp_CleanTempTable_ForWhitelistDist", conn.SqlConn);

                    sCMD.CommandType = CommandType.StoredProcedure;
                    sCMD.ExecuteNonQuery();

                    retVal = true;
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("[SyncSo_Pull]: CleanTable failed \n{0}\n{1}",
                        ex.Message, ex.StackTrace);
                }
            }
            return retVal;
        }


        /// <summary>
        /// Succeeds only when exactly one row changes, so a key with no existing row updates
        /// nothing and returns false; rows are never created here.
        /// </summary>
        private static bool UpdateValueToDb(string strKey, string strValue)
        {
            m_log.InfoFormat("[SyncSo_Pull]: ===> UpdateValueToDb, strKey={0}, strValue={1}", strKey, strValue);

            bool retVal = false;
            using (IAutoConn conn = m_dbConnPool.GetConnection())
            {
                try
                {
                    string sqlQuery = "UPDATE tb_SystemConfiguration SET Value = @p_value WHERE Name = @p_key";
                    m_log.InfoFormat("[SyncSo_Pull]: UpdateValueToDb: set [{0}] to [{1}]", strKey, strValue);
                    SqlCommand sCMD = new SqlCommand(sqlQuery, conn.SqlConn);

                    sCMD.CommandType = CommandType.Text;
                    sCMD.Parameters.AddWithValue("@p_value", SqlDbType.VarChar).Value = strValue;
                    sCMD.Parameters.AddWithValue("@p_key", SqlDbType.VarChar).Value = strKey;
                    retVal = sCMD.ExecuteNonQuery() == 1; // 1 means successful
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("[SyncSo_Pull]: UpdateValueToDb failed, key={0}, value={1}\n{2}\n{3}",
                        strKey, strValue, ex.Message, ex.StackTrace);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Changes the sync state only when it differs from "unfilled". Zero affected rows, either
        /// because it was already unfilled or because the row is missing, is logged as a warning
        /// but still counts as success.
        /// </summary>
        private static bool UpdateSystemConfigurationBy_m_strCalledorSoDist_edgeWhitelistSyncState_With_unfilled()
        {
            m_log.InfoFormat("[SyncSo_Pull]: ===> UpdateSystemConfigurationBy_m_strCalledorSoDist_edgeWhitelistSyncState_With_unfilled start");

            bool retVal = false;
            using (IAutoConn conn = m_dbConnPool.GetConnection())
            {
                try
                {
                    String sqlQuery = "UPDATE tb_SystemConfiguration SET Value = 'unfilled' WHERE Name = 'm_strCalledorSoDist_edgeWhitelistSyncState' and Value != 'unfilled'";
                    SqlCommand sCMD = new SqlCommand(sqlQuery, conn.SqlConn);
                    sCMD.CommandType = CommandType.Text;
                    int execCount = sCMD.ExecuteNonQuery();
                    if (execCount == 0)
                    {
                        m_log.WarnFormat("[SyncSo_Pull]: UpdateSystemConfigurationBy_m_strCalledorSoDist_edgeWhitelistSyncState_With_unfilled execution count is 0");
                    }
                    retVal = true;
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("[SyncSo_Pull]: UpdateSystemConfigurationBy_m_strCalledorSoDist_edgeWhitelistSyncState_With_unfilled failed, ex.Message={0}, ex.StackTrace={1}",
                        ex.Message, ex.StackTrace);
                }
            }
            return retVal;
        }

        /// <summary>
        /// In Mode1 it builds signed headers and GETs the VA/UD URI. Any other scenario skips the
        /// network and treats blacklistcontent as a 200 body. A 421 is success with nothing
        /// processed, a 200 body is parsed and forwarded, and any other code or a curl failure
        /// returns false.
        /// </summary>
        private bool Action_PullVaUd(SOSyncScenario scenario = SOSyncScenario.Mode1, string blacklistcontent = "")
        {
            bool ret = false;
            uint uintHttpRespCode = 0;
            string strHttpRespBody = string.Empty;

            //offset for UTC Timestamp
            TimeSpan offset =
                DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));

            if (scenario == SOSyncScenario.Mode1)
            {
                // per JIRA issue CALLEDOR-49298, m_strLastQueryId shall be kept

                m_log.DebugFormat("[SyncSo_Pull]: m_strLastQueryId = {0}", m_strLastQueryId);

                Dictionary<string, string> dictRetHeaders = new Dictionary<string, string>();

                dictRetHeaders[Header_ProtocolVersion] = "1.3";
                dictRetHeaders[Header_ClientUUID] = m_strCalledorGuid;
                dictRetHeaders[Header_LastQueryID] = m_strLastQueryId;
                // Whole seconds since the Unix epoch in UTC, rounded to the nearest integer by
                // Convert.ToInt32.
                dictRetHeaders[Header_Time] = Convert.ToInt32(offset.TotalSeconds).ToString();
                // A fresh GUID on each request makes the checksum differ even when all other
                // header values repeat.
                dictRetHeaders[Header_Challenge] = Guid.NewGuid().ToString();

                // The checksum is computed after every other header is set, because it covers
                // their values in a fixed order.
                dictRetHeaders[Header_Checksum] =
                    GenerateHeaderChecksum(m_strHubRestfulApiKey, dictRetHeaders);

                ret = CurlWrapper(m_strHubRestfulUri, dictRetHeaders, ref uintHttpRespCode, ref strHttpRespBody);
            }
            else
            {
                ret = true;
                uintHttpRespCode = (uint)200;
                strHttpRespBody = blacklistcontent;
            }

            if (ret == false)
            {
                return false;
            }

            // 421 ends this page without parsing; the caller's loop then decides from the
            // blacklist utility's HasMoreReport whether to continue.
            if (uintHttpRespCode == 421)
            {
                m_log.DebugFormat("[SyncSo_Pull]: uintHttpRespCode: {0}", uintHttpRespCode);
                m_log.DebugFormat("[SyncSo_Pull]: strHttpRespBody: {0}", strHttpRespBody);
                return true;
            }

            if (uintHttpRespCode == 200)
            {
                m_log.DebugFormat("[SyncSo_Pull]: uintHttpRespCode: {0}", uintHttpRespCode);

                m_log.DebugFormat("[SyncSo_Pull]: strHttpRespBody: {0}", strHttpRespBody);

                return AnalyzeXmlandForwardToCgiDelegate(strHttpRespBody, scenario);
            }
            else
            {
                m_log.WarnFormat("[SyncSo_Pull]: uintHttpRespCode: {0}", uintHttpRespCode);
                m_log.WarnFormat("[SyncSo_Pull]: strHttpRespBody: {0}", strHttpRespBody);
                return false;
            }
        }

        /// <summary>
        /// Resolves the local server address and protocol, parses the XML into blobs, sends them
        /// through the blacklist utility and then stores the new cursor in XML. A response with
        /// zero reports returns true without touching the stored cursor.
        /// </summary>
        private bool AnalyzeXmlandForwardToCgiDelegate(string strXml, SOSyncScenario scenario = SOSyncScenario.Mode1)
        {
            string strLastQueryId = string.Empty;
            // Cleared before parsing so a stale ID from an earlier page cannot be taken as this
            // page's last ID.
            m_mcpBlackList.LatestQueryId = string.Empty;

            try
            {
                m_log.Info("[SyncSo_Pull]: -> Get CM Server IP from OS registry.");
                // The IP cache is only filled here, from the configured loopback address, and it
                // is kept for the life of the process.
                if (string.IsNullOrEmpty(m_registryKey_IP))
                {
                    m_registryKey_IP = m_loopBackIP;
                }
                m_log.DebugFormat("[SyncSo_Pull]: CM Server IP = {0}", m_registryKey_IP);

                m_log.Info("[SyncSo_Pull]: Get CM Server Port Number  from OS registry.");
                if (!m_registryKey_Port.HasValue)
                {
                    // The port is read from the registry only once per process, with "80" as the
                    // default; port 80 selects http and any other port selects https, so 443 and
                    // 8080 both use https.
                    string strPort = CALLEDORRegistry.GetValue("\\", "WebPort", "80").ToString();
                    m_registryKey_Port = Convert.ToInt32(strPort);

                    m_strProtocol = (m_registryKey_Port.Value == 80) ? "http" : "https";
                }
                m_log.DebugFormat("[SyncSo_Pull]: CM Server Port Number = {0}", m_registryKey_Port);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[SyncSo_Pull]: Failed to get CM Server IP from registry.\n{0}\n{1}",
                    ex.Message, ex.StackTrace);
                return false;
            }

            try
            {
                m_log.DebugFormat("[SyncSo_Pull]: Succeed to get CALLEDOR GUID. The GUID = {0}", m_strCalledorGuid);

                m_log.Info("[SyncSo_Pull]: Execute -> Parse suspicious object XML list to suspicious object BLOB reports");
                int blackListReportCount = m_mcpBlackList.ParseXmlToBlob(strXml, scenario);
                if (blackListReportCount == 0)
                {
                    m_log.Info("[SyncSo_Pull]: No SO in XML");
                    return true;
                }

                //Succeed to execute ParseXmlToBlob, get the last query ID from xml
                strLastQueryId = m_mcpBlackList.LatestQueryId;
                // The cursor changes in memory before the send, but it is written to XML only
                // after a successful send. StartToPull rereads it from XML on every pass, so a
                // failed send makes the next run request the same page again.
                m_strLastQueryId = strLastQueryId;

                m_log.DebugFormat("[SyncSo_Pull]: the last query ID in XML reports -> m_strLastQueryId={0}", m_strLastQueryId);


                m_log.Info("[SyncSo_Pull]: Execute -> Send suspicious object BLOB reports to cgidelegate");
                int retval = m_mcpBlackList.SendToCgiDelegate(
                    m_strCalledorGuid,
                    m_registryKey_IP,
                    (int)m_registryKey_Port,
                    m_strProtocol,
                    300);

                m_log.DebugFormat("[SyncSo_Pull]: MCP's resp.ReturnCode={0}", retval);


                // A nonzero return code from the send ends the page as a failure and skips
                // persisting the cursor.
                if (retval != 0)
                {
                    m_log.ErrorFormat("[SyncSo_Pull]: Failed to send SO blob to cgiDelegate, ReturnCode:{0}", retval);
                    return false;
                }

            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[SyncSo_Pull]: Parse XML data (blacklist report) to MCP unsuccessfully.\n{0}\n{1}",
                    ex.Message, ex.StackTrace);
                return false;
            }

            // Persists the cursor so that the next VA/UD request, which reads it back through
            // ReadLastQueryIdFromXml, continues after this page.
            if (!UpdateValueToXml("m_iCalledorSoDist_edgeLastQueryId", m_strLastQueryId))
            {
                m_log.Error("[SyncSo_Pull]: Failed to update m_iCalledorSoDist_edgeLastQueryId !!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rereads all settings and then requires the role text to equal the Edge enum name and the
        /// registration result in XML to be "1"; otherwise the caller skips the whole task.
        /// </summary>
        private bool CheckRoleAndRegistrationStatus()
        {
            ReadSettings();
            if (m_strRole != EnumHubControlManagerRole.Edge.ToString())
            {
                return false;
            }

            m_sysConfig.ClearResource();
            m_sysConfig.LoadFromFile("");
            if (m_sysConfig.GetValueByParameterName("m_iCalledorSoDist_edgeRegisterResult").Trim() != "1")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requests one whitelist page with the same header signing as the VA/UD pull. A curl
        /// failure, a 421 or any code other than 200 leaves bExecuteResult false, which ends the
        /// page loop in StartToPull.
        /// </summary>
        private RetVal Action_PullWhitelist()
        {
            RetVal ret = new RetVal();
            ret.bExecuteResult = false;
            uint uintHttpRespCode = 0;
            string strHttpRespBody = string.Empty;

            //offset for UTC Timestamp
            TimeSpan offset =
                DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));

            Dictionary<string, string> dictRetHeaders = new Dictionary<string, string>();

            dictRetHeaders[Header_ProtocolVersion] = "1.3";
            dictRetHeaders[Header_ClientUUID] = m_strCalledorGuid;
            dictRetHeaders[Header_LastQueryID] = m_strLastQueryId;
            dictRetHeaders[Header_Time] = Convert.ToInt32(offset.TotalSeconds).ToString();
            dictRetHeaders[Header_Challenge] = Guid.NewGuid().ToString();

            dictRetHeaders[Header_Checksum] =
                GenerateHeaderChecksum(m_strHubRestfulApiKey, dictRetHeaders);

            bool bRet = false;
            bRet = CurlWrapper(m_strHubRestfulUri, dictRetHeaders, ref uintHttpRespCode, ref strHttpRespBody);

            if (bRet == false)
            {
                return ret;
            }

            if (uintHttpRespCode == 421)
            {
                m_log.DebugFormat("[SyncSo_Pull]: uintHttpRespCode: {0}", uintHttpRespCode);
                m_log.DebugFormat("[SyncSo_Pull]: strHttpRespBody: {0}", strHttpRespBody);
                return ret;
            }

            if (uintHttpRespCode == 200)
            {
                m_log.DebugFormat("[SyncSo_Pull]: uintHttpRespCode: {0}", uintHttpRespCode);

                m_log.DebugFormat("[SyncSo_Pull]: strHttpRespBody: {0}", strHttpRespBody);

                return AnalyzeXmlandStoreToDb(strHttpRespBody, ref ret);
            }
            else
            {
                m_log.WarnFormat("[SyncSo_Pull]: uintHttpRespCode: {0}", uintHttpRespCode);
                m_log.WarnFormat("[SyncSo_Pull]: strHttpRespBody: {0}", strHttpRespBody);
                return ret;
            }
        }

        /// <summary>
        /// Parses one whitelist page into a DataTable and bulk-copies it into the _New view. It
        /// then stores the cursor in XML and reports through retVal whether the hub has more pages.
        /// </summary>
        private RetVal AnalyzeXmlandStoreToDb(string strXml, ref RetVal retVal)
        {
            XmlDocument xDoc = new XmlDocument();
            string strLastQueryId = string.Empty;

            // A null resolver stops the XML document from fetching external DTDs or entities while
            // it loads the hub's response.
            xDoc.XmlResolver = null;

            XmlNode tmpXmlNode;
            XmlNodeList nodeList;
            DataTable table;

            //Parseing XML document and put it in a DataTable.
            try
            {
                xDoc.LoadXml(strXml);

                tmpXmlNode = xDoc.SelectSingleNode("Return/SourceUUID");
                // A missing SourceUUID element leaves the node null, so the InnerText access
                // throws and the catch below fails the page.
                string calledorGuid = tmpXmlNode.InnerText;

                tmpXmlNode = xDoc.SelectSingleNode("Return/MoreReport");
                // More pages exist only when MoreReport is present and its trimmed text is exactly
                // "1".
                retVal.bMoreReport = (tmpXmlNode != null) && (tmpXmlNode.InnerText.Trim() == "1");

                nodeList = xDoc.SelectNodes("Return/REPORTS/REPORT");
                if (nodeList == null)
                {
                    retVal.bExecuteResult = false;
                    return retVal;
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[SyncSo_Pull]: AnalyzeXmlandStoreToDb failed! Exception: ({0})\nCallstack ({1})",
                                ex.Message, ex.StackTrace);
                retVal.bExecuteResult = false;
                return retVal;
            }

            //Add xml node count to table.
            table = new DataTable();
            table.Columns.Add("SLF_Type", typeof(string));
            table.Columns.Add("SLF_Data", typeof(string));
            table.Columns.Add("UserDefinedNotes", typeof(string));
            table.Columns.Add("SLF_Key", typeof(string));
            table.Columns.Add("SLF_Risklevel", typeof(int));
            table.Columns.Add("ScanAction", typeof(Int16));
            table.Columns.Add("SLF_URLCorrelationKey", typeof(string));
            table.Columns.Add("SLF_ExpireDateTimeStamp", typeof(long));
            table.Columns.Add("SLF_ExpiredUTCDate", typeof(DateTime));
            table.Columns.Add("IsWildcardException", typeof(bool));
            table.Columns.Add("IsExceptionDueToWildcard", typeof(bool));

            try
            {
                for (int i = 0; i < nodeList.Count; ++i)
                {
                    XmlNode node = nodeList[i];
                    DataRow row = table.NewRow();

                    // Type, Data, SLF_Key, SLF_Risklevel and ScanAction are required: a missing
                    // element throws, and the whole page fails before anything is copied.
                    row["SLF_Type"] = node["Type"].InnerText;
                    row["SLF_Data"] = node["Data"].InnerText;
                    row["SLF_Key"] = node["SLF_Key"].InnerText;
                    // The typed columns convert the text, so a non-numeric risk level or scan
                    // action throws and fails the page.
                    row["SLF_Risklevel"] = node["SLF_Risklevel"].InnerText;
                    row["ScanAction"] = node["ScanAction"].InnerText;

                    if (node["Note"] == null)
                    {
                        row["UserDefinedNotes"] = "";
                    }
                    else
                    {
                        row["UserDefinedNotes"] = node["Note"].InnerText;
                    }

                    if (node["SLF_URLCorrelationKey"] == null)
                    {
                        row["SLF_URLCorrelationKey"] = DBNull.Value;
                    }
                    else
                    {
                        row["SLF_URLCorrelationKey"] = node["SLF_URLCorrelationKey"].InnerText;
                    }


                    Int64 i64Value;
                    // Optional numeric and date fields become DBNull when the element is absent,
                    // empty or unparsable; DateTime.TryParse uses the current culture.
                    if (node["SLF_ExpireDateTimeStamp"] == null
                        || string.IsNullOrEmpty(node["SLF_ExpireDateTimeStamp"].InnerText)
                        || !Int64.TryParse(node["SLF_ExpireDateTimeStamp"].InnerText, out i64Value))
                    {
                        row["SLF_ExpireDateTimeStamp"] = DBNull.Value;
                    }
                    else
                    {
                        row["SLF_ExpireDateTimeStamp"] = i64Value;
                    }

                    DateTime dtValue;
                    if (node["SLF_ExpiredUTCDate"] == null
                        || string.IsNullOrEmpty(node["SLF_ExpiredUTCDate"].InnerText)
                        || !DateTime.TryParse(node["SLF_ExpiredUTCDate"].InnerText, out dtValue))
                    {
                        row["SLF_ExpiredUTCDate"] = DBNull.Value;
                    }
                    else
                    {
                        row["SLF_ExpiredUTCDate"] = dtValue;
                    }
                    
                    if (node["IsWildcardException"] == null
                        || string.IsNullOrEmpty(node["IsWildcardException"].InnerText)
                        || !Int64.TryParse(node["IsWildcardException"].InnerText, out i64Value))
                    {
                        row["IsWildcardException"] = DBNull.Value;
                    }
                    else
                    {
                        // Any integer above zero means true, and zero or a negative value means
                        // false; for example "2" gives true and "-1" gives false.
                        row["IsWildcardException"] = (i64Value > 0 ? true : false);
                    }

                    if (node["IsExceptionDueToWildcard"] == null
                        || string.IsNullOrEmpty(node["IsExceptionDueToWildcard"].InnerText)
                        || !Int64.TryParse(node["IsExceptionDueToWildcard"].InnerText, out i64Value))
                    {
                        row["IsExceptionDueToWildcard"] = DBNull.Value;
                    }
                    else
                    {
                        row["IsExceptionDueToWildcard"] = (i64Value > 0 ? true : false);
                    }

                    table.Rows.Add(row);

                    //Get the last query ID in XML reports.
                    if ((i + 1 == nodeList.Count) && (node["ID"] != null))
                    {
                        //Succeed to get the last query ID from xml
                        strLastQueryId = node["ID"].InnerText;
                        m_strLastQueryId = strLastQueryId;

                        m_log.DebugFormat("[SyncSo_Pull]: the last query ID in XML (whitelist) reports -> m_strLastQueryId={0}", m_strLastQueryId);
                    }
                }

                using (IAutoConn conn = m_dbConnPool.GetConnection())
                {
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn.SqlConn))
                    {
                        // Rows go to the server in batches of 1000, and the whole copy must finish
                        // within 60 seconds or it throws.
                        bulkCopy.BatchSize = 1000;
                        bulkCopy.BulkCopyTimeout = 60;
                        bulkCopy.DestinationTableName = "v_WhitelistForSoDist_New";
                        bulkCopy.ColumnMappings.Add("SLF_Type", "SLF_Type");
                        bulkCopy.ColumnMappings.Add("SLF_Data", "SLF_Data");
                        bulkCopy.ColumnMappings.Add("UserDefinedNotes", "UserDefinedNotes");
                        bulkCopy.ColumnMappings.Add("SLF_Key", "SLF_Key");
                        bulkCopy.ColumnMappings.Add("SLF_RiskLevel", "SLF_RiskLevel");
                        bulkCopy.ColumnMappings.Add("ScanAction", "ScanAction");
                        bulkCopy.ColumnMappings.Add("SLF_URLCorrelationKey", "SLF_URLCorrelationKey");
                        bulkCopy.ColumnMappings.Add("SLF_ExpireDateTimeStamp", "SLF_ExpireDateTimeStamp");
                        bulkCopy.ColumnMappings.Add("SLF_ExpiredUTCDate", "SLF_ExpiredUTCDate");
                        bulkCopy.ColumnMappings.Add("IsWildcardException", "IsWildcardException");
                        bulkCopy.ColumnMappings.Add("IsExceptionDueToWildcard", "IsExceptionDueToWildcard");
                        bulkCopy.WriteToServer(table);
                        bulkCopy.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[SyncSo_Pull]: AnalyzeXmlandStoreToDb failed!! Exception: ({0})\nCallstack ({1})",
                    ex.Message, ex.StackTrace);
                retVal.bExecuteResult = false;
                return retVal;
            }

            // Stored after each page so the XML always holds the cursor of the last page written
            // to the database.
            if (!UpdateValueToXml("m_iCalledorSoDist_edgeWhitelistLastQueryId", m_strLastQueryId))
            {
                m_log.Error("[SyncSo_Pull]: Failed to update m_iCalledorSoDist_edgeWhitelistLastQueryId !!");
                retVal.bExecuteResult = false;
                return retVal;
            }

            retVal.bExecuteResult = true;
            return retVal;
        }

        /// <summary>
        /// Asks the hub for its current whitelist version and overwrites the shared URI. No
        /// LastQueryID header is sent, and only a 200 body that parses as a 64-bit integer counts
        /// as success.
        /// </summary>
        private bool GetHubWhitelistVersion(ref Int64 i64Ver)
        {
            m_strHubRestfulUri = @"https://" + m_strHubRestfulPartialAddress + @"/web_service/sample_upload/get_white_list_version";
            m_log.DebugFormat("[SyncSo_Pull]: compoased m_strHubRestfulUri = {0}", m_strHubRestfulUri);

            TimeSpan offset = DateTime.Now.Subtract(
                    new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            uint uintHttpRespCode = 0;
            string strHttpRespBody = string.Empty;

            Dictionary<string, string> dictRetHeaders = new Dictionary<string, string>();

            dictRetHeaders[Header_ProtocolVersion] = "1.3";
            dictRetHeaders[Header_ClientUUID] = m_strCalledorGuid;
            dictRetHeaders[Header_Time] = Convert.ToInt32(offset.TotalSeconds).ToString();
            dictRetHeaders[Header_Challenge] = Guid.NewGuid().ToString();

            dictRetHeaders[Header_Checksum] =
                GenerateHeaderChecksum(m_strHubRestfulApiKey, dictRetHeaders);

            bool bRet = false;
            bRet = CurlWrapper(m_strHubRestfulUri, dictRetHeaders, ref uintHttpRespCode, ref strHttpRespBody);

            if (bRet == false)
            {
                return false;
            }

            if (uintHttpRespCode == 200)
            {
                m_log.DebugFormat("[SyncSo_Pull]: uintHttpRespCode: {0}", uintHttpRespCode);

                m_log.DebugFormat("[SyncSo_Pull]: strHttpRespBody: {0}", strHttpRespBody);

                // Parse to int64
                return Int64.TryParse(strHttpRespBody, out i64Ver);
            }
            else
            {
                m_log.WarnFormat("[SyncSo_Pull]: uintHttpRespCode: {0}", uintHttpRespCode);
                m_log.WarnFormat("[SyncSo_Pull]: strHttpRespBody: {0}", strHttpRespBody);
                return false;
            }
        }

        // check whether there is new whitelist from hub
        private bool HasNewWhitelistInHub(ref string strWLVersionInHub)
        {
            // The edge version is read from XML, where a missing or empty value means 0 and any
            // other non-numeric text is an error.
            Int64 i64HubVer = 0, i64EdgeVer = 0;

            string strKey = "m_iCalledorSoDist_edgeWhitelistLastReceivedVersion";
            string strValue = ReadDataFromSysConfig(strKey);

            if (string.IsNullOrEmpty(strValue))
            {
                i64EdgeVer = 0;
            }
            else if ( !Int64.TryParse(strValue, out i64EdgeVer) )
            {
                m_log.ErrorFormat("[SyncSo_Pull]: TryParse error ! Can't convert ({0}) to Int64", strValue);
                return false;
            }

            // request hub to get latest version
            if (!GetHubWhitelistVersion(ref i64HubVer))
            {
                m_log.ErrorFormat("[SyncSo_Pull]: GetHubWhitelistVersion error !");
                return false;
            }

            strWLVersionInHub = i64HubVer.ToString();
            m_log.DebugFormat("[SyncSo_Pull]: i64HubVer = {0}, i64EdgeVer = {1}", i64HubVer, i64EdgeVer);
            // Any difference counts as new, whether the hub version is higher or lower; for
            // example edge 5 and hub 5 give false, while an empty edge value and hub 3 give true.
            return (i64EdgeVer != i64HubVer );
        }
        #endregion

        /// <summary>
        /// Returns true for skipped runs: wrong role, not registered, interval not yet elapsed,
        /// state "unhandled", or no new whitelist. Returns false when not initialized or when a
        /// database or pull step fails. Otherwise the result combines the last VA/UD page with the
        /// whitelist sync.
        /// </summary>
        public bool StartToPull()
        {
            m_log.DebugFormat("[SyncSo_Pull] Enter StartToPull()...");

            if ( !m_bInitialStatus )
            {
                m_log.DebugFormat("[SyncSo_Pull] m_bInitialStatus is false !!!");
                return false;
            }
            
            bool bSucceed = false;
            RetVal refRetVal;
            string strWLVersionInHub = string.Empty;
            string calledorSoDist_edgeWhitelistSyncState = string.Empty;

            // Also reloads settings, so role and proxy changes in XML take effect on the next run.
            if (!CheckRoleAndRegistrationStatus())
            {
                m_log.DebugFormat("[SyncSo_Pull] just skip this task -> the current role and registration status are not valid to perform this task");
                return true;
            }

            // This check also stores the current time as the last pull time whenever it returns
            // true.
            if (!CheckHubControlManagerSyncPeriod())
            {
                m_log.DebugFormat("[SyncSo_Pull] just skip this task -> the current time is less than period setting");
                return true;
            }

            // pull va and ud
            m_log.DebugFormat("[SyncSo_Pull]: ==============> start to pull VA/UD");

            m_strHubRestfulUri =
                @"https://" + m_strHubRestfulPartialAddress + @"/web_service/sample_upload/get_black_lists_with_full_info";
            m_log.DebugFormat("[SyncSo_Pull]: compoased m_strHubRestfulUri = {0}", m_strHubRestfulUri);

            // if MoreReport is true, keep pulling va/ud records
            do
            {
                // Read from XML on each pass, because AnalyzeXmlandForwardToCgiDelegate stores the
                // advanced cursor there after each forwarded page.
                m_strLastQueryId = ReadLastQueryIdFromXml("m_iCalledorSoDist_edgeLastQueryId");
                m_log.DebugFormat("[SyncSo_Pull]: VA's m_strLastQueryId = {0}", m_strLastQueryId);

                bSucceed = Action_PullVaUd();
                // One second between pages paces the requests to the hub; the loop stops on the
                // first failure or when the utility reports no more reports.
                Thread.Sleep(1000);
            } while (bSucceed && m_mcpBlackList.HasMoreReport);

            // pull whitelist
            m_log.DebugFormat("[SyncSo_Pull]: ==============> start to pull whitelist");

            // A failed read ends the run before the whitelist step, though the VA/UD pages already
            // forwarded stay forwarded.
            if (!ReadValueFromDb("m_strCalledorSoDist_edgeWhitelistSyncState", ref calledorSoDist_edgeWhitelistSyncState))
            {
                return false;
            }

            // state should be unfilled, performed, or unhandled
            if (Array.IndexOf(m_arrstrValidSyncState, calledorSoDist_edgeWhitelistSyncState) == -1)
            {
                // An unknown stored state is reset and the sync continues as if it were
                // "unfilled".
                if (!ResetPullWhietlistStatus()) return false;
                calledorSoDist_edgeWhitelistSyncState = "unfilled";
            }
            else if (calledorSoDist_edgeWhitelistSyncState != "unfilled"
                    && calledorSoDist_edgeWhitelistSyncState != "performed"
                    && calledorSoDist_edgeWhitelistSyncState != "syncing")
            {
                // Only "unhandled" reaches this point; the whitelist step is skipped until
                // InitialAndSetConnectionPool resets the state.
                return true;
            }

            if ( calledorSoDist_edgeWhitelistSyncState == "performed" )
            {
                // per JIRA issue CALLEDOR-49290, tb_Whitelist_New shall be cleaned up 
                // before starting whitelist syncing
                if (SwitchView() && CleanTable())
                {
                    // The local variable stays "performed", so the "syncing" cleanup below is
                    // skipped; the result of this database write is not checked.
                    UpdateValueToDb("m_strCalledorSoDist_edgeWhitelistSyncState", "unfilled");
                }
                else
                {
                    return false;
                }
            }

            // If there is no new whitelist from Hub, then we will directly return
            if (!HasNewWhitelistInHub(ref strWLVersionInHub))
            {
                // No new version returns true while the state is already "unfilled" in the
                // database if it was "performed".
                return true;
            }

            // a sync that failed midway starts over from id 0, so its partial rows are cleaned first
            if (calledorSoDist_edgeWhitelistSyncState == "syncing" && !CleanTable())
            {
                return false;
            }

            // start to pull whitelist if HasNewWhitelist is true
            m_strHubRestfulUri =
                @"https://" + m_strHubRestfulPartialAddress + @"/web_service/sample_upload/get_white_lists";
            m_log.DebugFormat("[SyncSo_Pull]: compoased m_strHubRestfulUri = {0}", m_strHubRestfulUri);

            // Each new hub version is pulled in full from cursor "0", and the stored state becomes
            // "syncing" before the first page.
            m_strLastQueryId = "0";

            // set status to SYNCING
            UpdateValueToDb("m_strCalledorSoDist_edgeWhitelistSyncState", "syncing");

            // Pages continue while each one succeeds and reports more; any failure leaves the
            // stored state as "syncing", so the next run cleans the partial rows and starts over.
            do
            {
                m_log.DebugFormat("[SyncSo_Pull]: whitelist's m_strLastQueryId = {0}", m_strLastQueryId);
                refRetVal = Action_PullWhitelist();
                Thread.Sleep(1000);
            } while (refRetVal.bExecuteResult && refRetVal.bMoreReport);

            // update the latest hub version only when Action_PullWhitelist is complete
            if (refRetVal.bExecuteResult && !UpdateValueToXml("m_iCalledorSoDist_edgeWhitelistLastReceivedVersion", strWLVersionInHub))
            {
                m_log.ErrorFormat("[SyncSo_Pull]: Failed to update m_iCalledorSoDist_edgeWhitelistLastReceivedVersion !!");
                return false;
            }

            // Marking "unhandled" only after a complete sync means the received version and this
            // state are set together only on full success.
            if (refRetVal.bExecuteResult && !UpdateValueToDb("m_strCalledorSoDist_edgeWhitelistSyncState", "unhandled"))
            {
                m_log.ErrorFormat("[SyncSo_Pull]: Failed to update m_strCalledorSoDist_edgeWhitelistSyncState to {0} !!",
                    "unhandled");
                return false;
            }

            // bSucceed holds only the outcome of the last VA/UD page.
            return (refRetVal.bExecuteResult && bSucceed);
        }

        #region V7.0 for DDCloud

        /// <summary>
        /// Borrows a pooled connection just long enough to copy its connection string, returns it
        /// to the pool, and lets DDCloudService open its own connections with that string, passing
        /// this module's name.
        /// </summary>
        public bool StartToPullFromDDCloud()
        {
            // Currently, instead of connecting to CALLEDOR DB by the connection pool created by sCloudProcessor 
            // (AlmeZo.CALLEDOR.Utilities.DB.TmConnectionPool), we need to create a new one in DDCloud module. 
            // In order to achieve this, we need the connection string first.
            string strConnectionString = string.Empty;
            using (IAutoConn conn = m_dbConnPool.GetConnection())
            {
                strConnectionString = conn.SqlConn.ConnectionString;
            }

            // for this version,
            // DDCloud won't use the connection pool created by sCloudProcessor module.
            return new DDCloudService(strConnectionString).DDCloudSOSync("sCloudProcessor");
        }

        #endregion

        #region Static ConvertFunctions

        /// <summary>
        /// Passes the proxy password through EncryptDecrypt before CurlWrapper puts it in the
        /// user:password option.
        /// </summary>
        private static string DecryptString(string str)
        {
            EncryptDecrypt encryptDecryptUtil = new EncryptDecrypt();
            return encryptDecryptUtil.NewDecryptStr(str);
        }
        #endregion

        #region libcurl Wrappers

        /// <summary>
        /// Runs one GET with libcurl, with global init and cleanup on every call, TLS peer and
        /// host-name checks on, and an optional proxy. The response is gathered into a zeroed 2 MB
        /// buffer and read as UTF-8 up to the first zero byte. Returns false when init or Perform
        /// fails.
        /// </summary>
        private bool CurlWrapper(string strHubRestfulUri, Dictionary<string, string> dictRetHeaders,
                                           ref uint respCode, ref string respBody)
        {
            CurlCode ccRetVal = CurlCode.LoginDenied;
            int intTemp = 0;
            try
            {
                if ((ccRetVal = Curl.GlobalInit(CurlInitFlag.All)) != CurlCode.Ok)
                {
                    m_log.ErrorFormat("[SyncSo_Pull]: Curl.GlobalInit() return error ({0})", ccRetVal.ToString());
                    return false;
                }
                using (CurlEasy easy = new CurlEasy())
                {

                    using (CurlSharp.CurlSlist headerlist = new CurlSharp.CurlSlist())
                    {
                        byte[] respData = new byte[RESP_BODY_LEN];
                        Array.Clear(respData, 0, RESP_BODY_LEN);

                        foreach (var header in dictRetHeaders)
                        {
                            // Each entry becomes one "Name: value" request header line, in the
                            // dictionary's enumeration order.
                            headerlist.Append(header.Key + ": " + header.Value);
                        }

                        easy.HttpHeader = headerlist;
                        easy.SetOpt(CurlOption.HttpGet, 1);
                        easy.SetOpt(CurlOption.Url, strHubRestfulUri);
                        easy.SetOpt(CurlOption.SslVerifyPeer, 1L);
                        // Level 2 makes libcurl require that the certificate name matches the host
                        // in the URI.
                        easy.SetOpt(CurlOption.SslVerifyHost, 2L);

                        //set proxy if required
                        if(m_boolCalledorSoDist_UseProxyToHub)
                        {
                            if ( !string.IsNullOrWhiteSpace(m_strProxyProtocol) 
                                && !string.IsNullOrWhiteSpace(m_strProxyServer) 
                                && !string.IsNullOrWhiteSpace(m_strProxyPort))
                            {
                                // A protocol other than http, socks4 or socks5 leaves the proxy
                                // type unset while the server and port are still applied.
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

                                // With a user name but an empty password, credentials are sent as
                                // "user:" with an empty password.
                                if (m_strProxyUserName.Length > 0)
                                {
                                    if (m_strProxyPassword.Length > 0)
                                    {
                                        easy.SetOpt(CurlOption.ProxyUserPwd, 
                                            (m_strProxyUserName + ":" + DecryptString(m_strProxyPassword)));
                                    }
                                    else
                                    {
                                        easy.SetOpt(CurlOption.ProxyUserPwd, (m_strProxyUserName + ":"));
                                    }
                                }
                            }
                        }

                        // OnWriteData receives the same buffer as extraData and appends each chunk
                        // after the bytes already written.
                        easy.WriteFunction = OnWriteData;
                        easy.WriteData = respData;

                        ccRetVal = easy.Perform();
                        if (ccRetVal != CurlCode.Ok)
                        {
                            m_log.ErrorFormat("[SyncSo_Pull]: easy.Perform() return error ({0})", ccRetVal.ToString());
                            return false;
                        }
                        easy.GetInfo(CurlInfo.ResponseCode, ref intTemp);
                        respCode = (uint)intTemp;

                        // OnWriteData always leaves at least one zero byte free, so the first zero
                        // marks the end of the received body.
                        int intRespBodyLen = GetFirstOccurance(respData, 0x00);

                        if (intRespBodyLen > 0)
                        {
                            byte[] actualRespBody = new byte[intRespBodyLen];
                            Array.Copy(respData, actualRespBody, intRespBodyLen);
                            respBody = Encoding.UTF8.GetString(actualRespBody);
                        }
                        else
                        {
                            respBody = string.Empty;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: failed with curlCode ({1}), exception ({2}) callstack ({3})",
                    MethodBase.GetCurrentMethod().Name, ccRetVal.ToString(), ex.Message, ex.StackTrace);
            }
            finally
            {
                // Runs on every path, matching the GlobalInit call made at the start of this
                // method.
                Curl.GlobalCleanup();
            }
            return true;
        }

        /// <summary>
        /// Returns -1 when the byte does not occur in the array.
        /// </summary>
        private int GetFirstOccurance(byte[] byteArray, byte byteToFind)
        {
            return Array.IndexOf(byteArray, byteToFind);
        }

        #endregion

        #region ID And Header Functions

        /// <summary>
        /// Reads the system GUID from the first row of tb_SystemInfo; a missing row or a NULL value
        /// gives an empty string. Errors are logged and rethrown, so initialization stops.
        /// </summary>
        private static string GetCalledorGuid()
        {
            string strSQLCommandRequest = "SELECT SYS_SystemID_Guid FROM tb_SystemInfo WITH(NOLOCK)";
            string strResultString = string.Empty;
            SqlGuid LocalGuid;

            using (IAutoConn conn = m_dbConnPool.GetConnection())
            {
                try
                {
                    SqlCommand cmdRequest = new SqlCommand(strSQLCommandRequest, conn.SqlConn);
                    cmdRequest.CommandType = CommandType.Text;
                    SqlDataReader drReader = cmdRequest.ExecuteReader();

                    if (drReader.Read())
                    {
                        LocalGuid = drReader.GetSqlGuid(0);
                        if (!LocalGuid.IsNull)
                        {
                            strResultString = LocalGuid.ToString();
                        }
                    }
                    drReader.Close();
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("[SyncSo_Pull]: GetCalledorGuid: Exception: {0}\n{1}", ex.Message, ex.StackTrace);
                    throw ex;
                }
            }
            return strResultString;
        }

        /////////////////////////////////////////////////////////////////
        // Description:
        //       Generate the Header CheckSum  
        // Parameters:
        //		[in]  dictHeaders:
        
        // Pseudo Code:
        // 1. Cat X-DTAS-* except X-DTAS-Checksum 
        // 2. Generate CheckSum  
        // 
        /////////////////////////////////////////////////////////////////

        // this function shall be public, because wrs agent currently uses this function for a template 
        public static string GenerateHeaderChecksum(string strAPIKey, Dictionary<string, string> dictHeaders)
        {

            // The API key comes first, and header values follow in order with no separators. For
            // example, key K with version "1.3", UUID "g", empty LastQueryID, time "100" and
            // challenge "c" gives "K1.3g100c"; headers absent from the dictionary, such as
            // ProductName here, add nothing.
            string strConcatString = strAPIKey;
            string strchecksum = string.Empty;
            string strChecksumCalculatingOrder = string.Empty;
            List<string> arrstrOrderList = null;

            // be compatible with old smartsend 1.3, which has the order of header checksum calculation
            if (dictHeaders.ContainsKey(Header_CheckSumCalculatingOrder))
            {
                // TC's team will guarantee the valid format of this order
                arrstrOrderList = new List<string>(dictHeaders[Header_CheckSumCalculatingOrder].Split(","[0]));
                m_log.DebugFormat(
                    "[SyncSo_Pull]: Defined CheckSumOrder. The order of the header is : {0}", dictHeaders[Header_CheckSumCalculatingOrder]);
            }
            else
            {
                // Without an order header the default name array is used, so its order must match
                // the order the hub uses.
                arrstrOrderList = new List<string>(m_arrstrHeaderNames);
            }

            // Generate CheckSum  
            foreach (var arrstrHeaderOrder in arrstrOrderList)
            {
                // Names are trimmed so "a, b" works like "a,b". Only names with the prefix that
                // are present in the dictionary count, and the checksum header is excluded; a name
                // listed twice is appended twice.
                string strHeaderOrder = arrstrHeaderOrder.Trim();
                // Sequence Concat 
                if (strHeaderOrder.StartsWith(Header_CnC_PREFIX)
                    && dictHeaders.ContainsKey(strHeaderOrder)
                    && (strHeaderOrder.CompareTo(Header_Checksum) != 0))
                {
                    m_log.DebugFormat("[SyncSo_Pull][header]: {0}", strHeaderOrder);
                    m_log.DebugFormat("[SyncSo_Pull][value]: {0}", dictHeaders[strHeaderOrder]);
                    strConcatString += dictHeaders[strHeaderOrder];
                }
            }

            // the concatenated string starts with the api key, so only its length is logged
            m_log.DebugFormat("[SyncSo_Pull][the final strConcatString]: length={0}",
                string.IsNullOrEmpty(strConcatString) ? 0 : strConcatString.Length);

            // To Calcualte the Sha1
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            using (Stream streamPayload = GenerateStreamFromString(strConcatString))
            {
                // SHA-1 of the UTF-8 bytes, written as 40 lowercase hex characters with the dashes
                // from BitConverter removed.
                strchecksum = BitConverter.ToString(sha1.ComputeHash(streamPayload)).Replace("-", "").ToLower();
            }

            m_log.DebugFormat("[SyncSo_Pull] X-DTAS-Checksum:{0}", strchecksum);

            return strchecksum;
        }

        /// <summary>
        /// The writer is flushed but not disposed, which keeps the stream open; the position is
        /// rewound so hashing starts at the first byte. The 4096 capacity grows as needed.
        /// </summary>
        private static Stream GenerateStreamFromString(string s)
        {
            MemoryStream stream = new MemoryStream(m_iDefaultsize);
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        private const Int32 m_iDefaultsize = 4096;
        /// <summary>
        /// Responses of 2 MB or more make OnWriteData return 0, which libcurl treats as a write
        /// error, so Perform fails.
        /// </summary>
        private const Int32 RESP_BODY_LEN = 2 * 1024 * 1024; /* 2MB */
        /// <summary>
        /// Copies each chunk to the buffer's first zero byte and accepts it only if it fits with at
        /// least one zero byte to spare. For example, with 100 bytes stored, a 50-byte chunk goes
        /// to offset 100. Returning 0 aborts the transfer.
        /// </summary>
        private int OnWriteData(byte[] buf, int size, int nmemb, Object extraData)
        {
            byte[] extraArray = (byte[])extraData;

            if ((size * nmemb) < RESP_BODY_LEN - GetFirstOccurance(extraArray, 0x00))
            {
                buf.CopyTo((byte[])extraData, GetFirstOccurance(extraArray, 0x00));
                return size * nmemb;
            }
            else
            {
                return 0;
            }
        }
        #endregion

        /// <summary>
        /// Requires the Edge role set by ReadSettings. The pull is due when the stored last pull
        /// time plus the interval has passed, and a due check records the current time. A missing
        /// time row is seeded and counts as due; an empty value counts as now, so the run is
        /// postponed without recording anything.
        /// </summary>
        public bool CheckHubControlManagerSyncPeriod()
        {
            if (m_strRole != EnumHubControlManagerRole.Edge.ToString())
            {
                return false;
            }

            string strReadValue = string.Empty;
            DateTime dtLastPullTime;
            int intInterval = 300;

            if (ReadValueFromDb("m_iCalledorSoDist_edgeLastPullTime", ref strReadValue))
            {
                dtLastPullTime = string.IsNullOrEmpty(strReadValue)
                            ? DateTime.Now : DateTime.Parse(strReadValue.Trim());
            }
            else
            {
                dtLastPullTime = DateTime.Now;
                InsertValueToDb("m_iCalledorSoDist_edgeLastPullTime", DateTime.Now.ToString() );
                return true;
            }

            strReadValue = string.Empty;
            if (ReadValueFromDb("m_strCalledorSoDist_Interval", ref strReadValue))
            {
                // An unparsable or zero interval becomes 300 and is written back to both the
                // database and XML; a negative value makes every call due, and a missing row keeps
                // 300 without writing it.
                Int32.TryParse(strReadValue.Trim(), out intInterval);
                if (intInterval == 0)
                {
                    intInterval = 300;
                    InsertValueToDb("m_strCalledorSoDist_Interval", intInterval.ToString());

                    // sync db setting to SystemConfiguration.xml
                    UpdateValueToXml("m_strCalledorSoDist_Interval", intInterval.ToString());
                }
            }

            // The pull is due once the interval has passed, and then now is stored as the last pull
            // time. For example, a last pull at 10:00:00 with interval 300 is due at 10:05:00.
            if (DateTime.Now < dtLastPullTime.AddSeconds(intInterval))
            {
                return false;
            }
            // Written with the current culture's DateTime.ToString and parsed back with
            // DateTime.Parse in the same culture.
            InsertValueToDb("m_iCalledorSoDist_edgeLastPullTime", DateTime.Now.ToString());
            return true;
        }
        /// <summary>
        /// Writes through a stored procedure, unlike UpdateValueToDb's plain UPDATE, and counts
        /// success only when exactly one row is affected; callers in this class do not check the
        /// result.
        /// </summary>
        private bool InsertValueToDb(string strKey, string strValue)
        {
            m_log.InfoFormat("[SyncSo_Pull]: ===> InsertValueToDb, strKey={0}, strValue={1}", strKey, strValue);

            bool retVal = false;
            using (IAutoConn conn = m_dbConnPool.GetConnection())
            {
                try
                {
                    SqlCommand sCMD = new SqlCommand("sp_Update_SystemConfiguration", conn.SqlConn);

                    sCMD.CommandType = CommandType.StoredProcedure;
                    sCMD.Parameters.Add("@Name", SqlDbType.NVarChar, 256).Value = strKey;
                    sCMD.Parameters.Add("@Value", SqlDbType.NVarChar).Value = strValue;

                    retVal = sCMD.ExecuteNonQuery() == 1; // 1 means successful
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("[SyncSo_Pull]: InsertValueToDb failed, key={0}, value={1}\n{2}\n{3}",
                        strKey, strValue, ex.Message, ex.StackTrace);
                }
            }
            return retVal;
        }
    }
}
