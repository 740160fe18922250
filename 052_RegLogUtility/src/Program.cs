/*
 * Imports rows from the tb_RegLog table of each SQLite .db file in a folder into the SQL Server
 * table of the same name. Main parses the arguments and builds the connection string from
 * DataSource.xml and registry values. It then loads the element-ID-to-column map from
 * LogMeta.5.5.xml and reads the destination's column schema into an empty DataTable. After the
 * user confirms with y, each row's blob is decoded into a Message, filled into that DataTable by
 * BlobParser, and bulk-copied. The table is cleared after each file, so it holds one file's rows
 * at a time.
 */
using System;
using System.IO;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using Microsoft.Win32;
using AlmeZo.CALLEDOR.MCP;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace RegLogUtility
{
    class Program
    {
        /// <summary>
        /// Set once by Main from GetConnectionString, then read by CreateDataTable and
        /// WriteToSqlServer.
        /// </summary>
        private static string m_strMsSqlConnString = string.Empty;
        private static Dictionary<string, string> m_dictCmdParameter = null;
        private static Logger m_log = new Logger();
        /// <summary>
        /// Seconds, written into the connection string as Connection Timeout.
        /// </summary>
        private static int m_ConnectionTimeout = 5;
        /// <summary>
        /// Running total across all files, printed at the end of Main; WriteToSqlServer adds each
        /// table's row count to it.
        /// </summary>
        private static int m_iTotalImportCount = 0;  

        /// <summary>
        /// Create a DataTable schema from the target table
        /// </summary>
        private static DataTable CreateDataTable(string strTableName)
        {
            DataTable dtTarget = new DataTable(strTableName);
            SqlDataAdapter objDataAdapter = null;
            using (SqlConnection objMsSqlConn = new SqlConnection())
            {
                using (SqlCommand objMsSqlCmd = new SqlCommand())
                {
                    try
                    {
                        string strQuotedTableName = new SqlCommandBuilder().QuoteIdentifier(strTableName);
                        // TOP 0 returns no rows, so Fill only creates the columns. FillSchema then
                        // adds column details such as MaxLength, which BlobParser uses to trim
                        // strings. QuoteIdentifier brackets the name before it goes into the SQL
                        // text.
                        string strSql = string.Format("SELECT TOP 0 * FROM {0} WITH (NOLOCK)", strQuotedTableName);

                        // Set the SQL connection
                        objMsSqlConn.ConnectionString = m_strMsSqlConnString;
                        objMsSqlConn.Open();

                        // Set the command
                        objMsSqlCmd.CommandText = strSql;
                        objMsSqlCmd.Connection = objMsSqlConn;

                        // Fill the table
                        objDataAdapter = new SqlDataAdapter(objMsSqlCmd);
                        objDataAdapter.Fill(dtTarget);
                        objDataAdapter.FillSchema(dtTarget, System.Data.SchemaType.Mapped);
                        return dtTarget;
                    }
                    catch (Exception exp)
                    {
                        // On any failure the caller gets null, which Main treats as fatal.
                        m_log.ErrorFormat(Logger.OutputType.ConsoleOnly, "\n" + exp.Message);
                        m_log.ErrorFormat(Logger.OutputType.LogTextOnly, exp.ToString());
                        dtTarget = null;
                        return dtTarget;
                    }
                    finally
                    {
                        if (objDataAdapter != null)
                            objDataAdapter.Dispose();
                        // Close the connection
                        objMsSqlCmd.Dispose();
                        objMsSqlConn.Close();
       
                        objMsSqlConn.Dispose();
                    }
                }                       
            }            
        }

        /// <summary>
        /// Builds the element-ID-to-column map from the BulkInsert node for tb_BatchRegJournal in
        /// the given XML file. Each child's name attribute is the column, and the text of its first
        /// child is the numeric ID. Unparsable IDs are logged and skipped, and for a repeated ID
        /// the first mapping wins. A missing file or node throws, and the method returns null.
        /// </summary>
        private static Dictionary<int, string> PrepareMap(string strLogMeta55)
        {
            Dictionary<int, string> dictMap = new Dictionary<int, string>();
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the document are not fetched
            // while loading.
            doc.XmlResolver = null;
            try
            {
                doc.Load(strLogMeta55);
                XmlNode node = doc.SelectSingleNode("/LogProcessingRule/BatchLog[@msgID='7005']/Version/Dequeue/BulkInsert[@destination='tb_BatchRegJournal']");
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode child = node.ChildNodes[i];
                    int iValue = 0;
                    // check child.ChildNodes[0] for '<Value />'
                    if (int.TryParse(child.ChildNodes[0].InnerText, out iValue))
                    {
                        if (!dictMap.ContainsKey(iValue))
                            // ID:DBColumnName
                            dictMap.Add(iValue, child.Attributes["name"].Value);
                        else
                        {
                            m_log.WarnFormat(Logger.OutputType.ConsoleAndText, "Duplicate key ({0}) in LogMeta5.5.xml", iValue);
                        }
                    }
                    else
                    {
                        m_log.WarnFormat(Logger.OutputType.ConsoleAndText, "Can't parse '{0}' to Int32", child.ChildNodes[0].InnerText);
                    }
                }
            }
            catch (Exception exp)
            {
                m_log.ErrorFormat(Logger.OutputType.ConsoleOnly, "\n" + exp.Message);
                m_log.ErrorFormat(Logger.OutputType.LogTextOnly, exp.ToString());
                dictMap = null;
            }
            return dictMap;
        }

      

        /// <summary>
        /// Bulk Insert data into the target tables
        /// </summary>
        private static bool WriteToSqlServer(string strTable, ref DataTable dt)
        {
            SqlBulkCopy bcp = null;
            using (SqlConnection objMsSqlConn = new SqlConnection())
            {
                using (SqlCommand objMsSqlCmd = new SqlCommand())
                {
                    try
                    {
                        // The bulk copy holds the connection object, whose string is set and which
                        // is opened afterwards; it must be open before WriteToServer.
                        bcp = new SqlBulkCopy(objMsSqlConn);

                        objMsSqlConn.ConnectionString = m_strMsSqlConnString;
                        objMsSqlConn.Open();

                        // A batch size equal to the row count and the largest timeout send each
                        // file's rows as one batch with no time limit.
                        bcp.BatchSize = dt.Rows.Count;
                        bcp.BulkCopyTimeout = Int32.MaxValue;
                        bcp.DestinationTableName = strTable;
                        bcp.WriteToServer(dt);

                        //Counting rows inserted 
                        int iImportCount = SqlBulkCopyHelper.GetRowsCopied(bcp);
                        m_iTotalImportCount += dt.Rows.Count;
                        m_log.InfoFormat(Logger.OutputType.ConsoleAndText, "{0} record(s) were imported\n", iImportCount);
                    }
                    catch (Exception exp)
                    {
                        // A failed copy is only logged; Main still clears the table afterwards, so
                        // that file's rows are not retried.
                        m_log.ErrorFormat(Logger.OutputType.ConsoleOnly, "\n" + exp.Message);
                        m_log.ErrorFormat(Logger.OutputType.LogTextOnly, exp.ToString());
                    }
                    finally
                    {
                        if (bcp != null)
                            bcp.Close();
                        objMsSqlCmd.Dispose();

                        objMsSqlConn.Close();
                        objMsSqlConn.Dispose();
                    }
                }
            }            
            return true;
        }

        /// <summary>
        /// Combines the login ID and decrypted password from the Source element of DataSource.xml
        /// with the server and database names read from the registry. The result is a SQL Server
        /// login connection string. Returns null if either registry value is missing or any step
        /// throws.
        /// </summary>
        private static string GetConnectionString()
        {
            string strConn = null;
            try
            {
                XPathDocument objXPath;
                // DTD processing is ignored and no resolver is set, so the reader fetches nothing
                // outside the file.
                using (XmlReader objReader = XmlReader.Create("DataSource.xml", new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    objXPath = new XPathDocument(objReader);
                }
                XPathNavigator objNav = objXPath.CreateNavigator();
                objNav = objNav.SelectSingleNode("/DataSource/Source");

                string strId = objNav.GetAttribute("ID", "");
                string strPwdEnc = objNav.GetAttribute("Password", "");

                EncryptDecrypt objEncDes = new EncryptDecrypt();
                string strPwd = objEncDes.NewDecryptStr(strPwdEnc);

                Object objSQLServer = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "SQLServer", null);
                Object objDBName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "DBName", null);
                if (objSQLServer == null || objDBName == null)
                {
                    m_log.ErrorFormat(Logger.OutputType.ConsoleAndText, "Can't read DB connection info from the registry successfully");
                    return null;
                }
                strConn = string.Format("Server={0};Database={1};User ID={2};Password={3};Trusted_Connection=False;Connection Timeout={4}", objSQLServer.ToString(), objDBName.ToString(), strId, strPwd, m_ConnectionTimeout);
                // Only the server, database and ID go to the debug log; the password is kept out
                // of it.
                m_log.DebugFormat(Logger.OutputType.LogTextOnly, "objSQLServer = {0}", objSQLServer.ToString());
                m_log.DebugFormat(Logger.OutputType.LogTextOnly, "objDBName = {0}", objDBName.ToString());
                m_log.DebugFormat(Logger.OutputType.LogTextOnly, "strId = {0}", strId);
            }
            catch (Exception exp)
            {
                m_log.ErrorFormat(Logger.OutputType.ConsoleOnly, "GetConnectionString failed.\n{0}", exp.Message);
                m_log.ErrorFormat(Logger.OutputType.LogTextOnly, "GetConnectionString failed.\n{0}", exp.ToString());
                strConn = null;
            }
            return strConn;
        }

        /// <summary>
        /// Steps run in order, and each setup failure returns early; the y/n prompt comes before
        /// any file is opened.
        /// </summary>
        static void Main(string[] args)
        {
            m_dictCmdParameter = CmdPraser.Parse(args);
            if (m_dictCmdParameter == null) 
                return;

            string strSourceFolder = m_dictCmdParameter["sourceDir"];
            m_strMsSqlConnString = GetConnectionString();
            SQLiteCommand cmd = null;
            SQLiteConnection con = null;
            SQLiteDataReader rdr = null;

            // LogMeta5.5
            Dictionary<int, string> dictMap = PrepareMap("LogMeta.5.5.xml");
            if (dictMap == null)
            {
                m_log.ErrorFormat(Logger.OutputType.ConsoleAndText, "Read data form LogMeta.5.5.xml unsuccessfuly");
                return;
            }

            DataTable dtResult = CreateDataTable("tb_RegLog");
            if (dtResult == null)
            {
                m_log.ErrorFormat(Logger.OutputType.ConsoleAndText, "Initial DataTable unsuccessfully");
                return;
            }

            // Only top-level .db files are taken, sorted by full path, so files import in name
            // order. The query is lazy, so each Count and the foreach list the folder again.
            var query = from file in Directory.EnumerateFiles(strSourceFolder, "*.db", SearchOption.TopDirectoryOnly)
                        orderby file
                        select file;

            m_log.InfoFormat(Logger.OutputType.LogTextOnly, "Total found DB files: {0}", query.Count());
            Console.Write("{0} SQLite DB file(s) are found\nDo you want to import these SQLite data to MS SQL Server ? (y/n)", query.Count());
            ConsoleKeyInfo key = Console.ReadKey();

            // Any key other than y or Y ends the program without importing.
            if (key.KeyChar != 'y' && key.KeyChar != 'Y') 
                return;

            // Unmapped IDs listed in SkipKeys are dropped without a warning; any other unmapped ID
            // is warned about once per row.
            BlobParser parser = new BlobParser()
            {
                ColumnKeyMap = dictMap,
                SkipKeys = new List<int>() { 
                    3002,
                    3003,
                    3006,
                },
                Logger = m_log
            };

            foreach (string file in query)
            {
                string strFileName = Path.GetFileName(file);
                m_log.InfoFormat(Logger.OutputType.ConsoleAndText, "\nStart to import: {0}", strFileName);
                // Open DB file and read data
                // data column: Timestamp, CmdType, Data
                // data type: datetime, varchar (string), blob
                using (con = new SQLiteConnection("Data Source=" + file))
                {
                    try
                    {
                        con.Open();

                        cmd = con.CreateCommand();
                        cmd.CommandText = "SELECT ROWID, Timestamp, CmdType, Data FROM tb_RegLog ORDER BY ROWID";
                        cmd.CommandType = CommandType.Text;

                        rdr = cmd.ExecuteReader();

                        while (rdr.Read())
                        {
                            int iRowId = rdr.GetInt32(rdr.GetOrdinal("ROWID"));
                            DateTime dtTimeStamp = rdr.GetDateTime(rdr.GetOrdinal("Timestamp"));
                            string strCmdType = rdr.GetString(rdr.GetOrdinal("CmdType"));
                            // GetBytes with a null buffer returns the blob's length, which sizes
                            // the array; the second call copies the bytes in.
                            byte[] value = new byte[rdr.GetBytes(rdr.GetOrdinal("Data"), 0, null, 0, int.MaxValue)];
                            rdr.GetBytes(rdr.GetOrdinal("Data"), 0, value, 0, value.Length);

                            // The whole blob decodes to one Message, whose elements BlobParser
                            // maps to columns.
                            Message pMsg = Message.FromNetworkStream(value, 0, value.Length);

                            DataRow drRecord = dtResult.NewRow();

                            // These fixed columns record where the row came from: source file,
                            // SQLite timestamp, SQLite ROWID and CmdType. The blob's elements fill
                            // the rest.
                            drRecord["SQLite_FileName"] = strFileName;
                            drRecord["SQLite_TimeStamp"] = dtTimeStamp;
                            drRecord["SQLite_SeqIdInBlob"] = iRowId;
                            drRecord["CmdType"] = strCmdType;

                            parser.FillIn(pMsg, iRowId, ref drRecord);

                            dtResult.Rows.Add(drRecord);
                        }

                        rdr.Close();
                    }
                    catch (Exception exp)
                    {
                        // A read error stops this file's loop, but the rows read so far are still
                        // written below.
                        m_log.ErrorFormat(Logger.OutputType.ConsoleOnly, "\n" + exp.Message);
                        m_log.ErrorFormat(Logger.OutputType.LogTextOnly, exp.ToString());
                    }
                    finally
                    {
                        if (rdr != null) 
                            rdr.Close();

                        if (cmd != null)
                            cmd.Dispose();
                        con.Close();
                    }

                    // Each file is bulk-copied on its own, then the table is emptied so the next
                    // file starts with no rows but the same schema.
                    WriteToSqlServer("tb_RegLog", ref dtResult);
                    dtResult.Clear();
                
                }// end of using
            } //end of foreach
            // The total accumulated by WriteToSqlServer across all files.
            m_log.InfoFormat(Logger.OutputType.ConsoleAndText, "Total imported records: {0}", m_iTotalImportCount);
        }
    }
}
