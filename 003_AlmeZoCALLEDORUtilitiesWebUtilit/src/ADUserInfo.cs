/*
 * Collects a directory user's GUID, SID, account name, display name, DN, manager DN, OU DN, proxy
 * mail addresses and extra attributes.
 */
using System;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class ADUserInfo
    {
        /// <summary>
        /// New instances start invalid, with an empty proxy mail list and AccountControl 0;
        /// ExtraInfo and the string fields stay null until set.
        /// </summary>
        public ADUserInfo() { IsValid = false; ProxyMail = new List<ADProxyMail>(); AccountControl = 0; }
        public bool IsValid { get; set; }
        public string DN { get; set; }
        public string ObjGuid { get; set; }
        public string Domain { get; set; }
        public string AccountName { get; set; }
        public string Type { get; set; }
        public string ManagerDN { get; set; }
        public string DisplayName { get; set; }
        public string OuDN { get; set; }
        public List<ADProxyMail> ProxyMail { get; set; }
        public ADExtraInfo ExtraInfo { get; set; }
        public string RootDomain { get; set; }
        public string SID { get; set; }
        public int AccountControl { get; set; }
    }
}
