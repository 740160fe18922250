using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Xunit;

namespace Security.Tests
{
    /// <summary>MDRProcessor.NET (093), TicAgent4MDR (141) and UninstUtil (061) against the MDR service
    /// stand-in (stubs/MdrServer) and stubs/SqlServer.</summary>
    [Collection("ProductRegistry")] // one IPC program at a time: each takes the first free IPC port from its base port
    public class MdrTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mdr-" + Path.GetRandomFileName())).FullName;
        readonly Process sql, mdr;
        readonly string mdrPort;

        public MdrTests()
        {
            mdr = Server("MdrServer.exe", "0 mdr.log", out mdrPort);
            File.WriteAllText(Path.Combine(dir, "data.json"), (@"{ ""statements"": {
                ""FROM tb_SystemInfo"": { ""results"": [ { ""columns"": [""MDR_SenderGUID nvarchar(64)""], ""rows"": [[""SENDER-1""]] } ] },
                ""FROM tb_MDRSettings"": { ""results"": [ { ""columns"": [""ServerAddress nvarchar(256)"", ""Enabled bit"", ""AutoApproval bit""], ""rows"": [[""MDRADDR"", 1, 0]] } ] },
                ""FROM tb_MDR_ManagedProductList"": { ""results"": [ { ""columns"": [""GUID nvarchar(64)"", ""Registered bit"", ""Enabled bit""], ""rows"": [[""PROD-1"", 1, 1]] } ] },
                ""SELECT PI_Name"": { ""results"": [ { ""table"": ""tb_ProcessInfo"", ""keys"": [""PI_Name""],
                    ""columns"": [""PI_Name nvarchar(64)"", ""PI_State int"", ""PI_FileName nvarchar(260)"", ""PI_ListenPort int"", ""PI_HostName nvarchar(64)""], ""rows"": [] } ] },
                ""INSERT INTO [tb_ProcessInfo]"": { ""rows_affected"": 1 } },
              ""procedures"": { ""sp_Policy_GetConnectionInfo"": { ""results"": [ { ""columns"": [""sCloudProtocol varchar(8)"", ""sCloudServer varchar(64)"", ""sCloudPort varchar(8)""],
                    ""rows"": [[""http"", ""127.0.0.1"", ""MDRPORT""]] } ] } } }").Replace("MDRADDR", "http://127.0.0.1:" + mdrPort).Replace("MDRPORT", mdrPort));
            sql = Server("SqlServer.exe", "0 data.json sql.log", out string sqlPort);
            Directory.CreateDirectory(Path.Combine(dir, "Certificate"));
            File.WriteAllText(Path.Combine(dir, "Certificate", "MDR.pem"), "");
            File.WriteAllText(Path.Combine(dir, "DataSource.xml"), $"<DataSource><Source ID=\"sa\" Password=\"{new EncryptDecrypt().NewEncryptStr("pw")}\"/></DataSource>");
            File.WriteAllText(Path.Combine(dir, "SystemConfiguration.xml"), $"<Document><MSG><P Name=\"m_strTMS_InstallPath\" Value=\"{dir}\"/>" +
                "<P Name=\"m_strTMS_Language\" Value=\"en_US\"/><P Name=\"m_MDR_bBypassRemoteCertValidation\" Value=\"1\"/><P Name=\"m_MDR_bBypassClientCert\" Value=\"1\"/><P Name=\"m_MDR_ConnectTICTimeout\" Value=\"10\"/></MSG></Document>");
            this.sqlPort = sqlPort;
            WriteRegistry();
        }

        readonly string sqlPort;

