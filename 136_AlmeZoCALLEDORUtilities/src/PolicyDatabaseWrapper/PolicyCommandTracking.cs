/*
 * Records the outcome of one command item on a target server by calling the
 * sp_Policy_UpdateCommandTracking stored procedure over a connection it opens and disposes itself.
 * The errCode string of the server result becomes a success flag, an error code and an error
 * message. A non-zero return status from the procedure is raised as a
 * PolicyDatabaseWrapperException.
 */
using log4net;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility;

namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper
{
    public static class PolicyCommandTracking
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(PolicyCommandTracking));

        public static void UpdateCommandTracking(string connStr, string targetServer, string policyType, ProductServerResult serverResult, string cmdID, string cmditemid)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_Policy_UpdateCommandTracking", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@TargetServer", SqlDbType.Char, 36).Value = targetServer;
                        cmd.Parameters.Add("@PolicyType", SqlDbType.Char, 32).Value = policyType;
                        cmd.Parameters.Add("@cmdid", SqlDbType.Char, 36).Value = cmdID;
                        cmd.Parameters.Add("@cmditemid", SqlDbType.Char, 36).Value = cmditemid;

                        // errCode must parse as an int. Otherwise int.Parse throws FormatException
                        // here, before the connection opens, and it leaves unlogged because the
                        // catch below handles only SqlException. "0" gives isSuccess 1, and any
                        // other value, such as "404", gives 0.
                        cmd.Parameters.Add("@isSuccess", SqlDbType.Int).Value = int.Parse(serverResult.errCode) == 0 ? 1 : 0;
                        cmd.Parameters.Add("@errCode", SqlDbType.Int).Value = int.Parse(serverResult.errCode);
                        // The real message is stored only for errCode 500 with non-empty text, so
                        // errCode 404 with a message still stores "No Message".
                        if (int.Parse(serverResult.errCode) == 500 && !string.IsNullOrEmpty(serverResult.message))
                        {
                            cmd.Parameters.Add("@errMsg", SqlDbType.NVarChar, -1).Value = serverResult.message;
                        }
                        else
                        {
                            cmd.Parameters.Add("@errMsg", SqlDbType.NVarChar, -1).Value = "No Message";
                        }

                        SqlParameter param = cmd.Parameters.Add("@result", SqlDbType.Int);
                        param.Value = -1;
                        // A ReturnValue parameter receives the procedure's RETURN status after
                        // execution, so the -1 is overwritten.
                        param.Direction = ParameterDirection.ReturnValue;

                        conn.Open();
                        using (SqlDataAdapter adp = new SqlDataAdapter(cmd))
                        {
                            using (DataTable dt = new DataTable())
                            {
                                adp.Fill(dt);
                                // Fill runs the procedure and reads its results, after which the
                                // return status is readable. Any non-zero status is thrown with
                                // that status as the error code, and since it is not a
                                // SqlException it bypasses the logging catch.
                                if ((int)param.Value != 0)
                                {
                                    PolicyDatabaseWrapperException ex = new PolicyDatabaseWrapperException(string.Format("{0}: sp_Policy_UpdateCommandTracking 'Invalid parameter' failure. Error code: {1}", MethodBase.GetCurrentMethod().Name, param.Value), (int)param.Value);
                                    throw ex;
                                }
                            }
                        }
                    }
                }
            }
            catch (SqlException sqlex)
            {
                m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, sqlex.Message);
                // Only the message text is logged; the bare throw keeps the original stack for the
                // caller.
                throw;
            }
        }
    }
}
