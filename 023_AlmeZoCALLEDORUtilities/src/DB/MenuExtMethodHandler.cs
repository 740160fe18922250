/*
 * Reads one table's column layout into memory, then replaces that table's contents with rows built
 * in memory. MenuListDatabaseWrapper fills a DataSet with the empty schema and lets callers clear
 * it and add rows. It then truncates the table and inserts those rows in one transaction. Call
 * RetrieveSchemaFromDatabase first, then ClearTable and NewRow as needed, then UpdateToDatabase,
 * all on the connection taken from the IAutoConn.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities.DB
{
    public class MenuBuilderException : UtilityException
    {
        public MenuBuilderException(string message) : base(message) { }
    }

    public class MenuListDatabaseWrapper
    {
        private static readonly ILog m_log =
                 LogManager.GetLogger(typeof(MenuListDatabaseWrapper));

        private IAutoConn conn_;
        private SqlConnection m_sqlConn;
        /// <summary>
        /// Holds one DataTable, keyed by the unquoted table name, once RetrieveSchemaFromDatabase
        /// has run.
        /// </summary>
        private DataSet ds_ = new DataSet();
        private string tableName_ = string.Empty;

        public MenuListDatabaseWrapper(IAutoConn conn, string tableName)
        {
            this.conn_ = conn;
            this.tableName_ = tableName;
            this.m_sqlConn = conn.SqlConn;
        }

        /// <summary>
        /// Wraps each dot-separated part in brackets, after dropping any brackets at its ends and
        /// doubling any inner ]. So "dbo.Menu" becomes "[dbo].[Menu]" and "dbo.my]tbl" becomes
        /// "[dbo].[my]]tbl]". A null or empty name comes back unchanged.
        /// </summary>
        private string QuotedTableName()
        {
            if (string.IsNullOrEmpty(tableName_))
            {
                return tableName_;
            }
            string[] parts = tableName_.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = "[" + parts[i].Trim('[', ']').Replace("]", "]]") + "]";
            }
            return string.Join(".", parts);
        }

        public void RetrieveSchemaFromDatabase()
        {
            // TOP 0 returns no rows, so Fill only builds the columns in ds_.
            string selectString = String.Format("SELECT TOP 0 * FROM {0} WITH(NOLOCK)", QuotedTableName());
            using (SqlCommand selectCmd = new SqlCommand(selectString, m_sqlConn))
            {
                selectCmd.CommandTimeout = 30;  // 30 seconds
                using (SqlDataAdapter da = new SqlDataAdapter(selectCmd))
                {
                    da.Fill(ds_, tableName_);
                }
            }
        }

        public void UpdateToDatabase()
        {
            // The truncate runs inside the transaction, so it is undone if the insert below
            // fails. The connection must already be open.
            using (SqlTransaction tran = this.m_sqlConn.BeginTransaction())
            {
                using (SqlCommand TruncateCommand = new SqlCommand(String.Format("TRUNCATE TABLE {0}", QuotedTableName()), m_sqlConn, tran))
                {
                    TruncateCommand.ExecuteNonQuery();
                }

                using (SqlCommand selectCmd = new SqlCommand(

                    String.Format("SELECT top 0 * FROM {0} WITH(NOLOCK)", QuotedTableName()), this.m_sqlConn,tran))
                {
                    selectCmd.CommandTimeout = 30;  // 30 seconds
                    using (SqlDataAdapter da = new SqlDataAdapter(selectCmd))
                    {

                        using (SqlCommandBuilder cb = new SqlCommandBuilder(da))
                        {
                            // Errors are logged at Debug level and thrown again.
                            // Without Commit, disposing the transaction rolls back the truncate
                            // and the inserts together.
                            try
                            {
                                // Only rows in the Added state are sent. After a successful Update
                                // the adapter by default accepts them, so a second call would
                                // truncate the table and insert nothing.
                                da.Update(ds_.Tables[tableName_]);
                                tran.Commit();
                            }
                            catch (Exception e)
                            {
                                m_log.Debug(e.Message);
                                throw;
                            }
                        }

                    }
                }
            }
        }

        public DataRow NewRow()
        {
            DataTable dataTable = ds_.Tables[tableName_];

            // The row joins the table at once in the Added state, so values the caller sets later
            // are what gets inserted.
            DataRow newRow = dataTable.NewRow();
            dataTable.Rows.Add(newRow);
            return newRow;
        }

        public void ClearTable()
        {
            DataTable dataTable = ds_.Tables[tableName_];

            // Clear drops every row and AcceptChanges leaves nothing pending, so only rows added
            // afterwards are written.
            dataTable.Clear();
            dataTable.AcceptChanges();
        }
    }
}
