#region Imports
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Configuration;

using LogForwarder.Config;
#endregion

namespace LogForwarder.DataProvider
{
    /// <summary>
    /// This class defines the cursor information (field name and its value, position of field in query result)
    /// which will be used in the query tasks
    /// </summary>
    public class CursorData
    {
        /// <summary>
        /// -1 means the column has not been located in a query result yet. Every reader treats a
        /// negative index as "skip".
        /// </summary>
        public int _idxField = -1;
        public String _strField = string.Empty;
        public String _strValue = string.Empty;

        public CursorData() { }

        // Copy Contructor
        public CursorData(CursorData data)
        {
            _idxField = data._idxField;
            _strField = data._strField;
            _strValue = data._strValue;
        }
    }

    /// <summary>
    /// This class defines the extended cursor information which is applied on the 
    /// situation having multiple cursors on the query
    /// </summary>
    public class CursorDataEx
    {
        private List<CursorData> ltData = new List<CursorData>();

        // whether this cursor data will be update again in parameter generating functions
        private bool readOnly = false;

        public CursorDataEx() { }

        /// <summary>
        /// Get total count of cursors
        /// </summary>
        public int Count { get { return ltData.Count; } }

        /// <summary>
        /// property to get/set readonly status of this cursor data
        /// </summary>
        public bool ReadOnly { get { return readOnly; } set { readOnly = value; } }

        /// <summary>
        /// Entries are appended without a duplicate check, so the same field name may appear more
        /// than once.
        /// </summary>
        public void AddData(int index, String field, String value)
        {
            CursorData data = new CursorData();
            data._idxField = index;
            data._strField = field;
            data._strValue = value;
            AddData(data);
        }

        public void AddData(CursorData data)
        {
            // A copy is stored, so later changes to the caller's object do not reach this list,
            // and the reverse also holds.
            ltData.Add(new CursorData(data));
        }

        // Get the specific cursor data by index of the cursor.
        public CursorData this[int index]
        {
            get {
                // An index at or past Count yields null. A negative index is still passed to List
                // and throws ArgumentOutOfRangeException.
                if (index < Count) {
                    return ltData[index];
                }
                else return null;
            }
        }

        /// <summary>
        /// Update specific field value in the cursor data list 
        /// </summary>
        /// <param name="field">field name to be updated</param>
        /// <param name="value">value to update</param>
        public void UpdateData(String field, String value)
        {
            // Every entry with a matching name is updated, not only the first. An unknown name
            // changes nothing.
            foreach (CursorData item in ltData) {
                if (item._strField == field)
                {
                    item._strValue = value;
                }
            }
        }

        /// <summary>
        /// Update the field vlaue according the query result, and this result has not been traslated
        /// therefore the field is the original name in the database
        /// </summary>
        /// <param name="result">the row of querying result</param>
        public void UpdateData(QueryDataRow result)
        {
            // Values are taken by column position, so the row must have the same column layout as
            // the query that set _idxField. The ReadOnly flag is not consulted here.
            foreach (CursorData item in ltData) {

                // Unlocated cursors (-1) and indexes beyond a shorter row are skipped, so their
                // previous value is kept.
                if (item._idxField >= 0 && item._idxField < result.Count)
                {
                    Logger.Instance.DebugFormat("[Before updating parameter value] index = {0}, field = {1}, value = {2}"
                        , item._idxField
                        , item._strField
                        , item._strValue);
                    item._strValue = result[item._idxField];
                    Logger.Instance.DebugFormat("[After updating parameter value] value = {0}", item._strValue);
                }
            }
        }

