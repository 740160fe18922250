using System;
using System.Diagnostics;
using System.IO;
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
        public void NonAdministratorIsRefused()
        {
            int errorCode = 0;
            Run("", (php, url) => Assert.False(php.Connect("clerk", "pw", url, "Ent", 15, null, ref errorCode)));
            Assert.Equal(2, errorCode);
        }
    }
}
