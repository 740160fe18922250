/*
 * Finds the distinct product categories of a set of tree nodes and of all nodes beneath them.
 * GetProductCategory opens one connection, creates a session temp table and inserts each node GUID
 * into it. It then runs the query built by composeProductCategoryQuerySQL, collects the integer
 * categories, and drops the table in a finally block. Every statement must use the same
 * connection, because a "#" table exists only for the connection that created it. After a database
 * error the call returns false, together with any categories read before the error.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections.Generic;
using log4net;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public class ProductNodeGuidTempTable
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(ProductNodeGuidTempTable));

        /// <summary>
        /// The name is built once per instance, so repeated calls on one instance reuse it; each
        /// call drops the table before returning.
        /// </summary>
        private string m_temmTableName;
        private const string COLUMN_NAME = "NodeGuid";

        public ProductNodeGuidTempTable()
        {
            log4net.Config.XmlConfigurator.Configure();
            // A GUID with its dashes replaced by underscores gives a valid, unique identifier, and
            // the leading "#" makes it a local temp table.
            m_temmTableName = "#" + Guid.NewGuid().ToString().Replace('-','_');
        }

        public bool GetProductCategory(
            string[] guidList, 
            string userGuid, 
            IConnectionString connStrReader, 
            out int[] cateoryList)
        {
            m_logger.InfoFormat("==> ProductNodeGuidTempTable::GetProductCategory(), user id = {0}", userGuid);
            
            bool isSuccess = true;
            List<int> categoryList = new List<int>();
            
            string strReaderProvider;
            // The connection string key also yields the provider name, which picks the ADO.NET
            // factory.
            string strReaderConnString = connStrReader.GetConnectionString(connStrReader.ConnStrKey, out strReaderProvider);
            using (DbConnection readerConn = DbProviderFactories.GetFactory(strReaderProvider).CreateConnection())
            {
                readerConn.ConnectionString = strReaderConnString;
                readerConn.Open();
                DbCommand cmd = readerConn.CreateCommand();
                DbDataReader reader = null;
                try
                {
                    // char(36) fits a hyphenated GUID. The database_default collation keeps the
                    // join against tb_Tree.Guid from failing on a collation mismatch with tempdb.
                    cmd.CommandText = string.Format("CREATE TABLE {0}({1} char(36) collate database_default)", m_temmTableName, COLUMN_NAME);
                    cmd.ExecuteNonQuery();

                    m_logger.DebugFormat("insert {0} nodes into temp table", guidList.Length.ToString());
                    for (int i = 0; i < guidList.Length; ++i)
                    {
                        m_logger.DebugFormat("node guid = '{0}'", guidList[i]);

                        // The same command is reused, so its parameters are cleared on each pass;
                        // otherwise a second @InsertGUID would be added.
                        cmd.Parameters.Clear();
                        cmd.CommandText = string.Format("INSERT INTO {0} VALUES(@InsertGUID)", m_temmTableName);
                        DbParameter paramGuid = cmd.CreateParameter();
                        paramGuid.DbType = DbType.String;
                        paramGuid.ParameterName = "@InsertGUID";
                        paramGuid.Value = guidList[i];
                        cmd.Parameters.Add(paramGuid);

                        cmd.ExecuteNonQuery();

                    }
                    m_logger.Debug("select product category type ...");
                    
                    cmd.CommandText = composeProductCategoryQuerySQL(userGuid);

                    reader = cmd.ExecuteReader();
                    if (null != reader)
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                int cate = 0;
                                // Values that do not parse as int are skipped.
                                if (Int32.TryParse(reader["ProductCategory"].ToString(), out cate))
                                {
                                    m_logger.DebugFormat("type = '{0}'", cate.ToString());
                                    categoryList.Add(cate);
                                }
                            }
                        }
                    }
                }

                catch (DbException ex)
                {
                    // Only DbException is handled here; any other exception leaves after the
                    // finally block runs.
                    m_logger.Error(ex.Message);

                    isSuccess = false;
                }
                finally
                {
                    if (null != reader)
                    {
                        reader.Close();
                    }

                    // The drop runs on its own command and a failure is only logged, so it cannot
                    // change the result. If the create failed, this drop fails as well and is
                    // logged.
                    try
                    {
                        DbCommand cmdDropTable = readerConn.CreateCommand();
                        cmdDropTable.CommandText = string.Format("Drop TABLE {0}", m_temmTableName);
                        cmdDropTable.ExecuteNonQuery();
                    }
                    catch (DbException ex)
                    {
                        m_logger.Error(ex.Message);
                    }
                }
            }
            cateoryList = categoryList.ToArray();

            m_logger.InfoFormat("<== ProductNodeGuidTempTable::GetProductCategory()...{0}", isSuccess ? "success" : "fail");           
           
            return isSuccess;
        }

        /// <summary>
        /// Builds the query that returns the distinct product categories
        /// of the nodes below the nodes held in the temp table.
        /// </summary>
        /// <param name="strUserGuid"></param>
        /// <returns></returns>
        private string composeProductCategoryQuerySQL(string strUserGuid)
        {
            // The table variable name is unique per call: "@" followed by the GUID's 32 hex
            // digits.
            string varTable = "@" + Guid.NewGuid().ToString().Replace("-", "");

            // Nested-set test: t2 lies under t1, or is t1, when t1's LeftIndex to RightIndex range
            // encloses t2's range; for example, a node spanning 2 to 9 covers one spanning 3 to 4.
            // Only tree nodes of Type 2 or 4 are mapped to categories.
            string strQuery =  string.Format(
                    @"   DECLARE {0} TABLE (Guid char(36))
                            INSERT INTO {0}
                            SELECT t2.Guid
                            FROM {1}
                            INNER JOIN tb_Tree t1 WITH(NOLOCK)
                                ON {1}.{2} = t1.Guid
                            INNER JOIN tb_Tree t2 WITH(NOLOCK)
                                ON  t1.LeftIndex <= t2.LeftIndex
                                AND t1.RightIndex >= t2.RightIndex

                            SELECT DISTINCT c.ID_ProductCategory AS ProductCategory
                            FROM {0} AS t2
                            INNER JOIN tb_TreeNode tn WITH(NOLOCK)
                                ON  tn.Guid = t2.Guid AND (tn.Type=2 OR tn.Type=4)
                            INNER JOIN tb_ProductToCategory c WITH(NOLOCK)
                                ON c.ID_ProductType = tn.ProductType",
                                varTable,
                                m_temmTableName,
                                COLUMN_NAME
                            );            

            return strQuery;
        }              
    }
}
