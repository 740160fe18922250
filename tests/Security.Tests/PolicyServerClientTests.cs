using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Security.Tests
{
    /// <summary>PhpInterface (067) against the policy server stand-in (stubs/PolicyServer).</summary>
    public class PolicyServerClientTests
    {
        const string Answers = @"{
  ""POST /VELNENORService/token"": { ""Value"": { ""EnterpriseIndex"": 1, ""Token"": ""tok-1"" } },
  ""GET /VELNENORService/user/admin?action=getdata"": { ""Value"": [ { ""UserID"": ""admin"", ""UserType"": 1 } ] },
  ""GET /VELNENORService/user/clerk?action=getdata"": { ""Value"": [ { ""UserID"": ""clerk"", ""UserType"": 0 } ] },
  ""GET /VELNENORService/user"": { ""Value"": [ { ""UserID"": ""admin"", ""UserIndex"": 7, ""GroupNameArray"": [""Sales""] } ] } COMM }";

        static string Run(string comm, Action<PhpInterface.PhpInterface, string> job)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "policy-" + Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(dir, "answers.json"), Answers.Replace("COMM", comm));
            using (var server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "PolicyServer.exe")}\" 0 answers.json log.txt")
                   { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try { job(new PhpInterface.PhpInterface(), "http://127.0.0.1:" + server.StandardOutput.ReadLine().Split(':')[1]); }
                finally { server.Kill(); }
            }
            return File.ReadAllText(Path.Combine(dir, "log.txt"));
        }

        [Fact]
        public void ConnectExchangesKeyGetsTokenAndListsUsers()
        {
            int errorCode = 0;
            var log = Run("", (php, url) =>
            {
                Assert.True(php.Connect("admin", "pw", url, "Ent", 15, null, ref errorCode));
                var users = php.ListEnterpriseUsers();
                Assert.Equal(7, Assert.Single(users).UserIndex);
                Assert.Equal("Sales", users[0].GroupNameArray[0]);
            });
            Assert.Equal(0, errorCode);
            Assert.Contains("\"Username\":\"admin\"", log);  // the token request arrived decrypted
            Assert.Contains("\"Passcode\":\"pw\"", log);
            Assert.Contains("GET /VELNENORService/user token=tok-1", log);
        }

        [Fact]
        public void RefusedKeyExchangeFailsConnectBeforeLogin()
        {
            int errorCode = 0;
            var log = Run(@", ""POST /VELNENORService/comm"": { ""Result"": 1, ""Value"": ""refused"" }",
                (php, url) => Assert.False(php.Connect("admin", "pw", url, "Ent", 15, null, ref errorCode)));
            Assert.Equal(1, errorCode);
            Assert.DoesNotContain("/token", log);
        }

        [Fact]
        public void AddingUsersThatAllSucceedReportsSuccess()
        {
            int errorCode = 0;
            var log = Run(@", ""POST /VELNENORService/user?action=create&importadusers=true"": { ""Value"": [ { ""UserID"": ""amy"", ""ResponseCode"": 0 } ] }",
                (php, url) =>
                {
                    Assert.True(php.Connect("admin", "pw", url, "Ent", 15, null, ref errorCode));
                    Assert.True(php.AddMultiNewUsers(new[] { "amy" }, new[] { "Amy" }, new[] { "Lee" }, new[] { "7" }, new[] { "amy@example.com" },
                        new[] { false }, new[] { "User" }, new[] { false }, new[] { "NoPassword" }, new[] { false }, new string[] { null }));
                    Assert.Equal("{\"ok\":\"1\",\"data\":[]}", php.userResult);
                });
            Assert.Contains("\"UserID\":\"amy\"", log);
        }

        [Fact]
        public void ReportDataIsReadOnlyAsADataSet()
        {
            var set = new System.Data.DataSet();
            var table = set.Tables.Add("T");
            foreach (var column in new[] { "ExecutionDateTime", "DeviceName", "FailureCount", "LastFailDate" }) table.Columns.Add(column);
            table.Rows.Add("", "pc1", "3", "");
            Func<object, string> bytes = o => { var ms = new MemoryStream(); new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(ms, o); return Convert.ToBase64String(ms.ToArray()); };
            int errorCode = 0;
            Run($@", ""GET /VELNENORService/report/1/data?offset=0&size=65536"": {{ ""Value"": {{ ""Data"": ""{bytes(set)}"" }} }},
  ""GET /VELNENORService/report/2/data?offset=0&size=65536"": {{ ""Value"": {{ ""Data"": ""{bytes(table)}"" }} }}", (php, url) =>
            {
                Assert.True(php.Connect("admin", "pw", url, "Ent", 15, null, ref errorCode));
                Assert.True(php.GetReportDetailView(101, 1, 10));
                Assert.Contains("\"device_name\":\"pc1\",\"attempts\":3", php.userResult);
                Assert.Throws<System.Runtime.Serialization.SerializationException>(() => php.GetReportDetailView(101, 2, 10));
            });
        }

        [Fact]
        public void NonAdministratorIsRefused()
        {
            int errorCode = 0;
            Run("", (php, url) => Assert.False(php.Connect("clerk", "pw", url, "Ent", 15, null, ref errorCode)));
            Assert.Equal(2, errorCode);
        }

        [Fact]
        public void RequestsGoThroughSocks5ProxyWithItsUser()
        {
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            string user = null;
            Task.Run(() =>
            {
                while (true)
                {
                    var c = proxy.AcceptTcpClient().GetStream();
                    Func<int, byte[]> read = n => { var b = new byte[n]; for (int g = 0; g < n;) g += c.Read(b, g, n - g); return b; };
                    read(read(2)[1]);
                    c.Write(new byte[] { 5, 2 }, 0, 2);
                    read(1);
                    user = System.Text.Encoding.ASCII.GetString(read(read(1)[0])) + ":" + System.Text.Encoding.ASCII.GetString(read(read(1)[0]));
                    c.Write(new byte[] { 1, 0 }, 0, 2);
                    var req = read(10);
                    var target = new TcpClient("127.0.0.1", req[8] << 8 | req[9]).GetStream();
                    c.Write(new byte[] { 5, 0, 0, 1, 127, 0, 0, 1, 0, 0 }, 0, 10);
                    Task.Run(() => target.CopyTo(c));
                    Task.Run(() => c.CopyTo(target));
                }
            });
            var info = new[] { "1", "127.0.0.1", ((IPEndPoint)proxy.LocalEndpoint).Port.ToString(), "1", "pu", "pp", "socks5" };
            int errorCode = 0;
            var log = Run("", (php, url) =>
            {
                Assert.True(php.Connect(new[] { url, "admin", "pw", "Ent" }, info, ref errorCode));
                Assert.True(php.GetEnterpriseUsers());
                Assert.Contains("\\\"UserIndex\\\":7", php.userResult);
            });
            proxy.Stop();
            Assert.Equal("pu:pp", user);
            Assert.Contains("GET /VELNENORService/user token=tok-1", log);
        }
    
        [Fact]
        public void TraceLineGoesToTheLogPipe()
        {
            using (var pipe = new NamedPipeServerStream("TMPSLOG_NamedPipe", PipeDirection.In))
            {
                var got = Task.Run(() => { pipe.WaitForConnection(); var ms = new MemoryStream(); pipe.CopyTo(ms); return ms.ToArray(); });
                CydaNia.MATrace.WriteLine("PolicyTest", CydaNia.MATrace.LogLevel.Customer, "hello", TraceEventType.Warning, 7);
                Assert.True(got.Wait(5000));
                var fields = System.Text.Encoding.Unicode.GetString(got.Result).Split('\t');
                Assert.Equal("LOG_WRITE", fields[0]);
                Assert.Equal(Process.GetCurrentProcess().Id.ToString(), fields[2]);
                Assert.EndsWith("[PolicyTest] hello", fields[7]);
            }
        }
    }
}