        // Get the field index by field name from the data list.
        public int GetFieldIndex(String field)
        {
            // Returns the first match only. The result is -1 both for an unknown name and for a
            // known name not yet located.
            foreach (CursorData item in ltData)
            {
                if (item._strField == field)
                {
                    return item._idxField;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// This class defines the sql connection information and parameter setup
    /// </summary>
    public class dbConnectInfo
    {
        // Connection string format
        private const string SQL_CONN_STR_FORMAT = "Data Source={0}; Initial Catalog={1}; User Id={2}; Password={3};";
        private const string ODBC_CONN_STR_FORMAT = "dsn={0}; UID={1}; PWD={2};";

        //Properties
        private dbType _type;
        private string m_strConn;
        private string _uid;
        private string _pwd;
        private string _dsn;
        private string _msg;
        private string _server_name;
        private string _db_name;

        public void SetConnstring(string strConn)
        {
            m_strConn = strConn;
        }

        /// <summary>
        ///  Get or Set the type of sql tools
        /// </summary>
        public dbType Type { get { return _type; } set { _type = value; } }
        
        /// <summary>
        ///  Get or Set the user id of database
        /// </summary>
        public String Uid { get { return _uid; } set { _uid = value; } }
        
        /// <summary>
        ///  Get or Set the password for the database user
        /// </summary>
        public String Pwd { get { return _pwd; } set { _pwd = value; } }
        
        /// <summary>
        ///  Get or Set the DSN of the database connection (only for ODBC connection)
        /// </summary>
        public String Dsn { get { return _dsn; } set { _dsn = value; } }
        
        /// <summary>
        ///  Get or Set the message of error of database connection
        /// </summary>
        public String Msg { get { return _msg; } set { _msg = value; } }
        
        /// <summary>
        ///  Get or Set the db server name or ip address
        /// </summary>
        public String Server_name { get { return _server_name; } set { _server_name = value; } }
        
        /// <summary>
        ///  Get or Set the database name 
        /// </summary>
        public String Db_name { get { return _db_name; } set { _db_name = value; } }
        
        /// <summary>
        ///  Get the connect string of the database
        /// </summary>
        public String Conn_Str {
            get
            {
                // An explicit connection string always wins over the type-specific formats.
                if (!String.IsNullOrEmpty(m_strConn))
                {
                    return m_strConn;
                }
                else if (_type == dbType.Sql)
                    return String.Format(SQL_CONN_STR_FORMAT, _server_name, _db_name, _uid, _pwd);
                else if (_type == dbType.Odbc)
                    return String.Format(ODBC_CONN_STR_FORMAT, _dsn, _uid, _pwd);
                else
                    return "";
            }
        }

        /// <summary>
        /// Create a dbConnectInfo object with default value.
        /// Default database type is Unknown
        /// </summary>
        public dbConnectInfo()
        {
            _type = dbType.Unknown;
        }
    }

    /// <summary>
    /// One result row, with values held as strings in column order.
    /// </summary>
    public class QueryDataRow
    {
        // All field values of a row of query result
        private List<String> _row = new List<string>();

        public int Count { get { return _row.Count; } }
        public String this[int index]
        {
            // Throws ArgumentOutOfRangeException for an index outside 0..Count-1.
            get { return _row[index]; }
            set { _row[index] = value; }
        }

        public void Add(String item)
        {
            _row.Add(item);
        }

        public String [] ToArray()
        {
            return _row.ToArray();
        }
    }

    internal class QueryDataResult
    {
        // original field names of query result
        private List<String> _field = new List<string>();

        // customized header field names 

        /// <summary>
        /// The field key list is built by using field name to map field key
        /// </summary>
        private List<String> _ltKey = new List<string>();
        /// <summary>
        /// Keys and TMCMKeys are filled independently and only for non-empty mappings. Their
        /// positions therefore need not line up with Fields or with each other.
        /// </summary>
        private List<String> _ltTMCMKey = new List<string>();

        // query results
        private List<QueryDataRow> _result = new List<QueryDataRow>();

        private Dictionary<string, string> _dicCEFheader = new Dictionary<string, string>();

        public Dictionary<string, string> DicCEFheaders
        {
            get { return _dicCEFheader; }
            set { _dicCEFheader = value; }
        }
        
        /// <summary>
        /// Get the field list of the query result with original field name
        /// </summary>
        public List<String> Fields { get { return _field; } }

        public List<String> Keys { get { return _ltKey; } }

        public List<String> TMCMKeys { get { return _ltTMCMKey; } }

        public String GetTMCMKey(int index)
        {
            Logger.Instance.DebugFormat("SQL:QueryData::GetTMCMKey : {0}", index);
            // An index past the end gives an empty string. A negative index throws.
            if (index < TMCMKeys.Count) 
            {
                return TMCMKeys[index];
            }
            return string.Empty;
        }

        /// <summary>
        /// Get the total rows of the query result
        /// </summary>
        public int Count {
            get { return _result.Count; }
        }

        public QueryDataRow this[int index] { 
            get { return _result[index]; }  
            set { _result[index] = value; }
        }

        public void Add(QueryDataRow row)
        {
            _result.Add(row);
        }
       
        /// <summary>
        /// This function will  set the key names according sectionName (mapping list in the configure file) .
        /// </summary>
        /// <param name="sectionName"></param>
        public void Fields2Keys(String sectionName)
        {
            // Must run after Fields is filled by a query. Keys are appended without clearing, so
            // calling this twice duplicates them.
            Logger.Instance.DebugFormat("SQL:QueryData::scetion name : {0}", sectionName);
            // customized mapping format section
            FormatConfiguration section = null;
            // With an empty section name no mapping is loaded and no keys are added.
            if (sectionName != string.Empty)
            {
                section = (FormatConfiguration)ConfigurationManager.GetSection(sectionName);
            }
            // according to customized field to set mapping name
            for (int i = 0; i < Fields.Count; i++)
            {
                string fieldName = Fields[i];
                // Columns with no mapping entry, or a null Key, get no key at all instead of a
                // fallback to the column name.
                if (null != section && null != section.Formats[fieldName] && null != section.Formats[fieldName].Key)
                {
                    Logger.Instance.DebugFormat("SQL:Fields2Keys::custom Key name : [{0}] - [{1}]", fieldName, section.Formats[fieldName].Key);
                    if (section.Formats[fieldName].Key.Trim() != string.Empty)
                    {
                        Keys.Add(section.Formats[fieldName].Key.Trim());
                    }

                    if (section.Formats[fieldName].TMCM_Key.Trim() != string.Empty)
                    {
                        TMCMKeys.Add(section.Formats[fieldName].TMCM_Key.Trim());
                    }


                }
            }
        }
    }

    internal class SqlDbProvider : IDbProvider, IDisposable
    {
        private const int COMMAND_TIMEOUT_IN_SEC = 600;
        private bool isConnected;
        private dbConnectInfo _dbInfo;
        
        public SqlDbProvider(dbConnectInfo dbInfo)
        {
            _dbInfo = dbInfo;
            
            isConnected = false;
        }

        /// <summary>
        /// Dispose only suppresses finalization. No unmanaged handle is held, so this finalizer has
        /// nothing else to release.
        /// </summary>
        ~SqlDbProvider()
        {
            Dispose();
        }

        public static bool TestConnection(ref dbConnectInfo dbInfo)
        {
            bool ret = false;

            // Always opens a SqlConnection, whatever Type says.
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
                    // The failure text is written onto the caller's object; the ref parameter
                    // itself is never reassigned.
                    dbInfo.Msg = ex.Message;
                    Logger.Instance.DebugFormat("connection failed, err : {0}", ex.Message);
                }
            }

            return ret;
        }

        public void QueryData(String strScript, ref QueryDataResult result)
        {
            // Results are appended to the passed object. A reused result gets a second copy of
            // Fields and extra rows.
            using (SqlConnection conn = new SqlConnection(_dbInfo.Conn_Str))
            {
                conn.Open();
                SqlCommand myCommand = new SqlCommand(strScript, conn);
                SqlDataReader reader = myCommand.ExecuteReader();

                // Field names are captured only from the first row of the first result set. If
                // that set is empty, Fields stays empty while rows from later sets are still
                // added.
                if (reader.Read())
                {
                    QueryDataRow row = new QueryDataRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Names are trimmed here, whereas the ODBC and QueryDataEx overloads keep
                        // them as returned.
                        result.Fields.Add(reader.GetName(i).Trim());
                        // ToString turns DBNull into an empty string, so NULL and empty text look
                        // the same afterwards.
                        row.Add(reader.GetValue(i).ToString());
                    }
                    result.Add(row);
                }

                // Later result sets are appended to the same row list under the first set's field
                // names. Their column count is not checked against Fields.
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

                reader.Close();
                conn.Close();
            }
        }

        public void QueryData(String strScript, ref QueryDataResult result, ref CursorData cursor)
        {
            using (OdbcConnection conn = new OdbcConnection(_dbInfo.Conn_Str))
            {
                conn.Open();
                OdbcCommand myCommand = new OdbcCommand(strScript, conn);
                OdbcDataReader reader = myCommand.ExecuteReader();
            
                int focusfieldindex=-1;
                if (reader.Read())
                {
                    QueryDataRow row = new QueryDataRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        result.Fields.Add(reader.GetName(i));

                        // If several columns share the cursor name, the last one wins.
                        if (result.Fields[i] == cursor._strField)
                        { 
                            focusfieldindex = i;
                            row.Add(reader.GetValue(i).ToString());
                        }
                        else
                            row.Add(reader.GetValue(i).ToString());
                    }
                    // When the cursor column is absent, _idxField keeps whatever it held before
                    // this query.
                    if (focusfieldindex !=-1)
                    {
                        cursor._idxField = focusfieldindex;
                    }
                    result.Add(row);
                }

                do
                {
                    while (reader.Read())
                    {
                        QueryDataRow row = new QueryDataRow();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (i < result.Fields.Count && result.Fields[i] == cursor._strField)
                                row.Add(reader.GetValue(i).ToString());
                            else
                                row.Add(reader.GetValue(i).ToString());
                        }
                        result.Add(row);
                    }
                } while (reader.NextResult());

                reader.Close();
                conn.Close();
            }

        }

