/*
 * Writes product data to SQL Server, one statement per call. Every public method opens its own
 * connection from the stored connection string and runs one stored procedure or batch with typed
 * parameters. It then disposes both the command and the connection before returning. No
 * transaction spans calls, so a failure partway through an import leaves earlier rows committed.
 * Each call prints its arguments to the console before executing.
 */
using System;
using System.Data.SqlClient;

namespace InsertMergedTables
{
    public class TableManager
    {
        public TableManager(string connString)
        {
            m_connString = connString;
        }

        /***************************************************************************
         *  EXEC sp_InsertProductTypeIntoTMCML10N @cat = 84, @idmap = NewProductType, 
         *      @sym = 'sym', @displayName = 'Display Name'
         ***************************************************************************/
        public void InsertL10NTable(int productType, string symbolicName, string displayName)
        {
            // Fixed category value passed as @cat on every call.
            const int cCategory = 84;
            using (var conn = new SqlConnection(m_connString))
            {
                // Open throws if the connection string is empty, which is what GetConnectionString
                // returns after a failure.
                conn.Open();

                string sqlInsert = @"sp_InsertProductTypeIntoTMCML10N";
                using (var command = new SqlCommand(sqlInsert, conn))
                {
                    Console.WriteLine("InsertL10NTable: {0}, {1}, {2}, {3}", cCategory,
                                      productType, symbolicName, displayName);
                    // Makes SqlClient call the named procedure and pass these parameters as its
                    // arguments.
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.Parameters.Add("@cat", System.Data.SqlDbType.Int).Value = cCategory;
                    command.Parameters.Add("@idmap", System.Data.SqlDbType.Int).Value = productType;
                    // Symbolic names go as non-Unicode VarChar(128), while display names use
                    // NVarChar(2048), so localized text keeps its non-ASCII characters.
                    command.Parameters.Add("@sym", System.Data.SqlDbType.VarChar, 128).Value = symbolicName;
                    command.Parameters.Add("@displayName", System.Data.SqlDbType.NVarChar, 2048).Value = displayName;
                    command.ExecuteNonQuery();
                }
            }
        }

        /******************************************************************
         *  Update or Insert record for [tb_ProductToCategory] table
         ******************************************************************/
        public void InsertProductToCategoryTable(int productType, int productCategory)
        {
            using (var conn = new SqlConnection(m_connString))
            {
                conn.Open();

                // Upserts by product type: an existing row has only its category replaced, so a
                // product type that appears twice keeps the category from the last call.
                string sqlUpdate = @"IF NOT EXISTS (SELECT * FROM tb_ProductToCategory WHERE ID_ProductType=@productType) 
                                        INSERT INTO tb_ProductToCategory (ID_ProductType, ID_ProductCategory) VALUES (@productType, @productCategory) 
                                        ELSE 
                                        UPDATE tb_ProductToCategory SET ID_ProductCategory=@productCategory WHERE ID_ProductType=@productType";

                using (var command = new SqlCommand(sqlUpdate, conn))
                {
                    Console.WriteLine("InsertProductToCategoryTable: {0}/{1}", productType, productCategory);
                    // Both placeholders are bound once each and reused by name in all three
                    // statements of the batch.
                    command.Parameters.Add("@productType", System.Data.SqlDbType.Int).Value = productType;
                    command.Parameters.Add("@productCategory", System.Data.SqlDbType.Int).Value = productCategory;
                    command.ExecuteNonQuery();
                }
            }
        }

        /******************************************************************
         *  EXEC sp_AddIntoProductSlot
         *  @strID = guid, @iProductType = productType, @strProductVersion = productVersion,
         *  @strMenuVersion = menuVersion, @strSlotID = slotId, @iCommandType = commmandType
         ******************************************************************/
        public void InsertProductSlotTable(string guid, int productType, string productVersion, string menuVersion, string slotID, int commandType)
        {
            using (var conn = new SqlConnection(m_connString))
            {
                conn.Open();

                string sqlInsert = @"sp_AddIntoProductSlot";
                using (var command = new SqlCommand(sqlInsert, conn))
                {
                    Console.WriteLine("InsertProductSlotTable: {0}, {1}, {2}, {3}, {4}, {5}",
                                      guid, productType, productVersion, menuVersion, slotID, commandType);
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    // Guid.ToString() gives 36 characters, which fits within the 38 declared here.
                    command.Parameters.Add("@strID", System.Data.SqlDbType.VarChar, 38).Value = guid;
                    command.Parameters.Add("@iProductType", System.Data.SqlDbType.Int).Value = productType;
                    // Versions are declared as VarChar(19) and VarChar(8); SqlClient cuts longer
                    // input strings to the declared size instead of rejecting them.
                    command.Parameters.Add("@strProductVersion", System.Data.SqlDbType.VarChar, 19).Value = productVersion;
                    command.Parameters.Add("@strMenuVersion", System.Data.SqlDbType.VarChar, 8).Value = menuVersion;
                    command.Parameters.Add("@strSlotID", System.Data.SqlDbType.VarChar, 38).Value = slotID;
                    command.Parameters.Add("@iCommandType", System.Data.SqlDbType.Int).Value = commandType;
                    command.ExecuteNonQuery();
                }
            }
        }

        /******************************************************************
         *  EXEC sp_AddIntoProductSlotProfile 
         *  @strID = guid, @strProductCode = productCode, @strAPName = apName, @strOSVersion = osVersion
         ******************************************************************/
        public void InsertProductSlotProfileTable(string guid, string productCode, string applicationName, string osVersion)
        {
            using (var conn = new SqlConnection(m_connString))
            {
                conn.Open();

                string sqlInsert = @"sp_AddIntoProductSlotProfile";
                using (var command = new SqlCommand(sqlInsert, conn))
                {
                    Console.WriteLine("InsertProductSlotProfileTable: {0}, {1}, {2}, {3}",
                                      guid, productCode, applicationName, osVersion);
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    // Uses the same @strID as the slot row written by InsertProductSlotTable,
                    // which links the profile to its slot.
                    command.Parameters.Add("@strID", System.Data.SqlDbType.VarChar, 38).Value = guid;
                    command.Parameters.Add("@strProductCode", System.Data.SqlDbType.VarChar, 2).Value = productCode;
                    // Receives ProductInfoParser's applicationCode as @strAPName; like the other
                    // two codes, it is declared two characters long.
                    command.Parameters.Add("@strAPName", System.Data.SqlDbType.VarChar, 2).Value = applicationName;
                    command.Parameters.Add("@strOSVersion", System.Data.SqlDbType.VarChar, 2).Value = osVersion;
                    command.ExecuteNonQuery();
                }
            }
        }

        /******************************************************************
         * Truncate all data in [tb_ProductSlot] and [tb_ProductSlotProfile]
         ******************************************************************/
        public void TruncateSlotTables()
        {
            // Executor calls this before the slot rows are rewritten, so after that step both
            // tables hold only rows from the current ProductInfos.xml.
            using (var conn = new SqlConnection(m_connString))
            {
                conn.Open();

                // Both tables are emptied in one batch on one command. TRUNCATE removes every row
                // and fails if a foreign key references the table.
                string sqlDelete = @"TRUNCATE TABLE tb_ProductSlot;
                                         TRUNCATE TABLE tb_ProductSlotProfile";

                using (var command = new SqlCommand(sqlDelete, conn))
                {
                    Console.WriteLine("TRUNCATE tb_ProductSlot and tb_ProductSlotProfile");
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Set once by the constructor; each method builds a fresh SqlConnection from it.
        /// </summary>
        private string m_connString = string.Empty;
    }
}
