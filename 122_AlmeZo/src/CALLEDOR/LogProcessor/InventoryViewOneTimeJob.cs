/*
 * Runs the sp_Inventory_Cleanup stored procedure once over a pooled SQL connection.
 * SetConnectionPool must be called first, because CleanInventoryViewSetting reads the static pool
 * directly.
 */
using System;
using System.Data.SqlClient;
using log4net;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    class InventoryViewOneTimeJob
    {
        static private IConnectionPool m_dbConnPool = null;        
        private static log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(InventoryViewOneTimeJob));

        public static void SetConnectionPool(TmConnectionPool connPool)
        {
            m_dbConnPool = connPool;
            m_log.Info("InventoryViewOneTimeJob: Set connection pool.");
        }
        public static void CleanInventoryViewSetting()
        {
            // The using block disposes the pooled connection whether the call succeeds or throws.
            using (IAutoConn connection = m_dbConnPool.GetConnection())
            {
                try
                {
                    m_log.InfoFormat("Start to clean InventoryView Setting.");
                    SqlCommand cmd = new SqlCommand("sp_Inventory_Cleanup", connection.SqlConn);
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandTimeout = 30;

                    // Bound as the procedure's return value, so after ExecuteNonQuery it holds the
                    // RETURN code; the initial 0 is overwritten.
                    SqlParameter pResult = cmd.Parameters.Add("@result", System.Data.SqlDbType.Int);
                    pResult.Value = 0;
                    pResult.Direction = System.Data.ParameterDirection.ReturnValue;

                    cmd.ExecuteNonQuery();
                    

                    // A non-zero return is logged at info level, and the method still returns
                    // normally.
                    if ((int)pResult.Value != 0)
                    {
                        m_log.InfoFormat("CleanInventoryViewSetting: Try to clean inventory's setting from tb_systemconfiguration fail.");
                    }

                }
                catch (SqlException e)
                {
                    m_log.ErrorFormat("CleanInventoryViewSetting: SQL Exception from sp_Inventory_CacheBuildup(realtimeCache): {0}", e.Message );
                    // Both catch blocks log the message and rethrow, so failures still reach the
                    // caller.
                    throw e;
                }
                catch (Exception e)
                {
                    m_log.ErrorFormat("CleanInventoryViewSetting: Exception: {0}", e.Message);
                    throw e;
                }
            }
        }
    }
}
