/*
 * Keeps the managed-product table and the command tracking records in line with the global MDR
 * registration settings by sending register, unregister, enable or disable commands to each
 * product through MDRWSIHandler. SyncMDRStatusToManagedProduct is the entry point: a static flag
 * under m_lock lets only one run proceed, the settings are loaded, and either the registered or
 * the unregistered path runs. Each path reads tb_MDR_ManagedProductList, picks the rows whose
 * state differs from the settings, and writes one tracking header plus a PENDING item per product.
 * It then deploys to each product in turn, updating the product row on success and the item row
 * and header counters after every attempt. Between products the settings are reloaded, and if they
 * have changed, the remaining items are marked CANCELLED instead of deployed. SetConnectionPool
 * must be called before any database work, since every query takes its connection from
 * m_dbConnPool.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.MDRProcessor.NET.ScheduleJobs
{
    /// <summary>
    /// All members are static, so the pool, the in-progress flag and the language string are shared
    /// by every caller and thread in the process.
    /// </summary>
    public class MDRStatus
    {
        private static log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(ScheduleJobs.MDRStatus));
        /// <summary>
        /// Set by SetConnectionPool; each helper opens and disposes one connection from it per
        /// call. Every helper except updateCommandTrackingItem catches and logs its own exceptions.
        /// </summary>
        private static IConnectionPool m_dbConnPool;
        private static object m_lock = new object();
        /// <summary>
        /// True while a sync run is active; it is read and written only under m_lock, so two
        /// callers cannot both start a run.
        /// </summary>
        private static bool m_bInProgress = false;
        /// <summary>
        /// Language read once in the static constructor and passed to every StringTableXmlWrapper,
        /// so display names and descriptions follow the configured language.
        /// </summary>
        private static readonly string strCALLEDORLanguage;

        /// <summary>
        /// Message IDs stored with each tracking header and item. Every member has the value 11001,
        /// so all four operations are written with the same message ID and are told apart only by
        /// the parameter text from getDeployParamDisplayName.
        /// </summary>
        private enum CommandTrackingID
        {
            REGISTER = 11001,
            UNREGISTER = 11001,
            ENABLE = 11001,
            DISABLE = 11001,
        }

        /// <summary>
        /// Per-product outcome written to CIT_Status. PENDING is the value each item starts with in
        /// writeCommandTracking; only SUCCESS counts toward CT_TotalSuccess, and every other value
        /// counts as a failure.
        /// </summary>
        private enum CTIStatus
        {
            SUCCESS = 100,
            PENDING = 400,
            TIMEOUT = 710,
            CANCELLED = 720,
            FAILED = 990,
        }

        public static void SetConnectionPool(TmConnectionPool connPool)
        {
            m_dbConnPool = connPool;
        }
        /// <summary>
        /// Runs once before the class is first used; the wrapper is cleared right after the read so
        /// its resources are not held for the life of the process.
        /// </summary>
        static MDRStatus()
        {
            SystemConfigurationXmlWrapper xmlWrapper = new SystemConfigurationXmlWrapper(true);
            strCALLEDORLanguage = xmlWrapper.GetValueByParameterName("m_strTMS_Language");
            xmlWrapper.ClearResource();
        }

        /// <summary>
        /// Stores the tracking ID of the last register batch in tb_MDRSettings; the statement has
        /// no WHERE clause, so it writes every row of that table. An empty string clears it, which
        /// the registered path does once every product is registered. Failures are only logged.
        /// </summary>
        private static void updateDeployCertCTID(string strCTID)
        {
            try
            {
                using (IAutoConn dbConnMgr = m_dbConnPool.GetConnection())
                {
                    string strQuery = "UPDATE tb_MDRSettings SET LastDeployCertCTID=@LastDeployCertCTID";
                    using (var cmd = new SqlCommand(strQuery, dbConnMgr.SqlConn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Add("@LastDeployCertCTID", SqlDbType.NVarChar).Value = strCTID ?? string.Empty;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("updateDeployCertCTID Exception: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Empties the managed-product table with TRUNCATE. Returns false only when the statement
        /// throws, after logging it.
        /// </summary>
        public static bool DeleteMDRAllProduct()
        {
            var bRet = true;
            try
            {
                using (IAutoConn dbConnMgr = m_dbConnPool.GetConnection())
                {
                    using (var cmd = new SqlCommand("TRUNCATE TABLE tb_MDR_ManagedProductList", dbConnMgr.SqlConn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("deleteMDRAllProduct Exception: {0}", ex.ToString());
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Sets the Registered and Enabled bits of one product and stamps LastModifiedTime. The
        /// bits are formatted into the SQL as 1 or 0, so bRegistered true and bEnabled false give
        /// 'Registered=1, Enabled=0', while the GUID goes in as a parameter and null is sent as an
        /// empty string. Errors are logged and swallowed, so a failed write leaves the row as it
        /// was while the tracking item still records the deploy result.
        /// </summary>
        private static void updateManagedProduct(string strGUID, bool bRegistered, bool bEnabled)
        {
            var strRegistered = bRegistered ? 1 : 0;
            var strEnabled = bEnabled ? 1 : 0;
            string strQuery = string.Format("UPDATE tb_MDR_ManagedProductList SET Registered={0}, Enabled={1}, LastModifiedTime=GETDATE() WHERE GUID=@GUID", strRegistered, strEnabled);
            m_log.DebugFormat("[updateManagedProduct] {0}", strQuery);
            try
            {
                using (IAutoConn dbConnMgr = m_dbConnPool.GetConnection())
                {
                    using (var cmd = new SqlCommand(strQuery, dbConnMgr.SqlConn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Add("@GUID", SqlDbType.NVarChar).Value = strGUID ?? string.Empty;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("updateManagedProduct Exception: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Removes every product row whose Registered bit is 0, including rows just set to 0 by
        /// updateManagedProduct in the unregistered path.
        /// </summary>
        private static void deleteMDRUnregisteredProduct()
        {
            try
            {
                using (IAutoConn dbConnMgr = m_dbConnPool.GetConnection())
                {
                    using (var cmd = new SqlCommand("DELETE FROM tb_MDR_ManagedProductList WHERE Registered=0", dbConnMgr.SqlConn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("deleteMDRUnregisteredProduct Exception: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Runs the sp_MDR_SyncManagedProductList stored procedure with no parameters before the
        /// registered path reads the table; errors are logged and the read goes on with whatever
        /// rows exist.
        /// </summary>
        private static void syncManagedProductList()
        {
            try
            {
                using (IAutoConn dbConnMgr = m_dbConnPool.GetConnection())
                {
                    using (var cmd = new SqlCommand("sp_MDR_SyncManagedProductList", dbConnMgr.SqlConn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("syncManagedProductList Exception: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Fills the caller's table with every column of every product row, read with NOLOCK. If
        /// the query fails, the error is logged and the table is left as it was, so a fresh empty
        /// table means the caller sees no products and sends no commands.
        /// </summary>
        private static void getManagedProductList(ref DataTable dtList)
        {
            string strQuery = "SELECT * FROM tb_MDR_ManagedProductList WITH(NOLOCK)";
            try
            {
                using (IAutoConn dbConnMgr = m_dbConnPool.GetConnection())
                {
                    using (var cmd = new SqlCommand(strQuery, dbConnMgr.SqlConn))
                    {
                        cmd.CommandType = CommandType.Text;
                        using (var da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(dtList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("getManagedProductList Exception: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Records one product's deploy outcome in two steps. First, the item row matching
        /// receiver, command and message ID gets the status, description and time. Then, on a
        /// second connection, the header's success or failure counter is raised by one. This method
        /// has no try/catch, so a database error here ends the whole per-product loop and is caught
        /// by SyncMDRStatusToManagedProduct, which then returns false.
        /// </summary>
        private static void updateCommandTrackingItem(int nMessageID, string guidCommand, string guidProduct, int nStatus, string strDescription)
        {
            m_log.DebugFormat("nMessageID:{0}, guidCommand:{1}, guidProduct:{2}, nStatus:{3}, strDescription:{4}", nMessageID, guidCommand, guidProduct, nStatus, strDescription);

            string strQuery = @"UPDATE tb_CommandItemTracking SET CIT_Status=@CIT_Status, CIT_ErrorDescription=@CIT_ErrorDescription, CIT_UpdateTime=dbo.fn_GetCALLEDORLocalTime() WHERE CIT_ReceiverID=@CIT_ReceiverID AND CIT_CommandID=@CIT_CommandID AND CIT_MessageID=@CIT_MessageID";
            m_log.DebugFormat("[update tb_CommandItemTracking]:{0}", strQuery);
            using (IAutoConn dbConnMgr = m_dbConnPool.GetConnection())
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = strQuery;
                    cmd.Parameters.Add("@CIT_Status", SqlDbType.Int).Value = nStatus;
                    cmd.Parameters.Add("@CIT_ErrorDescription", SqlDbType.NVarChar, 1024).Value = strDescription;
                    cmd.Parameters.Add("@CIT_ReceiverID", SqlDbType.Char, 36).Value = guidProduct;
                    cmd.Parameters.Add("@CIT_CommandID", SqlDbType.Char, 36).Value = guidCommand;
                    cmd.Parameters.Add("@CIT_MessageID", SqlDbType.Int).Value = nMessageID;
                    cmd.Connection = dbConnMgr.SqlConn;
                    cmd.ExecuteNonQuery();
                }
            }
            // Only SUCCESS counts as a success; TIMEOUT, FAILED and CANCELLED all increment
            // CT_TotalFailure. For example, three products with results SUCCESS, TIMEOUT and
            // CANCELLED leave the header at 1 success and 2 failures.
            if (nStatus == (int)CTIStatus.SUCCESS)
            {
                strQuery = @"UPDATE tb_CommandTracking SET CT_TotalSuccess=CT_TotalSuccess+1, CT_UpdateTime=dbo.fn_GetCALLEDORLocalTime() WHERE CT_ID=@guidCommand AND CT_MessageID=@nMessageID";
            }
            else
            {
                strQuery = @"UPDATE tb_CommandTracking SET CT_TotalFailure=CT_TotalFailure+1, CT_UpdateTime=dbo.fn_GetCALLEDORLocalTime() WHERE CT_ID=@guidCommand AND CT_MessageID=@nMessageID";
            }
            m_log.DebugFormat("[update tb_CommandTracking]:{0}", strQuery);
            using (IAutoConn dbConnMgr = m_dbConnPool.GetConnection())
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = strQuery;
                    cmd.Parameters.Add("@guidCommand", SqlDbType.Char, 36).Value = guidCommand;
                    cmd.Parameters.Add("@nMessageID", SqlDbType.Int).Value = nMessageID;
                    cmd.Connection = dbConnMgr.SqlConn;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Looks up the display name for a parameter key such as 'REGISTER' in StringTable.xml
        /// under the MDRDeploySettingsParam section; the text becomes CT_Parameters of the tracking
        /// header. The file is loaded and released on every call.
        /// </summary>
        private static string getDeployParamDisplayName(string strParamID)
        {
            StringTableXmlWrapper wrapper = new StringTableXmlWrapper(strCALLEDORLanguage);
            wrapper.LoadFromFile("StringTable.xml");
            var strDisplayName = wrapper.GetDisplayNameByID(strParamID, "SLF_PRODUCT_TVCS", "MDRDeploySettingsParam");
            wrapper.ClearResource();
            return strDisplayName;
        }

        /// <summary>
        /// Maps a status or error code to a localized description. When the code has no entry, the
        /// 'Unknown' entry is used as a format string with the code as its argument; a code of 500
        /// with no entry yields the Unknown text with 500 filled in wherever that text has a
        /// placeholder.
        /// </summary>
        private static string getCommandTrackingDescription(int nCITStatus)
        {
            String strDescription = null;
            StringTableXmlWrapper wrapper = new StringTableXmlWrapper(strCALLEDORLanguage);
            wrapper.LoadFromFile("StringTable.xml");
            strDescription = wrapper.GetDisplayNameByID(nCITStatus.ToString(), "SLF_PRODUCT_TVCS", "MDRDeploySettingsDescription");
            if (string.IsNullOrEmpty(strDescription))
            {
                strDescription = string.Format(wrapper.GetDisplayNameByID("Unknown", "SLF_PRODUCT_TVCS", "MDRDeploySettingsDescription"), nCITStatus);
            }
            wrapper.ClearResource();
            return strDescription;
        }

        /// <summary>
        /// Creates one tracking header and one item per product on a single connection and returns
        /// the new header ID. The header starts with zero successes and failures and a total equal
        /// to the list size; each item starts PENDING with its own new item ID and the product GUID
        /// as receiver. A list of 3 GUIDs gives one header with CT_TotalCommandItems 3 and three
        /// PENDING items. On an exception the error is logged and the ID is still returned, so
        /// later updates for it may find no row to change.
        /// </summary>
        private static string writeCommandTracking(List<string> lstGUID, int nMessageID, string strParam)
        {
            string strCTID = Guid.NewGuid().ToString();
            int nCTTotalFailure = 0;
            int nCTTotalSuccess = 0;
            try
            {
                using (IAutoConn dbConnMgr = m_dbConnPool.GetConnection())
                {
                    using (var cmdCT = new SqlCommand("sp_CreateCommandTracking", dbConnMgr.SqlConn))
                    {
                        cmdCT.CommandType = CommandType.StoredProcedure;
                        cmdCT.Parameters.Add("@cmdid", SqlDbType.Char, 36).Value = strCTID;
                        cmdCT.Parameters.Add("@CT_TargetGroup", SqlDbType.Int).Value = 1;
                        cmdCT.Parameters.Add("@CT_ReceiverID", SqlDbType.Char, 36).Value = string.Empty;
                        cmdCT.Parameters.Add("@CT_UserAccessID", SqlDbType.NVarChar, 33).Value = string.Empty;
                        cmdCT.Parameters.Add("@CT_MessageID", SqlDbType.Int).Value = nMessageID;
                        cmdCT.Parameters.Add("@CT_ErrorDescription", SqlDbType.NVarChar, -1).Value = string.Empty;
                        cmdCT.Parameters.Add("@CT_Location", SqlDbType.NVarChar, 254).Value = DBNull.Value;
                        cmdCT.Parameters.Add("@CT_Parameters", SqlDbType.NVarChar, 1024).Value = strParam;
                        cmdCT.Parameters.Add("@CT_CommandData", SqlDbType.Image).Value = DBNull.Value;
                        cmdCT.Parameters.Add("@CT_TotalFailure", SqlDbType.Int).Value = nCTTotalFailure;
                        cmdCT.Parameters.Add("@CT_TotalSuccess", SqlDbType.Int).Value = nCTTotalSuccess;
                        cmdCT.Parameters.Add("@CT_TotalCommandItems", SqlDbType.Int).Value = lstGUID.Count;
                        cmdCT.ExecuteNonQuery();
                    }
                    foreach (var guid in lstGUID)
                    {
                        var nCITStatus = (int)CTIStatus.PENDING;
                        using (var cmdCIT = new SqlCommand("sp_CreateCommandItemTracking", dbConnMgr.SqlConn))
                        {
                            cmdCIT.CommandType = CommandType.StoredProcedure;
                            cmdCIT.Parameters.Add("@cmdid", SqlDbType.Char, 36).Value = strCTID;
                            cmdCIT.Parameters.Add("@cmditemid", SqlDbType.Char, 36).Value = Guid.NewGuid().ToString();
                            cmdCIT.Parameters.Add("@CIT_ReceiverID", SqlDbType.Char, 36).Value = guid;
                            cmdCIT.Parameters.Add("@CIT_MessageID", SqlDbType.Int).Value = nMessageID;
                            cmdCIT.Parameters.Add("@CIT_Status", SqlDbType.Int).Value = nCITStatus;
                            cmdCIT.Parameters.Add("@CIT_ErrorDescription", SqlDbType.NVarChar, -1).Value = string.Empty;
                            cmdCIT.Parameters.Add("@CIT_Location", SqlDbType.NVarChar, 254).Value = DBNull.Value;
                            cmdCIT.Parameters.Add("@CIT_Parameters", SqlDbType.NVarChar, -1).Value = DBNull.Value;
                            cmdCIT.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("writeCommandTracking: {0}", ex.ToString());
            }
            return strCTID;
        }

        /// <summary>
        /// Turns the proxy call result into a status. A return of 0 means a JSON body came back:
        /// its errcode selects the description, and '0' gives SUCCESS, '423' gives TIMEOUT and
        /// anything else FAILED. A return equal to CloudDispatchStatus.Timeout or FailConnection
        /// gives TIMEOUT with the description for code 423. Any other return leaves FAILED and the
        /// description untouched. A body that is not JSON or has no errcode throws, is logged, and
        /// yields FAILED.
        /// </summary>
        private static CTIStatus parseDeployResult(int nRet, string strResult, ref string strDescription)
        {
            CTIStatus nStatus = CTIStatus.FAILED;
            m_log.DebugFormat("parseDeployResult nRet: {0}", nRet);
            try
            {
                if (0 == nRet)
                {
                    Newtonsoft.Json.Linq.JObject jsonResult = Newtonsoft.Json.Linq.JObject.Parse(strResult);
                    var strErrCode = jsonResult["errcode"].ToString();
                    m_log.DebugFormat("parseDeployResult errCode: {0}", strErrCode);
                    int nCode = 0;
                    // The description is looked up only for numeric codes; a non-numeric errcode
                    // leaves the description unchanged and still ends as FAILED.
                    if (Int32.TryParse(strErrCode, out nCode))
                    {
                        m_log.DebugFormat("parseDeployResult nCode: {0}", nCode);
                        strDescription = getCommandTrackingDescription(nCode);
                    }

                    if (string.Compare(strErrCode, "0") == 0)
                    {
                        nStatus = CTIStatus.SUCCESS;
                    }
                    else if (string.Compare(strErrCode, "423") == 0)
                    {
                        nStatus = CTIStatus.TIMEOUT;
                    }
                }
                else if (nRet == (int)CloudDispatchStatus.Timeout || nRet == (int)CloudDispatchStatus.FailConnection)
                {
                    nStatus = CTIStatus.TIMEOUT;
                    strDescription = getCommandTrackingDescription(423);
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[Exception] parseDeployResult: {0}, {1}", strResult, ex.ToString());
            }
            return nStatus;
        }

        /// <summary>
        /// Sends a register command to one product; strServerGUID receives the server address from
        /// the settings. The Settings field carries JSON of the form
        /// {"operation":"register","register_context":{"serverAddress":...,"senderGuid":...,"certificate":...}}.
        /// Any exception while building or sending is logged and returns FAILED.
        /// </summary>
        private static CTIStatus deployRegisterCommand(string strServerGUID, string strSenderGUID, string strCert, string strServerID, ref string strDescription)
        {
            CTIStatus nStatus = CTIStatus.FAILED;

            try
            {
                // The product GUID is passed as the handler's server ID, so each command goes to
                // one product; the four fields added next are the same in all three deploy
                // methods.
                MDRWSIHandler dp = new MDRWSIHandler(m_dbConnPool, strServerID);
                dp.AddOrUpdate("act", "command");
                dp.AddOrUpdate("commandtype", "cmd_mdr_action");
                dp.AddOrUpdate("DynamicGetData", "1");
                dp.AddOrUpdate("ApplyToServer", "1");

                // settings
                Newtonsoft.Json.Linq.JObject jsonRegister = new Newtonsoft.Json.Linq.JObject();
                jsonRegister.Add("serverAddress", strServerGUID);
                jsonRegister.Add("senderGuid", strSenderGUID);
                jsonRegister.Add("certificate", strCert);
                Newtonsoft.Json.Linq.JObject jsonSettings = new Newtonsoft.Json.Linq.JObject();
                jsonSettings.Add("operation", "register");
                jsonSettings.Add("register_context", jsonRegister);
                dp.AddOrUpdate("Settings", Newtonsoft.Json.JsonConvert.SerializeObject(jsonSettings));

                string strResult = string.Empty;
                var nRet = dp.DeployCommandToProxy(out strResult);
                nStatus = parseDeployResult(nRet, strResult, ref strDescription);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[Exception] deployRegisterCommand: {0}, {1}", strServerID, ex.ToString());
            }
            return nStatus;
        }

        /// <summary>
        /// Sends an unregister command whose Settings JSON is just {"operation":"unregister"};
        /// results are handled as in the register method, and exceptions give FAILED.
        /// </summary>
        private static CTIStatus deployUnregisterCommand(string strServerID, ref string strDescription)
        {
            CTIStatus nStatus = CTIStatus.FAILED;

            try
            {
                MDRWSIHandler dp = new MDRWSIHandler(m_dbConnPool, strServerID);
                dp.AddOrUpdate("act", "command");
                dp.AddOrUpdate("commandtype", "cmd_mdr_action");
                dp.AddOrUpdate("DynamicGetData", "1");
                dp.AddOrUpdate("ApplyToServer", "1");

                // settings
                Newtonsoft.Json.Linq.JObject jsonSettings = new Newtonsoft.Json.Linq.JObject();
                jsonSettings.Add("operation", "unregister");
                dp.AddOrUpdate("Settings", Newtonsoft.Json.JsonConvert.SerializeObject(jsonSettings));

                string strResult = string.Empty;
                var nRet = dp.DeployCommandToProxy(out strResult);
                nStatus = parseDeployResult(nRet, strResult, ref strDescription);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[Exception] deployUnregisterCommand: {0}, {1}", strServerID, ex.ToString());
            }
            return nStatus;
        }

        /// <summary>
        /// Sends {"operation":"enable"} when bEnabled is true and {"operation":"disable"}
        /// otherwise; the enable/disable phase passes the enabled flag from the settings, not the
        /// product's current value.
        /// </summary>
        private static CTIStatus deployEnableCommand(bool bEnabled, string strServerID, ref string strDescription)
        {
            CTIStatus nStatus = CTIStatus.FAILED;

            try
            {
                MDRWSIHandler dp = new MDRWSIHandler(m_dbConnPool, strServerID);
                dp.AddOrUpdate("act", "command");
                dp.AddOrUpdate("commandtype", "cmd_mdr_action");
                dp.AddOrUpdate("DynamicGetData", "1");
                dp.AddOrUpdate("ApplyToServer", "1");

                // settings
                Newtonsoft.Json.Linq.JObject jsonSettings = new Newtonsoft.Json.Linq.JObject();
                if (bEnabled)
                {
                    jsonSettings.Add("operation", "enable");
                }
                else
                {
                    jsonSettings.Add("operation", "disable");
                }
                dp.AddOrUpdate("Settings", Newtonsoft.Json.JsonConvert.SerializeObject(jsonSettings));

                string strResult = string.Empty;
                var nRet = dp.DeployCommandToProxy(out strResult);
                nStatus = parseDeployResult(nRet, strResult, ref strDescription);
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[Exception] deployEnableCommand: {0}, {1}", strServerID, ex.ToString());
            }
            return nStatus;
        }

        /// <summary>
        /// Thread-pool callback queued by FirstSyncMDRStatus; it runs one full sync and drops its
        /// boolean result, so failures appear only in the log.
        /// </summary>
        public static void firstSync(Object state)
        {
            m_log.DebugFormat("Enter firstSync >>>>");
            SyncMDRStatusToManagedProduct();
            m_log.DebugFormat("Leave firstSync <<<");
        }
        /// <summary>
        /// Empties the product table on the calling thread, then queues the sync on the thread pool
        /// and returns true at once, whatever the truncate result. If another sync holds the
        /// in-progress flag when the worker starts, the queued sync returns without doing anything.
        /// </summary>
        public static bool FirstSyncMDRStatus()
        {
            DeleteMDRAllProduct();
            ThreadPool.QueueUserWorkItem(new WaitCallback(firstSync));
            return true;
        }

        /// <summary>
        /// Used when the settings are not REGISTERED: sends unregister to every product whose
        /// Registered column reads true, then deletes all rows with Registered 0. The delete runs
        /// even when no product needed a command.
        /// </summary>
        private static void syncMDRStatusToManagedProduct_UnRegistered()
        {
            DataTable dtList = new DataTable();
            getManagedProductList(ref dtList);

            string strGUID;
            List<string> listProducts = new List<string>();
            foreach (DataRow dr in dtList.Rows)
            {
                strGUID = dr["GUID"].ToString();
                // ToString on a bit column gives 'True' or 'False', hence the lower-case compare;
                // a NULL becomes an empty string and counts as not registered.
                if (string.Compare(dr["Registered"].ToString().ToLower(), "true") == 0)
                {
                    listProducts.Add(strGUID);
                }
            }

            if (listProducts.Count > 0)
            {
                var nMessageID = (int)CommandTrackingID.UNREGISTER;
                var strParam = getDeployParamDisplayName("UNREGISTER");
                var strCTID = writeCommandTracking(listProducts, nMessageID, strParam);
                bool bBreak = false;
                int nCITStatus;
                string strDescription = string.Empty;
                // With products A, B and C, if the settings switch to REGISTERED while A is being
                // processed, A keeps its real result and B and C are written as CANCELLED without
                // being contacted.
                foreach (string guid in listProducts)
                {
                    strDescription = string.Empty;
                    if (bBreak)
                    {
                        nCITStatus = (int)CTIStatus.CANCELLED;
                    }
                    else
                    {
                        var ret = deployUnregisterCommand(guid, ref strDescription);
                        if (ret == CTIStatus.SUCCESS)
                        {
                            // Only a successful unregister clears both bits, which makes the row
                            // eligible for the delete at the end.
                            updateManagedProduct(guid, false, false);
                        }
                        nCITStatus = (int)ret;
                    }

                    updateCommandTrackingItem(nMessageID, strCTID, guid, nCITStatus, strDescription);
                    // Settings are reloaded from the database after each product; once the
                    // registration state reads REGISTERED, later products are marked CANCELLED
                    // instead of being sent an unregister.
                    if (!bBreak)
                    {
                        var oMDRSetting = new Utilities.Luwak.MDRSettings(m_dbConnPool);
                        if (oMDRSetting.RegisterStatus == Utilities.Luwak.eRegisterStatus.REGISTERED)
                        {
                            bBreak = true;
                        }
                    }
                }
            }
            deleteMDRUnregisteredProduct();
        }

        /// <summary>
        /// Used when the settings are REGISTERED, in three phases. First it registers products not
        /// yet registered, then it clears the stored register batch ID once all rows are
        /// registered. Finally it brings each registered product's Enabled bit in line with
        /// bEnabled_CM. A cancel during the register phase returns before the other two phases.
        /// </summary>
        private static void syncMDRStatusToManagedProduct_Registered(bool bEnabled_CM, string strServerAddr, string strSenderGUID)
        {
            #region Register
            var bRegisterCanceled = false;
            // The stored procedure runs before the read, so the register list is built from the
            // table as that procedure leaves it.
            syncManagedProductList();
            DataTable dtList = new DataTable();
            getManagedProductList(ref dtList);

            string strGUID;
            List<string> listProducts = new List<string>();
            foreach (DataRow dr in dtList.Rows)
            {
                strGUID = dr["GUID"].ToString();
                // The test is inverted here: any row not reading 'true', including NULL, is sent a
                // register command.
                if (string.Compare(dr["Registered"].ToString().ToLower(), "true") != 0)
                {
                    listProducts.Add(strGUID);
                }
            }

            if (listProducts.Count > 0)
            {
                var nMessageID = (int)CommandTrackingID.REGISTER;
                var strParam = getDeployParamDisplayName("REGISTER");
                var strCTID = writeCommandTracking(listProducts, nMessageID, strParam);
                // The new batch ID is saved in the settings table, where it stays until a later
                // pass finds every product registered.
                updateDeployCertCTID(strCTID);

                // The certificate is read once and sent to every product in the batch.
                string strCert = CertificateUtility.ReadCertFromFile();

                bRegisterCanceled = false;
                int nCITStatus;
                string strDescription = string.Empty;
                foreach (string guid in listProducts)
                {
                    strDescription = string.Empty;
                    if (bRegisterCanceled)
                    {
                        nCITStatus = (int)CTIStatus.CANCELLED;
                    }
                    else
                    {
                        var ret = deployRegisterCommand(strServerAddr, strSenderGUID, strCert, guid, ref strDescription);
                        if (ret == CTIStatus.SUCCESS)
                        {
                            updateManagedProduct(guid, true, true);
                        }
                        nCITStatus = (int)ret;
                    }

                    updateCommandTrackingItem(nMessageID, strCTID, guid, nCITStatus, strDescription);
                    // Cancellation is checked after the current item is recorded, so the item just
                    // processed keeps its real status and only the ones after it become CANCELLED.
                    if (!bRegisterCanceled)
                    {
                        var oMDRSetting = new Utilities.Luwak.MDRSettings(m_dbConnPool);
                        if (oMDRSetting.RegisterStatus == Utilities.Luwak.eRegisterStatus.UNREGISTERED)
                        {
                            bRegisterCanceled = true;
                        }
                    }
                }

                // Returning here leaves the batch ID in tb_MDRSettings and skips the
                // enable/disable phase.
                if (bRegisterCanceled) { return; }
            }
            #endregion Register
            #region Reset fisrt sync CertCTID
            // Re-read so the all-registered check and the enable/disable phase see the Registered
            // bits set during the register phase. An empty table also passes the check and clears
            // the ID.
            dtList = new DataTable();
            getManagedProductList(ref dtList);
            bool bAllRegistered = true;
            foreach (DataRow dr in dtList.Rows)
            {
                if (string.Compare(dr["Registered"].ToString().ToLower(), "true") != 0)
                {
                    bAllRegistered = false;
                    break;
                }
            }

            if (bAllRegistered)
            {
                updateDeployCertCTID(string.Empty);
            }
            #endregion Reset fisrt sync CertCTID
            #region Enable/Disable
            listProducts = new List<string>();
            bool bEnabled;
            foreach (DataRow dr in dtList.Rows)
            {
                strGUID = dr["GUID"].ToString();
                bEnabled = (string.Compare(dr["Enabled"].ToString().ToLower(), "true") == 0);
                // Only registered rows whose Enabled differs from the wanted state are chosen.
                // With bEnabled_CM true, a registered row with Enabled false is sent enable, while
                // unregistered rows are left out.
                if (string.Compare(dr["Registered"].ToString().ToLower(), "true") == 0 && bEnabled != bEnabled_CM)
                {
                    listProducts.Add(strGUID);
                }
            }

            if (listProducts.Count > 0)
            {
                // DISABLE is the default and is replaced by ENABLE when the settings want products
                // enabled; the choice only changes the parameter text, as both members hold the
                // same message ID.
                var nMessageID = (int)CommandTrackingID.DISABLE;
                var strParam = getDeployParamDisplayName("DISABLE");
                if (bEnabled_CM)
                {
                    nMessageID = (int)CommandTrackingID.ENABLE;
                    strParam = getDeployParamDisplayName("ENABLE");
                }
                var strCTID = writeCommandTracking(listProducts, nMessageID, strParam);
                bRegisterCanceled = false;
                int nCITStatus;
                string strDescription = string.Empty;
                foreach (string guid in listProducts)
                {
                    strDescription = string.Empty;
                    if (bRegisterCanceled)
                    {
                        nCITStatus = (int)CTIStatus.CANCELLED;
                    }
                    else
                    {
                        var ret = deployEnableCommand(bEnabled_CM, guid, ref strDescription);
                        if (ret == CTIStatus.SUCCESS)
                        {
                            // Registered stays true; only Enabled is set to the wanted value.
                            updateManagedProduct(guid, true, bEnabled_CM);
                        }
                        nCITStatus = (int)ret;
                    }

                    updateCommandTrackingItem(nMessageID, strCTID, guid, nCITStatus, strDescription);
                    if (!bRegisterCanceled)
                    {
                        var oMDRSetting = new Utilities.Luwak.MDRSettings(m_dbConnPool);
                        if (oMDRSetting.RegisterStatus == Utilities.Luwak.eRegisterStatus.UNREGISTERED)
                        {
                            bRegisterCanceled = true;
                        }

                        // The batch is also cancelled if the enabled setting changes mid-run, so
                        // the remaining products are not sent a state that no longer matches the
                        // settings.
                        if (oMDRSetting.bEnabled != bEnabled_CM)
                        {
                            bRegisterCanceled = true;
                        }
                    }
                }
            }
            #endregion Enable/Disable
        }

        /// <summary>
        /// Entry point for a sync run. If a run is already in progress, it returns true at once
        /// without waiting. Otherwise it loads the settings, returns false when they report an
        /// error, and picks the path by RegisterStatus; an exception from either path is logged and
        /// gives false. The in-progress flag is cleared before each return that follows setting it.
        /// </summary>
        public static bool SyncMDRStatusToManagedProduct()
        {
            bool bInProgress = false;
            m_log.Debug("Enter SyncMDRStatusToManagedProduct >>>>>");
            // The flag is tested and set inside one lock so two simultaneous callers cannot both
            // see it false; the long sync itself runs outside the lock.
            lock (m_lock)
            {
                if (!m_bInProgress)
                {
                    m_bInProgress = true;
                }
                else
                {
                    bInProgress = true;
                }
            }
            if (bInProgress)
            {
                m_log.Debug("[In progress] Leave SyncMDRStatusToManagedProduct <<<<");
                return true;
            }

            Utilities.Luwak.MDRSettings oMDRSetting = new Utilities.Luwak.MDRSettings(m_dbConnPool);
            if (oMDRSetting.IsAnyErr)
            {
                m_log.Error("load MDR settings failed, skip this schedule job");
                lock (m_lock)
                {
                    m_bInProgress = false;
                }
                m_log.Debug("Leave SyncMDRStatusToManagedProduct <<<<<");
                return false;
            }

            bool bRegistered = false;
            // Any status other than REGISTERED, including UNREGISTERED, takes the unregistered
            // path.
            if (oMDRSetting.RegisterStatus == Utilities.Luwak.eRegisterStatus.REGISTERED)
            {
                bRegistered = true;
            }

            bool bRet = true;
            try
            {
                if (bRegistered)
                {
                    syncMDRStatusToManagedProduct_Registered(oMDRSetting.bEnabled, oMDRSetting.ServerAddress, oMDRSetting.SenderGUID);
                }
                else
                {
                    syncMDRStatusToManagedProduct_UnRegistered();
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("SyncMDRStatusToManagedProduct Exception: {0}", ex.ToString());
                bRet = false;
            }

            lock (m_lock)
            {
                m_bInProgress = false;
            }
            m_log.Debug("Leave SyncMDRStatusToManagedProduct <<<<<");
            return bRet;
        }
    }
}
