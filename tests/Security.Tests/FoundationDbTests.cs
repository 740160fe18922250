using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    [Collection("ProductRegistry")]
    public class FoundationDbTests
    {
        const string Tvcs = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";

        static string TempDir() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "foundationdb-" + Path.GetRandomFileName())).FullName;


        static SystemConnectionStrings WriteSettings(string sqlServer)
        {
            var home = TempDir();
            File.WriteAllText(Path.Combine(home, "DataSource.xml"),
                $"<DataSource><Source ID=\"sa\" Password=\"{new EncryptDecrypt().NewEncryptStr("s3cret;pw")}\"/></DataSource>");
            Registry.SetValue(Tvcs, "HomeDirectory", home);
            Registry.SetValue(Tvcs, "SQLServer", sqlServer);
            Registry.SetValue(Tvcs, "DBName", "db_ControlManager");
            Registry.SetValue(Tvcs, "SQLWinAccount", "0");
            return new SystemConnectionStrings("/WebApp", "db_CMConnectionString");
        }

        [Fact]
        public void ConnectionStringComesFromRegistryAndDataSourceXml()
        {
            var settings = WriteSettings("127.0.0.1,14330");
            var conn = new SqlConnectionStringBuilder(settings.GetConnectionString(out string provider));

            Assert.Equal("System.Data.SqlClient", provider);
            Assert.Equal("127.0.0.1,14330", conn.DataSource);
            Assert.Equal("db_ControlManager", conn.InitialCatalog);
            Assert.Equal("sa", conn.UserID);
            Assert.Equal("s3cret;pw", conn.Password);
            Assert.False(conn.IntegratedSecurity);
        }

        static Process StartSqlServer(string json, out string port, out string dir)
        {
            dir = TempDir();
            File.WriteAllText(Path.Combine(dir, "data.json"), json);
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            port = server.StandardOutput.ReadLine().Split(':')[1];
            return server;
        }

        [Fact]
        public void PoolFromSettingsHandsOutUpToItsCapAndWaitsForAReturn()
        {
            using (var server = StartSqlServer("{}", out string port, out _))
            {
                try
                {
                    var pool = new TmConnectionPool(2, 0, 15, WriteSettings("127.0.0.1," + port));
                    Assert.Contains("Max Pool Size=2", pool.EffectiveConnectionString);

                    var first = pool.GetConnection();
                    var second = pool.GetConnection();
                    Assert.Equal(ConnectionState.Open, second.SqlConn.State);
                    var third = Task.Run(() => pool.GetConnection());
                    Assert.False(third.Wait(1500), "a third connection was handed out past the cap of 2");
                    first.Dispose();
                    Assert.True(third.Wait(15000));
                    Assert.Equal(ConnectionState.Open, third.Result.SqlConn.State);
                    second.Dispose();
                    third.Result.Dispose();
                    Assert.Throws<SemaphoreFullException>(() => pool.ReturnConn());
                }
                finally { server.Kill(); }
            }
        }

        [Fact]
        public void UserMenuComesFromItsProcedureAndANonZeroReturnGivesNull()
        {
            Func<int, string> answer = ret => @"{ ""procedures"": { ""sp_UserFavorite_GetMenu"": { ""results"": [ { ""columns"": [""MenuId varchar(10)"", ""Title nvarchar(50)""],
                ""rows"": [[""10"", ""Logs""]] } ], ""return"": " + ret + " } } }";
            using (var server = StartSqlServer(answer(0), out string port, out string dir))
            {
                try
                {
                    string conn = $"Data Source=127.0.0.1,{port};User ID=sa;Password=x";
                    var user = Guid.NewGuid();
                    var menu = MenuFavriteWrapper.GetUserMenu(conn, user.ToString(), "1", "");
                    Assert.Equal("Logs", menu.Rows[0]["Title"]);

                    File.WriteAllText(Path.Combine(dir, "data.json"), answer(1));
                    Assert.Null(MenuFavriteWrapper.GetUserMenu(conn, user.ToString(), "1", "10"));
                    var log = File.ReadAllText(Path.Combine(dir, "log.txt"));
                    Assert.Contains($"sp_UserFavorite_GetMenu @userID={user}, @parentMenuId='1'\n", log);
                    Assert.Contains("@parentMenuId='1', @menuId='10'", log);
                }
                finally { server.Kill(); }
            }
        }

        [Fact]
        public void PoolReplacesPoolSizesOfTheGivenStringAndRejectsAnEmptyOne()
        {
            var pool = new TmConnectionPool(5, 2, "Server=127.0.0.1;Max Pool Size=100;Min Pool Size=1;Asynchronous Processing=False");
            Assert.Equal("Server=127.0.0.1;Min Pool Size=2;Max Pool Size=5", pool.EffectiveConnectionString);
            Assert.Throws<ConnectionPoolException>(() => new TmConnectionPool(5, 2, ""));
        }

        [Fact]
        public void FailedOpenGivesTheSlotBack()
        {
            // Nothing listens on the port: every open fails. With a cap of 1, a failed open that kept
            // its slot would block the second GetConnection for ever.
            var pool = new TmConnectionPool(1, 0, $"Server=127.0.0.1,{ProgramRunner.FreePort()};User ID=sa;Password=x;Connect Timeout=2");
            int released = 0;
            pool.OnConnectionReleased += _ => released++;
            for (int i = 0; i < 2; i++)
            {
                Exception error = null;
                var attempt = new Thread(() => { try { pool.GetConnection(); } catch (Exception e) { error = e; } });
                attempt.Start();
                Assert.True(attempt.Join(30000), "GetConnection blocked: the failed open kept its slot");
                Assert.IsType<SqlException>(error);
            }
            Assert.Equal(2, released);
        }

        [Fact]
        public void EncryptDecryptRoundTrip()
        {
            var crypt = new EncryptDecrypt();
            string secret = "Pa$$w0rd ümlaut;=";
            string stored = crypt.NewEncryptStr(secret);
            Assert.NotEqual(secret, stored);
            Assert.Equal(secret, crypt.NewDecryptStr(stored));
        }

        [Fact]
        public void ZipWrapperZipsNonEmptyFilesAndLeavesNoZipOnError()
        {
            var dir = TempDir();
            File.WriteAllText(Path.Combine(dir, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(dir, "empty.txt"), "");
            var zipPath = Path.Combine(dir, "out.zip");
            var zip = new ZipWrapper(zipPath);
            zip.FileList[Path.Combine(dir, "a.txt")] = "docs/a.txt";
            zip.FileList[Path.Combine(dir, "empty.txt")] = "empty.txt";

            Assert.True(zip.Eecute());
            using (var read = new ICSharpCode.SharpZipLib.Zip.ZipFile(zipPath))
            {
                Assert.Equal(1, read.Count);
                using (var entry = new StreamReader(read.GetInputStream(read.GetEntry("docs/a.txt"))))
                    Assert.Equal("alpha", entry.ReadToEnd());
            }

            zip.FileList[Path.Combine(dir, "missing.txt")] = "missing.txt";
            Assert.Throws<FileNotFoundException>(() => zip.Eecute());
            Assert.False(File.Exists(zipPath));
        }

        [Fact]
        public void MenuListXmlBecomesNestedSetRowsWithoutTheIgnoredMenu()
        {
            var file = Path.Combine(TempDir(), "MenuList.xml");
            File.WriteAllText(file, "<CALLEDOR><Root id=\"1\" name=\"Home\"><Menu id=\"10\" name=\"Logs\" url=\"log.aspx?a=1&amp;b=2\" target=\"_blank\"/>" +
                "<Menu id=\"8000\" name=\"Hidden\"><Menu id=\"11\" name=\"Child\" alias=\"Kid\"/></Menu></Root></CALLEDOR>");

            var rows = new MenuListXmlConverter(file).XmlToDictionary();

            Assert.Equal(new[] { "1", "10", "11" }, rows.ConvertAll(r => r["MenuId"]).ToArray());
            Assert.Equal(new[] { "1", "2", "4" }, rows.ConvertAll(r => r["LeftIndex"]).ToArray());
            Assert.Equal("7", rows[0]["RightIndex"]);
            Assert.Equal("1", rows[1]["ParentMenuId"]);
            Assert.Equal("", rows[2]["ParentMenuId"]);
            Assert.Equal("log.aspx?a=1&amp;b=2", rows[1]["Link"]);
            Assert.Equal("_blank", rows[1]["Target"]);
            Assert.Equal("Logs", rows[1]["Alias"]);
            Assert.Equal("Kid", rows[2]["Alias"]);
        }

        [Fact]
        public void MenuListKeepsItsRowsWhenTheNewRowsAreRefused()
        {
            using (var server = StartSqlServer(@"{ ""statements"": { ""INSERT INTO"": { ""error"": ""insert refused"" },
                ""SELECT TOP 0 * FROM [tb_MenuList]"": { ""results"": [ { ""table"": ""tb_MenuList"", ""keys"": [""MenuId""], ""columns"": [""MenuId varchar(10)"", ""Title nvarchar(50)""], ""rows"": [] } ] } } }",
                out string port, out string dir))
            {
                try
                {
                    using (var conn = new TmConnectionPool(1, 0, $"Data Source=127.0.0.1,{port};User ID=sa;Password=x").GetConnection())
                    {
                        var menu = new List<Dictionary<string, string>> { new Dictionary<string, string> { { "MenuId", "1" }, { "Title", "Home" } } };
                        Assert.Throws<SqlException>(() => MenuListWrapper.UpdateDatabase(conn, menu));
                    }
                    var log = File.ReadAllText(Path.Combine(dir, "log.txt"));
                    Assert.Contains("TRUNCATE TABLE [tb_MenuList]", log);
                    Assert.DoesNotContain("COMMIT TRANSACTION", log);
                }
                finally { server.Kill(); }
            }
        }

        [Fact]
        public void GreyCheckBoxHeaderIsADisabledCheckBox()
        {
            string header = new AlmeZo.CALLEDOR.Utilities.Web.TableDataProvider().GetHeaders(new[] { "All" },
                new[] { AlmeZo.CALLEDOR.Utilities.Web.TableHeaderType.GreyCheckBox }, new string[0], "list.aspx", "", true, 10, new[] { false });
            Assert.Contains("<Header Type=\"checkbox\" ID=\"selectitems\" Value=\"all\"  Check=\"disable\" ", header);
        }

        [Fact]
        public void ScanEngineHandsTheFileSha1ToTheCallback()
        {
            var file = Path.Combine(TempDir(), "sample.tmp");
            File.WriteAllText(file, "scan me");
            byte[] seen = null;
            ATSEWrapper.VS_ADV_FILE_INFO_CALLBACK_FUNC callback = (vsc, block, para) =>
            {
                var info = (ATSEWrapper.VSAFI_CDMD_V1)Marshal.PtrToStructure(block, typeof(ATSEWrapper.VSAFI_CDMD_V1));
                if (info.header.uiID == (uint)ATSEWrapper.AFI_BLOCK_ID.AFI_CDMD_V1_ID) seen = info.sha1;
                return 0;
            };
            int session = 0;
            Assert.True(ATSEWrapper.InitVS(ref session) >= 0);
            Assert.True(ATSEWrapper.SetAFIConfig(session, callback) >= 0);
            Assert.True(ATSEWrapper.ScanFile(session, file) >= 0);
            Assert.True(ATSEWrapper.UninitATSE(session) >= 0);
            Assert.Equal(SHA1.Create().ComputeHash(File.ReadAllBytes(file)), seen);
        }

        [Fact]
        public void SmtpSenderMailReachesTheSmtpServer()
        {
            var dir = TempDir();
            var attachment = Path.Combine(dir, "report.csv");
            File.WriteAllText(attachment, "a,b\n1,2\n");
            int port = ProgramRunner.FreePort();
            var psi = new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SmtpServer.exe")}\" {port} \"{Path.Combine(dir, "mail")}\"")
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (var server = Process.Start(psi))
            {
                try
                {
                    server.StandardOutput.ReadLine(); // "listening"
                    var sender = new SmtpSender("127.0.0.1", port) { Subject = "Weekly report", Body = "See attached." };
                    sender.MailList.Add(new PostAddress("Admin", "admin@example.test"));
                    sender.Attachments.Add(attachment);
                    sender.Attachments.Add(Path.Combine(dir, "skipped.exe"));
                    sender.Send();

                    Assert.Equal("DONE", sender.Status);
                    string mail = File.ReadAllText(Path.Combine(dir, "mail", "1.eml"));
                    Assert.Contains("RCPT TO:<admin@example.test>", mail);
                    Assert.Contains("Administrator@sender.example", mail);
                    Assert.Contains("Weekly report", mail);
                    Assert.Contains("report.csv", mail);
                    Assert.DoesNotContain("skipped.exe", mail);
                }
                finally { server.Kill(); }
            }
        }
    }
}
