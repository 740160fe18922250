using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Messaging;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.CriticalThreatEngine;
using AlmeZo.CALLEDOR.Utilities.IPC;
using Xunit;
using Mcp = AlmeZo.CALLEDOR.MCP;

namespace Security.Tests
{
    /// <summary>
    /// The LogProcessor program (122) as the README starts it, its job engine's scheduled job, IPC stop;
    /// the critical-threat engine (116); CriticalThreatMigrationTool (113). Each run has its own folder,
    /// its own registry (MONO_REGISTRY_PATH) and its own SQL stand-in.
    /// </summary>
    public class LogProcessorJobsTests
    {
        const string Data = @"{ ""statements"": {
  ""select SYS_SystemID from tb_SystemInfo"": { ""results"": [ { ""columns"": [""SYS_SystemID nvarchar(36)""], ""rows"": [[""6F1C2B3A-0000-4000-8000-00000000C0DE""]] } ] },
  ""SELECT PI_Name"": { ""results"": [ { ""table"": ""tb_ProcessInfo"", ""keys"": [""PI_Name""], ""columns"": [""PI_Name nvarchar(64)"", ""PI_State int"", ""PI_FileName nvarchar(260)"", ""PI_ListenPort int"", ""PI_HostName nvarchar(64)""], ""rows"": [] } ] },
  ""INSERT INTO [tb_ProcessInfo]"": { ""rows_affected"": 1 },
  ""FROM tb_SecurityLog WHERE"": { ""results"": [ { ""columns"": [""ID int"", ""CnCDestination nvarchar(256)"", ""SLF_CCCA_DetectedPart int"", ""CE_FilterID int""], ""rows"": [[1, ""cnc.example.test"", 0, 0]] } ] },
  ""select top 0 * from [tb_SecurityLog]"": { ""results"": [ { ""columns"": [""SLF_EntityID nvarchar(64)"", ""SLF_VirusName nvarchar(20)"", ""SLF_Action smallint""], ""rows"": [] } ] } },
  ""tables"": { ""tb_SecurityLog"": [""SLF_EntityID nvarchar(64)"", ""SLF_VirusName nvarchar(20)"", ""SLF_Action smallint""],
    ""tb_ThreatIntelligenceInfoTmp"": [""DetectionName nvarchar(128)"", ""OverallRiskRating nvarchar(16)"", ""Type smallint"", ""DataSource int""] } }";

        sealed class Home : IDisposable
        {
            public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lpjobs-" + Path.GetRandomFileName())).FullName;
            readonly Process sql;

            public Home()
            {
                File.WriteAllText(Path.Combine(Dir, "data.json"), Data);
                sql = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json sql.txt")
                    { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true });
                string port = sql.StandardOutput.ReadLine().Split(':')[1];
                File.WriteAllText(Path.Combine(Dir, "DataSource.xml"),
                    $"<DataSource><Source ID=\"sa\" Password=\"{new AlmeZo.CALLEDOR.Utilities.WebUtilities.EncryptDecrypt().NewEncryptStr("pw")}\"/></DataSource>");
                string tvcs = Directory.CreateDirectory(Path.Combine(Dir, "registry", "LocalMachine", "software", "almezo", "tvcs")).FullName;
                File.WriteAllText(Path.Combine(tvcs, "values.xml"), "<values>" + Value("HomeDirectory", Dir) + Value("SQLServer", "127.0.0.1," + port)
                    + Value("DBName", "db_ControlManager") + Value("SQLWinAccount", "0") + "</values>");
            }

            static string Value(string name, string v) => $"<value name=\"{name}\" type=\"string\">{v}</value>";

            public ProcessStartInfo Start(string exe) => new ProcessStartInfo("xvfb-run", $"-a mono \"{Path.Combine(ProgramRunner.Root, "bin", exe)}\"")
            {
                WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                EnvironmentVariables = { ["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry"), ["MONO_IOMAP"] = "all",
                    ["MONO_MESSAGING_PROVIDER"] = "Mono.Messaging.RabbitMQ.RabbitMQMessagingProvider,Mono.Messaging.RabbitMQ" }
            };

            public string Sql(string expected)
            {
                string path = Path.Combine(Dir, "sql.txt"), log = "";
                for (int i = 0; i < 150 && !log.Contains(expected); i++, Thread.Sleep(200))
                    if (File.Exists(path)) log = File.ReadAllText(path);
                return log;
            }

            public void Dispose() { try { sql.Kill(); } catch (InvalidOperationException) { } }
        }

        [Fact]
        public void LogProcessorInsertsAQueuedLogRunsItsScheduledJobAndStopsOnIpc()
        {
            using (var home = new Home())
            {
                string queue = "lpjobs_" + Path.GetFileName(home.Dir).Substring(7).Replace(".", "");
                foreach (var f in new[] { "LogProcessor.exe.config", "SystemConfiguration.xml", "StringTable.xml", "stringtable.xml", "idmapping.xml" })
                    File.Copy(Path.Combine(ProgramRunner.Root, "bin", f), Path.Combine(home.Dir, f));
                File.WriteAllText(Path.Combine(home.Dir, "LogMeta.5.5.xml"),
                    File.ReadAllText(Path.Combine(ProgramRunner.Root, "bin", "LogMeta.5.5.xml")).Replace("CALLEDOR_securityQueue", queue).Replace("CALLEDOR_status12Queue", queue + "s"));
                File.WriteAllText(Path.Combine(home.Dir, "ScheduleJobSetting.xml"), "<ScheduleJobSetting><Job name='RegLogArchive' start='1'>" +
                    "<JobStep type='1' id='1' name='a' on_success_action='2' on_fail_action='3'>AlmeZo.CALLEDOR.LogProcessor.OfflineBatch::RegLogMgr.Archive</JobStep>" +
                    "<Schedule interval='2'/></Job><Job name='TI' start='1'>" +
                    "<JobStep type='1' id='1' name='i' on_success_action='2' on_fail_action='3'>AlmeZo.CALLEDOR.LogProcessor.OfflineBatch::ThreatIntelligenceInfo.Import</JobStep>" +
                    "<Schedule interval='2'/></Job></ScheduleJobSetting>");
                string ti = Directory.CreateDirectory(Path.Combine(home.Dir, "ProductData", "TI")).FullName;
                Directory.CreateDirectory(Path.Combine(ti, "Archive"));
                Directory.CreateDirectory(Path.Combine(ti, "Backup"));
                File.WriteAllText(Path.Combine(ti, "2020_01.csv"), "THREAT NAME,OVERALL RISK RATING\nTROJ_RUN,High\n");
                string regLog = Directory.CreateDirectory(Path.Combine(home.Dir, "DebugLog", "RegLog")).FullName;
                File.WriteAllText(Path.Combine(regLog, "RegLog-2020-01.db"), "old month");

                using (var lp = Process.Start(home.Start("LogProcessor.exe")))
                {
                    var output = new System.Text.StringBuilder();
                    lp.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                    lp.BeginOutputReadLine();
                    lp.BeginErrorReadLine();
                    string portFile = Path.Combine(home.Dir, "LogProcessorPort.txt");
                    for (int i = 0; i < 300 && !File.Exists(portFile); i++) Thread.Sleep(200);
                    Assert.True(File.Exists(portFile), "LogProcessor did not come up");

                    Environment.SetEnvironmentVariable("MONO_MESSAGING_PROVIDER", "Mono.Messaging.RabbitMQ.RabbitMQMessagingProvider,Mono.Messaging.RabbitMQ");
                    var m = new Mcp.Message();
                    m.Add(1001, "AGENT-9"); m.Add(1100, "TROJ_RUN"); m.Add(1101, (short)4);
                    using (var mq = new MessageQueue(@".\private$\" + queue, QueueAccessMode.Send))
                        mq.Send(new System.Messaging.Message { Label = "1705,1,0", BodyStream = new MemoryStream(m.ToNetworkStream()) });
                    Assert.Contains("BULK tb_SecurityLog: 1 rows ('AGENT-9', 'TROJ_RUN', 4)", home.Sql("BULK tb_SecurityLog"));

                    // the job engine's RegLogArchive job zips the older month's registration log
                    string zip = Path.Combine(regLog, "RegLog-2020-01.db.zip");
                    for (int i = 0; i < 100 && File.Exists(Path.Combine(regLog, "RegLog-2020-01.db")); i++) Thread.Sleep(200);
                    Assert.True(File.Exists(zip));

                    // ThreatIntelligenceInfo.Import bulk-inserts the rating CSV (headers mapped) and backs the file up
                    Assert.Contains("BULK tb_ThreatIntelligenceInfoTmp: 1 rows ('TROJ_RUN', 'High', 1, 0)", home.Sql("BULK tb_ThreatIntelligenceInfoTmp"));
                    Assert.True(File.Exists(Path.Combine(ti, "Backup", "2020_01.csv")));

                    var reply = new IPCBufferReader(new IPCClient("127.0.0.1", int.Parse(File.ReadAllText(portFile).Trim()))
                        .Send(new StreamBuffer().AddSalt(Helper.Secret).AddInt16(1)));
                    Assert.Equal(2, reply.PopInt16());
                    // Main's exit sequence runs; the process itself stays, held by Mono's System.Messaging threads
                    // (BeginReceive's receive thread and the AMQP connection are foreground threads).
                    string log = "";
                    for (int i = 0; i < 150 && !log.Contains("thPostInstall thread is ended"); i++, Thread.Sleep(200))
                        lock (output) log = output.ToString();
                    Assert.Contains("Batch Log Reader (.Net) received stop signal.", log);
                    Assert.Contains("Scheduled job RegLogArchive killed.", log);
                    Assert.Contains("[thOneTimeJob]:thPostInstall thread is ended normally", log);
                    foreach (var mono in Process.GetProcesses()) // this run's LogProcessor (its registry names its folder)
                        try { if (mono.ProcessName.StartsWith("mono") && File.ReadAllText($"/proc/{mono.Id}/environ").Contains(home.Dir)) mono.Kill(); } catch (Exception) { }
                    lp.WaitForExit(10000);
                }
            }
        }

        [Fact]
        public void CriticalThreatEngineMatchesItsPatternRulesAndRefusesOthers()
        {
            string pattern = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cte-" + Path.GetRandomFileName())).FullName, "Pattern");
            File.WriteAllText(pattern, @"[ { ""logType"": 1705, ""category"": 7, ""conditions"": [ { ""ID"": 1100, ""ruleOpId"": 2, ""values"": [""TROJ_"", ""BKDR_""] },
                                                                                           { ""ID"": 1101, ""ruleOpId"": 0, ""values"": [""4""] } ] } ]");
            Assert.Equal(CriticalThreatEngine.CTE_ErrorCode.SUCCESS, CriticalThreatEngine.Initial(pattern, (level, text) => { }));
            Assert.Equal(new List<int> { 7 }, CriticalThreatEngine.Match(1705, new Dictionary<int, string> { [1100] = "BKDR_X", [1101] = "4" }));
            Assert.Empty(CriticalThreatEngine.Match(1705, new Dictionary<int, string> { [1100] = "WORM_X", [1101] = "4" }));
            Assert.Empty(CriticalThreatEngine.Match(1733, new Dictionary<int, string> { [1100] = "TROJ_X", [1101] = "4" }));
        }

        [Fact]
        public void CriticalThreatMigrationToolReadsEveryDetectionTableFromItsStart()
        {
            using (var home = new Home())
            {
                File.Copy(Path.Combine(ProgramRunner.Root, "bin", "CriticalThreatMigrationTool.exe.config"), Path.Combine(home.Dir, "CriticalThreatMigrationTool.exe.config"));
                var psi = home.Start("CriticalThreatMigrationTool.exe");
                using (var p = Process.Start(psi))
                {
                    string output = p.StandardOutput.ReadToEnd();
                    Assert.True(p.WaitForExit(60000));
                    Assert.Equal(0, p.ExitCode);
                    Assert.Contains("Finish updating NCIE Log", output);
                    Assert.EndsWith("Done.", output.Trim());
                }
                string sql = home.Sql("tb_Network_Content_Inspection_Engine_Log");
                foreach (string table in new[] { "FROM tb_LogGeneral WHERE MsgType= 1723", "FROM tb_LogIP", "FROM tb_SecurityLog WHERE", "FROM tb_WebSecurityLog", "FROM tb_Network_Content_Inspection_Engine_Log" })
                    Assert.Contains(table, sql);
                // no C&C engine (TMIA.dll) here: nothing is re-tagged, so no UPDATE goes out
                Assert.DoesNotContain("UPDATE", sql);
            }
        }
    }
}
