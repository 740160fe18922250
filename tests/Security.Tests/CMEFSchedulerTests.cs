using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Net.Sockets;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Xunit;

namespace Security.Tests
{
    /// <summary>CMEFScheduler.NET started as the README says (own registry, the SQL Server stand-in, RabbitMQ as MSMQ).</summary>
    [Collection("ProductRegistry")] // one IPC program at a time: each takes the first free IPC port from its base port
    public class CMEFSchedulerTests : IDisposable
    {
        const string Job = "\"SchedulerHandler.Task::ScheduleTaskJobHandler.Process\"";
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cmef-" + Path.GetRandomFileName())).FullName;
        static readonly string Bin = Path.Combine(ProgramRunner.Root, "bin");
        readonly Process sql, program;
        readonly int port;
        readonly DateTime next = DateTime.Now.AddMinutes(1);

        static string Rows(params string[] rows) => @"{ ""statements"": { ""tb_CMEFScheduleJob"": { ""results"": [ { ""columns"": [""ID bigint"", ""JobGUID nvarchar(64)"",
            ""CronExpression nvarchar(64)"", ""DllName nvarchar(64)"", ""CommandText nvarchar(128)"", ""JobDescription nvarchar(64)"", ""Creator nvarchar(64)""], ""rows"": ["
            + string.Join(",", rows) + @"] } ] }, ""SELECT PI_Name"": { ""results"": [ { ""table"": ""tb_ProcessInfo"", ""keys"": [""PI_Name""],
                ""columns"": [""PI_Name nvarchar(64)"", ""PI_State int"", ""PI_FileName nvarchar(260)"", ""PI_ListenPort int"", ""PI_HostName nvarchar(64)""], ""rows"": [] } ] },
            ""INSERT INTO [tb_ProcessInfo]"": { ""rows_affected"": 1 } } }";

        static string Row(int id, string cron) => $"[{id}, \"job-{id}\", \"{cron}\", \"Security.dll\", {Job}, \"d{id}\", \"user-1\"]";

        public CMEFSchedulerTests()
        {
            Environment.SetEnvironmentVariable("MONO_MESSAGING_PROVIDER", "Mono.Messaging.RabbitMQ.RabbitMQMessagingProvider,Mono.Messaging.RabbitMQ");
            File.WriteAllText(Path.Combine(dir, "data.json"), Rows(Row(1, "* * * * *"), Row(2, $"{next.Minute} {next.Hour} * * *"), Row(3, "0 0 1 1 *")));
            sql = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(Bin, "SqlServer.exe")}\" 0 data.json sql.log")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            string sqlPort = sql.StandardOutput.ReadLine().Split(':')[1];
            File.WriteAllText(Path.Combine(dir, "SystemConfiguration.xml"), $"<Document><MSG><P Name=\"m_strTMS_InstallPath\" Value=\"{dir}/\"/><P Name=\"m_strTMS_Language\" Value=\"en_US\"/></MSG></Document>");
            File.WriteAllText(Path.Combine(dir, "DataSource.xml"), $"<DataSource><Source ID=\"sa\" Password=\"{new EncryptDecrypt().NewEncryptStr("x")}\"/></DataSource>");
            var tvcs = Directory.CreateDirectory(Path.Combine(dir, "reg/LocalMachine/software/almezo/tvcs")).FullName;
            File.WriteAllText(Path.Combine(tvcs, "values.xml"), "<values>" + string.Concat(new[] { ("HomeDirectory", dir + "/"),
                ("SQLServer", "127.0.0.1," + sqlPort), ("DBName", "db_ControlManager"), ("SQLWinAccount", "0") }
                .Select(v => $"<value name=\"{v.Item1}\" type=\"string\">{v.Item2}</value>")) + "</values>");
            var pool = Directory.CreateDirectory(Path.Combine(tvcs, "package/calledor/cmefscheduler")).FullName;
            File.WriteAllText(Path.Combine(pool, "values.xml"), "<values><value name=\"DbPoolMin\" type=\"int\">1</value><value name=\"DbPoolMax\" type=\"int\">5</value></values>");

            var portFile = Path.Combine(Bin, "CMEFSchedulerPort.txt");
            File.Delete(portFile);
            var psi = new ProcessStartInfo("xvfb-run", ProgramRunner.XvfbAuto + " mono CMEFScheduler.NET.exe") { WorkingDirectory = Bin, UseShellExecute = false };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
            program = Process.Start(psi);
            port = Until(() => File.Exists(portFile) && int.TryParse(File.ReadAllText(portFile), out int p) ? p : 0, p => p > 0 || program.HasExited, 60);
        }

        public void Dispose()
        {
            if (!program.HasExited) { try { Send(2301); } catch (SocketException) { } program.WaitForExit(30000); }
            End(program);
            sql.Kill();
        }

        /// <summary>Ends what xvfb-run started for this fixture (Xvfb and the program) where it is still running: once a
        /// tick has read the queue, RabbitMQ.Client's threads keep the program after its stop (README).</summary>
        static void End(Process xvfbRun)
        {
            if (xvfbRun.HasExited) return;
            Process.Start("pkill", "-P " + xvfbRun.Id).WaitForExit();
            xvfbRun.WaitForExit(10000);
        }

        static T Until<T>(Func<T> get, Func<T, bool> done, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            T v;
            while (!done(v = get()) && DateTime.Now < end) Thread.Sleep(200);
            return v;
        }

        byte[] Send(short type) => new IPCClient("127.0.0.1", port).Send(new StreamBuffer().AddSalt(Helper.Secret).AddInt16(type));

        string SqlLog => File.Exists(Path.Combine(dir, "sql.log")) ? File.ReadAllText(Path.Combine(dir, "sql.log")) : "";

        [Fact]
        public void PingAnswersTheProcessIdAndShutdownStopsIt()
        {
            var r = new IPCBufferReader(Until(() => { try { return Send(2303); } catch (SocketException) { return null; } }, b => b != null));
            Assert.Equal(2304, r.PopUInt16());
            uint pid = r.PopUInt32();
            Assert.Equal(0u, r.PopUInt32());
            Assert.Contains("CMEFScheduler.NET.exe", File.ReadAllText($"/proc/{pid}/cmdline"));
            Assert.Equal(2302, new IPCBufferReader(Send(2301)).PopInt16());
            Assert.True(program.WaitForExit(30000));
        }
    
        [Fact]
        public void RowsCronJobsRunScheduleTaskJobHandlerAtTheirMinute()
        {
            string log = Until(() => SqlLog, l => l.Contains("sp_TMCMSDK_DeleteScheduleJob @JobGUID='job-2'") && l.Contains("sp_TMCMSDK_DeleteScheduleJob @JobGUID='job-1'"), 90);
            Assert.True(DateTime.Now.Minute == next.Minute || DateTime.Now.AddSeconds(-5).Minute == next.Minute, "ran before its minute");
            Assert.Contains("sp_ScanSchedule_GetRowByCmJobGuid @CmJobGuid='job-1', @CMAccountGuid='user-1'", log);
            Assert.Contains("sp_TMCMSDK_DeleteScheduleJob @JobGUID='job-2'", log); // no scan schedule left for the job: the handler deletes it
            Assert.DoesNotContain("job-3", log);
        }
    }
}
