using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>One run of sCloudProcessor.NET with short schedules against the SQL Server and cloud (HTTPS)
    /// stand-ins, ended by an IPC stop once every job has been seen; the tests read what it left.</summary>
    public class ScloudRun : IDisposable
    {
        public string Dir, SqlLog, CloudLog, Output, StopReply;
        public const string AgentGuid = "11111111-2222-3333-4444-555555555555", AgentTuid = "111111112222-33334444-5555-5555-5555";
        public int ExitCode;

        public ScloudRun() : this(false) { }

        /// <summary>retro: the run of the quick-investigation and RCA jobs, ended by a kill: once their MSMQ queues are
        /// opened, Mono.Messaging's RabbitMQ context threads keep the process after an IPC stop, so the other run leaves
        /// these two jobs out.</summary>
        protected ScloudRun(bool retro)
        {
            Dir = CloudProcessorTests.TempDir();
            foreach (var args in new[] { "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 2 -subj /CN=127.0.0.1",
                "pkcs12 -export -in c.pem -inkey k.pem -out c.pfx -passout pass:pw -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1" })
                using (var p = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardError = true }))
                    p.WaitForExit();
            const string so = "<Return><SourceUUID>11111111-2222-3333-4444-555555555555</SourceUUID><MoreReport>0</MoreReport><REPORTS><REPORT><ID>7</ID><Type>1</Type><Data>http://bad.example/</Data><RiskLevel>2</RiskLevel></REPORT></REPORTS></Return>";
            var cloud = CloudProcessorTests.Start("CloudServer.exe", Dir, "cloud.json", @"{
                ""GET /pub/retro-scan/api/v2/user/"": { ""body"": { ""aggregated_guid"": [""aaaaaaaa-0000-0000-0000-000000000001""], ""subscribed_guid"": [] } },
                ""POST /pub/retro-scan/api/v2/on-demand/report"": { ""status"": 201, ""body"": { ""report_id"": ""R1"" } },
                ""PUT /pub/retro-scan/api/v2/on-demand/report/status"": { ""body"": { ""reports"": [ { ""report_id"": ""R1"", ""current_status"": ""DONE"" } ] } },
                ""GET /pub/retro-scan/api/v2/on-demand/report/R1/1"": { ""body"": { ""pages"": { ""current"": 1, ""total"": 1 }, ""detail"": [ { ""matched_target"": ""http://evil.example/"",
                    ""callback_client"": ""10.0.0.5"", ""callback_time"": 1700000000, ""guid"": ""aaaaaaaa-0000-0000-0000-000000000001"" } ] } },
                ""GET /web_service/sample_upload/get_black_lists_with_full_info"": { ""body"": """ + so + @""" },
                ""POST /WebApp/CoreApi.ashx V1/Task/CreateQuickScan"": { ""body"": { ""Data"": { ""CodeType"": 0, ""Data"": { ""taskId"": ""QI-1"" } } } },
                ""POST /WebApp/CoreApi.ashx V1/Content/ShowContent"": { ""body"": { ""Data"": { ""Data"": { ""hasMore"": false, ""lastContentId"": ""7"", ""content"": [ { ""content"": {
                    ""agentServerMeta"": [ { ""agentGuid"": """ + AgentGuid + @""", ""serverGuid"": ""S-1"", ""serverMeta"": [ { ""metaValue"": ""bad.exe"", ""metaCategory"": 1, ""firstSeen"": 1700000000 } ] } ] } } ] } } } },
                ""POST /WebApp/CoreApi.ashx V1/Task/CreateScan"": { ""body"": { ""Data"": { ""Data"": { ""taskId"": ""RCA-1"", ""content"": [ { ""content"": { ""scanSummaryGuid"": ""SUM-1"" } } ] } } } },
                ""POST /WebApp/CoreApi.ashx V1/Task/ShowScanListByScanSummaryGuid"": { ""body"": { ""Data"": { ""Data"": { ""content"": [ { ""content"": {
                    ""scanEntity"": [ { ""agentGuid"": """ + AgentGuid + @""", ""scanSummaryGuid"": ""SUM-1"", ""status"": 1, ""riskCount"": 2 } ], ""pagination"": { ""total"": 1 } } } ] } } } },
                ""POST /WebApp/CoreApi.ashx V1/Task/ShowScanResult"": { ""body"": { ""Data"": { ""Data"": { ""hasMore"": false, ""content"": [ { ""content"": {
                    ""objectProperty"": [ { ""objectName"": ""C:/bad.exe"", ""minTimestamp"": 1700000000 } ] } } ] } } } },
                ""POST /"": { ""body"": """" } }", out string cloudPort, "c.pfx pw");
            string Rows(string cols, string row) => $@"{{ ""results"": [ {{ ""columns"": [""{cols.Replace(",", "\", \"")}""], ""rows"": [[{row}]] }} ] }}";
            string Val(string v) => $@"{{ ""results"": [ {{ ""columns"": [""Value nvarchar(200)""], ""rows"": [[""{v}""]] }} ] }}";
            var sql = CloudProcessorTests.Start("SqlServer.exe", Dir, "data.json", @"{ ""statements"": {
                ""SELECT PI_Name"": { ""results"": [ { ""table"": ""tb_ProcessInfo"", ""keys"": [""PI_Name""], ""columns"": [""PI_Name nvarchar(64)"", ""PI_State int"",
                    ""PI_FileName nvarchar(260)"", ""PI_ListenPort int"", ""PI_HostName nvarchar(64)""], ""rows"": [] } ] },
                ""SELECT SYS_SystemID_Guid"": { ""results"": [ { ""columns"": [""g uniqueidentifier""], ""rows"": [[""11111111-2222-3333-4444-555555555555""]] } ] }," +
                CloudProcessorTests.GrsStatements(cloudPort).Replace("http://127.0.0.1", "https://127.0.0.1") + @",
                ""@configName='m_GlobalRetroScanProductList'"": " + Val("15") + @",
                ""FROM tb_ServerList WITH(NOLOCK) WHERE ProductID IN"": { ""results"": [ { ""columns"": [""ServerID nvarchar(50)"", ""DisplayName nvarchar(50)""], ""rows"": [[""aaaaaaaa-0000-0000-0000-000000000001"", ""DDI-1""]] } ] },
                ""RetroScanContent, ReportID FROM tb_GlobalRetroScanTask"": { ""results"": [ { ""columns"": [""ID int"", ""RetroScanContent nvarchar(200)"", ""ReportID varchar(64)""], ""rows"": [[1, ""http://evil.example/"", null]] } ] },
                ""SELECT DISTINCT ReportID FROM tb_GlobalRetroScanTask"": { ""results"": [ { ""columns"": [""ReportID varchar(64)""], ""rows"": [[""R1""]] } ] },
                ""@p_key='m_iCalledorSoDist_edgeLast"": " + Val("01/01/2020 00:00:00") + @",
                ""@p_key='m_strCalledorSoDist_Interval'"": " + Val("60") + @",
                ""@p_key='m_strCalledorSoDist_edgeWhitelistSyncState'"": " + Val("unhandled") + @" },
              ""procedures"": {
                ""sp_Policy_GetSystemInfo"": { ""results"": [ { ""columns"": [""SYS_SystemID nvarchar(50)"", ""SYS_Protocol nvarchar(10)"", ""SYS_HostName nvarchar(50)"", ""SYS_Port nvarchar(10)""], ""rows"": [[""SYS-GUID"", ""https"", ""127.0.0.1"", ""443""]] } ] },
                ""sp_QuickInv_GetNeedSubmitTasks"": " + Rows("ID int,Criteria nvarchar(50),CriteriaType int,IsManual bit,CT_ID nvarchar(9),CIT_ID nvarchar(9),HasMore bit,CriteriaSource int,CreateUserID nvarchar(9)", "1,\"bad.exe\",1,1,null,null,0,1,\"U-1\"") + @",
                ""dbo.sp_QuickInv_GetNeedUpdateTasks"": " + Rows("ID int,TaskID nvarchar(9),HasMore bit,LastContentID nvarchar(9),IsManual bit,CreateUserID nvarchar(9)", "1,\"QI-1\",1,\"\",1,\"U-1\"") + @",
                ""dbo.sp_QuickInv_UpdateTaskResult"": " + Rows("AgentID nvarchar(40),Criteria nvarchar(50),CriteriaType int,SLF_Key nvarchar(9),CreateUserID nvarchar(9)", $"\"{AgentTuid}\",\"bad.exe\",1,\"K-1\",\"U-1\"") + @",
                ""sp_RCA_GetNeedSubmitTasks"": " + Rows("ID int,AgentID nvarchar(40),ServerID nvarchar(9),Criteria nvarchar(50),CriteriaType int,CreateUserID nvarchar(9)", $"5,\"{AgentTuid}\",\"S-1\",\"bad.exe\",1,\"U-1\"") + @",
                ""dbo.sp_RCA_GetNeedUpdateTasks"": " + Rows("ID int,TaskID nvarchar(9),AgentID nvarchar(40),ServerID nvarchar(9),Criteria nvarchar(50),CriteriaType int,ScanSummaryID nvarchar(9),IsAffected bit,Status int",
                    $"5,\"RCA-1\",\"{AgentTuid}\",\"S-1\",\"bad.exe\",1,\"SUM-1\",1,1") + @",
                ""sp_GetBlacklistRestJournal"": { ""results"": [ { ""columns"": [""ID int"", ""Type int"", ""Data nvarchar(200)"", ""RiskLevel int"", ""SubmitTime datetime""],
                    ""rows"": [[9, 1, ""http://pushed.example/"", 2, ""2024-05-06T14:30:05""]] } ] } },
              ""tables"": { ""dbo.tb_LogGlobalRetroScanDetection_Temp"": [""RetroScanContent nvarchar(200)"", ""ClientIP nvarchar(50)"", ""CallbackTime nvarchar(50)"",
                ""ServerGUID nvarchar(50)"", ""ReportID varchar(64)"", ""SLF_URLCorrelationKey nvarchar(64)""],
                ""dbo.tb_QuickInv_MatchObjectInfoJournal"": [""TaskID nvarchar(9)"", ""AgentID nvarchar(40)"", ""MetaValue nvarchar(50)"", ""MetaCategory int"", ""FirstSeenUTCTime datetime"", ""CreateUserID nvarchar(9)""],
                ""dbo.tb_RCA_MatchObjectJournal"": [""TaskID nvarchar(9)"", ""AgentID nvarchar(40)"", ""FileFullPath nvarchar(260)"", ""FileCreationUTCTime datetime""] } }", out string sqlPort);
            SqlLog = Path.Combine(Dir, "SqlServer.exe.log");
            CloudLog = Path.Combine(Dir, "CloudServer.exe.log");
            try
            {
                File.WriteAllText(Path.Combine(Dir, "SystemConfiguration.xml"), "<Document><MSG>" + string.Concat(new[] {
                    ("m_strLoopBackIP", "127.0.0.1"), ("m_strProtocol", "https"), ("m_uiWebServer_Https_Port", cloudPort), ("m_strCalledorSoDist_Role", "Edge"),
                    ("m_iCalledorSoDist_edgeRegisterResult", "1"), ("m_strCalledorSoDist_HubCalledorRestfulUri", "127.0.0.1:" + cloudPort),
                    ("m_strCalledorSoDist_HubCalledorApikey", "hub-key"), ("m_iES_TaskForceExecuteTimeIntervalInSec", "1") }.Select(p => $"<P Name='{p.Item1}' Value='{p.Item2}'/>")) + "</MSG></Document>");
                File.Copy(Path.Combine(ProgramRunner.Root, "bin", "sCloudProcessor.NET.exe.config"), Path.Combine(Dir, "sCloudProcessor.NET.exe.config"));
                File.WriteAllText(Path.Combine(Dir, "sCloudScheduleJobSetting.xml"), Regex.Replace(File.ReadAllText(Path.Combine(ProgramRunner.Root, "bin", "sCloudScheduleJobSetting.xml"))
                    .Replace("interval=\"600\"", "interval=\"2\"").Replace("interval=\"300\"", "interval=\"2\"").Replace("interval=\"60\"", "interval=\"2\""),
                    retro ? "^$" : "<Job name=\"(QuickInv|RCA)\".*?</Job>", "", RegexOptions.Singleline));
                Directory.CreateDirectory(Path.Combine(Dir, "TempLogReceived", "Error", "DirectInsert"));
                File.WriteAllText(Path.Combine(Dir, "StringTable.xml"), "<StringTables><Language Type='en_US'><Category Type='SLF_PRODUCT_TVCS'><StringTable Name='InventoryRetroScanString'>"
                    + "<String ID='DDESRS_InitRetroScanSuccessfully' DisplayName='Started'/></StringTable></Category></Language></StringTables>");
                // the retro-scan tasks open their MSMQ queues: Mono's System.Messaging over RabbitMQ, started as LogProcessorTests does
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(LogProcessorTests).TypeHandle);
                CloudProcessorTests.WriteSettings(Dir, sqlPort, cloudPort);
                var psi = new ProcessStartInfo("xvfb-run", $"{ProgramRunner.XvfbAuto} mono \"{Path.Combine(ProgramRunner.Root, "bin", "sCloudProcessor.NET.exe")}\"")
                    { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                psi.EnvironmentVariables["MONO_IOMAP"] = "all";
                // libcurl checks the cloud's certificate against this bundle (the CurlSharp stand-in hands it on)
                psi.EnvironmentVariables["CURL_CA_BUNDLE"] = Path.Combine(Dir, "c.pem");
                using (var proc = Process.Start(psi))
                {
                    var output = proc.StandardOutput.ReadToEndAsync();
                    proc.StandardError.ReadToEndAsync();
                    string[] expected = retro ? new string[0] : new[] { "GET /pub/retro-scan/api/v2/on-demand/report/R1/1", "POST / |", "push_black_lists", "GET /WebApp/Login.aspx", "X-DTAS-LastQueryID: 7 " };
                    for (int i = 0; i < 600 && !(File.Exists(CloudLog) && expected.All(File.ReadAllText(CloudLog).Contains)
                        && (retro ? new[] { "sp_RCA_UpdateTaskResult", "sp_RCA_AddTask" } : new[] { "sp_UpdateGlobalRetroScanDetection" }).All(File.ReadAllText(SqlLog).Contains)); i++) Thread.Sleep(100);
                    if (retro) { Thread.Sleep(1000); Process.Start("pkill", "-KILL -P " + proc.Id).WaitForExit(); proc.Kill(); return; }
                    // IPC stop, sent as the product's IPC clients send it (salted with Helper.Secret).
                    int port = int.Parse(File.ReadAllText(Path.Combine(Dir, "sCloudProcessorPort.txt")).Trim());
                    var reply = new IPCClient("127.0.0.1", port).Send(new StreamBuffer().AddSalt(Helper.Secret).AddInt16(1));
                    StopReply = reply == null ? null : BitConverter.ToString(reply);
                    // xvfb-run's children (mono, Xvfb) go with it, or they would keep the output pipes open.
                    if (!proc.WaitForExit(30000)) { Process.Start("pkill", "-KILL -P " + proc.Id).WaitForExit(); proc.Kill(); }
                    proc.WaitForExit();
                    ExitCode = proc.ExitCode;
                    Output = output.Result;
                }
            }
            finally { cloud.Kill(); sql.Kill(); }
        }

        public void Dispose() { }
    }

    /// <summary>sCloudProcessor.NET (139) and GRSDeleteUser (118) against the SQL Server and cloud stand-ins.</summary>
    [Collection("ProductRegistry")]
    public class CloudProcessorTests : IClassFixture<ScloudRun>
    {
        readonly ScloudRun run;
        public CloudProcessorTests(ScloudRun run) { this.run = run; }

        internal static string TempDir() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "scloud-" + Path.GetRandomFileName())).FullName;

        internal static Process Start(string exe, string dir, string file, string json, out string port, string extra = "")
        {
            File.WriteAllText(Path.Combine(dir, file), json);
            var p = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", exe)}\" 0 {file} {exe}.log {extra}")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            port = p.StandardOutput.ReadLine().Split(':')[1];
            return p;
        }

        /// <summary>The product's settings: registry and DataSource.xml name the SQL Server stand-in.</summary>
        internal static void WriteSettings(string dir, string sqlPort, string webPort = "80")
        {
            File.WriteAllText(Path.Combine(dir, "DataSource.xml"),
                $"<DataSource><Source ID=\"sa\" Password=\"{new EncryptDecrypt().NewEncryptStr("pw")}\"/></DataSource>");
            using (var k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\AlmeZo\TVCS"))
            {
                k.SetValue("HomeDirectory", dir);
                k.SetValue("SQLServer", "127.0.0.1," + sqlPort);
                k.SetValue("DBName", "db_ControlManager");
                k.SetValue("SQLWinAccount", "0");
                k.SetValue("WebPort", webPort);
                k.Flush(); // the program reads the registry files in its own process
            }
        }

        static string Enc(string s) => new EncryptDecrypt().NewEncryptStr(s);

        /// <summary>SQL answers for the retro-scan agent: system ID, user ID/key and the IG server settings.</summary>
        internal static string GrsStatements(string cloudPort) => $@"
            ""SELECT SYS_ProductVersion"": {{ ""results"": [ {{ ""columns"": [""v nvarchar(20)"", ""id nvarchar(50)"", ""k nvarchar(200)""], ""rows"": [[""7.0"", ""grs-user-1"", ""{Enc("user-key")}""]] }} ] }},
            ""SELECT TOP 1 SYS_SystemID"": {{ ""results"": [ {{ ""columns"": [""id nvarchar(50)""], ""rows"": [[""SYS-GUID""]] }} ] }},
            ""@Name='m_IGServer'"": {{ ""results"": [ {{ ""columns"": [""Value nvarchar(200)""], ""rows"": [[""http://127.0.0.1:{cloudPort}/""]] }} ] }},
            ""@Name='m_IGAccount'"": {{ ""results"": [ {{ ""columns"": [""Value nvarchar(200)""], ""rows"": [[""{Enc("acct")}""]] }} ] }},
            ""@Name='m_IGPassword'"": {{ ""results"": [ {{ ""columns"": [""Value nvarchar(200)""], ""rows"": [[""{Enc("secret")}""]] }} ] }}";

        [Fact]
        public void GlobalRetroScanRequestGoesOutAndItsReportIsStored()
        {
            var cloud = File.ReadAllText(run.CloudLog);
            Assert.Contains("POST /pub/retro-scan/api/v2/on-demand/report | X-User-Key: user-key |", cloud);
            Assert.Contains("\"targets\": [     \"http://evil.example/\"   ]", cloud);
            var sql = File.ReadAllText(run.SqlLog);
            Assert.Contains("UPDATE tb_GlobalRetroScanTask SET ProgressState = 2", sql);
            Assert.Contains("@reportID='R1', @taskIDs='1,', @httpRespCode=201", sql);
            Assert.Contains("BULK dbo.tb_LogGlobalRetroScanDetection_Temp: 1 rows", sql);
            Assert.Contains("sp_UpdateGlobalRetroScanDetection @ReportID='R1', @HttpStatusCode=200", sql);
        }

        [Fact]
        public void SuspiciousObjectsPulledFromTheHubGoToTheConsole()
        {
            var cloud = File.ReadAllText(run.CloudLog);
            Assert.Contains("GET /web_service/sample_upload/get_black_lists_with_full_info | X-DTAS-ProtocolVersion: 1.3 X-DTAS-ClientUUID: 11111111-2222-3333-4444-555555555555", cloud);
            Assert.Contains("\"message\":[[1,1],[2,\"11111111-2222-3333-4444-555555555555\"],[3,56],[4,1],[5,0],[6,[[100,[[102,1],[103,\"http://bad.example/\"],[105,2]]]]]]", cloud);
            // the next pull asks for what came after the last id of the first (7)
            Assert.Contains("get_black_lists_with_full_info | X-DTAS-ProtocolVersion: 1.3 X-DTAS-ClientUUID: 11111111-2222-3333-4444-555555555555 X-DTAS-LastQueryID: 7 ", cloud);
        }

        [Fact]
        public void SuspiciousObjectsOfTheJournalArePushedToTheHub()
        {
            var push = File.ReadAllLines(run.CloudLog).First(l => l.StartsWith("POST /web_service/sample_upload/push_black_lists"));
            Assert.Contains("X-DTAS-Checksum: ", push);
            Assert.Contains("<SourceUUID>11111111-2222-3333-4444-555555555555</SourceUUID><REPORTS><REPORT><ID>9</ID><Type>1</Type><Data>http://pushed.example/</Data>", push);
            Assert.Contains("<SubmitTime>05/06/2024 14:30:05</SubmitTime>", push);
        }

        [Fact]
        public void PushedTimesKeepTheirSlashesAndColonsUnderAnotherCulture()
        {
            var compose = System.Reflection.Assembly.LoadFrom(Path.Combine(ProgramRunner.Root, "bin", "sCloudProcessor.NET.exe"))
                .GetType("AlmeZo.CALLEDOR.sCloudProcessor.OfflineBatch.SyncSo_Push").GetMethod("composeBlackListXml", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var rows = new System.Data.DataTable();
            rows.Columns.Add("SubmitTime", typeof(DateTime));
            rows.Rows.Add(new DateTime(2024, 5, 6, 14, 30, 5));
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fi-FI");
            try { Assert.Contains("<SubmitTime>05/06/2024 14:30:05</SubmitTime>", (string)compose.Invoke(null, new object[] { rows })); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void ADuePushOrPullStoresItsTimeSoTheIntervalCountsFromIt()
        {
            Assert.Contains("sp_Update_SystemConfiguration @Name='m_iCalledorSoDist_edgeLastPushTime'", File.ReadAllText(run.SqlLog));
            Assert.Contains("sp_Update_SystemConfiguration @Name='m_iCalledorSoDist_edgeLastPullTime'", File.ReadAllText(run.SqlLog));
        }

        [Fact]
        public void KeepAliveTasksAreCreatedAndTheWebServerIsCalled()
        {
            Assert.Contains("GET /WebApp/Login.aspx |", File.ReadAllText(run.CloudLog));
            Assert.Contains("sp_GenericScheduleTask_Create @ServerGuid='SYS-GUID', @ServerType='PRODUCT_SERVER_CORE', @ScheduleName='CMD_KEEPALIVE', @ScheduleType=1, @Interval=60",
                File.ReadAllText(run.SqlLog));
        }

        [Fact]
        public void IpcStopEndsTheProgramThatWroteItsSession()
        {
            Assert.Equal("02-00", run.StopReply);
            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Contains("Scheduled job SyncSoPull killed.", run.Output);
            Assert.True(Guid.TryParse(File.ReadAllText(Path.Combine(run.Dir, "credential.txt")), out _));
        }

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

    public class RetroRun : ScloudRun { public RetroRun() : base(true) { } }

    /// <summary>The retro-scan jobs of sCloudProcessor.NET (139): task rows from the SQL Server stand-in, the Endpoint
    /// Sensor calls to the console stand-in (CloudServer), results written back and RCA tasks handed on by MSMQ.</summary>
    [Collection("ProductRegistry")]
    public class RetroScanTaskTests : IClassFixture<RetroRun>
    {
        readonly RetroRun run;
        public RetroScanTaskTests(RetroRun run) { this.run = run; }

        [Fact]
        public void AQuickInvestigationIsSubmittedItsMatchesStoredAndHandedToRca()
        {
            Assert.Contains("POST /WebApp/CoreApi.ashx | X-UserGuid: U-1 | {\"Url\":\"V1/Task/CreateQuickScan\",\"TaskType\":4,\"IsSync\":true,\"Payload\":{\"criteriaSource\":1,"
                + "\"criteria\":{\"operator\":\"AND\",\"item\":[{\"typeId\":1,\"condition\":\"IS\",\"value\":[\"bad.exe\"]}]}}}", File.ReadAllText(run.CloudLog));
            var sql = File.ReadAllText(run.SqlLog);
            Assert.Contains("sp_QuickInv_UpdateTaskStatus @TaskInfos='<TaskInfos><TaskInfo SeqID=\"1\" TaskID=\"QI-1\" HasMore=\"1\" LastContentID=\"\" /></TaskInfos>', @IsFirstTime=1", sql);
            Assert.Contains($"BULK dbo.tb_QuickInv_MatchObjectInfoJournal: 1 rows ('QI-1', '{ScloudRun.AgentTuid}', 'bad.exe', 1, 2023-11-14 22:13:20.000, 'U-1')", sql);
            Assert.Contains("<TaskInfo SeqID=\"1\" TaskID=\"QI-1\" HasMore=\"0\" LastContentID=\"7\" /></TaskInfos>', @IsFirstTime=0", sql);
            Assert.Contains($"sp_RCA_AddTask @TaskInfosInXml='<TaskInfos><TaskInfo AgentID=\"{ScloudRun.AgentTuid}\" Criteria=\"bad.exe\" CriteriaType=\"1\" SLF_Key=\"K-1\"", sql);
            var notices = new System.Collections.Generic.List<string>();
            using (var q = new System.Messaging.MessageQueue(@".\Private$\TMCM_RCA") { Formatter = new System.Messaging.XmlMessageFormatter(new[] { typeof(string) }) })
                try { while (true) notices.Add((string)q.Receive(TimeSpan.FromSeconds(3)).Body); } catch (System.Messaging.MessageQueueException) { }
            Assert.Contains(notices, n => n.Contains("\"SLF_Key\":\"K-1\""));
        }

        [Fact]
        public void AnRcaTaskIsSubmittedPolledAndItsMatchesStored()
        {
            Assert.Contains("{\"Url\":\"V1/Task/CreateScan\",\"TaskType\":4,\"IsSync\":true,\"Payload\":{\"scanScheduleId\":1,", File.ReadAllText(run.CloudLog));
            Assert.Contains($"\"agentGuid\":{{\"S-1\":[\"{ScloudRun.AgentGuid}\"]}},\"tag\":[],\"retroCriteria\":{{\"operator\":\"OR\",\"item\":[{{\"typeId\":1,", File.ReadAllText(run.CloudLog));
            var sql = File.ReadAllText(run.SqlLog);
            Assert.Contains("<RCATaskInfo SeqID=\"5\" TaskID=\"RCA-1\" ScanSummaryID=\"SUM-1\" IsAffected=\"0\" Status=\"0\" CriteriaType=\"1\" /></RCATaskInfos>', @UpdateOption=0", sql);
            Assert.Contains("<RCATaskInfo SeqID=\"5\" TaskID=\"RCA-1\" ScanSummaryID=\"SUM-1\" IsAffected=\"1\" Status=\"1\" CriteriaType=\"1\" /></RCATaskInfos>', @UpdateOption=1", sql);
            Assert.Contains($"BULK dbo.tb_RCA_MatchObjectJournal: 1 rows ('RCA-1', '{ScloudRun.AgentTuid}', 'C:/bad.exe', 2023-11-14 22:13:20.000)", sql);
            Assert.Contains("dbo.sp_RCA_UpdateTaskResult", sql);
        }
    }
}
