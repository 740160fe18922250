/*
 * Console job that recomputes the folder path column of tb_EntityPathInfo from the parent links in
 * tb_TreeNode. It builds a connection from fixed values when any argument is given, and otherwise
 * from registry settings plus a DataSource.xml file. It then reads both tables, builds an
 * EntityTree, merges the computed paths into the path-info rows, and replaces the table's contents
 * with a truncate followed by a bulk copy. Failures once the connection is being opened are logged
 * to the console, and the program still prints its end line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.IO;
using Microsoft.Win32;
using System.Xml.XPath;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using System.Data;

namespace EntityFolderPathGenerator.NET
{
    class Program
    {
        /// <summary>
        /// Timestamp format shared by every console log line, with millisecond precision.
        /// </summary>
        private static string strLogDatetimeFormat = @"yyyy-MM-dd HH:mm:ss.fff";

        static void Main(string[] args)
        {
            Console.WriteLine("[{0}] Start FolderPathGenerator.NET", DateTime.Now.ToString(strLogDatetimeFormat));

            SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder();

            // Any command-line argument, whatever its value, switches to the fixed local
            // connection settings.
            if (args.Length > 0)
            {
                connectionStringBuilder.PersistSecurityInfo = false;
                connectionStringBuilder.DataSource = "(local)";
                connectionStringBuilder.InitialCatalog = "db_ControlManager";
                connectionStringBuilder.UserID = "sa";
                connectionStringBuilder.Password = "<password>";
                connectionStringBuilder.Pooling = false;
            }
            else
            {
                // The registry values name the server, the database, whether Windows
                // authentication is used (the string "1"), and the directory holding
                // DataSource.xml.
                RegistryKey rkTrend = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AlmeZo\TVCS");
                string strDataSource = (string)rkTrend.GetValue("SQLServer");
                string strInitialCatalog = (string)rkTrend.GetValue("DBName");
                bool blIntegratedSecurity = (string)rkTrend.GetValue("SQLWinAccount") == "1" ? true : false;
                string strHomeDirectory = (string)rkTrend.GetValue("HomeDirectory");
                string strUserId = string.Empty;
                string strPassword = string.Empty;
                using (StreamReader srDataSource = new StreamReader
                    (
                        new FileStream(Path.Combine(strHomeDirectory, "DataSource.xml"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
                    )
                )
                {
                    // Only the first /DataSource/Source element is read: its ID attribute is the
                    // SQL login, and its Password attribute is decoded by
                    // EncryptDecrypt.NewDecryptStr.
                    XPathDocument xpathDataSource = new XPathDocument(srDataSource);
                    XPathNavigator xpathNavigator = xpathDataSource.CreateNavigator();
                    XPathNodeIterator xpathIterator = xpathNavigator.Select(@"/DataSource/Source");
                    if (xpathIterator == null) return;
                    xpathIterator.MoveNext();
                    strUserId = xpathIterator.Current.GetAttribute("ID", "");
                    strPassword = (new EncryptDecrypt()).NewDecryptStr(xpathIterator.Current.GetAttribute("Password", ""));
                }

                connectionStringBuilder.PersistSecurityInfo = false;
                connectionStringBuilder.DataSource = strDataSource;
                connectionStringBuilder.InitialCatalog = strInitialCatalog;
                connectionStringBuilder.UserID = strUserId;
                connectionStringBuilder.Password = strPassword;
                connectionStringBuilder.Pooling = false;
                // With Windows authentication on, the login and password set above stay in the
                // builder, but SqlClient uses integrated security instead of them.
                if (blIntegratedSecurity == true)
                {
                    connectionStringBuilder.IntegratedSecurity = true;
                }
            }

            try
            {   
                using (SqlConnection conn = new SqlConnection(connectionStringBuilder.ConnectionString))
                {
                    conn.Open();

                    DataTable dtTreeNode = new DataTable();
                    Console.WriteLine("[{0}] Start to select from table tb_TreeNode", DateTime.Now.ToString(strLogDatetimeFormat));

                    using (SqlCommand command = new SqlCommand(@"SELECT * FROM tb_TreeNode WITH(NOLOCK)", conn))
                    {
                        // NOLOCK lets the read proceed without waiting on writers' locks; the
                        // 300-second timeout allows for a large table.
                        command.CommandTimeout = 300;
                        dtTreeNode.Load(command.ExecuteReader());
                    }
                    Console.WriteLine("[{0}] End to select from table tb_TreeNode", DateTime.Now.ToString(strLogDatetimeFormat));

                    Console.WriteLine("[{0}] Start to generate entity folder path", DateTime.Now.ToString(strLogDatetimeFormat));
                    EntityTree entityTree = new EntityTree(dtTreeNode);
                    entityTree.GenerateFolderPath();
                    // The loop below removes every matched entry from this map, so afterwards it
                    // holds only nodes that have no path-info row.
                    Dictionary<string, EntityTreeNode> dictFolderPath = entityTree.Export();
                    Console.WriteLine("[{0}] End to generate entity folder path", DateTime.Now.ToString(strLogDatetimeFormat));

                    DataTable dtEntityPathInfo = new DataTable();
                    Console.WriteLine("[{0}] Start to select from table tb_EntityPathInfo", DateTime.Now.ToString(strLogDatetimeFormat));

                    using (SqlCommand command = new SqlCommand(@"SELECT * FROM tb_EntityPathInfo WITH(NOLOCK)", conn))
                    {
                        command.CommandTimeout = 300;
                        dtEntityPathInfo.Load(command.ExecuteReader());
                    }
                    Console.WriteLine("[{0}] End to select from table tb_EntityPathInfo", DateTime.Now.ToString(strLogDatetimeFormat));

                    // Each existing row is copied into a fresh row, its EPI_FolderPath is set, and
                    // the copy replaces the original at the same index, so the row count and order
                    // stay the same while iterating.
                    for (int i = 0; i < dtEntityPathInfo.Rows.Count; i++)
                    {
                        DataRow newRow = dtEntityPathInfo.NewRow();
                        foreach (DataColumn col in dtEntityPathInfo.Columns)
                        {
                            newRow[col] = dtEntityPathInfo.Rows[i][col];
                        }

                        string strEntityId = dtEntityPathInfo.Rows[i]["EPI_EntityID"].ToString();

                        // Tree keys keep the case they had in tb_TreeNode, so the ID is tried in
                        // upper case and then in lower case; for example ID "ab12" finds a node
                        // stored as "AB12" on the first test, while a mixed-case key matches
                        // neither.
                        if (dictFolderPath.ContainsKey(strEntityId.ToUpper()))
                        {
                            newRow["EPI_FolderPath"] = dictFolderPath[strEntityId.ToUpper()].FolderPath;
                            dictFolderPath.Remove(strEntityId.ToUpper());
                        }
                        else if (dictFolderPath.ContainsKey(strEntityId.ToLower()))
                        {
                            newRow["EPI_FolderPath"] = dictFolderPath[strEntityId.ToLower()].FolderPath;
                            dictFolderPath.Remove(strEntityId.ToLower());
                        }
                        else
                        {
                            // Rows whose entity has no tree node are written without a folder
                            // path.
                            newRow["EPI_FolderPath"] = null;
                        }

                        dtEntityPathInfo.Rows.RemoveAt(i);
                        dtEntityPathInfo.Rows.InsertAt(newRow, i);
                    }

                    // Each remaining node gets a new row with only EPI_EntityID and EPI_FolderPath
                    // set; other columns keep their defaults, and nodes the traversal never
                    // reached carry a null path.
                    foreach (EntityTreeNode entityTreeNode in dictFolderPath.Values)
                    {
                        DataRow newRow = dtEntityPathInfo.NewRow();
                        newRow["EPI_EntityID"] = entityTreeNode.Guid;
                        newRow["EPI_FolderPath"] = entityTreeNode.FolderPath;
                        dtEntityPathInfo.Rows.Add(newRow);
                    }

                    Console.WriteLine("[{0}] Start to bulk insert into table tb_EntityPathInfo", DateTime.Now.ToString(strLogDatetimeFormat));
                    // The table is emptied before the bulk load; both run in one transaction, so
                    // a failed WriteToServer rolls the table back to its previous rows.
                    SqlTransaction transaction = conn.BeginTransaction();
                    // The truncate is given the same transaction object as the bulk copy so that
                    // both belong to that one transaction.
                    using (SqlCommand command = new SqlCommand("TRUNCATE TABLE tb_EntityPathInfo", conn, transaction))
                    {
                        command.CommandTimeout = 60;
                        command.ExecuteNonQuery();
                    }

                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, transaction))
                    {
                        bulkCopy.BulkCopyTimeout = 300;
                        bulkCopy.DestinationTableName = "tb_EntityPathInfo";
                        // Each column is mapped by name onto itself, so the loaded table's columns
                        // must exist in the destination, as they do when both come from
                        // tb_EntityPathInfo.
                        foreach (DataColumn col in dtEntityPathInfo.Columns)
                        {
                            bulkCopy.ColumnMappings.Add(col.ColumnName, col.ColumnName);
                        }

                        bulkCopy.WriteToServer(dtEntityPathInfo);
                    }
                    transaction.Commit();
                    Console.WriteLine("[{0}] End to bulk insert into table tb_EntityPathInfo", DateTime.Now.ToString(strLogDatetimeFormat));
                }
            }
            catch (Exception e)
            {
                // Any exception from opening the connection through the commit is only written to
                // the console, after which the process reaches the final log line and exits
                // normally.
                Console.WriteLine("[{0}] Exception occurs!", DateTime.Now.ToString(strLogDatetimeFormat));
                Console.WriteLine(e);
            }

            Console.WriteLine("[{0}] End FolderPathGenerator.NET", DateTime.Now.ToString(strLogDatetimeFormat));
        }
    }
}
