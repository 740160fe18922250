// Written from its callers (the 17 DAOs of 125): the base of every DAO. One connection to the
// console database (the SDK's connection string) per DAO, so that a #temp table created by
// CreateTempTable is seen by the BulkInsert and the procedure that follow; closed by Dispose.
// Parameters come as a Queue of object[] { name, SqlDbType, value }.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using Core.Common.CommonDefinition.Error;
using log4net;

namespace Core.Utility.BaseUtil.SqlDao
{
    public abstract class MSSqlDao : IDisposable
    {
        private readonly ILog m_daoLog = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private SqlConnection m_connection;
        protected const string VAR_INT = "INT";
        protected const string VAR_BIGINT = "BIGINT";
        protected const string VAR_BIT = "BIT";

        protected SqlConnection Connection
        {
            get
            {
                if (m_connection == null)
                {
                    m_connection = new SqlConnection(ConnectionStringService.GetConnectionString());
                }
                if (m_connection.State != ConnectionState.Open)
                {
                    m_connection.Open();
                }
                return m_connection;
            }
        }

        private SqlCommand CreateCommand(string text, bool isStoredProcedure, Queue parms)
        {
            SqlCommand cmd = new SqlCommand(text, Connection) { CommandType = isStoredProcedure ? CommandType.StoredProcedure : CommandType.Text };
            if (parms != null)
            {
                foreach (object[] p in parms)
                {
                    cmd.Parameters.Add((string)p[0], (SqlDbType)p[1]).Value = p[2] ?? DBNull.Value;
                }
            }
            return cmd;
        }

        private CMEFErrorCode Run(string text, Func<CMEFErrorCode> action)
        {
            try
            {
                return action();
            }
            catch (SqlException e)
            {
                m_daoLog.Error(string.Format("[{0}] failed", text), e);
                return CMEFErrorCode.CMEF_E_SQL_COMMAND_FAILED;
            }
            catch (InvalidOperationException e)
            {
                m_daoLog.Error(string.Format("[{0}] no connection", text), e);
                return CMEFErrorCode.CMEF_E_SQL_CONN_BROKEN;
            }
        }

        protected CMEFErrorCode ExecuteReader(string text, bool isStoredProcedure, out DataTable dt)
        {
            return ExecuteReader(text, isStoredProcedure, null, out dt);
        }

        protected CMEFErrorCode ExecuteReader(string text, bool isStoredProcedure, Queue parms, out DataTable dt)
        {
            DataTable table = new DataTable();
            dt = table;
            return Run(text, () =>
            {
                using (SqlCommand cmd = CreateCommand(text, isStoredProcedure, parms))
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    table.Load(reader);
                }
                return CMEFErrorCode.CMEF_S_SUCCESS;
            });
        }

        protected CMEFErrorCode ExecuteNonQuery(string text, bool isStoredProcedure, Queue parms)
        {
            return ExecuteNonQuery(text, isStoredProcedure, parms, out int affectedRows);
        }

        protected CMEFErrorCode ExecuteNonQuery(string text, bool isStoredProcedure, Queue parms, out int affectedRows)
        {
            int count = 0;
            CMEFErrorCode err = Run(text, () =>
            {
                using (SqlCommand cmd = CreateCommand(text, isStoredProcedure, parms))
                {
                    count = cmd.ExecuteNonQuery();
                }
                return CMEFErrorCode.CMEF_S_SUCCESS;
            });
            affectedRows = count;
            return err;
        }

        protected CMEFErrorCode CreateTempTable(string tableName, List<string[]> columns)
        {
            string sql = string.Format("CREATE TABLE {0} ({1})", tableName, string.Join(", ", columns.Select(c => c[0] + " " + c[1])));
            return ExecuteNonQuery(sql, false, null);
        }

        /// <summary>A temp table of a new name (#Tmp_ and a GUID without dashes).</summary>
        protected CMEFErrorCode CreateTempTable(out string tableName, List<string[]> columns)
        {
            tableName = "#Tmp_" + Guid.NewGuid().ToString("N");
            return CreateTempTable(tableName, columns);
        }

        protected CMEFErrorCode TruncateTable(string tableName)
        {
            return ExecuteNonQuery("TRUNCATE TABLE " + tableName, false, null);
        }

        protected CMEFErrorCode DropTempTable(string tableName)
        {
            return ExecuteNonQuery("DROP TABLE " + tableName, false, null);
        }

        protected CMEFErrorCode BulkInsert(string tableName, DataTable dt)
        {
            return Run("BULK " + tableName, () =>
            {
                using (SqlBulkCopy bulk = new SqlBulkCopy(Connection) { DestinationTableName = tableName })
                {
                    foreach (DataColumn column in dt.Columns)
                    {
                        bulk.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                    }
                    bulk.WriteToServer(dt);
                }
                return CMEFErrorCode.CMEF_S_SUCCESS;
            });
        }

        public void Dispose()
        {
            if (m_connection != null)
            {
                m_connection.Dispose();
                m_connection = null;
            }
        }
    }
}
