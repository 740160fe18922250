using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

using log4net;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

namespace AlmeZo.CALLEDOR.Utilities.GlobalRetroScanController
{
    /// <summary>
    /// Enum for Global retro scanning status
    /// </summary>
    public enum enGlobalRetroScanStatus : Int32
    {
        /// <summary>
        /// No DDIServer registered
        /// </summary>
        NoGlobalRetroScan = -1,

        /// <summary>
        /// Can initiate new retro scan
        /// </summary>
        CanInitiate = 0,

        /// <summary>
        /// Scanning
        /// </summary>
        Scanning = 1,
    }

    /// <summary>
    /// Enum for global retro scaning progress state
    /// </summary>
    public enum enGlobalRetroScanProgressState : Int32
    {
        /// <summary>
        /// Threat without initiation
        /// </summary>
        NotInitiated = 0,

        /// <summary>
        /// Initiated
        /// </summary>
        Initiated = 1,

        /// <summary>
        /// Waiting for scan report
        /// </summary>
        WaitingScanReport = 2,
    }

    /// <summary>
    /// Enum for global retro scaning report result Code
    /// </summary>
    public enum enGlobalRetroScanReportResultCode : Int32
    {
        /// <summary>
        /// Successful
        /// </summary>
        Successful = 0,

        /// <summary>
        /// CALLEDOR Canceled
        /// </summary>
        CALLEDORCanceled = 1,

        /// <summary>
        /// Global retro scaning server happen some error
        /// </summary>
        GlobalRetroScanServerError = 3,

        /// <summary>
        /// Global retro scaning server canceled this task
        /// </summary>
        GlobalRetroScanServerCanceled = 2,
    }

    /// <summary>
    /// Utility class for global retro scan function
    /// </summary>
    public class GlobalRetroScanUtility
    {
        // Config name for setting support global retro scaning product list Config value is digital list of ProductIDEnum
        private const string CONF_NAME_SUPPORT_GLOBALRETROSCAN_PRODUCTLIST = "m_GlobalRetroScanProductList";

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(typeof(GlobalRetroScanUtility));
        /// <summary>
        /// Serializes use of the static GlobalRetroScanCommon user and tracking ID across instances.
        /// </summary>
        private static readonly object s_objTrackingLock = new object();
        /// <summary>
        /// Per-instance user, copied into the static GlobalRetroScanCommon.User before tracking is
        /// written.
        /// </summary>
        private CALLEDOR_MembershipUser m_objUser;
        /// <summary>
        /// Used for every query and every tracking write made by this instance.
        /// </summary>
        private string m_strDBConnection = string.Empty; // Local DBserver connection string

        /// <summary>
        /// Copied into the static GlobalRetroScanCommon.CommandTrackingID on each initiate call; an
        /// empty value makes tracking start a new command.
        /// </summary>
        private string m_CommandTrackingID = string.Empty;

        #region Constructor and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalRetroScanUtility" /> class.
        /// </summary>
        /// <param name="strConnectionString">Database server connect string</param>
        public GlobalRetroScanUtility(string strConnectionString)
        {
            // Not validated here; an invalid string fails only when a connection is opened.
            m_strDBConnection = strConnectionString;
        }

        #endregion Constructor and Destructors

        #region Properties

        /// <summary>
        /// The current user object
        /// </summary>
        public CALLEDOR_MembershipUser User
        {
            // Must be set before InitiateGlobalRetroScan for tracking to record a user name.
            set { m_objUser = value; }
            get { return m_objUser; }
        }

        /// <summary>
        /// The command tracking ID
        /// </summary>
        public string CommandTrackingID
        {
            // Set this to add the result to an existing tracked command instead of creating a new
            // one.
            set { m_CommandTrackingID = value; }
            get { return m_CommandTrackingID; }
        }

        #endregion Properties

        #region Public messages

        /// <summary>
        /// Get Global retro scaning status by threat content
        /// </summary>
        /// <param name="strEventContent">Threat Content(Virus name, Spyware name, PTN digits, DPI rule id)</param>
        /// <returns>Scanning status</returns>
        public enGlobalRetroScanStatus GetGlobalRetroScanStatus(string strEventContent)
        {
            // Only SqlException is caught; it comes from GetSupportProductData, which rethrows
            // after logging.
            try
            {
                // Null when the supported product list setting is empty; an empty table when no
                // matching server exists.
                DataTable dtAbility = GetSupportProductData();

                // At least one server of a supporting product type must exist before a scan counts
                // as possible.
                if (dtAbility != null && dtAbility.Rows.Count > 0)
                {
                    // Checking the threat content is it that initiated the global retro scanning
                    if (IsThreatContentScanning(strEventContent))
                    {
                        // Any recorded task whose progress state is not NotInitiated counts as
                        // already scanning.
                        return enGlobalRetroScanStatus.Scanning;
                    }

                    // Can retro scan new threat content
                    return enGlobalRetroScanStatus.CanInitiate;
                }

                // Reached both when the product list setting is empty and when no matching server
                // is registered.
                m_log.ErrorFormat("{0}: Can not find any product which supports Global Retro Scan in CALLEDOR.", MethodBase.GetCurrentMethod().Name);
                return enGlobalRetroScanStatus.NoGlobalRetroScan;
            }
            catch (SqlException)
            {
                // A database error is treated the same as having no supporting server.
                return enGlobalRetroScanStatus.NoGlobalRetroScan;
            }
        }

