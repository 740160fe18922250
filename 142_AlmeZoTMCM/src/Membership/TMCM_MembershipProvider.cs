// Written from its callers (142 TMCMUserInfoService, 064 AccountCreator): the console user as the membership layer gives it.
// The user class itself is CALLEDOR_MembershipUser (028); TMCM_MembershipUser is its other name.
// CALLEDOR_MembershipProvider (144's name) is this provider; GetUser, IsUserExist, UpdateUserInfo written from 144's calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web.Security;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership
{
    /// <summary>The same user class as CALLEDOR_MembershipUser (028), under the name the TMCM parts use.</summary>
    public class TMCM_MembershipUser : CALLEDOR_MembershipUser
    {
    }

    public class CALLEDOR_MembershipProvider : TMCM_MembershipProvider
    {
    }

    public class TMCM_MembershipProvider
    {
        public string ConnectionString { get; set; }

        /// <summary>The v_UserInfo row of the user name; none gives null.</summary>
        public CALLEDOR_MembershipUser GetUser(string userName)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            using (SqlCommand cmd = new SqlCommand("SELECT TOP 1 UserGuid FROM v_UserInfo WITH(NOLOCK) WHERE UserName=@UserName", conn))
            {
                cmd.Parameters.AddWithValue("@UserName", userName);
                conn.Open();
                object guid = cmd.ExecuteScalar();
                return guid == null || guid == DBNull.Value ? null : GetUserByGuid(guid.ToString().Trim());
            }
        }

        public bool IsUserExist(string userName, int category)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM dbo.tb_Account WITH(NOLOCK) WHERE ID=@ID AND Category=@Category", conn))
            {
                cmd.Parameters.AddWithValue("@ID", userName);
                cmd.Parameters.AddWithValue("@Category", category);
                conn.Open();
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>Writes the mail address; with changePassword also the new password (its MD5, stored AES-256 encrypted).</summary>
        public void UpdateUserInfo(CALLEDOR_MembershipUser user, bool changePassword)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            using (SqlCommand cmd = new SqlCommand("UPDATE dbo.tb_UserInfo SET MailAddress=@MailAddress" +
                (changePassword ? ", Password=@Password" : "") + " WHERE UserGuid=@UserGuid", conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("@MailAddress", user.MailAddress ?? string.Empty);
                cmd.Parameters.AddWithValue("@UserGuid", user.UserGuid);
                if (changePassword)
                {
                    AESData aes = CALLEDORHashAlgorithm.GetAESKey(conn);
                    cmd.Parameters.AddWithValue("@Password", CALLEDORHashAlgorithm.EncryptAES256(user.GetModifiedPwd(), aes.AESKey, aes.AESIv));
                }
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>dbo.sp_TMCMSDK_QueryUserByGuid: the user row, then one row per role name; no user row gives null.</summary>
        public TMCM_MembershipUser GetUserByGuid(string userGuid)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            using (SqlCommand cmd = new SqlCommand("dbo.sp_TMCMSDK_QueryUserByGuid", conn) { CommandType = CommandType.StoredProcedure, CommandTimeout = 30 })
            {
                cmd.Parameters.AddWithValue("@UserGuid", userGuid);
                conn.Open();
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    if (!rdr.Read())
                        return null;
                    Func<string, string> s = c => rdr[c] == DBNull.Value ? null : Convert.ToString(rdr[c]);
                    TMCM_MembershipUser user = new TMCM_MembershipUser
                    {
                        UserGuid = userGuid, UserName = s("UserName"), FullName = s("FullName"), MailAddress = s("MailAddress"),
                        PhoneNumber = s("PhoneNumber"), MobilePhoneNumber = s("MobilePhoneNumber"), DomainName = s("DomainName"),
                        ADObjectGuid = s("ADObjectGuid"), Category = Convert.ToInt32(rdr["Category"]), IsReadOnly = Convert.ToBoolean(rdr["IsReadOnly"])
                    };
                    if (rdr.NextResult())
                        while (rdr.Read())
                            user.RoleNames.Add(rdr.GetString(0));
                    return user;
                }
            }
        }

        /// <summary>A console account (sp_InsertNewUser, as 106 and 144 create one); an ID already in tb_Account gives
        /// DuplicateUserName and null. The new user carries the Guid tb_Account gave it.</summary>
        public TMCM_MembershipUser TMCM_CreateSqlUser(string username, string password, string fullName, string mailAddress, string pagerNumber,
            string phoneNumber, string mobilePhoneNumber, string msn, bool isMustChangePassword, out MembershipCreateStatus status)
        {
            return CreateUser(username, password, fullName, mailAddress, pagerNumber, phoneNumber, mobilePhoneNumber, msn, true,
                (int)CALLEDOR_MembershipUser.UserCategory.LOCAL_USER, null, null, out status);
        }

        /// <summary>An Active Directory account: as TMCM_CreateSqlUser, category AD user (AD group for ObjectCategory.ADGroup),
        /// then its domain and AD object guid in tb_UserInfo.</summary>
        public TMCM_MembershipUser TMCM_CreateADUser(string username, string password, string fullName, string mailAddress, string phoneNumber,
            bool isActivate, string domainName, string adObjectGuid, string adBaseDN, AlmeZo.TMCM.Utilities.WebUtilities.ObjectCategory category,
            out MembershipCreateStatus status)
        {
            TMCM_MembershipUser user = CreateUser(username, password, fullName, mailAddress, "", phoneNumber, "", "", isActivate,
                (int)(category == AlmeZo.TMCM.Utilities.WebUtilities.ObjectCategory.ADGroup ? CALLEDOR_MembershipUser.UserCategory.AD_GROUP_USER
                    : CALLEDOR_MembershipUser.UserCategory.AD_USER), domainName, adObjectGuid, out status);
            if (user != null)
                user.ADBaseDN = adBaseDN;
            return user;
        }

        TMCM_MembershipUser CreateUser(string username, string password, string fullName, string mailAddress, string pagerNumber, string phoneNumber,
            string mobilePhoneNumber, string msn, bool isActivate, int category, string domainName, string adObjectGuid, out MembershipCreateStatus status)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                if (AccountGuid(conn, username) != null)
                {
                    status = MembershipCreateStatus.DuplicateUserName;
                    return null;
                }
                using (SqlCommand cmd = new SqlCommand("sp_InsertNewUser", conn) { CommandType = CommandType.StoredProcedure })
                {
                    cmd.Parameters.Add("@ID", SqlDbType.NVarChar, 64).Value = username;
                    cmd.Parameters.Add("@Type", SqlDbType.Int).Value = 1;
                    cmd.Parameters.Add("@Category", SqlDbType.Int).Value = category;
                    cmd.Parameters.Add("@DisplayName", SqlDbType.NVarChar, 64).Value = fullName ?? "";
                    cmd.Parameters.Add("@CreateTime", SqlDbType.DateTime).Value = DateTime.Now;
                    cmd.Parameters.Add("@CreatorGuid", SqlDbType.Char, 36).Value = "";
                    cmd.Parameters.Add("@CMGuid", SqlDbType.Char, 36).Value = "";
                    cmd.Parameters.Add("@Password", SqlDbType.NVarChar, 256).Value = password ?? "";
                    cmd.Parameters.Add("@MailAddress", SqlDbType.NVarChar, 256).Value = mailAddress ?? "";
                    cmd.Parameters.Add("@PagerNumber", SqlDbType.NVarChar, 256).Value = pagerNumber ?? "";
                    cmd.Parameters.Add("@PhoneNumber", SqlDbType.NVarChar, 256).Value = phoneNumber ?? "";
                    cmd.Parameters.Add("@MobilePhoneNumber", SqlDbType.NVarChar, 256).Value = mobilePhoneNumber ?? "";
                    cmd.Parameters.Add("@MSN", SqlDbType.NVarChar, 256).Value = msn ?? "";
                    cmd.Parameters.Add("@IsActivate", SqlDbType.Bit).Value = isActivate;
                    cmd.ExecuteNonQuery();
                }
                string guid = AccountGuid(conn, username);
                if (guid == null)
                {
                    status = MembershipCreateStatus.ProviderError;
                    return null;
                }
                if (domainName != null)
                    using (SqlCommand cmd = new SqlCommand("UPDATE tb_UserInfo SET DomainName = @DomainName, ADObjectGuid = @ADObjectGuid WHERE UserGuid = @UserGuid", conn))
                    {
                        cmd.Parameters.AddWithValue("@DomainName", domainName);
                        cmd.Parameters.AddWithValue("@ADObjectGuid", (object)adObjectGuid ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@UserGuid", guid);
                        cmd.ExecuteNonQuery();
                    }
                status = MembershipCreateStatus.Success;
                return new TMCM_MembershipUser { UserGuid = guid, UserName = username, FullName = fullName, MailAddress = mailAddress,
                    Category = category, DomainName = domainName, ADObjectGuid = adObjectGuid, IsActivate = isActivate };
            }
        }

        static string AccountGuid(SqlConnection conn, string username)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT Guid FROM tb_Account WHERE ID = @ID AND Type = 1", conn))
            {
                cmd.Parameters.Add("@ID", SqlDbType.NVarChar, 64).Value = username;
                object guid = cmd.ExecuteScalar();
                return guid == null || guid == DBNull.Value ? null : Convert.ToString(guid).Trim();
            }
        }

        /// <summary>Deletes the account row with this Guid (tb_Account.Guid); false when none was there.</summary>
        public bool DeleteUser(string userGuid)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            using (SqlCommand cmd = new SqlCommand("DELETE FROM tb_Account WHERE Guid = @Guid AND Type = 1", conn))
            {
                cmd.Parameters.Add("@Guid", SqlDbType.Char, 36).Value = userGuid;
                conn.Open();
                return cmd.ExecuteNonQuery() > 0;
            }
        }
    }
}
