using System;
using System.Diagnostics;
using System.IO;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>The console tools of issue 27, each started as the README starts it, against stubs/SqlServer.</summary>
    [Collection("ProductRegistry")]
    public class MigrationToolsTests
    {
        const string Tvcs = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";

        static string TempDir() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tools27-" + Path.GetRandomFileName())).FullName;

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

        static (int, string, string) RunOnDb(string json, string exe, Func<string, string> args, string workDir = null)
        {
            using (var server = StartDb(json, out string home))
                try
                {
                    var (code, output) = ProgramRunner.Run(exe, args(home), workDir: workDir ?? home);
                    return (code, output, File.ReadAllText(Path.Combine(home, "log.txt")) + "\n#HOME " + home);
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
    }
}
