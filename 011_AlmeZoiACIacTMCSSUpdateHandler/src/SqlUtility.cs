/*
 * Wraps one SqlConnection, built from the SDK connection string service, and opens and closes it
 * around each command, query or bulk copy. Because the same connection object is reused, calls on
 * one instance must run one after another; PatternController creates one instance per commit or
 * rule deletion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using log4net;

namespace AlmeZo.iAC.IacTMCSSUpdateHandler {
    public class SqlUtility {
        private readonly ILog log = LogManager.GetLogger(typeof(PatternController));

        public SqlConnection sqlConn {
            get; set;
        }

        public SqlUtility() {
            this.sqlConn = this.GetConnection();
        }

        private SqlConnection GetConnection() {
            string sqlConnectionString = ConnectionStringService.GetConnectionString();
            return new SqlConnection(sqlConnectionString);
        }

        /// <summary>
        /// Returns ExecuteNonQuery's affected-row count. A cmdTimeout of 0 leaves SqlCommand's
        /// default timeout in place rather than meaning no limit, and parameters are added by name
        /// with types inferred from their values.
        /// </summary>
        public int ExecuteNonQuerySqlCommand(string statement, Dictionary<string, object> cmdParameters, int cmdTimeout, bool isStoredProc) {
            int effectRowCount = 0;

            sqlConn.Open();
            using (SqlCommand cmd = new SqlCommand(statement, sqlConn)) {
                if (isStoredProc)
                    cmd.CommandType = CommandType.StoredProcedure;

                if (cmdTimeout != 0)
                    cmd.CommandTimeout = cmdTimeout;

                if (cmdParameters != null) {
                    foreach (var cmdParameter in cmdParameters)
                        cmd.Parameters.AddWithValue(cmdParameter.Key, cmdParameter.Value);
                }

                effectRowCount = cmd.ExecuteNonQuery();
            }
            sqlConn.Close();

            return effectRowCount;
        }

        /// <summary>
        /// Returns an empty table with no columns when the reader has no rows, so callers that
        /// index Rows[0] get an exception in that case.
        /// </summary>
        public System.Data.DataTable GetDataTable(string statement, Dictionary<string, object> cmdParameters, int cmdTimeout, bool isStoredProc) {
            System.Data.DataTable dataTable = new System.Data.DataTable();

            sqlConn.Open();            
           using(SqlCommand cmd = new SqlCommand(statement, sqlConn)) {

                if (isStoredProc)
                    cmd.CommandType = CommandType.StoredProcedure;

                SqlDataReader rdr;
                if (cmdTimeout != 0)
                    cmd.CommandTimeout = cmdTimeout;

                if (cmdParameters != null) {
                    foreach (var cmdParameter in cmdParameters)
                        cmd.Parameters.AddWithValue(cmdParameter.Key, cmdParameter.Value);
                }
                
                rdr = cmd.ExecuteReader();

                if (rdr.HasRows)
                    dataTable.Load(rdr);

            }
            sqlConn.Close();

            return dataTable;
        }


        /// <summary>
        /// Maps each source column to a destination column of the same name, so every DataTable
        /// column must exist in the target table. Any exception is logged and reported as false
        /// instead of thrown, and the connection is closed either way.
        /// </summary>
        public bool BulkInsert(string tableName, System.Data.DataTable inputDataTable) {
            bool ret = true;

            sqlConn.Open();
            try {
                SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlConn) {
                    DestinationTableName = tableName
                };

                foreach (DataColumn col in inputDataTable.Columns) {
                    bulkCopy.ColumnMappings.Add(col.ColumnName, col.ColumnName);
                }

                bulkCopy.WriteToServer(inputDataTable);
                bulkCopy.Close();
            } catch(Exception ex) {
                log.Debug($"BulkInsert failed. Exception: {ex.Message}");
                ret = false;
            }
            sqlConn.Close();
            return ret;
        }
    }
}
