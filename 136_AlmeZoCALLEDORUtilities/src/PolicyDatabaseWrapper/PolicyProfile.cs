/*
 * Wraps the policy profile stored procedures and the JSON handling of profile managed settings.
 * Each database method builds a stored procedure command with typed parameters, uses either its
 * own connection made from a connection string or one the caller supplies, and returns a result
 * table, the new profile ID, or the procedure's integer return value. SqlExceptions are logged
 * with the method name and rethrown, while other failures, such as a malformed GUID string, pass
 * through without being logged. The JSON methods all read a root object whose managed_settings
 * array holds components, each with its own settings array. GetSettingDeviations lists settings
 * that differ from their inherited base, MergePolicyManagedSettings copies a parent's values into
 * a child, and isContainLocallyManaged looks for locally managed entries.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper
{
    public static class PolicyProfile
    {
        #region Logger
        /// <summary>
        /// Shared by every method; it records SqlException messages before they are rethrown and
        /// records JSON parse failures, so log entries carry the calling method's name through
        /// MethodBase.GetCurrentMethod().
        /// </summary>
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(PolicyProfile));
        #endregion

        #region Profile

        #region CreateProfile
        /// <summary>
        /// Opens a new connection, calls sp_Policy_CreateProfile through a data adapter and returns
        /// the ProfileID column of the first row the procedure returns. A non-zero procedure return
        /// value is turned into a PolicyDatabaseWrapperException carrying that code. That exception
        /// is not a SqlException, so it leaves the method without being logged.
        /// </summary>
        public static string CreateProfile(string connStr,
                                           string displayName,
                                           string settings,
                                           string activatedSettings,
                                           string productID,
                                           string templateVersion,
                                           string userID
        )
        {
            // Stays empty only on paths that leave by an exception, because a successful fill
            // always overwrites it.
            string profileID = string.Empty;
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_CreateProfile", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@DisplayName", System.Data.SqlDbType.NVarChar, 256).Value = displayName;
                        // A size of -1 maps the parameter to NVARCHAR(MAX), so settings JSON of
                        // any length is sent without truncation.
                        cmd.Parameters.Add("@Settings", System.Data.SqlDbType.NVarChar, -1).Value = settings;
                        cmd.Parameters.Add("@ActivatedSettings", System.Data.SqlDbType.NVarChar, -1).Value = activatedSettings;
                        cmd.Parameters.Add("@ProductID", System.Data.SqlDbType.VarChar, 12).Value = productID;
                        cmd.Parameters.Add("@TemplateVersion", System.Data.SqlDbType.VarChar, 48).Value = templateVersion;
                        cmd.Parameters.Add("@UserID", System.Data.SqlDbType.VarChar, 256).Value = userID;
                        // A ReturnValue parameter receives the procedure's RETURN status whatever
                        // its name; the -1 set below is only a placeholder until execution
                        // overwrites it.
                        SqlParameter paraResult = cmd.Parameters.Add("@result", System.Data.SqlDbType.Int);
                        paraResult.Value = -1;
                        paraResult.Direction = ParameterDirection.ReturnValue;

                        conn.Open();
                        using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                        {
                            using (DataTable dtRec = new DataTable())
                            {
                                // Fill runs the procedure and closes its reader, and only after
                                // that is the return value available in paraResult. The return
                                // value must therefore be checked after Fill and not before.
                                sda.Fill(dtRec);
                                if ((int)paraResult.Value != 0)
                                    throw new PolicyDatabaseWrapperException(string.Format(@"{0}: sp_Policy_CreateProfile 'Invalid parameter' failure. Error code: {1}", MethodBase.GetCurrentMethod().Name, paraResult.Value), (int)paraResult.Value);
                                // Depends on the procedure returning at least one row with a
                                // ProfileID string column when the return value is 0; a zero
                                // return with no rows would make Rows[0] throw.
                                profileID = (string)dtRec.Rows[0]["ProfileID"];
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat(@"{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                // A bare throw rethrows the original exception with its stack trace intact after
                // logging.
                throw;
            }
            return profileID;
        }

        /// <summary>
        /// Performs the same call as CreateProfile, but adds managed settings and setting
        /// deviations and runs on a connection the caller owns. The method does not open, close or
        /// dispose that connection. DbDataAdapter.Fill opens a closed connection for the call and
        /// restores its state afterwards, so the connection may be passed in either open or closed.
        /// </summary>
        public static string CreateInheritedProfile(SqlConnection conn,
                                           string displayName,
                                           string settings,
                                           string activatedSettings,
                                           string managedSettings,
                                           string settingDeviations,
                                           string productID,
                                           string templateVersion,
                                           string userID
        )
        {
            string profileID = string.Empty;
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_Policy_CreateProfile", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@DisplayName", System.Data.SqlDbType.NVarChar, 256).Value = displayName;
                    cmd.Parameters.Add("@Settings", System.Data.SqlDbType.NVarChar, -1).Value = settings;
                    cmd.Parameters.Add("@ActivatedSettings", System.Data.SqlDbType.NVarChar, -1).Value = activatedSettings;
                    // Null and empty strings are both sent as SQL NULL, so the procedure never
                    // sees an empty managed settings string. For example, passing "" stores NULL,
                    // not an empty text value.
                    if (managedSettings == string.Empty || managedSettings == null)
                        cmd.Parameters.Add("@ManagedSettings", System.Data.SqlDbType.NVarChar, -1).Value = DBNull.Value;
                    else
                        cmd.Parameters.Add("@ManagedSettings", System.Data.SqlDbType.NVarChar, -1).Value = managedSettings;
                    // Follows the same rule as managed settings: an absent or empty deviations
                    // string becomes SQL NULL.
                    if (settingDeviations == string.Empty || settingDeviations == null)
                        cmd.Parameters.Add("@SettingDeviations", System.Data.SqlDbType.NVarChar, -1).Value = DBNull.Value;
                    else
                        cmd.Parameters.Add("@SettingDeviations", System.Data.SqlDbType.NVarChar, -1).Value = settingDeviations;
                    cmd.Parameters.Add("@ProductID", System.Data.SqlDbType.VarChar, 12).Value = productID;
                    cmd.Parameters.Add("@TemplateVersion", System.Data.SqlDbType.VarChar, 48).Value = templateVersion;
                    cmd.Parameters.Add("@UserID", System.Data.SqlDbType.VarChar, 256).Value = userID;
                    SqlParameter paraResult = cmd.Parameters.Add("@result", System.Data.SqlDbType.Int);
                    paraResult.Value = -1;
                    paraResult.Direction = ParameterDirection.ReturnValue;

                    using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                    {
                        using (DataTable dtRec = new DataTable())
                        {
                            sda.Fill(dtRec);
                            // Applies the same return code check as CreateProfile; any non-zero
                            // code becomes a PolicyDatabaseWrapperException.
                            if ((int)paraResult.Value != 0)
                                throw new PolicyDatabaseWrapperException(string.Format(@"{0}: sp_Policy_CreateProfile 'Invalid parameter' failure. Error code: {1}", MethodBase.GetCurrentMethod().Name, paraResult.Value), (int)paraResult.Value);
                            profileID = (string)dtRec.Rows[0]["ProfileID"];
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat(@"{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }
            return profileID;
        }

        #endregion CreateProfile

        #region GetProfileList
        /// <summary>
        /// Returns every row of sp_Policy_GetProfileList in a table named ProfileList. The three
        /// shorter overloads below call this one with empty strings for the filters they omit. The
        /// returned table is not disposed here, so ownership passes to the caller.
        /// </summary>
        public static DataTable GetProfileList(string connStr,
                                           string productID,
                                           string userID,
                                           string templateVersion
        )
        {
            // The table is created before the try block so the same instance is returned. If the
            // procedure returns no rows, the caller gets an empty table rather than null.
            DataTable dtRec = new DataTable("ProfileList");
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_GetProfileList", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@ProductID", System.Data.SqlDbType.VarChar, 12).Value = productID;
                        cmd.Parameters.Add("@UserID", System.Data.SqlDbType.VarChar, 256).Value = userID;
                        cmd.Parameters.Add("@TemplateVersion", System.Data.SqlDbType.VarChar, 48).Value = templateVersion;

                        conn.Open();
                        using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                        {
                            // Fill opens no transaction of its own; the connection was opened
                            // explicitly just above and closes when the using block disposes it.
                            sda.Fill(dtRec);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat(@"{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }
            return dtRec;
        }

        /// <summary>
        /// Lists child profiles under a parent policy through sp_Policy_GetChildProfileList, using
        /// a table named ChildProfileList.
        /// </summary>
        public static DataTable GetChildProfileList(string connStr,
                                           string parentPolicyID,
                                           string userID
        )
        {
            DataTable dtRec = new DataTable("ChildProfileList");
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_GetChildProfileList", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@UserID", System.Data.SqlDbType.VarChar, 256).Value = userID;
                        // new Guid throws a FormatException for a malformed ID before any database
                        // work happens; the exception is outside the SqlException catch and is not
                        // logged.
                        cmd.Parameters.Add("@ParentPolicyID", System.Data.SqlDbType.UniqueIdentifier).Value = new Guid(parentPolicyID);

                        conn.Open();
                        using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                        {
                            sda.Fill(dtRec);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat(@"{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }
            return dtRec;
        }

        #endregion GetProfileList

        #region GetProfileList2
        public static DataTable GetProfileList(string connStr,
                                           string productID,
                                           string UserID
        )
        {
            return GetProfileList(connStr, productID, UserID, System.String.Empty);
        }

        #endregion GetProfileList2

        #region GetProfileList3
        /// <summary>
        /// Sends empty strings for both the user and the template version filters.
        /// </summary>
        public static DataTable GetProfileList(string connStr,
                                           string productID
        )
        {
            return GetProfileList(connStr, productID, System.String.Empty, System.String.Empty);
        }

        #endregion GetProfileList3

        #region GetProfileList4
        /// <summary>
        /// Sends empty strings for all three filters; how the procedure treats those empty values
        /// is decided inside the procedure.
        /// </summary>
        public static DataTable GetProfileList(string connStr)
        {
            return GetProfileList(connStr, System.String.Empty, System.String.Empty, System.String.Empty);
        }
        #endregion GetProfileList4

        #region DeleteProfile
        /// <summary>
        /// Passes a single string of profile IDs to sp_Policy_DeleteProfile and returns the
        /// procedure's RETURN value unchanged. No code is checked here, so the caller has to
        /// interpret the result.
        /// </summary>
        public static int DeleteProfile(string connStr,
                                        string profileIDList,
                                        string userID
        )
        {
            int result = 0;
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_DeleteProfile", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // VARCHAR(MAX) lets the list hold any number of IDs; the list format is
                        // whatever the procedure parses.
                        cmd.Parameters.Add("@ProfileIDList", System.Data.SqlDbType.VarChar, -1).Value = profileIDList;
                        cmd.Parameters.Add("@UserID", System.Data.SqlDbType.VarChar, 256).Value = userID;

                        SqlParameter paraResult = cmd.Parameters.Add("@result", System.Data.SqlDbType.Int);
                        paraResult.Value = 0;
                        paraResult.Direction = ParameterDirection.ReturnValue;
                        conn.Open();
                        // The return value is read only after ExecuteNonQuery completes, because
                        // the output parameters are populated at the end of execution.
                        cmd.ExecuteNonQuery();
                        result = (int)paraResult.Value;
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat(@"{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }
            return result;
        }

        #endregion DeleteProfile

        #region GetProfile

        /// <summary>
        /// Fills a table named Profile with the rows returned for the given ID list and returns it
        /// to the caller.
        /// </summary>
        public static DataTable GetProfile(string connStr,
                                        string profileIDList
        )
        {
            DataTable dtRec = new DataTable("Profile");
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_GetProfile", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@ProfileIDList", System.Data.SqlDbType.VarChar, -1).Value = profileIDList;

                        SqlParameter paraResult = cmd.Parameters.Add("@result", System.Data.SqlDbType.Int);
                        paraResult.Value = 0;
                        paraResult.Direction = ParameterDirection.ReturnValue;

                        conn.Open();
                        using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                        {
                            sda.Fill(dtRec);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat(@"{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }
            return dtRec;
        }

        #endregion GetProfile

        #region UpdateProfile
        /// <summary>
        /// Opens its own connection to update a profile through sp_Policy_UpdateProfile and returns
        /// the procedure's RETURN value. The profile ID string is parsed as a GUID before anything
        /// is sent to the database.
        /// </summary>
        public static int UpdateProfile(string connStr,
                                        string profileID,
                                        string displayName,
                                        string settings,
                                        string activatedSettings,
                                        string userID,
                                        string templateVersion
        )
        {
            int result = 0;
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_UpdateProfile", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // A malformed profileID makes new Guid throw here, before the connection
                        // is opened.
                        cmd.Parameters.Add("@ProfileID", System.Data.SqlDbType.UniqueIdentifier).Value = new Guid(profileID);
                        cmd.Parameters.Add("@DisplayName", System.Data.SqlDbType.NVarChar, 256).Value = displayName;
                        cmd.Parameters.Add("@Settings", System.Data.SqlDbType.NVarChar, -1).Value = settings;
                        cmd.Parameters.Add("@ActivatedSettings", System.Data.SqlDbType.NVarChar, -1).Value = activatedSettings;
                        cmd.Parameters.Add("@UserID", System.Data.SqlDbType.VarChar, 256).Value = userID;
                        cmd.Parameters.Add("@TemplateVersion", System.Data.SqlDbType.VarChar, 48).Value = templateVersion;

                        SqlParameter paraResult = cmd.Parameters.Add("@result", System.Data.SqlDbType.Int);
                        paraResult.Value = 0;
                        paraResult.Direction = ParameterDirection.ReturnValue;
                        conn.Open();
                        cmd.ExecuteNonQuery();
                        result = (int)paraResult.Value;
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat(@"{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }
            return result;
        }


        public static int UpdateInheritedProfile(string connStr,
                                        string profileID,
                                        string displayName,
                                        string settings,
                                        string activatedSettings,
                                        string managedSettings,
                                        string settingDeviations,
                                        string userID,
                                        string templateVersion
        )
        {
            return 1;
        }

        /// <summary>
        /// Sends the same update as UpdateProfile with managed settings and setting deviations
        /// added, on a connection the caller supplies and keeps ownership of. There is no Open call
        /// and ExecuteNonQuery needs an open connection, so the caller must open it before calling
        /// this method.
        /// </summary>
        public static int UpdateInheritedProfile(SqlConnection conn,
                                        string profileID,
                                        string displayName,
                                        string settings,
                                        string activatedSettings,
                                        string managedSettings,
                                        string settingDeviations,
                                        string userID,
                                        string templateVersion
        )
        {
            int result = 0;
            try
            {

                using (SqlCommand cmd = new SqlCommand("sp_Policy_UpdateProfile", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@ProfileID", System.Data.SqlDbType.UniqueIdentifier).Value = new Guid(profileID);
                    cmd.Parameters.Add("@DisplayName", System.Data.SqlDbType.NVarChar, 256).Value = displayName;
                    cmd.Parameters.Add("@Settings", System.Data.SqlDbType.NVarChar, -1).Value = settings;
                    cmd.Parameters.Add("@ActivatedSettings", System.Data.SqlDbType.NVarChar, -1).Value = activatedSettings;
                    // Null or empty managed settings and deviations are sent as SQL NULL, as in
                    // CreateInheritedProfile.
                    if (managedSettings == string.Empty || managedSettings == null)
                        cmd.Parameters.Add("@ManagedSettings", System.Data.SqlDbType.NVarChar, -1).Value = DBNull.Value;
                    else
                        cmd.Parameters.Add("@ManagedSettings", System.Data.SqlDbType.NVarChar, -1).Value = managedSettings;
                    if (settingDeviations == string.Empty || settingDeviations == null)
                        cmd.Parameters.Add("@SettingDeviations", System.Data.SqlDbType.NVarChar, -1).Value = DBNull.Value;
                    else
                        cmd.Parameters.Add("@SettingDeviations", System.Data.SqlDbType.NVarChar, -1).Value = settingDeviations;
                    cmd.Parameters.Add("@UserID", System.Data.SqlDbType.VarChar, 256).Value = userID;
                    cmd.Parameters.Add("@TemplateVersion", System.Data.SqlDbType.VarChar, 48).Value = templateVersion;

                    SqlParameter paraResult = cmd.Parameters.Add("@result", System.Data.SqlDbType.Int);
                    paraResult.Value = 0;

                    paraResult.Direction = ParameterDirection.ReturnValue;
                    // Unlike the adapter-based methods, ExecuteNonQuery does not open the
                    // connection for the call.
                    cmd.ExecuteNonQuery();
                    result = (int)paraResult.Value;
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat(@"{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Writes the recalculated settings of one child policy and its profile through
        /// sp_Policy_UpdateChildProfile. The deviations count is sent alongside the deviations
        /// JSON, which fits the pair that GetSettingDeviations returns. Both ID strings are parsed
        /// as GUIDs, and either one failing stops the call before it reaches the database.
        /// </summary>
        public static int UpdateChildProfile(string connStr,
                                        string policyID,
                                        string profileID,
                                        string settings,
                                        string activatedSettings,
                                        string managedSettings,
                                        string settingDeviations,
                                        int deviations
        )
        {
            int result = 0;
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_UpdateChildProfile", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@PolicyID", System.Data.SqlDbType.UniqueIdentifier).Value = new Guid(policyID);
                        cmd.Parameters.Add("@ProfileID", System.Data.SqlDbType.UniqueIdentifier).Value = new Guid(profileID);
                        cmd.Parameters.Add("@Settings", System.Data.SqlDbType.NVarChar, -1).Value = settings;
                        cmd.Parameters.Add("@ActivatedSettings", System.Data.SqlDbType.NVarChar, -1).Value = activatedSettings;
                        if (managedSettings == string.Empty || managedSettings == null)
                            cmd.Parameters.Add("@ManagedSettings", System.Data.SqlDbType.NVarChar, -1).Value = DBNull.Value;
                        else
                            cmd.Parameters.Add("@ManagedSettings", System.Data.SqlDbType.NVarChar, -1).Value = managedSettings;
                        if (settingDeviations == string.Empty || settingDeviations == null)
                            cmd.Parameters.Add("@SettingDeviations", System.Data.SqlDbType.NVarChar, -1).Value = DBNull.Value;
                        else
                            cmd.Parameters.Add("@SettingDeviations", System.Data.SqlDbType.NVarChar, -1).Value = settingDeviations;
                        // Sent as a plain integer; for example, two deviating settings spread
                        // across any number of components give 2.
                        cmd.Parameters.Add("@Deviations", System.Data.SqlDbType.Int).Value = deviations;

                        SqlParameter paraResult = cmd.Parameters.Add("@result", System.Data.SqlDbType.Int);
                        paraResult.Value = 0;
                        paraResult.Direction = ParameterDirection.ReturnValue;
                        conn.Open();
                        cmd.ExecuteNonQuery();
                        result = (int)paraResult.Value;
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat(@"{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }
            return result;
        }

        #endregion UpdateProfile

        #region FilterInUseDLPTemplateIDs
        /// <summary>
        /// Sends a list of template IDs to sp_Policy_FilterInUseDlpTempateIDs and returns the
        /// procedure's RETURN value. The subset the procedure reports back comes out through the
        /// out parameter inUseIDs.
        /// </summary>
        public static int FilterInUseDLPTemplateIDs(string connStr,
                                           string templateIDs, out string inUseIDs)
        {
            int result = 0;
            // Set at the start so that inUseIDs holds a value on every path, including any path
            // where the procedure never writes to it.
            inUseIDs = String.Empty;
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_FilterInUseDlpTempateIDs", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@templateIDs", System.Data.SqlDbType.VarChar, -1).Value = templateIDs;

                        // Declared with size -1, so the output value can be any length without
                        // being cut off.
                        SqlParameter paraOut = cmd.Parameters.Add("@InUseIDs", System.Data.SqlDbType.VarChar, -1);
                        paraOut.Direction = ParameterDirection.Output;

                        SqlParameter paraResult = cmd.Parameters.Add("@result", System.Data.SqlDbType.Int);
                        paraResult.Value = 0;
                        paraResult.Direction = ParameterDirection.ReturnValue;
                        conn.Open();
                        cmd.ExecuteNonQuery();

                        // Output parameters are read after execution. If the procedure leaves the
                        // output as NULL, DBNull.ToString() gives an empty string, so inUseIDs
                        // becomes "" rather than null.
                        inUseIDs = paraOut.Value.ToString();
                        result = (int)paraResult.Value;
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat(@"{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }
            return result;
        }

        #endregion FilterInUseDLPTemplateIDs

        #region IsDLPTemplateInUse
        /// <summary>
        /// Checks one template through sp_Policy_IsDLPTemplateInUse and returns the procedure's
        /// RETURN value as the answer; the meaning of each code is set by the procedure.
        /// </summary>
        public static int IsDLPTemplateInUse(string connStr, string templateID)
        {
            int result = 0;
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_IsDLPTemplateInUse", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@templateID", System.Data.SqlDbType.VarChar, 48).Value = templateID;

                        SqlParameter paraResult = cmd.Parameters.Add("@result", System.Data.SqlDbType.Int);
                        paraResult.Value = 0;
                        paraResult.Direction = ParameterDirection.ReturnValue;
                        conn.Open();
                        cmd.ExecuteNonQuery();
                        result = (int)paraResult.Value;
                    }
                }
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat(@"{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                throw;
            }
            return result;
        }

        #endregion IsDLPTemplateInUse

        #region GetSettingDeviations
        /// <summary>
        /// Builds a compact JSON string {"deviations":[...]} and counts the child settings whose
        /// value differs from their inherited base_value. A setting qualifies only when its
        /// setting_mode is 1 and it has inheritance_permission, value and base_value. It then
        /// counts when permission is 2 and value differs from base_value, or when permission is 3,
        /// value.isEmpty is 0 and value differs. Comparisons use ToString, so 1 and "1" match
        /// alike.
        /// </summary>
        public static string GetSettingDeviations(string childManagedSettings, ref int deviations)
        {
            // Reset first, so the caller always gets a count for this call only, even when parsing
            // fails.
            deviations = 0;

            JObject objRoot = null;
            JObject objDev = new JObject();
            JArray arrDev = new JArray();

            try
            {
                // A parse failure is logged at debug level and treated as having no managed
                // settings, not as an error.
                objRoot = JsonConvert.DeserializeObject<JObject>(childManagedSettings);
            }
            catch (JsonReaderException ex)
            {
                m_logger.DebugFormat("{0} : DeserializeObject childManagedSettings fail : {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                objRoot = null;
            }

            // Any missing or non-array managed_settings produces {"deviations":[]} with the count
            // left at 0.
            if (objRoot == null || objRoot["managed_settings"] == null ||
                objRoot["managed_settings"].Type != JTokenType.Array)
            {
                //no managed settings in policy
                objDev["deviations"] = arrDev;
                return objDev.ToString(Formatting.None);
            }

            // Each array element is cast to JObject, so an element that is not an object raises an
            // InvalidCastException that this method does not catch.
            foreach (JObject objOneWComponentSetting in (JArray)objRoot["managed_settings"])
            {
                bool isDev = false;
                if (objOneWComponentSetting["settings"] != null &&
                    JTokenType.Array == objOneWComponentSetting["settings"].Type)
                {
                    JArray arrOneWComponentSettings = (JArray)objOneWComponentSetting["settings"];
                    JArray arrDevSettings = new JArray();

                    foreach (JObject objOneSetting in arrOneWComponentSettings)
                    {
                        if (objOneSetting["setting_mode"] != null && "1" == objOneSetting["setting_mode"].ToString()
                            && objOneSetting["inheritance_permission"] != null
                            && objOneSetting["value"] != null
                            && objOneSetting["base_value"] != null)
                        {
                            // Example: with permission "3", value {"isEmpty":0,"list":["a"]} and
                            // base_value {"isEmpty":0,"list":[]}, the two differ and isEmpty is 0,
                            // so the setting counts. If value.isEmpty were 1, the same setting
                            // would be skipped.
                            if ((objOneSetting["inheritance_permission"].ToString() == "3"
                                   && objOneSetting["value"]["isEmpty"] != null
                                   && objOneSetting["value"]["isEmpty"].ToString() == "0"
                                   && !JToken.DeepEquals(objOneSetting["value"], objOneSetting["base_value"]))
                               ||
                               (objOneSetting["inheritance_permission"].ToString() == "2"
                                  && !JToken.DeepEquals(objOneSetting["value"], objOneSetting["base_value"])))
                            {
                                // Counted per setting, not per component. For example, three
                                // deviating settings in one component give deviations = 3 and a
                                // single component entry.
                                deviations++;
                                isDev = true;
                                JObject objOneDev = new JObject();
                                objOneDev["name"] = objOneSetting["name"];
                                objOneDev["inheritance_permission"] = objOneSetting["inheritance_permission"];
                                objOneDev["value"] = objOneSetting["value"];
                                objOneDev["base_value"] = objOneSetting["base_value"];
                                arrDevSettings.Add(objOneDev);
                            }
                        }
                    }
                    // A component is added to the output only when at least one of its settings
                    // deviates, so components with no changes are left out entirely.
                    if (isDev == true)
                    {
                        JObject objOneDevMSetting = new JObject();
                        // Carries over the component's name and version so that each deviation
                        // group can be matched back to its component.
                        objOneDevMSetting["wcomponent_name"] = objOneWComponentSetting["wcomponent_name"];
                        objOneDevMSetting["wcomponent_version"] = objOneWComponentSetting["wcomponent_version"];
                        objOneDevMSetting["settings"] = arrDevSettings;

                        arrDev.Add(objOneDevMSetting);
                    }
                }
            }
            objDev["deviations"] = arrDev;
            m_logger.InfoFormat("{0}: childManagedSettings: ({1}), settingDeviations: ({2})", System.Reflection.MethodBase.GetCurrentMethod().Name, childManagedSettings, objDev.ToString(Formatting.None));
            return objDev.ToString(Formatting.None);
        }

        #endregion GetSettingDeviations

        #region MergePolicyManagedSettings

        /// <summary>
        /// Returns the child's managed settings with the parent's values merged in, as compact
        /// JSON. Components are paired by equal wcomponent_name, and each pair is passed to
        /// MergeOneWCUManagedSettings, which edits the child's objects in place. Those changes are
        /// already part of objChildRoot when it is serialized at the end.
        /// </summary>
        public static string MergePolicyManagedSettings(string parentManagedSettings, string childManagedSettings)
        {
            JObject objParentRoot = null;
            JObject objChildRoot = null;
            JArray arrParentMSettings;
            JArray arrChildMSettings;
            try
            {
                objParentRoot = JsonConvert.DeserializeObject<JObject>(parentManagedSettings);
                // Both documents are parsed in one try block, so a parse failure in either one
                // clears both roots and leads to the unchanged-child path.
                objChildRoot = JsonConvert.DeserializeObject<JObject>(childManagedSettings);
            }
            catch (JsonReaderException ex)
            {
                m_logger.DebugFormat("{0} : DeserializeObject parentManagedSettings and childManagedSettings fail : {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                objParentRoot = null;
                objChildRoot = null;
            }


            //Case 1 : parentManageSettings is empty.
            //return clildManagedSettings (without any inherited setting)  
            if (objParentRoot == null || objParentRoot["managed_settings"] == null ||
                objParentRoot["managed_settings"].Type != JTokenType.Array ||
                objChildRoot == null || objChildRoot["managed_settings"] == null ||
                objChildRoot["managed_settings"].Type != JTokenType.Array)
            {
                // Returns the original string as-is, not a re-serialized copy. This means an
                // unparsable child string is also handed back unchanged.
                return childManagedSettings;
            }

            //Case 2 : parentManageSettings is not empty
            arrParentMSettings = (JArray)objParentRoot["managed_settings"];
            arrChildMSettings = (JArray)objChildRoot["managed_settings"];

            // Every parent component is compared with every child component. A child component
            // therefore receives merges from every parent component that has the same name, in
            // parent array order.
            foreach (JObject objParentMSetting in arrParentMSettings)
            {
                foreach (JObject objChildMSetting in arrChildMSettings)
                {
                    if (objParentMSetting["wcomponent_name"] != null && objChildMSetting["wcomponent_name"] != null
                        && objParentMSetting["wcomponent_name"].ToString() == objChildMSetting["wcomponent_name"].ToString())
                    {
                        JObject oChildMsetting = objChildMSetting;
                        // The ref has no effect here because the callee only changes the object's
                        // contents; oChildMsetting is a separate variable since a foreach variable
                        // cannot be passed by ref.
                        MergeOneWCUManagedSettings(objParentMSetting, ref oChildMsetting);
                    }
                }
            }
            return objChildRoot.ToString(Formatting.None);
        }

        /// <summary>
        /// Merges one parent component's settings into the matching child component, pairing
        /// settings by name. For each pair, the child's setting_mode and inheritance_permission are
        /// overwritten with the parent's. With permission 0 the child's value is replaced by the
        /// parent's value. With any other permission the parent's value becomes the child's
        /// base_value instead, and the child keeps its own value.
        /// </summary>
        private static void MergeOneWCUManagedSettings(JObject singleParentMSettings, ref JObject singleChildMSettings)
        {
            // If either side lacks a settings array, the child is left untouched.
            if (singleParentMSettings["settings"] == null || singleChildMSettings["settings"] == null ||
                JTokenType.Array != singleParentMSettings["settings"].Type || JTokenType.Array != singleChildMSettings["settings"].Type)
            {
                return;
            }

            JArray arrSingleParentMSettings = (JArray)singleParentMSettings["settings"];
            JArray arrSingleChildMSettings = (JArray)singleChildMSettings["settings"];

            foreach (JObject parentSetting in arrSingleParentMSettings)
            {
                foreach (JObject childSetting in arrSingleChildMSettings)
                {
                    // The parent needs a name, permission, value and base_value; a parent setting
                    // missing any of them is never merged, whatever the child holds.
                    if (parentSetting["name"] != null && childSetting["name"] != null &&
                         parentSetting["inheritance_permission"] != null &&
                         parentSetting["value"] != null &&
                         parentSetting["base_value"] != null)
                    {
                        // This default is written onto the parent object as the integer 1, and
                        // only once that parent setting is compared with a named child setting.
                        // ToString later renders it as "1", the same as a string value.
                        if (parentSetting["setting_mode"] == null)
                            parentSetting["setting_mode"] = 1; //for policy, fields that didn't exist or null means setting mode = "1" 
                        if (parentSetting["name"].ToString() == childSetting["name"].ToString())
                        {

                            childSetting["setting_mode"] = parentSetting["setting_mode"];
                            childSetting["inheritance_permission"] = parentSetting["inheritance_permission"];

                            if (parentSetting["inheritance_permission"].ToString() == "0")
                            {
                                childSetting["value"] =
                                       parentSetting["value"];
                            }
                            else
                            {
                                childSetting["base_value"] =
                                   parentSetting["value"];

                                // Example: permission "3", parent value {"isEmpty":0,"list":["a"]}
                                // and a child value equal to it. After the merge the child value
                                // is {"isEmpty":1,"list":[]} and base_value is
                                // {"isEmpty":0,"list":["a"]}. GetSettingDeviations then skips this
                                // setting because isEmpty is no longer 0.
                                if ((parentSetting["inheritance_permission"].ToString() == "3") &&
                                    (JToken.DeepEquals(childSetting["value"], childSetting["base_value"])))
                                {
                                    // Only isEmpty and array-valued properties are changed; scalar
                                    // properties other than isEmpty keep their values.
                                    foreach (JProperty prop in childSetting["value"])
                                    {
                                        string propName = prop.Name;
                                        if (propName == "isEmpty")
                                            childSetting["value"][propName] = 1;
                                        else if (prop.Value.Type == JTokenType.Array)
                                            ((JArray)childSetting["value"][propName]).Clear();
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion MergePolicyManagedSettings

        #region IsContainLocallyManaged
        /// <summary>
        /// Returns true as soon as any setting in any component has setting_mode 2, and false
        /// otherwise. The result is also false when the JSON cannot be parsed, which is logged at
        /// error level, and when the root has no managed_settings array.
        /// </summary>
        public static bool isContainLocallyManaged(string strManagedSetting)
        {
            JObject objRoot = null;
            try
            {
                objRoot = JsonConvert.DeserializeObject<JObject>(strManagedSetting);
                if (objRoot == null || objRoot["managed_settings"] == null ||
                    objRoot["managed_settings"].Type != JTokenType.Array)
                {
                    return false;
                }
                foreach (JObject objOneWCUSetting in (JArray)objRoot["managed_settings"])
                {
                    if (objOneWCUSetting["settings"] != null &&
                        objOneWCUSetting["settings"].Type == JTokenType.Array)
                    {
                        foreach (JObject setting in (JArray)objOneWCUSetting["settings"])
                        {
                            // Compared through ToString, so both 2 and "2" count as locally
                            // managed.
                            if (setting["setting_mode"] != null && setting["setting_mode"].ToString() == "2")
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (JsonReaderException ex)
            {
                m_logger.ErrorFormat(@"{0} : {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                return false;
            }
            return false;
        }

        #endregion IsContainLocallyManaged

        #endregion Profile
    }
}
