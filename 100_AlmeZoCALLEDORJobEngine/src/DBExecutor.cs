/*
 * Runs one stored procedure on a pooled connection and reports success as a bool. The call starts
 * with BeginExecuteNonQuery and is waited on at once with EndExecuteNonQuery, so it blocks like a
 * synchronous call, using the given timeout in seconds. Elapsed time is logged in truncated whole
 * seconds, so 2.7 s shows as 2 sec. Any exception is logged as a warning, the connection is closed
 * and false is returned.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.JobEngine
{
    class DBExecutor
    {
        public bool Invoke(string storedProcedure, IConnectionPool connPool, int iCmdTimeout)
        {
            using (IAutoConn autoConn = connPool.GetConnection())
            {
                SqlDataReader sqlDataReader = null;
                try
                {
                    if (storedProcedure == null || connPool == null)
                    {
                        throw new ArgumentNullException();
                    }

                    SqlCommand sqlCommand = new SqlCommand(storedProcedure, autoConn.SqlConn);

                    sqlCommand.CommandType = CommandType.StoredProcedure;


                    sqlCommand.CommandTimeout = iCmdTimeout;

                    DateTime startTime = DateTime.Now;
                    sqlCommand.EndExecuteNonQuery(sqlCommand.BeginExecuteNonQuery());

                    TimeSpan spanTime = DateTime.Now - startTime;
                    Logger.Instance.Info("[JobEngine]: <--[" + storedProcedure + "][TimeSpan=" + (int)spanTime.TotalSeconds + " sec]");
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Instance.Warn("Unable to execute  " + storedProcedure, e);
                    autoConn.SqlConn.Close();
                }
                finally
                {
                    if (sqlDataReader != null)
                    {
                        sqlDataReader.Close();
                    }
                }
            }
            

            return false;
        }
    }
}
