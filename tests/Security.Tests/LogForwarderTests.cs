using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.IPC;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// One LogForwarder run (its own registry folder by MONO_REGISTRY_PATH): the event query against the SQL Server
    /// stand-in sent as CEF over UDP, then config.ini changed to the console format over TCP, which restarts the
    /// daemon; the test event sends its script's lines; an IPC stop ends the program.
    /// </summary>
    public class LogForwarderRun : IDisposable
    {
        public readonly string Dir;
        public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
        public string[] BeforeChange, AfterChange;
        public string StopReply, Output;
        public int ExitCode;
        readonly Process sql;

        public LogForwarderRun()
        {
            Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "logfwd-" + Path.GetRandomFileName())).FullName;
            string root = Path.Combine(Dir, "root") + "/", lf = Path.Combine(root, "WebUI/WebApp/App_Data/LogForwarder");
            Directory.CreateDirectory(Path.Combine(lf, "profiles"));
            sql = CloudProcessorTests.Start("SqlServer.exe", Dir, "data.json", @"{ ""statements"": {
                ""SELECT PI_Name"": { ""results"": [ { ""table"": ""tb_ProcessInfo"", ""keys"": [""PI_Name""], ""columns"": [""PI_Name nvarchar(64)"", ""PI_State int"",
                    ""PI_FileName nvarchar(260)"", ""PI_ListenPort int"", ""PI_HostName nvarchar(64)""], ""rows"": [] } ] },
                ""tb_VirusLog"": { ""results"": [ { ""columns"": [""VLF_ComputerName nvarchar(50)"", ""VLF_VirusName nvarchar(50)""], ""rows"": [[""PC-1"", ""EICAR""], [""PC-2"", ""Trojan.X""]] } ] } } }", out string sqlPort);
            var tcp = new TcpListener(IPAddress.Loopback, 0); tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(() => { var ep = new IPEndPoint(IPAddress.Any, 0); try { while (true) Received.Enqueue("UDP " + Encoding.UTF8.GetString(udp.Receive(ref ep))); } catch { } }) { IsBackground = true }.Start();
            new Thread(() => { try { while (true) { var c = tcp.AcceptTcpClient(); new Thread(() => { var r = new StreamReader(c.GetStream());
                string l; while ((l = r.ReadLine()) != null) if (l.Length > 0) Received.Enqueue("TCP " + l); }) { IsBackground = true }.Start(); } } catch { } }) { IsBackground = true }.Start();

            string values = $"<values><value name=\"SQLServer\" type=\"string\">127.0.0.1,{sqlPort}</value><value name=\"DBName\" type=\"string\">db</value>" +
                $"<value name=\"HomeDirectory\" type=\"string\">{root}</value><value name=\"WebAddress\" type=\"string\">127.0.0.1</value><value name=\"Version\" type=\"string\">8.0</value></values>";
            foreach (var key in new[] { "software/almezo/tvcs", "software/wow6432node/almezo/tvcs" })
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Dir, "reg/LocalMachine", key)).FullName, "values.xml"), values);
            File.WriteAllText(root + "DataSource.xml", $"<DataSource><Source ID=\"sa\" Password=\"{new AlmeZo.CALLEDOR.Utilities.WebUtilities.EncryptDecrypt().NewEncryptStr("pw")}\"/></DataSource>");
            File.WriteAllText(root + "SystemConfiguration.xml", $"<Document><MSG><P Name=\"m_strTMS_InstallPath\" Value=\"{root}\"/></MSG></Document>");
            foreach (var (from, to) in new[] { ("IDMapping", "idMapping"), ("StringTable", "stringTable"), ("UIMeta", "WebUI/WebApp/App_Data/UIMeta"), ("StringTable", "WebUI/WebApp/App_Data/StringTable"), ("IDMapping", "WebUI/WebApp/App_Data/IDMapping") })
                File.Copy(Path.Combine(ProgramRunner.Root, "WebApp/App_Data", from + ".xml"), root + to + ".xml");
            string ini = Path.Combine(ProgramRunner.Root, "121_LogForwarder/ini");
            foreach (var f in new[] { "config.ini", "events.ini", "LogForwarder.ini", "virus.sql", "test.txt", "profiles/DataSource_Localhost.ini", "profiles/default.ini" })
                File.Copy(Path.Combine(ini, f), Path.Combine(lf, f));
            string config = Path.Combine(lf, "config.ini");
            File.WriteAllText(config, File.ReadAllText(config).Replace("port=514", "port=" + port));

            var psi = new ProcessStartInfo("xvfb-run", $"{ProgramRunner.XvfbAuto} mono \"{Path.Combine(ProgramRunner.Root, "bin", "LogForwarder.exe")}\" -start")
                { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "reg");
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_MANAGED_WATCHER"] = "1"; // the polling watcher: it takes the backslash folder path as MONO_IOMAP maps it
            using (var p = Process.Start(psi))
            {
                var output = p.StandardOutput.ReadToEndAsync(); p.StandardError.ReadToEndAsync();
                BeforeChange = WaitFor(4);
                File.WriteAllText(config, File.ReadAllText(config).Replace("ProtocolType=1", "ProtocolType=2").Replace("Protocol=UDP", "Protocol=TCP"));
                AfterChange = WaitFor(8).Skip(BeforeChange.Length).ToArray();
                int ipcPort = int.Parse(File.ReadAllText(root + "LogForwarderPort.txt").Trim());
                StopReply = BitConverter.ToString(new IPCClient("127.0.0.1", ipcPort).Send(new StreamBuffer().AddSalt(Helper.Secret).AddInt16(1)));
                if (!p.WaitForExit(30000)) p.Kill();
                ExitCode = p.ExitCode; Output = output.Result;
            }
            tcp.Stop(); udp.Close();
        }

        string[] WaitFor(int count)
        {
            for (int i = 0; i < 300 && Received.Count < count; i++) Thread.Sleep(100);
            Thread.Sleep(500);
            return Received.ToArray();
        }

        public void Dispose() { try { sql.Kill(); } catch { } }
    }

    [Collection("ProductRegistry")] // one at a time with the other IPC programs: each takes the first free IPC port it finds
    public class LogForwarderTests : IClassFixture<LogForwarderRun>
    {
        readonly LogForwarderRun run;
        public LogForwarderTests(LogForwarderRun run) { this.run = run; }

        [Fact]
        public void EventQueryRowsAreSentAsCefOverUdp()
        {
            Assert.Contains("UDP <133>", run.BeforeChange[0]);
            Assert.Contains(run.BeforeChange, l => l.EndsWith("CEF:0|AlmeZo|Apex Central|8.0|100|Virus found|5|dhost=PC-1 cs1Label=VLF_VirusName cs1=EICAR "));
            Assert.Contains(run.BeforeChange, l => l.Contains("|dhost=PC-2 cs1Label=VLF_VirusName cs1=Trojan.X "));
        }

        [Fact]
        public void TheTestEventSendsItsScriptLines()
        {
            Assert.Contains(run.BeforeChange, l => l.StartsWith("UDP <133>") && l.EndsWith("LogForwarder test record"));
        }

        [Fact]
        public void ChangingConfigIniRestartsTheDaemonWithTheConsoleFormatOverTcp()
        {
            Assert.True(run.AfterChange.Any(l => l.StartsWith("TCP <133>") && l.Contains(" Apex Central:100 ") && l.Contains("\"PC-2\",\"Trojan.X\"")), string.Join("\n", run.Received) + run.Output);
        }

        [Fact]
        public void IpcStopEndsTheProgram()
        {
            Assert.Equal("02-00", run.StopReply);
            Assert.True(run.ExitCode == 0, run.Output);
        }
    }
}
