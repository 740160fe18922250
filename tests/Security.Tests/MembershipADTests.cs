using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices;
using CALLEDOR.Utilities.Data.SmallObjectUtils;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.RoleManager;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>The role provider (049) over the SQL Server stand-in, AD credentials (003) against slapd.</summary>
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

        /// <summary>slapd with the AD schema of stubs/ldap/ad.schema, on 127.0.0.1:389, the LDAP port the code puts
        /// into every path (DirectoryEntryFactory); like a domain controller, the server's root entry names the
        /// domain and searches from it cover the domain; one OU and a user with a password.</summary>
        void StartSlapd()
        {
            Directory.CreateDirectory(Path.Combine(home, "db"));
            File.WriteAllText(Path.Combine(home, "rootdse.ldif"), "dn:\nobjectClass: extensibleObject\ndistinguishedName: DC=example,DC=com\n");
            File.WriteAllText(Path.Combine(home, "slapd.conf"), string.Concat(
                new[] { "core", "cosine", "inetorgperson", "nis" }.Select(s => $"include /etc/ldap/schema/{s}.schema\n")) +
                $"include {ProgramRunner.Root}/stubs/ldap/ad.schema\n" +
                $"modulepath /usr/lib/ldap\nmoduleload back_mdb\npidfile {home}/slapd.pid\nrootDSE {home}/rootdse.ldif\n" +
                "defaultsearchbase \"dc=example,dc=com\"\ndatabase mdb\nsuffix \"dc=example,dc=com\"\n" +
                $"rootdn \"cn=admin,dc=example,dc=com\"\nrootpw secret\ndirectory {home}/db\n");
            Run("slapd", $"-f {home}/slapd.conf -h ldap://127.0.0.1:389/");
            string ldif = "dn: dc=example,dc=com\nobjectClass: dcObject\nobjectClass: organization\ndc: example\no: example\n\n" +
                "dn: ou=Sales,dc=example,dc=com\nobjectClass: organizationalUnit\nou: Sales\n\n" +
                "dn: cn=alice,ou=Sales,dc=example,dc=com\nobjectClass: user\nobjectClass: extensibleObject\ncn: alice\nsn: Alice\n" +
                "objectCategory: CN=Person,CN=Schema,CN=Configuration,DC=example,DC=com\nsAMAccountName: alice\nuserPassword: alice-pw\n";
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
        public void ADSearchByAccountNameFindsTheUser()
        {
            StartSlapd();
            using (var dc = ADServerWrapper.GetADServerWrapper("127.0.0.1", "cn=admin,dc=example,dc=com", "secret", AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices.Enum.ADServiceConnectType.AD_CONNECT_TYPE_LDAP))
                Assert.Equal("alice", dc.QueryADbyFilterObj("(sAMAccountName=alice)", new[] { "sAMAccountName" }).Single().Properties["sAMAccountName"][0]);
        }

        string StartDatabase(string json)
        {
            File.WriteAllText(Path.Combine(home, "data.json"), json);
            server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = home, UseShellExecute = false, RedirectStandardOutput = true });
            return $"Data Source=127.0.0.1,{server.StandardOutput.ReadLine().Split(':')[1]};Initial Catalog=db_ControlManager;User ID=sa;Password=x;Pooling=false";
        }

        static string Table(string name, params string[] columns) =>
            $"\"FROM {name}\": {{ \"results\": [ {{ \"columns\": [{string.Join(",", columns.Select(c => "\"" + c + "\""))}], \"rows\": [] }} ] }}";

        /// <summary>Agent mode: the domains, OUs and users the tool side wrote to the sync folder go into the
        /// database's B tables (A is in use), by bulk load and by the command builder's INSERTs.</summary>
        [Fact]
        public void ADSyncFromTheSyncFolderWritesDomainsOusAndUsersIntoTheDatabase()
        {
            string[] users = { "DN nvarchar(512)", "ObjGUID nvarchar(64)", "Domain nvarchar(64)", "SAMAccountName nvarchar(64)", "Type nvarchar(8)", "OuDN nvarchar(512)",
                "Sid nvarchar(128)", "ManagerDN nvarchar(512)", "DisplayName nvarchar(256)", "RootDomain nvarchar(256)", "AccountControl int" };
            string[] mails = { "GUID nvarchar(64)", "Type int", "Mail nvarchar(256)", "RootDomain nvarchar(256)" };
            string[] extra = { "Guid nvarchar(64)", "UEI_Title nvarchar(64)", "UEI_Dept nvarchar(64)", "UEI_Office nvarchar(64)", "UEI_OfficePhoneNO nvarchar(64)", "UEI_HomePhoneNO nvarchar(64)", "RootDomain nvarchar(256)" };
            string[] ous = { "GUID nvarchar(64)", "ParentGUID nvarchar(64)", "Name nvarchar(64)", "Type nvarchar(8)", "DomainName nvarchar(64)", "DN nvarchar(512)", "LastLogonTime datetime", "RootDomain nvarchar(256)" };
            string[] tree = { "Guid nvarchar(64)", "LeftIndex int", "RightIndex int", "RootDomain nvarchar(256)" };
            Func<string[], string> cols = c => "[" + string.Join(",", c.Select(x => "\"" + x + "\"")) + "]";
            string conn = StartDatabase(@"{ ""procedures"": { ""sp_AD_CleanTables"": {}, ""sp_AD_CheckTableInUse"": { ""output"": { ""@OUT_TABLE_IN_USE"": ""A"" } } },
                ""statements"": { ""INSERT INTO"": { ""rows_affected"": 1 }, ""UPDATE ["": { ""rows_affected"": 1 },
                ""FROM tb_AD_BiosNameMap_B"": { ""results"": [ { ""columns"": [""Domain nvarchar(256)"", ""DiosName nvarchar(64)""], ""rows"": [], ""table"": ""tb_AD_BiosNameMap_B"", ""keys"": [""Domain""] } ] },
                ""FROM tb_ADServiceSetting"": { ""results"": [ { ""columns"": [""ID int"", ""ServerName nvarchar(256)"", ""ServerURL nvarchar(256)"", ""Port int"", ""IsHTTPS int"", ""Username nvarchar(256)"", ""ServerType int"", ""IsEnable int"", ""IntervalInHours int"", ""FailType int"", ""RootDomains nvarchar(256)"", ""LastUpdateTime datetime""],
                    ""rows"": [[1, ""example.com"", ""example.com"", 0, 1, ""admin"", 1, 1, 24, 0, """", null]], ""table"": ""tb_ADServiceSetting"", ""keys"": [""ID""] } ] }, " +
                Table("tb_AD_OuComputerRelation_B", ous) + "," + Table("tb_AD_OuTree_B", tree) + "," + Table("tb_AD_AllUserTmp_B", users) + "," +
                Table("tb_AD_ProxyMail_B", mails) + "," + Table("tb_AD_UserExtraInfo_B", extra) + @" },
                ""tables"": { ""tb_AD_OuComputerRelation_B"": " + cols(ous) + @", ""tb_AD_OuTree_B"": " + cols(tree) + @", ""tb_AD_AllUserTmp_B"": " + cols(users) +
                @", ""tb_AD_ProxyMail_B"": " + cols(mails) + @", ""tb_AD_UserExtraInfo_B"": " + cols(extra) + " } }");

            // What the tool side (SyncADFromFile as the target of a sync from the domain controller) leaves in the folder.
            string folder = Path.Combine(home, "sync");
            var setting = new ADSetting { seqNo = "1", Server = "example.com", User = "admin" };
            var tool = new SyncADFromFile(folder);
            tool.UpdateADDomainRecord(setting, new SmallObjectHeapList<ADDomainRecord> { new ADDomainRecord { Server = "example.com", RootDomain = "example.com", User = "admin" } });
            tool.UpdateFailDomain(new SmallObjectHeapList<string>(), setting);
            tool.UpdateADBiosName(setting, new SmallObjectHeapDictionary<string, string> { { "example.com", "EXAMPLE" } });
            const string root = "00000000-0000-0000-0000-000000000000";
            tool.UpdateADOuComputer(setting, new SmallObjectHeapDictionary<string, ADOuComputerRecord> {
                { "1", new ADOuComputerRecord { guid = "a1", parentGuid = root, name = "example.com", type = "1", dn = "DC=example,DC=com", domainName = "NULL" } },
                { "2", new ADOuComputerRecord { guid = "a2", parentGuid = "a1", name = "Sales", type = "1", dn = "OU=Sales,DC=example,DC=com", domainName = "EXAMPLE" } } });
            tool.UpdateADOuTree(setting, new SmallObjectHeapDictionary<string, ADOuTreeRecord> {
                { "a1", new ADOuTreeRecord { guid = "a1", leftIndex = 1, rightIndex = 4 } }, { "a2", new ADOuTreeRecord { guid = "a2", leftIndex = 2, rightIndex = 3 } } });
            tool.UpdateADUser(setting, new SmallObjectHeapList<ADUserInfo>(new[] { "alice", "bob" }.Select(u => new ADUserInfo {
                DN = $"CN={u},OU=Sales,DC=example,DC=com", ObjGuid = "guid-" + u, Domain = "EXAMPLE", AccountName = u, Type = "2", OuDN = "OU=Sales,DC=example,DC=com",
                ManagerDN = "", DisplayName = u, RootDomain = "example.com", AccountControl = 512, ExtraInfo = new ADExtraInfo { GUID = "guid-" + u, RootDomain = "example.com" } })));

            // The sync runs inside a program (its filter file is looked up beside the entry assembly): a domain
            // whose entry assembly is one of the project's programs hosts it. The domain is not unloaded: Mono's
            // runtime can abort the test process while it aborts the domain's threads.
            AppDomain host = AppDomain.CreateDomain("adsync", null, AppDomain.CurrentDomain.SetupInformation);
            host.ExecuteAssembly(Path.Combine(ProgramRunner.Root, "bin", "JSONMerger.NET.exe"));
            host.SetData("conn", conn);
            host.SetData("folder", folder);
            host.DoCallBack(RunAgentSync);
            Assert.True((bool)host.GetData("result"));

            string log = File.ReadAllText(Path.Combine(home, "log.txt"));
            Assert.Contains("INSERT INTO [tb_AD_BiosNameMap_B]", log);
            Assert.Contains("'EXAMPLE'", log);
            Assert.Contains("BULK tb_AD_OuComputerRelation_B: 2 rows", log);
            Assert.Contains("BULK tb_AD_OuTree_B: 2 rows", log);
            Assert.Contains("BULK tb_AD_AllUserTmp_B: 2 rows", log);
            Assert.Contains("UPDATE [tb_ADServiceSetting]", log);
        }

        [Fact]
        public void LdapFilterAndDnEscapingEscapeTheBackslashOnlyOnce()
        {
            Assert.Equal(@"a\2a\28b\29\5c", AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership.LdapHelper.EscapeLdapFilter(@"a*(b)\"));
            Assert.Equal(@"Sales\, \""East\""\\", AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership.LdapHelper.EscapeLdapDN(@"Sales, ""East""\"));
        }

        /// <summary>103: the AD sync agent's servers from its config file, keyed by Server: a Server repeated with other values is refused.</summary>
        [Fact]
        public void AgentSettingsSectionListsTheServersAndRefusesARepeatedOne()
        {
            Func<string, AlmeZo.CALLEDOR.ADSyncAgentTool.ADSettingsSection> read = entries =>
            {
                string file = Path.Combine(home, Path.GetRandomFileName() + ".config");
                File.WriteAllText(file, "<configuration><configSections><section name=\"ADSettings\" type=\"AlmeZo.CALLEDOR.ADSyncAgentTool.ADSettingsSection, Security\"/>" +
                    "</configSections><ADSettings name=\"agent\"><Entries>" + entries + "</Entries></ADSettings></configuration>");
                return (AlmeZo.CALLEDOR.ADSyncAgentTool.ADSettingsSection)System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
                    new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = file }, System.Configuration.ConfigurationUserLevel.None).GetSection("ADSettings");
            };
            const string dc1 = "<ADSetting Server=\"dc1.example.com\" User=\"admin\" Password=\"pw\" EnableGC=\"0\" EnableSSL=\"1\"/>";
            var section = read(dc1 + "<ADSetting Server=\"dc2.example.com\" User=\"other\" Password=\"pw\" EnableGC=\"1\" EnableSSL=\"0\"/>");

            Assert.Equal("agent", section.Name);
            Assert.Equal(2, section.Entries.Count);
            Assert.Equal("other", section.Entries[1].User);
            Assert.Equal("1", section.Entries[1].EnableGC);
            Assert.Throws<System.Configuration.ConfigurationErrorsException>(() => read(dc1 + dc1.Replace("admin", "other")).Entries);
        }

        static void RunAgentSync()
        {
            AppDomain d = AppDomain.CurrentDomain;
            var settings = new SmallObjectHeapList<ADSetting> { new ADSetting { seqNo = "1", Server = "example.com", User = "admin" } };
            d.SetData("result", new ADSyncUtility(new TmConnectionPool(2, 1, (string)d.GetData("conn")), (string)d.GetData("folder")).SyncADDataBySettings(ref settings));
        }

        [Fact]
        public void RoleProviderAnswersAUsersRolesFromTheDatabase()
        {
            string conn = StartDatabase(@"{ ""statements"": { ""FROM v_UsersInRoles WHERE Username"": { ""results"": [
                { ""columns"": [""RoleName nvarchar(64)""], ""rows"": [[""Administrators""], [""Operators""]] } ] } } }");
            // ASP.NET hands the provider the web application's connectionStrings; here the test host's.
            var connections = System.Web.Configuration.WebConfigurationManager.ConnectionStrings;
            connections.Remove("db_CMConnectionString");
            connections.Add(new System.Configuration.ConnectionStringSettings("db_CMConnectionString", conn));
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "HomeDirectory", home);
            File.WriteAllText(Path.Combine(home, "SystemConfiguration.xml"), $"<Document><MSG><P Name=\"m_strTMS_InstallPath\" Value=\"{home}/\"/></MSG></Document>");

            var provider = new CALLEDOR_RoleProvider();
            provider.Initialize("CALLEDOR_RoleProvider", new NameValueCollection());

            Assert.Equal(new[] { "Administrators", "Operators" }, provider.GetRolesForUser("alice"));
            Assert.Contains("@Username='alice'", File.ReadAllText(Path.Combine(home, "log.txt")));
        }

        /// <summary>A role's menus with their permissions, as tb_AccountMenuRelation answers the columns asked for.</summary>
        [Fact]
        public void RoleMenuListCarriesEachMenusPermission()
        {
            string conn = StartDatabase(@"{ ""statements"": {
                ""SELECT menuid, permission FROM tb_AccountMenuRelation"": { ""results"": [ { ""columns"": [""menuid nvarchar(10)"", ""permission int""], ""rows"": [[""M1"", 3], [""M2"", 1]] } ] },
                ""SELECT menuid FROM tb_AccountMenuRelation"": { ""results"": [ { ""columns"": [""menuid nvarchar(10)""], ""rows"": [[""M1""], [""M2""]] } ] } } }");
            var menus = new CALLEDOR_Role("R1", "C1", "CM1", "Auditors", "Audit", 2, 1, 0).GetAclMenuList(conn);
            Assert.Equal(new[] { ("M1", 3), ("M2", 1) }, menus.Select(m => (m.Key, m.Value)));
        }
    }
}
