using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>The database answers of the web app's controllers (stubs/SqlServer data file).</summary>
    public class WebApiFixture : WebAppHost, IDisposable
    {
        const string User = @"""FROM v_UserInfo"": { ""results"": [ { ""columns"": [""UserGuid nvarchar(36)"", ""UserName nvarchar(64)"", ""RoleDisplayName nvarchar(64)"",
            ""DomainName nvarchar(64)"", ""FullName nvarchar(64)"", ""MailAddress nvarchar(64)"", ""PhoneNumber nvarchar(64)"", ""MobilePhoneNumber nvarchar(64)"",
            ""CreateTime datetime"", ""LastLoginTime datetime"", ""IsActivate int"", ""CreatorGuid nvarchar(36)"", ""CMGuid nvarchar(36)"", ""Category int"",
            ""CategoryDisplayName nvarchar(64)"", ""ObjectGuid nvarchar(36)"", ""BaseDN nvarchar(64)""],
            ""rows"": [[""11111111-1111-1111-1111-111111111111"", ""root"", ""Administrator"", """", ""Root"", """", """", """", null, null, 1, """", """", 1, """", """", """"]] } ] }";

        /// <summary>The EPAS stand-in (stubs/EpasServer) on HTTPS with a certificate that the web app's Mono trusts.</summary>
        public static readonly string Epas = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "epas-" + Path.GetRandomFileName())).FullName;
        static System.Diagnostics.Process feed;

        static string StartEpas()
        {
            Func<string, string> run = a => { var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("openssl", a)
                { WorkingDirectory = Epas, UseShellExecute = false, RedirectStandardOutput = true }); string o = p.StandardOutput.ReadToEnd(); p.WaitForExit(); return o.Trim(); };
            run("req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1");
            var trust = Directory.CreateDirectory(Path.Combine(Epas, ".config/.mono/new-certs/Trust")).FullName;
            File.Copy(Path.Combine(Epas, "cert.pem"), Path.Combine(trust, run("x509 -in cert.pem -noout -subject_hash") + ".0"));
            File.WriteAllText(Path.Combine(Epas, "feed.json"), @"{ ""NewsAnnounceContentVersion"": 6, ""NewsContentVersion"": 8, ""News"": [ { ""Type"": 1, ""Content"": ""Upgrade tonight"" },
                { ""Type"": 2, ""Title"": ""F2"", ""Content"": ""{\""Title\"":\""F2\""}"" }, { ""Type"": 4, ""Content"": ""2026-12-01"" } ] }");
            feed = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("python3",
                $"\"{Path.Combine(ProgramRunner.Root, "stubs", "EpasServer", "epas_server.py")}\" cert.pem key.pem feed.json epas.log")
                { WorkingDirectory = Epas, UseShellExecute = false, RedirectStandardOutput = true });
            return $@"<P Name=""m_EPASRESTfulFQDN"" Value=""127.0.0.1:{feed.StandardOutput.ReadLine()}""/><P Name=""m_EPASRESTfulDocumentID"" Value=""doc-1""/>
                <P Name=""m_EPASRESTfulExpCrontab"" Value=""*/10 * * * *""/>";
        }

        public new void Dispose()
        {
            base.Dispose();
            feed.Kill();
            Directory.Delete(Epas, true);
        }

        public WebApiFixture() : base(@"{ ""procedures"": {
            ""dbo.sp_UDSO_AddUserDefinedSO"": { ""return"": 0 },
            ""dbo.sp_Inventory_QueryUsableTagByUser"": { ""results"": [ { ""columns"": [""GUID nvarchar(36)"", ""NAME nvarchar(64)""], ""rows"": [[""t1"", ""Zeta""], [""t2"", """"]] } ] },
            ""dbo.sp_Inventory_QueryUsableAdvSearchByUser"": { ""results"": [ { ""columns"": [""GUID nvarchar(36)"", ""NAME nvarchar(64)""], ""rows"": [[""a1"", ""Alpha""], [""a2"", ""Dyn""]] } ] },
            ""dbo.sp_Notices_SaveNewsContent"": { },
            ""dbo.sp_Inventory_QueryFilterNoneSourceType"": { ""results"": [ { ""columns"": [""FilterID nvarchar(36)"", ""IsNoneSourceType bit""], ""rows"": [[""a1"", false], [""a2"", true]] } ] },
            ""dbo.sp_Notices_QueryNewsContent"": { ""results"": [ { ""columns"": [""ID bigint"", ""Type int"", ""Version bigint"", ""Content nvarchar(max)"", ""IsRead bit""],
                ""rows"": [[1, 1, 5, ""Maintenance tonight"", false], [2, 2, 7, ""{\""Title\"":\""New feature\""}"", true]] } ] },
            ""sp_InsertAuditUserEvent"": { ""return"": 1 },
            ""sp_QueryMenuPermission"": { ""results"": [ { ""columns"": [""int""], ""rows"": [[255]] } ] },
            ""dbo.sp_TMCMSDK_QueryModuleSettings"": { ""results"": [ { ""columns"": [""ApexOneHaveiACLicense bit"", ""ApexOneHaveiVPLicense bit"", ""ApexOneHaveiESLicense bit"",
                ""ApexOneMacHaveiESLicense bit"", ""IsEnableSampleSubmission bit"", ""HaveSaaSApexOneServer bit""], ""rows"": [[true, false, true, false, true, false]] } ] } },
          ""statements"": { " + User + @",
            ""FROM tb_XWSConsumer"": { ""results"": [ { ""columns"": [""AppName nvarchar(64)"", ""APIKey nvarchar(64)"", ""IsEnable bit""], ""rows"": [[""SIEM"", ""key-1"", true]] } ] } } }", StartEpas(), Epas)
        {
        }
    }

    /// <summary>Each controller of the web app called over HTTP through nginx and fastcgi-mono-server4.</summary>
    public class WebApiTests : IClassFixture<WebApiFixture>
    {
        readonly WebApiFixture web;

        public WebApiTests(WebApiFixture web)
        {
            this.web = web;
        }

        static string Jwt(string key, object payload)
        {
            Func<byte[], string> b64 = b => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            string head = b64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + b64(Encoding.UTF8.GetBytes(JObject.FromObject(payload).ToString()));
            using (var h = new System.Security.Cryptography.HMACSHA256(Encoding.UTF8.GetBytes(key)))
                return head + "." + b64(h.ComputeHash(Encoding.ASCII.GetBytes(head)));
        }

        [Fact]
        public void ModuleStatus_WithSession_ReturnsTheLicensedModulesFromTheDatabase()
        {
            var (status, body) = web.Send("GET", "/api/policy/modulestatus", null, session: true);
            Assert.Equal(200, status);
            var r = JObject.Parse(body);
            Assert.Equal(1, (int)r["Meta"]["Result"]);
            Assert.Equal("root", (string)r["CtrlObject"]["UserName"]);
            Assert.True((bool)r["Data"]["ServerStatus"]["ApexOne"]["HaveiACLicense"]);
            Assert.False((bool)r["Data"]["ServerStatus"]["ApexOne"]["HaveiVPLicense"]);
            Assert.True((bool)r["Data"]["IsEnableSampleSubmission"]);
            Assert.Contains("sp_QueryMenuPermission @accguid='11111111-1111-1111-1111-111111111111', @menuid='1010'", web.SqlLog);
        }

        [Fact]
        public void NoSession_IsRefusedByTheAuthorizationFilter_ForgedSessionBy401()
        {
            var (status, body) = web.Send("GET", "/api/policy/modulestatus", null);
            Assert.Equal(403, status);
            Assert.Equal(301, (int)JObject.Parse(body)["Response"]["Meta"]["ErrorCode"]);   // RESTFUL_ERROR_USER_NOT_AUTHENTICATED
            (status, body) = web.Send("GET", "/api/policy/modulestatus", null, cookie: "CALLEDORWebApiSession=forged");
            Assert.Equal(401, status);
            Assert.Equal(301, (int)JObject.Parse(body)["Meta"]["ErrorCode"]);
        }

        [Fact]
        public void BearerToken_Malformed_WrongKey_Expired_GiveTheir401Codes()
        {
            Assert.Equal((401, 201), Code(web.Send("GET", "/api/policy/modulestatus", null, bearer: "not-a-jwt")));     // Bad_Token
            Assert.Equal((401, 201), Code(web.Send("GET", "/api/policy/modulestatus", null, bearer: Jwt("other", new { appid = "A1" }))));
            Assert.Equal((401, 205), Code(web.Send("GET", "/api/policy/modulestatus", null,                            // Expired_Token
                bearer: Jwt("key-1", new { appid = "A1", exp = DateTimeOffset.UtcNow.AddMinutes(-1).ToUnixTimeSeconds() }))));
        }

        [Fact]
        public void SuspiciousObjects_AddUserDefinedSO_StoresTheLegacyFormat_RefusesABadSha1()
        {
            var (status, body) = web.Send("PUT", "/api/SuspiciousObjects/UserDefinedSO/", "{\"param\":{\"type\":\"url\",\"content\":\"http://bad.example/x\",\"notes\":\"n1\",\"scan_action\":\"block\"}}", session: true);
            Assert.Equal(200, status);
            Assert.Equal(1, (int)JObject.Parse(body)["Meta"]["Result"]);
            Assert.Contains("dbo.sp_UDSO_AddUserDefinedSO @UserGuid='11111111-1111-1111-1111-111111111111', @Type=1, @Content='http://bad.example/x', @Notes='n1', @ScanAction=4", web.SqlLog);
            (status, body) = web.Send("PUT", "/api/v1/SuspiciousObjects/UserDefinedSO/", "{\"param\":{\"type\":\"file_sha1\",\"content\":\"123\",\"scan_action\":\"quarantine\"}}", session: true);
            Assert.Equal((200, 0, 501), (status, (int)JObject.Parse(body)["Meta"]["Result"], (int)JObject.Parse(body)["Meta"]["ErrorCode"]));   // MSG_RET_USERID_ERROR
            (status, body) = web.Send("PUT", "/api/v1/SuspiciousObjects/UserDefinedSO/", "{\"param\":{\"type\":\"url\",\"content\":\"http://bad.example/y\",\"scan_action\":null}}", session: true);
            Assert.Equal((200, 0, 501), (status, (int)JObject.Parse(body)["Meta"]["Result"], (int)JObject.Parse(body)["Meta"]["ErrorCode"]));   // a null scan_action
        }

        [Fact]
        public void EndpointGrouping_GetMemberList_TagsAndSearchesOfTheUser_SortedWithoutDynamicFilters()
        {
            var (status, body) = web.Send("GET", "/api/inventoryview/endpointgrouping/getmemberlist", null, session: true);
            Assert.Equal(200, status);
            var list = (JArray)JObject.Parse(body)["Data"]["GroupingMemberList"];
            Assert.Equal("a1 Alpha 1|Important Important 2|t1 Zeta 0", string.Join("|", list.Select(m => $"{m["ID"]} {m["DisplayName"]} {m["Type"]}")));
            Assert.Contains("dbo.sp_Inventory_QueryFilterNoneSourceType @FilterIDList='a1,a2'", web.SqlLog);
        }

        [Fact]
        public void Notices_GetNews_MergesTheEpasFeedIntoTheDatabase_SetAsRead_ForTheGivenUser()
        {
            var (status, body) = web.Send("GET", "/api/notices/News", null, session: true);
            Assert.StartsWith("/sets/doc-1/upgrades Bearer ey", File.ReadAllText(Path.Combine(WebApiFixture.Epas, "epas.log")));
            Assert.Contains("dbo.sp_Notices_SaveNewsContent @News='[{\"Type\":1,\"Version\":6,\"Content\":\"Upgrade tonight\"},{\"Type\":2,\"Version\":8,", web.SqlLog);
            Assert.Contains("{\"Type\":4,\"Version\":8,\"Content\":\"2026-12-01\"}]', @DeleteIDs='1,2'", web.SqlLog);
            Assert.Equal(200, status);
            var data = JObject.Parse(body)["Data"];
            Assert.Equal((5L, 7L), ((long)data["NewsAnnounceContentVersion"], (long)data["NewsContentVersion"]));
            Assert.Equal("|New feature", string.Join("|", data["News"].Select(n => (string)n["Title"])));
            Assert.Contains("dbo.sp_Notices_QueryNewsContent @UserGuid='11111111-1111-1111-1111-111111111111'", web.SqlLog);
            (status, body) = web.Send("POST", "/api/notices/News", "{\"Guid\":\"g-2\"}", session: true);
            Assert.Equal((200, 1), (status, (int)JObject.Parse(body)["Meta"]["Result"]));
            Assert.Contains("dbo.sp_Notices_SaveReadRecordByGUID @UserGuid='g-2'", web.SqlLog);
        }

        [Fact]
        public void SyslogServer_Settings_ReadAndUpdatedInTheLogForwarderIni()
        {
            string dir = Directory.CreateDirectory(Path.Combine(web.App, "App_Data", "LogForwarder")).FullName;
            File.WriteAllText(Path.Combine(dir, "config.ini"), "[Server]\nEnable=0\nip=10.1.1.1\nport=514\nProtocol=0\nByPassRemoteCert=0\nenableProxy=0\n"
                + "ProtocolType=CALLEDOR\nhours=0\nminutes=10\nLastSuccessTime=\n");
            var (status, body) = web.Send("GET", "/api/syslogbackend/syslogserver/settings", null, session: true);
            Assert.Equal(200, status);
            var server = JObject.Parse(body)["Data"]["SyslogServerSettings"][0];
            Assert.Equal(("1", "10.1.1.1", 514), ((string)server["ServerID"], (string)server["Address"], (int)server["Port"]));
            (status, body) = web.Send("POST", "/api/syslogbackend/syslogserver/settings/1",
                "{\"param\":{\"Enable\":true,\"Address\":\"127.0.0.1\",\"Port\":1514,\"ConnectProtocol\":1,\"ByPassRemoteCert\":false,\"EnableProxy\":false,"
                + "\"SyslogOutputFormat\":1,\"Frequency\":{\"Hour\":1,\"Minute\":30},\"Group\":[],\"Event\":[]}}", session: true);
            Assert.Equal(200, status);
            Assert.Contains("ip=127.0.0.1", File.ReadAllText(Path.Combine(dir, "config.ini")));
            Assert.Contains("sp_InsertAuditUserEvent", web.SqlLog);
            server = JObject.Parse(web.Send("GET", "/api/syslogbackend/syslogserver/settings", null, session: true).Body)["Data"]["SyslogServerSettings"][0];
            Assert.Equal((true, 1514, 1, 1), ((bool)server["Enable"], (int)server["Port"], (int)server["ConnectProtocol"], (int)server["SyslogOutputFormat"]));
        }

        [Fact]
        public void SyslogServer_TestConnection_ReachesATcpServer_InputDataValidation_RefusesABadCertificate()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var accepted = listener.AcceptTcpClientAsync();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            var (status, body) = web.Send("POST", "/api/syslogbackend/syslogserver/testconnection/",
                "{\"param\":{\"ServerID\":\"1\",\"Address\":\"127.0.0.1\",\"Port\":" + port + ",\"ConnectProtocol\":1,\"EnableProxy\":false}}", session: true);
            Assert.Equal((200, 1), (status, (int)JObject.Parse(body)["Meta"]["Result"]));
            Assert.True(accepted.Wait(5000));
            listener.Stop();
            (status, body) = web.Send("POST", "/api/syslogbackend/syslogserver/settings/1/InputDataValidation",
                "{\"param\":{\"ValidateObjects\":[{\"ValidateObject\":\"Certificate\",\"ValidateValue\":{\"CertificateContent\":\"not base64!\"}}]}}", session: true);
            var result = JObject.Parse(body)["Data"]["ValidateObjects"][0];
            Assert.Equal(("Certificate", 4), ((string)result["ValidateObject"], (int)result["ValidateResult"]["ErrorCode"]));   // NotBase64String
        }

        static (int, int) Code((int Status, string Body) r) => (r.Status, (int)JObject.Parse(r.Body)["Meta"]["ErrorCode"]);
    }
}