        /// <summary>
        /// Initiate Retro Scan
        /// </summary>
        /// <param name="iEventContentType">Event content type (Query result of sp_GetRetroScanRingProduct</param>
        /// <param name="strEventContent">Event content</param>
        /// <returns>0: success; -1 : Error; -2 : No DDI Server</returns>
        public int InitiateGlobalRetroScan(Int32 iEventContentType, String strEventContent)
        {
            // Check global retro scan server status
            enGlobalRetroScanStatus enRetroScanStatus = GetGlobalRetroScanStatus(strEventContent);
            lock (s_objTrackingLock)
            {
            // Copied before the early returns so a tracking write below uses this instance's user
            // and tracking ID.
            GlobalRetroScanCommon.User = User;
            // Because the static values are reused, concurrent callers must not interleave between
            // this point and the tracking write.
            GlobalRetroScanCommon.CommandTrackingID = CommandTrackingID;
            // A duplicate request returns 0 (success) and writes no tracking.
            if (enGlobalRetroScanStatus.Scanning == enRetroScanStatus )
            {
                m_log.WarnFormat("{0}:Already scanning in global retro scan server.", strEventContent);
                return 0;
            }

            // Failure is tracked with message "DDIServerNotExist" and returns -2, matching the
            // documented codes.
            if (enGlobalRetroScanStatus.NoGlobalRetroScan == enRetroScanStatus)
            {
                m_log.Warn("There is no DDI server registered.");
                // Write command tracking
                GlobalRetroScanCommon.WriteCommandTracking(this.m_strDBConnection, strEventContent, "DDIServerNotExist", -1);
                // -2 is also returned after a database error, since such errors make the status
                // NoGlobalRetroScan.
                return -2;
            }

            // Stays 0 unless the procedure returns non-zero or throws.
            Int32 iResult = 0;

            // Open the connection to the database
            using (SqlConnection conn = new SqlConnection(m_strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand("sp_InitiateGlobalRetroScan", conn))
                {
                    // Assign parameters to the command
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@RetroScanCategory", SqlDbType.Int).Value = iEventContentType;
                    // Must match the NVarChar(2048) used in IsThreatContentScanning: the MD5
                    // lookup there hashes this same value and type.
                    cmd.Parameters.Add("@EventContent", SqlDbType.NVarChar, 2048).Value = strEventContent;

                    // The return value for this command
                    SqlParameter result = cmd.Parameters.Add("@result", SqlDbType.Int);
                    // The value set here is ignored; a ReturnValue parameter is filled by the
                    // server.
                    result.Value = iResult;
                    // Receives the procedure's RETURN code, not an output parameter.
                    result.Direction = ParameterDirection.ReturnValue;

                    try
                    {
                        conn.Open();
                        cmd.ExecuteNonQuery();

                        // A non-zero return code is passed back unchanged to the caller and is not
                        // tracked.
                        if ((Int32)result.Value != 0)
                        {
                            m_log.ErrorFormat("{0}: sp_InitiateGlobalRetroScan  failure. Error code: {1}", MethodBase.GetCurrentMethod().Name, result.Value);

                            iResult = (Int32)result.Value;
                        }
                        else
                        {
                            // Tracking is written only on success, with result 0; an exception
                            // inside it is logged there, not here.
                            m_log.DebugFormat("{0}: sp_InitiateGlobalRetroScan  successfully.", MethodBase.GetCurrentMethod().Name);

                            // Write command tracking
                            GlobalRetroScanCommon.WriteCommandTracking(this.m_strDBConnection, strEventContent, "GRS_InitRetroScanSuccessfully", iResult);
                        }
                    }
                    catch (SqlException sqlEx)
                    {
                        // Exceptions other than SqlException propagate to the caller.
                        m_log.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, sqlEx.Message);
                        // -1 is the documented generic error.
                        iResult = -1;
                    }
                }
            }

            // 0 success, -1 database error, -2 no supporting server, otherwise the procedure's own
            // code.
            return iResult;
            }
        }

