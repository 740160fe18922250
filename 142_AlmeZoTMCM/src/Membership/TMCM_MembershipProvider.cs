// Written from its caller (142 TMCMUserInfoService): the console user as the membership layer gives it.
// The user class itself is CALLEDOR_MembershipUser (028); TMCM_MembershipUser is its other name.
// CALLEDOR_MembershipProvider (144's name) is this provider; GetUser, IsUserExist, UpdateUserInfo written from 144's calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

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
    }
}
