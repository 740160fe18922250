/*
 * Replaces the sentinel last-logoff time (1900-01-01 midnight) in the entity info table with
 * database NULL. A SqlDataAdapter selects the matching rows, and a SqlCommandBuilder builds the
 * UPDATE from that SELECT. The column is set to NULL in memory, and the changes go back to the
 * server in batches. The method returns true only when the whole pass completes; any exception is
 * logged and turns into false.
 */
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using AlmeZo.CALLEDOR.Migration;

namespace AlmeZo.CALLEDOR.Migration70
{
    public class MigrateExecutiveDashboard
    {
        private const string m_dbg = "MigExecutiveDashboard70";
        /// <summary>
        /// Changed rows are sent in groups of this size; for example, 2500 modified rows go as
        /// batches of 1000, 1000 and 500.
        /// </summary>
        private const int m_UpdateBatchSize = 1000;
        private static ILog m_logger = Logger.Instance;

        public bool UpdateLastLogOffTimeOfEntityInfo()
        {
            m_logger.DebugFormat("[{0}]__{1}__: {2}>> Enter Function"
                , m_dbg
                , this.GetType().Name
                , MethodBase.GetCurrentMethod().Name);

            bool result = false;            
            // The command builder needs a key column in the result to build the UPDATE's WHERE
            // clause, which is why ID is selected along with the column being changed.
            String getSelectRecordCommandText = "SELECT ID,EI_LastLogoffTime FROM dbo.tb_EntityInfo WITH (NOLOCK) WHERE EI_LastLogoffTime = '1900-01-01 00:00:00.000'";
            m_logger.DebugFormat("[{0}]__{1}__: {2}: SELECT CommandText = {3}"
                , m_dbg
                , this.GetType().Name
                , MethodBase.GetCurrentMethod().Name
                , getSelectRecordCommandText);

            try
            {
                // The connection is never opened here; Fill and Update open and close it on their
                // own.
                using (SqlConnection connection = new SqlConnection(MigUtil.GetConnectionString()))
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(getSelectRecordCommandText, connection);
                    adapter.UpdateBatchSize = m_UpdateBatchSize;

                    SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
                    adapter.UpdateCommand = builder.GetUpdateCommand();
                    m_logger.DebugFormat("[{0}]__{1}__: {2}: UPDATE CommandText = {3}"
                        , m_dbg
                        , this.GetType().Name
                        , MethodBase.GetCurrentMethod().Name
                        , adapter.UpdateCommand.CommandText);

                    DataTable table = new DataTable();
                    // Every row loaded matches the sentinel, so the loop below changes each one.
                    adapter.Fill(table); 

                    foreach(DataRow row in table.Rows)
                    {
                        m_logger.DebugFormat("[{0}]__{1}__: {2}: {3} = {4}"
                            , m_dbg
                            , this.GetType().Name
                            , MethodBase.GetCurrentMethod().Name
                            , "EI_LastLogoffTime"
                            , row["EI_LastLogoffTime"].ToString());
                        // Assigning DBNull marks the row Modified, which is what makes Update send
                        // it; the following log line prints an empty string because DBNull renders
                        // as empty.
                        row["EI_LastLogoffTime"] = DBNull.Value;

                        m_logger.DebugFormat("[{0}]__{1}__: {2}: AFTER migrated, {3} = {4}"
                            , m_dbg
                            , this.GetType().Name
                            , MethodBase.GetCurrentMethod().Name
                            , "EI_LastLogoffTime"
                            , row["EI_LastLogoffTime"].ToString());
                    }
                    // Returns the number of rows the server reports as affected, 0 when nothing
                    // matched. If a row changed after Fill, the generated UPDATE's comparison with
                    // the original values fails and the adapter throws, which is handled by the
                    // catch below.
                    int updatedRowCount = adapter.Update(table);
                    m_logger.DebugFormat("[{0}]__{1}__: {2}: AFTER migrated, updatedRowCounts = {3}"
                        , m_dbg
                        , this.GetType().Name
                        , MethodBase.GetCurrentMethod().Name
                        , updatedRowCount.ToString());

                    // Set even when no rows matched, so true means the pass finished, not that
                    // something changed.
                    result = true;
                }
            }
            catch(Exception e)
            {
                m_logger.ErrorFormat("[{0}]__{1}__: {2}>> Migrate Failed, Error Messgae = {3}"
                                    , m_dbg
                                    , this.GetType().Name
                                    , MethodBase.GetCurrentMethod().Name
                                    , e.ToString());
            }

            return result;
        }
    }
}
