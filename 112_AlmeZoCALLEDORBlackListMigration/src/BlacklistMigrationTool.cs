/*
 * The program recomputes a correlation key for each type 1 row in tb_BlacklistInfo by normalizing
 * its SLF_Data through TMUFEWrapper and hashing the result with MD5. If that pass succeeds, it
 * collapses rows that share a key into one. Main loads the connection string into a static field,
 * initializes the wrapper, runs the key pass, runs the duplicate pass only on success, and then
 * uninitializes the wrapper. Each pass opens its own connection from the shared string and logs
 * its errors instead of throwing them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using log4net;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.TMCM.Utilities;
using System.Data.Common;

namespace AlmeZo.CALLEDOR.BlackListMigrationTool
{
    class BlackListMigrationTool
    {
        private static ILog m_log = LogManager.GetLogger(typeof(BlackListMigrationTool));
        /// <summary>
        /// An empty value means the string is not yet loaded. InitConnectionString fills it once,
        /// and both passes read it, so it must run before them.
        /// </summary>
        private static string m_conn = String.Empty;

        private static void InitConnectionString()
        {
            if (m_conn == String.Empty)
            {
                m_conn = ((IConnectionString)new SystemConnectionStrings("/WebApp/Login.aspx", "db_CMConnectionString")).GetConnectionString();
            }
        }

        private static bool UpdateCorrelationKey()
        {

            bool bRetVal = true;

            using (SqlConnection conn = new SqlConnection(m_conn))
            {
                try
                {
                    // Fill and Update open and close a closed connection themselves, so this pass
                    // needs no explicit Open.
                    SqlDataAdapter da = new SqlDataAdapter("SELECT [ID], [SLF_Data], [SLF_URLCorrelationKey] FROM tb_BlacklistInfo WHERE SLF_Type = 1 ", conn);

                    // set SQL code to update the data adapter
                    da.UpdateCommand = new SqlCommand("UPDATE tb_BlacklistInfo SET SLF_URLCorrelationKey = @SLF_URLCorrelationKey WHERE ID = @ID", conn);

                    // add parameters for update
                    da.UpdateCommand.Parameters.Add("@SLF_URLCorrelationKey", SqlDbType.VarChar, 64, "SLF_URLCorrelationKey");
                    SqlParameter parameter = da.UpdateCommand.Parameters.Add("@ID", SqlDbType.Int);
                    parameter.SourceColumn = "ID";
                    // The @ID parameter is bound to the row's original ID, so the WHERE clause
                    // targets the row as it was read.
                    parameter.SourceVersion = DataRowVersion.Original;

                    DataTable dt = new DataTable();

                    da.Fill(dt);

                    foreach (DataRow item in dt.Rows)
                    {
                        if (item["SLF_Data"] != null)
                        {
                            string strSLF_Data = item["SLF_Data"].ToString();
                            string strNormailizeRes = string.Empty;
                            // The normalized text comes back through the ref argument. Hashing the
                            // normalized form gives the same key to inputs that normalize alike,
                            // and the duplicate pass groups rows by that key.
                            TMUFEWrapper.DoNormalize(strSLF_Data, ref strNormailizeRes);

                            // Assigning the column marks the row Modified, so da.Update sends only
                            // the changed rows through UpdateCommand.
                            item["SLF_URLCorrelationKey"] = CALLEDORHashAlgorithm.GetMD5Hash(strNormailizeRes);
                        }
                    }

                    // update
                    da.Update(dt);
                }
                catch (Exception e)
                {
                    m_log.ErrorFormat(" Can not update the SLF_URLCorrelationKey. Reason : {0}", e.Message);
                    // The failure is logged and returned; Main then skips the duplicate
                    // removal.
                    bRetVal = false;
                }
            }

            return bRetVal;
        }

        private static void RemoveDuplicatSO()
        {

            // One batch ranks each key group by SLF_ExpireDateTimeStamp, newest first. Rank 1 gets
            // SLF_Key set to its correlation key, and ranks above 1 are deleted. For example,
            // three rows sharing key K leave only the one with the latest expiry, with SLF_Key =
            // K.
            string strSQlScript = @"
                                UPDATE tb_BlacklistInfo
                                SET SLF_Key = SLF_URLCorrelationKey
                                WHERE [ID] IN 
                                (
                                SELECT tbTempBlackList.ID
                                FROM 
                                (
                                SELECT ROW_NUMBER() OVER(PARTITION BY SLF_URLCorrelationKey ORDER BY SLF_ExpireDateTimeStamp DESC) AS RowID,
                                       ID, SLF_URLCorrelationKey,SLF_Data, SLF_ExpireDateTimeStamp
                                FROM tb_BlacklistInfo 
                                WHERE SLF_Type = 1 
                                ) AS tbTempBlackList
                                WHERE tbTempBlackList.RowID = 1
                                )

                                DELETE tb_BlacklistInfo
                                WHERE [ID] IN 
                                (
                                SELECT tbTempBlackList.ID
                                FROM 
                                (
                                SELECT ROW_NUMBER() OVER(PARTITION BY SLF_URLCorrelationKey ORDER BY SLF_ExpireDateTimeStamp DESC) AS RowID,
                                       ID, SLF_URLCorrelationKey,SLF_Data, SLF_ExpireDateTimeStamp
                                FROM tb_BlacklistInfo 
                                WHERE SLF_Type = 1 
                                ) AS tbTempBlackList
                                WHERE tbTempBlackList.RowID > 1
                                )";

            using (SqlConnection conn = new SqlConnection(m_conn))
            {
                try
                {

                    // SqlCommand does not open the connection, so the connection is opened here.
                    conn.Open();
                    SqlCommand sqlCmd = new SqlCommand(strSQlScript, conn);

                    sqlCmd.ExecuteNonQuery();

                }
                catch (System.Exception e)
                {
                    // A failure here is only logged, and keys written by the earlier pass stay in
                    // place.
                    m_log.ErrorFormat("Can not remove duplicate SO. Exception : {0}", e.Message);
                }
            }

        }

        static void Main(string[] args)
        {
            InitConnectionString();
            TMUFEWrapper.InitTMUFE();

            // Deletion relies on the fresh keys, so it is skipped when the key pass fails.
            if (UpdateCorrelationKey())
            {
                RemoveDuplicatSO();
            }

            // Both passes catch their own exceptions, so the wrapper is uninitialized after either
            // outcome.
            TMUFEWrapper.UninitTMUFE();

        }
    }
}
