/*
 * Registers an entity by running the sp_RegisterEntity stored procedure on a new connection for
 * each call and then checking the procedure's return code. A nonzero code raises
 * PolicyDatabaseWrapperException carrying that code, and SQL errors are logged and rethrown, so
 * the method returns 0 only when the procedure reports success.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Web;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper
{
    public static class Entity
    {
        public static int Register(String connStr,
                                    String entityID,
                                    String displayName,
                                    String parentID,
                                    String productID,
                                    String productVersion,
                                    String ipAddressList)
        {
            try
            {
                using (SqlConnection dbConn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_RegisterEntity", dbConn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@Guid", SqlDbType.VarChar, 36).Value = entityID;
                        cmd.Parameters.Add("@DisplayName", SqlDbType.NVarChar, 256).Value = displayName;
                        cmd.Parameters.Add("@ParentGuid", SqlDbType.VarChar, 36).Value = parentID;
                        // Runs before any database work and outside the SqlException handler, so a
                        // non-numeric productID throws FormatException without being logged.
                        cmd.Parameters.Add("@ProductType", SqlDbType.Int).Value = Int32.Parse(productID);
                        cmd.Parameters.Add("@ProductVersion", SqlDbType.VarChar, 19).Value = productVersion;
                        cmd.Parameters.Add("@IPAddressList", SqlDbType.VarChar, 1024).Value = ipAddressList;
                        // ReturnValue direction receives the procedure's RETURN status after
                        // execution, replacing the preset -1; for example a return of 5 yields an
                        // exception with code 5.
                        SqlParameter result = cmd.Parameters.Add("@result", SqlDbType.Int);
                        result.Value = -1;
                        result.Direction = ParameterDirection.ReturnValue;
                        // Opened inside the using blocks, so the connection is closed on every
                        // exit, including when ExecuteNonQuery or the return-code check throws.
                        dbConn.Open();
                        cmd.ExecuteNonQuery();
                        if ((int)result.Value != 0)
                            throw new PolicyDatabaseWrapperException(
                                string.Format("{0}: sp_Policy_AddServer 'Invalid parameter' failure. Error code: {1}", MethodBase.GetCurrentMethod().Name, result.Value),
                                (int)result.Value);
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is caught here, so the PolicyDatabaseWrapperException raised
                // above passes to the caller without being logged.
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, e.Message);
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
            return 0;
        }
        /// <summary>
        /// One static logger is shared by every call to Register.
        /// </summary>
        static readonly ILog m_logger = LogManager.GetLogger(typeof(Entity));
    }
}
