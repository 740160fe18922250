// Written from its caller (142 TMCMUserInfoService): the console user as the membership layer gives it.
// The membership classes of 028/082 (issue 10) are where CALLEDOR_MembershipUser belongs: that work
// joins this class with it.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership
{
    public class TMCM_MembershipUser
    {
        public enum UserCategory
        {
            LOCAL_USER = 0,
            AD_USER = 1,
            AD_GROUP_USER = 2
        }

        public string UserGuid { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string MailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string MobilePhoneNumber { get; set; }
        public string DomainName { get; set; }
        public string ADObjectGuid { get; set; }
        public string ADGroupName { get; set; }
        public bool IsImpersonatedADGroup { get; set; }
        public int Category { get; set; }
        public bool IsReadOnly { get; set; }
        public string MenuID { get; set; }
        public List<string> RoleNames { get; set; } = new List<string>();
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
