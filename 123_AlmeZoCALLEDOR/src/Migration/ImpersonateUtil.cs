/*
 * Lazily builds one Windows logon token that the migration jobs impersonate while opening
 * connections or invoking methods. Only when the registry's SQL Windows-account value is "1" is an
 * account read from DataSource.xml in the configured home directory, its password decrypted and a
 * token created. Otherwise the property yields null and callers run under their own identity. The
 * result, null included, is computed once per process.
 */
using System;
using System.Linq;
using System.Xml.XPath;
using System.Windows;
using System.IO;
using Microsoft.Win32;
using System.Web.UI;
using System.Security.Principal;

using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.Migration
{
    class ImpersonateUtil
    {
        private static log4net.ILog m_log = Logger.Instance;
        private static string m_dbg = "ImpersonateUtil";
        public static ImpersonateUser.SafeTokenHandle ImpersonateUserToke
        {
            get
            {
                lock (m_objLock)
                {
                    // The flag, not the null check, stops retries: a skipped or failed lookup
                    // stores null and is never attempted again. The lock keeps concurrent first
                    // callers from creating two tokens.
                    if (!bImpersonateUserTokeGen && m_ImpersonateUserToke == null)
                    {
                        m_ImpersonateUserToke = GetImpersonateUserToken();
                        bImpersonateUserTokeGen = true;
                    }
                }
                return m_ImpersonateUserToke;
            }
        }
        private static object m_objLock = new object();
        private static ImpersonateUser.SafeTokenHandle m_ImpersonateUserToke = null;
        private static bool bImpersonateUserTokeGen = false;

        private static ImpersonateUser.SafeTokenHandle GetImpersonateUserToken()
        {
            string strSQLSvr = string.Empty;
            string strDBName = string.Empty;
            bool bWinAuthAcc = false;
            string strImpersUser = string.Empty;
            string strImpersUserPwd = string.Empty;
            ImpersonateUser.SafeTokenHandle oToke = null;

            RegistryKey oReg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\AlmeZo\\TVCS");
            if (oReg.GetValue("SQLServer") != null)
                strSQLSvr = (string)oReg.GetValue("SQLServer");

            strDBName = (string)oReg.GetValue("DBName");

            // A missing value, or any value other than the string "1", leaves Windows-account mode
            // off, so the method returns null.
            if (oReg.GetValue("SQLWinAccount") != null)
            {
                bWinAuthAcc = ((string)oReg.GetValue("SQLWinAccount") == "1");
            }
            if (bWinAuthAcc)
            {
                // If the home directory is empty, the account name and password stay empty and
                // token creation is still attempted with them.
                string strCMHome = (string)oReg.GetValue("HomeDirectory");
                // Get the impersonation account from DataSource.xml
                if (!string.IsNullOrEmpty(strCMHome))
                {
                    // Load DataSource.xml
                    using (StreamReader sr = new StreamReader(new FileStream(System.IO.Path.Combine(strCMHome,"DataSource.xml"),
                        FileMode.Open,
                        FileAccess.Read,
                        FileShare.ReadWrite)))
                    {
                        XPathDocument doc = new XPathDocument(sr);
                        XPathNodeIterator nav = doc.CreateNavigator().Select("/DataSource/Source");
                        if (nav == null)
                            return null;
                        // Only the first Source element is read; its ID attribute is the account
                        // and its Password attribute is passed through NewDecryptStr.
                        nav.MoveNext();
                        strImpersUser = nav.Current.GetAttribute("ID", "");
                        EncryptDecrypt oEncDec = new EncryptDecrypt();
                        strImpersUserPwd = oEncDec.NewDecryptStr(nav.Current.GetAttribute("Password", ""));
                    }
                }

                // domain\user => domain, user
                string[] idAndDomain = strImpersUser.Split(new char[] { '\\' });
                // For example "CORP\svc" gives domain "CORP" and user "svc", while "svc" alone
                // gives an empty domain and user "svc".
                string userName = idAndDomain[0];
                string domain = string.Empty;
                if (idAndDomain.Length > 1)
                {
                    domain = idAndDomain[0];
                    userName = idAndDomain[1];
                }

                int rc = ImpersonateUser.CreateWinAuthToken(userName,
                    domain,
                    strImpersUserPwd,
                    out oToke);
                // A non-zero rc is only logged with its code, and oToke is returned as
                // CreateWinAuthToken left it.
                if (rc == 0)
                {
                    m_log.InfoFormat("[{0}] Create impersonate token succeed! domain:{1}, user:{2}\n",
                            System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), domain, userName);
                }
                else
                {
                    m_log.ErrorFormat("[{0}] Create impersonate token failed!, LastError={1}\n",
                            System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), rc);
                }
            }
            return oToke;
        }
    }
}
