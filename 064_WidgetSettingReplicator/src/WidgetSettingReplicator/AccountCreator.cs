/*
 * Copies one existing account's role, permission value and selected resource nodes onto newly
 * created AD or SQL accounts. The constructor reads the three source values from SQL and caches
 * them, and it looks up the source GUID in Program.m_dictTMCM_Account, so that dictionary must
 * already hold the source user name. AddNewADAccount and AddNewSQLAccount create the user through
 * TMCM_MembershipProvider, then UpdatePermission applies the cached permission and nodes, then
 * AddUserToRole assigns the role. The static AD helpers translate between NT4 names, distinguished
 * names and object GUIDs. Most failure paths log the error, print a console message and call
 * CreateAccountRollback or Program.Rollback, then return a default value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.DirectoryServices;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.Xml.XPath;
using System.Configuration;
using log4net;
using System.IO;
using System.Reflection;
using System.Web.Security;
using System.Security.Cryptography;
using AlmeZo.TMCM.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using System.Configuration.Provider;

namespace WidgetSettingReplicator
{
    class AccountCreator
    {
        public const string SYSTEM_DATABASE_CONNECTION_STRING = "db_CMConnectionString";
        /// <summary>
        /// This role is excluded when the source role is read, so the role that gets copied is one
        /// of the source account's other roles.
        /// </summary>
        private const string m_strDefaultUserRole = "_DefaultUsers";

        public string m_strSourceAccountUserName;
        /// <summary>
        /// The Permission value from the first tb_AccountResourceRelation row of the source
        /// account, or 0 if that read failed.
        /// </summary>
        public int m_iSourceAccountPermission;
        public string m_strSourceAccountRole;
        /// <summary>
        /// The ResourceGuid of every tb_AccountResourceRelation row for the source account.
        /// UpdatePermission grants these nodes to the new user.
        /// </summary>
        public string[] m_astrSourceAccountSelectedNodes;
        public bool m_bIsADAccount = false;
        public System.Configuration.Configuration m_config;
        public NameValueCollection myParamsCollection;
        /// <summary>
        /// The three queries run in this order during construction. A source name missing from
        /// Program.m_dictTMCM_Account raises KeyNotFoundException inside the permission and node
        /// queries, and their catch blocks call Program.Rollback. A null name fails at Contains
        /// before any query runs.
        /// </summary>
        public AccountCreator(string strSourceAccountName)
        {
            if (strSourceAccountName.Contains("\\"))
                m_bIsADAccount = true;

            m_strSourceAccountUserName = strSourceAccountName;
            m_strSourceAccountRole = GetSourceAccountRole();
            m_iSourceAccountPermission = GetSourceAccountPermission();
            m_astrSourceAccountSelectedNodes = GetSourceAccountSelectedNodes();
        }

        /// <summary>
        /// This is the undo path for the account-creation and AD methods. For every user list in
        /// Program.m_dict_NewUsers, it finds each user's GUID by name and deletes that user. The
        /// finally block calls Program.Rollback on every exit. A ProviderException ends the delete
        /// loop early, and other exception types propagate once finally has run.
        /// </summary>
        public static void CreateAccountRollback()
        {
            Program.logger.DebugFormat("AccountCreator {0}: Enter >>>>>>>>>>>> ", MethodBase.GetCurrentMethod().Name);
            Program.GetUserAccountDict();
            SqlConnectionStringBuilder sqlConnectionStringBuilder = null; ;
            Program.PrepareConnection(ref sqlConnectionStringBuilder);

            TMCM_MembershipProvider TMCM_Provider = new TMCM_MembershipProvider();
            TMCM_Provider.ConnectionString = sqlConnectionStringBuilder.ConnectionString;
            try
            {
                foreach (KeyValuePair<string, List<TMCM_MembershipUser>> pairUsers in Program.m_dict_NewUsers)
                {
                    foreach (TMCM_MembershipUser user in pairUsers.Value)
                    {
                        // A false return means the provider deleted nothing for that GUID. The
                        // user is logged and the loop continues, so one missing user does not stop
                        // the rollback.
                        if (!TMCM_Provider.DeleteUser(Program.m_dictTMCM_Account[user.UserName]))
                        {
                            Program.logger.DebugFormat("ERROR:[Rollback delete user] User account doesn't exist in TMCM, skip it. AccountCreator: {0}", MethodBase.GetCurrentMethod().Name);
                        }
                    }
                }

            }
            catch (ProviderException LC_Exception)
            {
                Program.logger.DebugFormat("ERROR: AccountCreator: {0}: {1} ", MethodBase.GetCurrentMethod().Name, LC_Exception.ToString());
            }
            finally
            {
                Program.logger.DebugFormat("{0}: Leave <<<<<<<<<<<< ", MethodBase.GetCurrentMethod().Name);
                Program.Rollback();
            }

        }

        private int GetSourceAccountPermission()
        {
            Program.logger.DebugFormat("AccountCreator {0}: Enter >>>>>>>>>>>> ", MethodBase.GetCurrentMethod().Name);
            SqlConnectionStringBuilder sqlConnectionStringBuilder = null; ;
            Program.PrepareConnection(ref sqlConnectionStringBuilder);
            string strSourceAccountPermission = null;
            int iSourceAccountPermission = 0;
            try
            {
                using (SqlConnection cn = new SqlConnection(sqlConnectionStringBuilder.ConnectionString))
                {
                    DataTable dt = new DataTable();
                    cn.Open();
                    using (SqlCommand sql_cmdGetSourceAccountPermission = new SqlCommand("SELECT Permission FROM tb_AccountResourceRelation WHERE AccountGuid = @SourceAccountGUID", cn))
                    {
                        // This lookup throws KeyNotFoundException when the source name is not in
                        // the dictionary. The catch below handles that exactly like a SQL failure.
                        sql_cmdGetSourceAccountPermission.Parameters.Add(new SqlParameter("SourceAccountGUID", Program.m_dictTMCM_Account[m_strSourceAccountUserName]));
                        SqlDataAdapter da = new SqlDataAdapter(sql_cmdGetSourceAccountPermission);
                        da.Fill(dt);
                    }

                    foreach (DataRow dr in dt.Rows)
                    {
                        strSourceAccountPermission = dr["Permission"].ToString();
                        break;//only need the top one.
                    }
                }
                // An empty result is turned into an exception so the no-row case shares the catch
                // with SQL errors, and a non-numeric value reaches it through Convert.ToInt32. For
                // example, a first row of "7" returns 7, while no rows returns 0 after
                // Program.Rollback.
                if (strSourceAccountPermission == null || strSourceAccountPermission == "")
                {
                    throw (new Exception());
                }
                else
                {
                    iSourceAccountPermission = Convert.ToInt32(strSourceAccountPermission);
                }
            }
            catch (Exception exSQL)
            {
                string strMsg = "Unable to query source account permissions. A connection error occurred. Verify that Control Manager is connected to the SQL Server and try again. Process aborted.";
                Console.WriteLine(strMsg);
                strMsg = string.Format("ERROR:When query source account permission from SQL database:{0}", exSQL.ToString());
                Program.logger.Debug(strMsg);
                Program.Rollback();
            }
            Program.logger.DebugFormat("AccountCreator {0}: Leave <<<<<<<<<<< ", MethodBase.GetCurrentMethod().Name);
            return iSourceAccountPermission;
        }

        private string GetSourceAccountRole()
        {
            Program.logger.DebugFormat("AccountCreator {0}: Enter >>>>>>>>>>>> ", MethodBase.GetCurrentMethod().Name);
            SqlConnectionStringBuilder sqlConnectionStringBuilder = null; ;
            Program.PrepareConnection(ref sqlConnectionStringBuilder);
            string strSourceAccountRole = null;
            try
            {
                using (SqlConnection cn = new SqlConnection(sqlConnectionStringBuilder.ConnectionString))
                {
                    DataTable dt = new DataTable();
                    cn.Open();
                    // Only roles other than _DefaultUsers are read, and only the first returned
                    // row is kept. With no such row the method throws into its own catch and
                    // returns null.
                    using (SqlCommand sql_cmdGetSourceAccountRole = new SqlCommand("SELECT RoleName FROM v_UsersInRoles WHERE UserName = @SourceAccountName AND RoleName <> @DefaultUsers", cn))
                    {
                        sql_cmdGetSourceAccountRole.Parameters.Add(new SqlParameter("SourceAccountName", m_strSourceAccountUserName));
                        sql_cmdGetSourceAccountRole.Parameters.Add(new SqlParameter("DefaultUsers", m_strDefaultUserRole));
                        SqlDataAdapter da = new SqlDataAdapter(sql_cmdGetSourceAccountRole);
                        da.Fill(dt);
                    }

                    foreach (DataRow dr in dt.Rows)
                    {

                        strSourceAccountRole = dr["RoleName"].ToString();
                        break;//only need the top one.
                    }
                }
                if (strSourceAccountRole == null || strSourceAccountRole == "")
                {
                    throw (new Exception());
                }
            }
            catch (Exception exSQL)
            {
                string strMsg = "Unable to query source account role. A connection error occurred. Verify that Control Manager is connected to the SQL Server and try again. Process aborted.";
                Console.WriteLine(strMsg);
                strMsg = string.Format("ERROR:When query source account role from SQL database:{0}", exSQL.ToString());
                Program.logger.Debug(strMsg);
                Program.Rollback();
            }
            Program.logger.DebugFormat("AccountCreator {0}: Leave <<<<<<<<<<< ", MethodBase.GetCurrentMethod().Name);
            return strSourceAccountRole;
        }

        private string[] GetSourceAccountSelectedNodes()
        {
            Program.logger.DebugFormat("AccountCreator {0}: Enter >>>>>>>>>>>> ", MethodBase.GetCurrentMethod().Name);
            List<string> list_strSourceAccountSelectedNodes = new List<string>();
            SqlConnectionStringBuilder sqlConnectionStringBuilder = null; ;
            Program.PrepareConnection(ref sqlConnectionStringBuilder);
            try
            {
                using (SqlConnection cn = new SqlConnection(sqlConnectionStringBuilder.ConnectionString))
                {
                    DataTable dt = new DataTable();
                    cn.Open();
                    using (SqlCommand sql_cmdGetSourceAccountRole = new SqlCommand("SELECT ResourceGuid FROM tb_AccountResourceRelation WHERE AccountGuid = @SourceAccountGUID", cn))
                    {
                        sql_cmdGetSourceAccountRole.Parameters.Add(new SqlParameter("SourceAccountGUID", Program.m_dictTMCM_Account[m_strSourceAccountUserName]));
                        SqlDataAdapter da = new SqlDataAdapter(sql_cmdGetSourceAccountRole);
                        da.Fill(dt);
                    }
                    // Every returned row is kept. If Fill fails, the catch runs Program.Rollback
                    // and an empty array is returned.
                    foreach (DataRow dr in dt.Rows)
                    {
                        list_strSourceAccountSelectedNodes.Add(dr["ResourceGuid"].ToString());
                    }
                }
            }
            catch (Exception exSQL)
            {
                string strMsg = string.Format("ERROR:When query source account selected nodes from SQL database:{0}", exSQL.ToString());
                Console.WriteLine("Unable to query source account product tree. A connection error occurred. Verify that Control Manager is connected to the SQL Server and try again. Process aborted.");
                Program.logger.Debug(strMsg);
                Program.Rollback();
            }
            Program.logger.DebugFormat("AccountCreator {0}: Leave <<<<<<<<<<< ", MethodBase.GetCurrentMethod().Name);
            return list_strSourceAccountSelectedNodes.ToArray();
        }

        public static string GetADBaseDN(string DomainName, string UserName)
        {
            Program.logger.DebugFormat("AccountCreator {0}: Enter >>>>>>>>>>>> ", MethodBase.GetCurrentMethod().Name);
            string strADBaseDN = null;
            try
            {
                ActiveDs.ADSystemInfoClass objADSystemInfo = new ActiveDs.ADSystemInfoClass();
                ActiveDs.NameTranslateClass objNameTranslate = new ActiveDs.NameTranslateClass();
                objNameTranslate.Init((int)ActiveDs.ADS_NAME_INITTYPE_ENUM.ADS_NAME_INITTYPE_DOMAIN, DomainName);
                objNameTranslate.Set((int)ActiveDs.ADS_NAME_TYPE_ENUM.ADS_NAME_TYPE_NT4, DomainName + "\\" + UserName);
                strADBaseDN = objNameTranslate.Get((int)ActiveDs.ADS_NAME_TYPE_ENUM.ADS_NAME_TYPE_1779);
            }
            catch (System.Runtime.InteropServices.COMException LC_Exception)
            {
                string strMsg = string.Format("ERROR:Get ADBaseDN failed.");
                // ErrorCode is a signed int, so it is cast to uint to match the unsigned hex
                // HRESULT labels. Each listed code prints its own console message, and every other
                // code falls to the generic message.
                switch ((uint)LC_Exception.ErrorCode)
                {
                    case 0x80072116:
                        {
                            Program.logger.Debug(strMsg);
                            Program.logger.Debug(LC_Exception.ToString());
                            Console.WriteLine(string.Format("Unable to locate {0}\\{1} Active Directory account. Verify the access permissions to Active Directory and that the user account exists, and try again. Process aborted.", DomainName, UserName));
                            break;
                        }
                    case 0x8007054B:  //ERROR_NO_SUCH_DOMAIN
                        {
                            Program.logger.Debug(strMsg);
                            Program.logger.Debug(LC_Exception.ToString());
                            Console.WriteLine(string.Format("Unable to locate {0} Active Directory domain. Verify the access permissions to Active Directory and that the domain exists, and try again. Process aborted.", DomainName));
                            break;
                        }
                    default:
                        Program.logger.Debug(strMsg);
                        Program.logger.Debug(LC_Exception.ToString());
                        Console.WriteLine("Unable to connect to Active Directory. Contact AlmeZo Support. Process aborted.");
                        break;
                }
                // The rollback runs after any COM error, whichever case matched.
                CreateAccountRollback();
            }
            catch (UnauthorizedAccessException LC_Exception)
            {
                string strMsg = string.Format("ERROR:Get ADBaseDN failed.");
                Program.logger.Debug(strMsg);
                Program.logger.Debug(LC_Exception.ToString());
                Console.WriteLine("Access to Active Directory denied. Verify the access permissions to Active Directory and try again. Process aborted.");
                CreateAccountRollback();
            }
            catch (Exception LC_Exception)
            {
                string strMsg = string.Format("ERROR:Get ADBaseDN failed.");
                Program.logger.Debug(strMsg);
                Program.logger.Debug(LC_Exception.ToString());
                Console.WriteLine("Unknown error of AD connection");
                CreateAccountRollback();
            }
            Program.logger.DebugFormat("AccountCreator {0}: Leave <<<<<<<<<<< ", MethodBase.GetCurrentMethod().Name);
            return strADBaseDN;
        }

        public static void GetNTAccountName(string strADbaseDN, ref string domain, ref string username)
        {
            Program.logger.DebugFormat("AccountCreator {0}: Enter >>>>>>>>>>>> ", MethodBase.GetCurrentMethod().Name);

            string ntOutput = null;
            try
            {
                ActiveDs.ADSystemInfoClass objADSystemInfo = new ActiveDs.ADSystemInfoClass();
                ActiveDs.NameTranslateClass objNameTranslate = new ActiveDs.NameTranslateClass();
                objNameTranslate.Init((int)ActiveDs.ADS_NAME_INITTYPE_ENUM.ADS_NAME_INITTYPE_DOMAIN, domain);
                objNameTranslate.Set((int)ActiveDs.ADS_NAME_TYPE_ENUM.ADS_NAME_TYPE_1779, strADbaseDN);
                ntOutput = objNameTranslate.Get((int)ActiveDs.ADS_NAME_TYPE_ENUM.ADS_NAME_TYPE_NT4);

                // If the output has no backslash, domain is already overwritten when the [1] index
                // throws. In that case username keeps its old value and the catch runs the
                // rollback.
                domain = ntOutput.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries)[0];
                username = ntOutput.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries)[1];
            }
            catch (Exception LC_Exception)
            {
                string strMsg = string.Format("ERROR:Get NTAccountName failed.");
                Console.WriteLine("Unable to access Active Directory. Verify that Control Manager can connect to Active Directory and try again. Process aborted.");
                Program.logger.Debug(strMsg);
                Program.logger.Debug(LC_Exception.ToString());
                CreateAccountRollback();
            }

            Program.logger.DebugFormat("AccountCreator {0}: Leave <<<<<<<<<<< ", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Searches the domain for the object whose sAMAccountName equals username. It stores that
        /// object's objectGUID as hex in ADObjectGUID and rewrites domain and username through
        /// GetNTAccountName on its DN. If nothing matches, all three ref values stay as they were
        /// passed in.
        /// </summary>
        public static void GetADObjectInfo(ref string ADObjectGUID, ref string domain, ref string username)
        {
            Program.logger.DebugFormat("AccountCreator {0}: Enter >>>>>>>>>>>> ", MethodBase.GetCurrentMethod().Name);
            try
            {
                DirectoryEntry objectEntry = null;
                objectEntry = new DirectoryEntry("LDAP://" + domain);
                DirectorySearcher search = null;
                search = new DirectorySearcher(objectEntry);
                // The name is escaped before it goes into the filter, so characters such as * or (
                // match literally instead of changing the filter's structure.
                search.Filter = "(&(objectClass=*)(sAMAccountName=" + EscapeLdapFilterValue(username) + "))";
                string[] propertiesToGet = { "objectguid", "distinguishedName" };
                foreach (string property in propertiesToGet)
                {
                    search.PropertiesToLoad.Add(property);
                }


                SearchResult singleProp = search.FindOne();

                if (singleProp != null)
                {
                    // These checks sit inside both loops, so the GUID is re-read and
                    // GetNTAccountName is re-run for every loaded value. With one value for each
                    // of the two properties, that happens twice, and each run may rewrite domain
                    // and username.
                    foreach (string property in propertiesToGet)
                    {
                        foreach (Object propertyValue in singleProp.Properties[property])
                        {
                            if (singleProp.Properties.Contains("objectguid"))
                            {
                                Program.logger.Debug("User GUID: " + BitConverter.ToString((byte[])singleProp.Properties["objectguid"][0]).Replace("-", String.Empty));
                                // BitConverter renders the GUID bytes in stored order as
                                // "0A-1B-...". Removing the dashes and lowercasing gives 32 hex
                                // digits, whose byte order differs from Guid.ToString for the same
                                // GUID.
                                ADObjectGUID = BitConverter.ToString((byte[])singleProp.Properties["objectguid"][0]).Replace("-", String.Empty).ToLower();
                            }
                            else
                            {
                                Program.logger.Debug(String.Format("{0,-20} : {1}",
                                  property, propertyValue.ToString()));
                            }
                            if (singleProp.Properties.Contains("distinguishedName"))
                            {
                                Program.logger.Debug("strBaseDN: " + singleProp.Properties["distinguishedName"][0].ToString());
                                GetNTAccountName(singleProp.Properties["distinguishedName"][0].ToString(), ref domain, ref username);
                            }
                            else
                            {
                                Program.logger.Debug(String.Format("{0,-20} : {1}",
                                  property, propertyValue.ToString()));
                            }
                        }
                    }
                }
                else
                {
                    Program.logger.DebugFormat("AccountCreator {0}:User not found!", MethodBase.GetCurrentMethod().Name);
                }
            }
            catch (Exception LC_Exception)
            {
                // domain and username in these messages may already hold the values rewritten by
                // GetNTAccountName.
                string strMsg = string.Format("ERROR:AD server connection failed or Target AD account {0}\\{1} is not existed in AD server.", domain, username);
                Console.WriteLine(string.Format("Unable to access Active Directory or the account {0}\\{1} in the TargetUsers field does not exist. Verify that Control Manager can connect to Active Directory and that the target account exists, and try again. Process aborted.", domain, username));
                Program.logger.Debug(strMsg);
                Program.logger.Debug(LC_Exception.ToString());
                CreateAccountRollback();
            }
            Program.logger.DebugFormat("AccountCreator {0}: Leave <<<<<<<<<<< ", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Replaces the five characters that are special in LDAP filter values with a backslash and
        /// their two-digit hex code. It works one character at a time, so an original backslash
        /// cannot merge with a later escape. For example, "a*b(c)" becomes "a\2ab\28c\29". Null and
        /// empty strings pass through unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            StringBuilder escaped = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Creates the AD-backed user as inactive. On success it copies the source permission and
        /// nodes, then adds the user to the source role. If the role is missing, AddUserToRole
        /// throws a ProviderException, which lands in the catch below together with provider
        /// errors.
        /// </summary>
        public enErrorAccountManagement AddNewADAccount(TMCM_MembershipUser editUser)
        {
            Program.logger.DebugFormat("AccountCreator {0}: Enter >>>>>>>>>>>> ", MethodBase.GetCurrentMethod().Name);

            SqlConnectionStringBuilder sqlConnectionStringBuilder = null; ;
            Program.PrepareConnection(ref sqlConnectionStringBuilder);

            TMCM_MembershipProvider TMCM_Provider = new TMCM_MembershipProvider();
            TMCM_Provider.ConnectionString = sqlConnectionStringBuilder.ConnectionString;

            MembershipCreateStatus createStatus = MembershipCreateStatus.Success;

            editUser.IsActivate = false;
            try
            {
                editUser = (TMCM_MembershipUser)TMCM_Provider.TMCM_CreateADUser(editUser.UserName, "", editUser.UserName, "",
                                                                                 "", editUser.IsActivate, editUser.DomainName,
                                                                                 editUser.ADObjectGuid, editUser.ADBaseDN, ObjectCategory.Group, out createStatus);
                if (editUser != null)
                {
                    UpdatePermission(editUser.UserGuid);
                    // The role is queried again here instead of being read from
                    // m_strSourceAccountRole, so it reflects the database at this moment and runs
                    // through its own error handling.
                    string return_strRole = GetSourceAccountRole();

                    AddUserToRole(editUser.UserName, return_strRole);
                    return enErrorAccountManagement.NO_ERROR;
                }
                else
                    return enErrorAccountManagement.FILL_IN_USERACCOUNT_FAIL;
            }
            catch (ProviderException)
            {
                CreateAccountRollback();
                return enErrorAccountManagement.NO_ERROR;
            }
        }

        public enErrorAccountManagement AddNewSQLAccount(TMCM_MembershipUser targetuser)
        {
            Program.logger.DebugFormat("AccountCreator {0}: Enter >>>>>>>>>>>> ", MethodBase.GetCurrentMethod().Name);
            bool isMustChange = true;

            SqlConnectionStringBuilder sqlConnectionStringBuilder = null; ;
            Program.PrepareConnection(ref sqlConnectionStringBuilder);

            TMCM_MembershipProvider TMCM_Provider = new TMCM_MembershipProvider();
            TMCM_Provider.ConnectionString = sqlConnectionStringBuilder.ConnectionString;

            MembershipCreateStatus createStatus = MembershipCreateStatus.Success;

            // The password is replaced by the lowercase hex of its MD5 hash before creation, so
            // the provider receives the hash. For example, "abc" becomes
            // "900150983cd24fb0d6963f7d28e17f72". ASCII encoding turns any non-ASCII character
            // into '?' before hashing.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(targetuser.GetModifiedPwd());
            using (MD5 md5 = MD5.Create())//using for implicit try/catch/finally and dispose
            {
                Byte[] hash = md5.ComputeHash(bytes);
                targetuser.SetModifiedPwd(BitConverter.ToString(hash).Replace("-", "").ToLower());
            }

            try
            {
                targetuser = (TMCM_MembershipUser)TMCM_Provider.TMCM_CreateSqlUser(targetuser.UserName, targetuser.GetModifiedPwd(), targetuser.UserName, "",
                                                                                "", "", "", "", isMustChange, out createStatus);
                if (targetuser != null)
                {
                    // Order matters: permissions are copied using the GUID of the user the
                    // provider returned, and only then is the role assigned by name.
                    UpdatePermission(targetuser.UserGuid);
                    string return_strRole = GetSourceAccountRole();

                    AddUserToRole(targetuser.UserName, return_strRole);
                    Program.logger.DebugFormat("AccountCreator {0} success!: Leave <<<<<<<<<<< ", MethodBase.GetCurrentMethod().Name);
                    return enErrorAccountManagement.NO_ERROR;
                }
                else
                {
                    Program.logger.DebugFormat("AccountCreator {0} failed!: Leave <<<<<<<<<<< ", MethodBase.GetCurrentMethod().Name);
                    return enErrorAccountManagement.FILL_IN_USERACCOUNT_FAIL;
                }
            }
            catch (ProviderException LC_Exception)
            {
                Program.logger.DebugFormat(LC_Exception.ToString());
                Program.logger.DebugFormat("AccountCreator {0}: Leave <<<<<<<<<<< ", MethodBase.GetCurrentMethod().Name);
                CreateAccountRollback();
                return enErrorAccountManagement.NO_ERROR;
            }

        }

        /// <summary>
        /// Throws KeyNotFoundException when the name has no entry.
        /// </summary>
        private string GetSourceAccountGUID(string strSourceAccountName)
        {
            return Program.m_dictTMCM_Account[strSourceAccountName];
        }
        /// <summary>
        /// Gives the new user the source account's cached permission value and node list through
        /// ACLProvider. The source account's READ group resources are passed as the group table.
        /// Failures are logged and trigger CreateAccountRollback but are not rethrown, so the
        /// caller still goes on to assign the role.
        /// </summary>
        private void UpdatePermission(string strUserGuid)
        {
            Program.logger.DebugFormat("AccountCreator {0}: Enter >>>>>>>>>>>> ", MethodBase.GetCurrentMethod().Name);

            string strSourceAccountUserName = m_strSourceAccountUserName;

            Program.logger.DebugFormat("strUserGuid:{0}", strUserGuid);

            SqlConnectionStringBuilder sqlConnectionStringBuilder = null; ;
            Program.PrepareConnection(ref sqlConnectionStringBuilder);

            int totalpermission = m_iSourceAccountPermission;
            string strRole = m_strSourceAccountRole;
            string[] strSourceAccountSelectedNodes = m_astrSourceAccountSelectedNodes;
            try
            {
                // The nodes pass through a StringCollection and are copied into a new array with
                // the same length and order before use.
                StringCollection strSelectedGroupGuid = new StringCollection();
                strSelectedGroupGuid.AddRange(strSourceAccountSelectedNodes);
                ACLProvider aclPro = new ACLProvider(ACLProvider.ACLProviderType.SystemDB);
                aclPro.Initial(sqlConnectionStringBuilder.ConnectionString);
                strSourceAccountSelectedNodes = new string[strSelectedGroupGuid.Count];
                strSelectedGroupGuid.CopyTo(strSourceAccountSelectedNodes, 0);

                DataTable DT_GroupList = aclPro.GetProductInfoGuidListTableByByUserGuidAndPermission(GetSourceAccountGUID(strSourceAccountUserName), ResourcePermission.READ, NodeFilterType.GROUP_RESOURCE);
                aclPro.UpdateUserResourcePermission(strUserGuid, strSourceAccountSelectedNodes, totalpermission, sqlConnectionStringBuilder.ConnectionString, DT_GroupList);
            }
            catch (Exception LC_Exception)
            {
                Program.logger.DebugFormat("{0}, Update failed.", LC_Exception.ToString());
                CreateAccountRollback();
            }

            Program.logger.DebugFormat("AccountCreator {0}: Leave <<<<<<<<<<< ", MethodBase.GetCurrentMethod().Name);
        }

        // Return true if role exists.
        public bool RoleExists(string rolename)
        {
            // Any count above zero, duplicates included, yields true. On a SqlException it calls
            // CreateAccountRollback and returns false. Names longer than the 64-character
            // parameter size are truncated before the comparison.
            Program.logger.DebugFormat("AccountCreator {0}: Enter >>>>>>>>>>>> ", MethodBase.GetCurrentMethod().Name);
            bool exists = false;
            SqlConnectionStringBuilder sqlConnectionStringBuilder = null; ;
            Program.PrepareConnection(ref sqlConnectionStringBuilder);

            SqlConnection conn = new SqlConnection(sqlConnectionStringBuilder.ConnectionString);
            SqlCommand cmd = new SqlCommand("SELECT COUNT([ID]) FROM tb_Account WHERE [ID] = @Rolename AND Type = 2 ", conn);
            cmd.Parameters.Add("@Rolename", SqlDbType.NVarChar, 64).Value = rolename;
            try
            {
                conn.Open();
                // ExecuteScalar returns the COUNT as a boxed int, which is why the direct cast
                // works.
                if ((int)cmd.ExecuteScalar() > 0)
                {
                    exists = true;
                }
            }
            catch (SqlException e)
            {
                Program.logger.Debug(string.Format("SQL Exception : Check the account type is exist in database fail! ", e));
                CreateAccountRollback();
            }
            finally
            {
                conn.Close();
            }
            Program.logger.DebugFormat("AccountCreator {0}: Leave <<<<<<<<<<< ", MethodBase.GetCurrentMethod().Name);
            return exists;
        }

        // Return true if user is in specified role
        public bool IsUserInRole(string username, string rolename)
        {
            // Follows the same pattern as RoleExists, but against v_UsersInRoles and matching both
            // user and role. A SqlException triggers a rollback and the method returns false.
            Program.logger.DebugFormat("AccountCreator {0}: Enter >>>>>>>>>>>> ", MethodBase.GetCurrentMethod().Name);
            bool isUserInRole = false;
            SqlConnectionStringBuilder sqlConnectionStringBuilder = null; ;
            Program.PrepareConnection(ref sqlConnectionStringBuilder);

            SqlConnection conn = new SqlConnection(sqlConnectionStringBuilder.ConnectionString);
            SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM v_UsersInRoles WHERE Username = @Username AND Rolename = @Rolename", conn);
            cmd.Parameters.Add("@Username", SqlDbType.NVarChar, 64).Value = username;
            cmd.Parameters.Add("@Rolename", SqlDbType.NVarChar, 64).Value = rolename;
            try
            {
                conn.Open();
                if ((int)cmd.ExecuteScalar() > 0)
                {
                    isUserInRole = true;
                }
            }
            catch (SqlException e)
            {
                Program.logger.DebugFormat(
                    string.Format("SQL Exception {0} : Is user, {1}, in specified account type : {2}. ",
                    e.ToString(), username, rolename));
                CreateAccountRollback();
            }
            finally
            {
                conn.Close();
            }
            Program.logger.DebugFormat("AccountCreator {0}: Leave <<<<<<<<<<< ", MethodBase.GetCurrentMethod().Name);
            return isUserInRole;
        }

        // Add specified user to specified role. A user can only be in one type of account at a time.
        public void AddUserToRole(string username, string rolename)
        {
            // Precondition: the role must exist. Otherwise a ProviderException is thrown before
            // any connection opens, and the AddNew methods catch it.
            Program.logger.DebugFormat("AccountCreator {0}: Enter >>>>>>>>>>>> ", MethodBase.GetCurrentMethod().Name);
            // Check to ensure role exists
            if (!RoleExists(rolename))
            {
                throw new ProviderException("Role name not found.");
            }

            SqlConnectionStringBuilder sqlConnectionStringBuilder = null; ;
            Program.PrepareConnection(ref sqlConnectionStringBuilder);

            SqlConnection conn = new SqlConnection(sqlConnectionStringBuilder.ConnectionString);
            SqlCommand cmd_user_insert = new SqlCommand("sp_InsertUserInRole", conn);

            cmd_user_insert.CommandType = CommandType.StoredProcedure;
            cmd_user_insert.Parameters.Add("@Username", SqlDbType.NVarChar, 64).Value = username;
            cmd_user_insert.Parameters.Add("@Rolename", SqlDbType.NVarChar, 64).Value = rolename;

            try
            {
                // This connection stays open while IsUserInRole opens a second connection of its
                // own for the membership check.
                conn.Open();

                // The insert is skipped when the user is already in the role, so calling this
                // twice does not insert twice.
                if (IsUserInRole(username, rolename))
                {
                    Program.logger.DebugFormat(
                        string.Format("Warning : {0}, User is already in role.", MethodBase.GetCurrentMethod().Name, rolename));
                }
                else
                {
                    cmd_user_insert.ExecuteNonQuery();
                }

            }
            catch (SqlException e)
            {
                // If the first rollback throws, it is attempted once more. An exception from the
                // second attempt leaves the method after the finally block runs.
                try
                {
                    CreateAccountRollback();
                }
                catch
                {
                    CreateAccountRollback();
                }
                Program.logger.DebugFormat(
                    string.Format("SQL Exception : Add user, {0}, in account type : {1}. ", username, rolename));
                Program.logger.DebugFormat(
                    string.Format("SQL Exception : {0} ", e.ToString()));
            }
            finally
            {
                Program.logger.DebugFormat("AccountCreator {0}: Leave <<<<<<<<<<< ", MethodBase.GetCurrentMethod().Name);
                conn.Close();
            }
            Program.logger.DebugFormat("AccountCreator {0}: Leave <<<<<<<<<<< ", MethodBase.GetCurrentMethod().Name);
        }

    }
}
