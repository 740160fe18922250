using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Castle.DynamicProxy;
using RenmeNo.Commons;
using RenmeNo.Enums;
using RenmeNo.Extension;
using RenmeNo.Factories;
using RenmeNo.Interfaces;
using RenmeNo.Modules;
using RenmeNo.Repositories;
using Xunit;

namespace Security.Tests
{
    /// <summary>The setup wizard (081) under the example Burn host (stubs/BurnHost), and the installer engine's (072) install steps.</summary>
    public class InstallerTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "installer-" + Path.GetRandomFileName())).FullName;
        string regasm; // the Regasm stand-in this test put into Mono's runtime folder, taken away again

        public void Dispose()
        {
            if (regasm != null) File.Delete(regasm);
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        static InstallerTests()
        {
            // the wizard's environment check creates a private queue: Mono's System.Messaging over RabbitMQ
            if (Run("rabbitmqctl", "-n rabbit@localhost status", null) != 0)
            {
                var psi = new ProcessStartInfo("rabbitmq-server") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                psi.EnvironmentVariables["RABBITMQ_NODENAME"] = "rabbit@localhost";
                Process.Start(psi);
                for (int i = 0; i < 60 && Run("rabbitmqctl", "-n rabbit@localhost status", null) != 0; i++) Thread.Sleep(1000);
            }
        }

        static int Run(string file, string args, string[] env, int timeoutMs = 120000, string cwd = null)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = cwd ?? "" };
            for (int i = 0; env != null && i < env.Length; i += 2) psi.EnvironmentVariables[env[i]] = env[i + 1];
            try
            {
                using (var p = Process.Start(psi))
                {
                    var output = p.StandardOutput.ReadToEndAsync();
                    p.StandardError.ReadToEnd();
                    if (!p.WaitForExit(timeoutMs)) { p.Kill(); throw new TimeoutException(file + " " + args); }
                    return p.ExitCode;
                }
            }
            catch (System.ComponentModel.Win32Exception) { return -1; }
        }

        /// <summary>A Windows-like machine in a private Mono registry (IIS, ODBC driver, VC runtime), the bundle folder, an answer file.</summary>
        string[] Machine(string answer, params string[] tvcs)
        {
            var reg = Path.Combine(dir, "reg", "LocalMachine", "software");
            Action<string, string> key = (path, values) => File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(reg, path)).FullName, "values.xml"), "<values>" + values + "</values>");
            key("microsoft/inetstp", "<value name=\"MajorVersion\" type=\"string\">10</value>");
            key("microsoft/inetstp/components", string.Concat(new[] { "StaticContent", "ASPNET45", "WindowsAuthentication", "ASP", "CGI" }.Select(n => $"<value name=\"{n}\" type=\"int\">1</value>")));
            key("odbc/odbcinst.ini/odbc driver 13 for sql server", "<value name=\"Driver\" type=\"string\">/bin/sh</value>");
            key("odbc/odbcinst.ini/sql server", "<value name=\"Driver\" type=\"string\">/bin/sh</value>");
            key("microsoft/devdiv/vc/servicing/14.0/runtimeminimum", "<value name=\"Version\" type=\"string\">14.29.30133</value>");
            if (tvcs.Length > 0)
                key("almezo/tvcs", string.Concat(Enumerable.Range(0, tvcs.Length / 2).Select(i => $"<value name=\"{tvcs[2 * i]}\" type=\"string\">{tvcs[2 * i + 1]}</value>")));
            var bundle = Directory.CreateDirectory(Path.Combine(dir, "bundle")).FullName;
            File.WriteAllText(Path.Combine(bundle, "BootstrapperCore.config"), "<configuration><configSections><sectionGroup name=\"wix.bootstrapper\" type=\"Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperSectionGroup, BootstrapperCore\"><section name=\"host\" type=\"Microsoft.Tools.WindowsInstallerXml.Bootstrapper.HostSection, BootstrapperCore\" /></sectionGroup></configSections><wix.bootstrapper><host assemblyName=\"MainInstallerMBA\" /></wix.bootstrapper></configuration>");
            File.WriteAllText(Path.Combine(bundle, "TmVersion.h"), "#define TM_VERSION_SZ \"8.0\"\n#define TM_DISPLAY_VERSION_SZ \"8.0\"\n#define TM_SERVICE_PACK_VERSION_SZ \"0\"\n#define TM_PACTCH_VERSION_SZ \"0\"\n#define TM_REPACK_VERSION_SZ \"0\"\n");
            File.WriteAllText(Path.Combine(bundle, "TmBuild.h"), "#define TM_BUILD_SZ \"1234\"\n");
            File.WriteAllText(Path.Combine(dir, "answer.json"), answer);
            File.WriteAllText(Path.Combine(dir, "applicationHost.config"), "<configuration><system.applicationHost><sites><site name=\"Default Web Site\" id=\"1\"><bindings><binding protocol=\"http\" bindingInformation=\"*:80:\"/></bindings></site></sites></system.applicationHost></configuration>");
            return new[] { "MONO_REGISTRY_PATH", Path.Combine(dir, "reg"), "APPLICATIONHOST_CONFIG", Path.Combine(dir, "applicationHost.config"), "MONO_IOMAP", "all",
                "MONO_MESSAGING_PROVIDER", "Mono.Messaging.RabbitMQ.RabbitMQMessagingProvider,Mono.Messaging.RabbitMQ",
                "PATH", Path.Combine(ProgramRunner.Root, "stubs", "cmd") + ":" + Environment.GetEnvironmentVariable("PATH") };
        }

        int Setup(string args, string[] env, bool fullUI = false)
        {
            var setup = $"mono \"{Path.Combine(ProgramRunner.Root, "bin", "BurnHost.exe")}\" \"{Path.Combine(dir, "bundle")}\" {(fullUI ? "" : "-quiet ")}{args} INSTALLCONFIG={Path.Combine(dir, "answer.json")} WixBundleLog={Path.Combine(dir, "setup.log")}";
            if (!fullUI) return Run("xvfb-run", ProgramRunner.XvfbAuto + " " + setup, env, cwd: dir);
            // the full UI with a user who presses the space bar (the focused button: Next, Finish) every 2 s, through XTest
            File.WriteAllText(Path.Combine(dir, "user.py"), "import ctypes, time\nx = ctypes.CDLL('libX11.so.6'); t = ctypes.CDLL('libXtst.so.6'); x.XOpenDisplay.restype = ctypes.c_void_p\n"
                + "d = ctypes.c_void_p(x.XOpenDisplay(None)); k = x.XKeysymToKeycode(d, 0x20)\nwhile True:\n    time.sleep(2); t.XTestFakeKeyEvent(d, k, 1, 0); t.XTestFakeKeyEvent(d, k, 0, 0); x.XFlush(d)\n");
            File.WriteAllText(Path.Combine(dir, "user.sh"), $"python3 user.py & timeout 60 {setup}\nr=$?; kill $!; exit $r\n");
            return Run("xvfb-run", ProgramRunner.XvfbAuto + " sh user.sh", env, cwd: dir);
        }

        string Log()
        {
            using (var zip = ZipFile.OpenRead(Path.Combine(dir, "setup.zip")))
            using (var reader = new StreamReader(zip.GetEntry("setup.log").Open()))
                return reader.ReadToEnd();
        }

        /// <summary>The answer file (INSTALLCONFIG): every value the wizard reads from it.</summary>
        string Answer(string key)
        {
            var pairs = new[] { "DESTFILEPATH", dir + "/dest", "ACTIVATIONKEY", key, "INDUSTRYID", "0", "WEBSECURITYLEVEL", "Medium",
                "WEBSITE", "Default Web Site", "WEBADDRESS", "127.0.0.1", "WEBSITESSL", "443", "WEBSITETCP", "80", "KEYBACKUPPATH", dir + "/dest/CmKeyBackup",
                "INSTALL_SQLEXPRS", "0", "DBSERVER", "127.0.0.1", "DBMODE", "Sql", "DBACCOUNT", "sa", "DBPASSWORD", "Pa55w0rd!x", "DBDATABASE", "db_ControlManager",
                "SUPERUSERID", "root", "SUPERUSERFULLNAME", "Root", "SUPERUSERPWD", "Pa55w0rd!x", "SUPERUSERMAIL", "root@example.com" };
            return "{" + string.Join(",", Enumerable.Range(0, pairs.Length / 2).Select(i => $"\"{pairs[2 * i]}\":\"{pairs[2 * i + 1]}\"")) + "}";
        }

        [Fact]
        public void FreshInstallGoesThroughThePagesAndTheActivationKeyIsRefused()
        {
            var env = Machine(Answer("AB-CDEF-GHIJK-LMNOP-QRSTU-VWXYZ-12345"));
            Assert.Equal(ProgramRunner.Code(-4), Setup("", env));
            var log = Log();
            Assert.Contains("Registration Key is an invalid key.", log);
            Assert.DoesNotContain("UIShell.Start] Exception", log);
            Assert.False(Directory.Exists(Path.Combine(dir, "dest")));
        }

        [Fact]
        public void UpgradeRunsTheInstallStepsOnApply()
        {
            // the package's folder (INSTALLDIR) with the settings the install edits, an installed product to upgrade
            var payload = Directory.CreateDirectory(Path.Combine(dir, "src", "Control Manager")).FullName;
            Func<string, string[], string> conf = (type, names) => $"<Document><MSG Type=\"{type}\">" + string.Concat(names.Select(n => $"<P Name=\"{n}\" Value=\"\"/>")) + "</MSG></Document>";
            File.WriteAllText(Path.Combine(payload, "SystemConfiguration.xml"), conf("TVCS_SYSTEM_CONFIGURATION", new[] { "m_strTMS_InstallPath", "m_strTMS_Language", "m_iEnableFeedback",
                "m_strIndustryID", "m_apiKey", "m_strProtocol", "m_strWebServer_HostName", "m_uiWebServer_Https_Port", "m_uiWebServer_Port", "m_iSSO_MultiSessions", "m_iSSOConnectionTimeout" }));
            File.WriteAllText(Path.Combine(payload, "EntityEmulator.xml"), conf("ENTITYEMULATOR_CONFIGURATION", new[] { "m_strTVCS1X_AgentUpgradePkgFileName", "m_strTVCS1X_AgentUpgradePkgVersion" }));
            File.WriteAllText(Path.Combine(payload, "Schema.xml"), "<DBSchema Name=\"dbo\"/>");
            File.WriteAllText(Path.Combine(payload, "LogAggregator.dll"), "");
            // Regasm.exe is started from Mono's runtime folder, which lacks it (the stand-in goes there for this run), odbcconf.exe by its Windows path
            regasm = Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), "Regasm.exe");
            if (File.Exists(regasm)) regasm = null;
            else Run("cp", $"\"{Path.Combine(ProgramRunner.Root, "stubs", "cmd", "Regasm.exe")}\" \"{regasm}\"", null);
            foreach (var bits in new[] { "System32", "SysWOW64" }) // Mono looks for the name as given, and starts it with / for \
                foreach (var link in new[] { $"C:\\Windows\\{bits}\\odbcconf.exe", Directory.CreateDirectory(Path.Combine(dir, "C:", "Windows", bits)).FullName + "/odbcconf.exe" })
                    Run("ln", $"-s \"{Path.Combine(ProgramRunner.Root, "stubs", "cmd", "odbcconf.exe")}\" \"{Path.Combine(dir, link)}\"", null);
            var dest = Directory.CreateDirectory(Path.Combine(dir, "dest")).FullName;
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dest, "Control Manager")).FullName, "DataSource.xml"), "<DataSource><Source ID=\"sa\" Password=\"\"/></DataSource>");
            File.WriteAllText(Path.Combine(dir, "data.json"), "{ \"statements\": { \"sys.databases\": { \"results\": [ { \"columns\": [\"int\"], \"rows\": [[0]] } ] } } }");
            using (var server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json sql.log") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true }))
            {
                var sql = "127.0.0.1," + server.StandardOutput.ReadLine().Split(':')[1];
                var env = Machine(Answer(""), "BuildVersion", "1000", "DBName", "db_ControlManager", "HomeDirectory", dest + "/Control Manager", "KeyBackupDir", dest, "Language", "en_US",
                    "SQLServer", sql, "SQLWinAccount", "0", "WebAddress", "127.0.0.1", "WebPort", "443", "HTTPPort", "80", "WebSite", "1", "WebSiteSecurityLevel", "Medium");
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "reg", "LocalMachine", "software", "almezo", "tvcs", "hotfix")).FullName, "values.xml"), "<values/>");
                var code = Setup($"TMCMVersion=7.0 VERSION=8.0 \"INSTALLDIR={payload}\"", env);
                server.Kill();
                // the steps ran: settings edited and moved, the DSN and the database created, the product registered in the
                // registry, BRAVIBEX configured; the data source can't be recorded here (SetupUtility's CreateDS refuses), so the package fails and the wizard too
                Assert.Equal(ProgramRunner.Code(-99), code);
                Assert.Contains("\"m_strWebServer_HostName\" Value=\"127.0.0.1\"", File.ReadAllText(Path.Combine(dest, "Control Manager", "SystemConfiguration.xml")));
                Assert.Contains("CREATE DATABASE [db_ControlManager]\nlogin sa database=master\nUSE [db_ControlManager]", File.ReadAllText(Path.Combine(dir, "sql.log")));
                Assert.Contains("MoveFiles: Success", Log());
                Assert.Contains("CFG_DM_SUPER_USER_ID=root\n", File.ReadAllText(Path.Combine(dest, "COMMON", "BRAVIBEX", "BRAVIBEX.cfg")));
                var tvcs = File.ReadAllText(Path.Combine(dir, "reg", "LocalMachine", "software", "almezo", "tvcs", "values.xml"));
                Assert.Contains($"\"HomeDirectory\"\ntype=\"string\">{dest}/Control Manager<", tvcs);
                Assert.Contains("\"TVCS_REG_SETUP_STATUS\"\ntype=\"string\">Complete<", tvcs);
                Assert.Contains("\"Database\"\ntype=\"string\">db_ControlManager<", File.ReadAllText(Path.Combine(dir, "reg", "LocalMachine", "software", "odbc", "odbc.ini", "controlmanager_database", "values.xml")));
                Assert.Contains("\"ControlManager_Database\"\ntype=\"string\">SQL Server<", File.ReadAllText(Path.Combine(dir, "reg", "LocalMachine", "software", "odbc", "odbc.ini", "odbc data sources", "values.xml")));
            }
        }

        /// <summary>An installed product with a web site: HomeDirectory (its "Control Manager" folder, COMMON beside it), the site's
        /// web.config naming the database on the SQL Server stand-in, its DSN; the answer file asks to drop the database.</summary>
        (Process, string[]) Installed()
        {
            var dest = Directory.CreateDirectory(Path.Combine(dir, "dest", "Control Manager", "WebUI", "WebApp")).Parent.Parent.FullName;
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "dest", "COMMON", "BRAVIBEX")).FullName, "BRAVIBEX.cfg"), "");
            File.WriteAllText(Path.Combine(dir, "data.json"), "{}");
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json sql.log") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            File.WriteAllText(Path.Combine(dest, "WebUI", "WebApp", "web.config"), "<configuration><connectionStrings><add name=\"db_CMConnectionString\" connectionString=\"Data Source=127.0.0.1,"
                + server.StandardOutput.ReadLine().Split(':')[1] + ";Initial Catalog=db_Old;User ID=sa;Password=x\"/></connectionStrings></configuration>");
            var env = Machine("{\"ISDROPDB\":\"1\"}", "HomeDirectory", dest, "WebSite", "1", "Language", "en_US");
            var odbc = Path.Combine(dir, "reg", "LocalMachine", "software", "odbc", "odbc.ini");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(odbc, "odbc data sources")).FullName, "values.xml"), "<values><value name=\"ControlManager_Database\" type=\"string\">SQL Server</value></values>");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(odbc, "controlmanager_database")).FullName, "values.xml"), "<values><value name=\"Database\" type=\"string\">master</value></values>");
            return (server, env);
        }

        [Fact]
        public void UninstallRunsTheCleanUpSteps()
        {
            var (server, env) = Installed();
            var code = Setup("-uninstall", env);
            server.Kill();
            Assert.Equal(5, code); // ActionState.Completed
            Assert.False(Directory.Exists(Path.Combine(dir, "dest"))); // the install folder, COMMON with it
            Assert.False(File.Exists(Path.Combine(dir, "reg", "LocalMachine", "software", "almezo", "tvcs", "values.xml")));
            Assert.False(Directory.Exists(Path.Combine(dir, "reg", "LocalMachine", "software", "odbc", "odbc.ini", "controlmanager_database")));
            Assert.DoesNotContain("ControlManager_Database", File.ReadAllText(Path.Combine(dir, "reg", "LocalMachine", "software", "odbc", "odbc.ini", "odbc data sources", "values.xml")));
            Assert.Contains("DROP DATABASE[db_Old]", File.ReadAllText(Path.Combine(dir, "sql.log")));
            var log = Log();
            Assert.Contains("CleanRegProductInfo: Success", log);
            Assert.Contains("CleanFiles: Success", log);
        }

        [Fact]
        public void UninstallWithTheFullUIEndsOnItsFinishPage()
        {
            var (server, env) = Installed();
            var code = Setup("-uninstall", env, fullUI: true);
            server.Kill();
            Assert.Equal(5, code); // Next on the first page, Finish on FinishRemove (the page never came: 124)
            Assert.False(Directory.Exists(Path.Combine(dir, "dest")));
        }
    }

    public class InstallerEngineTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "engine-" + Path.GetRandomFileName())).FullName;
        public void Dispose() { try { Directory.Delete(dir, true); } catch (IOException) { } }

        static T Aop<T>(T target) where T : class
        {
            return (T)new ProxyGenerator().CreateInterfaceProxyWithTarget(typeof(T), target, (IInterceptor)Activator.CreateInstance(IoC.AopType, true));
        }

        [Fact]
        public void InstallStepsEditAskTheDatabaseAndMoveTheFiles()
        {
            // the package's files as the MSI lays them out (INSTALLDIR), with the settings the install edits
            var payload = Directory.CreateDirectory(Path.Combine(dir, "src", "Control Manager")).FullName;
            Func<string, string[], string> conf = (type, names) => $"<Document><MSG Type=\"{type}\">" + string.Concat(names.Select(n => $"<P Name=\"{n}\" Value=\"\"/>")) + "</MSG></Document>";
            File.WriteAllText(Path.Combine(payload, "SystemConfiguration.xml"), conf("TVCS_SYSTEM_CONFIGURATION", new[] { "m_strTMS_InstallPath", "m_strTMS_Language", "m_iEnableFeedback",
                "m_strIndustryID", "m_apiKey", "m_strProtocol", "m_strWebServer_HostName", "m_uiWebServer_Https_Port", "m_uiWebServer_Port", "m_iSSO_MultiSessions", "m_iSSOConnectionTimeout" }));
            File.WriteAllText(Path.Combine(payload, "EntityEmulator.xml"), conf("ENTITYEMULATOR_CONFIGURATION", new[] { "m_strTVCS1X_AgentUpgradePkgFileName", "m_strTVCS1X_AgentUpgradePkgVersion" }));
            var dest = Path.Combine(dir, "dest");
            var s = new Dictionary<string, string> { ["INSTALLDIR"] = payload, ["DESTFILEPATH"] = dest, ["EXECSOURCEPATH"] = Path.Combine(dir, "src"), ["UIEXECSOURCEPATH"] = dir,
                ["MSILANGUAGES"] = "en_US", ["WEBADDRESS"] = "127.0.0.1", ["WEBSITESSL"] = "443", ["WEBSITETCP"] = "80", ["WEBSITE"] = "Default Web Site", ["WEBSECURITYLEVEL"] = "Medium",
                ["ENABLEFEEDBACK"] = "1", ["INDUSTRYID"] = "", ["VCS1X_AGENTUPGRADEPKGVERSION"] = "", ["VERSION"] = "8.0", ["BUILD_NUMBER"] = "1234", ["DISPLAYVERSION"] = "8.0",
                ["MENU_VER"] = "8.0", ["SERVICEPACKVERSION"] = "0", ["PATCHVERSION"] = "0", ["REPACKVERSION"] = "0", ["KEYBACKUPPATH"] = dest, ["DBSERVER"] = "127.0.0.1",
                ["DBDATABASE"] = "db_ControlManager", ["DBMODE"] = "Sql", ["DBACCOUNT"] = "sa", ["DBPASSWORD"] = "x", ["INSTALL_SQLEXPRS"] = "0" };
            var log = new List<string>();
            Action<LogLevelEx, string> Log = (level, msg) => log.Add(msg);
            Func<string, string, ISetupUtility> setupUtility = (d, dll) => Aop<ISetupUtility>(new SetupUtilityRepository(Log, new Win32Wrapper(Path.Combine(d, dll))));

            var edited = Aop<IActionInstall>(new EditFilesContentFactory(Log, s, setupUtility, su => Aop<IFile>(new FileRepository(Log, su)))).Main();
            Assert.True(edited?.State == ResultState.Success, string.Join("\n", log));
            // the database step asks stubs/SqlServer whether the database exists, then SetupUtility's DBSchema
            // (its stand-in finds no DSN in the machine registry here) fails the step
            File.WriteAllText(Path.Combine(payload, "Schema.xml"), "<DBSchema Name=\"dbo\"/>");
            File.WriteAllText(Path.Combine(dir, "data.json"), "{ \"statements\": { \"sys.databases\": { \"results\": [ { \"columns\": [\"int\"], \"rows\": [[0]] } ] } } }");
            using (var server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json sql.log") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true }))
            {
                s["DBSERVER"] = "127.0.0.1," + server.StandardOutput.ReadLine().Split(':')[1];
                var db = Aop<IActionInstall>(new DataBaseFactory(Log, s, Aop<IFile>(new FileRepository(Log)), setupUtility, Aop<IExecCommand>(new ExecCommandRepository(Log)))).Main();
                server.Kill();
                Assert.Equal(ResultState.Fail, db.State);
                Assert.Contains("sys.databases", File.ReadAllText(Path.Combine(dir, "sql.log")));
            }

            var moved = Aop<IActionInstall>(new MoveFilesFactory(Log, s, Aop<IFolder>(new FolderRepository(Log)), Aop<IFile>(new FileRepository(Log)))).Main();
            Assert.True(moved?.State == ResultState.Success, string.Join("\n", log));
            Assert.Contains("\"m_strWebServer_HostName\" Value=\"127.0.0.1\"", File.ReadAllText(Path.Combine(dest, "Control Manager", "SystemConfiguration.xml")));
        }
    }
}
