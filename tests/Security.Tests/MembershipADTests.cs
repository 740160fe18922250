using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.RoleManager;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>Issue 10: the role provider (049) over the SQL Server stand-in, AD credentials (003) against slapd.</summary>
    [Collection("ProductRegistry")]
    public class MembershipADTests : IDisposable
    {
        readonly string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "membership-" + Path.GetRandomFileName())).FullName;
        Process server;

        public void Dispose()
        {
            if (server != null && !server.HasExited) server.Kill();
            if (File.Exists(Path.Combine(home, "slapd.pid")))
                Process.Start("kill", File.ReadAllText(Path.Combine(home, "slapd.pid")).Trim()).WaitForExit();
        }

        static string Run(string file, string args, string stdin = null)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
            if (stdin != null) p.StandardInput.Write(stdin);
            p.StandardInput.Close();
            string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.True(p.ExitCode == 0, file + " " + args + ": " + output);
            return output;
        }

        /// <summary>slapd with the AD schema Debian ships (msuser), on 127.0.0.1:389, the LDAP port the code puts
        /// into every path (DirectoryEntryFactory); like a domain controller, the server's root entry names the
        /// domain and searches from it cover the domain; one OU and a user with a password.</summary>
        void StartSlapd()
        {
            Directory.CreateDirectory(Path.Combine(home, "db"));
            File.WriteAllText(Path.Combine(home, "rootdse.ldif"), "dn:\nobjectClass: extensibleObject\ndistinguishedName: DC=example,DC=com\n");
            File.WriteAllText(Path.Combine(home, "slapd.conf"), string.Concat(
                new[] { "core", "cosine", "inetorgperson", "nis", "msuser" }.Select(s => $"include /etc/ldap/schema/{s}.schema\n")) +
                $"modulepath /usr/lib/ldap\nmoduleload back_mdb\npidfile {home}/slapd.pid\nrootDSE {home}/rootdse.ldif\n" +
                "defaultsearchbase \"dc=example,dc=com\"\ndatabase mdb\nsuffix \"dc=example,dc=com\"\n" +
                $"rootdn \"cn=admin,dc=example,dc=com\"\nrootpw secret\ndirectory {home}/db\n");
            Run("slapd", $"-f {home}/slapd.conf -h ldap://127.0.0.1:389/");
            string ldif = "dn: dc=example,dc=com\nobjectClass: dcObject\nobjectClass: organization\ndc: example\no: example\n\n" +
                "dn: ou=Sales,dc=example,dc=com\nobjectClass: organizationalUnit\nou: Sales\n\n" +
                "dn: cn=alice,ou=Sales,dc=example,dc=com\nobjectClass: user\nobjectClass: extensibleObject\ncn: alice\nsn: Alice\n" +
                "instanceType: 4\nnTSecurityDescriptor:: AA==\nobjectCategory: CN=Person,CN=Schema,CN=Configuration,DC=example,DC=com\n" +
                "sAMAccountName: alice\nuserPassword: alice-pw\n";
            for (int i = 0; ; i++)
                try { Run("ldapadd", "-x -H ldap://127.0.0.1:389 -D cn=admin,dc=example,dc=com -w secret", ldif); break; }
                catch (Exception) when (i < 20) { Thread.Sleep(250); }
        }

        [Fact]
        public void ADCredentialsRightPasswordAcceptedWrongOneRefused()
        {
            StartSlapd();
            const string alice = "cn=alice,ou=Sales,dc=example,dc=com";
            Assert.True(ADServerWrapper.IsAuthenticated("127.0.0.1", alice, "alice-pw"));
            // A wrong password fails the bind in the wrapper's constructor, which rethrows it.
            var refused = Assert.ThrowsAny<Exception>(() => ADServerWrapper.IsAuthenticated("127.0.0.1", alice, "wrong"));
            Assert.Contains("Invalid Credentials", refused.Message);
        }

        [Fact]
        public void RoleProviderAnswersAUsersRolesFromTheDatabase()
        {
            File.WriteAllText(Path.Combine(home, "data.json"), @"{ ""statements"": { ""FROM v_UsersInRoles WHERE Username"": { ""results"": [
                { ""columns"": [""RoleName nvarchar(64)""], ""rows"": [[""Administrators""], [""Operators""]] } ] } } }");
            server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = home, UseShellExecute = false, RedirectStandardOutput = true });
            string port = server.StandardOutput.ReadLine().Split(':')[1];
            // ASP.NET hands the provider the web application's connectionStrings; here the test host's.
            var connections = System.Web.Configuration.WebConfigurationManager.ConnectionStrings;
            connections.Remove("db_CMConnectionString");
            connections.Add(new System.Configuration.ConnectionStringSettings("db_CMConnectionString",
                $"Data Source=127.0.0.1,{port};Initial Catalog=db_ControlManager;User ID=sa;Password=x;Pooling=false"));
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "HomeDirectory", home);
            File.WriteAllText(Path.Combine(home, "SystemConfiguration.xml"), $"<Document><MSG><P Name=\"m_strTMS_InstallPath\" Value=\"{home}/\"/></MSG></Document>");

            var provider = new CALLEDOR_RoleProvider();
            provider.Initialize("CALLEDOR_RoleProvider", new NameValueCollection());

            Assert.Equal(new[] { "Administrators", "Operators" }, provider.GetRolesForUser("alice"));
            Assert.Contains("@Username='alice'", File.ReadAllText(Path.Combine(home, "log.txt")));
        }
    }
}
