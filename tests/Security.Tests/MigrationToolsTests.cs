using System;
using System.Diagnostics;
using System.IO;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>The console tools tested here, each started as the README starts it, against stubs/SqlServer.</summary>
    [Collection("ProductRegistry")]
    public class MigrationToolsTests
    {
        const string Tvcs = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";

        static string TempDir() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "migrationtools-" + Path.GetRandomFileName())).FullName;

        /// <summary>Starts the SQL Server stand-in on data.json in a new folder (the product home) and points the registry at it.</summary>
        static Process StartDb(string json, out string home)
        {
            home = TempDir();
            File.WriteAllText(Path.Combine(home, "data.json"), json);
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = home, UseShellExecute = false, RedirectStandardOutput = true });
            string port = server.StandardOutput.ReadLine().Split(':')[1];
            File.WriteAllText(Path.Combine(home, "DataSource.xml"),
                $"<DataSource><Source ID=\"sa\" Password=\"{new EncryptDecrypt().NewEncryptStr("pw")}\"/></DataSource>");
            Registry.SetValue(Tvcs, "HomeDirectory", home);
            Registry.SetValue(Tvcs, "SQLServer", "127.0.0.1," + port);
            Registry.SetValue(Tvcs, "DBName", "db_ControlManager");
            Registry.SetValue(Tvcs, "SQLWinAccount", "0");
            using (var k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AlmeZo\TVCS", true)) k.Flush(); // the program reads the files
            return server;
        }

        /// <summary>Runs exe on a fresh stand-in database; with <paramref name="config"/> a copy of the exe in its own folder gets its own .exe.config.</summary>
        static (int, string, string) RunOnDb(string json, string exe, Func<string, string> args, string workDir = null, Action<string> config = null)
        {
            using (var server = StartDb(json, out string home))
                try
                {
                    string run = exe;
                    if (config != null)
                    {
                        var exeDir = TempDir();
                        foreach (var f in Directory.GetFiles(Path.Combine(ProgramRunner.Root, "bin")))
                            if (f.EndsWith(".dll") || f.EndsWith(".so") || Path.GetFileName(f) == exe) File.Copy(f, Path.Combine(exeDir, Path.GetFileName(f)));
                        config(exeDir);
                        run = Path.Combine(exeDir, exe);
                    }
                    var (code, output) = ProgramRunner.Run(run, args(home), workDir: workDir ?? home);
                    string log = Path.Combine(home, "log.txt");
                    return (code, output, (File.Exists(log) ? File.ReadAllText(log) : "") + "\n#HOME " + home);
                }
                finally { server.Kill(); }
        }

        static string Home(string log) => log.Substring(log.LastIndexOf("#HOME ") + 6);

        [Fact]
        public void AccountManagementAddsASuperUserWithTheStoredPassword()
        {
            var (_, output, log) = RunOnDb(@"{ ""statements"": { ""FROM v_UserInfo"": { ""results"": [ { ""columns"": [""Password nvarchar(256)"", ""MailAddress nvarchar(256)"", ""PagerNumber nvarchar(256)"", ""PhoneNumber nvarchar(256)"", ""MobilePhoneNumber nvarchar(256)"", ""MSN nvarchar(256)""],
                ""rows"": [[""HASH1"", ""root@example.org"", null, null, null, null]] } ] } } }", "AccountManagement.exe", _ => "-a admin2 _SuperUsers");
            Assert.DoesNotContain("Exception", output);
            Assert.Contains("sp_InsertNewUser @ID='admin2', @Type=1, @Category=4,", log);
            Assert.Contains("@Password='HASH1', @MailAddress='root@example.org'", log);
            Assert.Contains("sp_InsertUserInRole @Username='admin2', @Rolename='_SuperUsers'", log);
            Assert.Contains("sp_InitiateSuperUser @UserID='admin2'", log);
        }

        [Fact]
        public void AccountManagementRenamesAndPrintsHelpOnTooFewArguments()
        {
            var (_, _, log) = RunOnDb("{}", "AccountManagement.exe", _ => "-r root root2");
            Assert.Contains("WHERE ID = @OldID', '@NewID nvarchar(5),@OldID nvarchar(4)', @NewID='root2', @OldID='root'", log);
            Assert.Contains("Add a new account: -a [Account ID] [Role ID]", ProgramRunner.Run("AccountManagement.exe", "-a root").Output);
        }

        [Fact]
        public void ExportAccountInfoWritesAccountsAndRolesToTheIni()
        {
            var (_, _, log) = RunOnDb(@"{ ""statements"": {
                ""FROM v_Userinfo"": { ""results"": [ { ""columns"": [""UserName nvarchar(64)"", ""FullName nvarchar(64)"", ""RoleName nvarchar(64)"", ""DomainName nvarchar(64)"", ""Password nvarchar(256)"", ""MailAddress nvarchar(256)"", ""IsActivate bit""],
                    ""rows"": [[""root"", ""Root"", ""_SuperUsers"", """", """", ""r@example.org"", true]] } ] },
                ""FROM tb_Account WHERE Type = 2"": { ""results"": [ { ""columns"": [""ID nvarchar(64)"", ""DisplayName nvarchar(64)""], ""rows"": [[""_SuperUsers"", ""Administrator""]] } ] } } }",
                "ExportAccountInfo.exe", h => $"\"{Path.Combine(h, "out.ini")}\"");
            var ini = File.ReadAllText(Path.Combine(Home(log), "out.ini"));
            Assert.Contains("TotalAccount=1", ini);
            Assert.Contains("Account1=root;Root;_SuperUsers;;;r@example.org;True;", ini);
            Assert.Contains("TotalRole=1", ini);
            Assert.Contains("Role1=_SuperUsers;Administrator; ", ini);
        }

        [Fact]
        public void ExportAccountInfoWithoutArgumentFails()
        {
            var (code, output) = ProgramRunner.Run("ExportAccountInfo.exe", "");
            Assert.NotEqual(0, code);
            Assert.Contains("IndexOutOfRangeException", output);
        }

        [Fact]
        public void ImportSOFromCSVSendsEachRowAndCountsThem()
        {
            var (_, output, log) = RunOnDb("{}", "ImportSOFromCSV.exe", h =>
            {
                File.WriteAllText(Path.Combine(h, "so.csv"), "Type,Object,Note\nURL,http://bad.example/,x\nIP,10.1.2.3,y\n");
                return $"\"{Path.Combine(h, "so.csv")}\" ExceptionSO";
            });
            Assert.Contains("Import Complete: 2 row(s) imported", output);
            Assert.Contains("sp_AddSOException @Type='IP', @Object='10.1.2.3', @Note='y'", log);
        }

        [Fact]
        public void ImportSOFromCSVRejectsBadHeaderAndUnknownList()
        {
            var dir = TempDir();
            File.WriteAllText(Path.Combine(dir, "so.csv"), "Kind,Value\nURL,x\n");
            Assert.Contains("Missing Header or Header Invalid", ProgramRunner.Run("ImportSOFromCSV.exe", $"\"{Path.Combine(dir, "so.csv")}\" UserDefinedSO").Output);
            Assert.Contains("The Second argument must be UserDefinedSO or ExceptionSO", ProgramRunner.Run("ImportSOFromCSV.exe", $"\"{Path.Combine(dir, "so.csv")}\" exceptionso").Output);
            Assert.Contains("Import Failed. Invalid Command", ProgramRunner.Run("ImportSOFromCSV.exe", "").Output);
        }

        [Fact]
        public void BlackListMigrationUpdatesCorrelationKeysAndRemovesDuplicates()
        {
            var (code, _, log) = RunOnDb(@"{ ""statements"": { ""FROM tb_BlacklistInfo WHERE SLF_Type = 1"": { ""results"": [ { ""columns"": [""ID int"", ""SLF_Data nvarchar(max)"", ""SLF_URLCorrelationKey varchar(64)""],
                ""rows"": [[7, ""http://bad.example/"", null]] } ] } } }", "BlackListMigrationTool.exe", _ => "");
            Assert.Equal(0, code);
            Assert.Contains("UPDATE tb_BlacklistInfo SET SLF_URLCorrelationKey = @SLF_URLCorrelationKey WHERE ID = @ID'", log);
            Assert.Contains("DELETE tb_BlacklistInfo", log);
        }
            [Fact]
        public void MigrationJobExecutorRunsStatementProcedureAndClassJobsOfTheJobXml()
        {
            var (code, _, log) = RunOnDb(@"{ ""statements"": { ""SELECT ID,EI_LastLogoffTime FROM dbo.tb_EntityInfo"": { ""results"": [ { ""table"": ""tb_EntityInfo"", ""keys"": [""ID""],
                ""columns"": [""ID int"", ""EI_LastLogoffTime datetime""], ""rows"": [[1, ""1900-01-01T00:00:00""], [2, ""1900-01-01T00:00:00""]] } ] },
                ""UPDATE [tb_EntityInfo] SET"": { ""rows_affected"": 1 } } }", "MigrationJobExecutor.NET.exe", h =>
            {
                File.WriteAllText(Path.Combine(h, "SystemConfiguration.xml"), "<Document><MSG><P Name=\"m_strAutoAddADSetting\" Value=\"0\"/></MSG></Document>");
                File.WriteAllText(Path.Combine(h, "stmt.sql"), "UPDATE tb_TreeNode SET Name = 'x' WHERE ID = 1");
                File.WriteAllText(Path.Combine(h, "job.xml"), "<Migration><Env run_on_version=\"7.0\"/><JobStatus><CurrentJobID>0</CurrentJobID></JobStatus><JobInfo>" +
                    "<Job id=\"1\" type=\"2\">stmt.sql</Job><Job id=\"2\" type=\"3\">sp_aclRecountTree</Job>" +
                    "<Job id=\"3\" type=\"1\">AlmeZo.CALLEDOR.Migration::MigrateSysConfig.TurnOnAutoAddADsetting</Job>" +
                    "<Job id=\"4\" type=\"3\" run_on_version=\"6.0\">sp_OlderOnly</Job>" +
                    "<Job id=\"5\" type=\"1\">AlmeZo.CALLEDOR.Migration70::MigrateExecutiveDashboard.UpdateLastLogOffTimeOfEntityInfo</Job></JobInfo></Migration>");
                return $"-f=job.xml -d={h}";
            });
            string home = Home(log);
            Assert.Equal(0, code);
            Assert.Contains("UPDATE tb_TreeNode SET Name = 'x' WHERE ID = 1\nlogin", log);
            Assert.Contains("sp_aclRecountTree", log);
            Assert.DoesNotContain("sp_OlderOnly", log);
            Assert.Contains("@p3=1, @p4=0, @p5=1900-01-01", log); // both rows' UPDATEs of the one batched request
            Assert.Contains("@p3=2, @p4=0, @p5=1900-01-01", log);
            Assert.Contains("updatedRowCounts = 2", File.ReadAllText(Path.Combine(home, "CALLEDOR_MigrationJobExecutor.log")));
            Assert.Contains("UPDATE dbo.tb_UserInfo SET LoginView = NULL", log);
            Assert.Contains("Name=\"m_strAutoAddADSetting\" Value=\"1\"", File.ReadAllText(Path.Combine(home, "SystemConfiguration.xml")));
            Assert.Contains("<CurrentJobID>-1</CurrentJobID>", File.ReadAllText(Path.Combine(home, "job.xml")));
            Assert.True(File.Exists(Path.Combine(home, "CALLEDOR_MigrationJobExecutor.log")));
        }

        [Fact]
        public void MigrationJobExecutorAppliesOnPremiseSettings()
        {
            var (code, _, log) = RunOnDb("{}", "MigrationJobExecutor.NET.exe", h =>
            {
                File.WriteAllText(Path.Combine(h, "SystemConfiguration.xml"), "<Document><MSG><P Name=\"m_EnableSaaSMode\" Value=\"0\"/></MSG></Document>");
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(h, "SaaS")).FullName, "x.txt"), "x");
                return "-ApplyEnvSettings";
            });
            Assert.Equal(0, code);
            Assert.Contains("Name=\"m_SupportProductList\" Value=\"all\"", File.ReadAllText(Path.Combine(Home(log), "SystemConfiguration.xml")));
            Assert.False(Directory.Exists(Path.Combine(Home(log), "SaaS")));
        }

        [Fact]
        public void MigrationJobExecutorAppliesSaaSSettingsRunningPhpThroughCmd()
        {
            var (code, _, log) = RunOnDb("{}", "MigrationJobExecutor.NET.exe", h =>
            {
                File.WriteAllText(Path.Combine(h, "SystemConfiguration.xml"), "<Document><MSG><P Name=\"m_EnableSaaSMode\" Value=\"1\"/></MSG></Document>");
                File.WriteAllText(Path.Combine(h, "MenuList.xml"), "<CALLEDOR><Root><Service id='7050' url='old'/></Root></CALLEDOR>");
                File.WriteAllText(Path.Combine(h, "ActiveUpdateInfo.xml"), "<ActiveUpdateInfo/>");
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(h, "WebUI", "WebApp", "common")).FullName, "ln_common_saas.js"), "");
                Directory.CreateDirectory(Path.Combine(h, "WebUI", "WebApp", "App_Data", "EventNotification"));
                foreach (var php in new[] { "php", "php.exe" }) // the PHP folder is cmd's working folder; each call writes its arguments
                {
                    File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(h, "PHP")).FullName, php), "#!/bin/sh\nprintf '%s|' \"$@\" >> ../php.txt; echo >> ../php.txt\n");
                    Process.Start("chmod", "+x \"" + Path.Combine(h, "PHP", php) + "\"").WaitForExit();
                }
                Process.Start("ln", $"-s PHP \"{h}/PHP\\\\\"").WaitForExit(); // the code's working folder <home>\PHP\ (Mono's chdir keeps the backslash)
                return "-ApplyEnvSettings";
            });
            string php = File.ReadAllText(Path.Combine(Home(log), "php.txt"));
            Assert.Equal(0, code);
            Assert.Contains($"{Home(log)}/WebUI\\WebApp\\widget\\repository\\widgetPool\\interface_request.php|turnOffWidgetOfCategoryByVersion.php|DSM|99|", php);
            Assert.Contains($"\n{Home(log)}/WebUIWebAppwidgetadjust_tab.php|", php); // Mono's Process drops the unquoted backslashes of /c"php "<path>""
            Assert.Contains("url=\"https://support.vendor.example/", File.ReadAllText(Path.Combine(Home(log), "MenuList.xml"))); // the step after adjust_tab.php
        }

        [Fact]
        public void MigrationJobExecutorSetsRunOnVersionOnlyAndPrintsHelpWithoutArguments()
        {
            var dir = TempDir();
            File.WriteAllText(Path.Combine(dir, "job.xml"), "<Migration><Env run_on_version=\"6.0\"/><JobStatus><CurrentJobID>0</CurrentJobID></JobStatus><JobInfo/></Migration>");
            Assert.Equal(0, ProgramRunner.Run("MigrationJobExecutor.NET.exe", "-f=job.xml -set_run_on_version=7.5", workDir: dir).ExitCode);
            Assert.Contains("run_on_version=\"7.5\"", File.ReadAllText(Path.Combine(dir, "job.xml")));
            var (code, output) = ProgramRunner.Run("MigrationJobExecutor.NET.exe", "", workDir: dir);
            Assert.Equal(1, code);
            Assert.Contains("The syntax of this command is:", output);
        }

        [Fact]
        public void MigrationJobExecutorKeepsCascadingFoldersWhenTheParentCheckFails()
        {
            var (code, _, log) = RunOnDb(@"{ ""statements"": { ""FROM tb_EntityInfo WHERE EI_ProductType=56"": { ""error"": ""Timeout expired."" },
                ""FROM tb_TreeNode AS TN"": { ""results"": [ { ""columns"": [""ID int""], ""rows"": [[1]] } ] } } }", "MigrationJobExecutor.NET.exe", h =>
            {
                File.WriteAllText(Path.Combine(h, "SystemConfiguration.xml"), "<Document><MSG><P Name=\"m_MenuIdHideList\" Value=\"6250;\"/></MSG></Document>");
                File.WriteAllText(Path.Combine(h, "job.xml"), "<Migration><Env run_on_version=\"7.0\"/><JobStatus><CurrentJobID>0</CurrentJobID></JobStatus><JobErrorInfo/><JobInfo>" +
                    "<Job id=\"1\" type=\"1\">AlmeZo.TMCM.Migration70::MigrateMenu.UpdateMenuHideList</Job></JobInfo></Migration>");
                return "-f=job.xml";
            });
            Assert.Equal(0, code);
            Assert.DoesNotContain("DELETE TN FROM tb_TreeNode", log);
            Assert.Contains("<CurrentJobID>1</CurrentJobID>", File.ReadAllText(Path.Combine(Home(log), "job.xml"))); // failed, runs again next time
        }

        [Fact]
        public void MigrationJobExecutorRunsTheNextJobAfterAFailedJobWithoutFallback()
        {
            var (code, _, log) = RunOnDb(@"{ ""statements"": { ""UPDATE tb_UserInfo SET LoginView"": { ""error"": ""Timeout expired."" } } }", "MigrationJobExecutor.NET.exe", h =>
            {
                File.WriteAllText(Path.Combine(h, "job.xml"), "<Migration><Env run_on_version=\"7.0\"/><JobStatus><CurrentJobID>0</CurrentJobID></JobStatus><JobErrorInfo/><JobInfo>" +
                    "<Job id=\"1\" type=\"1\">AlmeZo.TMCM.Migration70::MigrateMenu.UpdateWhatsNewStatus</Job><Job id=\"2\" type=\"3\">sp_NextJob</Job></JobInfo></Migration>");
                return "-f=job.xml";
            });
            Assert.Equal(0, code);
            Assert.Contains("sp_NextJob", log);
        }

        [Fact]
        public void MigrationJobExecutorCountsAMissingScriptAsAFailedJob()
        {
            var (code, _, log) = RunOnDb("{}", "MigrationJobExecutor.NET.exe", h =>
            {
                File.WriteAllText(Path.Combine(h, "job.xml"), "<Migration><Env run_on_version=\"7.0\"/><JobStatus><CurrentJobID>0</CurrentJobID></JobStatus><JobErrorInfo/><JobInfo>" +
                    "<Job id=\"1\" type=\"2\">missing.sql</Job></JobInfo></Migration>");
                return "-f=job.xml";
            });
            Assert.Equal(0, code);
            Assert.Contains("<CurrentJobID>1</CurrentJobID>", File.ReadAllText(Path.Combine(Home(log), "job.xml")));
        }

        [Fact]
        public void MigrationJobExecutorKeepsVerbRulesAndAddsTraceOnceToTheWebConfig()
        {
            var (code, _, log) = RunOnDb("{}", "MigrationJobExecutor.NET.exe", h =>
            {
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(h, "WebUI", "WebApp")).FullName, "web.config"),
                    "<configuration><system.webServer><security><requestFiltering><verbs><add verb=\"PUT\" allowed=\"false\"/><add verb=\"TRACE\" allowed=\"false\"/></verbs></requestFiltering></security></system.webServer></configuration>");
                File.WriteAllText(Path.Combine(h, "job.xml"), "<Migration><Env run_on_version=\"7.0\"/><JobStatus><CurrentJobID>0</CurrentJobID></JobStatus><JobErrorInfo/><JobInfo>" +
                    "<Job id=\"1\" type=\"1\">AlmeZo.CALLEDOR.Migration80::MigrateWebConfig.Run</Job></JobInfo></Migration>");
                return "-f=job.xml";
            });
            var saved = new System.Xml.XmlDocument();
            saved.LoadXml(File.ReadAllText(Path.Combine(Home(log), "WebUI", "WebApp", "web.config")));
            Assert.Equal(0, code);
            Assert.Equal("clear", saved.SelectSingleNode("//verbs/*[1]").Name);
            Assert.Equal(1, saved.SelectNodes("//verbs/add[@verb='TRACE']").Count);
        }

        [Fact]
        public void SPSToolStoresTheComponentsEachServerReports()
        {
            var http = new System.Net.HttpListener();
            int port = ProgramRunner.FreePort();
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            http.BeginGetContext(ar =>
            {
                var ctx = http.EndGetContext(ar);
                var body = System.Text.Encoding.UTF8.GetBytes(ctx.Request.Url.PathAndQuery == "/tmcss/?CompInfo=0"
                    ? "<CompInfo><Comp><Name>Pattern</Name><Version>1.2.3</Version><LastUpdateTime>2026-01-02 03:04:05</LastUpdateTime></Comp></CompInfo>" : "");
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }, null);
            try
            {
                var (_, _, log) = RunOnDb("{}", "SPSTool.exe", h => "", null, exeDir =>
                    File.WriteAllText(Path.Combine(exeDir, "SPSTool.exe.config"),
                        $"<configuration><appSettings><add key=\"ServerList\" value=\"http://127.0.0.1:{port}\"/></appSettings></configuration>"));
                Assert.Contains("CREATE TABLE [dbo].[tb_SPSInformation]", log);
                Assert.Contains($"sp_SPSCompInfo @hostName='http://127.0.0.1:{port}', @Name='Pattern', @Version='1.2.3', @LUT='2026-01-02 03:04:05'", log);
            }
            finally { http.Stop(); }
        }

        [Fact]
        public void InsertMergedTablesRegistersProductNamesAndCategories()
        {
            var (code, output, log) = RunOnDb("{}", "InsertMergedTables.exe", h =>
            {
                Registry.SetValue(Tvcs, "Language", "en_US");
                using (var k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AlmeZo\TVCS", true)) k.Flush();
                File.WriteAllText(Path.Combine(h, "StringTable.xml"), "<StringTables><Language Type=\"en_US\"><Category Type=\"SLF_PRODUCT_TVCS\"><StringTable Name=\"ProductID\">" +
                    "<String ID=\"NewProduct\" DisplayName=\"New Product\"/></StringTable></Category></Language></StringTables>");
                File.WriteAllText(Path.Combine(h, "IDMapping.xml"), "<IDMapping><Category Type=\"SLF_PRODUCT_TVCS\">" +
                    "<IDMappingTable Name=\"ProductTypeCategory\"><MapItem Name=\"NewProduct\" ID=\"84\" AliasName=\"Servers\"/></IDMappingTable>" +
                    "<IDMappingTable Name=\"ProductCategory\"><MapItem Name=\"Servers\" ID=\"3\"/></IDMappingTable></Category></IDMapping>");
                File.WriteAllText(Path.Combine(h, "ProductInfos.xml"), "<ProductInfos/>");
                return "";
            });
            Assert.True(code == 0, output);
            Assert.Contains("sp_InsertProductTypeIntoTMCML10N", log);
            Assert.Contains("New Product", log);
            Assert.Contains("@productType=84, @productCategory=3", log);
        }

        [Fact]
        public void InsertMergedTablesWithoutStringTableReturnsMinus500()
        {
            var (code, output, _) = RunOnDb("{}", "InsertMergedTables.exe", _ => "");
            Assert.Equal(ProgramRunner.Code(-500), code);
            Assert.Contains("StringTable.xml doesn't exist", output);
        }

        [Fact]
        public void PolicyMigrationToolWritesManagedSettingsForTheNamedPolicy()
        {
            const string settings = "{\"data\":[{\"wcomponent_name\":\"wcu1\"}]}";
            var (_, output, log) = RunOnDb(@"{ ""statements"": { ""FROM tb_sCloudPolicy AS p"": { ""results"": [ { ""columns"": [""DisplayName nvarchar(64)"", ""PolicyID uniqueidentifier"", ""ProfileID uniqueidentifier"", ""UserID nvarchar(64)"", ""PolicyVersion int"", ""ProductID nvarchar(16)"", ""ActivatedSettings nvarchar(max)"", ""Settings nvarchar(max)""],
                ""rows"": [[""P1"", ""11111111-1111-1111-1111-111111111111"", ""22222222-2222-2222-2222-222222222222"", ""root"", 1, ""15"", " + Newtonsoft.Json.JsonConvert.ToString(settings) + ", " + Newtonsoft.Json.JsonConvert.ToString(settings) + @"]] } ] } } }",
                "PolicyMigrationTool.exe", h =>
                {
                    Directory.CreateDirectory(Path.Combine(h, "PHP"));
                    File.WriteAllText(Path.Combine(h, "PHP", "php.exe"), "#!/bin/sh\nprintf wp=wp1\n");  // the PHP run that names the widget pool
                    Process.Start("chmod", "+x \"" + Path.Combine(h, "PHP", "php.exe") + "\"").WaitForExit();
                    var wcu = Directory.CreateDirectory(Path.Combine(h, "WebUI", "WebApp", "widget", "repository", "widgetPool", "wp1", "widgetComponent", "wcu1")).FullName;
                    File.WriteAllText(Path.Combine(wcu, "component.xml"), "<wcomponent><categories><category><category_product_id>15</category_product_id></category></categories></wcomponent>");
                    File.WriteAllText(Path.Combine(wcu, "policy_schema.js"), "{\"policy_schema\":{\"wcomponent_name\":\"wcu1\",\"wcomponent_version\":\"1.0\",\"settings\":[{\"name\":\"s1\",\"default_inheritance_permission\":1,\"value\":5}]}}");
                    return "P1";
                });
            Assert.Contains("@PolicyName='P1'", log);
            Assert.Contains("@policyID=11111111-1111-1111-1111-111111111111, @isInherited=0, @deviations=-1, @policyVersion=2", log);
            Assert.Contains("managed_settings", log);
            Assert.Contains("\"wcomponent_name\":\"wcu1\",\"wcomponent_version\":\"1.0\",\"settings\":[{\"name\":\"s1\",\"setting_mode\":1,\"inheritance_permission\":1,\"value\":5,\"base_value\":5}]", log.Replace("\\\"", "\""));
        }

        [Fact]
        public void PolicyMigrationToolMarksAnEmptyExclusionListEmpty()
        {
            const string settings = "{\"data\":[{\"wcomponent_name\":\"comOSCEMSS\",\"ExcludedFile\":\"\"}]}";
            var (_, _, log) = RunOnDb(@"{ ""statements"": { ""FROM tb_sCloudPolicy AS p"": { ""results"": [ { ""columns"": [""DisplayName nvarchar(64)"", ""PolicyID uniqueidentifier"", ""ProfileID uniqueidentifier"", ""UserID nvarchar(64)"", ""PolicyVersion int"", ""ProductID nvarchar(16)"", ""ActivatedSettings nvarchar(max)"", ""Settings nvarchar(max)""],
                ""rows"": [[""P1"", ""11111111-1111-1111-1111-111111111111"", ""22222222-2222-2222-2222-222222222222"", ""root"", 1, ""15"", " + Newtonsoft.Json.JsonConvert.ToString(settings) + ", " + Newtonsoft.Json.JsonConvert.ToString(settings) + @"]] } ] } } }",
                "PolicyMigrationTool.exe", h =>
                {
                    Directory.CreateDirectory(Path.Combine(h, "PHP"));
                    File.WriteAllText(Path.Combine(h, "PHP", "php.exe"), "#!/bin/sh\nprintf wp=wp1\n");
                    Process.Start("chmod", "+x \"" + Path.Combine(h, "PHP", "php.exe") + "\"").WaitForExit();
                    var wcu = Directory.CreateDirectory(Path.Combine(h, "WebUI", "WebApp", "widget", "repository", "widgetPool", "wp1", "widgetComponent", "comOSCEMSS")).FullName;
                    File.WriteAllText(Path.Combine(wcu, "component.xml"), "<wcomponent><categories><category><category_product_id>15</category_product_id></category></categories></wcomponent>");
                    File.WriteAllText(Path.Combine(wcu, "policy_schema.js"), "{\"policy_schema\":{\"wcomponent_name\":\"comOSCEMSS\",\"wcomponent_version\":\"1.0\",\"settings\":[{\"name\":\"osce-manualscan-excludedfiles\",\"default_inheritance_permission\":1,\"value\":{\"ExcludedFile\":[],\"isEmpty\":0}}]}}");
                    return "P1";
                });
            Assert.Contains("\"name\":\"osce-manualscan-excludedfiles\",\"setting_mode\":1,\"inheritance_permission\":1,\"value\":{\"ExcludedFile\":[],\"isEmpty\":1}", log.Replace("\\\"", "\""));
        }

        [Fact]
        public void DBSchemaExporterExportsTheLiveSchemaAndJudgesItCompatible()
        {
            var (code, output, log) = RunOnDb(@"{ ""statements"": {
 ""A.name AS TABLE_NAME"": { ""results"": [ { ""columns"": [""TABLE_NAME nvarchar(128)""], ""rows"": [[""tb_A""]] } ] },
 ""TableName = O.name"": { ""results"": [ { ""columns"": [""TableName nvarchar(128)"", ""Column_Name nvarchar(128)"", ""Type nvarchar(128)"", ""Length int"", ""DefaultTypeLength int"", ""Increment nvarchar(40)"", ""isNullable int"", ""isIdentity int"", ""Default_Value nvarchar(100)""],
    ""rows"": [[""tb_A"", ""ID"", ""int"", 4, 4, ""0"", 0, 0, """"], [""tb_A"", ""Name"", ""nvarchar"", 64, 8000, ""0"", 1, 0, """"]] } ] },
 ""c.name as PK_name"": { ""results"": [ { ""columns"": [""TableName nvarchar(128)"", ""PK_name nvarchar(128)""], ""rows"": [[""tb_A"", ""ID""]] } ] },
 ""SI.name AS IndexName"": { ""results"": [ { ""columns"": [""TableName nvarchar(128)"", ""IndexName nvarchar(128)"", ""IndexKeyColumn nvarchar(128)"", ""ClusterType nvarchar(16)"", ""IsUnique nvarchar(16)"", ""IsInculdedColumn bit""], ""rows"": [] } ] } } }", "DBSchemaExporter.exe", h =>
            {
                File.WriteAllText(Path.Combine(h, "schema.xml"), "<DBSchema Name=\"dbo\"><Database><SchemaTable><SchemaGroup><Table Name=\"tb_A\">" +
                    "<Attribute Name=\"ID\" DataType=\"integer\" DataLength=\"default\" Nullable=\"false\" KeyType=\"primary\"/>" +
                    "<Attribute Name=\"Name\" DataType=\"unicode_string\" DataLength=\"64\" Nullable=\"true\" KeyType=\"none\"/></Table><Table Name=\"tb_Gone\"/></SchemaGroup></SchemaTable></Database></DBSchema>");
                return "-of schema.xml -nf new.xml -ef export.xml";
            });
            Assert.Equal(0, code);
            Assert.Contains("Database schema is compatible? Yes", output);
            Assert.Contains("WHERE S.name=@SchemaName', '@SchemaName nvarchar(128)', @SchemaName='dbo'", log);
            var export = File.ReadAllText(Path.Combine(Home(log), "export.xml"));
            Assert.Contains("<Attribute Name=\"Name\" DataType=\"unicode_string\" DataLength=\"64\" Nullable=\"true\" KeyType=\"none\" />", export);
            Assert.DoesNotContain("tb_Gone", File.ReadAllText(Path.Combine(Home(log), "new.xml")));
        }

        [Fact]
        public void DBSchemaExporterFailsWithoutTheReferenceFile()
        {
            var (code, _) = ProgramRunner.Run("DBSchemaExporter.exe", $"-of \"{Path.Combine(TempDir(), "schema.xml")}\"");
            Assert.NotEqual(0, code);
        }

        /// <summary>The widget framework files PolicyMigrator reads: tmwf.db (one product 15.4), widgetPool config.php, en_US names.</summary>
        static void WriteWidgetPool(string home)
        {
            string repo = Path.Combine(home, "WebUI", "WebApp", "widget", "repository");
            Directory.CreateDirectory(Path.Combine(repo, "db", "sqlite"));
            using (var db = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(repo, "db", "sqlite", "tmwf.db")))
            {
                db.Open();
                new System.Data.SQLite.SQLiteCommand("CREATE TABLE WIDGET_COMPONENT_CATEGORY(category_product_id TEXT); INSERT INTO WIDGET_COMPONENT_CATEGORY VALUES('15.4');", db).ExecuteNonQuery();
            }
            var lang = Directory.CreateDirectory(Path.Combine(repo, "widgetPool", "wp1", "widgetBase", "modProduct", "lang")).FullName;
            File.WriteAllText(Path.Combine(repo, "widgetPool", "config.php"), "<?php define(\"WP_WEBROOT_NO_SLASH\", '/widget/repository/widgetPool/wp1'); ?>");
            File.WriteAllText(Path.Combine(lang, "en_US.xml"), "<translations><string id=\"product_15.4\">Apex Agent</string></translations>");
            Registry.SetValue(Tvcs, "Language", "en_US");
            using (var k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AlmeZo\TVCS", true)) k.Flush();
        }

        [Fact]
        public void PolicyMigratorExportsThePoliciesOfTheProductTypeItSets()
        {
            var (_, output, log) = RunOnDb(@"{ ""statements"": { ""FROM tb_sCloudPolicyProfile CPP"": { ""results"": [ { ""columns"": [""Settings nvarchar(max)"", ""ActivatedSettings nvarchar(max)"", ""DisplayName nvarchar(256)""],
                ""rows"": [[""{\""data\"":[1]}"", ""{\""data\"":[2]}"", ""Office &amp; Lab""]] } ] } } }", "PolicyMigrator.exe", h => { WriteWidgetPool(h); return "--export --settype=15.4"; });
            string home = Home(log);
            Assert.Contains("The policies exported successfully.", output);
            Assert.Contains("@productType='15.4'", log);
            Assert.Contains("ProductType=15.4", File.ReadAllText(Path.Combine(home, "config.ini")));
            Assert.Equal("{\"data\":[1]}\n{\"data\":[2]}", File.ReadAllText(Path.Combine(home, "Apex Agent", "Office & Lab.json")).Replace("\r", "").TrimEnd());
            Assert.Contains("ProductType=15.4", File.ReadAllText(Path.Combine(home, "Apex Agent", "ImportPolicyConf.ini")));
        }

        [Fact]
        public void PolicyMigratorImportsAFolderOfPolicies()
        {
            var (_, output, log) = RunOnDb(@"{ ""statements"": { ""FROM v_UserInfo WHERE RoleName"": { ""results"": [ { ""columns"": [""UserGuid char(36)""], ""rows"": [[""33333333-3333-3333-3333-333333333333""]] } ] } },
                ""procedures"": { ""sp_Policy_CreateProfile"": { ""results"": [ { ""columns"": [""ProfileID uniqueidentifier""], ""rows"": [[""22222222-2222-2222-2222-222222222222""]] } ], ""return"": 0 },
                ""sp_Policy_CreatePolicy"": { ""results"": [ { ""columns"": [""PolicyID uniqueidentifier""], ""rows"": [[""11111111-1111-1111-1111-111111111111""]] } ], ""return"": 0 } } }",
                "PolicyMigrator.exe", h =>
                {
                    WriteWidgetPool(h);
                    var folder = Directory.CreateDirectory(Path.Combine(h, "in")).FullName;
                    File.WriteAllText(Path.Combine(folder, "Lab.json"), "{\"data\":[1]}\n{\"data\":[1]}\n");
                    File.WriteAllText(Path.Combine(folder, "ImportPolicyConf.ini"), "[Settings]\nProductType=15.4\n");
                    return $"\"--import={folder}\"";
                });
            Assert.Contains("The policies imported successfully.", output);
            Assert.Contains("sp_Policy_CreateProfile @DisplayName='Lab', @Settings='{\"data\":[1]}', @ActivatedSettings='{\"data\":[1]}', @ProductID='15.4', @UserID='33333333-3333-3333-3333-333333333333'", log);
            Assert.Contains("sp_Policy_CreatePolicy @DisplayName='Lab', @ProfileID=22222222-2222-2222-2222-222222222222", log);
        }

        [Fact]
        public void PolicyMigratorListsProductsInItsHelpAndRefusesUnknownOptions()
        {
            var (_, output, _) = RunOnDb("{}", "PolicyMigrator.exe", h => { WriteWidgetPool(h); return "--help"; });
            Assert.Contains("15.4 > Apex Agent", output);
            var (_, bad, _) = RunOnDb("{}", "PolicyMigrator.exe", h => { WriteWidgetPool(h); return "--bogus"; });
            Assert.Contains("The specified command is not valid.", bad);
        }

    }
}
