/*
 * Reads connection settings from the registry and a DataSource.xml file, builds a SQL Server
 * connection string, and can impersonate a Windows account while opening connections. It then
 * queries the catalog for the tables, columns, primary keys and indexes of one schema and builds a
 * DBSchema XML document from them. Main loads a reference schema file and takes the schema name
 * from its root. It exports the live schema, compares each reference table's fields and indexes
 * with the exported table, applying exception settings, and saves the exported tables, with
 * additions from settings, as a new schema file. It then prints whether the schema is compatible.
 * The constructor must finish before GenerateDatabaseSchemaXml runs, and that method fills the
 * instance's single document, so it belongs to one call per instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Microsoft.Win32;
using log4net;
using Logger = AlmeZo.CALLEDOR.SPSTool.Logger;
using DBSchemaExporter.Properties;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.DBSchemaExporter
{
    /// <summary>
    /// Both constructors are private, so instances are created only inside this class; Main creates
    /// one per run and uses it for the export, the comparisons and the additions.
    /// </summary>
    public  class DBSchemaExporter
    {
        /// <summary>
        /// One static logger shared by every instance and by the static Main.
        /// </summary>
        static private ILog m_log = Logger.Instance;

        /// <summary>
        /// Built once in the constructor; each query method opens its own connection from this
        /// string.
        /// </summary>
        private String m_strConn;
        /// <summary>
        /// Target of GenerateDatabaseSchemaXml; the field and index builders reach it through
        /// elmTable.OwnerDocument.
        /// </summary>
        private XmlDocument m_doc;
        private String m_strSchemaName;
        /// <summary>
        /// True only when the registry value SQLWinAccount is the string "1"; it picks the
        /// connection-string branch and decides whether each Open runs under impersonation.
        /// </summary>
        private bool m_bWindowsAuthentication;
        /// <summary>
        /// Set only when the registry holds a SQLServer value; otherwise it stays null.
        /// </summary>
        private string m_strSQLServer;
        private string m_strDBName;
        private string m_strUserID;
        /// <summary>
        /// Decrypted password from DataSource.xml, used for the SQL login or for the Windows logon
        /// token.
        /// </summary>
        private string m_strPassword;
        /// <summary>
        /// Filled by CreateWinAuthToken in the constructor and read by every query method before
        /// Open; it stays null when Windows authentication is off.
        /// </summary>
        private ImpersonateUser.SafeTokenHandle m_phWinToken = null;

        /// <summary>
        /// Same setup as the schema-name constructor, except m_strSchemaName stays null.
        /// </summary>
        private DBSchemaExporter()
        {
            // Has to run before GenerateSQLConnectionString, which reads the server, database,
            // user and password fields this fills.
            GetDataSourceInfo();
            m_strConn = GenerateSQLConnectionString();
            m_doc = new XmlDocument();
            if (m_bWindowsAuthentication)
            {
                // Splits the account on a backslash: "DOM\\acct" gives domain "DOM" and user
                // "acct"; a name with no backslash is taken whole as the user, with an empty
                // domain.
                string[] tmpStrs = m_strUserID.Split('\\');
                string userName = tmpStrs[0];
                string domainName = string.Empty;
                if (tmpStrs.Length > 1)
                {
                    domainName = tmpStrs[0];
                    userName = tmpStrs[1];
                }
                // A return of zero is treated as success, and the token comes back through the out
                // parameter into m_phWinToken; any other value is logged as an error code.
                int LastError = ImpersonateUser.CreateWinAuthToken(userName, domainName, m_strPassword, out m_phWinToken);
                if (LastError == 0)
                {
                    m_log.Error(String.Format("Create impersonate token succeed! domain:{0}, user:{1}",domainName, userName));
                }
                else
                {
                    m_log.Error(String.Format("Create impersonate token failed!, LastError={0}",LastError));
                    return;
                }
            }
        }

        /// <summary>
        /// Constructor used by Main; the schema name passed in limits every later query.
        /// </summary>
        private DBSchemaExporter(String strSchemaName)
        {
            // Registry and file settings are read before the connection string is built from them.
            GetDataSourceInfo();
            m_strConn = GenerateSQLConnectionString();
            m_doc = new XmlDocument();
            // Stored before any query runs, because every catalog query binds this value.
            m_strSchemaName = strSchemaName;
            if (m_bWindowsAuthentication)
            {
                // Same account split as the other constructor: "DOM\\acct" gives domain "DOM" and
                // user "acct"; without a backslash the whole string is the user.
                string[] tmpStrs = m_strUserID.Split('\\');
                string userName = tmpStrs[0];
                string domainName = string.Empty;
                if (tmpStrs.Length > 1)
                {
                    domainName = tmpStrs[0];
                    userName = tmpStrs[1];
                }
                // The token is created once here and reused for each later connection open.
                int LastError = ImpersonateUser.CreateWinAuthToken(userName, domainName, m_strPassword, out m_phWinToken);
                if (LastError == 0)
                {
                    m_log.Error(String.Format("Create impersonate token succeed! domain:{0}, user:{1}", domainName, userName));
                }
                else
                {
                    m_log.Error(String.Format("Create impersonate token failed!, LastError={0}", LastError));
                    return;
                }
            }
        }

        /// <summary>
        /// Fills the server, database and authentication fields from the local-machine registry,
        /// then the user and password from DataSource.xml in the HomeDirectory folder. Values that
        /// are absent keep their defaults: null strings and false.
        /// </summary>
        private void GetDataSourceInfo()
        {
            // OpenSubKey returns null when the key does not exist, so the first GetValue call
            // would then throw and construction fails.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\AlmeZo\\TVCS");
            if (rk.GetValue("SQLServer") != null)
            {
                m_strSQLServer = (string)rk.GetValue("SQLServer");
            }
            // Read without a presence check, so a missing DBName leaves the field null.
            m_strDBName = (string)rk.GetValue("DBName");
            if (rk.GetValue("SQLWinAccount") != null)
            {
                // Any value other than the exact string "1" means SQL authentication.
                m_bWindowsAuthentication = ((string)rk.GetValue("SQLWinAccount")) == "1";
            }
            string strHomeDirectory = (string)rk.GetValue("HomeDirectory");
            // With no HomeDirectory, the user and password stay null and the connection string is
            // built without them.
            if (!string.IsNullOrEmpty(strHomeDirectory))
            {
                // FileMode.Open throws if DataSource.xml is missing; FileShare.ReadWrite lets the
                // file be read while another process has it open for writing.
                using (StreamReader TextReader = new StreamReader(new FileStream(Path.Combine(strHomeDirectory, "DataSource.xml"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    XPathDocument docSrc = new XPathDocument(TextReader);
                    // Selects every Source element under the DataSource root.
                    XPathNodeIterator Nodes = docSrc.CreateNavigator().Select("/DataSource/Source");
                    if (Nodes == null)
                    {
                        return;
                    }
                    // Moves to the first match, so only the first Source element supplies
                    // credentials.
                    Nodes.MoveNext();
                    m_strUserID = Nodes.Current.GetAttribute("ID", "");
                    EncryptDecrypt objEncryptDecrypt = new EncryptDecrypt();
                    // The Password attribute is stored encoded, and EncryptDecrypt.NewDecryptStr
                    // turns it into the value used to log in.
                    m_strPassword = objEncryptDecrypt.NewDecryptStr(Nodes.Current.GetAttribute("Password", ""));
                }
            }
        }

        /// <summary>
        /// Builds the connection string from the fields GetDataSourceInfo filled. Both branches set
        /// the same builder properties; the Windows branch starts from Integrated Security=SSPI and
        /// turns a null or empty password into "".
        /// </summary>
        private String GenerateSQLConnectionString()
        {
            String strConn = string.Empty;
            if (m_bWindowsAuthentication)
            {
                SqlConnectionStringBuilder cnnBuilder = new SqlConnectionStringBuilder("Integrated Security=SSPI;");
                // With PersistSecurityInfo off, ADO.NET drops the password from the connection's
                // ConnectionString once the connection is open.
                cnnBuilder.PersistSecurityInfo = false;
                cnnBuilder.UserID = m_strUserID;
                cnnBuilder.Password = string.IsNullOrEmpty(m_strPassword) ? "" : m_strPassword;
                cnnBuilder.InitialCatalog = m_strDBName;
                cnnBuilder.DataSource = m_strSQLServer;
                // Pooling is off, so each query method opens a fresh physical connection and
                // closes it when its using block ends.
                cnnBuilder.Pooling = false;
                cnnBuilder.ConnectRetryCount = 3;
                cnnBuilder.ConnectRetryInterval = 30;
                // The timeout is derived from the retry settings: 3 retries × 30 seconds gives a
                // 90-second connect timeout.
                cnnBuilder.ConnectTimeout = cnnBuilder.ConnectRetryCount * cnnBuilder.ConnectRetryInterval;
                strConn = cnnBuilder.ConnectionString;
            }
            else
            {
                // SQL authentication branch: the login is the ID and decrypted password from
                // DataSource.xml.
                SqlConnectionStringBuilder cnnBuilder = new SqlConnectionStringBuilder();

                cnnBuilder.PersistSecurityInfo = false;
                cnnBuilder.UserID = m_strUserID;
                cnnBuilder.Password = m_strPassword;
                cnnBuilder.InitialCatalog = m_strDBName;
                cnnBuilder.DataSource = m_strSQLServer;
                cnnBuilder.Pooling = false;
                cnnBuilder.ConnectRetryCount = 3;
                cnnBuilder.ConnectRetryInterval = 30;
                // Same derivation as the Windows branch: 3 × 30 gives 90 seconds.
                cnnBuilder.ConnectTimeout = cnnBuilder.ConnectRetryCount * cnnBuilder.ConnectRetryInterval;
                strConn = cnnBuilder.ConnectionString;
            }

            return strConn;
        }

        /// <summary>
        /// Builds the DBSchema/Database/SchemaTable/SchemaGroup skeleton and loads four result
        /// sets, one query each, for the whole schema. It then filters those rows in memory for
        /// each table, so the number of round trips does not grow with the number of tables.
        /// </summary>
        public XmlDocument GenerateDatabaseSchemaXml()
        {
            XmlElement elmRoot = m_doc.CreateElement("DBSchema");
            XmlElement elmDatabase = m_doc.CreateElement("Database");
            XmlElement elmSchemaTable = m_doc.CreateElement("SchemaTable");
            XmlElement elmSchemaGroup = m_doc.CreateElement("SchemaGroup");
            // This gives m_doc its document element; a second call on the same instance would try
            // to append a second root, which XmlDocument rejects.
            m_doc.AppendChild(elmRoot);
            elmRoot.AppendChild(elmDatabase);
            elmDatabase.AppendChild(elmSchemaTable);
            elmSchemaTable.AppendChild(elmSchemaGroup);
            // Main reads this same Name attribute from the reference file to pick the schema to
            // export.
            elmRoot.SetAttribute("Name", m_strSchemaName);

            // The query sorts by name, so Table elements come out in alphabetical order.
            List<string> listTableNames = QueryAllTableNames();

            // Indexes, primary keys and columns are each loaded once for every table in the schema
            // and filtered per table below.
            DataTable dtFromAllIndeces = GetAllIndeces();
            DataTable dtFromAllPrimaryKeys = GetAllPrimaryKeys();
            DataTable dtFromAllFields = GetAllFields();

            // Inside each Table element, all Attribute children are written before any Index
            // child.
            foreach (string tableName in listTableNames)
            {
                XmlElement elmTable = m_doc.CreateElement("Table");
                elmSchemaGroup.AppendChild(elmTable);
                elmTable.SetAttribute("Name", tableName);
                
                // #2, Create table fields based on the queries
                HashSet<string> pkFieldNames = GetPrimaryKeyFieldNamesForTable(dtFromAllPrimaryKeys, tableName);

                // Append all the table fields by finding dtFromAllFields[TableName = $table$];
                CreateXmlTableFields(dtFromAllFields, pkFieldNames, tableName, elmTable);

                // #2, Create table indeces based on the queries
                CreateXmlTableIndeces(dtFromAllIndeces, tableName, elmTable);
            }
            return m_doc;
        }

        /// <summary>
        /// Returns one row per index column for every table in the schema, with the table name,
        /// index name, column name, a Clustered or Non-clustered label, a Unique or Non-Unique
        /// label, and whether the column is an included column. Index names starting with "PK__"
        /// are left out by the SUBSTRING test.
        /// </summary>
        private DataTable GetAllIndeces()
        {
            try
            {
                using (SqlConnection SqlCon = new SqlConnection(m_strConn))
                {
                    // A using statement accepts null and then disposes nothing. Impersonation
                    // covers only Open, because integrated security logs in when the connection
                    // opens, and the identity is reverted as soon as this block ends.
                    using (m_bWindowsAuthentication ? WindowsIdentity.Impersonate(m_phWinToken.DangerousGetHandle()) : null)
                    {
                        SqlCon.Open();
                    }

                    // NOLOCK reads the catalog views without taking shared locks.
                    SqlCommand SqlCmd = new SqlCommand(@"SELECT
                                    O.name AS TableName, 
                                    SI.name AS IndexName, 
                                    SC.name AS IndexKeyColumn,
                                    convert(nvarchar(16),
                                    case when (SI.type = 0) then 'Heap'
                                         when (SI.type = 1) then 'Clustered'
                                         else 'Non-clustered'
                                    end ) AS ClusterType,
                                    convert(nvarchar(16),
                                   case when (SI.is_unique = 1) then 'Unique'
                                        else 'Non-Unique'
                                   end) AS IsUnique,
                                   SIC.is_included_column AS IsInculdedColumn	
                            FROM SYS.OBJECTS O WITH(NOLOCK)
                                   INNER JOIN SYS.SCHEMAS S WITH(NOLOCK) ON S.schema_id = O.schema_id
                                   INNER JOIN sys.indexes SI WITH(NOLOCK) ON (SI.object_id = O.object_id) AND (SUBSTRING(SI.name, 0,5) <> 'PK__')
								   INNER JOIN sys.index_columns SIC WITH(NOLOCK) ON SIC.object_id = SI.object_id AND SIC.index_id = SI.index_id
                                   INNER JOIN sys.columns SC WITH(NOLOCK) ON SC.object_id = SI.object_id AND SC.column_id = SIC.column_id
                            WHERE S.name=@SchemaName", SqlCon);

                    // The schema name is passed as an NVarChar(128) parameter, the length of a SQL
                    // Server identifier.
                    SqlCmd.Parameters.Add("@SchemaName", SqlDbType.NVarChar, 128).Value = m_strSchemaName;
                    SqlDataAdapter SqlAdp = new SqlDataAdapter(SqlCmd);
                    DataTable DT_Indeces = new DataTable("Indeces");
                    // The connection is already open, so Fill leaves it open and the outer using
                    // closes it.
                    SqlAdp.Fill(DT_Indeces);
                    return DT_Indeces;
                }
            }
            catch (SqlException se)
            {
                m_log.ErrorFormat("SQL Exception: {0}, strQueryStmt: {1}", se.Message, @"SELECT
                                    O.name AS TableName, 
                                    SI.name AS IndexName, 
                                    SC.name AS IndexKeyColumn,
                                    convert(nvarchar(16),
                                    case when (SI.type = 0) then 'Heap'
                                         when (SI.type = 1) then 'Clustered'
                                         else 'Non-clustered'
                                    end ) AS ClusterType,
                                    convert(nvarchar(16),
                                   case when (SI.is_unique = 1) then 'Unique'
                                        else 'Non-Unique'
                                   end) AS IsUnique,
                                   SIC.is_included_column AS IsInculdedColumn	
                            FROM SYS.OBJECTS O WITH(NOLOCK)
                                   INNER JOIN SYS.SCHEMAS S WITH(NOLOCK) ON S.schema_id = O.schema_id
                                   INNER JOIN sys.indexes SI WITH(NOLOCK) ON (SI.object_id = O.object_id) AND (SUBSTRING(SI.name, 0,5) <> 'PK__')
								   INNER JOIN sys.index_columns SIC WITH(NOLOCK) ON SIC.object_id = SI.object_id AND SIC.index_id = SI.index_id
                                   INNER JOIN sys.columns SC WITH(NOLOCK) ON SC.object_id = SI.object_id AND SC.column_id = SIC.column_id
                            WHERE S.name=@SchemaName");
                throw;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("Exception: {0}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns one row per column of each primary-key constraint in the schema, as TableName
        /// and PK_name. It pairs each primary-key constraint with its index by name and parent
        /// object, then reads that index's key columns.
        /// </summary>
        private DataTable GetAllPrimaryKeys()
        {
            try
            {
                using (SqlConnection SqlCon = new SqlConnection(m_strConn))
                {
                    // Same pattern as the other queries: the impersonation context lives only
                    // while the connection opens.
                    using (m_bWindowsAuthentication ? WindowsIdentity.Impersonate(m_phWinToken.DangerousGetHandle()) : null)
                    {
                        SqlCon.Open();
                    }

                    SqlCommand SqlCmd = new SqlCommand(@"SELECT
                                    o.name as TableName,
                                    c.name as PK_name
                                FROM sysindexes i with (NOLOCK)
                                    join sys.objects pk with (NOLOCK) ON i.name = pk.name AND pk.parent_object_id = i.id AND pk.type = 'PK'
                                    join sys.schemas s with (NOLOCK) ON s.schema_id = pk.schema_id
                                    join sysindexkeys ik with (NOLOCK) ON i.id = ik.id and i.indid = ik.indid
                                    join syscolumns c with (NOLOCK) ON ik.id = c.id AND ik.colid = c.colid
                                    join sys.objects o with (NOLOCK) ON i.id = o.object_id
                                 WHERE s.name=@SchemaName", SqlCon);

                    // Same @SchemaName binding as the other catalog queries.
                    SqlCmd.Parameters.Add("@SchemaName", SqlDbType.NVarChar, 128).Value = m_strSchemaName;
                    SqlDataAdapter SqlAdp = new SqlDataAdapter(SqlCmd);
                    DataTable DT_PKeys = new DataTable("PrimaryKeys");
                    SqlAdp.Fill(DT_PKeys);
                    return DT_PKeys;
                }  
            }
            catch (SqlException se)
            {
                m_log.ErrorFormat("SQL Exception: {0}, strQueryStmt: {1}", se.Message, @"SELECT
                                    o.name as TableName,
                                    c.name as PK_name
                                FROM sysindexes i with (NOLOCK)
                                    join sys.objects pk with (NOLOCK) ON i.name = pk.name AND pk.parent_object_id = i.id AND pk.type = 'PK'
                                    join sys.schemas s with (NOLOCK) ON s.schema_id = pk.schema_id
                                    join sysindexkeys ik with (NOLOCK) ON i.id = ik.id and i.indid = ik.indid
                                    join syscolumns c with (NOLOCK) ON ik.id = c.id AND ik.colid = c.colid
                                    join sys.objects o with (NOLOCK) ON i.id = o.object_id
                                 WHERE s.name=@SchemaName");
                throw;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("Exception: {0}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns one row per column for every table in the schema, ordered by column id. For
        /// nchar and nvarchar the byte length is halved into characters, so nvarchar(50) with 100
        /// bytes reports 50. Increment holds the identity increment for identity columns and 0
        /// otherwise. DefaultTypeLength is the type's own length in systypes, which
        /// CreateXmlTableFields compares against.
        /// </summary>
        private DataTable GetAllFields()
        {
            try
            {
                using (SqlConnection SqlCon = new SqlConnection(m_strConn))
                {
                    // Opens under the impersonated identity when Windows authentication is on.
                    using (m_bWindowsAuthentication ? WindowsIdentity.Impersonate(m_phWinToken.DangerousGetHandle()) : null)
                    {
                        SqlCon.Open();
                    }
                    // SQL Reference: http://msdn.microsoft.com/en-us/library/ms187016.aspx
                    SqlCommand SqlCmd = new SqlCommand(@"SELECT
                                    TableName = O.name,
                                    Column_Name = c.name,
                                    Type = st.name,
                                    Length = case when bt.name in (N'nchar', N'nvarchar') then c.length/2 else c.length end,
                                    DefaultTypeLength = st.length,
                                    Increment = case when (ColumnProperty(O.object_id, c.name, N'IsIdentity') <> 0) then CONVERT(nvarchar(40), ident_incr(QUOTENAME(S.name) + N'.' + QUOTENAME(O.name))) else 0 end,
                                    isNullable = ISNULL(ColumnProperty(O.object_id, c.name, N'AllowsNull'), 0),
                                    isIdentity = case when (0 & 0x40000000 = 0) then ISNULL(ColumnProperty(O.object_id, c.name, N'IsIdentity'), 0) else 0 end,
                                    Default_Value = case when t.text is null then '' else replace(replace(case when (CHARINDEX('AS ', t.text)=0) then RTRIM(t.text) else RTRIM(SUBSTRING( t.text, CHARINDEX('AS ', t.text) + 3, LEN(t.text) - (CHARINDEX('AS ', t.text) + 3))) end, char(13), ''), char(10), '') end
                                FROM dbo.syscolumns c with (NOLOCK)
                                    LEFT OUTER JOIN dbo.sysobjects d with (NOLOCK) ON  c.cdefault = d.id 
                                    INNER JOIN SYS.OBJECTS O WITH(NOLOCK) ON O.object_id = c.id 
                                    INNER JOIN SYS.SCHEMAS S WITH(NOLOCK) ON O.schema_id = S.schema_id
                                    JOIN dbo.systypes st with (NOLOCK) ON st.xusertype = c.xusertype 
                                    JOIN dbo.systypes bt with (NOLOCK) ON bt.xusertype = c.xtype 
                                    LEFT OUTER JOIN dbo.syscomments t with (NOLOCK) ON c.cdefault = t.id AND t.colid = 1 AND NOT EXISTS (SELECT * FROM dbo.syscomments WHERE id = c.cdefault AND colid = 2)
                                WHERE S.name = @SchemaName
                                ORDER BY c.colid", SqlCon);

                    // Binds the same schema name as the table-name query, so the columns and the
                    // table list cover the same tables.
                    SqlCmd.Parameters.Add("@SchemaName", SqlDbType.NVarChar, 128).Value = m_strSchemaName;
                    SqlDataAdapter SqlAdp = new SqlDataAdapter(SqlCmd);
                    DataTable DT_Fields = new DataTable("Fields");
                    SqlAdp.Fill(DT_Fields);
                    return DT_Fields;
                }
            }
            catch (SqlException se)
            {
                m_log.ErrorFormat("SQL Exception: {0}, strQueryStmt: {1}", se.Message, @"SELECT
                                    TableName = O.name,
                                    Column_Name = c.name,
                                    Type = st.name,
                                    Length = case when bt.name in (N'nchar', N'nvarchar') then c.length/2 else c.length end,
                                    DefaultTypeLength = st.length,
                                    Increment = case when (ColumnProperty(O.object_id, c.name, N'IsIdentity') <> 0) then CONVERT(nvarchar(40), ident_incr(QUOTENAME(S.name) + N'.' + QUOTENAME(O.name))) else 0 end,
                                    isNullable = ISNULL(ColumnProperty(O.object_id, c.name, N'AllowsNull'), 0),
                                    isIdentity = case when (0 & 0x40000000 = 0) then ISNULL(ColumnProperty(O.object_id, c.name, N'IsIdentity'), 0) else 0 end,
                                    Default_Value = case when t.text is null then '' else replace(replace(case when (CHARINDEX('AS ', t.text)=0) then RTRIM(t.text) else RTRIM(SUBSTRING( t.text, CHARINDEX('AS ', t.text) + 3, LEN(t.text) - (CHARINDEX('AS ', t.text) + 3))) end, char(13), ''), char(10), '') end
                                FROM dbo.syscolumns c with (NOLOCK)
                                    LEFT OUTER JOIN dbo.sysobjects d with (NOLOCK) ON  c.cdefault = d.id 
                                    INNER JOIN SYS.OBJECTS O WITH(NOLOCK) ON O.object_id = c.id 
                                    INNER JOIN SYS.SCHEMAS S WITH(NOLOCK) ON O.schema_id = S.schema_id
                                    JOIN dbo.systypes st with (NOLOCK) ON st.xusertype = c.xusertype 
                                    JOIN dbo.systypes bt with (NOLOCK) ON bt.xusertype = c.xtype 
                                    LEFT OUTER JOIN dbo.syscomments t with (NOLOCK) ON c.cdefault = t.id AND t.colid = 1 AND NOT EXISTS (SELECT * FROM dbo.syscomments WHERE id = c.cdefault AND colid = 2)
                                WHERE S.name = @SchemaName
                                ORDER BY c.colid");
                throw;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("Exception: {0}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Doubles single quotes so a table name can sit inside a quoted DataTable.Select filter
        /// literal: "O'Brien" becomes "O''Brien". A null value passes through unchanged.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Collects the table's primary-key column names in lower case, so the lookup in
        /// CreateXmlTableFields ignores case. Duplicate rows collapse in the set, and a table with
        /// no primary key gives an empty set, so all of its columns get KeyType "none".
        /// </summary>
        private HashSet<string> GetPrimaryKeyFieldNamesForTable(DataTable fromAllPrimaryKeys, string tableName)
        {
            HashSet<string> set = new HashSet<string>();
            foreach (DataRow row in fromAllPrimaryKeys.Select(String.Format("TableName='{0}'", EscapeFilterValue(tableName))))
            {
                set.Add(row["PK_name"].ToString().ToLower());
            }
            return set;
        }

        /// <summary>
        /// Adds one Attribute element per column row of the table, with Name, DataType, DataLength,
        /// Nullable and KeyType, in the order the rows come from the column query.
        /// </summary>
        private void CreateXmlTableFields(DataTable fromAllFields, HashSet<string> pkFieldNames, string tableName, XmlElement elmTable)
        {
            try
            {
                XmlDocument doc = elmTable.OwnerDocument;
                foreach (DataRow row in fromAllFields.Select(String.Format("TableName='{0}'", EscapeFilterValue(tableName))))
                {
                    XmlElement elmAttr = doc.CreateElement("Attribute");
                    elmTable.AppendChild(elmAttr);

                    // Column_Name
                    string column_name = row["Column_Name"].ToString();
                    elmAttr.SetAttribute("Name", column_name);

                    // Leng & DataType
                    string dataType, dataLength;
                    // Length and DefaultTypeLength arrive as database values and are converted
                    // through their string form; a value that is not an integer throws and is
                    // rethrown by the catch below.
                    int intLength = Convert.ToInt32(row["Length"].ToString());
                    int intDefaultLength = Convert.ToInt32(row["DefaultTypeLength"].ToString());

                    // A zero or negative length, as reported for max types, becomes "max". A
                    // length equal to the type's default becomes "default", for example int with 4
                    // and 4. Anything else is written as a number: varchar(50) has 50 against a
                    // type length of 8000, so it gives "50".
                    if (0 >= intLength)
                        dataLength = "max";
                    else if (intDefaultLength == intLength)
                        dataLength = "default";
                    else
                        dataLength = String.Format("{0}", intLength);

                    dataType = row["Type"].ToString();
                    // Integer types are split by identity: a non-zero Increment (for example 1)
                    // gives "seq_integer", and 0 gives "integer".
                    if (dataType.Equals("int",                 StringComparison.OrdinalIgnoreCase))
                    {
                        if (Convert.ToInt32(row["Increment"].ToString()) == 0)
                            dataType = "integer";
                        else
                            dataType = "seq_integer";
                    }
                    else if (dataType.Equals("bigint",         StringComparison.OrdinalIgnoreCase))
                    {
                        if (Convert.ToInt32(row["Increment"].ToString()) == 0)
                            dataType = "bigint";
                        else
                            dataType = "seq_biginteger";
                    }
                    else if (dataType.Equals("tinyint",        StringComparison.OrdinalIgnoreCase)) dataType = "unsignedByte";
                    else if (dataType.Equals("datetime",       StringComparison.OrdinalIgnoreCase)) dataType = "date_time";
                    else if (dataType.Equals("varchar",        StringComparison.OrdinalIgnoreCase)) dataType = "string";
                    else if (dataType.Equals("nvarchar",       StringComparison.OrdinalIgnoreCase)) dataType = "unicode_string";
                    else if (dataType.Equals("bit",            StringComparison.OrdinalIgnoreCase)) dataType = "boolean";
                    else if (dataType.Equals("image",          StringComparison.OrdinalIgnoreCase)) dataType = "blob";
                    else if (dataType.Equals("uniqueidentifier", StringComparison.OrdinalIgnoreCase)) dataType = "unique_identifier";
                    else if (dataType.Equals("char",           StringComparison.OrdinalIgnoreCase) && intLength == 36)
                    {
                        dataLength = "default";
                        dataType = "guid";
                    }
                    elmAttr.SetAttribute("DataType", dataType);
                    elmAttr.SetAttribute("DataLength", dataLength);

                    // Nullable & KeyType
                    string nullable = (1 == Convert.ToInt32(row["isNullable"].ToString())) ? "true" : "false";
                    elmAttr.SetAttribute("Nullable", nullable);

                    // The column name is lowercased to match the lowercased set of primary-key
                    // names.
                    string keyType = pkFieldNames.Contains(column_name.ToLower()) ? "primary" : "none";
                    elmAttr.SetAttribute("KeyType", keyType);
                }
             }
            catch (Exception e)
            {
                m_log.ErrorFormat("Exception: {0}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Turns the table's index rows into Index elements. A new Index starts whenever the index
        /// name differs, ignoring case, from the previous row's, and each row adds one key-column
        /// or included-column child to the current Index. This relies on the rows of each index
        /// being adjacent in the result.
        /// </summary>
        private void CreateXmlTableIndeces(DataTable fromAllIndeces, string tableName, XmlElement elmTable)
        {
            try
            {
                XmlDocument doc = elmTable.OwnerDocument;
                // The filtered rows come from the index query, which already holds one row per
                // index column.
                DataRow[] selectedRows = fromAllIndeces.Select(String.Format("TableName='{0}'", EscapeFilterValue(tableName)));
                string previousIndexName = null;
                XmlElement previousIndexElem = null;
                foreach (DataRow row in selectedRows)
                {
                    // The first row, or a change of index name, starts a new Index element; rows
                    // with the same name add columns to the element already open.
                    if (previousIndexName == null || !previousIndexName.Equals(row["IndexName"].ToString(), System.StringComparison.OrdinalIgnoreCase))
                    {
                        // Create the index element
                        previousIndexName = row["IndexName"].ToString();

                        previousIndexElem = doc.CreateElement("Index");
                        elmTable.AppendChild(previousIndexElem);
                        previousIndexElem.SetAttribute("Name", previousIndexName);

                        // Unique and Clustered come from the text labels the query produced,
                        // compared without regard to case; any other label gives "false".
                        string unique = row["IsUnique"].ToString().Equals("Unique",    System. StringComparison.OrdinalIgnoreCase) ? "true" : "false";
                        previousIndexElem.SetAttribute("Unique", unique);

                        string clustered = row["ClusterType"].ToString().Equals("Clustered", System.StringComparison.OrdinalIgnoreCase) ? "true" : "false";
                        previousIndexElem.SetAttribute("Clustered", clustered);
                    }
                    string indexAttributesType = null;
                    // The bit column's string form is "True" or "False", which Convert.ToBoolean
                    // parses.
                    if (Convert.ToBoolean(row["IsInculdedColumn"].ToString()))
                    {
                        indexAttributesType = "IncludeAttribute";
                    }
                    else
                    {
                        indexAttributesType = "IndexAttribute";
                    }
                    // Key columns become IndexAttribute and included columns become
                    // IncludeAttribute, both under the Index opened for this index name.
                    XmlElement elmIdxAttr = doc.CreateElement(indexAttributesType);
                    previousIndexElem.AppendChild(elmIdxAttr);
                    elmIdxAttr.SetAttribute("Name", row["IndexKeyColumn"].ToString());
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("Exception: {0}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns the names of the user tables (type 'U') in the schema, sorted by name, leaving
        /// out the three names in the NOT IN list. An empty schema gives an empty list and an empty
        /// SchemaGroup.
        /// </summary>
        private List<string> QueryAllTableNames()
        {
            List<string> list = new List<string>();

            try
            {
                using (SqlConnection SqlCon = new SqlConnection(m_strConn))
                {
                    // Impersonates only while the connection opens, as the other query methods do.
                    using (m_bWindowsAuthentication ? WindowsIdentity.Impersonate(m_phWinToken.DangerousGetHandle()) : null)
                    {
                        SqlCon.Open();
                    }
                    // SQL Reference: http://msdn.microsoft.com/en-us/library/ms177596.aspx
                    SqlCommand SqlCmd = new SqlCommand(@"SELECT
                                   A.name AS TABLE_NAME
                               FROM SYS.OBJECTS A
                               INNER JOIN
                                   SYS.SCHEMAS B ON A.schema_id=B.schema_id
                               WHERE
                                   A.name NOT IN ('dtproperties', 'sysconstraints', 'syssegments') AND
                                   A.type = 'U' AND
                                   B.name = @SchemaName
                               ORDER BY TABLE_NAME", SqlCon);
                    // Binds the schema name as an NVarChar parameter of size 64.
                    SqlCmd.Parameters.Add("@SchemaName", SqlDbType.NVarChar, 64).Value = m_strSchemaName;
                    SqlDataAdapter SqlAdp = new SqlDataAdapter(SqlCmd);
                    DataTable DT = new DataTable();
                    SqlAdp.Fill(DT);
                    // The list keeps the ORDER BY order, which sets the order of Table elements in
                    // the export.
                    foreach (DataRow row in DT.Rows)
                    {
                        list.Add(row["TABLE_NAME"].ToString());
                    }
                }
            }
            catch (SqlException se)
            {
                m_log.ErrorFormat("SQL Exception: {0}, strQueryStmt: {1}", se.Message, @"SELECT
                                   A.name AS TABLE_NAME
                               FROM SYS.OBJECTS A
                               INNER JOIN
                                   SYS.SCHEMAS B ON A.schema_id=B.schema_id
                               WHERE
                                   A.name NOT IN ('dtproperties', 'sysconstraints', 'syssegments') AND
                                   A.type = 'U' AND
                                   B.name = @SchemaName
                               ORDER BY TABLE_NAME");
                throw;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("Exception: {0}", e.Message);
                throw;
            }

            return list;
        }

        /// <summary>
        /// Compares the Index children of reference table A with exported table B. If the exception
        /// table lists any Index element, the check is skipped and true is returned; a different
        /// index count returns false at once. Otherwise every index of A is checked by name, and
        /// mismatches are logged and counted without stopping, so one run reports them all.
        /// </summary>
        private Boolean CompareTableIndexes(XmlNode tbA, XmlNode tbB, XmlNode tbException)
        {
            // Name
            string tableNameA = tbA.Attributes["Name"].Value;

            // Index
            XmlNodeList listA = tbA.SelectNodes("Index");
            // B is the exported table from the database, not the copy that receives the additions.
            XmlNodeList listB = tbB.SelectNodes("Index");
            if (tbException != null && 0 < tbException.SelectNodes("Index").Count)
            {
                m_log.DebugFormat("[Idx][Skip] {0}. Skip index checking", tableNameA);
                return true;
            }

            // The counts are compared before any name matching, so an extra or missing index on
            // either side fails the table.
            if (listA.Count != listB.Count)
            {
                m_log.WarnFormat("[Idx] {0}.idx A.Count:{1} != B.Count:{2}", tableNameA, listA.Count, listB.Count);
                return false;
            }

            Boolean bRes = true;

            // (...) | Idx[] | IdxAttr[] | IncludeAttr[]
            foreach (XmlNode A_node in listA)
            {
                // An index in A with no Name attribute cannot be matched and counts as a mismatch.
                if (A_node.Attributes["Name"] == null)
                {
                    bRes = false;
                    continue;
                }

                String strIdxName = A_node.Attributes["Name"].Value;
                if (tbException != null && null != tbException.SelectSingleNode(String.Format("Index[@Name=\"{0}\"]", strIdxName)))
                    continue;

                // The index is looked up by XPath string equality, so the name must match exactly,
                // including case.
                XmlNode B_node = tbB.SelectSingleNode(String.Format("Index[@Name=\"{0}\"]", strIdxName));
                if (null == B_node)
                {
                    m_log.WarnFormat("[Idx] B have no index named: {0}", strIdxName);
                    bRes = false;
                    continue;
                }

                try
                {
                    // When only one side has Unique, the missing attribute counts as "false": A
                    // lacking it while B says "false" matches, but B saying "true" does not.
                    if (null != A_node.Attributes["Unique"] && null != B_node.Attributes["Unique"])
                    {
                        string strUniqueA = A_node.Attributes["Unique"].Value;
                        string strUniqueB = B_node.Attributes["Unique"].Value;
                        if (!strUniqueA.Equals(strUniqueB, System.StringComparison.OrdinalIgnoreCase))
                        {
                            m_log.WarnFormat("[Idx] {0}.{1}, A.Unique:{2}, B.Unique:{3}", tableNameA, strIdxName, strUniqueA, strUniqueB);
                            bRes = false;
                        }
                    }
                    else if (null == A_node.Attributes["Unique"] && null != B_node.Attributes["Unique"])
                    {
                        string strUniqueB = B_node.Attributes["Unique"].Value;
                        if (!strUniqueB.Equals("false", System.StringComparison.OrdinalIgnoreCase))
                        {
                            m_log.WarnFormat("[Idx] {0}.{1}, A:DONT HAVE, B.Unique:{2}", tableNameA, strIdxName, strUniqueB);
                            bRes = false;
                        }
                    }
                    else if (null != A_node.Attributes["Unique"] && null == B_node.Attributes["Unique"])
                    {
                        string strUniqueA = A_node.Attributes["Unique"].Value;
                        if (!strUniqueA.Equals("false", System.StringComparison.OrdinalIgnoreCase))
                        {
                            m_log.WarnFormat("[Idx] {0}.{1}, A.Unique:{2}, B:DONT HAVE", tableNameA, strIdxName, strUniqueA);
                            bRes = false;
                        }
                    }

                    // Clustered follows the same rule: a missing attribute is treated as "false".
                    if (null != A_node.Attributes["Clustered"] && null != B_node.Attributes["Clustered"])
                    {
                        string strClusteredA = A_node.Attributes["Clustered"].Value;
                        string strClusteredB = B_node.Attributes["Clustered"].Value;
                        if (!strClusteredA.Equals(strClusteredB, System.StringComparison.OrdinalIgnoreCase))
                        {
                            m_log.WarnFormat("[Idx] {0}.{1}, A.Clustered:{2}, B.Clustered:{3}", tableNameA, strIdxName, strClusteredA, strClusteredB);
                            bRes = false;
                        }
                    }
                    else if (null == A_node.Attributes["Clustered"] && null != B_node.Attributes["Clustered"])
                    {
                        string strClusteredB = B_node.Attributes["Clustered"].Value;
                        if (!strClusteredB.Equals("false", System.StringComparison.OrdinalIgnoreCase))
                        {
                            m_log.WarnFormat("[Idx] {0}.{1}, A:DONT HAVE, B.Clustered:{2}", tableNameA, strIdxName, strClusteredB);
                            bRes = false;
                        }
                    }
                    else if (null != A_node.Attributes["Clustered"] && null == B_node.Attributes["Clustered"])
                    {
                        string strClusteredA = A_node.Attributes["Clustered"].Value;
                        if (!strClusteredA.Equals("false", System.StringComparison.OrdinalIgnoreCase))
                        {
                            m_log.WarnFormat("[Idx] {0}.{1}, A.Clustered:{2}, B:DONT HAVE", tableNameA, strIdxName, strClusteredA);
                            bRes = false;
                        }
                    }

                    // Index Attributes
                    XmlNodeList IdxAttrA = A_node.SelectNodes("IndexAttribute");
                    XmlNodeList IdxAttrB = B_node.SelectNodes("IndexAttribute");
                    if (IdxAttrA.Count != IdxAttrB.Count)
                    {
                        m_log.WarnFormat("[IdxAttr] {0}.{1}, A and B IndexAttribute count are different", tableNameA, strIdxName);
                        bRes = false;
                    }
                    else
                    {
                        foreach (XmlNode indexAttributeA in IdxAttrA)
                        {
                            XmlNode indexAttributeB = B_node.SelectSingleNode(String.Format("IndexAttribute[translate(@Name, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')=\"{0}\"]", indexAttributeA.Attributes["Name"].Value.ToLower()));
                            if (null == indexAttributeB)
                            {
                                m_log.WarnFormat("[IdxAttr] {0}.{1}, A and B IndexAttribute are different", tableNameA, strIdxName);
                                bRes = false;
                            }
                        }
                    }

                    // Include Attributes
                    XmlNodeList IncludeAttrA = A_node.SelectNodes(String.Format("IncludeAttribute"));
                    XmlNodeList IncludeAttrB = B_node.SelectNodes(String.Format("IncludeAttribute"));
                    if (IncludeAttrA.Count != IncludeAttrB.Count)
                    {
                        m_log.WarnFormat("[IdxAttr] {0}.{1}, A and B IncludeAttribute count are different", tableNameA, strIdxName);
                        bRes = false;
                    }
                    else if (IncludeAttrA.Count > 0)
                    {
                        foreach (XmlNode includeAttributeA in IncludeAttrA)
                        {
                            XmlNode includeAttributeB = B_node.SelectSingleNode(String.Format("IncludeAttribute[translate(@Name, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')=\"{0}\"]", includeAttributeA.Attributes["Name"].Value.ToLower()));
                            if (null == includeAttributeB)
                            {
                                m_log.WarnFormat("[IdxAttr] {0}.{1}, A and B IncludeAttribute are different", tableNameA, strIdxName);
                                bRes = false;
                                break;
                            }
                        }

                    }
                }
                catch (Exception e)
                {
                    m_log.ErrorFormat("Exception: {0}", e.Message);
                    bRes = false;
                    break;
                }
            }
            return bRes;
        }

        /// <summary>
        /// Compares the Attribute children of reference table A with exported table B. A different
        /// count returns false at once; otherwise each field of A is matched by exact name and its
        /// type, key type, nullability and, for some types, length are checked. Every difference is
        /// logged, and the result is false if any is found.
        /// </summary>
        private bool CompareTableFields(XmlNode tbA, XmlNode tbB, XmlNode tbException)
        {
            // Name
            string tableNameA = tbA.Attributes["Name"].Value;
            XmlNodeList listA = tbA.SelectNodes("Attribute");
            XmlNodeList listB = tbB.SelectNodes("Attribute");

            // A null list is reported as a mismatch before counts are compared.
            if (null == listA || null == listB)
            {
                m_log.Warn("[Field] A or B doesn't match");
                return false;
            }
            if (listA.Count != listB.Count)
            {
                m_log.WarnFormat("[Field] {0} A.Count:{1} != B.Count:{2}", tableNameA, listA.Count, listB.Count);
                return false;
            }

            Boolean bRes = true;

            foreach (XmlNode A_node in listA)
            {
                if (A_node.Attributes["Name"] == null)
                {
                    bRes = false;
                    continue;
                }

                String strAttrName = A_node.Attributes["Name"].Value;
                // Fields named in the exception table are not compared.
                if (tbException != null && null != tbException.SelectSingleNode(String.Format("Attribute[@Name=\"{0}\"]", strAttrName)))
                    continue;
                // The field is looked up by XPath string equality, so the name must match exactly,
                // including case.
                XmlNode B_node = tbB.SelectSingleNode(String.Format("Attribute[@Name=\"{0}\"]", strAttrName));
                if (null == B_node)
                {
                    m_log.WarnFormat("[Attr] B have no attribute named: {0}", strAttrName);
                    bRes = false;
                    continue;
                }
                try
                {
                    // All four attributes must be present on both sides; a missing one throws
                    // NullReferenceException, which the catch below turns into a mismatch that
                    // stops the loop.
                    string strTypeA = A_node.Attributes["DataType"].Value;
                    string strLengA = A_node.Attributes["DataLength"].Value;
                    string strNulbA = A_node.Attributes["Nullable"].Value;
                    string strKeyTA = A_node.Attributes["KeyType"].Value;

                    string strTypeB = B_node.Attributes["DataType"].Value;
                    string strLengB = B_node.Attributes["DataLength"].Value;
                    string strNulbB = B_node.Attributes["Nullable"].Value;
                    string strKeyTB = B_node.Attributes["KeyType"].Value;

                    // Types are compared without regard to case; "integer" against "seq_integer",
                    // for example, is a mismatch.
                    if (!strTypeA.Equals(strTypeB, System.StringComparison.OrdinalIgnoreCase))
                    {
                        m_log.WarnFormat("[Attr][Type] {0}.{1}, A:{2}, B:{3}", tableNameA, strAttrName, strTypeA, strTypeB);
                        bRes = false;
                    }
                    // For fields whose KeyType in A is "primary", KeyType and Nullable are not
                    // compared, so only the type and length checks apply to them.
                    if (!strKeyTA.Equals("primary", System.StringComparison.OrdinalIgnoreCase))
                    {
                        if (!strKeyTA.Equals(strKeyTB, System.StringComparison.OrdinalIgnoreCase))
                        {
                            m_log.WarnFormat("[Attr][Type] {0}.{1}, A:{2}, B:{3}", tableNameA, strAttrName, strKeyTA, strKeyTB);
                            bRes = false;
                        }
                        if (!strNulbA.Equals(strNulbB, System.StringComparison.OrdinalIgnoreCase))
                        {
                            m_log.WarnFormat("[Attr][Null] {0}.{1}, A:{2}, B:{3}", tableNameA, strAttrName, strNulbA, strNulbB);
                            bRes = false;
                        }
                    }

                    // For char and string types, "default" and "8000" count as the same length: A
                    // "8000" with B "default" passes, while A "50" with B "100", or A "50" with B
                    // "default", fails.
                    if ((strTypeA.Equals("char", System.StringComparison.OrdinalIgnoreCase)) ||
                        (strTypeA.Equals("nchar", System.StringComparison.OrdinalIgnoreCase)) ||
                        (strTypeA.Equals("string", System.StringComparison.OrdinalIgnoreCase)) ||
                        (strTypeA.Equals("unicode_string", System.StringComparison.OrdinalIgnoreCase)))
                    {
                        if (!strLengA.Equals(strLengB, System.StringComparison.OrdinalIgnoreCase))
                        {
                            if (strLengA.Equals("default", System.StringComparison.OrdinalIgnoreCase) ||
                                strLengA.Equals("8000", System.StringComparison.OrdinalIgnoreCase))
                            {
                                if (!strLengB.Equals("default", System.StringComparison.OrdinalIgnoreCase) &&
                                    !strLengB.Equals("8000", System.StringComparison.OrdinalIgnoreCase))
                                {
                                    m_log.WarnFormat("[Attr][Leng] {0}.{1}, A:({2}, {3}), B:({4}, {5})", tableNameA, strAttrName, strTypeA, strLengA, strTypeB, strLengB);
                                    bRes = false;
                                }
                            }
                            else
                            {
                                m_log.WarnFormat("[Attr][Leng] {0}.{1}, A:({2}, {3}), B:({4}, {5})", tableNameA, strAttrName, strTypeA, strLengA, strTypeB, strLengB);
                                bRes = false;
                            }
                        }
                    }
                    else if ((strTypeA.Equals("binary", System.StringComparison.OrdinalIgnoreCase)))
                    {
                        if (!strLengA.Equals(strLengB, System.StringComparison.OrdinalIgnoreCase))
                        {
                            m_log.WarnFormat("[Attr][Leng] {0}.{1}, A:({2}, {3}), B:({4}, {5})", tableNameA, strAttrName, strTypeA, strLengA, strTypeB, strLengB);
                            bRes = false;
                        }
                    }
                }
                catch (NullReferenceException e)
                {
                    m_log.ErrorFormat("Exception: {0}", e.Message);
                    bRes = false;
                    break;
                }
                catch (Exception e)
                {
                    m_log.ErrorFormat("Exception: {0}", e.Message);
                    bRes = false;
                    break;
                }
            }

            return bRes;
        }

        /// <summary>
        /// Copies mapping data from a settings node onto an exported table element. OriginTableName
        /// goes on the table, and each addition Attribute's OriginAttributeName goes on the target
        /// Attribute whose Name matches, ignoring case. A null addition node leaves the element
        /// unchanged.
        /// </summary>
        private void AddTableAdditions(XmlElement emlTb, XmlNode tbAddition)
        {
            if (tbAddition == null)
                return;
            // OriginTableName is copied only when the addition node has it.
            if (null != tbAddition.Attributes["OriginTableName"])
            {
                emlTb.SetAttribute("OriginTableName", tbAddition.Attributes["OriginTableName"].Value);
            }
            // The target fields are collected once and reused for every addition attribute.
            XmlNodeList tgtAttrs = emlTb.SelectNodes("Attribute");
            foreach (XmlNode nodeAdd in tbAddition.SelectNodes("Attribute"))
            {
                // Each addition Attribute must have both Name and OriginAttributeName; a missing
                // one throws, and Main's catch ends the run with code -1.
                String strAttrName = nodeAdd.Attributes["Name"].Value;
                String strOriginAttributeName = nodeAdd.Attributes["OriginAttributeName"].Value;

                foreach (XmlNode tgtAttr in tgtAttrs)
                {
                    if (null != tgtAttr.Attributes["Name"] && tgtAttr.Attributes["Name"].Value.Equals(strAttrName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        ((XmlElement)tgtAttr).SetAttribute("OriginAttributeName", strOriginAttributeName);
                    }
                }
            }
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Default file names are relative to the working directory and can be replaced by the
            // -of and -nf options.
            string originSchemaFile = @"schema.xml";
            string newSchemaFile = @"schema_out.xml";
            string exportSchemaFile = null;
            // Used only if the reference file's root element has no Name attribute, or an empty
            // one.
            string schemaName = @"dbo";
            bool bRes = true;
            int exitCode = 0;

            try
            {
                // All arguments are joined with trailing spaces so the full command line appears
                // in one log entry.
                StringBuilder strParms = new StringBuilder();
                foreach (String str in args)
                {
                    strParms.Append(str + " ");
                }
                m_log.InfoFormat("Parms: {0}", strParms.ToString());

                // -of, -nf and -ef each take the next argument as their value, and i++ skips over
                // it, so "-ef out.xml" sets exportSchemaFile and moves past "out.xml". A flag
                // given as the last argument reads beyond the array, throws, and the catch sets
                // exit code -1.
                for (int i = 0; i < args.Length; i++)
                {
                    if (@"-of" == args[i])
                    {
                        originSchemaFile = args[1 + i++];
                    }
                    else if (@"-nf" == args[i])
                    {
                        newSchemaFile = args[1 + i++];
                    }
                    else if (@"-ef" == args[i])
                    {
                        exportSchemaFile = args[1 + i++];
                    }
                    else
                    {
                        // Unknown options are reported in the log and on the console, and parsing
                        // continues.
                        m_log.WarnFormat("Unknown option \"{0}\", ignore it.", args[i]);
                        Console.WriteLine(String.Format("Unknown option \"{0}\", ignore it.", args[i]));
                    }
                }

                // The reference file must exist before anything touches the database; its root
                // Name decides which schema gets exported.
                if (File.Exists(originSchemaFile))
                {
                    XmlDocument originDoc = new XmlDocument();
                    originDoc.Load(originSchemaFile);
                    XmlElement rootElem = originDoc.DocumentElement;
                    if (null != rootElem && !string.IsNullOrEmpty(rootElem.GetAttribute("Name")))
                    {
                        schemaName = rootElem.GetAttribute("Name");
                        m_log.DebugFormat("Found schema name({0}) in file.", rootElem.GetAttribute("Name"));
                    }
                }
                else
                {
                    m_log.ErrorFormat("Cannot find the original schema file: {0}", originSchemaFile);
                    // Returning here skips the compatibility report and Environment.Exit, so Main
                    // ends with the exit code set here.
                    Environment.ExitCode = -1;
                    return;
                }

                m_log.DebugFormat("Start to export schema({0}) from DB.", schemaName);
                // The constructor reads the registry and DataSource.xml and creates the logon
                // token before any query runs.
                DBSchemaExporter objExporter = new DBSchemaExporter(schemaName);
                XmlDocument exportedSchemaDoc = objExporter.GenerateDatabaseSchemaXml();
                if (null != exportSchemaFile)
                {
                    // With -ef, the raw export is saved before any additions are applied.
                    exportedSchemaDoc.Save(exportSchemaFile);
                }

                // Exception and addition documents come from the application settings, and their
                // tables are found by the same Table path and Name used for the exported schema.
                XmlDocument tableExceptions = Settings.Default.SchemaExceptions;
                XmlDocument tableAdditions = Settings.Default.SchemaAddition;

                // The output document repeats the exported skeleton under the same schema name,
                // and matched tables are added to its SchemaGroup.
                XmlDocument newSchemaDoc = new XmlDocument();
                XmlElement newSchemaRootElem = newSchemaDoc.CreateElement("DBSchema");
                XmlElement newSchmaDatabase = newSchemaDoc.CreateElement("Database");
                XmlElement newSchema = newSchemaDoc.CreateElement("SchemaTable");
                XmlElement newSchemaGrp = newSchemaDoc.CreateElement("SchemaGroup");
                newSchemaDoc.AppendChild(newSchemaRootElem);
                newSchemaRootElem.SetAttribute("Name", schemaName);
                newSchemaRootElem.AppendChild(newSchmaDatabase);
                newSchmaDatabase.AppendChild(newSchema);
                newSchema.AppendChild(newSchemaGrp);

                // The reference file is loaded a second time, this time for the comparison.
                XmlDocument doc = new XmlDocument();
                doc.Load(originSchemaFile);
                XmlDocument exportedDoc = exportedSchemaDoc;
                // Only tables named in the reference file are compared and written; tables found
                // only in the database are left out of the new file, and a reference table missing
                // from the export leaves bRes unchanged.
                XmlNodeList originSchemas = doc.SelectNodes("//DBSchema/Database/SchemaTable/SchemaGroup/Table");
                m_log.WarnFormat("Starting to compare A:\"{0}\" and B:\"{1}\"", originSchemaFile, "SchemaExportedFromDB");
                foreach (XmlNode originalTable in originSchemas)
                {
                    if (null != originalTable.Attributes["Name"])
                    {
                        string originName = originalTable.Attributes["Name"].Value;
                        XmlNode exportedSchema = exportedDoc.SelectSingleNode(String.Format("{0}[@Name=\"{1}\"]", "//DBSchema/Database/SchemaTable/SchemaGroup/Table", originName));
                        if (null != exportedSchema)
                        {
                            XmlNode exceptionSchema = tableExceptions.SelectSingleNode(String.Format("{0}[@Name=\"{1}\"]", "//DBSchema/Database/SchemaTable/SchemaGroup/Table", originName));

                            // Apply addition
                            XmlNode nodeToCompare = newSchemaDoc.ImportNode(exportedSchema, true);
                            XmlNode additionSchema = tableAdditions.SelectSingleNode(String.Format("{0}[@Name=\"{1}\"]", "//DBSchema/Database/SchemaTable/SchemaGroup/Table", originName));
                            objExporter.AddTableAdditions((XmlElement)nodeToCompare, additionSchema);
                            newSchemaGrp.AppendChild(nodeToCompare);
                            
                            // Compare Origin with Exported
                            Boolean bIsFieldsMatch = objExporter.CompareTableFields(originalTable, exportedSchema, exceptionSchema);
                            Boolean bIsIdxMatch = objExporter.CompareTableIndexes(originalTable, exportedSchema, exceptionSchema);
                            bRes &= (bIsFieldsMatch && bIsIdxMatch);
                        }
                    }
                }
                m_log.InfoFormat("A new schema xml file was generated: {0}", newSchemaFile);
                // The new schema file is saved whether or not the tables matched.
                newSchemaDoc.Save(newSchemaFile);
            }
            catch (Exception e)
            {
                // A run that failed partway reports "No" and exits with -1.
                m_log.ErrorFormat("Exception: {0}", e.Message);
                exitCode = -1;
                bRes = false;
            }

            // The verdict is logged and printed on every path that reaches here; the
            // missing-reference-file path returns before it.
            m_log.WarnFormat("Database schema is compatible? {0}", (bRes ? "Yes" : "No"));
            Console.WriteLine(String.Format("Database schema is compatible? {0}", (bRes ? "Yes" : "No")));
            // A schema mismatch still exits with 0, because only an exception sets -1; the
            // compatibility verdict is reported only in the log and on the console.
            Environment.Exit(exitCode);
        }
    }
}
