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

        // GenerateNodeInfo and GetPageApInfo: written from their callers (025 single sign-on, 144 deploy, 149 deploy):
        // the node a console page acts on, and the "page ap info" XML (144) that carries it with the user's login token
        // to a managed product.

        /// <summary>The node as one XML element of the values given.</summary>
        public void GenerateNodeInfo(ref string nodeInfo, AlmeZo.TMCM.Utilities.WebUtilities.eNode_Type nodeType, string nodeName, string nodeGuid,
            int commandID, string productID, string entityID, string menuVersion, int treeView)
        {
            nodeInfo = new System.Xml.Linq.XElement("NodeInfo", new System.Xml.Linq.XAttribute("Type", (int)nodeType), new System.Xml.Linq.XAttribute("Name", nodeName ?? ""),
                new System.Xml.Linq.XAttribute("Guid", nodeGuid ?? ""), new System.Xml.Linq.XAttribute("CommandID", commandID), new System.Xml.Linq.XAttribute("ProductID", productID ?? ""),
                new System.Xml.Linq.XAttribute("EntityID", entityID ?? ""), new System.Xml.Linq.XAttribute("MenuVersion", menuVersion ?? ""),
                new System.Xml.Linq.XAttribute("TreeView", treeView)).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        /// <summary>The user, the login token and the node info in one ApInfo element; an empty node info gives an empty ApInfo.</summary>
        public void GetPageApInfo(ref string apInfo, ref string loginToken, ref string nodeInfo)
        {
            if (string.IsNullOrEmpty(nodeInfo))
            {
                apInfo = string.Empty;
                return;
            }
            apInfo = new System.Xml.Linq.XElement("ApInfo", new System.Xml.Linq.XAttribute("UserName", UserName ?? ""), new System.Xml.Linq.XAttribute("UserGuid", UserGuid ?? ""),
                new System.Xml.Linq.XAttribute("LoginToken", loginToken ?? ""), System.Xml.Linq.XElement.Parse(nodeInfo)).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }
    }
}
