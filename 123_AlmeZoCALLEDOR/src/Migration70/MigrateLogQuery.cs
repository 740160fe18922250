/*
 * Rewrites each custom view's saved column list so that it keeps only fields that are not hidden
 * in the UI metadata for the view it is based on. GetCustomViewScope maps each base view ID that
 * has saved field sequences to its metadata field set. A scratch table is then created and filled
 * with the non-hidden (view, field) pairs. One UPDATE rebuilds every custom view's comma-separated
 * column list from those pairs, and the scratch table is dropped last. The steps must run in that
 * order, because the insert and update depend on the table existing.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Migration;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;

namespace AlmeZo.CALLEDOR.Migration70
{
    class MigrateLogQuery
    {
        private static ILog m_log = Logger.Instance;
        /// <summary>
        /// Shared metadata that GetCustomViewScope reloads on every call.
        /// </summary>
        private static UIMetaQuery m_uiMeta;

        public static void UpdateSelectedFieldToCustomView()
        {
            Dictionary<string, FieldSet> customViewScope = GetCustomViewScope();
            // With no base views in scope, no scratch table is created, so there is nothing to
            // drop.
            if (customViewScope.Keys.Count == 0)
            {
                return;
            }

            CreateTableForUpdateNonHiddenField();

            foreach(string id in customViewScope.Keys)
            {
                InsertNonHiddenFieldSetToDB(id, customViewScope[id]);
            }

            UpdateNonHiddenFieldToCustomView();
            DropTable();
        }

        private static void DropTable()
        {
            string connString = MigUtil.GetConnectionString();
            string commandText = "DROP TABLE [dbo].[tmp_tb_SelectedFieldWithViewName]";

            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand command = new SqlCommand(commandText, conn);
                conn.Open();

                command.ExecuteNonQuery();
            }
        }

        private static void UpdateNonHiddenFieldToCustomView()
        {
            string connString = MigUtil.GetConnectionString();
            // For each custom view, FOR XML PATH('') joins ',' + field ID over its selected fields
            // that are also in the scratch table for its base view, in sequence order. SUBSTRING
            // from position 2 drops the leading comma and keeps at most 2000 characters, so fields
            // A (sequence 1) and C (sequence 3) give ",A,C" and then "A,C". If no field survives,
            // the subquery is NULL and the WHERE leaves that view's columns unchanged.
            string commandText = @"
                UPDATE tb_CustomViews 
                SET CV_CustomizedColumns = RES.newCV_CustomizedColumns 
                FROM tb_CustomViews 
                INNER JOIN (SELECT DISTINCT CV.CV_ID, 
                    SUBSTRING( 
                        ( 
                            SELECT ','+tSFS.SFS_FieldID  AS [text()] 
                            FROM tb_SelectedFieldSequence tSFS 
						    INNER JOIN tmp_tb_SelectedFieldWithViewName t1 ON CV.CV_BasedViewID = t1.ViewID AND tSFS.SFS_FieldID = t1.SFS_FieldID 
                            WHERE tSFS.SFS_CustomViewID = CV.CV_ID 
						    ORDER BY tSFS.SFS_SequenceNum 
                            FOR XML PATH ('') 
                        ), 2, 2000) as newCV_CustomizedColumns 
                FROM tb_CustomViews CV 
                INNER JOIN tb_SelectedFieldSequence AS SFS ON CV.CV_ID = SFS.SFS_CustomViewID ) RES ON RES.CV_ID = tb_CustomViews.CV_ID 
                WHERE RES.newCV_CustomizedColumns IS NOT NULL AND tb_CustomViews.CV_ID=RES.CV_ID";

            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand command = new SqlCommand(commandText, conn);
                conn.Open();

                command.ExecuteNonQuery();             
            }
        }

        private static void InsertNonHiddenFieldSetToDB(string viewID, FieldSet fieldset)
        {
            using (SqlConnection connection = new SqlConnection(MigUtil.GetConnectionString()))
            {
                connection.Open();
                SqlCommand command = connection.CreateCommand();
                foreach (Field field in fieldset)
                {
                    if (field.SelectType != FieldSelectType.Hidden)
                    {
                        command.CommandText = "INSERT INTO [dbo].[tmp_tb_SelectedFieldWithViewName] VALUES(@ViewID, @FieldID)";
                        command.Parameters.Clear();
                        // Null IDs are stored as empty strings because both scratch columns are
                        // NOT NULL.
                        command.Parameters.AddWithValue("@ViewID", (object)viewID ?? String.Empty);
                        command.Parameters.AddWithValue("@FieldID", (object)field.FieldID ?? String.Empty);
                        command.ExecuteNonQuery();
                    }
                } 
            }
        }

        private static void CreateTableForUpdateNonHiddenField()
        {
            string connString = MigUtil.GetConnectionString();
            // Both columns are varchar(64), so SQL Server rejects inserts of longer IDs.
            string commandText = "CREATE TABLE [dbo].[tmp_tb_SelectedFieldWithViewName](\t[ViewID] [varchar](64) NOT NULL,[SFS_FieldID] [varchar](64) NOT NULL)";

            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand command = new SqlCommand(commandText, conn);
                conn.Open();

                command.ExecuteNonQuery();
            }
        }

        private static Dictionary<string, FieldSet> GetCustomViewScope()
        {
            m_uiMeta = UIMetaQuery.LoadXml("WebUI/WebApp/App_Data/UIMeta.xml");
            string connString = MigUtil.GetConnectionString();
            Dictionary<string, FieldSet> result = new Dictionary<string, FieldSet>();
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                DataTable table = new DataTable();
                // DISTINCT yields each base view ID once, so the Add below never sees a duplicate
                // key; only views with at least one saved field sequence appear.
                SqlDataAdapter getAdapter = new SqlDataAdapter(new SqlCommand(@"SELECT DISTINCT CV.CV_BasedViewID FROM tb_SelectedFieldSequence as SFS INNER JOIN tb_CustomViews CV ON CV.CV_ID = SFS.SFS_CustomViewID ", conn));
                getAdapter.Fill(table);
                foreach (DataRow row in table.Rows)
                {
                    FieldSet fieldSet;
                    string customViewID = row["CV_BasedViewID"].ToString();
                    m_uiMeta.GetLogicFieldSetByViewID(customViewID, out fieldSet);

                    // A base view with no metadata field set is left out of scope, and its custom
                    // views keep their columns.
                    if(fieldSet!=null)
                    {
                        result.Add(customViewID, fieldSet);
                    }
                }
            }             
            return result;
        }
    }
}
