/*
 * Calls the stored procedure sp_CmdProcessorNet_CleanAllJobs once against the given connection
 * string; CmdProcessorMain does this at startup before any job is created. Failures of any kind
 * are logged and swallowed, so startup goes on even when the database is unreachable.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using log4net;

namespace AlmeZo.CALLEDOR.CmdProcessor.NET
{
    class CmdProcessorDatabaseUtility
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CmdProcessorMain));

        private readonly string _dbConnString;

        public CmdProcessorDatabaseUtility(string dbConnString)
        {
            _dbConnString = dbConnString;
        }

        public void ResetDatabase()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_dbConnString))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_CmdProcessorNet_CleanAllJobs", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;              
                        // Bounds the procedure's run time only; opening the connection is bounded
                        // by ConnectTimeout in the connection string.
                        cmd.CommandTimeout = 30; // 30 seconds
                        conn.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                _logger.ErrorFormat("cleanDatabase: SQL Exception from sp_CmdProcNet_CleanAllJobs: {0}", sqlEx.ToString());
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("cleanDatabase: Exception: {0}", ex.ToString());
            }
        }
    }
}
