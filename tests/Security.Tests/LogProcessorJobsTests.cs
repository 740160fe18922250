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
    [Collection("ProductRegistry")] // one IPC program at a time: each takes the first free IPC port from its base port
    public class LogProcessorJobsTests
    {
        const string Data = @"{ ""statements"": {
  ""select SYS_SystemID from tb_SystemInfo"": { ""results"": [ { ""columns"": [""SYS_SystemID nvarchar(36)""], ""rows"": [[""6F1C2B3A-0000-4000-8000-00000000C0DE""]] } ] },
  ""SELECT PI_Name"": { ""results"": [ { ""table"": ""tb_ProcessInfo"", ""keys"": [""PI_Name""], ""columns"": [""PI_Name nvarchar(64)"", ""PI_State int"", ""PI_FileName nvarchar(260)"", ""PI_ListenPort int"", ""PI_HostName nvarchar(64)""], ""rows"": [] } ] },
  ""INSERT INTO [tb_ProcessInfo]"": { ""rows_affected"": 1 },
  ""FROM tb_SecurityLog WHERE"": { ""results"": [ { ""columns"": [""ID int"", ""CnCDestination nvarchar(256)"", ""SLF_CCCA_DetectedPart int"", ""CE_FilterID varchar(64)""], ""rows"": [[1, ""cnc.example.test"", 0, null]] } ] },
  ""select top 0 * from [tb_SecurityLog]"": { ""results"": [ { ""columns"": [""SLF_EntityID nvarchar(64)"", ""SLF_VirusName nvarchar(20)"", ""SLF_Action smallint""], ""rows"": [] } ] } },
  ""tables"": { ""tb_SecurityLog"": [""SLF_EntityID nvarchar(64)"", ""SLF_VirusName nvarchar(20)"", ""SLF_Action smallint""],
    ""tb_ThreatIntelligenceInfoTmp"": [""DetectionName nvarchar(128)"", ""OverallRiskRating nvarchar(16)"", ""Type smallint"", ""DataSource int""] } }";

        internal sealed class Home : IDisposable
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

            public ProcessStartInfo Start(string exe) => new ProcessStartInfo("xvfb-run", $"{ProgramRunner.XvfbAuto} mono \"{Path.Combine(ProgramRunner.Root, "bin", exe)}\"")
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

            public void Dispose()
            {
                try { sql.Kill(); } catch (InvalidOperationException) { }
                foreach (var mono in Process.GetProcesses()) // a program of this run left running (its registry names this folder)
                    try { if (mono.ProcessName.StartsWith("mono") && File.ReadAllText($"/proc/{mono.Id}/environ").Contains(Dir + "/registry")) mono.Kill(); } catch (Exception) { }
            }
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
                    File.ReadAllText(Path.Combine(ProgramRunner.Root, "bin", "LogMeta.5.5.xml")).Replace("CALLEDOR_securityQueue", queue).Replace("CALLEDOR_status12Queue", queue + "s").Replace("CALLEDOR_status15Queue", queue + "t"));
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
                    home.Dispose(); // this run's LogProcessor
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
                File.Copy(Path.Combine(ProgramRunner.Root, "bin", "libTMIA.so"), Path.Combine(Directory.CreateDirectory(Path.Combine(home.Dir, "ProductData", "TMIA")).FullName, "TMIA.dll"));
                var psi = home.Start("CriticalThreatMigrationTool.exe");
                using (var p = Process.Start(psi))
                {
                    string output = p.StandardOutput.ReadToEnd();
                    Assert.True(p.WaitForExit(60000));
                    Assert.Equal(0, p.ExitCode);
                    Assert.Contains("[TMIARetriver]: Load TMIA engine successfully", output); // from <current folder>/ProductData/TMIA
                    Assert.Contains("Finish updating NCIE Log", output);
                    Assert.EndsWith("Done.", output.Trim());
                }
                string sql = home.Sql("tb_Network_Content_Inspection_Engine_Log");
                foreach (string table in new[] { "FROM tb_LogGeneral WHERE MsgType= 1723", "FROM tb_LogIP", "FROM tb_SecurityLog WHERE", "FROM tb_WebSecurityLog", "FROM tb_Network_Content_Inspection_Engine_Log" })
                    Assert.Contains(table, sql);
                // the engine stand-in knows no destination: the row gets no A, only F (processed)
                Assert.Contains("UPDATE tb_SecurityLog SET CE_FilterID= @CE_FilterID WHERE ID = @ID', '@CE_FilterID varchar(64),@ID int', @CE_FilterID='F', @ID=1", sql);
            }
        }
    }

    /// <summary>
    /// LogProcessor's offline-batch jobs (122), each run by the running program's job engine from a
    /// ScheduleJobSetting.xml with a 3 s schedule, and its start-up one-time jobs, against the SQL, web
    /// console/TippingPoint and SMTP stand-ins. One run serves every test of the class.
    /// </summary>
    [Collection("ProductRegistry")]
    public class LogProcessorOfflineBatchTests : IClassFixture<LogProcessorOfflineBatchTests.Run>
    {
        static readonly string[] Jobs = { "DLPNotification.ScheduleTask", "DDINotification.HighRiskDetectionNotification",
            "DeploySuspiciousObject.execute", "DefaultImportantFilterLabels.ScheduleDataSync", "ADCircleFinder.FindCircles",
            "PurgeHelper.PurgeSODataCSVFiles", "ParseACInfo.Process", "TMIARetriver.ScheduleTask" };

        const string Data = @"{ ""statements"": {
  ""select SYS_SystemID from tb_SystemInfo"": { ""results"": [ { ""columns"": [""SYS_SystemID nvarchar(36)""], ""rows"": [[""6F1C2B3A-0000-4000-8000-00000000C0DE""]] } ] },
  ""SELECT PI_Name"": { ""results"": [ { ""table"": ""tb_ProcessInfo"", ""keys"": [""PI_Name""], ""columns"": [""PI_Name nvarchar(64)"", ""PI_State int"", ""PI_FileName nvarchar(260)"", ""PI_ListenPort int"", ""PI_HostName nvarchar(64)""], ""rows"": [] } ] },
  ""INSERT INTO [tb_ProcessInfo]"": { ""rows_affected"": 1 },
  ""fn_DLP_GetLogExportingList"": { ""results"": [ { ""columns"": [""UserGuid nvarchar(36)"", ""JobID2 varchar(36)"", ""DomainAccount nvarchar(64)"", ""IsComplianceOfficer int"", ""IsIncidentReviewer int""], ""rows"": [[""U-1"", ""DLPJOB-1"", ""corp\\officer"", 1, 0]] } ] },
  ""FROM v_AD_AllUserTmp"": { ""results"": [ { ""columns"": [""SAMAccountName nvarchar(64)"", ""DN nvarchar(64)"", ""ManagerDN nvarchar(64)""], ""rows"": [[""alice"", ""CN=alice"", ""CN=bob""], [""bob"", ""CN=bob"", ""CN=alice""], [""carol"", ""CN=carol"", ""CN=alice""]] } ] },
  ""FROM tb_LogPurgePolicy"": { ""results"": [ { ""columns"": [""LPP_EnabledAutoPurge bit"", ""LPP_DaysToKeepLogs int""], ""rows"": [[true, 0]] } ] },
  ""FROM tb_EntityPRInfo"": { ""results"": [ { ""columns"": [""EI_AC nvarchar(40)"", ""EI_PRProfile nvarchar(64)"", ""int""], ""rows"": [[""AC-TEST-0001"", """", 1]] } ] } },
 ""procedures"": {
  ""sp_Inventory_Cleanup"": { ""return"": 1 },
  ""sp_DLP_ScheduledIncidentNotification"": { ""results"": [ { ""columns"": [""TriggerAttachmentProcess int"", ""DurationStart nvarchar(32)"", ""DurationEnd nvarchar(32)"", ""DLPUserScope nvarchar(16)""], ""rows"": [[1, ""2020-01-01"", ""2020-01-08"", ""all""]] } ] },
  ""sp_DDI_HighRiskDetectionNotification"": { ""results"": [ { ""columns"": [""JobID2 varchar(36)"", ""Recipients nvarchar(64)""], ""rows"": [[""DDIJOB-7"", ""soc@example.test""]] } ] },
  ""sp_QueryAllEnabledTippingPointSetting"": { ""results"": [ { ""columns"": [""ID bigint"", ""Servername nvarchar(64)"", ""ServerAddress nvarchar(128)"", ""Username nvarchar(64)"", ""Password nvarchar(128)"", ""IsEnable bit"", ""RiskRating smallint"", ""Watermark bigint"", ""BatchSize int"", ""LastUpdateTime datetime"", ""IsSuccess bit""],
    ""rows"": [[3, ""sms"", ""http://127.0.0.1:WEBPORT"", ""smsadmin"", ""PASSWORD"", true, 2, 40, 10, null, null]] } ] },
  ""sp_QueryEnabledTippingPointTag"": { ""results"": [ { ""columns"": [""AppendColumn nvarchar(32)"", ""TagName nvarchar(32)""], ""rows"": [[""SLF_RiskLevel"", ""Risk""]] } ] },
  ""sp_QueryBlacklistJournalByBatch"": { ""results"": [ { ""columns"": [""ID bigint"", ""SLF_Action smallint"", ""SLF_Type int"", ""SLF_Data nvarchar(128)"", ""SLF_RiskLevel nvarchar(8)""], ""rows"": [[41, 1, 0, ""10.9.8.7"", ""3""]] } ] },
  ""sp_GetMailsInGroup"": { ""results"": [ { ""columns"": [""Name nvarchar(64)"", ""Mail nvarchar(64)"", ""Category nvarchar(4)""], ""rows"": [[""root"", ""root@example.test"", ""1""]] } ] },
  ""dbo.sp_TMCMSDK_QueryLocalSystemAccount"": { ""results"": [ { ""columns"": [""UserName nvarchar(64)"", ""Guid nvarchar(36)""], ""rows"": [[""root"", ""ROOT-GUID""]] } ] },
  ""sp_Inventory_GetADGroupDomainAdmins"": { ""results"": [ { ""columns"": [""GroupGuid nvarchar(36)""], ""rows"": [[""G-ADMINS""]] } ] },
  ""sp_Inventory_AddAdvSearchFilter"": { ""output"": { ""@strNewID"": ""ADV-9"" } },
  ""sp_CnC_GetUnProcessedCnCDecetionLog"": { ""results"": [ { ""columns"": [""ID int"", ""CnCDestination nvarchar(256)"", ""SLF_CCCA_DestinationFormat int"", ""SLF_Status int"", ""SLF_LastSeen datetime"",
    ""SLF_FirstSeen datetime"", ""CnCGroups varchar(64)"", ""SLF_CnCServer_Country varchar(64)"", ""SLF_CnCServer_City varchar(64)"", ""MalwareFamilies varchar(64)""], ""rows"": [[7, ""cnc.example.test"", 1, 0, null, null, null, null, null, null]] } ] } } }";

        public sealed class Run : IDisposable
        {
            internal readonly LogProcessorJobsTests.Home Home = new LogProcessorJobsTests.Home();
            public readonly string Output, OldEngine;
            internal const string RolledBack = "[TMIARetriver]: After rollback engine, call InitialTMIAEngine() successfully";
            readonly List<Process> servers = new List<Process>();

            public Run()
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(LogProcessorTests).TypeHandle); // the broker
                string dir = Home.Dir, web = Server("WebConsole.exe", "web.txt"), smtp = ProgramRunner.FreePort().ToString();
                Server("SmtpServer.exe", smtp + " mail");
                File.WriteAllText(Path.Combine(dir, "data.json"), Data.Replace("WEBPORT", web)
                    .Replace("PASSWORD", new AlmeZo.CALLEDOR.Utilities.WebUtilities.EncryptDecrypt().NewEncryptStr("pw")));
                string reg = Path.Combine(dir, "registry", "LocalMachine", "software", "almezo");
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(reg, "dalvadex")).FullName, "values.xml"),
                    "<values><value name=\"WebAddress\" type=\"string\">127.0.0.1</value></values>");
                string queue = "lpob_" + Path.GetFileName(dir).Substring(7).Replace(".", "");
                File.Copy(Path.Combine(ProgramRunner.Root, "bin", "LogProcessor.exe.config"), Path.Combine(dir, "LogProcessor.exe.config"));
                File.WriteAllText(Path.Combine(dir, "LogMeta.5.5.xml"), File.ReadAllText(Path.Combine(ProgramRunner.Root, "bin", "LogMeta.5.5.xml"))
                    .Replace("CALLEDOR_securityQueue", queue).Replace("CALLEDOR_status12Queue", queue + "s").Replace("CALLEDOR_status15Queue", queue + "t"));
                File.WriteAllText(Path.Combine(dir, "SystemConfiguration.xml"), "<Document><MSG Type='TVCS_SYSTEM_CONFIGURATION'><P Name='m_strTMS_Language' Value='en_US'/>" +
                    $"<P Name='m_strTMS_InstallPath' Value='{dir}/'/><P Name='m_strProtocol' Value='http'/><P Name='m_uiWebServer_Port' Value='{web}'/>" +
                    $"<P Name='m_strSMTPServerName' Value='127.0.0.1'/><P Name='m_strSMTPServerPort' Value='{smtp}'/><P Name='m_strAdminEMailAddress' Value='cm@example.test'/></MSG></Document>");
                foreach (string f in new[] { "StringTable.xml", "stringtable.xml" })
                    File.WriteAllText(Path.Combine(dir, f), "<StringTables><Language Type='en_US'><Category Type='SLF_PRODUCT_TVCS'><StringTable Name='UserCentralCriteriaInfo'>" +
                        "<String ID='User_Default_Important' DisplayName='Important users'/><String ID='Endpoint_Default_Important' DisplayName='Important endpoints'/></StringTable></Category></Language></StringTables>");
                File.WriteAllText(Path.Combine(dir, "PostInstallation.xml"), "<Migration><Env run_on_version='7.0'/><JobStatus><CurrentJobID>0</CurrentJobID></JobStatus>" +
                    "<JobInfo><Job id='1' type='3'>sp_PostInstallStep</Job></JobInfo></Migration>");
                string jobs = "";
                foreach (string j in Jobs)
                    jobs += $"<Job name='{j.Split('.')[0]}' start='1'><JobStep type='1' id='1' name='s' on_success_action='2' on_fail_action='3'>" +
                        $"AlmeZo.CALLEDOR.LogProcessor.OfflineBatch::{j}</JobStep><Schedule interval='3'/></Job>";
                File.WriteAllText(Path.Combine(dir, "ScheduleJobSetting.xml"), "<ScheduleJobSetting>" + jobs + "</ScheduleJobSetting>");
                foreach (string d in new[] { @"WebUI/WebApp/App_Data/temp/ImportSO", "WebUI/exports/OutputReports/new", "WebUI/exports/OutputReports/old", "ProductData/TMIA" })
                    Directory.CreateDirectory(Path.Combine(dir, d));
                File.WriteAllText(Path.Combine(dir, "WebUI/WebApp/App_Data/temp/ImportSO/so.csv"), "x");
                Directory.SetLastWriteTime(Path.Combine(dir, "WebUI/exports/OutputReports/old"), DateTime.Now.AddDays(-10));
                File.WriteAllText(Path.Combine(dir, "ProductData/TMIA/TMIA.dll"), "v1");
                File.Copy(Path.Combine(ProgramRunner.Root, "bin", "libTMIA.so"), Path.Combine(dir, "ProductData/TMIA/TMIA.dll_NEW"));

                var output = new System.Text.StringBuilder();
                using (var lp = Process.Start(Home.Start("LogProcessor.exe")))
                {
                    lp.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                    lp.BeginOutputReadLine();
                    lp.BeginErrorReadLine();
                    string log = "";
                    for (int i = 0; i < 600 && !(Array.TrueForAll(Jobs, j => log.Contains($"Scheduled job {j.Split('.')[0]} is run")) && log.Contains("[PostInstallation] Exit")); i++, Thread.Sleep(200))
                        lock (output) log = output.ToString();
                    // then a bad new engine (not a loadable library): rolled back, and the job goes on
                    OldEngine = ReadFile("ProductData/TMIA/TMIA.dll_OLD");
                    File.WriteAllText(Path.Combine(dir, "ProductData/TMIA/TMIA.dll_NEW"), "bad");
                    for (int i = 0; i < 100 && !(log.Contains(RolledBack) && log.IndexOf("Scheduled job TMIARetriver is run successfully.", log.IndexOf(RolledBack)) > 0); i++, Thread.Sleep(200))
                        lock (output) log = output.ToString();
                    Output = log;
                    Home.Dispose(); // this run's LogProcessor
                    lp.WaitForExit(10000);
                }
            }

            string Server(string exe, string args)
            {
                var p = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", exe)}\" {args}")
                    { WorkingDirectory = Home.Dir, UseShellExecute = false, RedirectStandardOutput = true });
                servers.Add(p);
                return p.StandardOutput.ReadLine().Split(':')[1];
            }


            public string Sql => File.ReadAllText(Path.Combine(Home.Dir, "sql.txt"));
            public string Web => File.ReadAllText(Path.Combine(Home.Dir, "web.txt"));
            public string ReadFile(string name) => File.ReadAllText(Path.Combine(Home.Dir, name));

            public void Dispose()
            {
                foreach (var p in servers) try { p.Kill(); } catch (InvalidOperationException) { }
                Home.Dispose();
            }
        }

        readonly Run run;
        public LogProcessorOfflineBatchTests(Run run) { this.run = run; }

        [Fact]
        public void DlpNotificationExportsTheSummaryThroughTheWebConsoleAndRecordsTheFile()
        {
            Assert.Contains("AdHocQuery_Processor.aspx?Action=SummarytoExportDLP&UserGuid=U-1&From=2020-01-01&To=2020-01-08&DomainAccount=corp\\officer&IsCompOfficer=1&Format=csv", run.Web);
            Assert.Contains("sp_DLP_UpdateNotificationStatus @JobID2='DLPJOB-1', @FileName='SummarytoExportDLP.csv', @Status=1", run.Sql);
        }

        [Fact]
        public void DdiNotificationSendsTheEventRowAsJsonAndRecordsTheFile()
        {
            Assert.Contains("Action=SummaryToExportDDI&EventID=HIGH_RISK_DETECTION&data={\"JobID2\":\"DDIJOB-7\",\"Recipients\":\"soc@example.test\"}", run.Web);
            Assert.Contains("sp_DDI_UpdateNotificationStatus @JobID2='DDIJOB-7', @FileName='SummaryToExportDDI.csv', @Status=1, @EventID='HIGH_RISK_DETECTION'", run.Sql);
        }

        [Fact]
        public void DeploySuspiciousObjectAddsTheJournalEntryToTippingPointAndMovesTheWatermark()
        {
            Assert.Contains("/repEntries/query?smsuser=smsadmin&smspass=pw&ip=127.0.0.1", run.Web);
            Assert.Contains("/repEntries/add?smsuser=smsadmin&smspass=pw&ip=10.9.8.7&TagData=Risk,High", run.Web);
            Assert.Contains("sp_UpdateTippingPointRelatedStatus @ID=3, @Watermark=41", run.Sql);
        }

        [Fact]
        public void DefaultImportantFilterLabelsCreatesTheMissingUserFilterAndItsLabel()
        {
            string sql = run.Sql;
            Assert.Contains("sp_Inventory_AddAdvSearchFilter @triggerBy=1, @strUserGUID='ROOT-GUID', @strName='Important users', @strResourceType='UserResource'", sql);
            Assert.Contains("(v_AD_GroupMember.GroupGuid = 'G-ADMINS')", sql);
            Assert.Contains("INSERT INTO tb_Inventory_LabelList", sql);
            Assert.DoesNotContain("@strName='Important endpoints'", sql); // no domain controllers: no endpoint filter
            Assert.Contains("Scheduled job DefaultImportantFilterLabels is run successfully.", run.Output);
        }

        [Fact]
        public void AdCircleFinderLogsAndMailsTheManagerCircle()
        {
            Assert.Contains("@msg='AD Circle is found, accounts in Circle: bob; alice'", run.Sql);
            string mail = File.ReadAllText(Path.Combine(run.Home.Dir, "mail", "1.eml"));
            Assert.Contains("RCPT TO:<root@example.test>", mail);
            string[] lines = mail.Trim().Split('\n');
            Assert.Contains("bob; alice", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(lines[lines.Length - 1].Trim())));
        }

        [Fact]
        public void PurgeHelperDeletesImportedCsvFilesAndWeekOldReportFolders()
        {
            Assert.False(File.Exists(Path.Combine(run.Home.Dir, "WebUI/WebApp/App_Data/temp/ImportSO/so.csv")));
            Assert.False(Directory.Exists(Path.Combine(run.Home.Dir, "WebUI/exports/OutputReports/old")));
            Assert.True(Directory.Exists(Path.Combine(run.Home.Dir, "WebUI/exports/OutputReports/new")));
        }

        [Fact]
        public void ParseAcInfoWritesNoLicenceInfoWhileTheLicenceApiRefuses()
        {
            Assert.Contains("FROM tb_EntityPRInfo", run.Sql);
            Assert.Contains("Failed to PR_getLicenseInfo", run.Output);
            Assert.DoesNotContain("sp_UpdateACInfo", run.Sql);
        }

        [Fact]
        public void EngineVerControllerInstallsTheNewTmiaEngineAndKeepsTheOldOne()
        {
            Assert.Contains("[TMIARetriver]: Load TMIA engine successfully", run.Output);
            Assert.Equal(File.ReadAllBytes(Path.Combine(ProgramRunner.Root, "bin", "libTMIA.so")), File.ReadAllBytes(Path.Combine(run.Home.Dir, "ProductData/TMIA/TMIA.dll")));
            Assert.Equal("v1", run.OldEngine);
            Assert.False(File.Exists(Path.Combine(run.Home.Dir, "ProductData/TMIA/TMIA.dll_NEW")));
            // the bad one that came next was rolled back to it and the job went on
            int back = run.Output.IndexOf(Run.RolledBack);
            Assert.True(back > 0 && run.Output.IndexOf("Scheduled job TMIARetriver is run successfully.", back) > 0);
        }

        [Fact]
        public void TmiaRetriverMarksADestinationTheEngineDoesNotKnowAsNotAnalysedAndMovesTheWatermark()
        {
            Assert.Contains("@p_SLF_Status=2, @p_PK_ID=7", run.Sql);
            Assert.Contains("UPDATE tb_journalcheckpoint SET watermark=7", run.Sql);
        }

        [Fact]
        public void InventoryViewOneTimeJobCleansAtStartAndLogsAFailedReturn()
        {
            Assert.Contains("sp_Inventory_Cleanup", run.Sql);
            Assert.Contains("CleanInventoryViewSetting: Try to clean inventory's setting from tb_systemconfiguration fail.", run.Output);
        }

        [Fact]
        public void PostInstallationRunsTheMigrationJobExecutorOnItsJobFile()
        {
            Assert.Contains("MigrationJobExecutor.NET.exe -f=PostInstallation.xml", run.Output);
            Assert.Contains("sp_PostInstallStep", run.Sql);
            Assert.Contains("<CurrentJobID>-1</CurrentJobID>", run.ReadFile("PostInstallation.xml"));
        }
    }
}
