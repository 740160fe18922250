/*
 * Builds a SQL Server connection string from the registry and from a DataSource.xml file in the
 * home directory. GetConnectionString first fills the four private fields through
 * GetDatabaseConnectionInfo. It then picks Windows integrated security or a user ID and password,
 * depending on IsUsingWinAccount. Any exception along the way is printed, and the method returns
 * an empty string instead of throwing.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace InsertMergedTables
{
    public class ConnStringGenerator
    {
        public ConnStringGenerator()
        {

        }

        public string GetConnectionString()
        {
            string connString = string.Empty;

            try
            {
                // Must run before the Format calls below, which read the fields it sets.
                GetDatabaseConnectionInfo();

                if (IsUsingWinAccount())
                {
                    Console.WriteLine("Use win account to access database");
                    connString = String.Format("Server={0};Initial catalog={1};Integrated Security=SSPI", m_server, m_dbName);
                }
                else
                {
                    Console.WriteLine("Use db account to access database");
                    connString = String.Format("Server={0};Initial catalog={1};User ID={2}; Password={3}", m_server, m_dbName, m_uid, m_pwd);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return connString;
        }

        private void GetDatabaseConnectionInfo()
        {
            XPathNavigator nav = GetDataSourceXml().CreateNavigator();
            nav = nav.SelectSingleNode("/DataSource/Source");

            // If /DataSource/Source is absent, nav is null and this line throws;
            // GetConnectionString catches that exception.
            m_uid = nav.GetAttribute("ID", "");
            var encryptor = new EncryptDecrypt();
            m_pwd = encryptor.NewDecryptStr(nav.GetAttribute("Password", ""));
            m_server = Global.GetTmcmServerInstance();
            m_dbName = Global.GetTmcmDatabaseName();
        }

        private XPathDocument GetDataSourceXml()
        {
            string tmcm_path = Global.GetTmcmHomeDirectory();
            Console.WriteLine("The TMCM's install path: " + tmcm_path);
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are skipped and no external resources are resolved while the file is read.
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            XPathDocument xDoc;
            using (XmlReader reader = XmlReader.Create(tmcm_path + @"\DataSource.xml", settings))
            {
                xDoc = new XPathDocument(reader);
            }
            return xDoc;
        }

        public static bool IsUsingWinAccount()
        {
            // The registry string is converted to an integer, so "1" or any positive value selects
            // Windows authentication and "0" or a negative value selects the SQL login. A
            // non-numeric or empty value throws FormatException.
            if (0 >= Convert.ToInt32(Global.GetSQLWinAccount()))
            {
                return false;
            }
            return true;
        }

        private string m_server = string.Empty;
        private string m_dbName = string.Empty;
        private string m_uid = string.Empty;
        private string m_pwd = string.Empty;
    }
}
