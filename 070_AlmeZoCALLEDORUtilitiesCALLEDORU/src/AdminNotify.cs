/*
 * Sends notification mails to administrators about two-factor setup, two-factor emergency use and
 * policy owner changes. The constructor runs two database reads: one collects the administrators'
 * mail addresses through a stored procedure, and one takes a name from the root row of the tree
 * node table. Both results are kept for the life of the object and are never refreshed. Each send
 * method checks that SMTP is enabled and that the list has addresses. It then reads the language
 * from the system configuration, loads localized templates from StringTable.xml, fills the
 * placeholders and mails every address one at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;

using log4net;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities
{
    public class AdminNotify
    {
        private ILog m_log = log4net.LogManager.GetLogger(typeof(AdminNotify));

        /// <summary>
        /// Read by both constructor queries, so it must be assigned before they run.
        /// </summary>
        private string m_connStr;
        private SMTPUitlity m_smtpUtil = null;
        /// <summary>
        /// Starts empty and is replaced in the constructor. GetAdministratorsMailAddresses returns
        /// a new list on every path, so the Count checks in the send methods never meet null.
        /// </summary>
        private List<string> m_adminMailList = new List<string>();
        /// <summary>
        /// Stays empty when the lookup fails. %CMSERVER% is then replaced with nothing and the
        /// mails are still sent.
        /// </summary>
        private string m_strCMServerName = null;

        /// <summary>
        /// The order matters: the connection string is stored first because both helper queries
        /// open their own SqlConnection from it. Query failures are logged inside the helpers, so
        /// the constructor does not throw because of them.
        /// </summary>
        public AdminNotify(string strConn)
        {
            m_connStr = strConn;

            // Created before the lookups and kept for every send. The send methods still check it
            // for null and ask IsSMTPSettingEnable on each call.
            m_smtpUtil = new SMTPUitlity();
            m_adminMailList = GetAdministratorsMailAddresses();
            m_strCMServerName = GetCMServerName();
        }

        /// <summary>
        /// Returns true when nothing is attempted (SMTP disabled or no addresses) or when every
        /// send succeeds. It returns false if any recipient fails or if loading the configuration
        /// or templates throws. A failure for one address does not stop mail to the rest.
        /// </summary>
        public bool Send2FAInitSetupNotifyMail(string strIssueUserName)
        {
            m_log.DebugFormat("Send2FAInitSetupNotifyMail: Send2FAInitSetupNotifyMail() >>>");
            bool bRet = true;
            try
            {
                // This guard is the only check before any file or config access. When it fails,
                // the method returns true without reading the string table.
                if (m_smtpUtil != null && m_smtpUtil.IsSMTPSettingEnable() && m_adminMailList.Count > 0)
                {
                    string strMailBody = string.Empty;
                    string strMailSubject = string.Empty;
                    string strTimeFormat = string.Empty;

                    SystemConfigurationXmlWrapper systemXml = new SystemConfigurationXmlWrapper(true);
                    // The configured language selects which translation StringTableXmlWrapper
                    // gives back for each ID below.
                    string strLanuage = systemXml.GetValueByParameterName("m_strTMS_Language");
                    // The configuration wrapper is released as soon as the one value is read. It
                    // is not needed for the rest of the method.
                    systemXml.ClearResource();

                    StringTableXmlWrapper stringTableXml = new StringTableXmlWrapper(strLanuage);
                    // The string table is read from the install directory reported by
                    // CommonRegistry, each time this method is called.
                    string strStringTable = Path.Combine(CommonRegistry.GetCalledorInstallPath(), "StringTable.xml");
                    stringTableXml.LoadFromFile(strStringTable);

                    // Each lookup gives an ID, a product section and a string group. Body, subject
                    // and time format all come from the TwoFactorUIString group.
                    strMailBody = stringTableXml != null ? 
                        stringTableXml.GetDisplayNameByID("ID_2FA_INIT_SETUP_NOTIFY_MAIL_BODY", "SLF_PRODUCT_TVCS", "TwoFactorUIString") : "ID_2FA_INIT_SETUP_NOTIFY_MAIL_BODY";

                    strMailSubject = stringTableXml != null ? 
                        stringTableXml.GetDisplayNameByID("ID_2FA_INIT_SETUP_NOTIFY_MAIL_TITLE", "SLF_PRODUCT_TVCS", "TwoFactorUIString") : "ID_2FA_INIT_SETUP_NOTIFY_MAIL_TITLE";

                    // The fallback pattern prints the date, a 24-hour time, the literal text GMT
                    // and the offset from UTC, such as GMT+08:00.
                    strTimeFormat = stringTableXml != null
                        ? stringTableXml.GetDisplayNameByID("ID_2FA_INIT_SETUP_NOTIFY_MAIL_BODY_TIME_FORMAT_WITH_TIMEZONE", "SLF_PRODUCT_TVCS", "TwoFactorUIString")
                        : "yyyy-MM-dd HH:mm:ss 'GMT'zzz";
                    // All three strings are read before this release, so the loop below uses only
                    // local copies.
                    if (stringTableXml != null)
                    {
                        stringTableXml.ClearResource();
                    }

                    // Each address gets its own try block. An exception for one recipient is
                    // logged and sets the result to false, and the loop then goes on to the next
                    // address.
                    foreach (string strMailAddr in m_adminMailList)
                    {
                        try
                        {
                            // Templates hold the two-character sequences backslash-r and
                            // backslash-n, and these are first turned into real CR and LF
                            // characters. After that, %CMSERVER%, %ACCOUNT% and %TIME% are filled.
                            // For example, "User %ACCOUNT%\n" with strIssueUserName "user1"
                            // becomes "User user1" followed by a newline. DateTime.Now gives local
                            // time and is read again for each recipient. An empty template gives
                            // an empty body that is still sent.
                            string strCurMailBody =
                                string.IsNullOrEmpty(strMailBody) ? string.Empty : strMailBody.Replace("\\r", "\r").Replace("\\n", "\n").Replace("%CMSERVER%", m_strCMServerName)
                                .Replace("%ACCOUNT%", strIssueUserName).Replace("%TIME%", DateTime.Now.ToString(strTimeFormat));

                            // The final false argument is passed to SendMail for every
                            // notification here. A false return counts as a failure without an
                            // exception.
                            if (m_smtpUtil.SendMail(strMailAddr, strMailSubject, strCurMailBody, false))
                            {
                                m_log.DebugFormat("Send2FAInitSetupNotifyMail: Send 2FA emergency code notification mail to '{0}' successfully.", strMailAddr);
                            }
                            else
                            {
                                m_log.DebugFormat("Send2FAInitSetupNotifyMail: Fail to send 2FA emergency code notification mail to '{0}'", strMailAddr);
                                bRet = false;
                            }
                        }
                        catch (Exception x)
                        {
                            m_log.ErrorFormat("Send2FAInitSetupNotifyMail: Fail to send 2FA emergency code notification mail to '{0}'. Exception={1}", strMailAddr, x.ToString());
                            bRet = false;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Reached when reading the configuration or the string table throws. In that case
                // no mail is sent and the method returns false.
                m_log.ErrorFormat("Send2FAInitSetupNotifyMail: Exception={0}", x.ToString());
                bRet = false;
            }
            m_log.DebugFormat("Send2FAInitSetupNotifyMail: Send2FAInitSetupNotifyMail() <<<");

            return bRet;
        }

        /// <summary>
        /// Follows the same flow and return rules as Send2FAInitSetupNotifyMail. Only the template
        /// IDs differ, which select the emergency notification texts.
        /// </summary>
        public bool Send2FAEmergenceyNotifyMail(string strIssueUserName)
        {
            m_log.DebugFormat("Send2FAEmergenceyNotifyMail: Send2FAEmergenceyNotifyMail() >>>");
            bool bRet = true;
            try
            {
                // When this guard fails the method returns true, the same as a full success.
                if (m_smtpUtil != null && m_smtpUtil.IsSMTPSettingEnable() && m_adminMailList.Count > 0)
                {
                    string strMailBody = string.Empty;
                    string strMailSubject = string.Empty;
                    string strTimeFormat = string.Empty;

                    SystemConfigurationXmlWrapper systemXml = new SystemConfigurationXmlWrapper(true);
                    string strLanuage = systemXml.GetValueByParameterName("m_strTMS_Language");
                    systemXml.ClearResource();

                    StringTableXmlWrapper stringTableXml = new StringTableXmlWrapper(strLanuage);
                    string strStringTable = Path.Combine(CommonRegistry.GetCalledorInstallPath(), "StringTable.xml");
                    stringTableXml.LoadFromFile(strStringTable);

                    strMailBody = stringTableXml != null ? 
                        stringTableXml.GetDisplayNameByID("ID_2FA_EMERGENCY_NOTIFY_MAIL_BODY", "SLF_PRODUCT_TVCS", "TwoFactorUIString") : "ID_2FA_EMERGENCY_NOTIFY_MAIL_BODY";

                    strMailSubject = stringTableXml != null ? 
                        stringTableXml.GetDisplayNameByID("ID_2FA_EMERGENCY_NOTIFY_MAIL_TITLE", "SLF_PRODUCT_TVCS", "TwoFactorUIString") : "ID_2FA_EMERGENCY_NOTIFY_MAIL_TITLE";

                    // If the looked-up format were empty, DateTime.ToString would fall back to its
                    // general format.
                    strTimeFormat = stringTableXml != null ?
                        stringTableXml.GetDisplayNameByID("ID_2FA_EMERGENCY_NOTIFY_MAIL_BODY_TIME_FORMAT_WITH_TIMEZONE", "SLF_PRODUCT_TVCS", "TwoFactorUIString")
                        : "yyyy-MM-dd HH:mm:ss 'GMT'zzz";
                    if (stringTableXml != null)
                    {
                        stringTableXml.ClearResource();
                    }

                    foreach (string strMailAddr in m_adminMailList)
                    {
                        try
                        {
                            // Line breaks are turned into real characters before the placeholders
                            // are filled, so any backslash sequence inside the user name is kept
                            // as it is.
                            string strCurMailBody =
                                string.IsNullOrEmpty(strMailBody) ? string.Empty : strMailBody.Replace("\\r", "\r").Replace("\\n", "\n").Replace("%CMSERVER%", m_strCMServerName)
                                .Replace("%ACCOUNT%", strIssueUserName).Replace("%TIME%", DateTime.Now.ToString(strTimeFormat));

                            if (m_smtpUtil.SendMail(strMailAddr, strMailSubject, strCurMailBody, false))
                            {
                                m_log.DebugFormat("Send2FAEmergenceyNotifyMail: Send 2FA emergency code notification mail to '{0}' successfully.", strMailAddr);
                            }
                            else
                            {
                                m_log.DebugFormat("Send2FAEmergenceyNotifyMail: Fail to send 2FA emergency code notification mail to '{0}'", strMailAddr);
                                bRet = false;
                            }
                        }
                        catch (Exception x)
                        {
                            // Exceptions from one recipient are kept inside this loop pass, so the
                            // remaining administrators are still mailed.
                            m_log.ErrorFormat("Send2FAEmergenceyNotifyMail: Fail to send 2FA emergency code notification mail to '{0}'. Exception={1}", strMailAddr, x.ToString());
                            bRet = false;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                m_log.ErrorFormat("Send2FAEmergenceyNotifyMail: Exception={0}", x.ToString());
                bRet = false;
            }
            m_log.DebugFormat("Send2FAEmergenceyNotifyMail: Send2FAEmergenceyNotifyMail() <<<");

            return bRet;
        }

        /// <summary>
        /// Mails every administrator about a change of policy owner. It returns false if any send
        /// fails and true if all sends succeed or nothing was attempted. Its templates come from
        /// the PolicyChangeOwnerMail group.
        /// </summary>
        public bool SendPolicyOwnerChangeNotifyMail(string strProductName, string strPolicyName, string strOldOwnerName, string strNewOwnerName, string strModifierName)
        {
            m_log.DebugFormat("SendPolicyOwnerChangeNotifyMail: SendPolicyOwnerChangeNotifyMail() >>>");
            bool bRet = true;
            try
            {
                if (m_smtpUtil != null && m_smtpUtil.IsSMTPSettingEnable() && m_adminMailList.Count > 0)
                {
                    SystemConfigurationXmlWrapper systemXml = new SystemConfigurationXmlWrapper(true);
                    string strLanuage = systemXml.GetValueByParameterName("m_strTMS_Language");
                    systemXml.ClearResource();

                    StringTableXmlWrapper stringTableXml = new StringTableXmlWrapper(strLanuage);
                    string strStringTable = Path.Combine(CommonRegistry.GetCalledorInstallPath(), "StringTable.xml");
                    stringTableXml.LoadFromFile(strStringTable);

                    string strMailBody = stringTableXml != null ? stringTableXml.GetDisplayNameByID("ID_MAIL_BODY", "SLF_PRODUCT_TVCS", "PolicyChangeOwnerMail") : "ID_MAIL_BODY";
                    string strMailSubject = stringTableXml != null ? stringTableXml.GetDisplayNameByID("ID_MAIL_SUBJECT", "SLF_PRODUCT_TVCS", "PolicyChangeOwnerMail") : "ID_MAIL_SUBJECT";
                    // Uses the same fallback time pattern as the two-factor mails.
                    string strTimeFormat = stringTableXml != null ? stringTableXml.GetDisplayNameByID("ID_MAIL_TIME_FORMAT", "SLF_PRODUCT_TVCS", "PolicyChangeOwnerMail") : "yyyy-MM-dd HH:mm:ss 'GMT'zzz";
                    if (stringTableXml != null)
                    {
                        stringTableXml.ClearResource();
                    }

                    foreach (string strMailAddr in m_adminMailList)
                    {
                        try
                        {
                            // Unlike the two-factor methods, only the paired sequence backslash-r
                            // backslash-n becomes CRLF, and that happens after the placeholders
                            // are filled. A lone backslash-n in the template stays as literal
                            // text, and the pair is also converted if it appears inside a
                            // substituted name.
                            string strCurMailBody =
                                string.IsNullOrEmpty(strMailBody) ? string.Empty : strMailBody.Replace("%CMSERVER%", m_strCMServerName)
                                .Replace("%PNAME%", strProductName).Replace("%POLICY%", strPolicyName)
                                .Replace("%NEW_OWNER%", strNewOwnerName).Replace("%OLD_OWNER%", strOldOwnerName)
                                .Replace("%MODIFIER%", strModifierName).Replace("%TIME%", DateTime.Now.ToString(strTimeFormat))
                                .Replace("\\r\\n", "\r\n");

                            if (m_smtpUtil.SendMail(strMailAddr, strMailSubject, strCurMailBody, false))
                            {
                                m_log.DebugFormat("SendChangePolicyOwnerNotification: Send policy owner change mail to '{0}' successfully.", strMailAddr);
                            }
                            else
                            {
                                m_log.DebugFormat("SendChangePolicyOwnerNotification: Fail to send policy onwer change mail to '{0}'", strMailAddr);
                                bRet = false;
                            }
                        }
                        catch (Exception x)
                        {
                            m_log.ErrorFormat("SendChangePolicyOwnerNotification: Fail to send policy onwer change mail to '{0}'. Exception={1}", strMailAddr, x.ToString());
                            bRet = false;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                m_log.ErrorFormat("SendPolicyOwnerChangeNotifyMail: Exception={0}", x.ToString());
                bRet = false;
            }
            m_log.DebugFormat("SendPolicyOwnerChangeNotifyMail: SendPolicyOwnerChangeNotifyMail() <<<");

            return bRet;
        }

        /// <summary>
        /// Runs dbo.sp_GetAdminMailList and reads its MailAddress column. Empty values and exact
        /// duplicates are skipped, and List.Contains compares strings in a case-sensitive way, so
        /// "A@x" and "a@x" are both kept. Any exception, including a missing column, gives an empty
        /// list instead of the addresses read so far.
        /// </summary>
        private List<string> GetAdministratorsMailAddresses()
        {
            m_log.DebugFormat("GetAdministratorsMailAddresses: GetAdministratorsMailAddresses() >>>");
            List<string> mailAddresses = new List<string>();
            try
            {
                using (SqlConnection conn = new SqlConnection(m_connStr))
                using (SqlCommand cmd = new SqlCommand("dbo.sp_GetAdminMailList", conn))
                {
                    conn.Open();

                    cmd.CommandType = CommandType.StoredProcedure;

                    using (DataTable dbTable = new DataTable())
                    using (SqlDataAdapter dbadapter = new SqlDataAdapter(cmd))
                    {
                        dbadapter.Fill(dbTable);

                        if (dbTable.Rows.Count > 0)
                        {
                            foreach (DataRow row in dbTable.Rows)
                            {
                                // A database null arrives as DBNull, whose ToString is empty, so
                                // IsNullOrEmpty is what filters out null addresses.
                                if (row["MailAddress"] != null && !string.IsNullOrEmpty(row["MailAddress"].ToString())
                                    && !mailAddresses.Contains(row["MailAddress"].ToString()))
                                {
                                    mailAddresses.Add(row["MailAddress"].ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // The list is thrown away so that a partly read result never reaches the send
                // methods.
                mailAddresses = new List<string>();
                m_log.ErrorFormat("GetAdministratorsMailAddresses: Exception={0}", x.ToString());
            }
            // The list is logged joined with commas, which makes the recipients visible in the
            // debug log.
            m_log.DebugFormat("GetAdministratorsMailAddresses: Mail list = {0}", string.Join(",", mailAddresses.ToArray()));
            m_log.DebugFormat("GetAdministratorsMailAddresses: GetAdministratorsMailAddresses() <<<");

            return mailAddresses;
        }

        /// <summary>
        /// Reads DisplayName from a tree node row with no parent and returns an empty string on any
        /// error or when there are no rows. If several rows have a null ParentGuid, TOP 1 without
        /// ORDER BY leaves the choice of row to SQL Server.
        /// </summary>
        private string GetCMServerName()
        {
            m_log.DebugFormat("GetCMServerName: GetCMServerName() >>>");
            string strName = string.Empty;
            try
            {
                // WITH(NOLOCK) reads without taking shared locks, so the name may come from data
                // that is not yet committed.
                string strSQL = string.Format("SELECT TOP 1 DisplayName FROM dbo.tb_TreeNode WITH(NOLOCK) WHERE ParentGuid IS NULL");
                using (SqlConnection conn = new SqlConnection(m_connStr))
                using (SqlCommand cmd = new SqlCommand(strSQL, conn))
                {
                    conn.Open();

                    cmd.CommandType = CommandType.Text;

                    using (DataTable dbTable = new DataTable())
                    using (SqlDataAdapter dbadapter = new SqlDataAdapter(cmd))
                    {
                        dbadapter.Fill(dbTable);

                        // A DBNull DisplayName passes this check and becomes an empty string
                        // through ToString.
                        if (dbTable.Rows.Count > 0 && dbTable.Rows[0]["DisplayName"] != null)
                        {
                            strName = dbTable.Rows[0]["DisplayName"].ToString();
                        }
                    }
                }
            }
            catch (SqlException x)
            {
                // SqlException is logged apart from other exceptions, but both give the same empty
                // result.
                m_log.ErrorFormat("GetCMServerName: SQL Exception={0}", x.ToString());
                strName = string.Empty;
            }
            catch (Exception x)
            {
                m_log.ErrorFormat("GetCMServerName: Exception={0}", x.ToString());
                strName = string.Empty;
            }
            m_log.DebugFormat("GetCMServerName: GetCMServerName() <<<");

            return strName;
        }
    }
}
