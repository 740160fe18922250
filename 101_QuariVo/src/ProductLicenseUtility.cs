/*
 * Manages activation-code licenses by checking and refreshing a code's row in tb_ACInfo, asking
 * target servers to deploy the code over IPC or a SOAP action, and then reading command-tracking
 * tables to confirm the result. DeployMCPLicense runs the full chain: IsACExist, then
 * InsertOrUpdateLatestACInfoIntoDB (which relies on GetLicenseStatus), then the IPC request, then
 * CheckLicenseDeployResult. DeployWSILicense skips the database refresh and goes straight from the
 * SOAP call to the same tracking check. GetDeployAndRenewServerIDList stands apart: it divides a
 * comma-separated server list by whether tb_EntityPRInfo already records the code for each server.
 * All members are static and share only the logger and two constants, and they read through two
 * connection strings, DBConfig.GetTMCMDBConnStr for tb_ACInfo and
 * ConfigUtility.GetConnectionString for the entity and tracking tables.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.SaaSUtility.Utilities;
using AlmeZo.CALLEDOR.SaaSUtility;
using log4net;
using ALMEZO.PR.SERVER;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities;
using System.Collections.Generic;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data;
using AlmeZo.CALLEDOR.SaaSUtility.ReturnCode;
using AlmeZo.TMCM.Utilities.WebUtilities;

namespace QuariVo
{
    public class ProductLicenseUtility
    {
        /// <summary>
        /// Counts total attempts, not extra retries. The tb_ACInfo write and the tracking query
        /// each run up to three times, and only a SqlException leads to another attempt.
        /// </summary>
        private const int SQL_RETRY_TIMES = 3;
        /// <summary>
        /// Used by IsACExist and the tb_ACInfo write. GetDeployAndRenewServerIDList sets its own 30
        /// seconds, and CheckLicenseDeployResult keeps the SqlCommand default.
        /// </summary>
        private const int SQL_EXEC_TIMEOUT_IN_SEC = 120;

        private static ILog m_log = LogManager.GetLogger(typeof(ProductLicenseUtility));

        /// <summary>
        /// Check if specified AC key exist in DB
        /// </summary>
        /// <param name="strNoDashAC"></param>
        /// <param name="eErrorCode"></param>
        /// <returns></returns>
        public static bool IsACExist(string strNoDashAC, ref SAAS_ERROR_CODE eErrorCode)
        {
            m_log.DebugFormat("IsACExist: IsACExist() >>>");

            // Reset first so the caller can tell a failed query from a code that is truly absent,
            // since both cases return false.
            eErrorCode = SAAS_ERROR_CODE.NONE;
            // Every path below overwrites this initial true, whether it finds rows, finds none or
            // throws.
            bool bExist = true;

            try
            {
                // Query DB
                string strSQL = "SELECT * FROM tb_ACInfo WITH(NOLOCK) WHERE AC=@AC";

                // Reads the same database that InsertOrUpdateLatestACInfoIntoDB writes to, so a
                // row written there is visible here.
                DBConfig dbConfig = new DBConfig();
                using (SqlConnection sqlConn = new SqlConnection(dbConfig.GetTMCMDBConnStr()))
                {
                    using (SqlCommand sqlCmd = new SqlCommand(strSQL, sqlConn))
                    {
                        sqlConn.Open();
                        sqlCmd.CommandType = CommandType.Text;
                        sqlCmd.CommandTimeout = SQL_EXEC_TIMEOUT_IN_SEC;
                        // The code is bound as given, without trimming or upper-casing, so whether
                        // a match is case-sensitive depends on the column's collation.
                        sqlCmd.Parameters.Add("@AC", SqlDbType.VarChar, 36).Value = strNoDashAC;

                        using (DataTable dt = new DataTable())
                        {
                            using (SqlDataAdapter sda = new SqlDataAdapter(sqlCmd))
                            {
                                sda.Fill(dt);
                                // Any returned row counts as existing. SELECT * loads the whole
                                // row only to be counted.
                                if (dt.Rows.Count > 0)
                                {
                                    bExist = true;
                                }
                                else
                                {
                                    bExist = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                // A database error yields false together with FAIL_TO_QUERY_CALLEDOR_DB. Callers
                // must check eErrorCode before treating false as "not found", as DeployMCPLicense
                // does.
                m_log.ErrorFormat("IsACExist: SQL Exception = {0}", e.ToString());
                eErrorCode = SAAS_ERROR_CODE.FAIL_TO_QUERY_CALLEDOR_DB;
                bExist = false;
            }
            catch (Exception e)
            {
                // Any other failure also yields false, here with FAIL_UNKNOWN_ERROR.
                m_log.ErrorFormat("IsACExist: Exception = {0}", e.ToString());
                eErrorCode = SAAS_ERROR_CODE.FAIL_UNKNOWN_ERROR;
                bExist = false;
            }

            m_log.DebugFormat("IsACExist: IsACExist() <<<");

            return bExist;
        }

        /// <summary>
        /// Deploy MCP license to specified server list.
        /// </summary>
        /// <param name="strAC"></param>
        /// <param name="strServerIDList"></param>
        /// <returns></returns>
        public static SAAS_ERROR_CODE DeployMCPLicense(string strAC, string strServerIDList)
        {
            m_log.DebugFormat("DeployMCPLicense: DeployMCPLicense() >>>");

            SAAS_ERROR_CODE eRet = SAAS_ERROR_CODE.NONE;

            // A null strAC throws NullReferenceException here, outside any try, so it reaches the
            // caller. The dash-free form is used for every later lookup and library call.
            string strRemoveDashAC = strAC.Replace("-", "");

            // Decompose AC key
            TmPRWrapper.PrActivationCode act = new TmPRWrapper.PrActivationCode();
            // A nonzero result from the library means the code could not be parsed. The method
            // then returns before touching the database or any server.
            if (TmPRWrapper.PR_decomposeActivationCode(strRemoveDashAC, ref act) != 0)
            {
                m_log.ErrorFormat("DeployMCPLicense: Fail to decompose AC key.");
                return SAAS_ERROR_CODE.FAIL_UNKNOWN_ERROR;
            }

            // Check if it is a trial AC key. If it's a trial, no need update with PR server.
            if (act.VersionType == "0")
            {
                // Trial codes skip both the existence check and the refresh and go straight to
                // deployment.
                m_log.DebugFormat("DeployMCPLicense: The AC key is trial key. No need to update with PR server.");
            }
            else
            {
                // Check if the AC key exist.
                SAAS_ERROR_CODE eErrCode = SAAS_ERROR_CODE.NONE;
                // Only a code already in tb_ACInfo is refreshed. A code missing from the table is
                // not inserted here and still goes on to deployment.
                bool bIsExist = IsACExist(strRemoveDashAC, ref eErrCode);
                if (eErrCode != SAAS_ERROR_CODE.NONE)
                {
                    // A query failure aborts the whole deployment, so no IPC request is sent.
                    return SAAS_ERROR_CODE.FAIL_TO_QUERY_CALLEDOR_DB;
                }
                // Update the latest AC key info to CM database
                if (bIsExist == true)
                {
                    // The refresh contacts the licensing service and rewrites the row. If it
                    // fails, deployment stops before any server is asked to install the code.
                    if (InsertOrUpdateLatestACInfoIntoDB(strRemoveDashAC) == false)
                    {
                        m_log.ErrorFormat("DeployMCPLicense: Fail to insert/update latest AC info into CM DB.");
                        return SAAS_ERROR_CODE.FAIL_TO_UPDATE_ACINFO;
                    }
                }
            }

            // Send IPC request to deploy AC key
            int nCalledorServicePort = CommonUtility.GetCmdProcessorListenPort();
            // The deploy request is sent only when a positive listening port is configured.
            if (nCalledorServicePort > 0)
            {
                CALLEDORLicenseManagementIPC ipcLicense = new CALLEDORLicenseManagementIPC(nCalledorServicePort);
                LicenseManagemebtRrrorCode eIPCRet = LicenseManagemebtRrrorCode.FAIL_UNKNOWN;

                // The user name of the local system account is sent as the requester of the
                // deployment.
                Account acc = new Account(AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.Config.ConnectionString);
                // Sends the dash-free code, the server list exactly as received and an empty final
                // argument.
                eIPCRet = ipcLicense.DeployACRequest(strRemoveDashAC, acc.GetLocalSystemAccount().UserName, strServerIDList, "");

                // Check license deployment result from Command Tracking
                if (eIPCRet == LicenseManagemebtRrrorCode.SUCCESS && CheckLicenseDeployResult(strServerIDList, strAC.Replace("-", "")))
                {
                    // Success needs both an IPC SUCCESS and confirmation from command tracking.
                    // Because && short-circuits, tracking is queried only after the IPC call
                    // succeeds.
                    eRet = SAAS_ERROR_CODE.NONE;
                }
                else
                {
                    // The logged code is the IPC result. It can read SUCCESS when it was the
                    // tracking check that failed.
                    m_log.ErrorFormat("DeployMCPLicense: Fail to deploy AC key '{0}'. Error Code = {1}({2})", strAC, (int)eIPCRet, eIPCRet.ToString());
                }
            }

            m_log.DebugFormat("DeployMCPLicense: DeployMCPLicense() <<<");

            return eRet;
        }

        /// <summary>
        /// Deploy WSI license to specified server list.
        /// </summary>
        /// <param name="strAC"></param>
        /// <param name="strServerIDList"></param>
        /// <returns></returns>
        public static bool DeployWSILicense(string strAC, string strServerIDList)
        {
            m_log.DebugFormat("DeployWSILicense: DeployWSILicense() >>>");

            bool bRet = false;

            // The SOAP action name passed to CommonUtility.SendSOAPRequest, together with the
            // parameter dictionary built below.
            var actionName = "DeployAC";

            Dictionary<string, string> parameters = new Dictionary<string, string>();

            // Like the IPC path, the request carries the local system account's user name.
            Account acc = new Account(AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.Config.ConnectionString);
            parameters.Add("userName", acc.GetLocalSystemAccount().UserName);
            // The code goes to the SOAP call exactly as received, dashes included. Only the
            // tracking check below gets the dash-free form.
            parameters.Add("ac", strAC);
            parameters.Add("entityGuids", strServerIDList);

            // Only the exact string "0" counts as success. Any other reply, including an empty
            // one, is treated as a failed deployment.
            string strResult = CommonUtility.SendSOAPRequest(actionName, parameters);

            // Check SOAP result and license deployment result from Command Tracking
            if (strResult == "0" && 
                CheckLicenseDeployResult(strServerIDList, strAC.Replace("-", "")) == true)
            {
                m_log.DebugFormat("DeployWSILicense: SOAP response is success. Check the command tracking result.");
                bRet = true;
            }
            else
            {
                m_log.ErrorFormat("DeployWSILicense: Fail to deploy AC key '{0}'", strAC);
                bRet = false;
            }

            m_log.DebugFormat("DeployWSILicense: DeployWSILicense() <<<");

            return bRet;
        }


        /// <summary>
        /// Splits strServerIDList into servers that already have this code recorded in
        /// tb_EntityPRInfo (renew) and all others (deploy), returning each group as an upper-cased
        /// comma list. For example, with input "a,b,c" and only B recorded for the code, the
        /// outputs are deploy "A,C" and renew "B". SQL errors are not caught and reach the caller.
        /// </summary>
        public static void GetDeployAndRenewServerIDList(string strAC, string strServerIDList, ref string strDeployList, ref string strRenewList)
        {
            m_log.DebugFormat("GetDeployAndRenewServerIDList: GetDeployAndRenewServerIDList()>>>");

            //
            // The notify API will deploy the license to server. So we have to 
            // 1. First generate the server list that need to deploy and renew.
            //

            string strSQL = "SELECT DISTINCT EI_EntityID AS ServerID " +
                " FROM tb_EntityPRInfo WITH(NOLOCK)" +
                " WHERE EI_EntityID IN (SELECT s FROM dbo.fn_Split_Long(',', @ServerList))" +
                " AND EI_AC = @ACKey";

            // Upper-cased so the value bound to @ACKey is always in capitals.
            string strRemoveDashAC = strAC.Replace("-", "").ToUpper();

            // Both outputs are cleared before the query. If the query returns no rows, the lists
            // below are never built and both outputs stay empty.
            strDeployList = string.Empty;
            strRenewList = string.Empty;

            using (DataTable dt = new DataTable())
            {
                // Uses the ConfigUtility connection string. The using block closes the connection
                // once the table is filled, before the matching loop runs.
                using (SqlConnection sqlConn = new SqlConnection(ConfigUtility.GetConnectionString()))
                {
                    sqlConn.Open();
                    SqlCommand sqlCmd = new SqlCommand(strSQL, sqlConn);

                    sqlCmd.CommandType = CommandType.Text;
                    sqlCmd.CommandTimeout = 30;

                    // The whole list is bound as nvarchar(max), so a long list is not cut short,
                    // and it is passed to dbo.fn_Split_Long with ',' as the separator.
                    sqlCmd.Parameters.Add("@ServerList", SqlDbType.NVarChar, -1).Value = strServerIDList;
                    sqlCmd.Parameters.Add("@ACKey", SqlDbType.NVarChar, -1).Value = strRemoveDashAC;

                    SqlDataAdapter sda = new SqlDataAdapter(sqlCmd);
                    sda.Fill(dt);
                }

                if (dt.Rows.Count > 0)
                {
                    List<string> deployLicenseServerList = new List<string>();
                    List<string> renewLicenseServerList = new List<string>();

                    // The C# split does no trimming. An entry such as " b" keeps its space and
                    // will not equal a returned ID, and a repeated ID appears twice in its output
                    // list.
                    string[] temp = strServerIDList.Split(',');

                    foreach (string serverID in temp)
                    {
                        bool bIsFound = false;
                        foreach (DataRow row in dt.Rows)
                        {
                            // Both sides are upper-cased, so the match ignores case. Each input ID
                            // is compared with every returned row.
                            if (row["ServerID"].ToString().ToUpper() == serverID.ToUpper())
                            {
                                bIsFound = true;
                                break;
                            }
                        }

                        if (bIsFound == true)
                        {
                            renewLicenseServerList.Add(serverID.ToUpper());
                        }
                        else
                        {
                            deployLicenseServerList.Add(serverID.ToUpper());
                        }
                    }

                    // string.Join of an empty list gives an empty string, so either output can be
                    // empty while the other holds every server.
                    strDeployList = string.Join(",", deployLicenseServerList);
                    strRenewList = string.Join(",", renewLicenseServerList);
                }
            }

            m_log.DebugFormat("GetDeployAndRenewServerIDList: Deploy List={0}", strDeployList);
            m_log.DebugFormat("GetDeployAndRenewServerIDList: Renew List={0}", strRenewList);
            m_log.DebugFormat("GetDeployAndRenewServerIDList: GetDeployAndRenewServerIDList()<<<");
        }

        /// <summary>
        /// Activates the dash-free code through the TmPRWrapper library, refreshes it online, and
        /// writes the resulting profile, status, expiry and seat count into tb_ACInfo. Each library
        /// step must return 0 or PR_SUCCESS to continue. A failed step leaves bRet false and writes
        /// nothing.
        /// </summary>
        public static bool InsertOrUpdateLatestACInfoIntoDB(string strRemoveDashAC)
        {
            m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: InsertOrUpdateLatestACInfoIntoDB() >>>");

            bool bRet = false;

            TM_PR_Wrapper prObj = new TM_PR_Wrapper();
            TmPRWrapper tmprWrapper = new TmPRWrapper();
            TmPRWrapper.PrLicenseProfile btLicProfile = new TmPRWrapper.PrLicenseProfile();
            TmPRWrapper.PrProductImageProfile prtProductInfo = new TmPRWrapper.PrProductImageProfile();

            /*Init*/
            m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: Start to init license profile object.");
            // The license profile must be initialized before PR_activation fills it in. If
            // initialization fails, the method returns false straight away.
            if (TmPRWrapper.PR_initializeLicenseProfile(ref btLicProfile) == 0)
            {
                /*ActiveCode*/
                TmPRWrapper.PrActivationCode actInfo = new TmPRWrapper.PrActivationCode();

                m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: Start to decompose AC key.");
                // Decomposing fills actInfo. Its fields feed both the product profile sent to the
                // library and the row written below.
                int iRet = TmPRWrapper.PR_decomposeActivationCode(strRemoveDashAC, ref actInfo);
                if (iRet == 0)
                {
                    prtProductInfo.ApplicationName = actInfo.ApplicationName;
                    prtProductInfo.LanguageVersion = actInfo.LanguageVersion;
                    prtProductInfo.OSVersion = actInfo.OSVersion;
                    prtProductInfo.ProductCode = actInfo.ProductCode;
                    // A fixed product version string is sent, not a value taken from the code.
                    prtProductInfo.ProductVersion = "01.100.1000";

                    m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: [licensePIP]");
                    m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: ProductCode={0}", prtProductInfo.ProductCode);
                    m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: ApplicationName={0}", prtProductInfo.ApplicationName);
                    m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: OSVersion={0}", prtProductInfo.OSVersion);
                    m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: ProductVersion={0}", prtProductInfo.ProductVersion);
                    m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: LanguageVersion={0}", prtProductInfo.LanguageVersion);

                    int nState = 0;

                    m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: Start to activate AC key.");
                    // Activation fills btLicProfile and nState from the code and the product
                    // profile. nState is then handed on to the online update.
                    if (TmPRWrapper.PR_activation(strRemoveDashAC, ref prtProductInfo, ref btLicProfile, ref nState) == 0)
                    {
                        /*PR Network Object*/
                        TmPRWrapper.PrLicenseProfile updatedLicenseProfile = new TmPRWrapper.PrLicenseProfile();
                        TmPRWrapper.PrNetwork prNetwork = new TmPRWrapper.PrNetwork();

                        m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: Start to init PR network object.");
                        // Fetches the server URL, proxy and account settings needed for the online
                        // update. The password is masked in the log.
                        if (prObj.GetPRNetworkInfo(ref prNetwork) == 0)
                        {
                            m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: [licenseNetwork]");
                            m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: PrServerURL={0}", prNetwork.PrServerURL);
                            m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: SessionTimeOut={0}", prNetwork.SessionTimeOut);
                            m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: EnableProxy={0}", prNetwork.EnableProxy);
                            m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: ProxyServer={0}", prNetwork.ProxyServer);
                            m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: ProxyPort={0}", prNetwork.ProxyPort);
                            m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: ProxyType={0}", prNetwork.ProxyType);
                            m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: AccountID={0}", prNetwork.AccountID);
                            m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: Password={0}", "******");

                            // The online update works on updatedLicenseProfile, starting from the
                            // activated profile. Every later step reads this updated profile.
                            updatedLicenseProfile = btLicProfile;
                            TmPRWrapper.PR_ERROR nRet = (TmPRWrapper.PR_ERROR)TmPRWrapper.PR_onlineUpdateLicense(ref prNetwork, ref prtProductInfo, ref updatedLicenseProfile, ref nState);

                            m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: license update error code = {0}({1})", (int)nRet, nRet.ToString());

                            // Only a successful online update reaches the database. Any other
                            // result ends the method with false.
                            if (nRet == TmPRWrapper.PR_ERROR.PR_SUCCESS)
                            {
                                DBConfig dbConfig = new DBConfig();

                                // An upsert. For an existing row it changes only Profile,
                                // ExpiredDate, SeatCount and Status. ProductCode, APName,
                                // OSVersion, VersionType and an empty Note are set only when the
                                // row is first inserted.
                                string strSQL = @"IF EXISTS (SELECT * FROM dbo.tb_ACInfo WITH(NOLOCK) WHERE AC=@AC)
                                                                              BEGIN
                                                                                    UPDATE dbo.tb_ACInfo
                                                                                    SET Profile = @Profile,
                                                                                            ExpiredDate = @ExpiredDate,
                                                                                            SeatCount = @SeatCount,
                                                                                            Status = @Status
                                                                                    WHERE AC=@AC
                                                                              END
                                                                              ELSE
                                                                              BEGIN
                                                                                    INSERT INTO dbo.tb_ACInfo (AC, ProductCode, APName, OSVersion, Profile, Status, ExpiredDate, VersionType, SeatCount, Note)
                                                                                    SELECT @AC, @ProductCode, @APName, @OSVersion, @Profile, @Status, @ExpiredDate, @VersionType, @SeatCount, ''
                                                                              END";

                                // Hex-encodes the license bytes at two lowercase digits per byte,
                                // later upper-cased. For example, bytes 0x0A, 0xFF become "0aff",
                                // which is stored as "0AFF".
                                System.Text.StringBuilder sbLicInfo = new StringBuilder(updatedLicenseProfile.lic.Length * 2);
                                foreach (byte b in updatedLicenseProfile.lic)
                                {
                                    sbLicInfo.AppendFormat("{0:x2}", b);
                                }

                                // Get license status from PR
                                PRState state = (PRState)(-1);
                                DateTime expiredDate = new DateTime();

                                m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: Start to get license status from udpated license profile.");
                                // Status and expiry are read from the updated profile. A failure
                                // returns false before any write.
                                if (GetLicenseStatus(updatedLicenseProfile, ref state, ref expiredDate) == false)
                                {
                                    m_log.ErrorFormat("InsertOrUpdateLatestACInfoIntoDB: Fail to get license status and expiration time from license profile.");
                                    return false;
                                }

                                m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: License Status = {0}, Expiration date = {1}", state.ToString(), expiredDate.ToString());

                                // Get license information from PR
                                TmPRWrapper.PrLicenseInfo prLicenseInfo = new TmPRWrapper.PrLicenseInfo();
                                // The seat count written below comes from this call on the updated
                                // profile.
                                TmPRWrapper.PR_ERROR enRet = (TmPRWrapper.PR_ERROR)TmPRWrapper.PR_getLicenseInfo(ref updatedLicenseProfile, ref prLicenseInfo);

                                m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: Get license info error code = {0}({1})", (int)enRet, enRet.ToString());

                                if (enRet != TmPRWrapper.PR_ERROR.PR_SUCCESS)
                                {
                                    m_log.ErrorFormat("InsertOrUpdateLatestACInfoIntoDB: Fail to get license information from license profile. Error code={0}({1})", (int)enRet, enRet.ToString());
                                    return false;
                                }

                                //
                                // Fail to update license info into database. Retry one more time.
                                //
                                for (int i = 0; i < SQL_RETRY_TIMES; i++)
                                {
                                    // Each attempt opens a new connection. A SqlException is
                                    // logged and the next attempt follows, and success sets bRet
                                    // and leaves the loop. If all attempts fail, false is
                                    // returned, and other exception types are not caught here.
                                    try
                                    {
                                        using (SqlConnection sqlConn = new SqlConnection(dbConfig.GetTMCMDBConnStr()))
                                        {
                                            using (SqlCommand sqlCmd = new SqlCommand(strSQL, sqlConn))
                                            {
                                                sqlConn.Open();

                                                sqlCmd.CommandTimeout = SQL_EXEC_TIMEOUT_IN_SEC;
                                                sqlCmd.CommandType = CommandType.Text;
                                                // The code goes in without dashes, since the upsert
                                                // matches on @AC.
                                                sqlCmd.Parameters.Add("@AC", SqlDbType.VarChar, 31).Value = strRemoveDashAC;
                                                sqlCmd.Parameters.Add("@ProductCode", SqlDbType.VarChar, 2).Value = actInfo.ProductCode;
                                                sqlCmd.Parameters.Add("@APName", SqlDbType.VarChar, 2).Value = actInfo.ApplicationName;
                                                sqlCmd.Parameters.Add("@OSVersion", SqlDbType.VarChar, 2).Value = actInfo.OSVersion;
                                                // The hex string is upper-cased before storage, so
                                                // the Profile column always holds capital hex
                                                // digits.
                                                sqlCmd.Parameters.Add("@Profile", SqlDbType.VarChar, 160).Value = sbLicInfo.ToString().ToUpper();
                                                sqlCmd.Parameters.Add("@Status", SqlDbType.Int).Value = (int)state;
                                                sqlCmd.Parameters.Add("@ExpiredDate", SqlDbType.DateTime).Value = expiredDate;
                                                // VersionType is parsed with int.Parse. A
                                                // non-numeric value throws FormatException, which
                                                // the SqlException handler does not catch, so it
                                                // leaves the method.
                                                sqlCmd.Parameters.Add("@VersionType", SqlDbType.Int).Value = int.Parse(actInfo.VersionType);
                                                sqlCmd.Parameters.Add("@SeatCount", SqlDbType.Int).Value = prLicenseInfo.SeatsNumber;
                                                sqlCmd.ExecuteNonQuery();

                                                bRet = true;
                                                break;
                                            }
                                        }
                                    }
                                    catch (SqlException e)
                                    {
                                        m_log.ErrorFormat("InsertOrUpdateLatestACInfoIntoDB: Fail to update license info into DB. Retry one more time. SQL Exception={0}", e.ToString());
                                    }
                                }
                            }
                        }
                    }
                }
            }

            m_log.DebugFormat("InsertOrUpdateLatestACInfoIntoDB: InsertOrUpdateLatestACInfoIntoDB() <<<");

            return bRet;
        }

        /// <summary>
        /// Requires both PR_getLicenseStatus and PR_getLicenseInfo to return 0. It then maps the
        /// library state to PRState and turns the eight-character ExpirationDate into a DateTime at
        /// midnight. If either call fails, it returns false and leaves both ref arguments
        /// unchanged.
        /// </summary>
        private static bool GetLicenseStatus(TmPRWrapper.PrLicenseProfile licenseProfile, ref PRState eState, ref DateTime expiredDate)
        {
            m_log.DebugFormat("GetLicenseStatus: GetLicenseStatus() >>>");

            bool bRet = false;

            TmPRWrapper.PrLicenseInfo prLicenseInfo = new TmPRWrapper.PrLicenseInfo();

            int nPRState = 0;
            if (TmPRWrapper.PR_getLicenseStatus(ref licenseProfile, ref nPRState) == 0 &&
                TmPRWrapper.PR_getLicenseInfo(ref licenseProfile, ref prLicenseInfo) == 0)
            {
                switch ((TmPRWrapper.PR_STATE_LF)nPRState)
                {
                    case TmPRWrapper.PR_STATE_LF.PR_STATE_LF_ACTIVATED: { eState = PRState.PR_Activated; break; }
                    case TmPRWrapper.PR_STATE_LF.PR_STATE_LF_EXPIRED: { eState = PRState.PR_Expired; break; }
                    case TmPRWrapper.PR_STATE_LF.PR_STATE_LF_INACTIVATED: { eState = PRState.PR_Not_Activated; break; }
                    case TmPRWrapper.PR_STATE_LF.PR_STATE_LF_INVALID: { eState = PRState.PR_Fail_to_query_status; break; }
                    // An unrecognized state maps to -1, the same value the caller starts with.
                    default: { eState = (PRState)(-1); break; }
                }

                string time = prLicenseInfo.ExpirationDate;
                // Reads characters 0–3 as the year, 4–5 as the month and 6–7 as the day, so
                // YYYYMMDD becomes "YYYY-MM-DDT00:00:00". A string shorter than eight characters
                // throws ArgumentOutOfRangeException, which is not caught.
                time = String.Format("{0}-{1}-{2}T00:00:00", time.Substring(0, 4), time.Substring(4, 2), time.Substring(6, 2));
                // Parsing uses the en-US culture with user overrides off, so the result does not
                // depend on the machine's regional settings.
                expiredDate = DateTime.Parse(time, new CultureInfo("en-US", false));

                bRet = true;
            }

            m_log.DebugFormat("GetLicenseStatus: GetLicenseStatus() <<<");

            return bRet;
        }

        /// <summary>
        /// After send IPC request to DDD or send a SOAP request to WSI to deploy license, we have to confirm the deployment result.
        /// Check the command tracking status of DDD deployment command or WSI SOAP API(NotifyConfigurationcommand) 
        /// for each server to confirm that the license is deployed / failed to deploy.
        /// </summary>
        /// <param name="strServerGuid">the server guid that need to deploy license.</param>
        /// <param name="strNoDashAC">Specified AC key</param>
        /// <returns></returns>
        private static bool CheckLicenseDeployResult(string strServerGuid, string strNoDashAC)
        {
            m_log.DebugFormat("CheckLicenseDeployResult: CheckLicenseDeployResult() >>>");
            m_log.DebugFormat("CheckLicenseDeployResult: Server ID={0}, AC={1}", strServerGuid, strNoDashAC);

            // Starts as true, so a query with no rows reports success, and so does a run where
            // every attempt throws SqlException.
            bool bSuccess = true;

            // The first statement stores the ID of the account with Type=1 and Category=1 in
            // @OptAccount. Only the newest matching item by CIT_TriggerTime is returned.
            string strSQL = @"DECLARE @OptAccount NVARCHAR(256);
                                                                SELECT @OptAccount=ID FROM tb_Account WITH(NOLOCK) WHERE Type=1 AND Category=1;
                                                                SELECT TOP 1 CIT.CIT_ID AS CommandItemTrackingID, CIT.CIT_Status AS Status, CIT.CIT_ErrorDescription AS ErrorMessage 
                                                                FROM tb_CommandTracking AS CT WITH(NOLOCK)
                                                                INNER JOIN tb_CommandItemTracking AS CIT WITH(NOLOCK) ON CIT.CIT_CommandID = CT.CT_ID
                                                                WHERE CIT.CIT_ReceiverID = @ServerID AND
	                                                                  CT.CT_UserAccessID = @OptAccount AND
	                                                                  CT_MessageID = 1127 OR (CT_MessageID = 1129 AND CT_Parameters=@AC)
                                                                ORDER BY CIT.CIT_TriggerTime DESC;";

            for (int i = 0; i < SQL_RETRY_TIMES; i++)
            {
                try
                {
                    // Reads through ConfigUtility's connection string. No CommandTimeout is set,
                    // so the SqlCommand default of 30 seconds applies.
                    using (SqlConnection sqlConn = new SqlConnection(AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data.ConfigUtility.GetConnectionString()))
                    {
                        using (SqlCommand sqlCmd = new SqlCommand(strSQL, sqlConn))
                        {
                            sqlConn.Open();
                            sqlCmd.CommandType = CommandType.Text;
                            // The code is upper-cased here, so callers may pass it in any case.
                            sqlCmd.Parameters.Add("@AC", SqlDbType.Char, 31).Value = strNoDashAC.ToUpper();
                            // Bound as fixed-length Char(36) to match against CIT_ReceiverID.
                            sqlCmd.Parameters.Add("@ServerID", SqlDbType.Char, 36).Value = strServerGuid;

                            using (DataTable dt = new DataTable())
                            {
                                using (SqlDataAdapter sda = new SqlDataAdapter(sqlCmd))
                                {
                                    sda.Fill(dt);

                                    // We will assume that no DB row means everything is fine.
                                    if (dt.Rows.Count > 0)
                                    {
                                        int nStatus = -1;
                                        m_log.ErrorFormat("CheckLicenseDeployResult: Command item track ID={0}, status={1}, message={2}",
                                            dt.Rows[0]["CommandItemTrackingID"] != null ? dt.Rows[0]["CommandItemTrackingID"].ToString() : string.Empty,
                                            dt.Rows[0]["Status"] != null ? dt.Rows[0]["Status"].ToString() : string.Empty,
                                            dt.Rows[0]["ErrorMessage"] != null ? dt.Rows[0]["ErrorMessage"].ToString() : string.Empty);

                                        // A status of 700 or more means failure, so 699 passes and
                                        // 700 fails. A NULL column arrives as DBNull, whose
                                        // ToString is empty, so TryParse fails and the row counts
                                        // as success.
                                        if (dt.Rows[0]["Status"] != null && int.TryParse(dt.Rows[0]["Status"].ToString(), out nStatus) && nStatus >= 700)
                                        {
                                            m_log.ErrorFormat("CheckLicenseDeployResult: The AC key '{0}' deployment is confirm that it is failed to deploy to remote server.", strNoDashAC);
                                            bSuccess = false;
                                        }
                                        else
                                        {
                                            m_log.DebugFormat("CheckLicenseDeployResult: The AC key '{0}' is confirmed that it is deployed to remote server.", strNoDashAC);
                                            bSuccess = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (SqlException sqlExp)
                {
                    m_log.DebugFormat("CheckLicenseDeployResult: Fail to get command tracking status. Retry one more time. SQL Exception={0}", sqlExp.ToString());
                    // Only a SqlException leads to another attempt. Once the attempts run out, the
                    // current bSuccess is returned.
                    continue;
                }

                // Stops after the first query that completes, whether or not it found a row.
                break;
            }

            m_log.DebugFormat("CheckLicenseDeployResult: CheckLicenseDeployResult() <<<");

            return bSuccess;
        }
    }
}
