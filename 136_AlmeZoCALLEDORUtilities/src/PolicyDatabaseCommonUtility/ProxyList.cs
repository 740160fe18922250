/*
 * Reads and writes proxy server records through stored procedures, opening a fresh connection for
 * each call. Writers encrypt a password before sending it. Readers fill a DataTable and then,
 * depending on a caller flag, either decrypt each stored password or replace it with a mask.
 * AddProxy is the only writer that checks the procedure's return code. Every method logs and
 * rethrows a SqlException except GetSCOProxy, which logs it and returns whatever rows were filled.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility
{
  public class ProxyList
    {
        private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof(ProxyList));
        /// <summary>
        /// This one instance is shared by every static method. Writers store the output of
        /// NewEncryptStr, and readers pass stored values back through NewDecryptStr.
        /// </summary>
        private static EncryptDecrypt m_endecrypter = new EncryptDecrypt();
        /// <summary>
        /// Returns 0 on success. A nonzero procedure result raises
        /// PolicyDatabaseCommonUtilityException carrying that result as its code.
        /// </summary>
        public static int AddProxy(string connStr, string displayName, string protocol, string serverName, int port, string userID, string password, string createdUserID)
        {
            SqlConnection sqlConn = new SqlConnection(connStr);
            // Disposing the connection at the end of this block closes it on every path, including
            // exceptions thrown after Open.
            using (sqlConn)
            {
                try
                {
                    using (SqlCommand sqlCommand = new SqlCommand("sp_Policy_AddProxy", sqlConn))
                    {
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        sqlCommand.Parameters.Add("@DisplayName", SqlDbType.NVarChar, 256).Value = displayName;
                        sqlCommand.Parameters.Add("@Protocol", SqlDbType.VarChar, 12).Value = protocol;
                        sqlCommand.Parameters.Add("@ServerName", SqlDbType.VarChar, 2048).Value = serverName;
                        sqlCommand.Parameters.Add("@Port", SqlDbType.Int).Value = port;
                        // Credentials are stored only as a pair. If either userID or password is
                        // null or empty, both are sent as empty strings, so a lone user name is
                        // dropped.
                        if (!String.IsNullOrEmpty(userID) && !String.IsNullOrEmpty(password))
                        {
                            sqlCommand.Parameters.Add("@UserID", SqlDbType.VarChar, 256).Value = userID;
                            // Only the encrypted form of the password reaches the database.
                            sqlCommand.Parameters.Add("@Password", SqlDbType.VarChar, 256).Value = m_endecrypter.NewEncryptStr(password);
                        }
                        else
                        {
                            sqlCommand.Parameters.Add("@UserID", SqlDbType.VarChar, 256).Value = string.Empty;
                            sqlCommand.Parameters.Add("@Password", SqlDbType.VarChar, 256).Value = string.Empty;
                        }
                        sqlCommand.Parameters.Add("@CreatedUserID", SqlDbType.VarChar, 256).Value = createdUserID;
                        SqlParameter ret_param = sqlCommand.Parameters.Add("@result", SqlDbType.Int);
                        ret_param.Value = -1;
                        // The procedure's RETURN value is written into this parameter when
                        // ExecuteNonQuery completes. The initial -1 is overwritten then.
                        ret_param.Direction = ParameterDirection.ReturnValue;

                        sqlConn.Open();
                        sqlCommand.ExecuteNonQuery();
                        // This exception is not a SqlException, so the catch below does not log it
                        // and it reaches the caller directly.
                        if ((int)ret_param.Value != 0)
                        {
                            throw new PolicyDatabaseCommonUtilityException(
                                string.Format(
                                    "{0}: sp_Policy_AddProxy 'Invalid parameter' failure. Error code: {1}",
                                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                                    ret_param.Value),
                                (int)ret_param.Value);
                        }
                    }
                    return 0;
                }
                catch (SqlException e)
                {
                    m_logger.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);

                    // The exception is logged here and then passed on to the caller.
                    throw e;
                }
            }
        }
        
        /// <summary>
        /// Lists external proxies. Passwords are decrypted only when isWithPassword is exactly 1;
        /// any other value, such as 0 or 2, masks them.
        /// </summary>
        public static DataTable GetSCOProxy(string connStr, int isWithPassword)
        {
            DataTable ret = new DataTable("SCOProxyList");
            SqlConnection sqlConn = new SqlConnection(connStr);
            using (sqlConn)
            {
                try
                {
                    using (SqlCommand sqlCommand = new SqlCommand("sp_GetExternalProxyInfo", sqlConn))
                    {
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        sqlConn.Open();
                        using (SqlDataAdapter sda = new SqlDataAdapter(sqlCommand))
                        {
                            // Fill needs no explicit Open, but the connection is already open
                            // here, so the adapter leaves it open and the using block closes it.
                            sda.Fill(ret);
                            if (isWithPassword == 1)
                            {
                                foreach (DataRow row in ret.Rows)
                                {
                                    // A DBNull column converts to an empty string through
                                    // ToString, so null and empty passwords are both skipped.
                                    string encryptedpwd = row["Password"].ToString();
                                    if (!string.IsNullOrEmpty(encryptedpwd))
                                    {
                                        row["Password"] = m_endecrypter.NewDecryptStr(encryptedpwd);
                                    }
                                }
                            }
                            else
                            {
                                foreach (DataRow row in ret.Rows)
                                {
                                    if (!string.IsNullOrEmpty(row["Password"].ToString()))
                                    {
                                        // A non-empty password is replaced with a fixed
                                        // five-asterisk mask, which hides the real value and its
                                        // length. Empty passwords stay empty, so callers can still
                                        // tell whether a password exists.
                                        row["Password"] = "*****";
                                    }
                                }
                            }
                        }
                    }
                }
                catch (SqlException e)
                {
                    // Unlike the other methods, this one does not rethrow. The caller receives an
                    // empty or partly filled table and no error.
                    m_logger.ErrorFormat("[{0}]: Sql exception: {1}", System.Reflection.MethodBase.GetCurrentMethod(), e.Message);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the proxies created by userID. A true isWithPassword returns plaintext
        /// passwords; false returns masked ones.
        /// </summary>
        public static DataTable GetProxyList(string connStr, string userID, bool isWithPassword)
        {
            DataTable ret = new DataTable("ProxyList");
            SqlConnection sqlConn = new SqlConnection(connStr);
            using (sqlConn)
            {
                try
                {
                    using (SqlCommand sqlCommand = new SqlCommand("sp_Policy_GetProxyList", sqlConn))
                    {
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        sqlCommand.Parameters.Add("@CreatedUserID", SqlDbType.VarChar, 256).Value = userID;
                        sqlConn.Open();
                        using (SqlDataAdapter sda = new SqlDataAdapter(sqlCommand))
                        {
                            sda.Fill(ret);
                        }
                        // The post-processing runs after the adapter is disposed, because it only
                        // touches the rows already in memory.
                        if (isWithPassword)
                        {
                            foreach (DataRow row in ret.Rows)
                            {
                                string encryptedpwd = row["Password"].ToString();
                                if (!string.IsNullOrEmpty(encryptedpwd))
                                {
                                    // The decrypted plaintext replaces the stored value in the
                                    // returned row. The database itself is not changed.
                                    row["Password"] = m_endecrypter.NewDecryptStr(encryptedpwd);
                                }
                            }
                        }
                        else
                        {
                            foreach (DataRow row in ret.Rows)
                            {
                                if (!string.IsNullOrEmpty(row["Password"].ToString()))
                                {
                                    // With no passwords set, the table comes back exactly as the
                                    // procedure returned it.
                                    row["Password"] = "*****";
                                }
                            }
                        }
                    }
                }
                catch (SqlException e)
                {
                    m_logger.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);

                    throw e;
                }
            }
            return ret;
        }

        /// <summary>
        /// Looks up a single proxy by its ID, which is sent as VarChar(36). If nothing matches, an
        /// empty table is returned rather than null.
        /// </summary>
        public static DataTable GetProxy(string connStr, string proxyID, bool isWithPassword)
        {
            DataTable ret = new DataTable("Proxy");
            SqlConnection sqlConn = new SqlConnection(connStr);
            using (sqlConn)
            {
                try
                {
                    using (SqlCommand sqlCommand = new SqlCommand("sp_Policy_GetProxy", sqlConn))
                    {
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        sqlCommand.Parameters.Add("@ProxyID", SqlDbType.VarChar, 36).Value = proxyID;
                        sqlConn.Open();
                        using (SqlDataAdapter sda = new SqlDataAdapter(sqlCommand))
                        {
                            sda.Fill(ret);
                            // The rows are decrypted or masked the same way as in GetProxyList.
                            if (isWithPassword)
                            {
                                foreach (DataRow row in ret.Rows)
                                {
                                    string encryptedpwd = row["Password"].ToString();
                                    if (!string.IsNullOrEmpty(encryptedpwd))
                                    {
                                        row["Password"] = m_endecrypter.NewDecryptStr(encryptedpwd);
                                    }
                                }
                            }
                            else
                            {
                                foreach (DataRow row in ret.Rows)
                                {
                                    if (!string.IsNullOrEmpty(row["Password"].ToString()))
                                    {
                                        row["Password"] = "*****";
                                    }
                                }
                            }
                        }
                    }
                }
                catch (SqlException e)
                {
                    m_logger.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);

                    throw e;
                }
            }
            return ret;
        }
		
        /// <summary>
        /// Returns null when the procedure yields no rows, and otherwise returns the filled table
        /// with passwords decrypted or masked. Callers must therefore check for null.
        /// </summary>
        public static DataTable GetInternalProxyByServerID(string connStr, string serverID, bool isWithPassword)
        {
            DataTable dataTable = new DataTable();
            SqlConnection sqlConn = new SqlConnection(connStr);
            using (sqlConn)
            {
                try
                {
                    using (SqlCommand sqlCommand = new SqlCommand("sp_GetInternalProxyInfo", sqlConn))
                    {
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        sqlCommand.Parameters.Add("@serverID", SqlDbType.VarChar, 36).Value = serverID;
                        sqlConn.Open();
                        using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand))
                        {
                            sqlDataAdapter.Fill(dataTable);
                        }
                        // A zero count covers both an unknown serverID and an empty result. The
                        // early return still disposes the command and the connection.
                        if (dataTable.Rows.Count <= 0)
                        {
                            return null;
                        }
                        // This debug line is written only when at least one row was found.
                        m_logger.DebugFormat("{0}: Get internal proxy info from DB", System.Reflection.MethodBase.GetCurrentMethod().Name);
                        if (isWithPassword)
                        {
                            foreach (DataRow row in dataTable.Rows)
                            {
                                string encryptedpwd = row["Password"].ToString();
                                if (!string.IsNullOrEmpty(encryptedpwd))
                                {
                                    row["Password"] = m_endecrypter.NewDecryptStr(encryptedpwd);
                                }
                            }
                        }
                        else
                        {
                            foreach (DataRow row in dataTable.Rows)
                            {
                                if (!string.IsNullOrEmpty(row["Password"].ToString()))
                                {
                                    row["Password"] = "*****";
                                }
                            }
                        }                        
                    }
                }
                catch (SqlException e)
                {
                    m_logger.ErrorFormat("{0}: DB Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
                    throw e;
                }
                catch (Exception e)
                {
                    m_logger.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
                    throw e;
                }
            }
            return dataTable;
        }
        public static int UpdateProxy(string connStr, string proxyID, string protocol, string serverName, int port, string userID, string password, short isPasswordChanged)
        {
            SqlConnection sqlConn = new SqlConnection(connStr);
            using (sqlConn)
            {
                try
                {
                    using (SqlCommand sqlCommand = new SqlCommand("sp_Policy_UpdateProxy", sqlConn))
                    {
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        sqlCommand.Parameters.Add("@ProxyID", SqlDbType.VarChar, 36).Value = proxyID;
                        sqlCommand.Parameters.Add("@Protocol", SqlDbType.VarChar, 12).Value = protocol;
                        sqlCommand.Parameters.Add("@ServerName", SqlDbType.VarChar, 2048).Value = serverName;
                        sqlCommand.Parameters.Add("@Port", SqlDbType.Int).Value = port;
                        sqlCommand.Parameters.Add("@UserID", SqlDbType.VarChar, 256).Value = userID;
                        // The password is encrypted only when isPasswordChanged is 1 and the
                        // password is non-empty. For example, with isPasswordChanged 0 and the
                        // password "*****", the mask is sent as given alongside the flag.
                        if ((isPasswordChanged == 1) && !String.IsNullOrEmpty(password))
                        {
                            password = m_endecrypter.NewEncryptStr(password);
                        }
                        sqlCommand.Parameters.Add("@Password", SqlDbType.VarChar, 256).Value = password;
                        // The short flag is sent to the procedure widened to Int.
                        sqlCommand.Parameters.Add("@isPasswordChanged", SqlDbType.Int).Value = isPasswordChanged;
                        SqlParameter ret_param = sqlCommand.Parameters.Add("@result", SqlDbType.Int);
                        ret_param.Value = -1;
                        ret_param.Direction = ParameterDirection.ReturnValue;

                        sqlConn.Open();
                        sqlCommand.ExecuteNonQuery();
                    }
                    // Reaching this line means only that the procedure call did not throw.
                    return 0;
                }
                catch (SqlException e)
                {
                    m_logger.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);

                    throw e;
                }
            }
        }

        /// <summary>
        /// The ID goes to sp_Policy_DeleteProxy, and 0 is returned unless a SqlException is thrown.
        /// The procedure's return code is not inspected, so deleting an ID that does not exist
        /// still returns 0.
        /// </summary>
        public static int DeleteProxy(string connStr, string proxyID)
        {
            SqlConnection sqlConn = new SqlConnection(connStr);
            using (sqlConn)
            {
                try
                {
                    using (SqlCommand sqlCommand = new SqlCommand("sp_Policy_DeleteProxy", sqlConn))
                    {
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        sqlCommand.Parameters.Add("@ProxyID", SqlDbType.VarChar, 36).Value = proxyID;
                        SqlParameter ret_param = sqlCommand.Parameters.Add("@result", SqlDbType.Int);
                        ret_param.Value = -1;
                        ret_param.Direction = ParameterDirection.ReturnValue;

                        sqlConn.Open();
                        sqlCommand.ExecuteNonQuery();
                    }
                    // A result of 0 does not confirm that a row was removed.
                    return 0;
                }
                catch (SqlException e)
                {
                    m_logger.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);

                    throw e;
                }
            }
        }
    }

}
