/*
 * Manages activation codes (ACs): it reads AC lists, AC details and status from SQL Server, asks a
 * local command processor over IPC to decompose or deploy an AC, and activates or updates licenses
 * through TM_PR_Wrapper. Each database method opens its own connection from the string fixed at
 * construction, closes it in finally, and on SqlException logs and returns a default. Activation
 * and UpdateCalledorACInfo share one setup order: install path from system configuration, then
 * version from the registry through GetFullVersionInfo, then the library call, whose codes become
 * PRErrorCode values. Static helpers turn keys, states and types into display text.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using ALMEZO.PR.SERVER;

using AlmeZo.TMCM.Utilities.WebUtilities;
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule
{
    /// <summary>
    /// Instances keep only connection information; every call builds its own connection, command,
    /// wrapper or IPC client, so the methods share no per-call state and need no particular call
    /// order.
    /// </summary>
    public class LicenseManagementModule
    {
        /// <summary>
        /// Result codes that Activation and UpdateCalledorACInfo return as int. Success is 0 and
        /// every failure value lies between -2200 and -2211, so callers can treat any nonzero
        /// result as failure.
        /// </summary>
        public enum PRErrorCode : int
        {
            ID_PR_ERROR_SUCCESS = 0,
            ID_PR_ERROR_UNKNOWN = -2200,
            ID_PR_ERROR_SYSTEM_INTERNAL = -2201,
            ID_PR_ERROR_INVALID_PARAMETER = -2202,
            ID_PR_ERROR_AC_INVALID = -2203,
            ID_PR_ERROR_LF_INVALID = -2204,
            ID_PR_ERROR_LF_ACT_DUP_AC = -2205,
            ID_PR_ERROR_LF_ACT_MULT_TRIAL_AC = -2206,
            ID_PR_ERROR_LF_ACT_EXPIRE_TRIAL_AC = -2207,
            ID_PR_ERROR_NETWORK_FAIL = -2208,
            ID_PR_ERROR_SRV_RETURN_ERROR = -2209,
            ID_PR_ERROR_SRV_RETURN_NORECORD = -2210,
            ID_PR_ERROR_AC_VER_TRIAL = -2211
        }

        // ui required
        public enum enACAppType
        {
            /// <summary>
            /// Selects which AC check Activation applies and which product code
            /// UpdateCalledorACInfo sends; the members hold the values 0 to 4.
            /// </summary>
            ID_CM = 0,
            ID_OPS = 1,
            ID_DCS = 2,
            ID_VAS = 3,
            ID_DDCLOUD = 4,
            // the names 033 (LicenseResource) gives
            TMCM = ID_CM, DDCloud = ID_DDCLOUD
        }

		/// <summary>
		/// Static, so all instances share this logger. Only the parameterless constructor
		/// configures log4net through InitLog4net.
		/// </summary>
		private static readonly ILog m_log = log4net.LogManager.GetLogger(typeof(ACRelativeProductInfo));

		/// <summary>
		/// Connection string used for every SqlConnection this class opens.
		/// </summary>
		private string m_strConnectionStr;
        /// <summary>
        /// Kept so the IPC methods can look up the command processor port through ProcessInfoTable.
        /// </summary>
        private WebConnectionStrings m_objWebConnectionString;

        // Database related
        //
        // sp_GetACListInfo Column
        private enum enACInfoColumn : int
        {
            /// <summary>
            /// Ordinals 0 to 6 index reader columns in GetACInfoDataFromReader, so they must follow
            /// the result set's column order; reordering either side shifts every field read.
            /// </summary>
            AC = 0,
            Products,
            Status,
            Type,
            ExpiredDate,
            SeatCount,
            Note,
        }

        // sp_QueryRelativeProductsInfo Column        
        private enum enProductInfoColumn : int
        {
            /// <summary>
            /// Ordinals 0 to 5 read by GetProductInfoFromReader; Description at ordinal 4 is not
            /// read there.
            /// </summary>
            EntityName = 0,
            ProductType,
            ProductVersion,
            State,
            Description,
            ExpiredDate,
        }

        /// <summary>
        /// Maps the current row of the AC list result onto acItem; the caller must already have
        /// advanced the reader with Read. Status is cast straight to PRState with no range check,
        /// and the Type bit chooses full (true) or trial (false). A NULL in AC, Products, Status,
        /// Type, ExpiredDate or SeatCount makes the typed getter throw; only Note is checked for
        /// NULL.
        /// </summary>
        private void GetACInfoDataFromReader(ref ACInfo acItem, ref SqlDataReader reader)
        {
            acItem.ACKey = reader.GetString((int)enACInfoColumn.AC);
            acItem.ProductCount = reader.GetInt32((int)enACInfoColumn.Products);

            int nStatus = reader.GetInt32((int)enACInfoColumn.Status);

            // 1:Act 0:Trial
            if (reader.GetBoolean((int)enACInfoColumn.Type) == true)
                acItem.KeyType = enACKeyType.FullVersion;
            else
                acItem.KeyType = enACKeyType.TrialVersion;

            acItem.ExpirationDate = reader.GetDateTime((int)enACInfoColumn.ExpiredDate);
            acItem.KeyStatus = (PRState)nStatus;
            acItem.SeatCount = reader.GetInt32((int)enACInfoColumn.SeatCount);

            // A NULL note becomes an empty string, which DeployACtoProductList later treats as
            // having no description.
            if (reader.GetValue((int)enACInfoColumn.Note) != System.DBNull.Value)
                acItem.Description = reader.GetString((int)enACInfoColumn.Note);
            else
                acItem.Description = "";
        }

        /// <summary>
        /// Fills one product row from the reader that GetACDetailInformation opens. EntityName,
        /// ProductType and ProductVersion are read without NULL checks, while a NULL State becomes
        /// PRState.NONE and a NULL ExpiredDate becomes DateTime.MinValue.
        /// </summary>
        private void GetProductInfoFromReader(ref ACRelativeProductInfo productInfo, ref SqlDataReader reader)
        {
            productInfo.EntityName = reader.GetString((int)enProductInfoColumn.EntityName);
            productInfo.ProductType = reader.GetInt32((int)enProductInfoColumn.ProductType);
            productInfo.ProductVersion = reader.GetString((int)enProductInfoColumn.ProductVersion);

            if (!reader.IsDBNull((int)enProductInfoColumn.State))
                productInfo.LicenseState = (PRState)System.Enum.ToObject(typeof(PRState), reader.GetInt32((int)enProductInfoColumn.State));
            else
                productInfo.LicenseState = PRState.NONE;

            if (!reader.IsDBNull((int)enProductInfoColumn.ExpiredDate))
                productInfo.ExpiredDate = reader.GetDateTime((int)enProductInfoColumn.ExpiredDate);
            else
                productInfo.ExpiredDate = DateTime.MinValue;

        }

        /// <summary>
        /// Resolves the named db_CMConnectionString entry to a connection string, then configures
        /// log4net from the file path LicenseManagementUtility.GetLoggerLocation returns.
        /// </summary>
        public LicenseManagementModule()
        {
            m_objWebConnectionString = new WebConnectionStrings("db_CMConnectionString");
            m_strConnectionStr = m_objWebConnectionString.GetConnectionString();
            InitLog4net();
        }

        /// <summary>
        /// The same strConn is given to WebConnectionStrings and also used directly as the SQL
        /// connection string. This constructor does not call InitLog4net.
        /// </summary>
        public LicenseManagementModule(string strConn)
        {
            m_objWebConnectionString = new WebConnectionStrings(strConn);
            m_strConnectionStr = strConn;
        }

        private void InitLog4net()
        {
            log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(LicenseManagementUtility.GetLoggerLocation()));
        }

        public void GetACList(ref List<ACInfo> acList, bool bAsc, string strUserGuid, bool bHideExpiredAC)
        {

            SqlConnection conn = new SqlConnection(m_strConnectionStr);
            using (SqlCommand cmd = new SqlCommand("sp_GetACListInfo", conn))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // Char(36) fits a GUID in its 36-character hyphenated text form.
                cmd.Parameters.Add("@UserGuid", System.Data.SqlDbType.Char, 36).Value = strUserGuid;
                cmd.Parameters.Add("@asc", System.Data.SqlDbType.Bit).Value = bAsc;
                cmd.Parameters.Add("@IsExpired", System.Data.SqlDbType.Bit).Value = bHideExpiredAC;

                SqlDataReader reader = null;

                try
                {
                    conn.Open();
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        ACInfo acItem = new ACInfo();
                        GetACInfoDataFromReader(ref acItem, ref reader);

                        // Rows whose AC key is empty are skipped.
                        if (acItem.ACKey.Length > 0)
                            acList.Add(acItem);
                    }
                    // Returning inside try still runs finally, so the reader and connection are
                    // closed on both the normal and the SqlException path.
                    return;
                }
                catch (SqlException ex)
                {
                    m_log.Error(" SQL Exception : Can't get ACs information. ", ex);
                }
                finally
                {
                    // The reader is closed before its connection; it is still null when Open or
                    // ExecuteReader failed.
                    if (reader != null) reader.Close();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Passes each product row that sp_QueryACDetailInformation returns for strAC to
        /// acItem.AddProductInfo, in reader order. acItem is not cleared first. Error handling
        /// matches GetACList: SqlException is logged with the key, and other exceptions propagate
        /// after cleanup.
        /// </summary>
        public void GetACDetailInformation(ref ACInfo acItem, string strAC)
        {
            SqlConnection conn = new SqlConnection(m_strConnectionStr);
            using (SqlCommand cmd = new SqlCommand("sp_QueryACDetailInformation", conn))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // Every AC parameter in this class is sized to 31 characters.
                cmd.Parameters.Add("@AC", System.Data.SqlDbType.VarChar, 31).Value = strAC;

                SqlDataReader reader = null;

                try
                {
                    conn.Open();
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        ACRelativeProductInfo productInfo = new ACRelativeProductInfo();
                        GetProductInfoFromReader(ref productInfo, ref reader);
                        // Rows with an empty entity name are not added.
                        if (productInfo.EntityName.Length > 0)
                            acItem.AddProductInfo(productInfo);
                    }
                    return;
                }
                catch (SqlException ex)
                {
                    m_log.Error(string.Format("SQL Exception : Can't get AC : {0} information.", strAC), ex);
                }
                finally
                {
                    if (reader != null) reader.Close();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Asks the command processor to decompose acItem.ACKey, then writes application name,
        /// product code, OS version, expiration date, key type, grace period and a corrected status
        /// back into acItem. The reply buffer is read strictly in sequence, so the pop calls must
        /// keep the order and types the sender writes. Returns ID_FAIL for an unexpected header or
        /// a SocketException, ID_INVALID_AC for a nonzero result field, and ID_SUCCESS otherwise.
        /// Date parsing errors are not caught here.
        /// </summary>
        public LicenseManagemebtRrrorCode GetACProductCodeRelativeInfomation(ref ACInfo acItem)
        {
            IPCBufferReader returnData;

            // The port comes from the ID_CMD_PROCESSOR entry of the process table. This lookup
            // runs before the try block, so anything it throws reaches the caller.
            CALLEDORLicenseManagementIPC ipc = new CALLEDORLicenseManagementIPC(ProcessInfoTable.GetProcessInfoTable(m_objWebConnectionString).ProcessesInfo["ID_CMD_PROCESSOR"].Port);

            try
            {
                // The reply's first UInt16 must be 8504; any other value returns ID_FAIL before
                // acItem is changed.
                returnData = new IPCBufferReader(ipc.GetACInfo(acItem.ACKey));

                // Check Result Error Code
                if (returnData.PopUInt16() != 8504)
                    return LicenseManagemebtRrrorCode.ID_FAIL;

                // Today carries no time part, so the date comparisons below move forward one whole
                // day at a time.
                DateTime dtNow = System.DateTime.Today;

                // The Int32 after the header is a result code. 0 goes on to read the payload; any
                // other value returns ID_INVALID_AC and leaves acItem unchanged.
                switch (returnData.PopInt32())
                {
                    case 0: // SUCCESS
                        {

                            // Payload order: policy, key type, four ASCII strings (application
                            // name, product code, OS version, expiration date), then the grace
                            // period.
                            int nLicensePolicy = returnData.PopInt32();
                            int nKeyType = returnData.PopInt32();
                            acItem.APName = returnData.PopUnicodeStrFromAsciiStr();
                            acItem.ProductCode = returnData.PopUnicodeStrFromAsciiStr();
                            acItem.OSVersion = returnData.PopUnicodeStrFromAsciiStr();
                            string strExpriedDate = returnData.PopUnicodeStrFromAsciiStr();
                            // The date string is read as yyyyMMdd: characters 0-3 give the year,
                            // 4-5 the month and 6-7 the day. A shorter string throws
                            // ArgumentOutOfRangeException and non-digits throw FormatException.
                            acItem.ExpirationDate = new DateTime(Int32.Parse(strExpriedDate.Substring(0, 4)), Int32.Parse(strExpriedDate.Substring(4, 2)), Int32.Parse(strExpriedDate.Substring(6, 2)));
                            // Enum.ToObject keeps any integer, even one with no enACKeyType
                            // member.
                            acItem.KeyType = (enACKeyType)System.Enum.ToObject(typeof(enACKeyType), nKeyType);
                            acItem.GracePeriod = returnData.PopInt32();

                            m_log.DebugFormat("GracePeriod={0}", acItem.GracePeriod.ToString());

                            #region Correct KeyStatus
                            // Check if the status code is correct.
                            if (nLicensePolicy == (int)PRState.LF_NOT_ACTIVATED)
                            {
                                // The grace window is GracePeriod times 30 days. With GracePeriod
                                // 2 the window is 60 days, so a not-activated key is marked
                                // expired only once today is past the expiration date plus 60
                                // days. The break leaves the switch, and the method still returns
                                // ID_SUCCESS with that status.
                                if (dtNow > acItem.ExpirationDate.AddDays(30 * acItem.GracePeriod))
                                {
                                    acItem.KeyStatus = PRState.LF_EXPIRED;
                                    break;
                                }
                            }

                            // Reached when the expired case above did not apply. A not-activated
                            // key past its expiration date but inside the grace window is reported
                            // as in grace; one not yet past expiration keeps LF_NOT_ACTIVATED.
                            // With GracePeriod 0 the window is empty, so a key past expiration is
                            // always expired and never in grace. Any other policy is copied to
                            // KeyStatus unchanged.
                            if (nLicensePolicy == (int)PRState.LF_NOT_ACTIVATED)
                            {
                                if (dtNow > acItem.ExpirationDate)
                                {
                                    acItem.KeyStatus = PRState.LF_IN_GRACE;
                                }
                                else
                                {
                                    acItem.KeyStatus = (PRState)System.Enum.ToObject(typeof(PRState), nLicensePolicy);
                                }
                            }
                            else
                            {
                                acItem.KeyStatus = (PRState)System.Enum.ToObject(typeof(PRState), nLicensePolicy);
                            }

                            #endregion

                            break;
                        }
                    default: // FAIL
                        return LicenseManagemebtRrrorCode.ID_INVALID_AC;
                }

                return LicenseManagemebtRrrorCode.ID_SUCCESS;
            }
            catch (SocketException ex)
            {
                m_log.Error(string.Format(" Socket Exception : Decompose AC, {0}, error. ", acItem.ACKey), ex);
                return LicenseManagemebtRrrorCode.ID_FAIL;
            }
        }

        /// <summary>
        /// Sends a deploy request for acItem's key to the command processor and returns the
        /// processor's code as given, or ID_FAIL on SocketException. strEntityList and
        /// mcpCommandIDs go to DeployACRequest unchanged, and mcpCommandIDs defaults to empty.
        /// acItem is passed by ref but only read.
        /// </summary>
        public LicenseManagemebtRrrorCode DeployACtoProductList(ref ACInfo acItem, string strAccountID, string strEntityList, string mcpCommandIDs = "")
        {
            string acKey = acItem.ACKey;          
            m_log.InfoFormat("Deploy AC to Product List :  Account id :{0}, AC : {1}, Entity List : {2}. mcpCommandID={3}", strAccountID, acKey, strEntityList, mcpCommandIDs);
            LicenseManagemebtRrrorCode iErrorCode = LicenseManagemebtRrrorCode.ID_SUCCESS;

            // As in GetACProductCodeRelativeInfomation, the port lookup sits outside the try, so
            // its failures propagate to the caller.
            CALLEDORLicenseManagementIPC ipc = new CALLEDORLicenseManagementIPC(ProcessInfoTable.GetProcessInfoTable(m_objWebConnectionString).ProcessesInfo["ID_CMD_PROCESSOR"].Port);
            try
            {
                // A non-empty description selects the DeployACRequest overload that also sends it;
                // an empty one uses the overload without it.
                if (acItem.Description.Length != 0)
                    iErrorCode = ipc.DeployACRequest(acKey, acItem.Description, strAccountID, strEntityList, mcpCommandIDs);
                else
                    iErrorCode = ipc.DeployACRequest(acKey, strAccountID, strEntityList, mcpCommandIDs);
            }
            catch (SocketException e)
            {
                m_log.Error(string.Format(" Socket Exception : Deploy AC, {0}, fail. ", acKey), e);
                iErrorCode = LicenseManagemebtRrrorCode.ID_FAIL;
            }

            return iErrorCode;
        }

        /// <summary>
        /// Deletes strAC's tb_ACInfo row only when IsACInUsed returns false. The caller is not told
        /// whether a row was removed; SQL failures are only logged. The begin and end log lines
        /// show whether the call ran to the end.
        /// </summary>
        public void DeleteSelectedAC(string strAC)
        {
            m_log.InfoFormat(" ==> Begin delete AC : {0}", strAC);

            if (!IsACInUsed(strAC))
            {
                SqlConnection conn = new SqlConnection(m_strConnectionStr);
                using (SqlCommand cmd = new SqlCommand("DELETE FROM tb_ACInfo WHERE tb_ACInfo.AC = @AC ", conn))
                {
                    // Char(31) here, while the other AC queries bind VarChar(31).
                    cmd.Parameters.Add("@AC", System.Data.SqlDbType.Char, 31).Value = strAC;
                    try
                    {
                        conn.Open();
                        cmd.ExecuteNonQuery();
                    }
                    catch (SqlException ex)
                    {
                        m_log.Error(string.Format(" SQL Exception : Delete AC, {0}, fail. ", strAC), ex);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            m_log.Info(" <== End delete AC.");
        }

        /// <summary>
        /// Runs sp_DeleteUnusedEntityForLicense for strAC and reads the first column of the first
        /// row as an int; a value above zero means the AC is in use. The cast unboxes, so the
        /// scalar must arrive as an int. Only SqlException is caught, and then the result stays
        /// false.
        /// </summary>
        public bool IsACInUsed(string strAC)
        {
            bool boolRet = false;
            SqlConnection conn = new SqlConnection(m_strConnectionStr);
            // Sent as command text rather than as CommandType.StoredProcedure, so @AC is bound as
            // a named parameter inside that text.
            using (SqlCommand cmd = new SqlCommand("exec sp_DeleteUnusedEntityForLicense @AC", conn))
            {
                cmd.Parameters.Add("@AC", System.Data.SqlDbType.VarChar, 31).Value = strAC;
                try
                {
                    conn.Open();
                    int count = (int)cmd.ExecuteScalar();
                    if (count > 0)
                    {
                        boolRet = true;
                    }
                    else
                    {
                        boolRet = false;
                    }
                }
                catch (SqlException ex)
                {
                    m_log.Error(string.Format("SQL Exception : Check AC, {0}, is in used fail. ", strAC), ex);
                }
                finally
                {
                    conn.Close();
                }
            }
            return boolRet;
        }

        /// <summary>
        /// Inserts six hyphens so a key is grouped 2-4-5-5-5-5 and then the rest; each index
        /// already counts the hyphens inserted before it. A 31-character key therefore becomes 37
        /// characters grouped 2-4-5-5-5-5-5. The input needs at least 26 characters, or the last
        /// Insert throws ArgumentOutOfRangeException.
        /// </summary>
        public static string FormatAC(string strAC)
        {
            strAC = strAC.Insert(2, "-");
            strAC = strAC.Insert(7, "-");
            strAC = strAC.Insert(13, "-");
            strAC = strAC.Insert(19, "-");
            strAC = strAC.Insert(25, "-");
            strAC = strAC.Insert(31, "-");
            return strAC;
        }

        /// <summary>
        /// Maps the four license states to string-table IDs in the SLF_PRODUCT_TVCS / LicenseStatus
        /// section; every other PRState, NONE included, gets ID_UNKNOW. The text returned is
        /// whatever GetDisplayNameByID yields for that ID.
        /// </summary>
        public static string FormatACState(XmlUtility.StringTableXmlWrapper strMap, PRState acState)
        {
            string strState = "";
            switch (acState)
            {
                case PRState.LF_ACTIVATED:
                    strState = strMap.GetDisplayNameByID("ID_ACTIVATED", "SLF_PRODUCT_TVCS", "LicenseStatus");
                    break;
                case PRState.LF_IN_GRACE:
                    strState = strMap.GetDisplayNameByID("ID_IN_GRACE_PERIOD", "SLF_PRODUCT_TVCS", "LicenseStatus");
                    break;
                case PRState.LF_EXPIRED:
                    strState = strMap.GetDisplayNameByID("ID_MAINTAIN_EXP", "SLF_PRODUCT_TVCS", "LicenseStatus");
                    break;
                case PRState.LF_NOT_ACTIVATED:
                    strState = strMap.GetDisplayNameByID("ID_NOT_ACTVIATED_DETAILVIEW", "SLF_PRODUCT_TVCS", "LicenseStatus");
                    break;
                default:
                    strState = strMap.GetDisplayNameByID("ID_UNKNOW", "SLF_PRODUCT_TVCS", "LicenseStatus");
                    break;


            }
            return strState;
        }

        /// <summary>
        /// Only FullVersion shows ID_FULL; every other key type falls to the default and shows
        /// ID_TRIAL.
        /// </summary>
        public static string FormatType(XmlUtility.StringTableXmlWrapper strMap, enACKeyType keyType)
        {
            string strType = "";
            switch (keyType)
            {
                case enACKeyType.FullVersion:
                    strType = strMap.GetDisplayNameByID("ID_FULL", "SLF_PRODUCT_TVCS", "ACType");
                    break;
                default:
                    strType = strMap.GetDisplayNameByID("ID_TRIAL", "SLF_PRODUCT_TVCS", "ACType");
                    break;
            }

            return strType;
        }

        /// <summary>
        /// Fills calledorACInfo from the licensing library alone, with no IPC or database call. The
        /// caller's object is overwritten field by field.
        /// </summary>
        public void GetCalledorACInfoWithoutIPC(ref TMCMACInfo calledorACInfo)
        {
            // The install path is read from the m_strTMS_InstallPath parameter of the system
            // configuration loaded here.
            XmlUtility.SystemConfigurationXmlWrapper xmlMiscSettings = new XmlUtility.SystemConfigurationXmlWrapper();
            string strCMInstallPath = string.Empty;

            xmlMiscSettings.LoadFromFile("");
            strCMInstallPath = xmlMiscSettings.GetValueByParameterName("m_strTMS_InstallPath");

            m_log.Info("strCMInstallPath = " + strCMInstallPath);
            // Unlike Activation and UpdateCalledorACInfo, this method lets the exception for an
            // empty install path reach the caller.
            if (strCMInstallPath == "")
            {
                throw new Exception("ERROR!! Can't find CALLEDOR installation path. m_strTMS_InstallPath doesn't exist.");
            }

            // The wrapper's root folder is set before GetTMCMACInfo runs, and GetTMCMACInfo fills
            // this set through ref.
            PRInfoSet stPRInfoSet = new PRInfoSet();
            
            TM_PR_Wrapper cPRWrapper = new TM_PR_Wrapper();
            cPRWrapper.m_strCMRootFolder = strCMInstallPath;
            cPRWrapper.GetTMCMACInfo(ref stPRInfoSet);

            calledorACInfo.ACKey = stPRInfoSet.m_ACKey;     // Assign AC to class object
            bool bEnterprise = stPRInfoSet.bIsEnterpriseVersion;    // false: standard, true: enterprise
            bool bTrial = stPRInfoSet.bIsTrialVersion;      // false: full, true: trial
            calledorACInfo.IsExpired = stPRInfoSet.bIsExpired;
            calledorACInfo.IsInGracePeriod = stPRInfoSet.bIsInGrace;
            calledorACInfo.IsOPSActivate = stPRInfoSet.bOPSActivate;
            calledorACInfo.IsOPSTrialVersion = stPRInfoSet.bOPSTrialVersion;
            calledorACInfo.IsOPSInGracePeriod = stPRInfoSet.bIsOPSInGrace;
            calledorACInfo.IsOPSExpired = stPRInfoSet.bOPSExpired;
            calledorACInfo.IsVAActivate = stPRInfoSet.bVAActivate;
            calledorACInfo.IsVATrialVersion = stPRInfoSet.bVATrialVersion;
            calledorACInfo.IsVAExpired = stPRInfoSet.bVAExpired;
            calledorACInfo.IsDCSActivate = stPRInfoSet.bDCSActivate;
            calledorACInfo.IsDCSTrialVersion = stPRInfoSet.bDCSTrialVersion;
            calledorACInfo.IsDCSExpired = stPRInfoSet.bDCSExpired;
            calledorACInfo.GetExpiredDays = stPRInfoSet.nExpiredDays;
            calledorACInfo.GetOPSExpiredDays = stPRInfoSet.nOPSExpiredDays;
            calledorACInfo.GetVAExpiredDays = stPRInfoSet.nVAExpiredDays;
            calledorACInfo.GetDCSExpiredDays = stPRInfoSet.nDCSExpiredDays;
            calledorACInfo.ExpirationDate = stPRInfoSet.ExpirationDate;
            calledorACInfo.OPSExpirationDate = stPRInfoSet.OPSExpirationDate;
            calledorACInfo.VAExpirationDate = stPRInfoSet.VAExpirationDate;
            calledorACInfo.DCSExpirationDate = stPRInfoSet.DCSExpirationDate;
            // A new DDCloud object replaces any earlier one, so when the service is not activated
            // its other fields keep their defaults rather than values from an earlier call.
            calledorACInfo.DDCloud = new CALLEDORServiceACInfo();
            calledorACInfo.DDCloud.IsActivated = stPRInfoSet.DDCloud.IsActivated;
            if (stPRInfoSet.DDCloud.IsActivated)
            {
                calledorACInfo.DDCloud.ACKey = stPRInfoSet.DDCloud.ACKey;
                calledorACInfo.DDCloud.ACType = (stPRInfoSet.DDCloud.IsTrialVersion) ? enACKeyType.TrialVersion : enACKeyType.FullVersion;
                calledorACInfo.DDCloud.ACVersion = (stPRInfoSet.DDCloud.IsEnterpriseVersion) ? enProductVersion.ENTERPRISE : enProductVersion.STANDARD;
                calledorACInfo.DDCloud.IsExpired = stPRInfoSet.DDCloud.IsExpired;
                calledorACInfo.DDCloud.IsInGracePeriod = stPRInfoSet.DDCloud.IsInGracePeriod;
                calledorACInfo.DDCloud.DaysBeforeExpiration = stPRInfoSet.DDCloud.DaysBeforeExpiration;
                calledorACInfo.DDCloud.ExpirationDate = stPRInfoSet.DDCloud.ExpirationDate;
            }

            // The enterprise flag gives ENTERPRISE and otherwise STANDARD; the DDCloud block above
            // uses the same rule.
            if (bEnterprise)
            {
                calledorACInfo.ProductVersionType = enProductVersion.ENTERPRISE;
            }
            else
            {
                calledorACInfo.ProductVersionType = enProductVersion.STANDARD;
            }

            // The trial flag gives TrialVersion and otherwise FullVersion, the same rule as in the
            // DDCloud block.
            if (bTrial)
            {
                m_log.DebugFormat("GetCalledorACInfoWithoutIPC: Trial Version.");
                calledorACInfo.ACType = enACKeyType.TrialVersion;
            }
            else
            {
                m_log.DebugFormat("GetCalledorACInfoWithoutIPC: Full Version.");
                calledorACInfo.ACType = enACKeyType.FullVersion;
            }

            // Logs each flag read from the library; the DDCloud details are logged only when that
            // service is activated.
            m_log.Info("[PRInfo]:ACKey=" + stPRInfoSet.m_ACKey);
            m_log.Info("[PRInfo]:bIsEnterpriseVersion=" + stPRInfoSet.bIsEnterpriseVersion.ToString());
            m_log.Info("[PRInfo]:bIsExpired=" + stPRInfoSet.bIsExpired.ToString());
            m_log.Info("[PRInfo]:bIsTrialVersion=" + stPRInfoSet.bIsTrialVersion.ToString());
            m_log.Info("[PRInfo]:bIsInGrace=" + stPRInfoSet.bIsInGrace.ToString());

            m_log.Info("[PRInfo]:");

            m_log.Info("[PRInfo]:bOPSActivate=" + stPRInfoSet.bOPSActivate.ToString());
            m_log.Info("[PRInfo]:bOPSExpired=" + stPRInfoSet.bOPSExpired.ToString());
            m_log.Info("[PRInfo]:bIsOPSInGrace=" + stPRInfoSet.bIsOPSInGrace.ToString());
            m_log.Info("[PRInfo]:bOPSTrialVersion=" + stPRInfoSet.bOPSTrialVersion.ToString());

            m_log.Info("[PRInfo]:");

            m_log.Info("[PRInfo]:bVAActivate=" + stPRInfoSet.bVAActivate.ToString());
            m_log.Info("[PRInfo]:bVAExpired=" + stPRInfoSet.bVAExpired.ToString());
            m_log.Info("[PRInfo]:bVATrialVersion=" + stPRInfoSet.bVATrialVersion.ToString());

            m_log.Info("[PRInfo]:");

            m_log.Info("[PRInfo]:bDCSActivate=" + stPRInfoSet.bDCSActivate.ToString());
            m_log.Info("[PRInfo]:bDCSExpired=" + stPRInfoSet.bDCSExpired.ToString());
            m_log.Info("[PRInfo]:bDCSTrialVersion=" + stPRInfoSet.bDCSTrialVersion.ToString());

            m_log.Info("[PRInfo]:");

            m_log.Info("[PRInfo]:nExpiredDays=" + stPRInfoSet.nExpiredDays);
            m_log.Info("[PRInfo]:nOPSExpiredDays=" + stPRInfoSet.nOPSExpiredDays);
            m_log.Info("[PRInfo]:nVAExpiredDays=" + stPRInfoSet.nVAExpiredDays);
            m_log.Info("[PRInfo]:nDCSExpiredDays=" + stPRInfoSet.nDCSExpiredDays);

            m_log.Info("[PRInfo][DDCloud]:IsActivated=" + stPRInfoSet.DDCloud.IsActivated.ToString());
            if (stPRInfoSet.DDCloud.IsActivated)
            {
                m_log.Info("[PRInfo][DDCloud]:ACKey=" + stPRInfoSet.DDCloud.ACKey);
                m_log.Info("[PRInfo][DDCloud]:bIsEnterpriseVersion=" + stPRInfoSet.DDCloud.IsEnterpriseVersion.ToString());
                m_log.Info("[PRInfo][DDCloud]:bIsExpired=" + stPRInfoSet.DDCloud.IsExpired.ToString());
                m_log.Info("[PRInfo][DDCloud]:bIsTrialVersion=" + stPRInfoSet.DDCloud.IsTrialVersion.ToString());
                m_log.Info("[PRInfo][DDCloud]:bIsInGrace=" + stPRInfoSet.DDCloud.IsInGracePeriod.ToString());
                m_log.Info("[PRInfo][DDCloud]:nExpiredDays=" + stPRInfoSet.DDCloud.DaysBeforeExpiration);
                m_log.Info("[PRInfo][DDCloud]:ExpirationDate=" + stPRInfoSet.DDCloud.ExpirationDate.ToString());
            }
        }

        // CALLEDOR Info related
        // USER NEED(CALLEDOR)
        //	1. Product Version(Standard/Enterprise) - Whether this is Enterprise version.
        //	2. Full or Trial version?
        //	3. Expiration Date
        public void GetCalledorACInfo(ref TMCMACInfo calledorACInfo)
        {
            // Delegates entirely to GetCalledorACInfoWithoutIPC, so it throws the same exception
            // when the install path is empty.
            GetCalledorACInfoWithoutIPC(ref calledorACInfo);
        }

        /// <summary>
        /// Activates strAC for the product that enAppType selects and returns a PRErrorCode as int.
        /// The steps run in a fixed order: install path, duplicate check against strOldAC, version
        /// from the registry, the per-type AC check, then ActivateProduct. Any exception is logged
        /// and becomes ID_PR_ERROR_SYSTEM_INTERNAL, including the ones thrown here for a missing
        /// install path or version.
        /// </summary>
        public int Activation(string strOldAC, string strAC, enACAppType enAppType) // ui required
        {
            m_log.DebugFormat("Activation: Activation() >>>");
            int nRetCode = (int)PRErrorCode.ID_PR_ERROR_SUCCESS;

            try
            {
                XmlUtility.SystemConfigurationXmlWrapper xmlMiscSettings = new XmlUtility.SystemConfigurationXmlWrapper();
                string strCMInstallPath = string.Empty;
                xmlMiscSettings.LoadFromFile("");
                strCMInstallPath = xmlMiscSettings.GetValueByParameterName("m_strTMS_InstallPath");
                m_log.Info("strCMInstallPath = " + strCMInstallPath);
                if (string.IsNullOrEmpty(strCMInstallPath))
                {
                    throw new Exception("ERROR!! Can't find CALLEDOR installation path. m_strTMS_InstallPath doesn't exist.");
                }
                // Identical keys return ID_PR_ERROR_LF_ACT_DUP_AC before the library is called.
                // The comparison is ordinal and case-sensitive, so keys that differ only in case
                // continue.
                if (strOldAC == strAC)
                {
                    m_log.ErrorFormat("Activation: The new AC key is identical to the Old one.");
                    nRetCode = (int)PRErrorCode.ID_PR_ERROR_LF_ACT_DUP_AC;
                    return nRetCode;
                }

                TM_PR_Wrapper cPRWrapper = new TM_PR_Wrapper();
                cPRWrapper.m_strCMRootFolder = strCMInstallPath;
                string strCALLEDORVersion = string.Empty;
                string strCALLEDORBuildNum = string.Empty;
                int nRetVal = 0;

                nRetVal = GetFullVersionInfo(ref strCALLEDORVersion, ref strCALLEDORBuildNum);
                if (nRetVal != 0)
                {
                    throw new Exception("Fail to get version info from registry key");
                }
                // Each clause applies only to its own app type, so the key must pass the check for
                // the selected type. The TMCM and DDCloud aliases share values with ID_CM and
                // ID_DDCLOUD and are checked the same way. A value outside 0 to 4 matches no
                // clause and goes straight to activation.
                if (
                   (enAppType == enACAppType.ID_DDCLOUD && !cPRWrapper.isDDCloudAcCode(strAC)) ||
                   (enAppType == enACAppType.ID_DCS && !cPRWrapper.isDcsAcCode(strAC)) ||
                   (enAppType == enACAppType.ID_VAS && !cPRWrapper.isVasAcCode(strAC)) ||
                   (enAppType == enACAppType.ID_OPS && !cPRWrapper.isOpsAcCode(strAC)) ||
                   (enAppType == enACAppType.ID_CM && !cPRWrapper.isCalledorMainServiceAcCode(strAC)) 
                   )
                {
                    nRetCode = (int)PRErrorCode.ID_PR_ERROR_AC_INVALID;
                    return nRetCode;
                }

                nRetVal = cPRWrapper.ActivateProduct(strAC, strCALLEDORVersion, strCALLEDORBuildNum, true);
                // Zero is success. Otherwise the five listed library codes map to their
                // PRErrorCode values, -1 maps to ID_PR_ERROR_SYSTEM_INTERNAL, and any other value
                // maps to ID_PR_ERROR_UNKNOWN.
                if (nRetVal != 0)
                {
                    // 0xE0010001
                    if (nRetVal == -536805375)
                        nRetCode = (int)PRErrorCode.ID_PR_ERROR_INVALID_PARAMETER;
                    // 0xE0010020
                    else if (nRetVal == -536805344)
                        nRetCode = (int)PRErrorCode.ID_PR_ERROR_AC_INVALID;
                    // 0xE0010031
                    else if (nRetVal == -536805327)
                        nRetCode = (int)PRErrorCode.ID_PR_ERROR_LF_ACT_DUP_AC;
                    // 0xE0010032
                    else if (nRetVal == -536805326)
                        nRetCode = (int)PRErrorCode.ID_PR_ERROR_LF_ACT_MULT_TRIAL_AC;
                    // 0xE0010033
                    else if (nRetVal == -536805325)
                        nRetCode = (int)PRErrorCode.ID_PR_ERROR_LF_ACT_EXPIRE_TRIAL_AC;
                    else
                    {
                        if (nRetVal == -1)
                        {
                            nRetCode = (int)PRErrorCode.ID_PR_ERROR_SYSTEM_INTERNAL;
                        }
                        else
                        {
                            nRetCode = (int)PRErrorCode.ID_PR_ERROR_UNKNOWN;
                        }
                    }
                }
                else
                    nRetCode = (int)PRErrorCode.ID_PR_ERROR_SUCCESS;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("Activation: Exception={0}", ex.ToString());

                nRetCode = (int)PRErrorCode.ID_PR_ERROR_SYSTEM_INTERNAL;
            }

            m_log.DebugFormat("Activation: Activation() <<<");
            return nRetCode;
        }

        /// <summary>
        /// Runs an online license update for the product code that enAppType selects and returns a
        /// PRErrorCode as int. It uses Activation's setup, including the rule that any exception
        /// becomes ID_PR_ERROR_SYSTEM_INTERNAL, but takes no key and checks none.
        /// </summary>
        public int UpdateCalledorACInfo(enACAppType enAppType) // ui required
        {
            m_log.DebugFormat("UpdateCalledorACInfo: UpdateCalledorACInfo() >>>");
            int nRetCode = (int)PRErrorCode.ID_PR_ERROR_SUCCESS;

            try
            {
                XmlUtility.SystemConfigurationXmlWrapper xmlMiscSettings = new XmlUtility.SystemConfigurationXmlWrapper();
                string strCMInstallPath = string.Empty;
                xmlMiscSettings.LoadFromFile("");
                strCMInstallPath = xmlMiscSettings.GetValueByParameterName("m_strTMS_InstallPath");
                m_log.Info("strCMInstallPath = " + strCMInstallPath);
                if (string.IsNullOrEmpty(strCMInstallPath))
                {
                    throw new Exception("ERROR!! Can't find CALLEDOR installation path. m_strTMS_InstallPath doesn't exist.");
                }

                TM_PR_Wrapper cPRWrapper = new TM_PR_Wrapper();
                cPRWrapper.m_strCMRootFolder = strCMInstallPath;
                string strCALLEDORVersion = string.Empty;
                string strCALLEDORBuildNum = string.Empty;
                string strProductCode = string.Empty;
                int nRetVal = 0;

                nRetVal = GetFullVersionInfo(ref strCALLEDORVersion, ref strCALLEDORBuildNum);
                if (nRetVal != 0)
                {
                    throw new Exception("Fail to get version info from registry key");
                }
                // ID_CM, its TMCM alias and any value outside the enum all reach the default
                // branch and send TM.
                switch (enAppType)
                {
                    case enACAppType.ID_DDCLOUD:
                        strProductCode = "AD";
                        break;
                    case enACAppType.ID_DCS:
                        strProductCode = "DC";
                        break;
                    case enACAppType.ID_OPS:
                        strProductCode = "OP";
                        break;
                    case enACAppType.ID_VAS:
                        strProductCode = "VA";
                        break;
                    default:
                        strProductCode = "TM";
                        break;
                }
                nRetVal = cPRWrapper.PROnlineUpdateLicense(strProductCode, strCALLEDORVersion, strCALLEDORBuildNum);
                // Nonzero results are split by whether TmPRWrapper.PR_ERROR defines the value.
                // Defined codes are logged by name and mapped, with the listed ones going to
                // specific PRErrorCode values; undefined codes are logged and reported as
                // ID_PR_ERROR_UNKNOWN. The positive 0x60010021 also counts as a non-success result
                // here and maps to ID_PR_ERROR_AC_VER_TRIAL.
                if (nRetVal != 0)
                {
                    if (Enum.IsDefined(typeof(TmPRWrapper.PR_ERROR), nRetVal))
                    {
                        m_log.ErrorFormat("UpdateCalledorACInfo: Fail to update license information. Error code={0}", ((TmPRWrapper.PR_ERROR)nRetVal).ToString());

                        // 0xE0010001
                        if (nRetVal == -536805375)
                            nRetCode = (int)PRErrorCode.ID_PR_ERROR_INVALID_PARAMETER;
                        // 0xE0010030
                        else if (nRetVal == -536805328)
                            nRetCode = (int)PRErrorCode.ID_PR_ERROR_AC_INVALID;
                        // 0x60010021
                        else if (nRetVal == 1610678305)
                            nRetCode = (int)PRErrorCode.ID_PR_ERROR_AC_VER_TRIAL;
                        // 0xE0010058
                        else if (nRetVal == -536805288)
                            nRetCode = (int)PRErrorCode.ID_PR_ERROR_SRV_RETURN_ERROR;
                        // 0xE0010057
                        else if (nRetVal == -536805289)
                            nRetCode = (int)PRErrorCode.ID_PR_ERROR_SRV_RETURN_NORECORD;
                        else
                        {
                            if (nRetCode == -1)
                                nRetCode = (int)PRErrorCode.ID_PR_ERROR_SYSTEM_INTERNAL;
                            else if (nRetCode == -2)
                                nRetCode = (int)PRErrorCode.ID_PR_ERROR_UNKNOWN;
                            else
                                nRetCode = (int)PRErrorCode.ID_PR_ERROR_NETWORK_FAIL;
                        }
                    }
                    else
                    {
                        // Casting an undefined value to an enum still works, and ToString then
                        // prints the number itself.
                        m_log.ErrorFormat("UpdateCalledorACInfo: Fail to update license information. Unknown error code={0}", ((TmPRWrapper.PR_ERROR)nRetVal).ToString());
                        nRetCode = (int)PRErrorCode.ID_PR_ERROR_UNKNOWN;
                    }
                }
                else
                    nRetCode = (int)PRErrorCode.ID_PR_ERROR_SUCCESS;

            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("UpdateCalledorACInfo: Exception={0}", ex.ToString());

                nRetCode = (int)PRErrorCode.ID_PR_ERROR_SYSTEM_INTERNAL;
            }

            m_log.DebugFormat("UpdateCalledorACInfo: UpdateCalledorACInfo() <<<");
            return nRetCode;
        }

        /// <summary>
        /// Reads the Status of strAC's tb_ACInfo row. The result is one of the four license states,
        /// or NONE when no row matches, when the value is any other state, or on SqlException. The
        /// column value is unboxed straight to PRState.
        /// </summary>
        public PRState GetACStatus(string strAC)
        {
            PRState nRetVal = PRState.NONE;
            SqlConnection conn = new SqlConnection(m_strConnectionStr);

            SqlCommand cmd = new SqlCommand("SELECT Status FROM tb_ACInfo WHERE AC = @AC", conn);
            using (cmd)
            {
                cmd.Parameters.Add("@AC", System.Data.SqlDbType.VarChar, 31).Value = strAC;

                try
                {
                    conn.Open();
                    object oStatus = cmd.ExecuteScalar();
                    // ExecuteScalar returns null when no row matches.
                    if (oStatus == null)
                        nRetVal = PRState.NONE;
                    else
                    {
                        PRState status = (PRState)oStatus;
                        // The switch narrows the result, so values outside the four license states
                        // become NONE.
                        switch (status)
                        {
                            case PRState.LF_ACTIVATED:
                                nRetVal = PRState.LF_ACTIVATED;
                                break;
                            case PRState.LF_IN_GRACE:
                                nRetVal = PRState.LF_IN_GRACE;
                                break;
                            case PRState.LF_EXPIRED:
                                nRetVal = PRState.LF_EXPIRED;
                                break;
                            case PRState.LF_NOT_ACTIVATED:
                                nRetVal = PRState.LF_NOT_ACTIVATED;
                                break;
                            default:
                                nRetVal = PRState.NONE;
                                break;

                        }

                    }
                }
                catch (SqlException ex)
                {
                    m_log.Error(string.Format("SQL Exception : Check AC, {0}, status fail.", strAC), ex);
                }
                finally
                {
                    conn.Close();
                }
            }

            return nRetVal;
        }

        /// <summary>
        /// Reads Version and BuildVersion from the HKLM key shown. When the key exists but a value
        /// is missing, Registry.GetValue returns the defaults 6.0 and 1000. When the key itself is
        /// missing it returns null, ToString throws, and the method returns -1. Activation and
        /// UpdateCalledorACInfo turn any nonzero result into an exception.
        /// </summary>
        public int GetFullVersionInfo(ref string strVersion, ref string strBuildNum)
        {
            m_log.DebugFormat("GetFullVersionInfo: GetFullVersionInfo() >>>");
            int nRetCode = 0;
            try
            {
                strVersion = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\AlmeZo\\TVCS", "Version", "6.0").ToString();
                strBuildNum = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\AlmeZo\\TVCS", "BuildVersion", "1000").ToString();

                m_log.DebugFormat("GetFullVersionInfo: strVersion={0}, strBuildNum={1}", strVersion, strBuildNum);
                nRetCode = 0;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("GetFullVersionInfo: Exception={0}", ex.ToString());
                nRetCode = -1;
            }
            m_log.DebugFormat("GetFullVersionInfo: GetFullVersionInfo() <<<");
            return nRetCode;
        }

        /// <summary>
        /// Counts tb_ACInfo rows for strAC and returns true for one or more. A SqlException is
        /// logged and gives false, the same result as a missing key.
        /// </summary>
        public bool IsACExist(string strAC)
        {
            Boolean boolRet = false;

            SqlConnection conn = new SqlConnection(m_strConnectionStr);
            using (SqlCommand cmd = new SqlCommand("SELECT Count(AC) FROM tb_ACInfo WHERE AC = @AC", conn))
            {
                cmd.Parameters.Add("@AC", System.Data.SqlDbType.VarChar, 31).Value = strAC;

                try
                {
                    conn.Open();
                    int count = (int)cmd.ExecuteScalar();
                    if (count > 0)
                        boolRet = true;
                    else
                        boolRet = false;
                }
                catch (SqlException ex)
                {
                    m_log.Error(string.Format("SQL Exception : Check AC, {0}, is in used fail. ", strAC), ex);
                }
                finally
                {
                    conn.Close();
                }
            }

            return boolRet;
        }

        /// <summary>
        /// Sets the Note of strAC's row and returns true when at least one row changed. An unknown
        /// key or a SqlException gives false. The description is sent as NVarChar(64).
        /// </summary>
        public bool UpdateACNote(string strAC, string strDescription)
        {
            Boolean boolRet = false;

            SqlConnection conn = new SqlConnection(m_strConnectionStr);
            using (SqlCommand cmd = new SqlCommand("UPDATE tb_ACInfo SET Note = @Note WHERE AC = @AC", conn))
            {
                cmd.Parameters.Add("Note", System.Data.SqlDbType.NVarChar, 64).Value = strDescription;
                cmd.Parameters.Add("@AC", System.Data.SqlDbType.VarChar, 31).Value = strAC;

                try
                {
                    conn.Open();
                    int count = cmd.ExecuteNonQuery();
                    if (count > 0)
                        boolRet = true;
                    else
                        boolRet = false;
                }
                catch (SqlException ex)
                {
                    m_log.Error(string.Format("SQL Exception : Check AC, {0}, is in used fail. ", strAC), ex);
                }
                finally
                {
                    conn.Close();
                }
            }

            return boolRet;
        }

        /// <summary>
        /// Sends allEntityGuids to sp_License_FindWebIntegrationEntities, loads the whole result
        /// into a DataTable, and splits it into two comma-separated GUID lists. Unlike the other
        /// database methods here, it logs every exception and rethrows it. The connection, command,
        /// reader and table are disposed by using blocks.
        /// </summary>
        public void DivideTreeNodesIntoMCPAndWSI(string allEntityGuids, ref string mcpEntityGuids, ref string webIntEntityGuids)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(m_strConnectionStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("sp_License_FindWebIntegrationEntities", conn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        // Size -1 binds the parameter as varchar(max), so a long GUID list is not
                        // cut to a fixed length.
                        cmd.Parameters.Add("@EntityGuids", System.Data.SqlDbType.VarChar, -1).Value = allEntityGuids;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            using (DataTable dtb = new DataTable())
                            {
                                dtb.Load(reader);
                                DivideEntitiesIntoMCPAndWSI(dtb, ref mcpEntityGuids, ref webIntEntityGuids);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("Exception: {0}", ex.ToString());
                // throw; rethrows with the original stack trace kept.
                throw;
            }
        }

        /// <summary>
        /// integrateType 1 goes to webIntEntityGuids and 2 to mcpEntityGuids; rows with any other
        /// value, NULL included, are left out of both lists. Both outputs are always overwritten,
        /// with an empty string when no row matches. Example: rows (g1,1), (g2,2), (g3,2) give
        /// mcpEntityGuids "g2,g3" and webIntEntityGuids "g1".
        /// </summary>
        private void DivideEntitiesIntoMCPAndWSI(DataTable entities, ref string mcpEntityGuids, ref string webIntEntityGuids)
        {
            List<string> mcps = new List<string>();
            List<string> webInts = new List<string>();

            foreach (DataRow row in entities.Rows)
            {
                if (row["integrateType"].ToString() == "1")
                {
                    webInts.Add(row["entityGuid"].ToString());
                }
                else if (row["integrateType"].ToString() == "2")
                {
                    mcps.Add(row["entityGuid"].ToString());
                }
            }

            mcpEntityGuids = String.Join(",", mcps);
            webIntEntityGuids = String.Join(",", webInts);
        }

        /// <summary>
        /// Returns an empty string for empty content and a comma otherwise; null is not equal to
        /// String.Empty, so null also yields a comma.
        /// </summary>
        private string GetSeparationMark(string content)
        {
            return (content == String.Empty) ? String.Empty : ",";
        }
    }
}
