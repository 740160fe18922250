using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>The web app with the database answers the Core command pipeline (issue 12) asks for.</summary>
    public class CoreApiFixture : WebAppHost
    {
        const string User = @"""FROM v_UserInfo"": { ""results"": [ { ""columns"": [""UserGuid nvarchar(36)"", ""UserName nvarchar(64)"", ""RoleDisplayName nvarchar(64)"",
            ""DomainName nvarchar(64)"", ""FullName nvarchar(64)"", ""MailAddress nvarchar(64)"", ""PhoneNumber nvarchar(64)"", ""MobilePhoneNumber nvarchar(64)"",
            ""CreateTime datetime"", ""LastLoginTime datetime"", ""IsActivate int"", ""CreatorGuid nvarchar(36)"", ""CMGuid nvarchar(36)"", ""Category int"",
            ""CategoryDisplayName nvarchar(64)"", ""ObjectGuid nvarchar(36)"", ""BaseDN nvarchar(64)""],
            ""rows"": [[""11111111-1111-1111-1111-111111111111"", ""root"", ""Administrator"", """", ""Root"", """", """", """", null, null, 1, """", """", 1, """", """", """"]] } ] }";

        public CoreApiFixture() : base(@"{ ""procedures"": { }, ""statements"": { " + User + @" } }") { }
    }

    /// <summary>One Web API POST in, one JSON response out, through CoreApi.ashx (RequestHandler.ApiEntry).</summary>
    public class CoreApiTests : IClassFixture<CoreApiFixture>
    {
        readonly CoreApiFixture web;
        public CoreApiTests(CoreApiFixture web) { this.web = web; }

        JObject Post(string json)
        {
            var (status, body) = web.Send("POST", "/CoreApi.ashx", json, session: true);
            Assert.True(status == 200, status + " " + body);
            return JObject.Parse(body);
        }

        [Fact]
        public void Probe()
        {
            Assert.True(false, Post(@"{ ""Url"": ""V1/Task/ShowPermissionCtrl"", ""TaskType"": 1, ""Payload"": {} }") + "\n" + web.SqlLog);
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
