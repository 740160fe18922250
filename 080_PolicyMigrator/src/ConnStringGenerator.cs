/*
 * Builds a SQL Server connection string from the product's installation: the user ID and encrypted
 * password come from DataSource.xml under the home directory, and the server name, database name
 * and Windows-account switch come from the registry key in Global. GetConnectionString fills the
 * four fields through GetDatabaseConnectionInfo before choosing integrated security or SQL
 * credentials, so the fields hold nothing useful until that call runs.
 */
using System;
using System.Data.SqlClient;
using System.Xml.XPath;
using Microsoft.Win32;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace PolicyMigrator
{
    public class ConnStringGenerator
    {
        private string m_server;
        private string m_dbName;
        private string m_uid;
        private string m_pwd;

        public ConnStringGenerator()
        {
        }

        public string GetConnectionString()
        {
            try
            {
                GetDatabaseConnectionInfo();
                if (IsUsingWinAccount())
                {
                    Logger.Instance.Debug("Use win account to access database");
                    return String.Format(@"Server={0};Initial catalog={1};Integrated Security=SSPI", m_server, m_dbName);
                }
                else
                {
                    Logger.Instance.Debug("Use db account to access database");
                    return String.Format(@"Server={0};Initial catalog={1};User ID={2}; Password={3}", m_server, m_dbName, m_uid, m_pwd);
                }
            }
            catch (Exception exc)
            {
                // Any failure, such as a missing file, node or registry value, is logged and
                // yields an empty string, which callers must check for.
                Logger.Instance.Error(exc.ToString());
                return string.Empty;
            }       
        }     

        private void GetDatabaseConnectionInfo()
        {
            XPathNavigator xn = GetDataSourceXml().CreateNavigator();
            // If no /DataSource/Source node exists, SelectSingleNode returns null and the next
            // line throws, ending in the empty result of GetConnectionString.
            xn = xn.SelectSingleNode("/DataSource/Source");
            m_uid = xn.GetAttribute("ID", "");

            EncryptDecrypt endcTool = new EncryptDecrypt();
            m_pwd = endcTool.NewDecryptStr(xn.GetAttribute("Password", ""));

            m_server = GetCalledorServerInstance();
            m_dbName = GetCalledorDatabaseName();
        }

        private XPathDocument GetDataSourceXml()
        {
            string installPath = Global.GetCalledorHomeDirectory();
            Logger.Instance.Debug("The CALLEDOR's install path: " + installPath);

            XPathDocument docNav = new XPathDocument(installPath + @"\DataSource.xml");

            return docNav;
        }

        private string GetCalledorServerInstance()
        {
            return Registry.GetValue(Global.REGISTRY_KEY_PATH, "SQLServer", string.Empty).ToString();
        }

        private string GetCalledorDatabaseName()
        {
            return Registry.GetValue(Global.REGISTRY_KEY_PATH, "DBName", string.Empty).ToString();
        }

        private bool IsUsingWinAccount()
        {
            // SQLWinAccount must parse as an integer: "1" selects integrated security and "0" SQL
            // credentials, while an absent value gives the empty-string default and Convert throws
            // a FormatException.
            if (Convert.ToInt32(Registry.GetValue(Global.REGISTRY_KEY_PATH, "SQLWinAccount", string.Empty).ToString()) > 0)
            {
                return true;
            }

            return false;
        }
    }
}
