// Stands in for DbConnPoolClrWrapper.DataSourceClass, the product's native/mixed wrapper that hands
// SystemConnectionStrings the SQL connection string. Builds it from the product's own settings, as
// the programs that read them do (parts 123, 081, 110): HKLM\SOFTWARE\AlmeZo\TVCS SQLServer, DBName,
// SQLWinAccount, HomeDirectory, and <HomeDirectory>/DataSource.xml /DataSource/Source @ID, @Password
// (stored with the product's EncryptDecrypt.NewEncryptStr, in Security.dll, reached by name because
// Security.dll references this library).
using System;
using System.Data.SqlClient;
using System.IO;
using System.Xml.XPath;
using Microsoft.Win32;

namespace DbConnPoolClrWrapper
{
    public class DataSourceClass
    {
        const string Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";

        public string GetSQLConnectionString()
        {
            var source = new XPathDocument(Path.Combine((string)Registry.GetValue(Key, "HomeDirectory", ""), "DataSource.xml"))
                .CreateNavigator().SelectSingleNode("/DataSource/Source");
            var crypt = Type.GetType("AlmeZo.CALLEDOR.Utilities.WebUtilities.EncryptDecrypt, Security", true);
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = (string)Registry.GetValue(Key, "SQLServer", ""),
                InitialCatalog = (string)Registry.GetValue(Key, "DBName", ""),
                IntegratedSecurity = (string)Registry.GetValue(Key, "SQLWinAccount", "0") == "1",
                UserID = source.GetAttribute("ID", ""),
                Password = (string)crypt.GetMethod("NewDecryptStr").Invoke(Activator.CreateInstance(crypt), new object[] { source.GetAttribute("Password", "") }),
            };
            return builder.ConnectionString;
        }
    }
}