        /// <summary>
        /// Check if any unaggregated product by unique update settings for global retro scan
        /// </summary>
        /// <returns>Return true if any unaggregated product by unique update settings</returns>
        public Boolean IsAnyUnaggregatedServer()
        {
            // The list is comma-separated, split by dbo.fn_Split in SQL; an empty list matches no
            // server.
            string strProductWithAbilityList = GetSupportProductTypeList();

            // Open the connection to the database
            using (SqlConnection conn = new SqlConnection(m_strDBConnection))
            {
                // Sql command to access database
                String strSQL = @"SELECT ServerID, DisplayName 
                                   FROM tb_ServerList WITH(NOLOCK) WHERE ProductID IN (SELECT s FROM dbo.fn_Split(',', @ProductTypeList))
                                   AND ISNULL(GlobalRetroScanAggregated,0) = 0 ";

                // No CommandType set; Text is the default.
                using (SqlCommand cmd = new SqlCommand(strSQL, conn))
                {
                    // Assign parameters to the command
                    cmd.Parameters.Add("@ProductTypeList", SqlDbType.NVarChar, 1024).Value = strProductWithAbilityList;

                    // Variable that store data read from the database
                    SqlDataReader reader = null;

                    try
                    {
                        // Open the connection
                        conn.Open();

                        // Execute the command
                        reader = cmd.ExecuteReader();
                        // Loads the whole result only to count rows; the selected columns are not
                        // used.
                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(reader);
                            if (dt.Rows.Count > 0)
                            {
                                // A NULL aggregated flag counts as not aggregated.
                                return true;
                            }
                            return false;
                        }
                    }
                    catch (SqlException sqlEx)
                    {
                        m_log.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, sqlEx.Message);
                        // On a database error it reports that an unaggregated server exists,
                        // leaning toward the warning.
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Get Server with unsubscribed Global retro scan
        /// </summary>
        /// <param name="dtUnsubscribedServerInfo">Output data</param>
        /// <returns>the count of unsubscribed server</returns>
        public int GetUnsubscribedServerInfo(ref DataTable dtUnsubscribedServerInfo)
        {
            // Stays 0 on a database error, which cannot be told apart from none found.
            int iCount = 0;
            string strProductWithAbilityList = GetSupportProductTypeList();

            // Open the connection to the database
            using (SqlConnection conn = new SqlConnection(m_strDBConnection))
            {
                // Sql command to access database
                String strSQL = @"SELECT ServerID, DisplayName, GlobalRetroScanSubscribed 
                                   FROM tb_ServerList WITH(NOLOCK) WHERE ProductID IN (SELECT s FROM dbo.fn_Split(',', @ProductTypeList))
                                   AND ISNULL(GlobalRetroScanSubscribed,0) = 0 ";

                using (SqlCommand cmd = new SqlCommand(strSQL, conn))
                {
                    // Assign parameters to the command
                    cmd.Parameters.Add("@ProductTypeList", SqlDbType.NVarChar, 1024).Value = strProductWithAbilityList;

                    // Variable that store data read from the database
                    SqlDataReader reader = null;

                    try
                    {
                        // Open the connection
                        conn.Open();

                        // Execute the command
                        reader = cmd.ExecuteReader();

                        // A null table is created for the caller through ref; an existing table
                        // keeps its rows, and the new rows are merged in.
                        if (dtUnsubscribedServerInfo == null)
                        {
                            dtUnsubscribedServerInfo = new DataTable();
                        }

                        dtUnsubscribedServerInfo.Load(reader);
                        // Counts every row in the table, including rows the caller had before this
                        // call.
                        iCount = dtUnsubscribedServerInfo.Rows.Count;
                    }
                    catch (SqlException sqlEx)
                    {
                        // Errors are only logged; the table may be left partly loaded.
                        m_log.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, sqlEx.Message);
                    }
                }
            }

            return iCount;
        }

        /// <summary>
        /// Get data of product which supports global retro scaning
        /// </summary>
        /// <returns>the data of product</returns>
        public DataTable GetSupportProductData()
        {
            string strProductWithAbilityList = GetSupportProductTypeList();
            // An empty setting (also the result of a lookup error) returns null rather than an
            // empty table.
            if (strProductWithAbilityList.Length == 0)
            {
                return null;
            }
            // Open the connection to the database
            using (SqlConnection conn = new SqlConnection(m_strDBConnection))
            {
                // Sql command to access database
                String strSQL = @"SELECT dbo.fn_TUID2UUID(ServerID) AS ServerID, DisplayName 
                                   FROM tb_ServerList WITH(NOLOCK) WHERE ProductID IN (SELECT s FROM dbo.fn_Split(',', @ProductTypeList))";
                // ServerID is converted by fn_TUID2UUID here, unlike in the other server queries.
                using (SqlCommand cmd = new SqlCommand(strSQL, conn))
                {
                    // Assign parameters to the command
                    cmd.Parameters.Add("@ProductTypeList", SqlDbType.NVarChar, 1024).Value = strProductWithAbilityList;

                    // Variable that store data read from the database
                    SqlDataReader reader = null;

                    // The data table outlives the using blocks; the caller owns and disposes it.
                    try
                    {
                        // Open the connection
                        conn.Open();

                        // Execute the command
                        reader = cmd.ExecuteReader();

                        DataTable dt = new DataTable();
                        dt.Load(reader);
                        return dt;
                    }
                    catch (SqlException sqlEx)
                    {
                        m_log.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, sqlEx.Message);
                        // Rethrown so GetGlobalRetroScanStatus can map it; "throw sqlEx" resets
                        // the stack trace.
                        throw sqlEx;
                    }
                }
            }
        }

