/*
 * Implements an ASP.NET RoleProvider on SQL Server. Roles are rows of tb_Account with Type = 2,
 * memberships are read through the v_UsersInRoles view, and memberships and roles are changed
 * through stored procedures. Initialize must run before anything else, because it sets
 * m_connectionString and configures log4net. Every public method then opens its own SqlConnection
 * from that string. List lookups join result rows into one comma-separated string and split it
 * back into an array. Role rows are mapped to CALLEDOR_Role by GetRoleFromReader, and CreateRole
 * and UpdateRoleInfo rewrite a role's menu permissions through UpdateMenuList. Most methods catch
 * SqlException, log it and fall back to an empty, false or null result instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Web.Security;
using System.Configuration.Provider;
using log4net;
using log4net.Config;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Account;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.RoleManager
{
    /// <summary>
    /// Role provider whose roles are tb_Account rows filtered on Type = 2. Besides the standard
    /// RoleProvider overrides, it adds members that work on role Guids, role records and per-menu
    /// permissions.
    /// </summary>
    public sealed class CALLEDOR_RoleProvider : RoleProvider
    {
        #region Variable

        /// <summary>
        /// To log message.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(typeof(CALLEDOR_RoleProvider));

        /// <summary>
        /// The column name of role info table.
        /// </summary>
        private enum enRoleInfoColumn
        {
            /// <summary>
            /// Each value is the zero-based ordinal of a column in QUERY_ACCOUNT_TYPE_INFO's SELECT
            /// list, for example Guid = 0 and [ID] = 1. GetRoleFromReader reads columns by these
            /// numbers, so the enum and the SELECT list must be reordered together.
            /// </summary>
            RoleGuid = 0,
            RoleName,
            FullName,
            CreatorGuid,
            CMGuid,
            Category,
            IsDLPComplianceOfficer,
            AccountPermission

        }

        /// <summary>
        /// SQL command for role info.
        /// </summary>
        private const string QUERY_ACCOUNT_TYPE_INFO = "SELECT Guid, [ID], DisplayName, CreatorGuid, CMGuid, Category, IsDLPComplianceOfficer, AccountPermission " +
                      " FROM tb_Account ";

        /// <summary>
        /// Default connection string name.
        /// </summary>
        private const string mDefaultConnectionStringName = "db_CMConnectionString";
        /// <summary>
        /// Null until Initialize runs. The public setter can replace it afterwards, and each later
        /// call uses whatever value is current.
        /// </summary>
        private string m_connectionString;
        private bool m_writeExceptionsToEventLog = false;

        /// <summary>
        /// Write exceptions to event log.
        /// </summary>
        public bool WriteExceptionsToEventLog
        {
            get { return m_writeExceptionsToEventLog; }
            set { m_writeExceptionsToEventLog = value; }
        }

        /// <summary>
        /// The connection string of database.
        /// </summary>
        public string ConnectionString
        {
            get { return m_connectionString; }
            set { m_connectionString = value; }
        }

        /// <summary>
        /// Default role type.
        /// </summary>
        private const int m_DefaultRoleType = 2;

        #endregion

        #region Interface : Initialize , add user to role , get account type information etc.

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="name"></param>
        /// <param name="config"></param>
        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
        {
            // A null config cannot be handed to the base Initialize, so it is rejected first with
            // ArgumentNullException.
            if (config == null)
                throw new System.ArgumentNullException("config");

            // A null or empty provider name falls back to a fixed default before the base class
            // records it.
            if ((name == null) || (name.Length == 0))
                name = "SqlRoleProvider";

            // An empty or missing description is replaced with this provider's own text.
            if (String.IsNullOrEmpty(config["description"]))
            {
                // The key is removed before it is added because NameValueCollection.Add appends to
                // an existing key instead of replacing its value.
                config.Remove("description");
                config.Add("description", "CALLEDOR SQL Role provider");
            }

            // Initialize the abstract base class.
            base.Initialize(name, config);

            // The connection string comes from the fixed setting name in
            // mDefaultConnectionStringName, not from any entry in config.
            WebConnectionStrings connStrSetting = new WebConnectionStrings(mDefaultConnectionStringName);

            // Every other method depends on this value, so no database call works before
            // Initialize has run.
            m_connectionString = connStrSetting.GetConnectionString();

            // use log4net to wirte the log file
            InitLog4net();
        }

        /// <summary>
        /// Not apply to CALLEDOR Account.
        /// </summary>
        public override string ApplicationName
        {
            // Application scoping is not used: the getter always returns an empty string.
            get
            {
                return string.Empty;
            }
            // Assignments are accepted and discarded, so setting ApplicationName has no effect.
            set
            {
            }
        }

        /// <summary>
        /// Create role by rolename
        /// </summary>
        /// <param name="rolename"></param>
        public override void CreateRole(string rolename)
        {
            // Roles here need a creator, category and type, so only the longer CreateRole overload
            // creates them.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Associate username(s) with rolename(s).
        /// </summary>
        /// <param name="usernames"></param>
        /// <param name="rolenames"></param>
        public override void AddUsersToRoles(String[] usernames, String[] rolenames)
        {
            // Make sure the provided rolename exists.
            foreach (string r in rolenames)
            {
                // All role names are checked before any connection is opened, so one unknown role
                // throws ProviderException and nothing is written. RoleExists also returns false
                // when its query fails, so a database error surfaces here as "Role name not
                // found."
                if (!RoleExists(r))
                    throw new ProviderException("Role name not found.");
            }

            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                // A single command and parameter pair is built once and reused for every user and
                // role combination; only the parameter values change on each pass.
                using (SqlCommand cmd = new SqlCommand("sp_InsertUserInRole", conn))
                {

                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlParameter paramUsername = cmd.Parameters.Add("@Username", SqlDbType.NVarChar, 64);
                    SqlParameter paramRolename = cmd.Parameters.Add("@Rolename", SqlDbType.NVarChar, 64);
                    SqlTransaction sqlTran = null;
                    try
                    {
                        conn.Open();
                        // All inserts run in one transaction, so either every missing membership
                        // is added or, on SqlException, none are.
                        sqlTran = conn.BeginTransaction();
                        cmd.Transaction = sqlTran;
                        foreach (String _username in usernames)
                        {
                            foreach (String _rolename in rolenames)
                            {
                                // The check runs on the same connection and transaction. SqlClient
                                // rejects a command on a connection with a pending transaction
                                // unless that command is enlisted in it. Pairs that already exist
                                // are skipped. For example, with users {a, b}, role {r}, and a
                                // already in r, only b is inserted.
                                if (!IsUserInRole(_username, _rolename, conn, sqlTran))
                                {
                                    paramUsername.Value = _username;
                                    paramRolename.Value = _rolename;
                                    cmd.ExecuteNonQuery();
                                    m_log.Info(string.Format(" Add user : {0} to role : {1}.", _username, _rolename));
                                }
                            }
                        }
                        // Commit is reached only after every pair has been processed without an
                        // exception.
                        sqlTran.Commit();

                    }
                    catch (SqlException e)
                    {
                        // A failed rollback is swallowed so the original SqlException can still be
                        // logged. The exception is not rethrown, so the caller gets no signal that
                        // nothing was added.
                        try
                        {
                            if (sqlTran != null)
                                sqlTran.Rollback();
                        }
                        catch
                        {
                        }

                        m_log.Error("SQL Exception : Add user to role fail. ", e);

                    }
                }

            }
        }

        /// <summary>
        /// Not support delete role by role name.
        /// </summary>
        /// <param name="rolename"></param>
        /// <param name="throwOnPopulatedRole"></param>
        /// <returns></returns>
        public override bool DeleteRole(string rolename, bool throwOnPopulatedRole)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Return all roles.
        /// </summary>
        /// <returns></returns>
        public override string[] GetAllRoles()
        {
            string strRoleName = "";

            // Only tb_Account rows with Type = 2 count as roles. The same filter appears in
            // RoleExists, GetRoleInfoByID and the ordered list methods.
            const string sqlCmd = "SELECT [ID] FROM tb_Account WHERE Type = 2";

            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand cmd = new SqlCommand(sqlCmd, conn))
                {
                    try
                    {
                        conn.Open();

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            StringBuilder sb = new StringBuilder();
                            while (reader.Read())
                            {
                                // Each name is written with a trailing comma. For rows "admin" and
                                // "ops", the builder holds "admin,ops,".
                                sb.AppendFormat("{0},", reader.GetString(0));
                            }

                            strRoleName = sb.ToString();
                        }
                    }
                    catch (SqlException e)
                    {
                        m_log.Error("SQL Exception : Get all account type error.", e);
                    }

                    // The text is empty when there were no rows or the query threw, and both cases
                    // fall through to the empty array.
                    if (strRoleName.Length > 0)
                    {
                        // Dropping the last character removes the trailing comma, so "admin,ops,"
                        // becomes "admin,ops" and splits into ["admin", "ops"]. This only works
                        // because CreateRole refuses role names that contain commas.
                        strRoleName = strRoleName.Substring(0, strRoleName.Length - 1);
                        return strRoleName.Split(',');
                    }
                }
            }

            // An empty array, never null, is returned for no rows, a failed query, or a connection
            // that could not be opened with SqlException.
            return new string[0];
        }

        /// <summary>
        /// Get role info by username.
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public override string[] GetRolesForUser(string username)
        {
            string strRoleName = "";

            // Membership is resolved through the v_UsersInRoles view, using an exact match on the
            // user name.
            const string sqlCmd = "SELECT RoleName FROM v_UsersInRoles WHERE Username = @Username";

            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand cmd = new SqlCommand(sqlCmd, conn))
                {

                    SqlParameter paramUsername = cmd.Parameters.Add("@Username", SqlDbType.NVarChar, 64);
                    paramUsername.Value = username;

                    try
                    {
                        conn.Open();

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            StringBuilder sb = new StringBuilder();
                            while (reader.Read())
                            {
                                // Rows are joined with commas and split again below, as in
                                // GetAllRoles. A user in roles "r1" and "r2" gets ["r1", "r2"].
                                sb.AppendFormat("{0},", reader.GetString(0));
                            }

                            strRoleName = sb.ToString();
                        }
                    }
                    catch (SqlException e)
                    {
                        m_log.Error(string.Format("SQL Exception : Get user, {0}, account type error.", username), e);
                    }

                    if (strRoleName.Length > 0)
                    {
                        strRoleName = strRoleName.Substring(0, strRoleName.Length - 1);
                        return strRoleName.Split(',');
                    }
                }
            }

            // A user with no roles, or a failed query, gives an empty array.
            return new string[0];
        }

        /// <summary>
        /// Get username(s) in the specified role.
        /// </summary>
        /// <param name="rolename"></param>
        /// <returns></returns>
        public override string[] GetUsersInRole(string rolename)
        {
            string strUerInfo = "";

            // Returns user names rather than roles. The comma join and split below treat each user
            // name as one array element only if it contains no comma.
            const string sqlCmd = "SELECT Username FROM v_UsersInRoles WHERE Rolename = @Rolename";

            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand cmd = new SqlCommand(sqlCmd, conn))
                {

                    SqlParameter paramUsername = cmd.Parameters.Add("@Rolename", SqlDbType.NVarChar, 64);
                    paramUsername.Value = rolename;

                    try
                    {
                        conn.Open();

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            StringBuilder sb = new StringBuilder();
                            while (reader.Read())
                            {
                                sb.AppendFormat("{0},", reader.GetString(0));
                            }

                            strUerInfo = sb.ToString();
                        }

                    }
                    catch (SqlException e)
                    {
                        m_log.Error(string.Format("SQL Exception : Get all users in the specified account type : {0}.", rolename), e);
                    }

                    if (strUerInfo.Length > 0)
                    {
                        // The trailing comma is removed before splitting, as in GetAllRoles.
                        strUerInfo = strUerInfo.Substring(0, strUerInfo.Length - 1);
                        return strUerInfo.Split(',');
                    }
                }
            }

            return new string[0];
        }

        /// <summary>
        /// Check the user is in the specified role or not.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="rolename"></param>
        /// <returns></returns>
        public override bool IsUserInRole(string username, string rolename)
        {
            // The connection is passed closed and without a transaction. The private overload
            // opens it, and this using block closes it.
            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                return IsUserInRole(username, rolename, conn, null);
            }
        }

        /// <summary>
        /// Remove user from specified role.
        /// </summary>
        /// <param name="usernames"></param>
        /// <param name="rolenames"></param>
        public override void RemoveUsersFromRoles(string[] usernames, string[] rolenames)
        {
            // Make sure the provided rolename exists.
            foreach (string r in rolenames)
            {
                // As in AddUsersToRoles, every role is validated first, and one unknown role
                // aborts the call before any delete.
                if (!RoleExists(r))
                    throw new ProviderException("Role name not found.");
            }

            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_RemoveUserFromRole", conn))
                {

                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlParameter paramUsername = cmd.Parameters.Add("@Username", SqlDbType.NVarChar, 64);
                    SqlParameter paramRolename = cmd.Parameters.Add("@Rolename", SqlDbType.NVarChar, 64);
                    SqlTransaction sqlTran = null;
                    try
                    {
                        conn.Open();
                        // Deletes for all pairs share one transaction, committed only after the
                        // loops finish.
                        sqlTran = conn.BeginTransaction();
                        cmd.Transaction = sqlTran;

                        foreach (String _username in usernames)
                        {
                            foreach (String _rolename in rolenames)
                            {
                                // A missing membership is logged as a warning and skipped, not
                                // treated as an error, so removing a pair that does not exist
                                // still lets the others commit.
                                if (!IsUserInRole(_username, _rolename, conn, sqlTran))
                                {
                                    m_log.Warn(string.Format("User, {0}, is not in specified account type : {1}. ", _username, _rolename));
                                    continue;
                                }

                                paramUsername.Value = _username;
                                paramRolename.Value = _rolename;
                                cmd.ExecuteNonQuery();
                                m_log.Info(string.Format("Remove user, {0}, from account type : {1}. ", _username, _rolename));
                            }
                        }
                        sqlTran.Commit();
                    }
                    catch (SqlException e)
                    {
                        try
                        {
                            if (sqlTran != null)
                                sqlTran.Rollback();
                        }
                        catch
                        { }

                        // The SqlException is logged, not rethrown, after the rollback attempt, so
                        // callers cannot tell a rolled-back removal from a successful one.
                        m_log.Error("SQL Exception : remove user from roles fail!", e);

                    }
                }
            }
        }

        /// <summary>
        /// Check the role is exist by name or not.
        /// </summary>
        /// <param name="rolename"></param>
        /// <returns></returns>
        public override bool RoleExists(string rolename)
        {
            // Stays false if the query throws SqlException, so a database failure reads as "role
            // does not exist".
            bool exists = false;
            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                // Counts tb_Account rows whose [ID] equals the name and whose Type is 2. Any count
                // above zero means the role exists.
                using (SqlCommand cmd = new SqlCommand("SELECT COUNT([ID]) FROM tb_Account\r\n" +
                                            "WHERE [ID] = @Rolename AND Type = 2 ", conn))
                {
                    SqlParameter paramRolename = cmd.Parameters.Add("@Rolename", SqlDbType.NVarChar, 64);
                    paramRolename.Value = rolename;

                    try
                    {
                        conn.Open();

                        // COUNT returns a SQL int, which ExecuteScalar returns as a boxed Int32,
                        // so the direct cast succeeds.
                        if ((int)cmd.ExecuteScalar() > 0)
                            exists = true;
                    }
                    catch (SqlException e)
                    {
                        m_log.Error("SQL Exception : Check the account type is exist in database fail! ", e);
                    }
                }

            }

            return exists;
        }

        /// <summary>
        /// Check the role is exist by role guid.
        /// </summary>
        /// <param name="roleguid"></param>
        /// <returns></returns>
        public bool RoleExistsByGuid(string roleguid)
        {
            // Same check as RoleExists, but keyed on the role's Guid instead of its name; used by
            // the Guid-based DeleteRole.
            bool exists = false;
            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("SELECT COUNT([Guid]) FROM tb_Account\r\n" +
                                            "WHERE [Guid] = @RoleGuid AND Type = 2 ", conn))
                {
                    // The Guid travels as 36 fixed characters, the length of a hyphenated Guid
                    // string.
                    SqlParameter paramRolename = cmd.Parameters.Add("@RoleGuid", SqlDbType.Char, 36);
                    paramRolename.Value = roleguid;

                    try
                    {
                        conn.Open();

                        if ((int)cmd.ExecuteScalar() > 0)
                            exists = true;
                    }
                    catch (SqlException e)
                    {
                        m_log.Error("SQL Exception : Check the account type is exist in database fail! ", e);
                    }
                }

            }

            return exists;
        }
        /// <summary>
        /// Get user name by searching the given role and exact username.
        /// </summary>
        /// <param name="rolename"></param>
        /// <param name="username"></param>
        /// <returns></returns>
        public override string[] FindUsersInRole(string rolename, string username)
        {
            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                // Matches the user name exactly, with no wildcard or LIKE, so the result holds at
                // most the rows the view has for that exact user and role.
                using (SqlCommand cmd = new SqlCommand("SELECT Username FROM v_UsersInRoles\r\n" +
                                            "WHERE Username = @UsernameSearch AND RoleName = @RoleName ", conn))
                {
                    SqlParameter paramUsername = cmd.Parameters.Add("@UsernameSearch", SqlDbType.NVarChar, 64);
                    paramUsername.Value = username;
                    SqlParameter paramRole = cmd.Parameters.Add("@RoleName", SqlDbType.NVarChar, 64);
                    paramRole.Value = rolename;

                    string users = "";
                    try
                    {
                        conn.Open();

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            StringBuilder sb = new StringBuilder();
                            while (reader.Read())
                            {
                                sb.AppendFormat("{0},", reader.GetString(0));
                            }

                            users = sb.ToString();
                        }
                    }
                    catch (SqlException e)
                    {
                        m_log.Error(string.Format(" SQL Exception : Find user, {0}, in specified account type, {1}, fail! ", username, rolename), e);
                    }
                    if (users.Length > 0)
                    {
                        users = users.Substring(0, users.Length - 1);
                        return users.Split(',');
                    }

                    // An empty array is returned for no match or a failed query.
                    return new string[0];
                }
            }
        }

        /// <summary>
        /// Add the user to role, if the user is not in the role, then invoke sp_InsertUserInRole store procedure.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="rolename"></param>
        public void AddUserToRole(string username, string rolename)
        {

            // Make sure the provided rolename exists.
            if (!RoleExists(rolename))
                throw new ProviderException("Role name not found.");

            // Single-pair form of AddUsersToRoles: one insert with no transaction.
            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_InsertUserInRole", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlParameter paramUsername = cmd.Parameters.Add("@Username", SqlDbType.NVarChar, 256);
                    paramUsername.Value = username;
                    SqlParameter paramRolename = cmd.Parameters.Add("@Rolename", SqlDbType.NVarChar, 64);
                    paramRolename.Value = rolename;

                    try
                    {
                        conn.Open();
                        // The public IsUserInRole overload opens a second connection for the
                        // check, separate from conn, which is used only for the insert.
                        if (!IsUserInRole(username, rolename))
                        {
                            // The stored procedure runs only when the membership is absent, so
                            // repeating the call for the same pair does not insert it again.
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException e)
                    {
                        m_log.Error(string.Format("SQL Exception : Add user, {0}, in account type : {1}. ", username, rolename), e);
                    }
                }
            }
        }

        /// <summary>
        /// Create role by provide rolename,description,creator guid ,cm guid ,category and group type.
        /// </summary>
        /// <param name="strRolename"></param>
        /// <param name="strDescription"></param>
        /// <param name="strCreatorGuid"></param>
        /// <param name="strCMGuid"></param>
        /// <param name="enCategoryType"></param>
        /// <param name="enGroupType"></param>
        /// <param name="aclMenuList"></param>
        /// <param name="IsDLPComplianceOfficer"></param>
        public void CreateRole(string strRolename, string strDescription, string strCreatorGuid,
                                string strCMGuid, AccountCategoryType enCategoryType, AccountType enGroupType, List<KeyValuePair<string, int>> aclMenuList, int IsDLPComplianceOfficer)
        {
            m_log.InfoFormat(" Create Role Information : role name : {0} , role description : {1}, category : {2}. ",
                                strRolename, strDescription, (int)enCategoryType);
            // Commas are refused because GetAllRoles and the other list methods join names with
            // commas and split them again.
            if (strRolename.Contains(","))
            {
                throw new ArgumentException("Role names cannot contain commas.");
            }

            // Make sure the provided rolename does not already exist.
            if (RoleExists(strRolename))
            {
                throw new ProviderException("Role name already exists.");
            }

            // Only the first menu entry is inspected, because the loop breaks unconditionally
            // after one pass. If its value is 1, permission becomes 1; otherwise, or when the list
            // is empty, it stays 255. For example, [("m1", 1), ("m2", 0)] gives 1, and [("m1", 0),
            // ("m2", 1)] gives 255.
            int permission = 255;
            foreach (KeyValuePair<string, int> keyValuePair in aclMenuList)
            {
                if (keyValuePair.Value == 1)
                {
                    permission = 1;
                }
                break;
            }

            // Local server time, not UTC, is stored as the creation time.
            DateTime now = DateTime.Now;
            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_InsertNewAccountType", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // The role name is stored in tb_Account.[ID], the column every name-based
                    // lookup filters on.
                    cmd.Parameters.Add("@ID", SqlDbType.NVarChar, 64).Value = strRolename;
                    // @Type comes from enGroupType. Only rows whose type is 2 are later seen as
                    // roles by this provider.
                    cmd.Parameters.Add("@Type", SqlDbType.Int).Value = (int)enGroupType;

                    cmd.Parameters.Add("@Category", SqlDbType.Int).Value = (int)enCategoryType;
                    cmd.Parameters.Add("@DisplayName", SqlDbType.NVarChar, 256).Value = strDescription;
                    cmd.Parameters.Add("@CreateTime", SqlDbType.DateTime).Value = now;

                    cmd.Parameters.Add("@CreatorGuid", SqlDbType.Char, 36).Value = strCreatorGuid;
                    cmd.Parameters.Add("@CMGuid", SqlDbType.Char, 36).Value = strCMGuid;
                    cmd.Parameters.Add("@IsDLPComplianceOfficer", SqlDbType.SmallInt).Value = IsDLPComplianceOfficer;
                    cmd.Parameters.Add("@Permission", SqlDbType.SmallInt).Value = permission;

                    try
                    {
                        conn.Open();
                        cmd.ExecuteNonQuery();


                        // The new row is read back by its ID to learn the Guid that tb_Account
                        // assigned to it, which the menu rows need as their key.
                        CALLEDOR_Role role = GetRoleInfoByID(strRolename);
                        if (role == null)
                        {
                            // This ProviderException is not a SqlException, so it escapes the
                            // catch below and reaches the caller, even though the account row has
                            // already been inserted.
                            throw new ProviderException(string.Format("Fail to get role info by ID '{0}'", strRolename));
                        }
                        // Menu rows are written on the same open connection, after the account
                        // insert and outside any transaction.
                        UpdateMenuList(aclMenuList, role.AccountGuid.ToString(), conn);
                    }
                    catch (SqlException e)

                    {
                        // An exception from the insert, the read-back or the menu update is logged
                        // here and not rethrown.
                        m_log.Error(string.Format("SQL Exception : Create account type, {0}, fail!", strRolename), e);
                    }
                }
            }
        }

        /// <summary>
        /// Get a user account type's guid.
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public string GetRoleGuidForUser(string username)
        {

            string strRoleGuid = "";

            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                // A user may have several roles in the view, but only the first row read is used.
                using (SqlCommand cmd = new SqlCommand("SELECT RoleGuid FROM v_UsersInRoles\r\n" +
                                            "WHERE Username = @Username", conn))
                {

                    SqlParameter paramUsername = cmd.Parameters.Add("@Username", SqlDbType.NVarChar, 64);
                    paramUsername.Value = username;

                    try
                    {
                        conn.Open();

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                                strRoleGuid = reader.GetString(0);
                        }
                    }
                    catch (SqlException e)
                    {
                        m_log.Error(string.Format(" SQL Exception : Get account type's guid by user name, {0}, fail! ", username), e);
                    }
                }

            }

            // An empty string means no membership was found or the query failed.
            return strRoleGuid;
        }

        /// <summary>
        /// Remove user from role.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="rolename"></param>
        public void RemoveUserFromRole(string username, string rolename)
        {

            // Make sure the provided rolename exists.
            if (!RoleExists(rolename))
                throw new ProviderException("Role name not found.");

            // Single-pair form of RemoveUsersFromRoles, with no transaction.
            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_RemoveUserFromRole", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlParameter paramUsername = cmd.Parameters.Add("@Username", SqlDbType.NVarChar, 64);
                    paramUsername.Value = username;
                    SqlParameter paramRolename = cmd.Parameters.Add("@Rolename", SqlDbType.NVarChar, 64);
                    paramRolename.Value = rolename;

                    try
                    {
                        conn.Open();
                        // The check uses the public overload on its own connection. An absent
                        // membership is only logged as a warning and no delete runs.
                        if (!IsUserInRole(username, rolename))
                        {
                            m_log.Warn(string.Format(" User, {0}, is not in role, {1},fail!", username, rolename));
                        }
                        else
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException e)
                    {
                        m_log.Error(string.Format(" SQL Exception : Remove user, {0}, from role, {1},fail!", username, rolename), e);
                    }
                }
            }
        }

        /// <summary>
        /// Delete account type by guid.
        /// </summary>
        /// <param name="strRoleGuid"></param>
        /// <returns></returns>
        public bool DeleteRole(string strRoleGuid)
        {
            // Make sure the provided role exists.
            if (!RoleExistsByGuid(strRoleGuid))
            {
                // The missing role is logged and then reported to the caller as a
                // ProviderException, not as a false return value.
                m_log.Info(string.Format("Specified account type, {0},  is not exist in DB! ", strRoleGuid));
                throw new ProviderException("Role does not exist.");
            }

            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_DeleteRole", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.Add("@RoleGuid", SqlDbType.Char, 36).Value = strRoleGuid;

                    try
                    {
                        conn.Open();
                        // The timeout is raised to 300 seconds for this stored procedure only.
                        // Other commands keep the SqlCommand default.
                        cmd.CommandTimeout = 300;
                        cmd.ExecuteNonQuery();

                    }
                    catch (SqlException e)
                    {
                        m_log.Error(string.Format("SQL Exception : Delete account type, {0}, fail! ", strRoleGuid), e);
                        // A failed delete returns false, while a missing role throws, so callers
                        // must handle both outcomes.
                        return false;
                    }
                }

            }

            return true;
        }

        /// <summary>
        ///  Get role info by the reader.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private CALLEDOR_Role GetRoleFromReader(SqlDataReader reader)
        {
            // The reader must be positioned on a row of QUERY_ACCOUNT_TYPE_INFO. Name, Guid and
            // DisplayName are read without a null check, so a NULL in any of them throws here.
            string RolenName = reader.GetString((int)enRoleInfoColumn.RoleName);
            string strRoleGuid = reader.GetString((int)enRoleInfoColumn.RoleGuid);
            string strDescription = reader.GetString((int)enRoleInfoColumn.FullName);

            string strCreatorGuid = "";
            // A NULL CreatorGuid or CMGuid becomes an empty string instead of throwing.
            if (reader.GetValue((int)enRoleInfoColumn.CreatorGuid) != System.DBNull.Value)
                strCreatorGuid = reader.GetString((int)enRoleInfoColumn.CreatorGuid);

            string strCMGuid = "";
            if (reader.GetValue((int)enRoleInfoColumn.CMGuid) != System.DBNull.Value)
                strCMGuid = reader.GetString((int)enRoleInfoColumn.CMGuid);

            // Category is read as a 32-bit int, while the two flags below are read as 16-bit
            // values to match smallint columns.
            int type = reader.GetInt32((int)enRoleInfoColumn.Category);
            int isDLPComplianceOfficer = 0;
            // When AccountPermission is NULL, 255 is used, the same default CreateRole uses for
            // its @Permission value.
            int AccountPermission = 255;
            if (!reader.IsDBNull((int)enRoleInfoColumn.IsDLPComplianceOfficer))
            {
              isDLPComplianceOfficer = reader.GetInt16((int)enRoleInfoColumn.IsDLPComplianceOfficer);
            }
            if (!reader.IsDBNull((int)enRoleInfoColumn.AccountPermission))
            {
              AccountPermission = reader.GetInt16((int)enRoleInfoColumn.AccountPermission);
            }

            // The role type passed in is the constant m_DefaultRoleType, not a column from the
            // row.
            return new CALLEDOR_Role(strRoleGuid, strCreatorGuid, strCMGuid, RolenName, strDescription,
                                m_DefaultRoleType, type, isDLPComplianceOfficer, AccountPermission);
        }

        /// <summary>
        /// Get account type info by guid.
        /// </summary>
        /// <param name="strRoleGuid"></param>
        /// <returns></returns>
        public CALLEDOR_Role GetRoleInfoByGuid(string strRoleGuid)
        {

            CALLEDOR_Role myRole = null;
            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                // Unlike GetRoleInfoByID, this lookup has no Type = 2 filter, so any tb_Account
                // row with this Guid is returned as a role.
                const string get_query_command = QUERY_ACCOUNT_TYPE_INFO +
                      " WHERE Guid = @RoleGuid ";
                using (SqlCommand cmd = new SqlCommand(get_query_command, conn))
                {
                    cmd.Parameters.Add("@RoleGuid", SqlDbType.Char, 36).Value = strRoleGuid;

                    try
                    {
                        conn.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                                myRole = GetRoleFromReader(reader);
                        }
                    }
                    catch (SqlException e)
                    {
                        m_log.Error(string.Format(" SQL Exception : Get account type information by account type guid, {0}, fail!", strRoleGuid), e);
                    }

                }

            }

            // Null when no row matched or the query failed.
            return myRole;
        }


        /// <summary>
        /// Returns the integer in the first column of the stored procedure's first result row for
        /// this role and menu. It returns 0 when there is no row, the value is NULL, or the call
        /// throws SqlException.
        /// </summary>
        public int GetMenuPermissionByGuid(string strRoleGuid, string MenuId)
        {
            int permission=0;

             using (SqlConnection conn = new SqlConnection(m_connectionString))

            {

             using (SqlCommand cmd = new SqlCommand("sp_QueryMenuPermission", conn))

             {
 

                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@accguid", SqlDbType.Char, 36).Value = strRoleGuid;
                    // The menu id is limited to 10 characters by the parameter declaration.
                    cmd.Parameters.Add("@menuid", SqlDbType.NVarChar, 10).Value = MenuId;

                    try
                    {
                        conn.Open();
                        

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                if (!reader.IsDBNull(0))
                                {
                                    // GetInt32 requires the procedure to return an int column
                                    // here. A smallint would throw InvalidCastException, which
                                    // this catch does not handle.
                                    permission = reader.GetInt32(0);
                                }
                            }
                        }
                    }
                    catch (SqlException e)
                    {
                        m_log.Error(string.Format(" SQL Exception : Get account type information by account type guid, {0}, fail!", strRoleGuid), e);
                    }
             }
            }

            return permission;
        }
        /// <summary>
        /// Get account type by id.
        /// </summary>
        /// <param name="strRoleID"></param>
        /// <returns></returns>
        public CALLEDOR_Role GetRoleInfoByID(string strRoleID)
        {

            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                // Filters on both the name and Type = 2, so a non-role account that shares the ID
                // is not returned.
                const string get_query_command = QUERY_ACCOUNT_TYPE_INFO +
                      " WHERE [ID] = @RoleID AND Type = 2";
                using (SqlCommand cmd = new SqlCommand(get_query_command, conn))
                {
                    cmd.Parameters.Add("@RoleID", SqlDbType.NVarChar, 64).Value = strRoleID;

                    CALLEDOR_Role myRole = null;
                    try
                    {
                        conn.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                                myRole = GetRoleFromReader(reader);
                        }
                    }
                    catch (SqlException e)
                    {
                        m_log.Error(string.Format(" SQL Exception : Get account type information by account type id, {0}, fail!", strRoleID), e);
                    }

                    // Null when no role row matched or the query failed. CreateRole depends on
                    // this to detect a failed read-back.
                    return myRole;
                }
            }
        }

        /// <summary>
        /// Update account type info and its menu list.
        /// </summary>
        /// <param name="myRole"></param>
        /// <returns></returns>
        public bool UpdateRoleInfo(CALLEDOR_Role myRole)
        {
            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                // Only DisplayName, ID and the compliance flag are rewritten. AccountPermission,
                // Category and the other columns keep their stored values.
                using (SqlCommand cmd = new SqlCommand("UPDATE tb_Account\r\n" +
                                            "SET DisplayName = @AccountFullName, ID = @AccountTypeID, IsDLPComplianceOfficer = @IsDLPComplianceOfficer\r\n" +
                                            "WHERE Guid = @AccountGuid ", conn))
                {

                    cmd.Parameters.Add("@AccountFullName", SqlDbType.NVarChar, 256).Value = myRole.Description;
                    cmd.Parameters.Add("@AccountTypeID", SqlDbType.NVarChar, 50).Value = myRole.RoleName;
                    cmd.Parameters.Add("@AccountGuid", SqlDbType.NVarChar, 64).Value = myRole.AccountGuid;
                    cmd.Parameters.Add("@IsDLPComplianceOfficer", SqlDbType.SmallInt).Value = myRole.isDLPComplianceOfficer;
                    // The menu list is fetched through the role object with the connection string
                    // before conn is opened, so that lookup uses a separate connection.
                    List<KeyValuePair<string, int>> menuList = myRole.GetAclMenuList(m_connectionString);
                    try
                    {
                        conn.Open();

                        // The account update and the menu rewrite are separate statements with no
                        // transaction. If the menu step throws SqlException, the new name and
                        // description remain saved and false is returned.
                        cmd.ExecuteNonQuery();

                        // Replaces the role's entire set of menu rows with menuList.
                        UpdateMenuList(menuList, myRole.AccountGuid.ToString(), conn);


                    }
                    catch (SqlException e)
                    {
                        m_log.Error(string.Format(" SQL Exception : Update account type, {0}, information fail! ", myRole.RoleName), e);

                        return false;
                    }
                }
            }

            return true;
        }



        /// <summary>
        /// Requires conn to be open already. The caller owns it and this method never closes it.
        /// First deletes every menu row for the account, then inserts one row per list entry.
        /// </summary>
        private void UpdateMenuList(List<KeyValuePair<string, int>> menuList, string strAccountGuid, SqlConnection conn)
        {
            using (SqlCommand cmdDelete = new SqlCommand("DELETE FROM tb_AccountMenuRelation\r\n" +
                                                        "WHERE accguid = @AccountTypeID ", conn))
            {
                cmdDelete.Parameters.Add("@AccountTypeID", SqlDbType.Char, 36).Value = strAccountGuid;
                // The delete runs even when menuList is null or empty, so such a list leaves the
                // account with no menu rows at all.
                cmdDelete.ExecuteNonQuery();
                if (menuList != null && menuList.Count > 0)
                {
                    using (SqlDataAdapter adapter = new SqlDataAdapter())
                    {
                        using (DataTable tbUserMenus = new DataTable())
                        {
                            using (SqlCommand cmd = new SqlCommand("SELECT * FROM tb_AccountMenuRelation WHERE accguid = @AccountTypeID ", conn))
                            {

                                cmd.Parameters.Add("@AccountTypeID", SqlDbType.Char, 36).Value = strAccountGuid;
                                adapter.SelectCommand = cmd;
                                // The rows for this account were just deleted, so the fill returns
                                // no rows. It is used only to give the DataTable the table's
                                // column schema for NewRow.
                                adapter.Fill(tbUserMenus);

                                foreach (KeyValuePair<string, int> keyValuePair in menuList)
                                {
                                    DataRow dataRow = tbUserMenus.NewRow();
                                    dataRow["accguid"] = strAccountGuid;
                                    dataRow["menuid"] = keyValuePair.Key;
                                    // Each key becomes the menuid and each value becomes the
                                    // permission. A list [("m1", 1), ("m2", 0)] yields two rows
                                    // for this account.
                                    dataRow["permission"] = keyValuePair.Value;
                                    tbUserMenus.Rows.Add(dataRow);
                                }

                                // SqlCommandBuilder generates the INSERT from the adapter's
                                // SELECT, and Update sends one INSERT for each added row.
                                using (SqlCommandBuilder sqlCmdBuilder = new SqlCommandBuilder(adapter))
                                {
                                    adapter.Update(tbUserMenus);
                                    tbUserMenus.AcceptChanges();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get all account type information and to be ordered by account type name.
        /// </summary>
        /// <param name="bAsc"></param>
        /// <returns></returns>
        public List<CALLEDOR_Role> GetAllRolesInfoOrderByRoleName(bool bAsc)
        {

            // Only the fixed words ASC or DESC can reach the SQL text, because the direction comes
            // from a boolean.
            string orderby = bAsc ? "ASC" : "DESC";

            string get_query_command = QUERY_ACCOUNT_TYPE_INFO +
                           " WHERE Type = 2 " +
                           " ORDER BY [ID] " + orderby;

            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand cmd = new SqlCommand(get_query_command, conn))
                {
                    // The list is created before the query, so a SqlException partway through
                    // returns whatever rows were read before it.
                    List<CALLEDOR_Role> roles = new List<CALLEDOR_Role>();
                    try
                    {
                        conn.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Each row is mapped by column ordinal, so QUERY_ACCOUNT_TYPE_INFO
                                // and enRoleInfoColumn must stay aligned for this loop to work.
                                CALLEDOR_Role role = GetRoleFromReader(reader);
                                roles.Add(role);
                            }
                        }
                    }
                    catch (SqlException e)
                    {
                        m_log.Error("SQL Exception : Get all account information order by name fail! ", e);
                    }

                    return roles;
                }
            }
        }

        /// <summary>
        /// Get all account type info and to be ordered by account type description.
        /// </summary>
        /// <param name="bAsc"></param>
        /// <returns></returns>
        public List<CALLEDOR_Role> GetAllRolesInfoOrderByDescription(bool bAsc)
        {

            // Same as the role-name ordering, but sorted on DisplayName, the column mapped to the
            // role's description.
            string orderby = bAsc ? "ASC" : "DESC";

            string get_query_command = QUERY_ACCOUNT_TYPE_INFO +
                                   " WHERE Type = 2 " +
                                   " ORDER BY DisplayName " + orderby;

            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand cmd = new SqlCommand(get_query_command, conn))
                {
                    // On SqlException the rows read so far are returned, or an empty list if none
                    // were read.
                    List<CALLEDOR_Role> roles = new List<CALLEDOR_Role>();
                    try
                    {
                        conn.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                CALLEDOR_Role role = GetRoleFromReader(reader);
                                roles.Add(role);
                            }
                        }
                    }
                    catch (SqlException e)
                    {
                        m_log.Error(" SQL Exception : Get all account information order by description fail! ", e);
                    }

                    return roles;
                }
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Init log4net
        /// </summary>
        private void InitLog4net()
        {
            // Loads the log4net XML configuration from the file path given by
            // MemberShipProviderUtility. XmlConfigurator.Configure applies it to log4net for the
            // whole process.
            XmlConfigurator.Configure(new System.IO.FileInfo(MemberShipProviderUtility.GetLoggerLocation()));
        }

        /// <summary>
        /// Membership check on the given connection (opened here when closed) and transaction.
        /// </summary>
        private bool IsUserInRole(string username, string rolename, SqlConnection conn, SqlTransaction tran)
        {
            // The caller's transaction, which may be null, is attached so the check can run inside
            // AddUsersToRoles or RemoveUsersFromRoles while their transaction is pending.
            using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM v_UsersInRoles \r\n" +
                                        "WHERE Username = @Username AND Rolename = @Rolename", conn, tran))
            {
                cmd.Parameters.Add("@Username", SqlDbType.NVarChar, 64).Value = username;
                cmd.Parameters.Add("@Rolename", SqlDbType.NVarChar, 64).Value = rolename;
                try
                {
                    // The connection is opened only when needed and is left open. Closing it is up
                    // to the caller's using block, because the caller may go on to run other
                    // commands on it.
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    // Any count above zero means the membership exists. Duplicates in the view
                    // still give true.
                    return (int)cmd.ExecuteScalar() > 0;
                }
                catch (SqlException e)
                {
                    m_log.Error(string.Format("SQL Exception : Is user, {0}, in specified account type : {1}. ", username, rolename), e);
                    // A failed check reads as "not a member". In AddUsersToRoles that leads to an
                    // insert attempt, and in RemoveUsersFromRoles to a skipped pair.
                    return false;
                }
            }
        }

        #endregion
    }
}
