// RenmeNo.Commons: helpers of the engine, written from their callers (factories, repositories).
using System.Data.SqlClient;
using RenmeNo.Enums;

namespace RenmeNo.Commons
{
    public static class Utility
    {
        /// <summary>Connection string for the server (and database, when given) with SQL or Windows authentication.</summary>
        public static string GeneralSqlConnectionString(string server, string database, string account, string password, DataBaseMode mode)
        {
            var builder = new SqlConnectionStringBuilder { DataSource = server };
            if (!string.IsNullOrEmpty(database))
                builder.InitialCatalog = database;
            if (mode == DataBaseMode.Windows)
                builder.IntegratedSecurity = true;
            else
            {
                builder.UserID = account;
                builder.Password = password;
            }
            return builder.ConnectionString;
        }

        /// <summary>Whether the server holds a database of this name.</summary>
        public static bool IsDatabaseExisting(string connectionString, string database)
        {
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = @name", conn))
            {
                cmd.Parameters.AddWithValue("@name", database);
                conn.Open();
                return System.Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }
    }

    public static class StringExtension
    {
        public static string xFormatOf(this string format, params object[] args) { return string.Format(format, args); }
    }

    public static class SqlConnectionExtension
    {
        /// <summary>Opens the connection as the current identity (the factories impersonate around it).</summary>
        public static void OpenWithImpersonated(this SqlConnection conn) { conn.Open(); }
    }

    /// <summary>The odbcconf.exe of each registry view (argument OdbcConfType of IExecCommand.OdbcConf).</summary>
    public static class OdbcConfType
    {
        public const string Bit32 = "C:\\Windows\\SysWOW64\\odbcconf.exe";
        public const string Bit64 = "C:\\Windows\\System32\\odbcconf.exe";
    }
}
