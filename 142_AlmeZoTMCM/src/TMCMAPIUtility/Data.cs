// Written from its callers (142's SDK services, 101, 141): the data-access helpers of the TMCM API
// utility layer.
using System;
using System.Collections.Generic;
using System.Data;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data
{
    public static class ConfigUtility
    {
        /// <summary>The console database (registry SQLServer/DBName + DataSource.xml, see SystemConnectionStrings).</summary>
        public static string GetConnectionString()
        {
            return new SystemConnectionStrings("/WebApp", "db_CMConnectionString").GetConnectionString();
        }

        /// <summary>The proxy to the outside from SystemConfiguration.xml; the password is stored encrypted.</summary>
        public static TMCMExternalProxySettings GetTMCMExternalProxySettings()
        {
            SystemConfigurationXmlWrapper sysXml = new SystemConfigurationXmlWrapper(true);
            int port;
            int.TryParse(sysXml.GetValueByParameterName("m_strProxyPort"), out port);
            string password = sysXml.GetValueByParameterName("m_strProxyPassword");
            return new TMCMExternalProxySettings
            {
                isEnable = sysXml.GetValueByParameterName("m_uiUseProxyToUpdate") == "1",
                type = sysXml.GetValueByParameterName("m_uiProxyProtocol").ToLower(),
                server = sysXml.GetValueByParameterName("m_strProxyServer"),
                port = port,
                account = sysXml.GetValueByParameterName("m_strProxyUserName"),
                password = password.Length > 0 ? new EncryptDecrypt().NewDecryptStr(password) : password
            };
        }
    }

    public class DatabaseUtility : IDisposable
    {
        protected readonly string m_ConnectionString;

        public DatabaseUtility(string connectionString)
        {
            m_ConnectionString = connectionString;
        }

        /// <summary>One T per row; each column goes into the property of its name (DBNull stays default; a number into an enum).</summary>
        public List<T> ConvertToList<T>(DataTable dt) where T : new()
        {
            List<T> list = new List<T>();
            foreach (DataRow row in dt.Rows)
            {
                T item = new T();
                foreach (DataColumn col in dt.Columns)
                {
                    var prop = typeof(T).GetProperty(col.ColumnName);
                    Type type = prop == null ? null : Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    if (prop != null && prop.CanWrite && row[col] != DBNull.Value)
                        prop.SetValue(item, type.IsEnum ? Enum.ToObject(type, row[col]) : Convert.ChangeType(row[col], type));
                }
                list.Add(item);
            }
            return list;
        }

        public void Dispose()
        {
        }
    }
}
