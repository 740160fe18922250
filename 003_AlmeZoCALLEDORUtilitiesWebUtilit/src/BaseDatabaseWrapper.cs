/*
 * Loads one SQL Server table into a private DataSet and writes changes back. The constructor fills
 * the DataTable with either the schema only or the rows matching a where clause. Callers then add,
 * find or mark rows through the row methods. UpdateToDatabase pushes the table to the server,
 * either through a transactional SqlDataAdapter or through SqlBulkCopy. The table name and the
 * where clause go into the SQL text exactly as given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.DB;

using log4net;
using System.Reflection;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class BaseDatabaseWrapper
    {
        private static readonly ILog m_log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private SqlConnection m_sqlConn;

        private DataSet ds_ = new DataSet();
        private string tableName_ = string.Empty;
        private ADSettingType m_Type = ADSettingType.AD_ADSERVER;
        /// <summary>
        /// Appended verbatim after the table name, so it must be a whole clause starting with
        /// WHERE, or empty.
        /// </summary>
        private string m_CmdCondition;

        /// <summary>
        /// The default condition selects every row. m_Type decides whether the int overload of
        /// UpdateToDatabase deletes existing rows first.
        /// </summary>
        public BaseDatabaseWrapper(IAutoConn conn, string tableName, ADSettingType eType, bool retriverData = false, string whereCondition = " Where 1 =1")
        {
            tableName_ = tableName;
            m_sqlConn = conn.SqlConn;
            m_Type = eType;
            m_CmdCondition = whereCondition;
            if (retriverData)
            {
                RetrieveDataFromDatabase();
            }
            else
            {
                RetrieveSchemaFromDatabase();
            }
        }
        private void RetrieveSchemaFromDatabase()
        {
            // TOP 0 returns no rows but gives the DataTable its columns, so NewRow can build rows
            // that match the table.
            using (SqlCommand cmd = new SqlCommand(string.Format("SELECT TOP 0 * FROM {0} WITH(NOLOCK)", tableName_), m_sqlConn))
            {
                cmd.CommandTimeout = 30;
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    // Fill opens and closes a closed connection by itself, and names the new
                    // DataTable tableName_.
                    adapter.Fill(ds_, tableName_);
                }
            }
        }
        private void RetrieveDataFromDatabase()
        {
            using (SqlCommand cmd = new SqlCommand(string.Format("SELECT * FROM {0} WITH(NOLOCK) {1}", tableName_, m_CmdCondition), m_sqlConn))
            {
                cmd.CommandTimeout = 30;
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    adapter.Fill(ds_, tableName_);
                }
            }
        }

        public void UpdateToDatabase(int serverId)
        {
            //remove old data for serverId
            if (m_Type != ADSettingType.AD_ADSERVER)
            {
                // For every type except AD_ADSERVER, rows whose SettingID equals serverId are
                // deleted first. This runs before the transaction begins, so the connection must
                // already be open.
                using (SqlCommand deleteOld = new SqlCommand(string.Format("DELETE {0} WHERE SettingID={1}", tableName_, serverId), m_sqlConn))
                {
                    deleteOld.ExecuteNonQuery();
                }
            }
            {
                using (SqlTransaction tran = m_sqlConn.BeginTransaction())
                {
                    // The SELECT only describes the table so that SqlCommandBuilder can generate
                    // INSERT, UPDATE and DELETE commands. Update then sends each row according to
                    // its RowState.
                    using (SqlCommand cmd = new SqlCommand(string.Format("SELECT top 0 * FROM {0} WITH(NOLOCK)", tableName_), m_sqlConn, tran))
                    {
                        cmd.CommandTimeout = 30;
                        using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                        {
                            using (SqlCommandBuilder cb = new SqlCommandBuilder(adapter))
                            {
                                try
                                {
                                    adapter.Update(ds_.Tables[tableName_]);
                                    // Commit runs only after every row is written. On failure the
                                    // message is logged and the exception rethrown, and disposing
                                    // the uncommitted transaction rolls it back.
                                    tran.Commit();
                                }
                                catch (Exception e)
                                {
                                    m_log.Error(e.Message);
                                    throw;
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Passing true takes the adapter path, which also applies updates and deletes. The default
        /// bulk path only copies rows in as inserts.
        /// </summary>
        public void UpdateToDatabase(bool nonBulk = false)
        {
            // Need actual delete action
            if (nonBulk)
            {
                using (SqlTransaction tran = m_sqlConn.BeginTransaction())
                {
                    using (SqlCommand cmd = new SqlCommand(string.Format("SELECT top 0 * FROM {0} WITH(NOLOCK)", tableName_), m_sqlConn, tran))
                    {
                        cmd.CommandTimeout = 30;
                        using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                        {
                            using (SqlCommandBuilder cb = new SqlCommandBuilder(adapter))
                            {
                                try
                                {
                                    adapter.Update(ds_.Tables[tableName_]);
                                    tran.Commit();
                                }
                                catch (Exception e)
                                {
                                    m_log.Error(e.Message);
                                    throw;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With no column mappings, SqlBulkCopy matches columns by ordinal. The ordinals
                // line up because the DataTable's columns came from SELECT * on the same table.
                using (SqlBulkCopy bulk = new SqlBulkCopy(m_sqlConn))
                {
                    try
                    {
                        bulk.BulkCopyTimeout = 60;
                        // Rows go to the server in batches of 1000, and the whole copy has 60
                        // seconds.
                        bulk.BatchSize = 1000;
                        bulk.DestinationTableName = tableName_;
                        bulk.WriteToServer(ds_.Tables[tableName_]);
                    }
                    catch (Exception e)
                    {
                        m_log.Error(e.Message);
                        throw;
                    }
                }
            }

        }

        /// <summary>
        /// The row is added to the table at once, in Added state, and returned for the caller to
        /// fill. The next UpdateToDatabase inserts it.
        /// </summary>
        public DataRow NewRow()
        {
            DataTable dt = ds_.Tables[tableName_];
            DataRow w = dt.NewRow();

            dt.Rows.Add(w);
            return w;
        }

        /// <summary>
        /// Clear removes the rows from memory only, so no DELETE is ever sent for them; after
        /// AcceptChanges the table has no pending changes.
        /// </summary>
        public void ClearTable()
        {
            var tab = ds_.Tables[tableName_];
            tab.Clear();
            tab.AcceptChanges();
        }

        /// <summary>
        /// Marks rows still Unchanged as Deleted, so the next adapter update removes them from the
        /// database while added and modified rows stay. Delete keeps such rows in the collection,
        /// which lets the foreach go on.
        /// </summary>
        public void RemoveUnchangedRows()
        {
            var tab = ds_.Tables[tableName_];
            foreach (DataRow dr in tab.Rows)
            {
                if (dr.RowState == DataRowState.Unchanged)
                {
                    dr.Delete();
                }
            }
        }

        /// <summary>
        /// Sets the table's primary key to the dictionary's columns, in enumeration order,
        /// replacing any earlier key. It then looks up the row by the matching values. For
        /// {SettingID: "5", GUID: "g1"} it returns the row holding those two values, or adds a new
        /// row that contains only them. Setting the key requires the existing rows to be unique and
        /// non-null in those columns.
        /// </summary>
        public DataRow GetOrAddNewRow(Dictionary<string, string> keyDic)
        {
            var tab = ds_.Tables[tableName_];
            var primaryKeyCols = new DataColumn[keyDic.Count];
            var primaryKeyVals = new object[keyDic.Count];
            int i = 0;
            foreach (var keyColName in keyDic.Keys)
            {
                primaryKeyCols[i] = tab.Columns[keyColName];
                primaryKeyVals[i] = keyDic[keyColName];
                ++i;
            }

            tab.PrimaryKey = primaryKeyCols;
            DataRow r = tab.Rows.Find(primaryKeyVals);
            if (r == null)
            {
                r = tab.NewRow();
                i = 0;
                foreach (var keyColName in keyDic.Keys)
                {
                    r[keyColName] = keyDic[keyColName];
                }
                tab.Rows.Add(r);
            }
            return r;
        }

        /// <summary>
        /// Builds the key the same way as GetOrAddNewRow, but returns null instead of adding a row
        /// when nothing matches.
        /// </summary>
        internal DataRow GetRow(Dictionary<string, string> m_PrimaryKeyMap)
        {
            var tab = ds_.Tables[tableName_];
            var primaryKeyCols = new DataColumn[m_PrimaryKeyMap.Count];
            var primaryKeyVals = new object[m_PrimaryKeyMap.Count];
            int i = 0;
            foreach (var keyColName in m_PrimaryKeyMap.Keys)
            {
                primaryKeyCols[i] = tab.Columns[keyColName];
                primaryKeyVals[i] = m_PrimaryKeyMap[keyColName];
                ++i;
            }

            tab.PrimaryKey = primaryKeyCols;
            return tab.Rows.Find(primaryKeyVals);
        }

        /// <summary>
        /// The count includes rows marked Deleted that have not yet been accepted.
        /// </summary>
        internal int GetRowCount()
        {
            return ds_.Tables[tableName_].Rows.Count;
        }

        /// <summary>
        /// Returns the live collection, so rows added or deleted later show through it.
        /// </summary>
        internal DataRowCollection GetRows()
        {
            return ds_.Tables[tableName_].Rows;
        }
    }
}
