using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Microsoft.WindowsAzure.Storage;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>The SQL Server stand-in, azurite and an install folder (its own registry through MONO_REGISTRY_PATH).</summary>
    public class CmdProcessorHost : IDisposable
    {
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cmdproc-" + Path.GetRandomFileName())).FullName;
        public string Install => Path.Combine(Dir, "inst") + "/";
        public readonly string AzureConn;
        readonly Process sql, azurite;


        public CmdProcessorHost()
        {
            var appData = Directory.CreateDirectory(Path.Combine(Install, "WebUI/WebApp/App_Data")).FullName;
            foreach (var f in new[] { "CriteriaDefinition.xml", "StringTable.xml" })
                File.Copy(Path.Combine(ProgramRunner.Root, "042_AlmeZoCALLEDORCmdProcessorNET/App_Data", f), Path.Combine(appData, f));
            File.WriteAllText(Path.Combine(Dir, "data.json"), @"{ ""procedures"": {
                ""sp_CmdInventory_QueryAdvSearch_GridView"": { ""results"": [ { ""columns"": [""endpoint nvarchar(64)"", ""ip_address nvarchar(64)"", ""os nvarchar(64)""],
                    ""rows"": [[""pc-01"", ""10.0.0.1"", ""Windows 10""], [""pc-02"", ""10.0.0.2"", ""Windows 11""]] } ], ""output"": { ""@nRecordCount"": 2 } },
                ""sp_CmdQueryJobProgress"": { ""results"": [ { ""columns"": [""Progress int"", ""Status int""], ""rows"": [[100, 3]] } ] } },
              ""statements"": { ""SELECT PI_Name"": { ""results"": [ { ""table"": ""tb_ProcessInfo"", ""keys"": [""PI_Name""],
                    ""columns"": [""PI_Name nvarchar(64)"", ""PI_State int"", ""PI_FileName nvarchar(260)"", ""PI_ListenPort int"", ""PI_HostName nvarchar(64)""], ""rows"": [] } ] },
                ""INSERT INTO [tb_ProcessInfo]"": { ""rows_affected"": 1 } } }");
            sql = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json sql.log")
                { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true });
            string sqlPort = sql.StandardOutput.ReadLine().Split(':')[1];
            int azPort = ProgramRunner.FreePort();
            azurite = Process.Start(new ProcessStartInfo("azurite-blob", $"--blobHost 127.0.0.1 --blobPort {azPort} --location \"{Dir}/azurite\" --silent")
                { UseShellExecute = false, RedirectStandardOutput = true });
            AzureConn = "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;"
                + $"BlobEndpoint=http://127.0.0.1:{azPort}/devstoreaccount1;";
            File.WriteAllText(Path.Combine(Install, "SystemConfiguration.xml"), $@"<Document><MSG>
                <P Name=""m_strTMS_InstallPath"" Value=""{Install}""/><P Name=""m_strLoopBackIP"" Value=""127.0.0.1""/>
                <P Name=""m_strTMS_Language"" Value=""en_US""/><P Name=""m_strAzureStorageConnectionString"" Value=""{AzureConn}""/></MSG></Document>");
            File.WriteAllText(Path.Combine(Install, "DataSource.xml"), $"<DataSource><Source ID=\"sa\" Password=\"{new EncryptDecrypt().NewEncryptStr("x")}\"/></DataSource>");
            var tvcs = Directory.CreateDirectory(Path.Combine(Dir, "reg/LocalMachine/software/almezo/tvcs")).FullName;
            File.WriteAllText(Path.Combine(tvcs, "values.xml"), "<values>" + string.Concat(new[] { ("HomeDirectory", Install),
                ("SQLServer", "127.0.0.1," + sqlPort), ("DBName", "db_ControlManager"), ("SQLWinAccount", "0") }
                .Select(v => $"<value name=\"{v.Item1}\" type=\"string\">{v.Item2}</value>")) + "</values>");
        }

        public string SqlLog => File.ReadAllText(Path.Combine(Dir, "sql.log"));

        public void Dispose()
        {
            sql.Kill();
            azurite.Kill();
        }
    }

    /// <summary>CmdProcessor.NET started as the README says, each job sent over IPC with 037's client.</summary>
    [Collection("ProductRegistry")] // one IPC program at a time: each takes the first free IPC port from its base port
    public class CmdProcessorTests : IClassFixture<CmdProcessorHost>, IDisposable
    {
        readonly CmdProcessorHost host;
        Process program;
        int port;
        static readonly string Bin = Path.Combine(ProgramRunner.Root, "bin");
        static readonly string Search = new JObject { ["criteria"] = "{\"AdvSearchResource\":{\"AdvE_EndpointName\":[[\"pc\"]]}}",
            ["ResourceType"] = "EndpointResource", ["sort"] = "{\"column\":\"endpoint\",\"sortAsc\":true}", ["time_range"] = 1, ["view"] = "grid" }.ToString();

        public CmdProcessorTests(CmdProcessorHost host)
        {
            this.host = host;
            var portFile = Path.Combine(Bin, "CmdProcessorNETPort.txt");
            File.Delete(portFile);
            var psi = new ProcessStartInfo("xvfb-run", ProgramRunner.XvfbAuto + " mono CmdProcessor.NET.exe") { WorkingDirectory = Bin, UseShellExecute = false };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(host.Dir, "reg");
            program = Process.Start(psi);
            port = Until(() => File.Exists(portFile) && int.TryParse(File.ReadAllText(portFile), out int p) ? p : 0, p => p > 0 || program.HasExited, 60);
            Until(() => { try { return Send(new StreamBuffer().AddSalt(Helper.Secret).AddInt16(2303)); } catch (SocketException) { return null; } }, r => r != null);
        }

        public void Dispose()
        {
            if (!program.HasExited) { Send(new StreamBuffer().AddSalt(Helper.Secret).AddInt16(2301)); program.WaitForExit(30000); }
        }

        static T Until<T>(Func<T> get, Func<T, bool> done, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            T v;
            while (!done(v = get()) && DateTime.Now < end) Thread.Sleep(200);
            return v;
        }

        byte[] Send(StreamBuffer b) => new IPCClient("127.0.0.1", port).Send(b);

        (uint Status, string Response) Job(short action, short cmd, string param, string param2 = "")
        {
            var reply = Send(new StreamBuffer().AddSalt(Helper.Secret).AddInt16(action).AddInt16(cmd).AddUnicodeStr(param).AddUnicodeStr(param2));
            if (reply == null) return (uint.MaxValue, null); // the handler threw: OnIPCMessage logged it and sent nothing
            var r = new IPCBufferReader(reply);
            return (r.PopUInt32(), r.PopUnicodeStr());
        }

        string NewSearch(short cmd = 1001)
        {
            var (status, jobId) = Job(1001, cmd, Search, "user-1");
            Assert.Equal(0u, status);
            Assert.True(Guid.TryParse(jobId, out _));
            return jobId;
        }

        [Fact]
        public void NewJobRunsTheAdvancedSearchBuiltFromTheCriteriaDefinition()
        {
            string jobId = NewSearch();
            string log = Until(() => host.SqlLog, l => l.Contains("sp_CmdInventory_DoAdvSearch @UserGUID='user-1', @JobID='" + jobId));
            Assert.Contains("sp_CmdCreateJob @jobID='" + jobId + "', @cmdType=1001, @userID='user-1'", log);
            Assert.Contains("@strQuerySQL='SELECT DISTINCT GUID FROM (SELECT EI_EntityID AS GUID FROM tb_EntityInfo WITH(NOLOCK) WHERE ((tb_EntityInfo.EI_MachineName like '%pc%'))) AS SearchTemp'", log);
            Assert.Contains("sp_CmdProcessorNet_CleanAllJobs", log);
        }

        [Fact]
        public void AFailedAdvancedSearchMarksTheJobError()
        {
            string data = Path.Combine(host.Dir, "data.json"), old = File.ReadAllText(data);
            File.WriteAllText(data, old.Replace(@"""procedures"": {", @"""procedures"": { ""sp_CmdInventory_DoAdvSearch"": { ""error"": ""timeout"" },"));
            try
            {
                string jobId = NewSearch();
                Assert.Contains("@Status='6', @JobID='" + jobId, Until(() => host.SqlLog, l => l.Contains("@JobID='" + jobId + "'") && l.Contains("UPDATE tb_CmdJobList")));
            }
            finally { File.WriteAllText(data, old); }
        }

        [Fact]
        public void QueryJobProgressAndQueryJobGiveTheRowsOfTheSearch()
        {
            string jobId = NewSearch();
            var progress = Until(() => Job(1003, 0, jobId), p => (int)JObject.Parse(p.Response)["status"] == 3);
            Assert.Equal(0u, progress.Status);
            Assert.Equal(100, (int)JObject.Parse(progress.Response)["progress"]);

            var (status, response) = Job(1002, 0, jobId, "{\"top\":0,\"bottom\":119}");
            Assert.Equal(0u, status);
            var json = JObject.Parse(response);
            Assert.Equal(2, (int)json["rowRecords"]);
            Assert.Equal(new[] { "pc-01", "pc-02" }, json["data"].Select(d => (string)d["endpoint"]));
            Assert.Equal("Windows 11", (string)json["data"][1]["os"]);
            Assert.Contains("@orderBy='endpoint', @orderAsc=1", host.SqlLog);
        }

        [Fact]
        public void CancelJobRemovesTheJob()
        {
            string jobId = NewSearch();
            Assert.Equal((0u, ""), Job(1004, 0, jobId));
            Assert.Contains("sp_CmdRemoveJob @jobID='" + jobId + "'", Until(() => host.SqlLog, l => l.Contains("sp_CmdRemoveJob")));
            Until(() => Job(1002, 0, jobId, "{}").Status, s => s == 3);
            var (status, response) = Job(1002, 0, jobId, "{\"top\":0,\"bottom\":119}");
            Assert.Equal(3u, status); // JobNotExist
            Assert.Equal(5, (int)JObject.Parse(response)["status"]);
            Assert.Equal(3u, Job(1004, 0, jobId).Status);
        }

        [Fact]
        public void InventoryExportWritesTheRowsToACsvFile()
        {
            string jobId = NewSearch(1002);
            string file = Until(() => (Job(1002, 0, jobId).Response ?? "").Replace('\\', '/'), f => f.EndsWith(".csv") && File.Exists(f) && File.ReadAllLines(f).Length == 3);
            Assert.StartsWith(host.Install + "WebUI/WebApp/App_Data/exports/temp/", file);
            var lines = File.ReadAllLines(file);
            Assert.Equal("\"importance\",\"Endpoint\",\"IP Address\",\"type\",\"Operating System\",\"endpoint_server_full\",\"user\",\"SecurityIncidents\"", lines[0]);
            Assert.Equal("\"\",\"pc-02\",\"10.0.0.2\",\"\",\"Windows 11\",\"\",\"\",\"\"", lines[2]);
        }

        [Fact]
        public void CdtStartProgressStopUploadsTheToolsZipToBlobStorage()
        {
            var cdt = Directory.CreateDirectory(Path.Combine(host.Install, "CDT")).FullName;
            File.Copy(Path.Combine(Bin, "CaseDiagnosticTool.exe"), Path.Combine(cdt, "CaseDiagnosticTool.exe"), true);
            string output = Path.Combine(host.Dir, "cdt-out");
            File.WriteAllText(Path.Combine(cdt, "CaseDiagnosticTool.ini"), "[Setting]\nSilentFolder=" + output + "\n[ExInterface]\nExInterface2=old\n");

            Assert.Equal((0u, ""), Job(1005, 1001, "60", "user-1"));
            Func<JObject> progress = () => JObject.Parse(Job(1005, 1002, "").Response);
            Assert.Equal(2, (int)Until(progress, p => (int)p["status"] == 2)["status"]); // CanStart: the tool runs
            string ini = File.ReadAllText(Path.Combine(cdt, "CaseDiagnosticTool.ini"));
            Assert.Contains("SilentDebugTime=60", ini);
            Assert.DoesNotContain("ExInterface2", ini);

            Assert.Equal(0u, Job(1005, 1003, "").Status);
            var done = Until(progress, p => (int)p["status"] == 5, 60); // Done: uploaded
            Assert.Equal(5, (int)done["status"]);
            var url = (string)done["downloadurl"];
            Assert.Matches("/devstoreaccount1/cdt/CDT_[0-9]+\\.zip$", url);
            Assert.False(Directory.Exists(output));
            var blob = CloudStorageAccount.Parse(host.AzureConn).CreateCloudBlobClient().GetBlobReferenceFromServer(new Uri(url));
            Assert.True(blob.Properties.Length > 22);
        }

        [Fact]
        public void CdtStartIsTakenAgainAfterTheToolEndedWithoutAZip()
        {
            var cdt = Directory.CreateDirectory(Path.Combine(host.Install, "CDT")).FullName;
            File.Copy(Path.Combine(Bin, "CaseDiagnosticTool.exe"), Path.Combine(cdt, "CaseDiagnosticTool.exe"), true);
            File.WriteAllText(Path.Combine(cdt, "CaseDiagnosticTool.ini"), "[Setting]\nSilentFolder=\n"); // no output folder: the tool ends at once

            Assert.Equal((0u, ""), Job(1005, 1001, "1", "user-1"));
            // taken again once the first job ended; debug time 0 starts no second tool
            Assert.Equal(0u, Until(() => Job(1005, 1001, "0", "user-1").Status, s => s == 0u, 60));
        }

        [Fact]
        public void ProcessInfoRequestAnswersTheProcessId()
        {
            var r = new IPCBufferReader(Send(new StreamBuffer().AddSalt(Helper.Secret).AddInt16(2303)));
            Assert.Equal(2304, r.PopUInt16());
            uint pid = r.PopUInt32();
            Assert.Contains("CmdProcessor.NET.exe", File.ReadAllText($"/proc/{pid}/cmdline"));
        }

        [Fact]
        public void ExitRequestStopsTheProgram()
        {
            var r = new IPCBufferReader(Send(new StreamBuffer().AddSalt(Helper.Secret).AddInt16(2301)));
            Assert.Equal(2302, r.PopInt16());
            Assert.True(program.WaitForExit(30000));
        }

        [Fact]
        public void UnknownCommandIdsGetTheCodesErrorAnswers()
        {
            Assert.Equal(2u, Job(1005, 1009, "").Status); // CDT: InvalidParams
            // NewJob: no handler is mapped, LoadFrom("") throws and the exception is logged: the reply stays empty
            Assert.Empty(Send(new StreamBuffer().AddSalt(Helper.Secret).AddInt16(1001).AddInt16(1999).AddUnicodeStr(Search).AddUnicodeStr("u")) ?? new byte[0]);
        }
    }
}
