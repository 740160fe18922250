using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>The web app with the database answers the Core command pipeline (issue 12) asks for.</summary>
    public class CoreApiFixture : WebAppHost, IDisposable
    {
        const string User = @"""FROM v_UserInfo"": { ""results"": [ { ""columns"": [""UserGuid nvarchar(36)"", ""UserName nvarchar(64)"", ""RoleDisplayName nvarchar(64)"",
            ""DomainName nvarchar(64)"", ""FullName nvarchar(64)"", ""MailAddress nvarchar(64)"", ""PhoneNumber nvarchar(64)"", ""MobilePhoneNumber nvarchar(64)"",
            ""CreateTime datetime"", ""LastLoginTime datetime"", ""IsActivate int"", ""CreatorGuid nvarchar(36)"", ""CMGuid nvarchar(36)"", ""Category int"",
            ""CategoryDisplayName nvarchar(64)"", ""ObjectGuid nvarchar(36)"", ""BaseDN nvarchar(64)""],
            ""rows"": [[""11111111-1111-1111-1111-111111111111"", ""root"", ""Administrator"", """", ""Root"", """", """", """", null, null, 1, """", """", 1, """", """", """"]] } ] }";

        /// <summary>The managed server (stubs/CloudServer): answers by API path, logs what it got.</summary>
        public static readonly string Managed = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "managed-" + Path.GetRandomFileName())).FullName;
        static Process managed;

        static string StartManagedServer()
        {
            File.WriteAllText(Path.Combine(Managed, "answers.json"), @"{
                ""POST /officescan_iesconsole/V1/Task/ShowAgentList"": { ""body"": { ""Code"": 0, ""Message"": ""OK"", ""Data"": { ""hasMore"": false, ""totalCount"": 1,
                    ""content"": [ { ""content"": { ""agentEntity"": [ { ""agentGuid"": ""a-1"", ""serverGuid"": ""S-1"", ""hostName"": ""pc-1"" } ] } } ] } } } }");
            managed = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "CloudServer.exe")}\" 0 answers.json managed.log")
                { WorkingDirectory = Managed, UseShellExecute = false, RedirectStandardOutput = true });
            return managed.StandardOutput.ReadLine().Split(':')[1];
        }

        public static string ManagedLog => File.Exists(Path.Combine(Managed, "managed.log")) ? File.ReadAllText(Path.Combine(Managed, "managed.log")) : "";

        public CoreApiFixture() : base(@"{ ""procedures"": {
            ""dbo.sp_TMCMSDK_QueryUserByGuid"": { ""results"": [ { ""columns"": [""UserName nvarchar(50)"", ""FullName nvarchar(50)"", ""MailAddress varchar(50)"", ""PhoneNumber varchar(9)"",
                ""MobilePhoneNumber varchar(9)"", ""DomainName varchar(9)"", ""ADObjectGuid varchar(9)"", ""Category int"", ""IsReadOnly bit""], ""rows"": [[""root"", ""Root"", """", null, null, null, null, 0, false]] },
                { ""columns"": [""RoleName varchar(50)""], ""rows"": [[""_SuperUsers""]] } ] },
            ""dbo.sp_TMCMSDK_QueryServerGuidListByProductType"": { ""results"": [ { ""columns"": [""ServerID varchar(36)""], ""rows"": [[""S-1""]] } ] },
            ""dbo.sp_TMCMSDK_QueryServerInfoByGuidList"": { ""results"": [ { ""columns"": [""ServerID varchar(36)"", ""DisplayName nvarchar(50)"", ""ProductID varchar(8)"",
                ""Protocol varchar(8)"", ""Host varchar(50)"", ""Port varchar(8)"", ""SSOInfo int"", ""SSOCookie varchar(50)""],
                ""rows"": [[""S-1"", ""Apex One"", ""15"", ""http"", ""127.0.0.1"", """ + StartManagedServer() + @""", 1, ""{}""]] } ] } },
            ""statements"": { " + User + @" } }") { }

        public new void Dispose()
        {
            base.Dispose();
            managed.Kill();
            Directory.Delete(Managed, true);
        }
    }

    /// <summary>One Web API POST in, one JSON response out, through CoreApi.ashx (RequestHandler.ApiEntry).</summary>
    public class CoreApiTests : IClassFixture<CoreApiFixture>
    {
        readonly CoreApiFixture web;
        public CoreApiTests(CoreApiFixture web) { this.web = web; }

        JObject Post(string json, string method = "POST")
        {
            var (status, body) = web.Send(method, "/CoreApi.ashx", json, session: true);
            Assert.True(status == 200, status + " " + body);
            return JObject.Parse(body);
        }

        [Fact]
        public void Probe()
        {
            Assert.True(false, Post(@"{ ""Url"": ""V1/Task/ShowAgentList"", ""TaskType"": 4, ""Payload"": { ""serverGuid"": [], ""pagination"": { ""offset"": 0, ""limit"": 10 } } }", "PUT") + "\n" + CoreApiFixture.ManagedLog + "\n" + web.SqlLog + File.ReadAllText(Path.Combine(web.App, "App_Data", "WebApp.log")));
        }

        [Fact]
        public void AnEmptyBodyIsAnInvalidParameter()
        {
            var r = Post("");
            Assert.Equal((0, 400, -100002), ((int)r["Meta"]["result"], (int)r["Data"]["ResponseCode"], (int)r["Data"]["Code"]));
            Assert.Equal("Payload cannot be empty (content length of the request is 0)", (string)r["Data"]["Message"]);
        }
    }
}