        public void QueryDataEx(String strScript, ref QueryDataResult result, ref CursorDataEx cursorEx)
        {
            Logger.Instance.DebugFormat("SQL:QueryDataEx");
            using (SqlConnection conn = new SqlConnection(_dbInfo.Conn_Str))
            {
                conn.Open();
                SqlCommand myCommand = new SqlCommand(strScript, conn);
                SqlDataReader reader = myCommand.ExecuteReader();

                if (reader.Read())
                {
                    QueryDataRow row = new QueryDataRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        result.Fields.Add(reader.GetName(i));
                        // Each column is given to at most one cursor: the first still-unlocated
                        // cursor with that name. Two cursors with the same name therefore bind to
                        // successive matching columns.
                        for (int jj = 0; jj < cursorEx.Count; jj++)
                        {
                            CursorData cursor = cursorEx[jj];     // Get focus cursor information
                            // Cursors that already have an index keep it. A query with a different
                            // column order does not relocate them unless the index is reset to -1
                            // first.
                            if (cursor._idxField == -1 && result.Fields[i] == cursor._strField)
                            {
                                cursor._idxField = i;
                                break;
                            }
                        }
                        row.Add(reader.GetValue(i).ToString());
                    }
                    result.Add(row);
                }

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

                reader.Close();
                conn.Close();
            }
        }

        /// <summary>
        /// Querying data from the database according to the SQL items in the config file.
        /// The cursor is a multicursor here.
        /// </summary>
        /// <param name="sectionName"> field mapping section name in the configuration file </param>
        /// <param name="strScript"></param>
        /// <param name="result"> query result  </param>
        /// <param name="cursorEx"> multicursor of query results  </param>
        public void QueryDataEx(String sectionName, String strScript, ref QueryDataResult result, ref CursorDataEx cursorEx)
        {
            Logger.Instance.DebugFormat("SQL:QueryDataEx");
            using (SqlConnection conn = new SqlConnection(_dbInfo.Conn_Str))
            {
                conn.Open();
                SqlCommand myCommand = new SqlCommand(strScript, conn);
                SqlDataReader reader = myCommand.ExecuteReader();

                if (reader.Read())
                {
                    QueryDataRow row = new QueryDataRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        result.Fields.Add( reader.GetName(i) );
                        for (int jj = 0; jj < cursorEx.Count; jj++ )
                        {
                            CursorData cursor = cursorEx[jj];     // Get focus cursor information
                            if (cursor._idxField == -1 && result.Fields[i] == cursor._strField )
                            {
                                cursor._idxField = i;
                                break;
                            }
                        }
                        row.Add(reader.GetValue(i).ToString());
                    }
                    result.Add(row);
                }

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

                reader.Close();
                conn.Close();
            }
        }

        /// <summary>
        /// Querying data from the database according to the SQL items in the configure file and the sectionName item
        /// </summary>
        /// <param name="sectionName"> field mapping section name in the configuration file </param>
        /// <param name="strScript"></param>
        /// <param name="result"> query result  </param>
        /// <param name="cursor"> cursor of query results  </param>
        public void QueryData(String sectionName, String strScript, ref QueryDataResult result, ref CursorData cursor)
        {
            using (SqlConnection conn = new SqlConnection(_dbInfo.Conn_Str))
            {
                conn.Open();
                SqlCommand myCommand = new SqlCommand(strScript, conn);
                SqlDataReader reader = myCommand.ExecuteReader();

                int focusfieldindex = -1;
                if (reader.Read())
                {
                    // The configuration section is read only when the query returns at least one
                    // row.
                    FormatConfiguration section = null;
                    if (sectionName != string.Empty)
                    {
                        Logger.Instance.DebugFormat("SQL:QueryData::scetion name : {0}", sectionName);
                        section = (FormatConfiguration)ConfigurationManager.GetSection(sectionName);
                    }
                    QueryDataRow row = new QueryDataRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {

                        String strField = reader.GetName(i).Trim();
                        
                        Logger.Instance.DebugFormat("SQL:QueryData::field name : {0}", strField);
                        
                        // if section is not null(i.e query items are defined in the configure file)
                        if (section != null)
                        {
                            // An unmapped column, or a blank Key, falls back to the trimmed column
                            // name. Fields therefore keeps exactly one entry per column, unlike
                            // Fields2Keys.
                            if (null != section.Formats[strField] && null != section.Formats[strField].Key)
                            { 
                                Logger.Instance.DebugFormat("SQL:QueryData::custom Key name : {0}", section.Formats[strField].Key);
                                if (section.Formats[strField].Key.Trim() != string.Empty)
                                {
                                    result.Fields.Add(section.Formats[strField].Key.Trim());
                                }
                                else
                                {
                                    result.Fields.Add(strField);
                                }
                            }
                            else
                            {
                                result.Fields.Add(strField);
                            }
                        }
                        else
                        {
                            result.Fields.Add(strField);
                        }

                        // The cursor is matched against the raw column name, not the mapped key
                        // now stored in Fields.
                        if (strField == cursor._strField)
                        {
                            focusfieldindex = i;
                            row.Add(reader.GetValue(i).ToString());
                        }
                        else
                            row.Add(reader.GetValue(i).ToString());
                    }
                    if (focusfieldindex != -1)
                    {
                        cursor._idxField = focusfieldindex;
                    }
                    result.Add(row);
                }

                do
                {
                    while (reader.Read())
                    {
                        QueryDataRow row = new QueryDataRow();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (i < result.Fields.Count && result.Fields[i] == cursor._strField)
                                row.Add(reader.GetValue(i).ToString());
                            else
                                row.Add(reader.GetValue(i).ToString());
                        }
                        result.Add(row);
                    }
                } while (reader.NextResult());

                reader.Close();
                conn.Close();
            }
        }        

        /// <summary>
        /// Always returns an empty array.
        /// </summary>
        public string[] GetServerAgentIDs()
        {
            List<string> ltRes = new List<string>();

            return ltRes.ToArray();
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }

}
