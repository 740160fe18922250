// MainInstallerMBA.Common.Utility: the wizard's helpers (input checks, SQL Server, IIS sites, disk,
// registry, addresses), written from their callers in the dialogs and MainInstaller.cs.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Text.RegularExpressions;
using MainInstallerMBA.Modules;
using Microsoft.Web.Administration;
using Microsoft.Win32;
using RenmeNo.Enums;

namespace MainInstallerMBA.Common
{
    public static class Utility
    {
        public static List<Site> GetWebSites() { return new ServerManager().Sites.ToList(); }

        public static Site GetWebSiteInfo(string name) { return GetWebSites().FirstOrDefault(s => s.Name == name); }

        /// <summary>Whether another site than this one already binds the port.</summary>
        public static bool CheckBindPortCollision(string siteName, int port)
        {
            return GetWebSites().Where(s => s.Name != siteName).SelectMany(s => s.Bindings).Any(b => b.EndPoint.Port == port);
        }

        /// <summary>This host's IPv4 addresses (127.0.0.1 when it has none); only the first when first is set.</summary>
        public static string[] GetIPAddress(bool first)
        {
            var list = Dns.GetHostAddresses(Dns.GetHostName()).Where(a => a.AddressFamily == AddressFamily.InterNetwork).Select(a => a.ToString()).ToList();
            if (list.Count == 0) list.Add("127.0.0.1");
            return first ? list.Take(1).ToArray() : list.ToArray();
        }

        public static string[] GetFQDN { get { return new[] { Dns.GetHostEntry(Dns.GetHostName()).HostName }; } }

        /// <summary>Key/value items (level name, its text) of the web access levels.</summary>
        public static List<KeyValuePair<string, string>> WebSecurityLevel(ResourceManager res) { return Levels<WebSecrity>(res, "WebSecurityLevel_"); }

        public static List<KeyValuePair<string, string>> SecurityLevel(ResourceManager res) { return Levels<MRFSecurityLevel>(res, ""); }

        static List<KeyValuePair<string, string>> Levels<T>(ResourceManager res, string prefix)
        {
            return Enum.GetNames(typeof(T)).Select(n => new KeyValuePair<string, string>(n, res.GetString(prefix + n) ?? n)).ToList();
        }

        public static string HKLM_GetString(string key, string name)
        {
            using (var k = Registry.LocalMachine.OpenSubKey(key))
                return (k?.GetValue(name) ?? string.Empty).ToString();
        }

        public static bool HKLM_GetBoolean(string key, string name) { return HKLM_GetString(key, name) == "1"; }

        /// <summary>Free space in MB of the drive that holds the path.</summary>
        public static int GetDiskToMegabytes(string path)
        {
            return (int)(new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace / (1024 * 1024));
        }

        public static bool ValidateFolderPath(string path) { return path.IndexOfAny(Path.GetInvalidPathChars()) < 0; }

        /// <summary>The SQL Server instances named in this machine's registry.</summary>
        public static List<SQLServerInfo> FindAllLocalSqlServerInstances(Action<string> log)
        {
            var list = new List<SQLServerInfo>();
            using (var k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL"))
                foreach (var name in k?.GetValueNames() ?? new string[0])
                {
                    log("SQL Server instance " + name);
                    list.Add(new SQLServerInfo { Name = name, Instance = name, Server = Environment.MachineName, IsLocal = true });
                }
            return list;
        }

        public static bool CheckDBNameFormat(string name) { return Regex.IsMatch(name ?? string.Empty, @"^[A-Za-z_][A-Za-z0-9_]{0,127}$"); }

        /// <summary>SQL Server's rule: 8 or more characters, not holding the account name, three of the four kinds of character.</summary>
        public static bool CheckSQLPasswordComplexity(string password, string account)
        {
            password = password ?? string.Empty;
            if (password.Length < 8 || (!string.IsNullOrEmpty(account) && password.IndexOf(account, StringComparison.OrdinalIgnoreCase) >= 0))
                return false;
            return new[] { @"[A-Z]", @"[a-z]", @"[0-9]", @"[^A-Za-z0-9]" }.Count(p => Regex.IsMatch(password, p)) >= 3;
        }

        public static bool CheckPasswordComplexity(string password, string userId) { return CheckSQLPasswordComplexity(password, userId); }

        public static bool CheckUserIDFormat(string id) { return Regex.IsMatch(id ?? string.Empty, @"^[A-Za-z0-9_\-\.]{1,32}$"); }

        public static bool CheckUserFullNameFormat(string name) { return name.Length <= 64 && name.IndexOfAny("<>\"'&".ToCharArray()) < 0; }

        public static bool CheckEmailAddressFormat(string mail) { return Regex.IsMatch(mail, @"^[^@\s;]+@[^@\s;]+\.[^@\s;]+$"); }

        /// <summary>
        /// Connects to the server: (connected, version as major.minor, database exists, database empty,
        /// SQL error number, error text).
        /// </summary>
        public static Tuple<bool, double, bool, bool, int, string> TestSQLConnection(string server, string database, string account, string password, bool windowsAuth, Action<string> log)
        {
            var builder = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = "master", IntegratedSecurity = windowsAuth };
            if (!windowsAuth) { builder.UserID = account; builder.Password = password; }
            try
            {
                using (var conn = new SqlConnection(builder.ConnectionString))
                {
                    conn.Open();
                    var v = conn.ServerVersion.Split('.');
                    double version = double.Parse(v[0] + "." + v[1].TrimStart('0').PadLeft(1, '0'), System.Globalization.CultureInfo.InvariantCulture);
                    var exists = new SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = @name", conn);
                    exists.Parameters.AddWithValue("@name", database);
                    bool found = Convert.ToInt32(exists.ExecuteScalar()) > 0;
                    bool empty = true;
                    if (found)
                    {
                        conn.ChangeDatabase(database);
                        empty = Convert.ToInt32(new SqlCommand("SELECT COUNT(*) FROM sys.tables", conn).ExecuteScalar()) == 0;
                    }
                    return Tuple.Create(true, version, found, empty, 0, string.Empty);
                }
            }
            catch (SqlException ex)
            {
                log("TestSQLConnection: " + ex.Message);
                return Tuple.Create(false, 0.0, false, false, ex.Number, ex.Message);
            }
        }

        public static bool IsSupportSQLServerVersion(double version, double minimum) { return version >= minimum; }
    }
}
