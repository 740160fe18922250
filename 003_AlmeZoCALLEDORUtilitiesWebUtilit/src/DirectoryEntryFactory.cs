using System;
using System.DirectoryServices;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices.Enum;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public static class DirectoryEntryFactory
    {
        /// <summary>
        /// To get a DirectoryEntry. This DirectoryEntry can be used to modify the properties of the DirectoryEntry or reading the properties of AD object.
        /// </summary>
        /// <param name="adPath">Specify which AD OU that this DirectoryEntry want to bind to. Ex: LDAP://IP:Port/OU=MyOU,DC=domain,DC=local</param>
        /// <param name="username">The username of AD server that we want to login with.</param>
        /// <param name="password">The password of AD server that we want to login with. </param>
        /// <param name="adConnectType">Specify the type of connecting to LDAP. Ex: 'LDAP', 'GC', 'LDAP+GC', 'LDAPS', 'LDAPS+GC'</param>
        public static DirectoryEntry GetDirectoryEntryInstance(string adPath, string username, string password, ADServiceConnectType adConnectType, string folder = "")
        {
            m_log.InfoFormat("__AD__: Enter DirectoryEntry.GetDirectoryEntryInstance >>> adConnectType = {0}", adConnectType);
            Regex regex = new Regex("^(ldap)?(gc)?:\\/\\/", RegexOptions.IgnoreCase);
            //Remove ldap:// or gc://
            adPath = regex.Replace(adPath, "");

            // The port goes after the host, before any distinguished name part.
            int iDnStart = adPath.IndexOf('/');
            string strADPathFormat = iDnStart < 0 ? "{0}{1}:{2}"
                : "{0}" + adPath.Substring(0, iDnStart).Replace("{", "{{").Replace("}", "}}") + ":{2}" + adPath.Substring(iDnStart).Replace("{", "{{").Replace("}", "}}");
            string strADPath = "";
            string strDomainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            bool bWithSSL = false;

            switch (adConnectType)
            {
                case ADServiceConnectType.AD_CONNECT_TYPE_LDAP:

                    strADPath = string.Format(strADPathFormat, AdStringDefinition.STR_LDAP_PREFIX, adPath, 389);
                    

                    m_log.InfoFormat("__AD__: LDAP mode -> m_strADPath = {0}", strADPath);
                    break;
                case (ADServiceConnectType.AD_CONNECT_TYPE_LADP_SSL):

                    strADPath = string.Format(strADPathFormat, AdStringDefinition.STR_LDAP_PREFIX, adPath, 636);

                    bWithSSL = true;

                    m_log.InfoFormat("__AD__: LDAPS mode with SSL ->  m_strADPath = {0}", strADPath);
                    break;
                case ADServiceConnectType.AD_CONNECT_TYPE_GC:

                    // 3268 and 3269 are the global catalog ports, plain and SSL.
                    strADPath = string.Format(strADPathFormat, AdStringDefinition.STR_GC_PREFIX, adPath, 3268);

                    m_log.InfoFormat("__AD__: GC mode -> m_strADPath = {0}", strADPath);
                    break;
                case (ADServiceConnectType.AD_CONNECT_TYPE_GC_SSL):

                    strADPath = string.Format(strADPathFormat, AdStringDefinition.STR_GC_PREFIX, adPath, 3269);

                    bWithSSL = true;
                    
                    m_log.InfoFormat("__AD__: GC mode with SSL -> m_strADPath = {0}", strADPath);
                    break;
                // Unknown connect types fall back to plain LDAP on 389, the same as
                // AD_CONNECT_TYPE_LDAP.
                default:

                    strADPath = string.Format(strADPathFormat, AdStringDefinition.STR_LDAP_PREFIX, adPath, 389);
                                       
                    m_log.InfoFormat("__AD__: LDAP mode -> m_strADPath = {0}", strADPath);
                    break;
            }
            // The sub-folder is appended at the end, e.g. "host/OU=MyOU,DC=domain,DC=local" and
            // folder "X" give ".../host:389/OU=MyOU,DC=domain,DC=local/X".
            strADPath = string.IsNullOrEmpty(folder) ? strADPath : string.Format("{0}/{1}", strADPath, folder);
            DirectoryEntry directoryEntry = new DirectoryEntry(strADPath);

            // Credentials are set only when both are non-empty; otherwise the bind uses the
            // caller's current identity.
            if ((!string.IsNullOrEmpty(username)) && (!string.IsNullOrEmpty(password)))
            {
                directoryEntry.Username = username;
                directoryEntry.Password = password;

                // The password itself is never written to the log.
                m_log.InfoFormat("__AD__: Enter Init(strOuPath={0},strUsername={1},strPassword) >>>", adPath, username);
            }

            //Add encryption
            if (bWithSSL)
            {
                // Only the two SSL modes change AuthenticationType; the other modes keep the
                // DirectoryEntry default.
                directoryEntry.AuthenticationType = AuthenticationTypes.Secure | AuthenticationTypes.Encryption;
            }

            return directoryEntry;
        }

        private static log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(DirectoryEntryFactory));
    }
}
