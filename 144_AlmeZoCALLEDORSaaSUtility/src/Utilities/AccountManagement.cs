/*
 * Static helpers that create, rename, look up and re-credential accounts in the database reached
 * through DBConfig.GetTMCMDBConnStr. Each public method opens its own SqlConnection, runs a stored
 * procedure or parameterized SQL text, and reports the outcome as a SAAS_ERROR_CODE, a bool or a
 * CALLEDOR_MembershipUser, logging entry and exit through one shared log4net logger. The only
 * shared state is that logger plus a retry count and a command timeout. The rename methods first
 * ask CALLEDOR_MembershipProvider whether the new name is taken in other categories, then write
 * the change, then re-read the user by the new name to set mail or password. The private XML
 * helpers serve UpdateClpAccount, which rewrites stored report-parameter documents that still
 * carry the old account name.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.SaaSUtility.ReturnCode;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using GaldaLia.NET;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using log4net;
using System.IO;
using System.Xml.Serialization; 
using System.Text;
using AlmeZo.CALLEDOR.SaaSUtility.Utilities.Shared;
using System.Data.Common;

namespace AlmeZo.CALLEDOR.SaaSUtility.Utilities
{
    /// <summary>
    /// Stateless apart from the static fields below, so every method can be called on its own; most
    /// take a DBConfig argument, but several build a fresh DBConfig internally instead.
    /// </summary>
    public static class AccountManagement
    {
        /// <summary>
        /// One logger shared by all methods; each method's messages start with its own name so log
        /// lines can be traced back to it.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(typeof(AccountManagement));

        public enum CALLEDOR_ROLE_TYPE
        {
            Administrator_and_DLP_Compliance_Officer = 0,
            _SuperUsers = 1,
            SSO_Users = 2,
            ReadOnly = 3,
            Administrators = 4,
            Power_Users = 5,
            DLP_Incident_Reviewer = 6,
            Operators = 7,
            DLP_Compliance_Officer = 8
        }

        /// <summary>
        /// Account categories whose numeric values are written to and filtered on in the Category
        /// column; the SQL literals Category=99 and Category=1 used below are the EPAS_CLP and
        /// SuperUser values written out by hand.
        /// </summary>
        public enum CALLEDOR_ACCOUNT_CATEGORY
        {
            SuperUser = 1,
            Predefined = 2,
            AD_Account = 3,
            Local = 4,
            AD_Group = 5,
            EPAS_CLP = 99
        }

        #region - Properties -

        /// <summary>
        /// Number of attempts GetSuperUserInfo makes when a SqlException is thrown; no other method
        /// retries.
        /// </summary>
        private static int SQL_RETRY_TIMES = 3;
        /// <summary>
        /// Command timeout in seconds for most commands here; UpdateWSIServerAccount and
        /// UpdateMCPSingleSignOnUserID hard-code 120 instead, so changing this value does not
        /// affect them.
        /// </summary>
        private static int SQL_EXEC_TIMEOUT_IN_SEC = 120;

        #endregion - Properties -

        #region - Functions -
        /// <summary>
        /// Creates an account in four steps on one open connection, in this order: insert the user
        /// row, link it to a role, run sp_InitiateSuperUser for it, and optionally set up its
        /// contact group relation. No SqlTransaction spans the calls, so when a later step fails
        /// the method returns an error code without undoing earlier steps. SqlException maps to
        /// DB_ERROR, any other exception to UNKNOWN_ERROR, and a nonzero initRelation result to
        /// DB_ERROR.
        /// </summary>
        public static SAAS_ERROR_CODE CreateCALLEDORAccountWithFullPermission(string strAccount, CALLEDOR_ACCOUNT_CATEGORY eAccountType, CALLEDOR_ROLE_TYPE eRoleName,
                                                                            string strPassword, string strDisplayName, string strMailAddress, DBConfig dbConfig, bool bNeedDefaultContactGroup = true)
        {
            m_log.DebugFormat("CreateCALLEDORAccountWithFullPermission: CreateCALLEDORAccountWithFullPermission() >>>");

            SAAS_ERROR_CODE eRetCode = ReturnCode.SAAS_ERROR_CODE.UNKNOWN_ERROR;
            try
            {
                // The AES key and IV are looked up before the connection opens, and even when no
                // password is given.
                AESData aesData = CALLEDORHashAlgorithm.GetAESKey(dbConfig.GetTMCMDBConnStr());

                using (SqlConnection conn = new SqlConnection(dbConfig.GetTMCMDBConnStr()))
                {
                    conn.Open();

                    m_log.DebugFormat("CreateCALLEDORAccountWithFullPermission: Create CALLEDOR account '{0}' with account type '{1}'",
                        strAccount, eAccountType.ToString());

                    using (SqlCommand cmd = new SqlCommand("dbo.sp_InsertNewUser", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = SQL_EXEC_TIMEOUT_IN_SEC;
                        // @Type is fixed at 1, the same Type value that the CLP and super-user
                        // queries in this class filter on.
                        cmd.Parameters.Add("@ID", SqlDbType.NVarChar, 64).Value = strAccount;
                        cmd.Parameters.Add("@Type", SqlDbType.Int).Value = 1;
                        cmd.Parameters.Add("@Category", SqlDbType.Int).Value = (int)eAccountType;
                        cmd.Parameters.Add("@DisplayName", SqlDbType.NVarChar, 256).Value = string.IsNullOrEmpty(strDisplayName) ? string.Empty : strDisplayName;
                        // DateTime.Now gives the server's local time, not UTC.
                        cmd.Parameters.Add("@CreateTime", SqlDbType.DateTime).Value = DateTime.Now;
                        // Creator and CM GUIDs are sent as empty strings, so the new row records
                        // no creator.
                        cmd.Parameters.Add("@CreatorGuid", SqlDbType.Char, 36).Value = string.Empty;
                        cmd.Parameters.Add("@CMGuid", SqlDbType.Char, 36).Value = string.Empty;
                        // A null or empty password is stored as an empty string; otherwise the
                        // output of GetMD5Hash is passed through EncryptAES256 with the key and IV
                        // read above, so the plain password is never sent.
                        cmd.Parameters.Add("@Password", SqlDbType.NVarChar, 256).Value = string.IsNullOrEmpty(strPassword) ?
                            string.Empty : CALLEDORHashAlgorithm.EncryptAES256(CALLEDORHashAlgorithm.GetMD5Hash(strPassword), aesData.AESKey, aesData.AESIv);
                        cmd.Parameters.Add("@MailAddress", SqlDbType.NVarChar, 256).Value = string.IsNullOrEmpty(strMailAddress) ? string.Empty : strMailAddress;
                        cmd.Parameters.Add("@PagerNumber", SqlDbType.NVarChar, 256).Value = string.Empty;
                        cmd.Parameters.Add("@PhoneNumber", SqlDbType.NVarChar, 256).Value = string.Empty;
                        cmd.Parameters.Add("@MobilePhoneNumber", SqlDbType.NVarChar, 256).Value = string.Empty;
                        cmd.Parameters.Add("@MSN", SqlDbType.NVarChar, 256).Value = string.Empty;
                        cmd.Parameters.Add("@IsActivate", SqlDbType.Bit).Value = true;

                        cmd.ExecuteNonQuery();
                    }

                    m_log.DebugFormat("CreateCALLEDORAccountWithFullPermission: Associate account '{0}' to role '{1}'",
                        strAccount, eRoleName.ToString());

                    using (SqlCommand cmd = new SqlCommand("dbo.sp_InsertUserInRole", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = SQL_EXEC_TIMEOUT_IN_SEC;
                        cmd.Parameters.Add("@UserName", SqlDbType.NVarChar, 64).Value = strAccount;
                        // The enum's ToString gives its member name, for example "Power_Users" for
                        // value 5.
                        cmd.Parameters.Add("@RoleName", SqlDbType.NVarChar, 64).Value = eRoleName.ToString();

                        cmd.ExecuteNonQuery();
                    }

                    m_log.DebugFormat("CreateCALLEDORAccountWithFullPermission: Initialize RBAC scope for account '{0}'", strAccount);

                    // Runs for every account created here, whatever eRoleName is.
                    using (SqlCommand cmd = new SqlCommand("dbo.sp_InitiateSuperUser", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = SQL_EXEC_TIMEOUT_IN_SEC;
                        cmd.Parameters.Add("@UserID", SqlDbType.NVarChar, 64).Value = strAccount;

                        cmd.ExecuteNonQuery();
                    }

                    // Callers pass false to skip the contact group step; the default is true.
                    if (bNeedDefaultContactGroup)
                    {
                        // Buffers handed to initRelation to receive a status code and description,
                        // which are only read to log a failure.
                        StringBuilder strSQLStatusCode = new StringBuilder(1024 + 1);
                        StringBuilder strSQLStatusDesc = new StringBuilder(1024 + 1);

                        m_log.DebugFormat("CreateCALLEDORAccountWithFullPermission: Initialize contact group relation for account '{0}'", strAccount);

                        // Takes the DSN, account and password separately from dbConfig rather than
                        // the connection string used above; 0 means success, and any other value
                        // is treated as failure.
                        int iRESULT = SetupUtility.initRelation(strAccount,
                                                                dbConfig.DSN,
                                                                dbConfig.Account,
                                                                dbConfig.Password,
                                                                strSQLStatusCode,
                                                                strSQLStatusDesc);
                        if (iRESULT != 0)
                        {
                            m_log.ErrorFormat("CreateCALLEDORAccountWithFullPermission: Fail to InitRelation for account '{0}'. " +
                                "Status Code={1}, Error Message={2}", strAccount, strSQLStatusCode.ToString(), strSQLStatusDesc.ToString());

                            eRetCode = ReturnCode.SAAS_ERROR_CODE.DB_ERROR;
                            // Returning here skips the exit debug line at the end of the method.
                            return eRetCode;
                        }
                        else
                        {
                            m_log.DebugFormat("CreateCALLEDORAccountWithFullPermission: InitRelation for account '{0}' Success!!", strAccount);
                        }
                    }
                }

                eRetCode = ReturnCode.SAAS_ERROR_CODE.SUCCESS;
            }
            catch (SqlException ex)
            {
                // A SqlException from any of the three procedures or from the key lookup lands
                // here; the caller gets DB_ERROR but cannot tell which step failed.
                m_log.ErrorFormat("CreateCALLEDORAccountWithFullPermission: SQL Exception={0}", ex.ToString());

                eRetCode = ReturnCode.SAAS_ERROR_CODE.DB_ERROR;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("CreateCALLEDORAccountWithFullPermission: Exception={0}", ex.ToString());

                eRetCode = ReturnCode.SAAS_ERROR_CODE.UNKNOWN_ERROR;
            }

            m_log.DebugFormat("CreateCALLEDORAccountWithFullPermission: CreateCALLEDORAccountWithFullPermission() <<<");

            return eRetCode;
        }

        /// <summary>
        /// Writes the given account and password into Username and Password on every tb_ServerList
        /// row with Type 1 whose linked tb_EntityInfo row has EI_Type 1, so several rows may change
        /// at once. Matching no rows still returns SUCCESS. The password goes through
        /// EncryptDecrypt.NewEncryptStr, a different routine from the one
        /// CreateCALLEDORAccountWithFullPermission uses.
        /// </summary>
        public static SAAS_ERROR_CODE UpdateWSIServerAccount(string strAccount, string strPassword, DBConfig dbConfig)
        {
            m_log.DebugFormat("UpdateWSIServerAccount: UpdateWSIServerAccount() >>>");

            SAAS_ERROR_CODE eRetCode = ReturnCode.SAAS_ERROR_CODE.UNKNOWN_ERROR;
            try
            {
                string strSql = string.Format(@"UPDATE dbo.tb_ServerList
                                                    SET Username=@CLPAccount,
	                                                        Password=@CLPPassword
                                                    FROM dbo.tb_ServerList AS SL WITH(NOLOCK)
                                                    INNER JOIN dbo.tb_EntityInfo AS Entity WITH(NOLOCK) ON Entity.EI_EntityID=SL.ServerID
                                                    WHERE Entity.EI_Type=1 AND SL.Type=1");

                EncryptDecrypt encryptDecrypt = new EncryptDecrypt();

                using (SqlConnection conn = new SqlConnection(dbConfig.GetTMCMDBConnStr()))
                {
                    using (SqlCommand cmd = new SqlCommand(strSql, conn))
                    {
                        conn.Open();

                        cmd.CommandType = CommandType.Text;
                        cmd.CommandTimeout = 120; // seconds
                        cmd.Parameters.Add("@CLPAccount", SqlDbType.NVarChar, 256).Value = strAccount;
                        // The value written to Password is the result of NewEncryptStr, not the
                        // plain text passed in.
                        cmd.Parameters.Add("@CLPPassword", SqlDbType.NVarChar, 256).Value = encryptDecrypt.NewEncryptStr(strPassword);

                        cmd.ExecuteNonQuery();
                    }
                }

                eRetCode = ReturnCode.SAAS_ERROR_CODE.SUCCESS;
            }
            catch (SqlException ex)
            {
                m_log.ErrorFormat("UpdateWSIServerAccount: SQL Exception={0}", ex.ToString());

                eRetCode = ReturnCode.SAAS_ERROR_CODE.DB_ERROR;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("UpdateWSIServerAccount: Exception={0}", ex.ToString());

                eRetCode = ReturnCode.SAAS_ERROR_CODE.UNKNOWN_ERROR;
            }

            m_log.DebugFormat("UpdateWSIServerAccount: UpdateWSIServerAccount() <<<");

            return eRetCode;
        }

        /// <summary>
        /// Sets SingleSignOnUserID to the given account on every tb_SingleSignOnUserInfo row with
        /// ProductType 15. It returns SUCCESS even if no row matches, and DB_ERROR or UNKNOWN_ERROR
        /// on exceptions.
        /// </summary>
        public static SAAS_ERROR_CODE UpdateMCPSingleSignOnUserID(string strAccount, DBConfig dbConfig)
        {
            m_log.DebugFormat("UpdateMCPSingleSignOnUserID: UpdateMCPSingleSignOnUserID() >>>");

            SAAS_ERROR_CODE eRetCode = ReturnCode.SAAS_ERROR_CODE.UNKNOWN_ERROR;
            try
            {
                string strSql = string.Format(@"UPDATE dbo.tb_SingleSignOnUserInfo
                                                    SET SingleSignOnUserID=@CLPAccount
                                                    WHERE ProductType=15");

                using (SqlConnection conn = new SqlConnection(dbConfig.GetTMCMDBConnStr()))
                {
                    using (SqlCommand cmd = new SqlCommand(strSql, conn))
                    {
                        conn.Open();

                        cmd.CommandType = CommandType.Text;
                        cmd.CommandTimeout = 120; // seconds
                        cmd.Parameters.Add("@CLPAccount", SqlDbType.NVarChar, 256).Value = strAccount;

                        cmd.ExecuteNonQuery();
                    }
                }

                eRetCode = ReturnCode.SAAS_ERROR_CODE.SUCCESS;
            }
            catch (SqlException ex)
            {
                m_log.ErrorFormat("UpdateMCPSingleSignOnUserID: SQL Exception={0}", ex.ToString());

                eRetCode = ReturnCode.SAAS_ERROR_CODE.DB_ERROR;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("UpdateMCPSingleSignOnUserID: Exception={0}", ex.ToString());

                eRetCode = ReturnCode.SAAS_ERROR_CODE.UNKNOWN_ERROR;
            }

            m_log.DebugFormat("UpdateMCPSingleSignOnUserID: UpdateMCPSingleSignOnUserID() <<<");

            return eRetCode;
        }

        /// <summary>
        /// Loads the first row that v_UserInfo returns for role '_SuperUsers' and maps it to a
        /// CALLEDOR_MembershipUser, or returns null when no row is found. It builds its own
        /// DBConfig rather than taking one. Only SqlException is caught (and retried); other
        /// exceptions, including conversion errors while mapping the row, propagate to the caller.
        /// </summary>
        public static CALLEDOR_MembershipUser GetSuperUserInfo()
        {
            m_log.DebugFormat("GetSuperUserInfo: GetSuperUserInfo() >>>");

            CALLEDOR_MembershipUser user = null;

            DBConfig dbConfig = new DBConfig();
            string strQuery = "SELECT TOP 1 * FROM v_UserInfo WITH(NOLOCK) WHERE RoleName='_SuperUsers'";
            using (DataTable dt = new DataTable())
            {
                // Makes up to SQL_RETRY_TIMES (3) attempts: a successful Fill breaks out, and a
                // SqlException is logged and the loop tries again. If all three fail, the table
                // stays empty and null is returned.
                for (int i = 0; i < SQL_RETRY_TIMES; i++)
                {
                    try
                    {
                        using (SqlConnection conn = new SqlConnection(dbConfig.GetTMCMDBConnStr()))
                        {
                            using (SqlCommand cmd = new SqlCommand(strQuery, conn))
                            {
                                conn.Open();

                                cmd.CommandType = CommandType.Text;
                                cmd.CommandTimeout = SQL_EXEC_TIMEOUT_IN_SEC;
                                using (SqlDataAdapter adpt = new SqlDataAdapter(cmd))
                                {
                                    adpt.Fill(dt);
                                }
                            }
                        }

                        break;
                    }
                    catch (SqlException ex)
                    {
                        m_log.ErrorFormat("GetSuperUserInfo: Fail to retrieve operation account user object. Retry one more time. SQL exception={0}",
                            ex.ToString());

                        user = null;
                    }
                }

                // Only row 0 is read. A DBNull CreateTime or LastLoginTime becomes 1900-01-01
                // 00:00, IsActivate is true only when the column's text equals "1", and Category
                // is parsed from its text with Convert.ToInt32. The constructor's role argument is
                // filled from RoleDisplayName, not RoleName.
                if (dt.Rows.Count > 0)
                {
                    user = new CALLEDOR_MembershipUser(
                                                    "",                                                             // ProviderName
                                                    dt.Rows[0]["UserGuid"].ToString(),                              // UserGuid
                                                    dt.Rows[0]["UserName"].ToString(),                              // UserName
                                                    dt.Rows[0]["RoleDisplayName"].ToString(),                       // RoleName
                                                    dt.Rows[0]["DomainName"].ToString(),                            // DomainName
                                                    dt.Rows[0]["FullName"].ToString(),                              // DisplayName
                                                    dt.Rows[0]["MailAddress"].ToString(),                           // MailAddress
                                                    dt.Rows[0]["PhoneNumber"].ToString(),                           // PhoneNumber
                                                    dt.Rows[0]["MobilePhoneNumber"].ToString(),                     // MobilePhoneNumber
                                                    dt.Rows[0]["CreateTime"] == DBNull.Value ?
                                                        DateTime.Parse("1900-01-01 00:00:00.000") :
                                                        (DateTime)dt.Rows[0]["CreateTime"],              // CreateTime
                                                    dt.Rows[0]["LastLoginTime"] == DBNull.Value ?
                                                        DateTime.Parse("1900-01-01 00:00:00.000") :
                                                        (DateTime)dt.Rows[0]["LastLoginTime"],           // LastLoginTime
                                                    dt.Rows[0]["IsActivate"].ToString() == "1" ? true : false,      // IsActivate
                                                    dt.Rows[0]["CreatorGuid"].ToString(),                           // Creator
                                                    dt.Rows[0]["CMGuid"].ToString(),                                // CMPGuid
                                                    Convert.ToInt32(dt.Rows[0]["Category"].ToString()),             // Category
                                                    dt.Rows[0]["CategoryDisplayName"].ToString(),                   // CategoryDisplayName
                                                    dt.Rows[0]["ObjectGuid"].ToString(),                            // ObjectGuid
                                                    dt.Rows[0]["BaseDN"].ToString(),                                // Domain
                                                    UserFrom.SQLServer);                                            // UserFrom
                }
                else
                {
                    user = null;
                }
            }

            m_log.DebugFormat("GetSuperUserInfo: GetSuperUserInfo() <<<");

            return user;
        }

        /// <summary>
        /// Returns true when tb_Account holds at least one row with Category 99 (EPAS_CLP) and Type
        /// 1. On any exception it returns false and sets eErrorCode to DB_ERROR or UNKNOWN_ERROR,
        /// so callers must check eErrorCode to tell "no such account" apart from "query failed".
        /// eErrorCode is reset to SUCCESS on entry.
        /// </summary>
        public static bool CheckIfCLPAccountExist(ref SAAS_ERROR_CODE eErrorCode)
        {
            m_log.DebugFormat("CheckIfCLPAccountExist: CheckIfCLPAccountExist() >>>");

            bool bExist = false;
            eErrorCode = ReturnCode.SAAS_ERROR_CODE.SUCCESS;
            try
            {
                // All columns of all matching rows are loaded, although only the row count is
                // used.
                string strSql = "SELECT * FROM dbo.tb_Account WITH(NOLOCK) WHERE Category=99 AND Type=1";

                DBConfig dbConfig = new DBConfig();

                using (SqlConnection conn = new SqlConnection(dbConfig.GetTMCMDBConnStr()))
                {
                    using (SqlCommand cmd = new SqlCommand(strSql, conn))
                    {
                        conn.Open();

                        cmd.CommandType = CommandType.Text;
                        cmd.CommandTimeout = SQL_EXEC_TIMEOUT_IN_SEC; // seconds

                        using (DataTable dt = new DataTable())
                        {
                            using (SqlDataAdapter adpt = new SqlDataAdapter(cmd))
                            {
                                adpt.Fill(dt);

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
            catch (SqlException ex)
            {
                m_log.ErrorFormat("CheckIfCLPAccountExist: SQL Exception={0}", ex.ToString());

                eErrorCode = ReturnCode.SAAS_ERROR_CODE.DB_ERROR;

                bExist = false;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("CheckIfCLPAccountExist: Exception={0}", ex.ToString());

                eErrorCode = ReturnCode.SAAS_ERROR_CODE.UNKNOWN_ERROR;

                bExist = false;
            }

            m_log.DebugFormat("CheckIfCLPAccountExist: CheckIfCLPAccountExist() <<<");

            return bExist;
        }

        /// <summary>
        /// Sets both ID and DisplayName to the same name on every tb_Account row with Category 99
        /// and Type 1. Unlike UpdateClpAccount, it does not check whether the name is already
        /// taken, rewrite report templates or change mail, and it returns SUCCESS even when no row
        /// matches.
        /// </summary>
        public static SAAS_ERROR_CODE UpdateCLPAccount(string strAccountName)
        {
            m_log.DebugFormat("UpdateCLPAccount: UpdateCLPAccount() >>>");

            SAAS_ERROR_CODE eErrorCode = ReturnCode.SAAS_ERROR_CODE.SUCCESS;
            try
            {
                DBConfig dbConfig = new DBConfig();

                string strSql = "UPDATE dbo.tb_Account SET ID=@CLPAccount, DisplayName=@CLPDisplayName WHERE Category=99 AND Type=1";

                using (SqlConnection conn = new SqlConnection(dbConfig.GetTMCMDBConnStr()))
                {
                    using (SqlCommand cmd = new SqlCommand(strSql, conn))
                    {
                        conn.Open();

                        cmd.CommandType = CommandType.Text;
                        cmd.CommandTimeout = SQL_EXEC_TIMEOUT_IN_SEC; // seconds

                        cmd.Parameters.Add("@CLPAccount", SqlDbType.NVarChar, 256).Value = strAccountName;
                        cmd.Parameters.Add("@CLPDisplayName", SqlDbType.NVarChar, 256).Value = strAccountName;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                m_log.ErrorFormat("UpdateCLPAccount: SQL Exception={0}", ex.ToString());

                eErrorCode = ReturnCode.SAAS_ERROR_CODE.DB_ERROR;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("UpdateCLPAccount: Exception = {0}", ex.ToString());

                eErrorCode = ReturnCode.SAAS_ERROR_CODE.UNKNOWN_ERROR;
            }

            m_log.DebugFormat("UpdateCLPAccount: UpdateCLPAccount() <<<");

            return eErrorCode;
        }


        /// <summary>
        /// True only when GetCMAccountUser returns a user with a non-empty UserGuid. A null
        /// accountName throws from Trim inside GetCMAccountUser instead of returning false.
        /// </summary>
        public static bool DoCMAccountExist(string accountName)
        {
            var user = GetCMAccountUser(accountName);
            if (user != null && !string.IsNullOrEmpty(user.UserGuid))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Looks up a user by name, with surrounding whitespace trimmed, through a provider bound
        /// to the connection string from a fresh DBConfig, and casts the result to
        /// CALLEDOR_MembershipUser.
        /// </summary>
        public static CALLEDOR_MembershipUser GetCMAccountUser(string accountName)
        {
            var dbConfig = new DBConfig();
            var connStr = dbConfig.GetTMCMDBConnStr();
            var calledorMembership = new CALLEDOR_MembershipProvider { ConnectionString = connStr };
            return (CALLEDOR_MembershipUser)calledorMembership.GetUser(accountName.Trim());
        }

        /// <summary>
        /// Parses an XML string into a Document. XmlSerializer throws InvalidOperationException on
        /// text that does not match the type, and UpdateClpAccount lets that escape to its caller.
        /// </summary>
        private static Document ReadFromString(string ipcMsg)
        {
            StringReader sr = new StringReader(ipcMsg);
            XmlSerializer serializer = new XmlSerializer(typeof(Document));

            return (Document)serializer.Deserialize(sr);
        }

        /// <summary>
        /// Serializes a Document back to text through Utf8StringWriter; the caller turns the
        /// returned string into bytes with UTF8.GetBytes.
        /// </summary>
        private static string ConvertXmlToString(Document ipcMsgDocument)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Document));
            string result = string.Empty;

            using (StringWriter writer = new Utf8StringWriter())
            {
                serializer.Serialize(writer, ipcMsgDocument);
                result = writer.ToString();
            }

            return result;
        }

        /// <summary>
        /// Renames the CLP account and updates its mail. The new name is rejected with
        /// INVLAID_PARAMTER if it already exists as a SuperUser or Local account. Otherwise
        /// sp_AccountManager_UpdateClpAccountName performs the rename and reports the old name; on
        /// success, report schedule templates naming the old account as issuer are rewritten, and
        /// the user is reloaded by the new name to set the mail address. There is no try/catch, so
        /// database and XML exceptions reach the caller.
        /// </summary>
        public static SAAS_ERROR_CODE UpdateClpAccount(string accountName, string mail)
        {
            m_log.DebugFormat("UpdateClpAccount: enter function, accountName={0}, mail={1}", accountName, mail);
            var ret = SAAS_ERROR_CODE.SUCCESS;
            var dbConfig = new DBConfig();
            var connStr = dbConfig.GetTMCMDBConnStr();
            var calledorMembership = new CALLEDOR_MembershipProvider();
            calledorMembership.ConnectionString = connStr;
            if (!calledorMembership.IsUserExist(accountName, (int)CALLEDOR_ACCOUNT_CATEGORY.SuperUser) &&
                    !calledorMembership.IsUserExist(accountName, (int)CALLEDOR_ACCOUNT_CATEGORY.Local))
            {
                int result = 0;
                string oldCLPAccount = string.Empty;
                string procedureName = "sp_AccountManager_UpdateClpAccountName";

                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand(procedureName, conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = SQL_EXEC_TIMEOUT_IN_SEC; // seconds

                        cmd.Parameters.Add(new SqlParameter
                        {
                            ParameterName = "@AccountName",
                            SqlDbType = System.Data.SqlDbType.NVarChar,
                            Size = 256,
                            Value = accountName
                        });
                        // Output parameter through which the procedure returns the previous
                        // account name; the same misspelled parameter name is used when the value
                        // is read back.
                        cmd.Parameters.Add(new SqlParameter
                        {
                            ParameterName = "@OldAccountame",
                            SqlDbType = System.Data.SqlDbType.NVarChar,
                            Size = 256,
                            Direction = System.Data.ParameterDirection.Output
                        });
                        cmd.Parameters.Add(new SqlParameter
                        {
                            ParameterName = "@Result",
                            SqlDbType = System.Data.SqlDbType.Int,
                            Direction = System.Data.ParameterDirection.Output
                        });

                        cmd.ExecuteNonQuery();

                        // Both outputs are cast directly, so the procedure must set them; a DBNull
                        // in either makes the cast throw.
                        oldCLPAccount = (string)cmd.Parameters["@OldAccountame"].Value;
                        result = (int)cmd.Parameters["@Result"].Value;
                    }

                    m_log.DebugFormat("UpdateClpAccount: after updating account name, sqlExecutedResult = {0}, oldAccountame={1}", result.ToString(), oldCLPAccount);
                    // The templates are rewritten only when the procedure reports 1 and returns an
                    // old name, because that old name is the value the templates are matched
                    // against.
                    if (1 == result && !string.IsNullOrEmpty(oldCLPAccount))
                    {
                        string colName = "RPT_ParameterTemplate";

                        // The SELECT limits the rows to tasks that appear in v_ReportSchedule. The
                        // UpdateCommand parameters are bound to source columns, so adapter.Update
                        // sends only the rows changed below, one UPDATE per row keyed on
                        // RPT_ReportTaskID.
                        using (SqlDataAdapter adapter =
                            new SqlDataAdapter("SELECT RST.* FROM v_ReportSchedule RS INNER JOIN tb_ReportScheduleTask RST ON RST.RPT_ReportTaskID = RS.ReportID", conn))
                        {
                            //  set up the update command
                            adapter.UpdateCommand =
                                new SqlCommand(
                                    "UPDATE tb_ReportScheduleTask SET RPT_ParameterTemplate = @RPT_ParameterTemplate WHERE RPT_ReportTaskID = @RPT_ReportTaskID", conn);

                            // Size 0 with source column colName lets the adapter take the whole
                            // byte array from each modified row.
                            adapter.UpdateCommand.Parameters.Add("@RPT_ParameterTemplate", SqlDbType.Image, 0, colName);
                            adapter.UpdateCommand.Parameters.Add("@RPT_ReportTaskID", SqlDbType.Char, 36, "RPT_ReportTaskID");

                            DataTable dataTable = new DataTable();

                            //  fill and update the datatable
                            adapter.Fill(dataTable);

                            foreach (DataRow dr in dataTable.Rows)
                            {
                                // Rows whose template is DBNull are skipped and stay Unchanged, so
                                // adapter.Update does not write them.
                                if (dr[colName] != DBNull.Value && !string.IsNullOrEmpty(dr["RPT_ParameterTemplate"].ToString()))
                                {
                                    // The stored bytes are decoded as UTF-8 XML text.
                                    string ipcMsg = Encoding.UTF8.GetString((byte[])dr[colName]);

                                    m_log.DebugFormat("UpdateClpAccount: Before updating: ipcMsg={0}", ipcMsg);
                                    Document ipcMsgDocument = ReadFromString(ipcMsg);
                                    // Only the first P entry named ID_RPT_IssueUser is checked,
                                    // and it is replaced only when its value equals the old name
                                    // exactly under a case-sensitive comparison. For example, with
                                    // old "clpadmin" and new "ops01", an entry holding "clpadmin"
                                    // becomes "ops01", while one holding "CLPADMIN" or "other" is
                                    // left as it is.
                                    int index = ipcMsgDocument.MSG.P.FindIndex(x => x.Name == "ID_RPT_IssueUser");
                                    if (index >= 0 && ipcMsgDocument.MSG.P[index].Value == oldCLPAccount)
                                    {
                                        ipcMsgDocument.MSG.P[index].Value = accountName;
                                        ipcMsg = ConvertXmlToString(ipcMsgDocument);
                                        m_log.DebugFormat("UpdateClpAccount: After updating: ipcMsg={0}", ipcMsg);
                                        // Assigning the new bytes marks the row Modified, which is
                                        // what makes adapter.Update send it.
                                        dr[colName] = Encoding.UTF8.GetBytes(ipcMsg);
                                    }
                                }
                            }

                            // Writes all modified rows over the same connection that is still
                            // open; unchanged rows generate no command.
                            adapter.Update(dataTable);
                        }
                    }
                }

                // The same condition is tested again here because the connection scope has closed;
                // the mail update depends on the rename having taken effect.
                if (1 == result && !string.IsNullOrEmpty(oldCLPAccount))
                {
                    // Reloading by the new name confirms the rename took effect and supplies the
                    // user object that UpdateUserInfo needs.
                    CALLEDOR_MembershipUser user = GetCMAccountUser(accountName);
                    m_log.DebugFormat("UpdateClpAccount: UserGuid={0}", user != null ? user.UserGuid : string.Empty);
                    if (user != null && !string.IsNullOrEmpty(user.UserGuid))
                    {
                        m_log.DebugFormat("UpdateClpAccount: update account name successfully");
                        user.MailAddress = mail;
                        // Passes false here, whereas UpdateOptAccount passes true after setting a
                        // password on the user.
                        calledorMembership.UpdateUserInfo(user, false);
                        m_log.DebugFormat("UpdateClpAccount: update mail successfully");
                    }
                    else
                    {
                        m_log.ErrorFormat("UpdateClpAccount: update mail failed, can't find out new account name, accountName={0}", accountName);
                        ret = SAAS_ERROR_CODE.UNKNOWN_ERROR;
                    }
                }
                else
                {
                    // Reached when the procedure's result is not 1 or no old name came back; the
                    // template and mail steps are then skipped.
                    m_log.ErrorFormat("UpdateClpAccount: update mail failed, can't find out new account name, accountName={0}", accountName);
                    ret = SAAS_ERROR_CODE.UNKNOWN_ERROR;
                }
            }
            else
            {
                // The name is already used by a SuperUser or Local account, so nothing is changed.
                m_log.ErrorFormat("UpdateClpAccount: update password failed, the same account name has existed for the other user, accountName={0}", accountName);
                ret = SAAS_ERROR_CODE.INVLAID_PARAMTER;
            }

            m_log.DebugFormat("UpdateClpAccount: leave function");
            return ret;
        }

        /// <summary>
        /// Renames the SuperUser (Category 1) account and sets its password. The new name is
        /// rejected with INVLAID_PARAMTER if it already exists as an EPAS_CLP or Local account.
        /// After the rename, the user is reloaded by the new name; if the reload fails,
        /// UNKNOWN_ERROR is returned. There is no try/catch, so database exceptions reach the
        /// caller.
        /// </summary>
        public static SAAS_ERROR_CODE UpdateOptAccount(string accountName, string password)
        {
            m_log.DebugFormat("UpdateOptAccount: enter function, accountName={0}", accountName);
            var ret = SAAS_ERROR_CODE.SUCCESS;
            var dbConfig = new DBConfig();
            var connStr = dbConfig.GetTMCMDBConnStr();
            var calledorMembership = new CALLEDOR_MembershipProvider();
            calledorMembership.ConnectionString = connStr;
            if (!calledorMembership.IsUserExist(accountName, (int)CALLEDOR_ACCOUNT_CATEGORY.EPAS_CLP) &&
                    !calledorMembership.IsUserExist(accountName, (int)CALLEDOR_ACCOUNT_CATEGORY.Local))
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    // Changes ID on every tb_Account row with Category 1 and Type 1; the number of
                    // rows affected is not checked.
                    string changeName = "UPDATE dbo.tb_Account SET ID=@OPTAccount WHERE Category=1 AND Type=1";

                    using (SqlCommand cmd = new SqlCommand(changeName, conn))
                    {
                        conn.Open();

                        cmd.CommandType = CommandType.Text;
                        cmd.CommandTimeout = SQL_EXEC_TIMEOUT_IN_SEC; // seconds

                        cmd.Parameters.Add("@OPTAccount", SqlDbType.NVarChar, 256).Value = accountName;

                        cmd.ExecuteNonQuery();
                    }
                }
                m_log.DebugFormat("UpdateOptAccount: after updating account name");
                // Reloading by the new name is how the method confirms the rename; a null user or
                // empty UserGuid means the rename did not take effect.
                var user = GetCMAccountUser(accountName);
                m_log.DebugFormat("UpdateOptAccount: UserGuid={0}", user != null ? user.UserGuid : string.Empty);
                if (user != null && !string.IsNullOrEmpty(user.UserGuid))
                {
                    m_log.DebugFormat("UpdateOptAccount: update account name successfully");
                    // The password is passed through GetMD5Hash before SetModifiedPwd, and
                    // UpdateUserInfo is then called with true.
                    user.SetModifiedPwd(CALLEDORHashAlgorithm.GetMD5Hash(password));
                    calledorMembership.UpdateUserInfo(user, true);
                    m_log.DebugFormat("UpdateOptAccount: password successfully");
                }
                else
                {
                    m_log.ErrorFormat("UpdateOptAccount: update password failed, can't find out new account name, accountName={0}", accountName);
                    ret = SAAS_ERROR_CODE.UNKNOWN_ERROR;
                }
            }
            else
            {
                m_log.ErrorFormat("UpdateOptAccount: update password failed, the same account name has existed for the other user, accountName={0}", accountName);
                ret = SAAS_ERROR_CODE.INVLAID_PARAMTER;
            }

            m_log.DebugFormat("UpdateOptAccount: leave function");
            return ret;
        }

        #endregion - Functions -
    }
}
