// Runs the QueryCommand that TSQLQueryCommandCreator builds (no part holds this class; written from
// JobManager and AdHocQuery, its callers).
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public class QueryCommandExecutor
    {
        /// <summary>
        /// Runs the view's pre-SQL processor (the procedure the schema names for it, given the
        /// document's user) and returns its answer as the document's appendix; a view without
        /// one keeps its appendix.
        /// </summary>
        public string ExecutePreProcessor(QueryDocWrapper docWrapper, string connStr)
        {
            string procedure = XSDLoader.LoadXml().GetPreSQLProcessor(docWrapper.ViewID);
            if (string.IsNullOrEmpty(procedure))
                return docWrapper.Appendix;
            using (SqlConnection conn = new SqlConnection(connStr))
            using (SqlCommand cmd = new SqlCommand(procedure, conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@UserGuid", docWrapper.UserGuid ?? string.Empty);
                conn.Open();
                object ret = cmd.ExecuteScalar();
                return ret == null || ret == DBNull.Value ? string.Empty : ret.ToString();
            }
        }

        /// <summary>Fills a table with the rows; returns the seconds the query took.</summary>
        public double DoDirectQuery(QueryCommand qCmd, out DataTable dataTable)
        {
            DataTable table = new DataTable();
            double seconds = run(qCmd, qCmd.CommandText, reader => table.Load(reader));
            dataTable = table;
            return seconds;
        }

        public double DoSerializedQuery(QueryCommand qCmd, QueryResultSerializer serializer)
        {
            return run(qCmd, qCmd.CommandText, reader => serializer.Serialize(reader));
        }

        public double DoTemplateRenderQuery(QueryCommand qCmd, XlsTemplateRenderer renderer)
        {
            return run(qCmd, qCmd.CommandText, reader => renderer.render(reader));
        }

        /// <summary>The count of the first select-count statement.</summary>
        public int GetRecordCount(QueryCommand qCmd)
        {
            int count = 0;
            run(qCmd, qCmd.SelectCountCmdText[0], reader => { if (reader.Read()) count = Convert.ToInt32(reader[0]); });
            return count;
        }

        private static double run(QueryCommand qCmd, string sql, Action<DbDataReader> read)
        {
            Stopwatch watch = Stopwatch.StartNew();
            using (SqlConnection conn = new SqlConnection(qCmd.ConnString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                foreach (QueryParameter p in qCmd.Params)
                {
                    SqlParameter sp = cmd.CreateParameter();
                    sp.ParameterName = p.ParamName;
                    sp.DbType = p.ParamType;
                    sp.Value = p.ParamValue ?? DBNull.Value;
                    cmd.Parameters.Add(sp);
                }
                conn.Open();
                using (SqlDataReader reader = cmd.ExecuteReader())
                    read(reader);
            }
            return watch.Elapsed.TotalSeconds;
        }
    }
}
