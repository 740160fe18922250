using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.iAC.CsslTree;
using AlmeZo.TMCM.SDK.OSCE_iAC.Scheduler;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>The iAC parts: 044 (CSSL pattern tree), 011 (IacTMCSSUpdateHandler), 040 (web back end).</summary>
    [Collection("ProductRegistry")]
    public class IacTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "iac-" + Path.GetRandomFileName())).FullName;

        public void Dispose() { try { Directory.Delete(dir, true); } catch (IOException) { } }

        /// <summary>A pattern as the extractor stand-in reads it: one selector a line (a parent category with a
        /// gray subcategory, a plain category; a vendor, an application, two 1.2 versions and one 2.0).</summary>
        internal static string WritePattern(string dir)
        {
            string S(string type, string name, params string[] id) =>
                $"{{\"type\":\"{type}\",\"name\":\"{name}\",\"id\":[{string.Join(",", id.Select(i => $"\"{i}\""))}],\"all\":[{{\"id\":[{string.Join(",", id.TakeWhile(i => !i.StartsWith("major:")).Select(i => $"\"{i}\""))}]}}]}}";
            string[] v1 = { "dev", "acme", "edit", "major:1", "minor:2", "literal:1.2.3" }, v2 = { "dev", "acme", "edit", "major:1", "minor:2", "literal:1.2.7" };
            var lines = new[] {
                S("category", "High risk", "high-risk-applications"), S("category", "Key loggers", "high-risk-applications", "key-loggers"),
                S("vendor", "Spy Inc", "high-risk-applications", "key-loggers", "spy"), S("application", "Spy", "high-risk-applications", "key-loggers", "spy", "spylog"),
                S("category", "Development", "dev"), S("vendor", "Acme", "dev", "acme"), S("application", "Edit", "dev", "acme", "edit"),
                S("version", "1.2.3", v1), S("airscore", "", v1.Concat(new[] { "airscore:7" }).ToArray()), S("usage", "", v1.Concat(new[] { "app-usage", "global:10" }).ToArray()),
                S("version", "1.2.7", v2), S("usage", "", v2.Concat(new[] { "app-usage", "global:4" }).ToArray()), S("airscore", "", v2.Concat(new[] { "airscore:9" }).ToArray()),
                S("version", "2.0", "dev", "acme", "edit", "major:2", "minor:0", "literal:2.0"), S("unknown", "", "dev", "x"),
            };
            var file = Path.Combine(dir, "tmcss.ptn");
            File.WriteAllLines(file, lines);
            return file;
        }

        [Fact]
        public void CsslTreeLoadsPatternThroughExtractorAndMergesMinorVersions()
        {
            using (var context = CsslTreeContext.Builder.ContextPath(dir).BuildContext())
            using (var tree = context.OpenTree(WritePattern(dir)))
            {
                Assert.Equal(new[] { "High risk", "Key loggers", "Development" }, tree.AllCategories.Select(c => c.Name));
                var dev = tree.Categories.Last();
                var edit = dev.GetVendors().Single().Applications.Single();
                Assert.Equal(new[] { "2.0", "1.2" }, edit.LatestVersions.Select(v => v.Name));
                var v12 = edit.Versions.Single(v => v.Name == "1.2");
                Assert.Equal(9, v12.AirScore);
                Assert.Equal(10, v12.Usage["global"]);
                Assert.Equal(new[] { "1.2.7", "1.2.3" }, v12.LiteralVersions);
                Assert.Equal("{\"all\":[{\"id\":[\"dev\",\"acme\"]}]}", dev.GetVendors().Single().Selector.ToJsonString());
                Assert.Equal(new[] { "Acme" }, dev.GetTopVendors());
                Assert.Equal(tree.ETag, tree.ETag);
                Assert.Contains("extracted selectors", string.Join("\n", context.LogLines));
            }
        }
    

        /// <summary>The SQL Server stand-in with <paramref name="json"/>, and the product's settings (a registry of
        /// the test's own, DataSource.xml) pointing at it; gives the environment a program run needs.</summary>
        internal static Process StartSql(string dir, string json, ProcessStartInfo psi, out string port)
        {
            File.WriteAllText(Path.Combine(dir, "data.json"), json);
            var sql = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json sql.log")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            port = sql.StandardOutput.ReadLine().Split(':')[1];
            File.WriteAllText(Path.Combine(dir, "DataSource.xml"), $"<DataSource><Source ID=\"sa\" Password=\"{new EncryptDecrypt().NewEncryptStr("x")}\"/></DataSource>");
            var tvcs = Directory.CreateDirectory(Path.Combine(dir, "reg/LocalMachine/software/almezo/tvcs")).FullName;
            File.WriteAllText(Path.Combine(tvcs, "values.xml"), "<values>" + string.Concat(new[] { ("HomeDirectory", dir + "/"),
                ("SQLServer", "127.0.0.1," + port), ("DBName", "db_ControlManager"), ("SQLWinAccount", "0") }
                .Select(v => $"<value name=\"{v.Item1}\" type=\"string\">{v.Item2}</value>")) + "</values>");
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return sql;
        }

        const string Columns = "\"Selector nvarchar(max)\", \"Name nvarchar(256)\", \"NodeType int\", \"AirScore int\", \"GlobalUsage int\", \"ApacUsage int\", \"EmeaUsage int\", \"JpnUsage int\", \"LarUsage int\", \"NabuUsage int\", \"ParentSelector nvarchar(max)\", \"CreatedTime datetime\"";

        /// <summary>The update handler's start for a pattern zip that server.ini names.</summary>
        ProcessStartInfo PatternUpdate()
        {
            using (var zip = System.IO.Compression.ZipFile.Open(Path.Combine(dir, "tmcss.zip"), System.IO.Compression.ZipArchiveMode.Create))
                System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(zip, WritePattern(dir), "tmcss.ptn");
            File.WriteAllText(Path.Combine(dir, "server.ini"), "[Pattern]\nP.48040215=tmcss.zip,100\n");
            return new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "IacTMCSSUpdateHandler.exe")}\" \"{dir}/server.ini\"")
                { UseShellExecute = false, RedirectStandardOutput = true };
        }

        [Fact]
        public void UpdateHandlerImportsPatternZipIntoIdleTablesAndSwitchesThem()
        {
            var psi = PatternUpdate();
            using (var sql = StartSql(dir, @"{ ""statements"": { ""FROM OSCE_iAC.tb_TMCSSPattern_Setting"": { ""results"": [ { ""columns"": [""Activated nvarchar(1)"", ""Idle nvarchar(1)""], ""rows"": [[""A"", ""B""]] } ] } },
                ""procedures"": { ""OSCE_iAC.sp_DeleteDefaultRule"": { ""results"": [ { ""columns"": [""DefaultRuleCount int""], ""rows"": [[0]] } ] } },
                ""tables"": { ""OSCE_iAC.tb_TMCSSPattern_B"": [" + Columns + @", ""MajorVersion int"", ""MinorVersion int"", ""Ordering int""],
                    ""OSCE_iAC.tb_TMCSSGRAYSW_B"": [" + Columns + @", ""Vendor nvarchar(256)""] } }", psi, out _))
            {
                string output;
                using (var p = Process.Start(psi)) { output = p.StandardOutput.ReadToEnd(); p.WaitForExit(); Assert.Equal(0, p.ExitCode); }
                sql.Kill();
                var log = File.ReadAllText(Path.Combine(dir, "sql.log"));
                Assert.Contains("Processing Result: Success!", output);
                Assert.Contains("TRUNCATE TABLE OSCE_iAC.tb_TMCSSPattern_B", log);
                Assert.Matches(@"BULK OSCE_iAC.tb_TMCSSPattern_B: 9 rows", log);
                Assert.Matches(@"BULK OSCE_iAC.tb_TMCSSGRAYSW_B: 2 rows .*Spy Inc", log);
                Assert.Contains("UPDATE OSCE_iAC.tb_TMCSSPattern_Setting SET Activated=@IdleTable", log);
                Assert.Contains("OSCE_iAC.sp_DeleteDefaultRule", log);
            }
        }

        /// <summary>The idle gray table is missing, so its load fails: the active/idle setting is left as it was.</summary>
        [Fact]
        public void UpdateHandlerKeepsTheActiveTablesWhenTheIdleLoadFails()
        {
            var psi = PatternUpdate();
            using (var sql = StartSql(dir, @"{ ""statements"": { ""FROM OSCE_iAC.tb_TMCSSPattern_Setting"": { ""results"": [ { ""columns"": [""Activated nvarchar(1)"", ""Idle nvarchar(1)""], ""rows"": [[""A"", ""B""]] } ] } },
                ""tables"": { ""OSCE_iAC.tb_TMCSSPattern_B"": [" + Columns + @", ""MajorVersion int"", ""MinorVersion int"", ""Ordering int""] } }", psi, out _))
            {
                string output;
                using (var p = Process.Start(psi)) { output = p.StandardOutput.ReadToEnd(); p.WaitForExit(); }
                sql.Kill();
                var log = File.ReadAllText(Path.Combine(dir, "sql.log"));
                Assert.Contains("Execution Result: Failed!", output);
                Assert.Matches(@"BULK OSCE_iAC.tb_TMCSSPattern_B: 9 rows", log);
                Assert.DoesNotContain("UPDATE OSCE_iAC.tb_TMCSSPattern_Setting", log);
            }
        }
    
        [Fact]
        public void PolicyPushSendsQueuedSessionsToTheManagedServer()
        {
            File.WriteAllText(Path.Combine(dir, "answers.json"), @"{ ""POST /officescan_iac/console/rule/deploy"": { ""body"": { ""result"": 0 } } }");
            var managed = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "CloudServer.exe")}\" 0 answers.json managed.log")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            string url = $"http://127.0.0.1:{managed.StandardOutput.ReadLine().Split(':')[1]}/officescan_iac/console/rule/deploy", tuid = CoreApiFixture.Tuid;
            var psi = new ProcessStartInfo();
            using (var sql = StartSql(dir, @"{ ""procedures"": {
                ""OSCE_iAC.sp_QueryServerIdList"": { ""results"": [ { ""columns"": [""ServerId int"", ""ServerGuid varchar(36)""], ""rows"": [] } ] },
                ""dbo.sp_TMCMSDK_QueryServerGuidListByProductType"": { ""results"": [ { ""columns"": [""ServerID varchar(36)""], ""rows"": [["""  + tuid + @"""]] } ] },
                ""dbo.sp_TMCMSDK_QueryServerInfoByGuidList"": { ""results"": [ { ""columns"": [""ServerID varchar(36)"", ""DisplayName nvarchar(50)"", ""ProductID varchar(8)"",
                    ""Protocol varchar(8)"", ""Host varchar(50)"", ""Port varchar(8)"", ""SSOInfo int"", ""SSOCookie varchar(50)"", ""ServerName varchar(50)""], ""rows"": [["""  + tuid + @""", ""Apex One"", ""15"", ""http"", ""127.0.0.1"", ""80"", 1, ""{\""sid\"":\""abc\""}"", ""http://127.0.0.1/officescan""]] } ] },
                ""OSCE_iAC.sp_QuerySendingServerList"": { ""results"": [ { ""columns"": [""ServerId int"", ""ServerGuid varchar(36)"", ""ServerInfo varchar(200)"", ""TargetSession int"", ""FailCounter int""],
                    ""rows"": [[3, """ + CoreApiFixture.Server + @""", """ + url + @""", 4, 0]] } ] },
                ""OSCE_iAC.sp_QuerySessionNumbers"": { ""results"": [ { ""columns"": [""SessionNumber int""], ""rows"": [[5]] } ] },
                ""OSCE_iAC.sp_QuerySendingContent"": { ""results"": [ { ""columns"": [""SessionNumber int"", ""ActionType int"", ""DataGuid varchar(36)"", ""DataContent nvarchar(max)"", ""CreatedTime datetime""],
                    ""rows"": [[5, 1, ""p-1"", ""{\""rules\"":[]}"", ""2026-01-01T00:00:00""]] } ] } } }", psi, out string port))
            {
                try
                {
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "HomeDirectory", dir + "/");
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "SQLServer", "127.0.0.1," + port);
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "DBName", "db_ControlManager");
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "SQLWinAccount", "0");
                    Assert.True(new PreparingController().Start());
                    var log = File.ReadAllText(Path.Combine(dir, "sql.log"));
                    Assert.Contains("OSCE_iAC.sp_InsertServerInfo @ServerGuid='" + tuid + "', @ServerInfo='http://127.0.0.1/officescan_iac/console/rule/deploy'", log);
                    Assert.Contains("OSCE_iAC.sp_UpdateServerInfo @ServerId=3, @ServerInfo='" + url + "', @TargetSession=5, @FailCounter=0", log);
                    var sent = File.ReadAllText(Path.Combine(dir, "managed.log"));
                    Assert.Contains("X-TMAC-Content-Compression: 0", sent);
                    Assert.Contains("\"sessionNumber\":5", sent);
                }
                finally { sql.Kill(); managed.Kill(); }
            }
        }
    }
}
