using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>037's IPC: an IPCServer and an IPCClient on 127.0.0.1; IPCProcessInfo in tb_ProcessInfo.</summary>
    [Collection("ProductRegistry")]
    public class IpcTests
    {

        [Fact]
        public void ServerHandlerAndClientExchangeAMessageAndTheInternalKeyIsChecked()
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\DALVADEX", "InternalIPCKey", "key-1");
            int port = ProgramRunner.FreePort();
            using (var server = new IPCServer(port))
            {
                server.IPCResponseHandler += (IPCBufferReader request, ref StreamBuffer response) =>
                {
                    // the header holds the length prefix and the whole salt: the body opens with the message id
                    var r = request;
                    short id = r.PopInt16();
                    bool ok = r.PopAndCheckInternalIPCKey();
                    response.AddInt16((short)(id + 1)).AddUInt32(ok ? 0u : 99u).AddUnicodeStr(ok ? r.PopUnicodeStrFromAsciiStr() : "refused");
                };
                Func<string, IPCBufferReader> send = key => new IPCBufferReader(new IPCClient("127.0.0.1", port).Send(
                    new StreamBuffer().AddSalt(Helper.Secret).AddInt16(0x700).AddUnicodeStr(key).AddAnsiStr("hello")));

                var reply = send("key-1");
                Assert.Equal(0x701, reply.PopInt16());
                Assert.Equal(0u, reply.PopUInt32());
                Assert.Equal("hello", reply.PopUnicodeStr());

                reply = send("Key-1");
                Assert.Equal(0x701, reply.PopInt16());
                Assert.Equal(99u, reply.PopUInt32());
                Assert.Equal("refused", reply.PopUnicodeStr());
            }
        }

        [Fact]
        public void ServerAnswersAMessageWhoseBodyArrivesInTwoParts()
        {
            int port = ProgramRunner.FreePort();
            using (var server = new IPCServer(port))
            {
                server.IPCResponseHandler += (IPCBufferReader request, ref StreamBuffer response) =>
                    response.AddInt16((short)(request.PopInt16() + 1)).AddUnicodeStr(request.PopUnicodeStr());
                byte[] packet = new StreamBuffer().AddSalt(Helper.Secret).AddInt16(0x700).AddUnicodeStr("hello").MemStream.ToArray();
                using (var client = new TcpClient("127.0.0.1", port))
                {
                    // the header and the first body bytes, then the rest of the body a moment later
                    int first = IPCMessageHeader.HeaderLength + 3;
                    client.Client.Send(packet, 0, first, SocketFlags.None);
                    System.Threading.Thread.Sleep(300);
                    client.Client.Send(packet, first, packet.Length - first, SocketFlags.None);
                    var reply = new MemoryStream();
                    client.GetStream().CopyTo(reply);
                    var r = new IPCBufferReader(reply.ToArray());
                    Assert.Equal(0x701, r.PopInt16());
                    Assert.Equal("hello", r.PopUnicodeStr());
                }
            }
        }

        [Fact]
        public void ProcessInfoRegistersItsFreePortInTbProcessInfo()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ipc-" + Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(dir, "data.json"), @"{ ""statements"": {
                ""SELECT PI_Name"": { ""results"": [ { ""table"": ""tb_ProcessInfo"", ""keys"": [""PI_Name""],
                    ""columns"": [""PI_Name nvarchar(64)"", ""PI_State int"", ""PI_FileName nvarchar(260)"", ""PI_ListenPort int"", ""PI_HostName nvarchar(64)""],
                    ""rows"": [[""ID_CMD_PROCESSOR_NET"", 0, ""CmdProcessor.NET.exe"", 20500, ""h""]] } ] },
                ""INSERT INTO [tb_ProcessInfo]"": { ""rows_affected"": 1 }, ""UPDATE [tb_ProcessInfo]"": { ""rows_affected"": 1 } } }");
            File.WriteAllText(Path.Combine(dir, "DataSource.xml"),
                $"<DataSource><Source ID=\"sa\" Password=\"{new EncryptDecrypt().NewEncryptStr("x")}\"/></DataSource>");
            using (var server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    const string Tvcs = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";
                    Registry.SetValue(Tvcs, "HomeDirectory", dir);
                    Registry.SetValue(Tvcs, "SQLServer", "127.0.0.1," + server.StandardOutput.ReadLine().Split(':')[1]);
                    Registry.SetValue(Tvcs, "DBName", "db_ControlManager");
                    Registry.SetValue(Tvcs, "SQLWinAccount", "0");
                    int basePort = ProgramRunner.FreePort();
                    var busy = new TcpListener(IPAddress.Loopback, basePort);
                    busy.Start();

                    // tb_ProcessInfo is cached once a process: an earlier test in this run may have loaded another database's.
                    var conn = new AlmeZo.CALLEDOR.Utilities.Configuration.SystemConnectionStrings("/WebApp/Login.aspx", "db_CMConnectionString");
                    AlmeZo.CALLEDOR.Utilities.DB.ProcessInfoTable.GetProcessInfoTable(conn).Reload(conn);
                    var info = new IPCProcessInfo();
                    Assert.True(info.IsExistedInDB(IPCProcessInfo.PROCESS_NET_CMD_PROCESSOR));
                    Assert.True(info.CreatebyFindingValidPort(IPCProcessInfo.PROCESS_NET_LOG_PROCESSPR, basePort));
                    busy.Stop();
                    Assert.True(info.GetListenPort(out int port));
                    Assert.True(port > basePort);
                    Assert.True(info.Create(IPCProcessInfo.PROCESS_NET_CMD_PROCESSOR, "h2", 20600));

                    var log = File.ReadAllText(Path.Combine(dir, "log.txt"));
                    Assert.Matches($"INSERT INTO \\[tb_ProcessInfo\\].*@p1='{IPCProcessInfo.PROCESS_NET_LOG_PROCESSPR}', @p2=0, @p3='[^']+\\.exe', @p4={port}, @p5='{Dns.GetHostName()}'", log);
                    Assert.Matches("UPDATE \\[tb_ProcessInfo\\] SET .*@p2=20600, @p3='h2'.*@p5='ID_CMD_PROCESSOR_NET'", log);
                }
                finally { server.Kill(); }
            }
        }
    }
}
