// Written from its callers (142's SDK services, 101, 141; 099's OpenIOC/STIX/YARA database utilities
// derive from DatabaseUtility): the data-access helpers of the TMCM API utility layer.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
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
        private SqlConnection m_Connection;
        private readonly List<SqlParameter> m_Parameters = new List<SqlParameter>();

        /// <summary>The command of the open connection; output parameters are read from it after a call.</summary>
        protected SqlCommand SQLCommand { get; private set; } = new SqlCommand();

        protected void OpenConnection()
        {
            m_Connection = new SqlConnection(m_ConnectionString);
            m_Connection.Open();
            SQLCommand.Connection = m_Connection;
        }

        /// <summary>An input parameter "@name"; size -1 is (max).</summary>
        protected void AddSqlParameter(string name, SqlDbType type, object value, int size = 0)
        {
            SqlParameter p = new SqlParameter("@" + name, type) { Value = value ?? DBNull.Value };
            if (size != 0)
                p.Size = size;
            m_Parameters.Add(p);
        }

        protected void AddSQLParameter(SqlParameter parameter)
        {
            m_Parameters.Add(parameter);
        }

        protected void ClearSQLParameters()
        {
            m_Parameters.Clear();
        }

        private void Prepare(string command, CommandType type)
        {
            SQLCommand.CommandText = command;
            SQLCommand.CommandType = type;
            SQLCommand.Parameters.Clear();
            SQLCommand.Parameters.AddRange(m_Parameters.ToArray());
        }

        /// <summary>One T per row (see ConvertToList); clearParameters drops the parameters afterwards.</summary>
        protected List<T> ExecuteSqlReaderWithObject<T>(string command, CommandType type, bool clearParameters) where T : new()
        {
            Prepare(command, type);
            DataTable dt = new DataTable();
            using (SqlDataReader reader = SQLCommand.ExecuteReader())
                dt.Load(reader);
            if (clearParameters)
            {
                ClearSQLParameters();
                SQLCommand.Parameters.Clear();
            }
            return ConvertToList<T>(dt);
        }

        protected int ExecuteSqlCommandNonQuery(string command, CommandType type, bool clearParameters)
        {
            Prepare(command, type);
            int rows = SQLCommand.ExecuteNonQuery();
            if (clearParameters)
            {
                ClearSQLParameters();
                SQLCommand.Parameters.Clear();
            }
            return rows;
        }

        public DatabaseUtility(string connectionString)
        {
            m_ConnectionString = connectionString;
        }

        /// <summary>One T per row; each column goes into the property of its name or DisplayName (DBNull stays default; a number into an enum).</summary>
        public List<T> ConvertToList<T>(DataTable dt) where T : new()
        {
            List<T> list = new List<T>();
            foreach (DataRow row in dt.Rows)
            {
                T item = new T();
                foreach (DataColumn col in dt.Columns)
                {
                    var prop = typeof(T).GetProperty(col.ColumnName) ?? Array.Find(typeof(T).GetProperties(), p =>
                        p.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), true) is System.ComponentModel.DisplayNameAttribute[] a
                        && a.Length > 0 && a[0].DisplayName == col.ColumnName);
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
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && m_Connection != null)
                m_Connection.Dispose();
        }
    }
}