        /// <summary>The product's registry values, in a Mono registry of the test's own (MONO_REGISTRY_PATH of the
        /// programs it starts), so that other test runs on this machine do not change them under the programs.</summary>
        void WriteRegistry()
        {
            void Key(string path, params (string Name, string Value)[] values)
            {
                var d = Directory.CreateDirectory(Path.Combine(dir, "registry", "LocalMachine", path)).FullName;
                File.WriteAllText(Path.Combine(d, "values.xml"), "<values>" + string.Concat(values.Select(v =>
                    $"<value name=\"{v.Name}\" type=\"string\">{System.Security.SecurityElement.Escape(v.Value)}</value>")) + "</values>");
            }
            Key("software/almezo/tvcs", ("HomeDirectory", dir), ("SQLServer", "127.0.0.1," + sqlPort), ("DBName", "db_ControlManager"), ("SQLWinAccount", "0"));
            Key("software/almezo/dalvadex", ("InternalIPCKey", "mdr-key"));
        }

        readonly System.Collections.Generic.List<Process> programs = new System.Collections.Generic.List<Process>();

        Process Launch(string file, string args)
        {
            var psi = new ProcessStartInfo(file, args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            var p = Process.Start(psi);
            p.OutputDataReceived += (_, e) => { lock (programs) File.AppendAllText(Path.Combine(dir, "program.out"), e.Data + "\n"); };
            p.ErrorDataReceived += (_, e) => { lock (programs) File.AppendAllText(Path.Combine(dir, "program.out"), e.Data + "\n"); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            programs.Add(p);
            return p;
        }

        public void Dispose()
        {
            foreach (var p in programs.Where(p => !p.HasExited)) Process.Start("pkill", "-P " + p.Id).WaitForExit();
            foreach (var p in new[] { sql, mdr }.Where(p => !p.HasExited)) { p.Kill(); p.WaitForExit(); }
        }

        Process Server(string exe, string args, out string port)
        {
            var p = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", exe)}\" {args}")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            port = p.StandardOutput.ReadLine().Split(':').Last();
            return p;
        }

        /// <summary>Starts a program as its README says, in its own working folder holding its shipped XML files.</summary>
        Process Start(string exe, params string[] files)
        {
            foreach (var f in files) File.Copy(Path.Combine(ProgramRunner.Root, "bin", f), Path.Combine(dir, f), true);
            return Launch("xvfb-run", $"{ProgramRunner.XvfbAuto} mono \"{Path.Combine(ProgramRunner.Root, "bin", exe)}\"");
        }

        (int, string) UninstUtil(string key)
        {
            var p = Launch("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "UninstUtil.exe")}\" {key}");
            Assert.True(p.WaitForExit(60000));
            p.WaitForExit();
            return (p.ExitCode, Log("program.out"));
        }

        static bool WaitFor(Func<bool> done, int ms = 30000)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < ms) Thread.Sleep(200);
            return done();
        }

        string Log(string name) => File.Exists(Path.Combine(dir, name)) ? File.ReadAllText(Path.Combine(dir, name)) : "";

        int Port(string file)
        {
            Assert.True(WaitFor(() => File.Exists(Path.Combine(dir, file)) && File.ReadAllText(Path.Combine(dir, file)).Trim().Length > 0), Log("program.out"));
            return int.Parse(File.ReadAllText(Path.Combine(dir, file)).Trim());
        }

        static IPCBufferReader Send(int port, short id, params string[] strings)
        {
            var sb = new StreamBuffer().AddSalt(Helper.Secret).AddInt16(id);
            foreach (var s in strings) sb.AddUnicodeStr(s);
            return new IPCBufferReader(new IPCClient("127.0.0.1", port).Send(sb));
        }

        static void Stop(Process p, int port, bool exits = true)
        {
            // the handler sets the exit event before it answers: a process that ends first closes the connection unanswered
            byte[] reply = new IPCClient("127.0.0.1", port).Send(new StreamBuffer().AddSalt(Helper.Secret).AddInt16(2301));
            if (reply != null) Assert.Equal(2302, new IPCBufferReader(reply).PopInt16());
            else Assert.True(p.WaitForExit(30000));
            Assert.True(p.WaitForExit(30000) || !exits);
        }

        [Fact]
        public void MdrProcessorRegistersWithTheMdrServiceOverIpcWritesTheSettingsAndStopsOnExit()
        {
            // tb_MDRSettings answers a row, yet registration needs the unlinked state: answer none
            File.WriteAllText(Path.Combine(dir, "data.json"), File.ReadAllText(Path.Combine(dir, "data.json")).Replace("\"FROM tb_MDRSettings\"", "\"FROM tb_MDRSettingsX\""));
            var p = Start("MDRProcessor.NET.exe", "MDRScheduleJobSetting.xml");
            int port = Port("MDRProcessorNETPort.txt");

            var reply = Send(port, 1001, "register", "{\"ServerAddr\":\"http://127.0.0.1:" + mdrPort + "\",\"ServiceToken\":\"tok-1\",\"AutoApprove\":true," +
                "\"Recipients\":{\"SelectedUserAccountList\":\"admin\",\"SelectedContactGroupList\":\"\"}}");

            Assert.Equal(0u, reply.PopUInt32());
            Assert.Contains("POST /mdr_mgr/v1/cert\n", Log("mdr.log"));
            Assert.Contains("\"token\": \"tok-1\"", Log("mdr.log"));
            Assert.Contains("X-TIC-SenderGUID: SENDER-1", Log("mdr.log"));
            Assert.Contains($"INSERT INTO tb_MDRSettings", Log("sql.log"));
            Assert.Contains($"@serverAddr='http://127.0.0.1:{mdrPort}', @autoApproval=1, @users='admin'", Log("sql.log"));
            Assert.Contains("BEGIN CERTIFICATE REQUEST", File.ReadAllText(Path.Combine(dir, "Certificate", "MDR.pem")));
            Assert.Equal(0, Send(port, 2303).PopInt16() - 2304);
            Stop(p, port);
        }

        /// <summary>A register request without a Recipients object registers too, and the settings are written with no recipients.</summary>
        [Fact]
        public void MdrProcessorRegistersARequestWithoutRecipientsAndWritesTheSettings()
        {
            File.WriteAllText(Path.Combine(dir, "data.json"), File.ReadAllText(Path.Combine(dir, "data.json")).Replace("\"FROM tb_MDRSettings\"", "\"FROM tb_MDRSettingsX\""));
            var p = Start("MDRProcessor.NET.exe", "MDRScheduleJobSetting.xml");
            int port = Port("MDRProcessorNETPort.txt");

            var reply = Send(port, 1001, "register", "{\"ServerAddr\":\"http://127.0.0.1:" + mdrPort + "\",\"ServiceToken\":\"tok-1\",\"AutoApprove\":false}");

            Assert.Equal(0u, reply.PopUInt32());
            Assert.Contains($"@serverAddr='http://127.0.0.1:{mdrPort}', @autoApproval=0, @users=''", Log("sql.log"));
            Stop(p, port);
        }

        /// <summary>The scheduled status sync (its job each second here): a managed product not yet registered is sent the
        /// register command; the proxy's reply is read, so the command item is recorded SUCCESS (100) and the product row updated.</summary>
        [Fact]
        public void ScheduledSyncRegistersAManagedProductRecordsSuccessAndUpdatesItsRow()
        {
            File.WriteAllText(Path.Combine(dir, "data.json"), File.ReadAllText(Path.Combine(dir, "data.json")).Replace("[[\"PROD-1\", 1, 1]]", "[[\"PROD-1\", 0, 0]]"));
            File.WriteAllText(Path.Combine(dir, "MDRScheduleJobSetting.xml"),
                File.ReadAllText(Path.Combine(ProgramRunner.Root, "bin", "MDRScheduleJobSetting.xml")).Replace("interval=\"600\"", "interval=\"1\""));
            var p = Start("MDRProcessor.NET.exe", "StringTable.xml");
            int port = Port("MDRProcessorNETPort.txt");

            Assert.True(WaitFor(() => Log("sql.log").Contains("UPDATE tb_CommandItemTracking")), Log("sql.log"));
            Assert.Contains("%22operation%22%3a%22register%22", Log("mdr.log"));
            Assert.Contains("@CIT_Status=100", Log("sql.log"));
            Assert.Contains("UPDATE tb_MDR_ManagedProductList SET Registered=1, Enabled=1", Log("sql.log"));
            Stop(p, port);
        }

        [Fact]
        public void UninstUtilWithTheKeyUnregistersThroughMdrProcessorAndSendsUnregisterToTheManagedProducts()
        {
            var p = Start("MDRProcessor.NET.exe", "MDRScheduleJobSetting.xml");
            int port = Port("MDRProcessorNETPort.txt");

            var (code, output) = UninstUtil("mdr-key");

            Assert.Equal(0, code);
            Assert.Contains("Success to unregister MDR service", output);
            Assert.Contains("DELETE /mdr_mgr/v1/cert\n", Log("mdr.log"));
            Assert.Contains("TRUNCATE TABLE tb_MDRSettings", Log("sql.log"));
            Assert.Contains("ServerID=PROD-1&act=command&commandtype=cmd_mdr_action", Log("mdr.log"));
            Assert.Contains("%22operation%22%3a%22unregister%22", Log("mdr.log"));
            Assert.Contains("UPDATE tb_MDR_ManagedProductList SET Registered=0, Enabled=0", Log("sql.log"));
            Assert.Contains("@GUID='PROD-1'", Log("sql.log"));
            Stop(p, port);
        }

        /// <summary>With the client certificate bypassed (m_MDR_bBypassClientCert 1) no Certificate\MDR.pem is needed:
        /// the unregister still goes to the MDR service.</summary>
        [Fact]
        public void UninstUtilUnregistersWithoutACertificateFileWhereTheClientCertificateIsBypassed()
        {
            File.Delete(Path.Combine(dir, "Certificate", "MDR.pem"));
            var p = Start("MDRProcessor.NET.exe", "MDRScheduleJobSetting.xml");
            int port = Port("MDRProcessorNETPort.txt");

            var (code, output) = UninstUtil("mdr-key");

            Assert.Equal(0, code);
            Assert.Contains("Success to unregister MDR service", output);
            Assert.Contains("DELETE /mdr_mgr/v1/cert\n", Log("mdr.log"));
            Stop(p, port);
        }

        [Fact]
        public void UninstUtilWithAWrongKeyRefuses()
        {
            var (code, output) = UninstUtil("not-the-key");

            Assert.Equal(0, code);
            Assert.Contains("Authentication Fail", output);
            Assert.DoesNotContain("mdr_mgr", Log("mdr.log"));
        }

        /// <summary>Starts TicAgent4MDR (logs sent after 1 s) and connects to the log port it registered, as the console's plug-in does.</summary>
        (Process p, int port, TcpClient c) StartTicAgentAndConnectAPlugIn()
        {
            File.WriteAllText(Path.Combine(dir, "TIC_agent_MDR.xml"),
                "<luwak_agent_config><agent_setting><log_send_force_sec>1</log_send_force_sec></agent_setting></luwak_agent_config>");
            var p = Start("TicAgent4MDR.exe", "TICPlugInConfigForMDR.xml");
            int port = Port("TicAgent4MDRPort.txt");
            Assert.True(WaitFor(() => Log("sql.log").Contains("'ID_TIC_AGENT_FOR_MDR_LOG'")));
            int logPort = int.Parse(System.Text.RegularExpressions.Regex.Match(Log("sql.log"), @"'ID_TIC_AGENT_FOR_MDR_LOG', @p2=0, @p3='[^']*', @p4=(\d+)").Groups[1].Value);

            TcpClient c = null;
            Assert.True(WaitFor(() => { try { c = c ?? new TcpClient("127.0.0.1", logPort); return true; } catch (SocketException) { return false; } }));
            return (p, port, c);
        }

        [Fact]
        public void TicAgentForwardsALogItReceivesToTheMdrServiceAndAnswersIpc()
        {
            var (p, port, c) = StartTicAgentAndConnectAPlugIn();
            using (c)
            {
                c.ReceiveTimeout = 20000;
                byte[] body = Encoding.UTF8.GetBytes("{\"event\":\"virus found\"}");
                byte[] head = Enumerable.Reverse(BitConverter.GetBytes(7)).Concat(Enumerable.Reverse(BitConverter.GetBytes(body.Length))).ToArray();
                c.GetStream().Write(head.Concat(body).ToArray(), 0, 8 + body.Length);
                Assert.Equal(0, new BinaryReader(c.GetStream()).ReadInt32());
            }

            Assert.True(WaitFor(() => Log("mdr.log").Contains("POST /tmcm\n")), Log("mdr.log"));
            Assert.Contains("POST /guid/validate\n", Log("mdr.log"));
            Assert.Contains("{\"log_type\":7,\"log\":\"{\\\"event\\\":\\\"virus found\\\"}\"}", Log("mdr.log"));
            var reply = Send(port, 1001, "bad-key", "check_service_status", "");
            Assert.Equal(99u, reply.PopUInt32());
            Stop(p, port);
        }

        [Fact]
        public void TicAgentStillStopsAfterThePlugInClosedInTheMiddleOfALog()
        {
            var (p, port, c) = StartTicAgentAndConnectAPlugIn();
            using (c)
            {
                // a header for 100 bytes, then only 10 of them before the plug-in goes away
                byte[] head = Enumerable.Reverse(BitConverter.GetBytes(7)).Concat(Enumerable.Reverse(BitConverter.GetBytes(100))).ToArray();
                c.GetStream().Write(head.Concat(new byte[10]).ToArray(), 0, 18);
            }
            Thread.Sleep(3000);
            Stop(p, port);
        }

        [Fact]
        public void TicAgentCollectsItsEnabledDbLogsAndUploadsThemToTheMdrService()
        {
            File.WriteAllText(Path.Combine(dir, "data.json"), File.ReadAllText(Path.Combine(dir, "data.json")).Replace(@"""statements"": {",
                @"""statements"": { ""FROM v_Inventory"": { ""results"": [ { ""columns"": [""EntityID nvarchar(36)"", ""HostName nvarchar(64)""], ""rows"": [[""E-1"", ""pc-one""]] } ] },"));
            File.WriteAllText(Path.Combine(dir, "TIC_agent_MDR.xml"), "<luwak_agent_config><agent_setting><db_check_interval_sec>1</db_check_interval_sec>" +
                "<db_sender_interval_sec>1</db_sender_interval_sec></agent_setting><db_logs>" +
                "<db_log_item name='inventory' overwrite='true' period_mins='60' enable='true'><sql>SELECT EntityID, HostName FROM v_Inventory</sql></db_log_item>" +
                "<db_log_item name='off' overwrite='true' period_mins='60' enable='false'><sql>SELECT 2 FROM tb_Off</sql></db_log_item></db_logs></luwak_agent_config>");
            var p = Start("TicAgent4MDR.exe", "TICPlugInConfigForMDR.xml");
            int port = Port("TicAgent4MDRPort.txt");
            Assert.True(WaitFor(() => Log("mdr.log").Contains("filename=\"inventory.dat\"")), Log("mdr.log"));
            Assert.Contains("[{\"EntityID\":\"E-1\",\"HostName\":\"pc-one\"}]", Log("mdr.log"));
            Assert.DoesNotContain("tb_Off", Log("sql.log"));
            Assert.True(WaitFor(() => !Directory.GetFiles(Path.Combine(dir, "TicAgentForMDR", "StaticData"), "*.dat", SearchOption.AllDirectories).Any()));
            Stop(p, port);
        }
    }
}
