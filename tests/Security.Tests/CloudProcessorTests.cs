using System;
using System.Diagnostics;
using System.IO;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>sCloudProcessor.NET (139) and GRSDeleteUser (118) against the SQL Server and cloud stand-ins.</summary>
    [Collection("ProductRegistry")]
    public class CloudProcessorTests
    {
        static string TempDir() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "scloud-" + Path.GetRandomFileName())).FullName;

        static Process Start(string exe, string dir, string file, string json, out string port)
        {
            File.WriteAllText(Path.Combine(dir, file), json);
            var p = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", exe)}\" 0 {file} {exe}.log")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            port = p.StandardOutput.ReadLine().Split(':')[1];
            return p;
        }

        /// <summary>The product's settings: registry and DataSource.xml name the SQL Server stand-in.</summary>
        static void WriteSettings(string dir, string sqlPort)
        {
            File.WriteAllText(Path.Combine(dir, "DataSource.xml"),
                $"<DataSource><Source ID=\"sa\" Password=\"{new EncryptDecrypt().NewEncryptStr("pw")}\"/></DataSource>");
            using (var k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\AlmeZo\TVCS"))
            {
                k.SetValue("HomeDirectory", dir);
                k.SetValue("SQLServer", "127.0.0.1," + sqlPort);
                k.SetValue("DBName", "db_ControlManager");
                k.SetValue("SQLWinAccount", "0");
                k.Flush(); // the program reads the registry files in its own process
            }
        }

        static string Enc(string s) => new EncryptDecrypt().NewEncryptStr(s);

        /// <summary>SQL answers for the retro-scan agent: system ID, user ID/key and the IG server settings.</summary>
        static string GrsStatements(string cloudPort) => $@"
            ""SELECT SYS_ProductVersion"": {{ ""results"": [ {{ ""columns"": [""v nvarchar(20)"", ""id nvarchar(50)"", ""k nvarchar(200)""], ""rows"": [[""7.0"", ""grs-user-1"", ""{Enc("user-key")}""]] }} ] }},
            ""SELECT TOP 1 SYS_SystemID"": {{ ""results"": [ {{ ""columns"": [""id nvarchar(50)""], ""rows"": [[""SYS-GUID""]] }} ] }},
            ""@Name='m_IGServer'"": {{ ""results"": [ {{ ""columns"": [""Value nvarchar(200)""], ""rows"": [[""http://127.0.0.1:{cloudPort}/""]] }} ] }},
            ""@Name='m_IGAccount'"": {{ ""results"": [ {{ ""columns"": [""Value nvarchar(200)""], ""rows"": [[""{Enc("acct")}""]] }} ] }},
            ""@Name='m_IGPassword'"": {{ ""results"": [ {{ ""columns"": [""Value nvarchar(200)""], ""rows"": [[""{Enc("secret")}""]] }} ] }}";

        [Fact]
        public void GRSDeleteUserDeletesTheStoredUserAtTheRetroScanService()
        {
            var dir = TempDir();
            using (var cloud = Start("CloudServer.exe", dir, "cloud.json", @"{ ""DELETE /pub/retro-scan/api/v2/user/"": { ""status"": 200, ""body"": {} } }", out string cloudPort))
            using (var sql = Start("SqlServer.exe", dir, "data.json", "{ \"statements\": {" + GrsStatements(cloudPort) + "} }", out string sqlPort))
            {
                try
                {
                    WriteSettings(dir, sqlPort);
                    var (code, output) = ProgramRunner.Run("GRSDeleteUser.exe", "", workDir: dir);
                    Assert.True(code == 0, output);
                    Assert.Contains("DELETE /pub/retro-scan/api/v2/user/grs-user-1 | X-User-Key: user-key |",
                        File.ReadAllText(Path.Combine(dir, "CloudServer.exe.log")));
                }
                finally { cloud.Kill(); sql.Kill(); }
            }
        }
    }
}
