/*
 * Reads system settings and the system ID from SQL Server, and records command tracking rows for
 * retro scan actions. GetSystemConfiguration and GetCALLEDORGuid each open their own connection.
 * Each returns an empty string when no row matches or a SqlException occurs. WriteCommandTracking
 * first resolves a display string through getStringFromStringTable. It then caches the system ID
 * on the first successful read. Next it either adds to the counters of an existing tracking row,
 * when CommandTrackingID is set, or creates a new row through a stored procedure. In both cases it
 * adds one item-tracking row. All state is static and shared by every caller in the process, so
 * User and CommandTrackingID must be assigned before WriteCommandTracking runs, and that method
 * clears the tracking ID when it ends.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using log4net;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.GlobalRetroScanController
{
    /// <summary>
    /// Every member is static, so a value assigned to User or CommandTrackingID is seen by all
    /// callers. Assigning these properties and then calling WriteCommandTracking is not atomic on
    /// its own, so concurrent callers have to serialize around that sequence.
    /// </summary>
    public class GlobalRetroScanCommon
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(typeof(GlobalRetroScanCommon));

        /// <summary>
        /// Path of the string table file
        /// </summary>
        private static string m_strStringTablePath = string.Concat(CommonRegistry.GetCalledorInstallPath(), @"\StringTable.xml");

        /// <summary>
        /// Current Login User
        /// </summary>
        private static CALLEDOR_MembershipUser m_objUser = null;

        /// <summary>
        /// When empty, the next WriteCommandTracking creates a new tracking row and stores its ID
        /// here. When set, that call updates the row with this ID instead.
        /// </summary>
        private static string m_CommandTrackingID = string.Empty;
        /// <summary>
        /// Cached result of GetCALLEDORGuid; stays empty until the first successful read, so a
        /// failed read is retried on the next call.
        /// </summary>
        private static string s_CALLEDORGuid = string.Empty;

        /// <summary>
        /// The current user object
        /// </summary>
        public static CALLEDOR_MembershipUser User
        {
            set { m_objUser = value; }
            get { return m_objUser; }
        }
        /// <summary>
        /// The command tracking ID
        /// </summary>
        public static String CommandTrackingID
        {
            set { m_CommandTrackingID = value; }
            get { return m_CommandTrackingID; }
        }

        /// <summary>
        /// Get specific system configuration value
        /// </summary>
        /// <param name="strConn">database connection string</param>
        /// <param name="strConfigName">configuration name</param>
        /// <returns>configuration value</returns>
        public static string GetSystemConfiguration(string strConn, string strConfigName)
        {
            // Variable that represent the configuration value
            string strConfigValue = string.Empty;
            // Open the connection to the database
            using (var conn = new SqlConnection(strConn))
            {
                // Sql command to access database
                var strSQL = "SELECT Value FROM tb_SystemConfiguration WITH(NOLOCK) WHERE Name = @configName";
                using (var cmd = new SqlCommand(strSQL, conn))
                {
                    // Assign parameters to the command
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = conn;
                    cmd.CommandText = strSQL;
                    // The name is bound as a parameter rather than joined into the SQL text.
                    cmd.Parameters.Add("@configName", SqlDbType.VarChar).Value = strConfigName;

                    // Variable that store data read from the database

                    SqlDataReader reader = null;

                    // Open sits inside the try, so a SqlException raised while connecting is
                    // logged and the method returns an empty string instead of throwing.
                    try
                    {
                        conn.Open();
                        // Execute the command
                        reader = cmd.ExecuteReader();
                        // Read the current configuration
                        while (reader.Read())
                        {

                            // If several rows share the name, the value from the last row read is
                            // returned. If no row matches, the initial empty string is kept.
                            strConfigValue = reader.GetString(0);

                        }

                    }
                    catch (SqlException exp)
                    {
                        // After this the empty string is returned, so a caller cannot tell a
                        // missing setting from a failed query.
                        m_log.Error("SQL Exception", exp);
                    }
                    finally
                    {
                        // The reader stays null when Open or ExecuteReader threw, so there is
                        // nothing to close in that case.
                        if (reader != null)
                        {
                            // Close the reader
                            reader.Close();
                        }
                    }
                }
            }
            // Return the value
            return strConfigValue;
        }

        /// <summary>
        /// Gets the CALLEDOR guid, used as receiver ID of the command item tracking
        /// </summary>
        private static string GetCALLEDORGuid(string strConn)
        {
            // Variable that represent the system ID
            string strCALLEDORGuid = string.Empty;

            // Open the connection to the database
            using (var conn = new SqlConnection(strConn))
            {
                // Sql command to access database
                var strSQL = "SELECT SYS_SystemID FROM tb_SystemInfo";
                using (var cmd = new SqlCommand(strSQL, conn))
                {
                    // Assign parameters to the command
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = conn;
                    cmd.CommandText = strSQL;

                    // Variable that store data read from the database

                    SqlDataReader reader = null;

                    // Any SqlException in this block is caught below without being logged, and the
                    // method then returns an empty string.
                    try
                    {
                        conn.Open();
                        // Execute the command
                        reader = cmd.ExecuteReader();
                        // Read the current configuration
                        while (reader.Read())
                        {

                            // With several rows in the table, the last one read wins. With none,
                            // the empty result leaves the cache in WriteCommandTracking unset, so
                            // the next call reads again.
                            strCALLEDORGuid = reader.GetString(0);
                        }

                    }
                    catch (SqlException)
                    {

                    }
                    finally
                    {
                        if (reader != null)
                        {
                            // Close the reader
                            reader.Close();
                        }
                    }
                }
            }
            // Return the value
            return strCALLEDORGuid;
        }

        /// <summary>
        /// Log the details about instruction.
        /// </summary>
        /// <param name="strThreatContent">Threat distributed with current instruction.</param>
        public static void WriteCommandTracking(string strConn, string strThreatContent, string strMessageID, int result)
        {
            m_log.InfoFormat("__WriteCommandTracking__: Enter WriteCommandTracking >>>.");

            // Initialize the ID
            string Id = Guid.NewGuid().ToString().ToUpper();
            // This variable is passed as the product-name argument of getStringFromStringTable,
            // and the literal after it becomes the table-name argument.
            string stringTableName = "SLF_PRODUCT_TVCS".ToString();
            // The resolved text becomes the error description of both the tracking row and the
            // item row. It is empty if the string table cannot be loaded.
            string strErrorString = getStringFromStringTable(strMessageID, stringTableName, "InventoryRetroScanString");
            string strUserName = String.Empty;

            if (s_CALLEDORGuid.Length == 0)
            {
                // Only a non-empty result sticks in the cache, so after a failed read every later
                // call queries tb_SystemInfo again.
                s_CALLEDORGuid = GetCALLEDORGuid(strConn);
            }
            using (SqlConnection conn = new SqlConnection(strConn))
            {
                // Open runs before the try, so a connection failure propagates to the caller and
                // the finally that clears CommandTrackingID is skipped.
                conn.Open();
                try
                {
                    m_log.DebugFormat("__WriteCommandTracking__: strThreatContent={0}, strMessageID={1}, result={2}", strThreatContent, strMessageID, result);

                    // Get User Name
                    if (User != null && !String.IsNullOrEmpty(User.UserName))
                    {
                        // Without a user or a user name, an empty string is stored as the user
                        // access ID.
                        strUserName = User.UserName;
                    }

                    m_log.DebugFormat("__WriteCommandTracking__: UserName={0}", strUserName);

                    // If command tracking is existed, just update.
                    if (!String.IsNullOrEmpty(CommandTrackingID))
                    {
                        m_log.DebugFormat("__WriteCommandTracking__: CommandTrackingID exists. CommandTrackingID={0}", CommandTrackingID);

                        // The GUID made above is replaced, so the item row inserted below points
                        // at the existing tracking row.
                        Id = CommandTrackingID;
                        string strSuccess = "UPDATE tb_CommandTracking SET CT_TotalCommandItems = CT_TotalCommandItems + 1, CT_TotalSuccess = CT_TotalSuccess + 1 WHERE CT_ID  = @CommandTrackingID";
                        string strFailure = "UPDATE tb_CommandTracking SET CT_TotalCommandItems = CT_TotalCommandItems + 1, CT_TotalFailure = CT_TotalFailure + 1 WHERE CT_ID  = @CommandTrackingID";
                        // A result of 0 counts as success, and any other value, such as -1, counts
                        // as failure. Because the finally below clears CommandTrackingID, this
                        // update branch is reached only when a caller assigns the ID before the
                        // call.
                        if (0 == result)
                        {
                            using (var cmd = new SqlCommand(strSuccess, conn))
                            {
                                cmd.CommandType = CommandType.Text;
                                // Char(36) fits the upper-case hyphenated GUID text, which is
                                // exactly 36 characters.
                                cmd.Parameters.Add("@CommandTrackingID", SqlDbType.Char, 36).Value = Id;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            using (var cmd = new SqlCommand(strFailure, conn))
                            {
                                cmd.CommandType = CommandType.Text;
                                cmd.Parameters.Add("@CommandTrackingID", SqlDbType.Char, 36).Value = Id;
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else // Create command tracking
                    {
                        // Assign command tracking ID
                        CommandTrackingID = Id;
                        // The ID is stored before the row exists. If the stored procedure then
                        // fails, the finally still clears it.
                        m_log.DebugFormat("__WriteCommandTracking__: Create new CommandTrackingID. CommandTrackingID={0}", CommandTrackingID);

                        using (var cmd = new SqlCommand("sp_CreateCommandTracking", conn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.Add("@cmdid", SqlDbType.Char, 36).Value = Id;
                            cmd.Parameters.Add("@CT_TargetGroup", SqlDbType.Int).Value = 1;
                            cmd.Parameters.Add("@CT_ReceiverID", SqlDbType.Char, 36).Value = DBNull.Value;
                            cmd.Parameters.Add("@CT_UserAccessID", SqlDbType.NVarChar, 33).Value = strUserName;
                            cmd.Parameters.Add("@CT_MessageID", SqlDbType.Int).Value = 1132; // TMCE_CommandID_Update enum value.
                            cmd.Parameters.Add("@CT_TotalCommandItems", SqlDbType.Int).Value = 1;
                            cmd.Parameters.Add("@CT_ErrorDescription", SqlDbType.NVarChar, -1).Value = strErrorString;
                            cmd.Parameters.Add("@CT_Location", SqlDbType.NVarChar, 254).Value = DBNull.Value;
                            cmd.Parameters.Add("@CT_Parameters", SqlDbType.NVarChar, 1024).Value = strThreatContent;
                            cmd.Parameters.Add("@CT_CommandData", SqlDbType.Image).Value = DBNull.Value;

                            // A new row starts with one command item, and exactly one of success
                            // or failure is set to 1. This matches what each later update adds.
                            // For example, a create with result 0 followed by an update with
                            // result -1 leaves 2 items, 1 success and 1 failure.
                            if (0 == result)
                            {
                                cmd.Parameters.Add("@CT_TotalSuccess", SqlDbType.Int).Value = 1;
                                cmd.Parameters.Add("@CT_TotalFailure", SqlDbType.Int).Value = 0;
                            }
                            else
                            {
                                cmd.Parameters.Add("@CT_TotalSuccess", SqlDbType.Int).Value = 0;
                                cmd.Parameters.Add("@CT_TotalFailure", SqlDbType.Int).Value = 1;
                            }

                            cmd.ExecuteNonQuery();
                        }
                    }

                    // This runs after both branches, so every successful pass adds exactly one
                    // item row under Id, keyed by a fresh GUID.
                    using (var cmd = new SqlCommand("sp_CreateCommandItemTracking", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@cmdid", SqlDbType.Char, 36).Value = Id;
                        cmd.Parameters.Add("@cmditemid", SqlDbType.Char, 36).Value = Guid.NewGuid().ToString().ToUpper();
                        // This is empty if the system ID could not be read.
                        cmd.Parameters.Add("@CIT_ReceiverID", SqlDbType.Char, 36).Value = s_CALLEDORGuid;
                        cmd.Parameters.Add("@CIT_MessageID", SqlDbType.Int).Value = 1132; // TMCE_CommandID_Update enum value.
                        if (0 == result)
                        {
                            cmd.Parameters.Add("@CIT_Status", SqlDbType.Int).Value = 110; // CommandItem_Success enum value.
                        }
                        else
                        {
                            cmd.Parameters.Add("@CIT_Status", SqlDbType.Int).Value = 730; // CommandItem_Failure enum value.
                        }

                        cmd.Parameters.Add("@CIT_ErrorDescription", SqlDbType.NVarChar, -1).Value = strErrorString;
                        cmd.Parameters.Add("@CIT_Location", SqlDbType.NVarChar, 254).Value = DBNull.Value;
                        // The threat content goes only into the parent row's parameters, not into
                        // the item row.
                        cmd.Parameters.Add("@CIT_Parameters", SqlDbType.NVarChar, -1).Value = DBNull.Value;
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException sqlEX)
                {
                    // SQL errors are logged and not rethrown, so the caller gets no sign that
                    // tracking failed.
                    m_log.ErrorFormat("__WriteCommandTracking__: SQL Exception: {0}.", sqlEX.Message);
                }
                catch (Exception ex)
                {
                    // Other exceptions, such as a NULL column read, are also logged and swallowed
                    // here.
                    m_log.ErrorFormat("__WriteCommandTracking__: Exception: {0}", ex.Message);
                }
                finally
                {
                    // Clear the command tracking ID
                    CommandTrackingID = string.Empty;
                }
            }
            // Reached after any exception caught inside the try, but not after a failed Open.
            m_log.InfoFormat("__WriteCommandTracking__: Leave WriteRetroScanCommandTracking <<<.");
        }

        /// <summary>
        /// Get the string from StringTable.xml by stringID and product name
        /// </summary>
        /// <param name="stringID">The string ID</param>
        /// <param name="strProductName">The product name</param>
        /// <param name="strTableName">The table name</param>
        /// <returns>The string</returns>
        public static string getStringFromStringTable(string stringID, string strProductName, string strTableName)
        {
            // The resource is looked up by file path and the user's code page. The as-cast yields
            // null when the returned object is not a StringTableXmlWrapper.
            StringTableXmlWrapper oXmlWrapper = XmlResourceManager.GetStringTableResource(m_strStringTablePath, CALLEDOR_MembershipUser.CodePage) as StringTableXmlWrapper;
            if (null != oXmlWrapper)
            {
                return oXmlWrapper.GetDisplayNameByID(stringID, strProductName, strTableName, CALLEDOR_MembershipUser.CodePage);
            }

            // A missing string table gives an empty string rather than an exception, so the caller
            // stores an empty description.
            return string.Empty;
        }
    }
}
