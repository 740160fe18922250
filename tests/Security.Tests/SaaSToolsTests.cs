using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>The SaaS setup and status tools (051, 076, 087, 088, 101) and the setup helpers (035, 110), each started as its README says;
    /// the product's settings in Mono's registry, the database in stubs/SqlServer, the console's
    /// sCloudService in stubs/sCloudService.</summary>
    [Collection("ProductRegistry")]
    public class SaaSToolsTests : IDisposable
    {
        readonly string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "saas-" + Path.GetRandomFileName())).FullName;
        Process sql, soap, azurite;

        public SaaSToolsTests()
        {
            File.WriteAllText(Path.Combine(home, "DataSource.xml"),
                $"<DataSource><Source ID=\"sa\" Password=\"{new EncryptDecrypt().NewEncryptStr("pw")}\"/></DataSource>");
            Settings("HomeDirectory", home, "DBName", "db_ControlManager", "SQLWinAccount", "0", "SQLServer", "127.0.0.1,1");
        }

        /// <summary>Name/value pairs into HKLM\SOFTWARE\AlmeZo\TVCS and its 32-bit view (101 reads that), flushed:
        /// the programs read the registry files in their own process.</summary>
        static void Settings(params string[] nv)
        {
            foreach (var path in new[] { @"SOFTWARE\AlmeZo\TVCS", @"SOFTWARE\Wow6432Node\AlmeZo\TVCS" })
                using (var key = Registry.LocalMachine.CreateSubKey(path))
                {
                    for (int i = 0; i < nv.Length; i += 2) key.SetValue(nv[i], nv[i + 1]);
                    key.Flush();
                }
        }

        public void Dispose()
        {
            foreach (var p in new[] { sql, soap, azurite })
                if (p != null && !p.HasExited) p.Kill();
        }

        /// <summary>Starts a stand-in of bin/ in the home folder and gives the port it printed.</summary>
        string Start(string exe, string file, string json, string log, out Process p)
        {
            File.WriteAllText(Path.Combine(home, file), json);
            p = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", exe)}\" 0 {file} {log}")
                { WorkingDirectory = home, UseShellExecute = false, RedirectStandardOutput = true });
            var line = p.StandardOutput.ReadLine();
            return line.Substring(line.LastIndexOf(':') + 1);
        }

        void Database(string statements) =>
            Settings("SQLServer", "127.0.0.1," + Start("SqlServer.exe", "data.json", "{ \"statements\": {" + statements + "} }", "sql.log", out sql));

        /// <summary>The console's sCloudService stand-in, named in SystemConfiguration.xml.</summary>
        void Console(string answers) =>
            File.WriteAllText(Path.Combine(home, "SystemConfiguration.xml"), "<Document><MSG><P Name=\"m_strProtocol\" Value=\"http\"/>" +
                $"<P Name=\"m_uiWebServer_Port\" Value=\"{Start("sCloudService.exe", "answers.json", answers, "soap.log", out soap)}\"/>" +
                "<P Name=\"m_strWebServer_HostName\" Value=\"127.0.0.1\"/></MSG></Document>");

        string Log(string name) => File.ReadAllText(Path.Combine(home, name));

        [Fact]
        public void StatusCheckGivesGeneralCodeWhereServicesCannotBeQueried()
        {
            // Mono has no Windows services: ServiceController throws, Main's catch gives General (-99).
            var (code, output) = ProgramRunner.Run("TMCMStatusCheckTool.exe", "");
            Assert.Equal(ProgramRunner.Code(-99), code);
            Assert.Contains("Return code = -99", output);
        }

        [Fact]
        public void GarsaLorRegistersProductThroughConsoleService()
        {
            Console("{ \"AddServerSetting\": { \"Result\": 0, \"Data\": { \"server_guid\": \"G-9\" } } }");
            var (code, o) = ProgramRunner.Run("GarsaLor.exe", "\"{\\\"wsiproducts\\\":[{\\\"product_name\\\":\\\"WSI\\\",\\\"product_FQDN\\\":\\\"wsi.local\\\"," +
                "\\\"product_account\\\":\\\"admin\\\",\\\"product_password\\\":\\\"p&w\\\",\\\"product_type\\\":\\\"15\\\"}]}\"");
            Assert.True(code == 0, o);
            Assert.Contains("AddServerSetting serverFQDN=wsi.local&displayName=WSI&productID=15&userName=admin&password=p%26w", Log("soap.log"));
        }

        [Fact]
        public void GarsaLorUnregistersEveryServerOfTheProductAndFailsOnARefusal()
        {
            Database("\"FROM tb_ServerList\": { \"results\": [ { \"columns\": [\"ServerID varchar(36)\"], \"rows\": [[\"G-1\"], [\"G-2\"]] } ] }");
            Console("{ }");  // DeleteServerSetting not served: Result 1
            var (code, _) = ProgramRunner.Run("GarsaLor.exe", "\"{\\\"wsiproducts\\\":[{\\\"product_name\\\":null,\\\"product_FQDN\\\":null," +
                "\\\"product_account\\\":null,\\\"product_password\\\":null,\\\"product_type\\\":\\\"15\\\",\\\"action\\\":\\\"u\\\"}]}\"");
            Assert.Equal(ProgramRunner.Code(-99), code);
            Assert.Contains("DeleteServerSetting serverID=G-1&force=1&\nDeleteServerSetting serverID=G-2&force=1&", Log("soap.log"));
            Assert.Contains("@ProductID='15'", Log("sql.log"));
        }

        [Fact]
        public void GarsaLorFailsWhenARegistrationFailsBeforeAnUnregistrationSucceeds()
        {
            Database("\"FROM tb_ServerList\": { \"results\": [ { \"columns\": [\"ServerID varchar(36)\"], \"rows\": [[\"G-1\"]] } ] }");
            Console("{ \"DeleteServerSetting\": { \"Result\": 0 } }");  // AddServerSetting not served: Result 1
            var (code, _) = ProgramRunner.Run("GarsaLor.exe", "\"{\\\"wsiproducts\\\":[{\\\"product_name\\\":\\\"WSI\\\",\\\"product_FQDN\\\":\\\"wsi.local\\\"," +
                "\\\"product_account\\\":\\\"admin\\\",\\\"product_password\\\":\\\"pw\\\",\\\"product_type\\\":\\\"15\\\"},{\\\"product_name\\\":null,\\\"product_FQDN\\\":null," +
                "\\\"product_account\\\":null,\\\"product_password\\\":null,\\\"product_type\\\":\\\"16\\\",\\\"action\\\":\\\"U\\\"}]}\"");
            Assert.Equal(ProgramRunner.Code(-99), code);
            Assert.Contains("DeleteServerSetting serverID=G-1&force=1&", Log("soap.log"));
        }

        /// <summary>The install folder "Control Manager" under the home folder, with the database settings.</summary>
        string Install()
        {
            var inst = Directory.CreateDirectory(Path.Combine(home, "Control Manager")).FullName;
            File.Copy(Path.Combine(home, "DataSource.xml"), Path.Combine(inst, "DataSource.xml"));
            Settings("HomeDirectory", inst);
            return inst;
        }

        [Fact]
        public void RenvaLiaBacksUpListedFilesRegistryAndWebConfigWithoutConnectionStrings()
        {
            var inst = Install();
            Directory.CreateDirectory(Path.Combine(inst, "WebUI", "WebApp"));
            Directory.CreateDirectory(Path.Combine(inst, "Logs"));
            File.WriteAllText(Path.Combine(inst, "WebUI", "WebApp", "Web.config"), "<configuration><connectionStrings><add name=\"db\" " +
                "connectionString=\"Password=secret\"/></connectionStrings><system.web><identity impersonate=\"true\"/></system.web></configuration>");
            File.WriteAllText(Path.Combine(inst, "Logs", "a.log"), "a");
            File.WriteAllText(Path.Combine(inst, "Logs", "b.txt"), "b");
            File.WriteAllText(Path.Combine(home, "list.txt"), "DataSource.xml\r\nWebUI\\WebApp\r\nLogs\\*.log\r\n");
            // The storage account is azurite's, its blob endpoint named by the console's storage setting.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start(); var port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
            azurite = Process.Start(new ProcessStartInfo("azurite-blob", $"--blobHost 127.0.0.1 --blobPort {port} --location \"{home}/azurite\" --silent") { UseShellExecute = false });
            const string key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
            var storage = $"DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey={key};BlobEndpoint=http://127.0.0.1:{port}/devstoreaccount1;";
            File.WriteAllText(Path.Combine(inst, "SystemConfiguration.xml"), $"<Document><MSG><P Name=\"m_strAzureStorageConnectionString\" Value=\"{storage}\"/></MSG></Document>");
            for (int i = 0; i < 50 && !Connects(port); i++) System.Threading.Thread.Sleep(200);
            var zip = Path.Combine(home, "backup.zip");
            var (code, o) = ProgramRunner.Run("RenvaLia.exe", "\"{\\\"mode\\\":\\\"backup\\\",\\\"settings\\\":{\\\"sa_name\\\":\\\"devstoreaccount1\\\"," +
                $"\\\"sa_key\\\":\\\"{key}\\\",\\\"setting_container\\\":\\\"settings\\\",\\\"setting_zipname\\\":\\\"{zip}\\\"," +
                $"\\\"backup_list_file\\\":\\\"{home}/list.txt\\\",\\\"backup_temp_dir\\\":\\\"{home}/temp\\\"}}}}\"");

            Assert.True(code == 0, o);
            Assert.False(File.Exists(zip));   // removed once uploaded
            Assert.False(Directory.Exists(Path.Combine(home, "temp")));   // with the decrypted Web.config copy
            Microsoft.WindowsAzure.Storage.CloudStorageAccount.Parse(storage).CreateCloudBlobClient().GetContainerReference("settings")
                .GetBlockBlobReference("backup.zip").DownloadToFile(zip, FileMode.Create);
            using (var archive = ZipFile.OpenRead(zip))
            {
                Assert.Equal(new[] { "CALLEDOR.reg", "Control Manager/DataSource.xml", "Control Manager/Logs/a.log", "Control Manager/WebUI/WebApp/Web.config" },
                    archive.Entries.Select(e => e.FullName).OrderBy(n => n));
                Assert.Contains("\"HomeDirectory\"=\"" + inst.Replace("\\", "\\\\") + "\"", new StreamReader(archive.GetEntry("CALLEDOR.reg").Open()).ReadToEnd());
                var webConfig = new StreamReader(archive.GetEntry("Control Manager/WebUI/WebApp/Web.config").Open()).ReadToEnd();
                Assert.DoesNotContain("secret", webConfig);
                Assert.Contains("impersonate=\"true\"", webConfig);
            }
        }

        static bool Connects(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; }
        }

        [Fact]
        public void RenvaLiaRestoresDownloadedFilesRegistryAndDatabase()
        {
            var inst = Install();
            Database("\"TRUNCATE TABLE dbo.tb_SystemPatternList\": { }");
            Directory.CreateDirectory(Path.Combine(inst, "DBConfig"));
            Directory.CreateDirectory(Path.Combine(inst, "WebUI", "WebApp"));
            File.WriteAllText(Path.Combine(inst, "WebUI", "WebApp", "Web.config"), "<configuration/>");
            File.WriteAllText(Path.Combine(inst, "a.log"), "now");
            var zip = Path.Combine(home, "served.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(archive.CreateEntry("Control Manager/a.log").Open())) w.Write("backed up");
                using (var w = new StreamWriter(archive.CreateEntry("CALLEDOR.reg").Open()))
                    w.Write("Windows Registry Editor Version 5.00\r\n\r\n[HKEY_LOCAL_MACHINE\\SOFTWARE\\AlmeZo\\TVCS]\r\n\"Version\"=\"9.9\"\r\n");
            }
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start(); var port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            Task.Run(() => { var c = http.GetContext(); var b = File.ReadAllBytes(zip); c.Response.OutputStream.Write(b, 0, b.Length); c.Response.Close(); });
            try
            {
                var (code, output) = ProgramRunner.Run("RenvaLia.exe", $"\"{{\\\"mode\\\":\\\"restore\\\",\\\"settings\\\":{{\\\"settingfile_url\\\":\\\"http://127.0.0.1:{port}/backup.zip\\\"," +
                    $"\\\"backup_zip_file\\\":\\\"{home}/dl.zip\\\",\\\"backup_temp_dir\\\":\\\"{home}/temp\\\"}}}}\"");
                Assert.True(code == 0, output);
                Assert.Contains("DBConfig.exe stand-in: -DBName=db_ControlManager -DBAccount=sa -DBPassword=*** -Mode=SQL", output);
            }
            finally { http.Close(); }
            Assert.Equal("backed up", File.ReadAllText(Path.Combine(inst, "a.log")));
            // The import was made by another process: read the key's file (this process keeps its own copy of the key).
            Assert.Contains("type=\"string\">9.9</value>", File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "/etc/mono/registry",
                "LocalMachine/software/almezo/tvcs/values.xml")));
            Assert.Contains("TRUNCATE TABLE dbo.tb_SystemPatternList", Log("sql.log"));
            Assert.False(Directory.Exists(Path.Combine(home, "temp")));
        }

        [Fact]
        public void RenvaLiaStartsTheServicesAgainWhenTheDownloadFails()
        {
            Install();
            var (code, output) = ProgramRunner.Run("RenvaLia.exe", $"\"{{\\\"mode\\\":\\\"restore\\\",\\\"settings\\\":{{\\\"settingfile_url\\\":\\\"http://127.0.0.1:{ProgramRunner.FreePort()}/backup.zip\\\"," +
                $"\\\"backup_zip_file\\\":\\\"{home}/dl.zip\\\",\\\"backup_temp_dir\\\":\\\"{home}/temp\\\"}}}}\"");
            Assert.True(code != 0, output);
            Assert.Contains("The TMCM service was started successfully.", output);
        }

        [Fact]
        public void AccountUpdaterCreatesClpAccountAndLinksLogonAccounts()
        {
            Database("\"FROM tb_TreeNode\": { \"results\": [ { \"columns\": [\"GUID varchar(36)\"], \"rows\": [[\"01234567-89ab-cdef-0123-456789abcdef\"]] } ] }");
            var (code, o) = ProgramRunner.Run("AccountUpdater.exe", "\"{\\\"Operation\\\":\\\"add\\\",\\\"AccountInfo\\\":{\\\"Account\\\":\\\"clp\\\"," +
                "\\\"Type\\\":\\\"clp\\\",\\\"Password\\\":\\\"pw\\\",\\\"Mail\\\":\\\"a@b.c\\\"}}\"");
            Assert.True(code == 0, o);
            var log = Log("sql.log");
            Assert.Contains("SELECT * FROM dbo.tb_Account WITH(NOLOCK) WHERE Category=99 AND Type=1", log);
            Assert.Contains("sp_InsertNewUser @ID='clp', @Type=1, @Category=99, @DisplayName='clp'", log);
            Assert.Contains("sp_InsertUserInRole @UserName='clp', @RoleName='Administrators'", log);
            Assert.Contains("@CLPAccount='clp'", log.Substring(log.IndexOf("UPDATE dbo.tb_SingleSignOnUserInfo")));
        }

        [Fact]
        public void AccountUpdaterReportsALogonLinkThatFailed()
        {
            Database("\"FROM tb_TreeNode\": { \"results\": [ { \"columns\": [\"GUID varchar(36)\"], \"rows\": [[\"01234567-89ab-cdef-0123-456789abcdef\"]] } ] }," +
                "\"UPDATE dbo.tb_ServerList\": { \"error\": \"The UPDATE statement conflicted\" }");
            var (code, o) = ProgramRunner.Run("AccountUpdater.exe", "\"{\\\"Operation\\\":\\\"add\\\",\\\"AccountInfo\\\":{\\\"Account\\\":\\\"clp\\\"," +
                "\\\"Type\\\":\\\"clp\\\",\\\"Password\\\":\\\"pw\\\",\\\"Mail\\\":\\\"a@b.c\\\"}}\"");
            Assert.True(code == ProgramRunner.Code((int)AlmeZo.CALLEDOR.SaaSUtility.ReturnCode.SAAS_ERROR_CODE.DB_ERROR), o);
        }

        [Fact]
        public void OperatorAccountIsRenamedAndItsPasswordStoredAesEncrypted()
        {
            Database("\"FROM tb_TreeNode\": { \"results\": [ { \"columns\": [\"GUID varchar(36)\"], \"rows\": [[\"01234567-89ab-cdef-0123-456789abcdef\"]] } ] }," +
                "\"FROM v_UserInfo\": { \"results\": [ { \"columns\": [\"UserGuid char(36)\"], \"rows\": [[\"U-1\"]] } ] } }, \"procedures\": { " +
                "\"dbo.sp_TMCMSDK_QueryUserByGuid\": { \"results\": [ { \"columns\": [\"UserName nvarchar(64)\", \"FullName nvarchar(64)\", \"MailAddress nvarchar(64)\", " +
                "\"PhoneNumber nvarchar(9)\", \"MobilePhoneNumber nvarchar(9)\", \"DomainName nvarchar(9)\", \"ADObjectGuid nvarchar(9)\", \"Category int\", \"IsReadOnly bit\"], " +
                "\"rows\": [[\"opt\", \"Opt\", \"o@x.y\", \"\", \"\", \"\", \"\", 1, 0]] } ] }");
            Assert.Equal(AlmeZo.CALLEDOR.SaaSUtility.ReturnCode.SAAS_ERROR_CODE.SUCCESS,
                AlmeZo.CALLEDOR.SaaSUtility.Utilities.AccountManagement.UpdateOptAccount("opt", "pw"));
            var log = Log("sql.log");
            Assert.Contains("@ID='opt', @Category=99", log);
            Assert.Contains("UPDATE dbo.tb_Account SET ID=@OPTAccount WHERE Category=1 AND Type=1", log);
            // The MD5 of "pw" (5bd2...), AES-256 with the key from the root node's GUID.
            Assert.Contains("@MailAddress='o@x.y', @UserGuid='U-1', @Password='" + CALLEDORHashAlgorithm.EncryptAES256(CALLEDORHashAlgorithm.GetMD5Hash("pw"),
                "0123456789abcdef0123456789abcdef", "0123456789abcdef") + "'", log);
        }

        [Fact]
        public void DeployNowCommandGoesToCommandProcessorForTheSuperUser()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start(); var port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
            Database($"\"FROM tb_ProcessInfo\": {{ \"results\": [ {{ \"columns\": [\"PI_ListenPort int\"], \"rows\": [[{port}]] }} ] }}," +
                "\"RoleName='_SuperUsers'\": { \"results\": [ { \"columns\": [\"UserGuid char(36)\", \"UserName nvarchar(9)\", \"RoleDisplayName nvarchar(9)\", " +
                "\"DomainName nvarchar(9)\", \"FullName nvarchar(9)\", \"MailAddress nvarchar(9)\", \"PhoneNumber nvarchar(9)\", \"MobilePhoneNumber nvarchar(9)\", " +
                "\"CreateTime datetime\", \"LastLoginTime datetime\", \"IsActivate int\", \"CreatorGuid nvarchar(9)\", \"CMGuid nvarchar(9)\", \"Category int\", " +
                "\"CategoryDisplayName nvarchar(9)\", \"ObjectGuid nvarchar(9)\", \"BaseDN nvarchar(9)\"], " +
                "\"rows\": [[\"U-1\", \"root\", \"\", \"\", \"\", \"\", \"\", \"\", null, null, 1, \"\", \"\", 1, \"\", \"\", \"\"]] } ] } }, \"procedures\": { " +
                "\"sp_GetSSOInfo\": { \"results\": [ { \"columns\": [\"NodeType int\", \"ProductID nvarchar(9)\", \"EntityID nvarchar(9)\", \"MenuVersion nvarchar(9)\", " +
                "\"TreeView int\"], \"rows\": [[1, \"OSCE\", \"E-1\", \"10\", 1]] } ] }");
            string request = null;
            using (var server = new AlmeZo.CALLEDOR.Utilities.IPC.IPCServer(port))
            {
                server.IPCResponseHandler += (AlmeZo.CALLEDOR.Utilities.IPC.IPCBufferReader r, ref AlmeZo.CALLEDOR.Utilities.IPC.StreamBuffer response) =>
                {
                    request = $"{r.PopUInt16()} {r.PopInt32()} {r.PopInt32()} {r.PopUnicodeStrFromAsciiStr()}";
                    response.AddUInt16(1966).AddInt32(1).AddAnsiStr("T-1");   // DEPLOY_OK
                };
                Assert.True(new AlmeZo.CALLEDOR.SaaSUtility.Utilities.UpdateUtility().SendDeployNowCommand("S-1",
                    AlmeZo.CALLEDOR.SaaSUtility.Utilities.UpdateUtility.COMPONENT_DEPLOY_COMMAND_ID.PATTERN));
            }
            // SC_DEPLOY_NOW_REST_REQUEST, virus pattern, every target, the server's node with the pattern command
            Assert.StartsWith("1965 1 -1 <NodeInfo Type=\"1\" ParentGUID=\"\" GUID=\"S-1\" CommandID=\"1101\" ProductID=\"OSCE\" EntityID=\"E-1\"", request);
            Assert.Contains("sp_GetSSOInfo @strGUID='S-1", Log("sql.log"));
        }

        [Fact]
        public void QuariVoRefusesActivationCodeTheLicenceLibraryCannotRead()
        {
            var inst = Install();
            File.WriteAllText(Path.Combine(inst, "IDMapping.xml"), "<IDMapping/>");
            File.WriteAllText(Path.Combine(inst, "ProductInfos.xml"), "<ProductInfos/>");
            // The licence API stand-in refuses every call: decomposing the key fails, the key is not deployed.
            var (code, o) = ProgramRunner.Run("QuariVo.exe", "\"{\\\"ac_keys\\\":[\\\"AB-CD12-EFGH3-IJKL4-MNOP5-QRST6-UVWX7\\\"]}\"");
            Assert.Equal(ProgramRunner.Code(-99), code);
            Assert.True(o.Contains("Fail to decompose AC"), o);
        }

        [Fact]
        public void RestfulServiceSetupUtilityEditsWebConfig()
        {
            var config = Path.Combine(home, "web.config");
            File.WriteAllText(config, "<configuration><system.web><httpHandlers/></system.web><system.webServer><handlers/></system.webServer>" +
                "<location path=\"XWS\"><system.webServer><httpErrors/></system.webServer></location></configuration>");
            foreach (var args in new[] { "AddScript {0} Rest RestfulService/Upload My.Handler 7", "AddScript {0} Old RestfulService/Old My.Old 6",
                "AddRemoveScript {0} WebDAV", "SetISS7PlusHTTPErrorsPerLocation {0} XWS existingResponse PassThrough 7",
                "AddCommonHeader {0} X-Frame-Options SAMEORIGIN", "AddCommonHeader {0} X-A 1", "RemoveCommonHeader {0} X-A" })
                Assert.Equal(0, ProgramRunner.Run("RestfulServiceSetupUtility.NET.exe", string.Format(args, config)).ExitCode);
            var xml = System.Xml.Linq.XDocument.Load(config).Root;
            Assert.Equal("My.Handler", xml.Element("system.webServer").Element("handlers").Element("add").Attribute("type").Value);
            Assert.Equal("WebDAV", xml.Element("system.webServer").Element("handlers").Element("remove").Attribute("name").Value);
            Assert.Equal("RestfulService/Old/*", xml.Element("system.web").Element("httpHandlers").Element("add").Attribute("path").Value);
            Assert.Equal("PassThrough", xml.Element("location").Element("system.webServer").Element("httpErrors").Attribute("existingResponse").Value);
            Assert.Equal(new[] { "X-Frame-Options=SAMEORIGIN" }, xml.Element("system.webServer").Element("httpProtocol").Element("customHeaders")
                .Elements("add").Select(a => a.Attribute("name").Value + "=" + a.Attribute("value").Value));
            // The IIS 6 metabase (IIS://) is not there: the code's error code.
            Assert.Equal(ProgramRunner.Code(-500), ProgramRunner.Run("RestfulServiceSetupUtility.NET.exe", "ConfigIIS6").ExitCode);
        }

        [Fact]
        public void RestfulServiceSetupUtilityEncryptsRootPasswordWithAes()
        {
            Database("\"FROM tb_TreeNode\": { \"results\": [ { \"columns\": [\"GUID varchar(36)\"], \"rows\": [[\"01234567-89ab-cdef-0123-456789abcdef\"]] } ] }," +
                "\"SELECT Password FROM v_UserInfo\": { \"results\": [ { \"columns\": [\"Password nvarchar(256)\"], \"rows\": [[\"md5pw\"]] } ] }");
            var (code, o) = ProgramRunner.Run("RestfulServiceSetupUtility.NET.exe", "EncryptPasswordWithAES");
            Assert.True(code == 0, o);
            Assert.Contains("UPDATE tb_UserInfo SET Password = @Password", Log("sql.log"));
            Assert.Contains("@Password='tESPYlp723OPtXcHQdDF6g=='", Log("sql.log"));
        }

        [Fact]
        public void EntityFolderPathGeneratorRewritesEntityPaths()
        {
            Database("\"FROM tb_TreeNode\": { \"results\": [ { \"columns\": [\"Guid varchar(36)\", \"ParentGuid varchar(36)\", \"DisplayName nvarchar(64)\"], " +
                "\"rows\": [[\"R\", null, \"All\"], [\"S\", \"R\", \"Site\"], [\"A\", \"S\", \"pc1\"]] } ] }," +
                "\"FROM tb_EntityPathInfo\": { \"results\": [ { \"columns\": [\"EPI_EntityID varchar(36)\", \"EPI_FolderPath nvarchar(512)\"], " +
                "\"rows\": [[\"a\", \"\\\\old\"], [\"gone\", \"\\\\x\"]] } ] } }, \"tables\": { \"tb_EntityPathInfo\": [\"EPI_EntityID varchar(36)\", \"EPI_FolderPath nvarchar(512)\"]");
            var (_, o) = ProgramRunner.Run("EntityFolderPathGenerator.NET.exe", "");
            Assert.DoesNotContain("Exception occurs", o);
            var log = Log("sql.log");
            Assert.Contains("TRUNCATE TABLE tb_EntityPathInfo", log);
            // The stored id "a" gets A's path (ids compared upper- or lower-cased), "gone" none; the tree's other nodes are added.
            Assert.Contains(@"BULK tb_EntityPathInfo: 4 rows ('a', '\All\Site\pc1') ('gone', NULL) ('R', '\All') ('S', '\All\Site')", log);
        }

        [Fact]
        public void MalformedJsonGivesInvalidParameterCode()
        {
            foreach (var exe in new[] { "GarsaLor.exe", "RenvaLia.exe", "AccountUpdater.exe", "QuariVo.exe" })
                Assert.Equal(ProgramRunner.Code(-1), ProgramRunner.Run(exe, "\"{not json\"").ExitCode);
        }
    }
}
