/*
 * Unregisters every managed product marked Registered in tb_MDR_ManagedProductList by posting an
 * unregister command through MDRWSIHandler, then removes unregistered rows. SetConnectionPool must
 * be called before SyncMDRStatusToManagedProduct, because every query and every handler uses the
 * static pool. The sync reads all rows and deploys to each registered GUID. A SUCCESS reply turns
 * the row into Registered=0, Enabled=0, and finally all Registered=0 rows are deleted. Database
 * and HTTP errors are logged and swallowed inside each helper, so one failing product does not
 * stop the others.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using AlmeZo.CALLEDOR.Utilities.DB;

namespace UninstUtil
{
    public class MDRStatus
    {
        private static log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(MDRStatus));
        private static AlmeZo.CALLEDOR.Utilities.DB.IConnectionPool m_dbConnPool = null;

        private static object m_lock = new object();
        private static bool m_bInProgress = false;

        /// <summary>
        /// Outcome of one deploy; parseDeployResult only ever yields SUCCESS, TIMEOUT or FAILED.
        /// </summary>
        private enum CTIStatus
        {
            SUCCESS = 100,
            PENDING = 400,
            TIMEOUT = 710,
            CANCELLED = 720,
            FAILED = 990
        }

        private enum CommandTrackingID
        {
            REGISTER = 11001,
            UNREGISTER = 11001,
            ENABLE = 11001,
            DISABLE = 11001
        }

        #region Public Fuctions

        /// <summary>
        /// Stores the pool for all later static calls; nothing checks it for null, so a null pool
        /// shows up as exceptions logged by each helper.
        /// </summary>
        public static void SetConnectionPool(TmConnectionPool connPool)
        {
            m_dbConnPool = connPool;
        }

        // Get server list from tb_MDR_ManagedProductList
        private static void getManagedProductList(ref System.Data.DataTable dtList)
        {
            try
            {
                // Fill appends rows to the caller's table. On an error the table keeps whatever
                // was loaded, possibly nothing, and the caller carries on with that.
                using (IAutoConn autoConn = m_dbConnPool.GetConnection())
                {
                    using (SqlCommand command = new SqlCommand("SELECT * FROM tb_MDR_ManagedProductList WITH(NOLOCK)", autoConn.SqlConn))
                    {
                        command.CommandType = CommandType.Text;

                        using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                        {
                            adapter.Fill(dtList);
                        }
                    }//using
                }//using
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("getManagedProductList Exception: {0}", ex.ToString());
            }
        }

        // Parse server command execution result
        private static CTIStatus parseDeployResult(int nRet, string strResult, ref string strDescription)
        {
            // FAILED is the default. A nonzero nRet other than -2, an errcode other than 0 or 423,
            // or any exception while parsing leaves it unchanged.
            CTIStatus nStatus = CTIStatus.FAILED;
            try
            {
                if (nRet == 0)
                {
                    // The loop finds the end of the first top-level JSON object so that text after
                    // it is ignored. E.g. for {"errcode":0}OK the count rises to 1 at index 0 and
                    // returns to 0 at index 12, so characters 0 to 12 are parsed. If the text does
                    // not start with '{', the count is 0 after the first character, nIndex stays
                    // 0, and parsing that one character throws, giving FAILED.
                    int nOpenBraceCount = 0;
                    int nIndex = 0;

                    for (int i = 0; i < strResult.Length; ++i)
                    {
                        if (strResult[i] == '{')
                        {
                            nOpenBraceCount += 1;
                        }
                        else if (strResult[i] == '}')
                        {
                            nOpenBraceCount -= 1;
                        }

                        if (nOpenBraceCount == 0)
                        {
                            nIndex = i;
                            break;
                        }
                    }//for

                    var jData = Newtonsoft.Json.Linq.JObject.Parse(strResult.Substring(0, nIndex + 1));

                    // If errcode is missing, the indexer returns null and ToString throws into the
                    // catch, giving FAILED.
                    var strCode = (jData["errcode"]).ToString();
                    if (strCode == "0")
                    { nStatus = CTIStatus.SUCCESS; }
                    else if (strCode == "423")
                    { nStatus = CTIStatus.TIMEOUT; }
                }
                else if (nRet == -2)
                {
                    // -2 is the code DeployCommandToProxy returns for a timed-out request.
                    nStatus = CTIStatus.TIMEOUT;
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[Exception] parseDeployResult: {0}, {1}", strResult, ex.ToString());
            }

            return nStatus;
        }

        // Deploy command
        private static CTIStatus deployUnregisterCommand(string strServerID, ref string strDescription)
        {
            CTIStatus nStatus = CTIStatus.FAILED;
            try
            {
                // The handler constructor queries the proxy address and rethrows database errors,
                // which this catch turns into FAILED.
                MDRWSIHandler handler = new MDRWSIHandler(m_dbConnPool, strServerID);

                // These fields, plus the ServerID the constructor added, make up the URL-encoded
                // POST body.
                handler.AddOrUpdate("act", "command");
                handler.AddOrUpdate("commandtype", "cmd_mdr_action");
                handler.AddOrUpdate("DynamicGetData", "1");
                handler.AddOrUpdate("ApplyToServer", "1");

                var jSetting = new Newtonsoft.Json.Linq.JObject();
                jSetting.Add("operation", "unregister");

                handler.AddOrUpdate("Settings", Newtonsoft.Json.JsonConvert.SerializeObject(jSetting));

                string strResult = string.Empty;
                int nRet = handler.DeployCommandToProxy(out strResult);

                nStatus = parseDeployResult(nRet, strResult, ref strDescription);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[Exception] deployUnregisterCommand: {0}, {1}", strServerID, ex.ToString());
            }

            return nStatus;
        }

        // Sync mdr status to managed product
        private static void syncMDRStatusToManagedProduct_UnRegistered()
        {
            //Get Managed Product GUID list/Settings
            System.Data.DataTable dtGuidList = new System.Data.DataTable();
            getManagedProductList(ref dtGuidList);

            string GUID;
            System.Collections.Generic.List<string> alRegisteredList = new System.Collections.Generic.List<string>();

            foreach (DataRow r in dtGuidList.Rows)
            {
                GUID = r["GUID"].ToString();
                // A bit column comes back as a bool whose ToString is "True", hence the lowercase
                // comparison. DBNull gives an empty string, so that row is skipped.
                if (r["Registered"].ToString().ToLower() == "true")
                {
                    alRegisteredList.Add(GUID);
                }
            }

            if (alRegisteredList.Count > 0)
            {
                bool bDisableMDRFeature = false;
                string strDescription = string.Empty;
                foreach (string strProductGUID in alRegisteredList)
                {
                    strDescription = string.Empty;

                    // unregister
                    if (!bDisableMDRFeature)
                    {
                        // Only a SUCCESS reply sets Registered=0, which makes the row a target of
                        // the delete at the end. TIMEOUT or FAILED leaves it registered.
                        if (deployUnregisterCommand(strProductGUID, ref strDescription) == CTIStatus.SUCCESS)
                        {
                            updateManagedProduct(strProductGUID, false, false);
                        }
                    }

                    //Check Enable MDR Settings Again
                    var luwakSetting = new AlmeZo.CALLEDOR.Utilities.Luwak.MDRSettings(m_dbConnPool);
                    // MDRSettings is re-read after every product. If Absent is seen after product
                    // N, products N+1 onward get no deploy and keep their rows; the first product
                    // always gets an attempt.
                    if (!bDisableMDRFeature && luwakSetting.RegisterStatus == AlmeZo.CALLEDOR.Utilities.Luwak.eRegisterStatus.Absent)
                    {
                        bDisableMDRFeature = true;
                    }
                }//foreach
            }

            // Delete all unregistered products
            deleteMDRUnregisteredProduct();
        }

        // Update managed product
        private static void updateManagedProduct(string strGUID, bool bRegistered, bool bEnabled)
        {
            // Only the two flags are formatted into the SQL text, as literal 1 or 0. The GUID goes
            // in as a parameter, and null is sent as DBNull, which matches no row.
            string strCommandText = string.Format("UPDATE tb_MDR_ManagedProductList SET Registered={0}, Enabled={1}, LastModifiedTime=GETDATE() WHERE GUID=@GUID", bRegistered ? 1 : 0, bEnabled ? 1 : 0);
            m_log.DebugFormat("[updateManagedProduct] {0}, GUID={1}", strCommandText, strGUID);
            try
            {
                using (IAutoConn autoConn = m_dbConnPool.GetConnection())
                {
                    using (SqlCommand command = new SqlCommand(strCommandText, autoConn.SqlConn))
                    {
                        command.CommandType = CommandType.Text;
                        command.Parameters.AddWithValue("@GUID", (object)strGUID ?? DBNull.Value);
                        command.ExecuteNonQuery();
                    }
                }//using
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("updateManagedProduct Exception: {0}", ex.ToString());
            }
        }

        // Delete MDR unregisterd product
        private static void deleteMDRUnregisteredProduct()
        {
            try
            {
                using (IAutoConn autoConn = m_dbConnPool.GetConnection())
                {
                    // Runs even when the product list was empty or unreadable, and removes every
                    // Registered=0 row, including rows that were already 0 before this run.
                    using (SqlCommand command = new SqlCommand("DELETE FROM tb_MDR_ManagedProductList WHERE Registered=0", autoConn.SqlConn))
                    {
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                    }
                }//using
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("deleteMDRUnregisteredProduct Exception: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Returns true whenever it completes, because the helpers log their own errors instead of
        /// throwing.
        /// </summary>
        public static bool SyncMDRStatusToManagedProduct()
        {
            m_log.Debug("Enter SyncMDRStatusToManagedProduct >>>>>");

            // Sync for Unregistered products
            syncMDRStatusToManagedProduct_UnRegistered();

            m_log.Debug("Leave SyncMDRStatusToManagedProduct <<<<<");
            return true;
        }

        #endregion Public Fuctions
    }
}