        #endregion Public messages

        #region Private messages

        /// <summary>
        /// Get Support Product Ability List
        /// </summary>
        /// <returns>Ability List</returns>
        private string GetSupportProductTypeList()
        {
            // Read fresh from the database on every call, not cached.
            string strProductWithAbilityList = GlobalRetroScanCommon.GetSystemConfiguration(this.m_strDBConnection, CONF_NAME_SUPPORT_GLOBALRETROSCAN_PRODUCTLIST);

            m_log.DebugFormat("Support GlobalRetroScan product type list: {0}", strProductWithAbilityList);
            return strProductWithAbilityList;
        }

        /// <summary>
        /// Check event content is it that initiated the global retro scaning before
        /// </summary>
        /// <param name="strEventContent">Event content</param>
        /// <returns>True if the event content has been initiated</returns>
        private Boolean IsThreatContentScanning(String strEventContent)
        {
            // Open the connection to the database
            using (SqlConnection conn = new SqlConnection(m_strDBConnection))
            {
                // Sql command to access database
                String strSQL = @"SELECT ISNULL(ProgressState,0) AS ProgressState FROM tb_GlobalRetroScanTask WITH(NOLOCK) 
                                  WHERE EventContentMD5 = HASHBYTES('MD5', @event_content)";

                // Tasks are found by the MD5 of the content, so the same string and type must be
                // hashed as on insert.
                using (SqlCommand cmd = new SqlCommand(strSQL, conn))
                {
                    // Assign parameters to the command
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = conn;
                    cmd.CommandText = strSQL;
                    // NVarChar matters: HASHBYTES over nvarchar hashes UTF-16 bytes, so a varchar
                    // parameter would give a different hash.
                    cmd.Parameters.Add("@event_content", SqlDbType.NVarChar, 2048).Value = strEventContent;

                    // Variable that store data read from the database
                    SqlDataReader reader = null;

                    // Only the first row is examined; if several tasks share the hash, the others
                    // are ignored.
                    try
                    {
                        m_log.DebugFormat("[{0}] SQL Command: {1}", MethodBase.GetCurrentMethod().Name, cmd.CommandText);
                        // Open the connection
                        conn.Open();
                        // Execute the command
                        reader = cmd.ExecuteReader();
                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(reader);
                            // Checking it exists in database
                            if (dt.Rows.Count == 0)
                            {
                                m_log.DebugFormat("Threat (Content:{0}) had not been initiated.", strEventContent);
                                return false;
                            }

                            // NULL state is mapped to 0 by the query, so it counts as
                            // NotInitiated.
                            int iProgressState = Convert.ToInt32(dt.Rows[0]["ProgressState"]);
                            m_log.DebugFormat("Threat (Content:{0}) current progress state = {1}", strEventContent, iProgressState);
                            // Any state other than 0 (Initiated, WaitingScanReport or an unknown
                            // value) counts as scanning.
                            if (iProgressState == (int)enGlobalRetroScanProgressState.NotInitiated)
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                    catch (SqlException exp)
                    {
                        // A database error reports not scanning, which lets the caller start a new
                        // scan.
                        m_log.Error("SQL Exception", exp);
                        return false;
                    }
                    finally
                    {
                        // The DataTable has already consumed the reader; this close only matters
                        // when an exception is thrown.
                        if (reader != null)
                        {
                            // Close the reader
                            reader.Close();
                        }
                    }
                }
            }
        }

        #endregion Private messages
    }
}
