// Written from its caller (142 TMCMUserInfoService): the console user as the membership layer gives it.
// The user class itself is CALLEDOR_MembershipUser (028); TMCM_MembershipUser is its other name.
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

    public class TMCM_MembershipProvider
    {
        public string ConnectionString { get; set; }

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
