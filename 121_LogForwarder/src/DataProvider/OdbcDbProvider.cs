/*
 * Runs SQL scripts against the database named by a dbConnectInfo connection string and copies
 * every result set into a QueryDataResult as strings, taking field names from the first result set
 * only. The query methods open a SqlConnection from SqlClient, while only CheckIDNormalStatus uses
 * OdbcConnection. Each call opens and disposes its own connection, so an instance holds just the
 * connection info and a command timeout. Overloads without a section name forward an empty string,
 * which skips the configuration lookup. When a section name is given, its FormatConfiguration maps
 * column names to custom keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data.Odbc;
using LogForwarder.Config;
using System.Configuration;

namespace LogForwarder.DataProvider
{
    class OdbcDbProvider : IDbProvider
    {
        /// <summary>
        /// The timeout is in seconds. It reaches commands only through QueryTimeout in
        /// GetServerAgentIDs and QueryDataEx, so the other query paths keep the SqlCommand default.
        /// </summary>
        private const int COMMAND_TIMEOUT_IN_SEC = 600;
        private bool isConnected = false;
        /// <summary>
        /// Every method reads Conn_Str from this object, so it must be set before any query runs.
        /// </summary>
        private dbConnectInfo _dbInfo = null;
        private int queryTimeout = COMMAND_TIMEOUT_IN_SEC;

        public OdbcDbProvider(dbConnectInfo dbInfo)
        {
            _dbInfo = dbInfo;
            isConnected = false;
        }

        /// <summary>
        /// The finalizer only reaches Dispose, which suppresses finalization. No connection needs
        /// releasing here, because each method disposes its own.
        /// </summary>
        ~OdbcDbProvider()
        {
            Dispose();
        }

        public int QueryTimeout
        {
            get { return queryTimeout; }
            set { queryTimeout = value; }
        }

        /// <summary>
        /// Returns false when id is greater than the current MAX of idField in the table, or when
        /// id is not an integer. It returns true when the table is empty or id is at or below the
        /// max. For example, with a max of 50, "51" gives false, "50" gives true and "abc" gives
        /// false, and an empty table gives true for any id. idField and table are formatted
        /// straight into the SQL text.
        /// </summary>
        private bool CheckIDNormalStatus(string id, string idField, string table)
        {
            Logger.Instance.DebugFormat("[OdbcDbProvider]CheckIDNormalStatus:id[{0}]", id);
            bool isNormal = true;
            // IsNULL turns the NULL that MAX returns for an empty table into -1, the sentinel that
            // the check below relies on.
            string queryID = string.Format("Select IsNULL(MAX({0}), -1) From {1}", idField, table);

            Logger.Instance.DebugFormat("Check ID script = {0}", queryID);
            using (OdbcConnection conn = new OdbcConnection(_dbInfo.Conn_Str))
            {
                conn.Open();
                OdbcCommand command = new OdbcCommand(queryID, conn);
                OdbcDataReader reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    if (reader.Read())
                    {
                        // The unboxing cast expects the MAX column to come back as an Int32.
                        int maxID = (int)reader[0];
                        // check table contain any row.
                        if (maxID != -1)
                        {
                            int iID = 0;
                            // An id that does not parse as an integer is treated as abnormal.
                            if (Int32.TryParse(id, out iID))
                            {
                                if (iID > maxID)
                                    isNormal = false;
                            }
                            else
                            {
                                isNormal = false;
                            }
                        }
                    }
                }
            }

            Logger.Instance.DebugFormat("[OdbcDbProvider]CheckIDNormalStatus[{0}] - id[{1}]", isNormal, id);
            return isNormal;
        }


        /// <summary>
        /// Opens and immediately closes a SqlConnection to prove the connection string works. On
        /// failure it returns false and writes the exception message back through dbInfo.Msg.
        /// </summary>
        public static bool TestConnection(ref dbConnectInfo dbInfo)
        {
            bool ret = false;
            using (SqlConnection conn = new SqlConnection(dbInfo.Conn_Str))
            {
                try
                {
                    conn.Open();
                    conn.Close();
                    ret = true;
                }
                catch (Exception ex)
                {
                    dbInfo.Msg = ex.Message;
                }
            }
            return ret;
        }

        /// <summary>
        /// Executes strScript and appends one QueryDataRow per record to result. Field names are
        /// trimmed and added only while reading the first row of the first result set. Later result
        /// sets therefore add rows without names of their own. Each value goes through ToString, so
        /// a database NULL (DBNull) becomes an empty string.
        /// </summary>
        public void QueryData(string strScript, ref QueryDataResult result)
        {
            using (SqlConnection conn = new SqlConnection(_dbInfo.Conn_Str))
            {
                using (SqlCommand command = new SqlCommand(strScript, conn))
                {
                    conn.Open();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // The first Read is handled apart from the rest so that headers are
                        // captured exactly once. If the first result set is empty, no fields are
                        // added, but the do loop still walks any later result sets.
                        if (reader.Read())
                        {
                            QueryDataRow row = new QueryDataRow();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                result.Fields.Add(reader.GetName(i).Trim());
                                row.Add(reader.GetValue(i).ToString());
                            }
                            // add first row
                            result.Add(row);
                        }
                        // add the remain row(s)
                        do
                        {
                            // For the first result set this continues after the row already read.
                            // For each set reached through NextResult, it starts from that set's
                            // first row.
                            while (reader.Read())
                            {
                                QueryDataRow row = new QueryDataRow();
                                for (int i = 0; i < reader.FieldCount; i++)
                                { row.Add(reader.GetValue(i).ToString()); }
                                result.Add(row);
                            }
                        } while (reader.NextResult());
                    }
                }
            }
        }

        ///<summary>Get server agent ID list</summary>
        public string[] GetServerAgentIDs()
        {
            List<string> idLst = new List<string>();
            // Returns EI_EntityID for tb_EntityInfo rows with EI_Type 1. The nolock hint reads
            // without taking shared locks, so uncommitted rows can appear.
            string sqlStr = "Select EI_EntityID from tb_EntityInfo with(nolock) where EI_Type = 1";

            Logger.Instance.DebugFormat("ODBC:GetServerAgentIDs", new object[] { });

            using (SqlConnection conn = new SqlConnection(_dbInfo.Conn_Str))
            {
                using (SqlCommand command = new SqlCommand(sqlStr, conn))
                {
                    conn.Open();
                    // The timeout is set before ExecuteReader, which is when it takes effect.
                    command.CommandTimeout = QueryTimeout;
                    Logger.Instance.DebugFormat("ODBC:QueryData::disable timeout for querying reault : {0}", command.CommandTimeout);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // GetString requires EI_EntityID to be a string column. One array
                            // entry is returned per matching row, and duplicates are kept.
                            idLst.Add(reader.GetString(0));
                        }
                    }
                }
            }

            Logger.Instance.DebugFormat("ODBC:Server count = {0}",  idLst.Count);
            return idLst.ToArray();
        }
        public void QueryData(string strScript, ref QueryDataResult result, ref CursorData cursor)
        {
            // An empty section name means no configuration section is loaded, so column names are
            // used unchanged.
            QueryData(string.Empty, strScript, ref result, ref cursor);
        }

        public void QueryDataEx(string strScript, ref QueryDataResult result, ref CursorDataEx cursorEx)
        {
            // Forwards an empty section name, so Keys get raw column names and TMCMKeys get empty
            // strings.
            QueryDataEx(string.Empty, strScript, ref result, ref cursorEx);
        }
        /// <summary>
        /// Works like QueryData, but also fills result.Keys and result.TMCMKeys in parallel with
        /// Fields, one entry per column of the first result set. It also resolves each cursor in
        /// cursorEx to its column index.
        /// </summary>
        public void QueryDataEx(string sectionName, string strScript, ref QueryDataResult result, ref CursorDataEx cursorEx)
        {
            Logger.Instance.DebugFormat("ODBC:QueryDataEx", new object[] { });

            using (SqlConnection conn = new SqlConnection(_dbInfo.Conn_Str))
            {
                using (SqlCommand command = new SqlCommand(strScript, conn))
                {
                    conn.Open();
                    command.CommandTimeout = QueryTimeout;
                    Logger.Instance.DebugFormat("ODBC:QueryData::disable timeout for querying reault : {0}", command.CommandTimeout);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        Logger.Instance.DebugFormat("ODBC:QueryData::scetion name : {0}", sectionName);

                        if (reader.Read())
                        {
                            FormatConfiguration section = null;
                            FormatCollection customFields = null;
                            // The section is loaded only after a first row exists, so an empty
                            // result never touches configuration.
                            if (sectionName != string.Empty)
                            {
                                section = (FormatConfiguration)ConfigurationManager.GetSection(sectionName);
                                if (section != null)
                                    customFields = section.Formats;
                            }

                            QueryDataRow row = new QueryDataRow();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                string fieldName = reader.GetName(i).Trim();
                                result.Fields.Add(fieldName);
                                Logger.Instance.DebugFormat("ODBC:QueryData::field name : {0}", fieldName);
                                // insert custom key.
                                if (customFields != null)
                                {
                                    // A configured, non-blank Key replaces the column name in
                                    // Keys, and its TMCM_Key goes into TMCMKeys. Otherwise the
                                    // column name and an empty string are added, so Fields, Keys
                                    // and TMCMKeys stay the same length and aligned by index.
                                    if (customFields[fieldName] != null && customFields[fieldName].Key != null && customFields[fieldName].Key.Trim() != string.Empty)
                                    {
                                        Logger.Instance.DebugFormat("ODBC:QueryData::custom Key name : {0} - field name : {1}, log supportted : {2}", customFields[fieldName].Key, fieldName, customFields[fieldName].Log_Supportted.ToString());
                                        result.Keys.Add(customFields[fieldName].Key.Trim());
                                        result.TMCMKeys.Add(customFields[fieldName].TMCM_Key.Trim());
                                    }
                                    else
                                    {
                                        Logger.Instance.DebugFormat("ODBC:QueryData::custom Key name : {0} - field name : {1}", "NULL", fieldName);
                                        result.Keys.Add(fieldName);
                                        result.TMCMKeys.Add("");
                                    }
                                }
                                else
                                {
                                    result.Keys.Add(fieldName);
                                    result.TMCMKeys.Add("");
                                }

                                // Each column is bound to the first cursor that has the same field
                                // name and is still at index -1. The break stops one column from
                                // binding more than one cursor. For example, with two cursors both
                                // named Time and the Time column at index 3, only the first is set
                                // to 3. A cursor whose index is already set is never overwritten.
                                for (int j = 0; j < cursorEx.Count; ++j)
                                {
                                    CursorData ctls = cursorEx[j];
                                    if (ctls._idxField == -1 && fieldName == ctls._strField)
                                    {
                                        ctls._idxField = i;
                                        break;
                                    }
                                }
                                // Values are stored in column order, matching the Fields, Keys and
                                // TMCMKeys entries added for the same column.
                                row.Add(reader.GetValue(i).ToString());
                            }
                            // add first row
                            result.Add(row);
                        }
                        // add the remain row(s)
                        do
                        {
                            while (reader.Read())
                            {
                                QueryDataRow row = new QueryDataRow();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row.Add(reader.GetValue(i).ToString());
                                }
                                result.Add(row);
                            }
                        } while (reader.NextResult());
                    }
                }
            }
        }
        /// <summary>
        /// Here a configured, non-blank Key replaces the column name in result.Fields itself. A
        /// blank or missing key keeps the column name. The single cursor's index is set to the last
        /// column whose trimmed name equals cursor._strField.
        /// </summary>
        public void QueryData(string sectionName, string strScript, ref QueryDataResult result, ref CursorData cursor)
        {
            using (SqlConnection conn = new SqlConnection(_dbInfo.Conn_Str))
            {
                using (SqlCommand command = new SqlCommand(strScript, conn))
                {
                    conn.Open();
                    int idxCursor = -1;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            FormatConfiguration section = null;
                            FormatCollection customFields = null;
                            Logger.Instance.DebugFormat("ODBC:QueryData::scetion name : {0}", sectionName);

                            if (sectionName != string.Empty)
                            {
                                // The section is cast to FormatConfiguration, so a section of
                                // another type makes the cast throw.
                                section = (FormatConfiguration)ConfigurationManager.GetSection(sectionName);
                                if (section != null)
                                    customFields = section.Formats;
                            }

                            QueryDataRow row = new QueryDataRow();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                string fieldName = reader.GetName(i).Trim();
                                Logger.Instance.DebugFormat("ODBC:QueryData::field name : {0}", fieldName);
                                if (customFields != null)
                                {
                                    if (customFields[fieldName] != null && customFields[fieldName].Key != null)
                                    {
                                        Logger.Instance.DebugFormat("ODBC:QueryData::custom Key name : {0} - field name : {1}", customFields[fieldName].Key, fieldName);
                                        if (customFields[fieldName].Key.Trim() != string.Empty)
                                        {
                                            result.Fields.Add(customFields[fieldName].Key.Trim());
                                        }
                                        else
                                        {
                                            result.Fields.Add(fieldName);
                                        }
                                    }
                                    else
                                    {
                                        result.Fields.Add(fieldName);
                                    }
                                }
                                else
                                {
                                    result.Fields.Add(fieldName);
                                }


                                // Matching uses the trimmed column name, not the possibly renamed
                                // entry just added to Fields.
                                if (fieldName == cursor._strField)
                                {
                                    idxCursor = i;
                                    row.Add(reader.GetValue(i).ToString());
                                }
                                else
                                    row.Add(reader.GetValue(i).ToString());
                            }
                            // An index of -1 means no column matched, so the cursor keeps whatever
                            // index it already had.
                            if (idxCursor != -1)
                            {
                                cursor._idxField = idxCursor;
                            }
                            // add first row
                            result.Add(row);
                        }
                        // add the remain row(s)
                        do
                        {
                            while (reader.Read())
                            {
                                QueryDataRow row = new QueryDataRow();
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    // The i < Count guard avoids an out-of-range read when a later
                                    // result set has more columns than the first one did.
                                    if (i < result.Fields.Count && result.Fields[i] == cursor._strField)
                                    {
                                        row.Add(reader.GetValue(i).ToString());
                                    }
                                    else
                                        row.Add(reader.GetValue(i).ToString());
                                }
                                result.Add(row);
                            }
                        } while (reader.NextResult());
                    }
                }
            }
        }

        /// <summary>
        /// Dispose only suppresses finalization. There is nothing else to release, because
        /// connections are scoped to each call.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
