// Written from its callers (about 26 parts read and set these members): the signed-in console user.
// TMCM_MembershipUser (142) is the same class under its other name.
using System;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership
{
    public enum UserFrom { Web, WebAPI, API, SQLServer, UniformAccount, ConnectSite, MobileBackend, MobileBackendC2 }

    public enum CALLEDOR_WebSecurityLevel { Low = 0, Medium = 1, Strict = 2 }

    public class CALLEDOR_MembershipUser
    {
        public enum UserCategory
        {
            LOCAL_USER = 0,
            AD_USER = 1,
            AD_GROUP_USER = 2
        }

        /// <summary>Code page (language) of the console's string tables.</summary>
        public static string CodePage { get; set; } = "en-US";
        public static int WebSecurityLevel { get; set; }

        private string m_modifiedPwd;
        private string m_oldPwd;

        public CALLEDOR_MembershipUser() { }

        // 054, 099 and 107 read the user name through a cast to System.Web.Security.MembershipUser.
        public static explicit operator System.Web.Security.MembershipUser(CALLEDOR_MembershipUser u) => new AsMembershipUser(u.UserName);
        private sealed class AsMembershipUser : System.Web.Security.MembershipUser
        {
            private readonly string m_name;
            public AsMembershipUser(string name) { m_name = name; }
            public override string UserName => m_name;
        }

        public CALLEDOR_MembershipUser(string strContentGuid, string strUserGuid, string strUserName, string strRoleDisplayName,
            string strDomainName, string strFullName, string strUserMail, string strPhoneNumber, string strMobilePhone,
            DateTime CreateDate, DateTime LastLoginDate, bool blAdminCheck, string strCreatorGuid, string strSysTreeRootGuid,
            int i32TypeCategoty, string strMemberofGroup, string strObjectGuid, string strBaseDB, UserFrom userFrom)
        {
            ProviderName = strContentGuid; UserGuid = strUserGuid; UserName = strUserName; RoleDisplayName = strRoleDisplayName;
            DomainName = strDomainName; FullName = strFullName; MailAddress = strUserMail; PhoneNumber = strPhoneNumber;
            MobilePhoneNumber = strMobilePhone; CreationDate = CreateDate; LastLoginDate = LastLoginDate; IsActivate = blAdminCheck;
            CreatorGuid = strCreatorGuid; CMGuid = strSysTreeRootGuid; Category = i32TypeCategoty; ADGroupName = strMemberofGroup;
            ADObjectGuid = strObjectGuid; ADBaseDN = strBaseDB; From = userFrom;
        }

        public string ProviderName { get; set; }
        public string UserGuid { get; set; }
        public string UserName { get; set; }
        public string RoleDisplayName { get; set; }
        public string NewRoleName { get; set; } = "";
        public List<string> RoleNames { get; set; } = new List<string>();
        public string FullName { get; set; }
        public string MailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string MobilePhoneNumber { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastLoginDate { get; set; }
        public bool IsActivate { get; set; }
        public string CreatorGuid { get; set; }
        public string CMGuid { get; set; }
        public int Category { get; set; }
        public string DomainName { get; set; }
        public string ADGroupName { get; set; }
        public string ADObjectGuid { get; set; }
        public string ADBaseDN { get; set; }
        public bool IsImpersonatedADGroup { get; set; }
        public bool IsReadOnly { get; set; }
        public string MenuID { get; set; }
        public int RowsPerPage { get; set; }
        public string LoginToken { get; set; }
        public UserFrom From { get; set; }

        public void SetUserName(string name) { UserName = name; }
        public void SetModifiedPwd(string pwd) { m_modifiedPwd = pwd; }
        public string GetModifiedPwd() { return m_modifiedPwd; }
        public void SetOldPassword(string pwd) { m_oldPwd = pwd; }
        public string GetOldPassword() { return m_oldPwd; }

        // Written from their callers (144 UpdateUtility, 025, 149): the node a console command targets, and the
        // page AP info (the user, the login token and that node) sent with it.
        public void GenerateNodeInfo(ref string strNodeInfo, AlmeZo.TMCM.Utilities.WebUtilities.eNode_Type eType, string strParentGuid, string strGuid,
            int iCommandID, string strProductID, string strEntityID, string strMenuVersion, int iTreeView)
        {
            strNodeInfo = new System.Xml.Linq.XElement("NodeInfo", new System.Xml.Linq.XAttribute("Type", (int)eType),
                new System.Xml.Linq.XAttribute("ParentGUID", strParentGuid ?? ""), new System.Xml.Linq.XAttribute("GUID", strGuid ?? ""),
                new System.Xml.Linq.XAttribute("CommandID", iCommandID), new System.Xml.Linq.XAttribute("ProductID", strProductID ?? ""),
                new System.Xml.Linq.XAttribute("EntityID", strEntityID ?? ""), new System.Xml.Linq.XAttribute("MenuVersion", strMenuVersion ?? ""),
                new System.Xml.Linq.XAttribute("TreeView", iTreeView)).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        public void GetPageApInfo(ref string strApInfo, ref string strLoginToken, ref string strNodeInfo)
        {
            if (string.IsNullOrEmpty(strLoginToken)) strLoginToken = LoginToken ?? "";
            strApInfo = new System.Xml.Linq.XElement("ApInfo", new System.Xml.Linq.XAttribute("UserName", UserName ?? ""),
                new System.Xml.Linq.XAttribute("LoginToken", strLoginToken), strNodeInfo ?? "").ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }
    }
}
