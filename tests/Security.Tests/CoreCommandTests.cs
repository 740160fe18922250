using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Utility.Aggregator;
using Core.Utility.BaseUtil.SqlDao;
using Core.Utility.BaseUtil.WebConnector;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util;
using Core.Utility.Decorator.AggregatedResponse;
using Core.Utility.Decorator.Entry;
using Core.Utility.Decorator.SingleResponse;
using Core.Utility.Decorator.SingleServer;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>The Core command pipeline (124-126, 128, 129): the response aggregator by Aggregator.json,
    /// the SQL DAOs and utils against stubs/SqlServer, the four decorator stages.</summary>
    [Collection("ProductRegistry")]
    public class CoreCommandTests : IDisposable
    {
        const string Tvcs = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";
        readonly string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "core-" + Path.GetRandomFileName())).FullName;
        Process server;

        // the stand-in's pooled connections go with it: a later stand-in on the same port would be handed one, and its first command fail
        public void Dispose()
        {
            if (server == null) return;
            if (!server.HasExited) server.Kill();
            System.Data.SqlClient.SqlConnection.ClearPool(new System.Data.SqlClient.SqlConnection(AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services.ConnectionStringService.GetConnectionString()));
        }

        /// <summary>Starts stubs/SqlServer with this data file and points the console's DB settings at it.</summary>
        void Database(string data)
        {
            File.WriteAllText(Path.Combine(home, "DataSource.xml"),
                $"<DataSource><Source ID=\"sa\" Password=\"{new EncryptDecrypt().NewEncryptStr("pw")}\"/></DataSource>");
            File.WriteAllText(Path.Combine(home, "data.json"), data);
            server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = home, UseShellExecute = false, RedirectStandardOutput = true });
            var port = server.StandardOutput.ReadLine().Split(':')[1];
            foreach (var key in new[] { Tvcs, @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\AlmeZo\TVCS" })
            {
                Registry.SetValue(key, "HomeDirectory", home);
                Registry.SetValue(key, "DBName", "db_ControlManager");
                Registry.SetValue(key, "SQLWinAccount", "0");
                Registry.SetValue(key, "SQLServer", "127.0.0.1," + port);
            }
        }

        string Log => File.ReadAllText(Path.Combine(home, "log.txt"));

        static ParmDictionary Resp(string json) => new ParmDictionary().SetJObject("Response", JObject.Parse(json));

        static JObject Aggregate(List<ParmDictionary> responses, List<ParmDictionary> errors) =>
            new ResponseAggregator().Process(new ParmDictionary().SetParmDictionaryList("Response", responses)
                .SetParmDictionaryList("ErrorResponse", errors).SetBool("IsStreamingQuery", false)).GetJObject("Response");

        [Fact]
        public void ThreeServersAreMergedByTheRulesOfAggregatorJson()
        {
            var merged = Aggregate(new List<ParmDictionary> {
                Resp(@"{ ""Code"": 0, ""Message"": ""OK"", ""Data"": { ""totalProgress"": 3, ""lastContentId"": 17, ""successTargetList"": [""a""], ""serverName"": ""one"", ""hasError"": false, ""extra"": 1 } }"),
                Resp(@"{ ""Code"": 0, ""Message"": ""OK"", ""Data"": { ""totalProgress"": 4, ""lastContentId"": 42, ""successTargetList"": [""b"", ""c""], ""serverName"": ""two"", ""hasError"": true } }"),
                Resp(@"{ ""Code"": 0, ""Message"": ""fine"", ""Data"": { ""totalProgress"": 5, ""lastContentId"": 5, ""successTargetList"": [], ""serverName"": ""two"", ""hasError"": false } }") },
                new List<ParmDictionary>());

            Assert.Equal(12, (int)merged["Data"]["totalProgress"]);                       // sum
            Assert.Equal(42, (long)merged["Data"]["lastContentId"]);                      // max
            Assert.Equal(new[] { "a", "b", "c" }, merged["Data"]["successTargetList"].ToObject<string[]>()); // array merge
            Assert.Equal(0, (int)merged["Code"]);                                         // same
            Assert.Equal("", (string)merged["Message"]);                                   // not same: default of Aggregator.json
            Assert.True((bool)merged["Data"]["hasError"]);
            Assert.Equal("one,two,two", (string)merged["Data"]["serverName"]);             // same or concat
            Assert.Equal(new[] { "Data.extra" }, merged["UndefinedProperties"].ToObject<string[]>());
        }

        [Fact]
        public void WithoutAnySuccessTheFirstServerErrorIsTheAnswerAndAllErrorsAreListed()
        {
            var merged = Aggregate(new List<ParmDictionary> { Resp("{}") }, new List<ParmDictionary> {
                Resp(@"{ ""statusCode"": -100202, ""message"": ""down"", ""serverName"": ""one"", ""codeType"": 1 }"),
                Resp(@"{ ""statusCode"": 408, ""message"": ""timeout"", ""serverName"": ""two"", ""codeType"": 2 }") });

            Assert.Equal((-100202, "down", "one"), ((int)merged["Code"], (string)merged["Message"], (string)merged["ErrorServerName"]));
            Assert.Equal(new[] { "one", "two" }, merged["ErrorServers"].Select(s => (string)s["serverName"]));
        }

        [Fact]
        public void NullsObjectsAndDatesAcrossRepliesAreMergedWithoutFailing()
        {
            var merged = Aggregate(new List<ParmDictionary> {
                Resp(@"{ ""Code"": 0, ""Data"": { ""content"": null, ""detail"": null, ""created"": ""2024-05-01T10:00:00Z"" } }"),
                Resp(@"{ ""Code"": 0, ""Data"": { ""content"": null, ""detail"": { ""name"": ""x"" }, ""created"": ""2024-05-02T10:00:00Z"" } }") },
                new List<ParmDictionary>());

            Assert.NotNull(merged["Data"]["created"]);
            Assert.NotNull(merged["Data"]["detail"]["name"]);
        }

        [Fact]
        public void AnAggregatorCalledTwiceSumsOnlyTheRepliesOfEachCall()
        {
            var sum = new TsSumRespAggregator();
            var parms = new ParmDictionary().SetString("JTokenPath", "Data.totalProgress").SetParmDictionaryList("CollectedResponses",
                new List<ParmDictionary> { Resp(@"{ ""Data"": { ""totalProgress"": 3 } }"), Resp(@"{ ""Data"": { ""totalProgress"": 4 } }") });
            sum.Aggregate(parms.SetJObject("Response", JObject.Parse(@"{ ""Data"": { ""totalProgress"": 0 } }")));
            var second = sum.Aggregate(parms.SetJObject("Response", JObject.Parse(@"{ ""Data"": { ""totalProgress"": 0 } }")));

            Assert.Equal(7, (int)second.GetJObject("Response")["Data"]["totalProgress"]);
        }

        [Fact]
        public void ScanCriteriaDaoCallsItsProcedureAndMapsTheRow()
        {
            Database(@"{ ""procedures"": { ""OSCE_iES.sp_ScanCriteria_GetRowById"": { ""results"": [ { ""columns"":
                [""CriteriaId bigint"", ""CriteriaName nvarchar(50)"", ""CriteriaHashId char(40)"", ""CriteriaContent nvarchar(max)""],
                ""rows"": [[5, ""ioc.xml"", ""ab12"", ""<ioc/>""]] } ] } } }");
            using (var dao = new ScanCriteriaDao())
            {
                Assert.Equal(CMEFErrorCode.CMEF_S_SUCCESS, dao.GetScanCriteriaById(5, out ParmDictionary criteria));
                Assert.Equal((5L, "ioc.xml", "ab12", "<ioc/>"), (criteria.GetLong("criteriaId"), criteria.GetString("criteriaName"),
                    criteria.GetString("criteriaHashId"), criteria.GetString("criteriaContent")));
            }
            Assert.Contains("OSCE_iES.sp_ScanCriteria_GetRowById @CriteriaId=5", Log);
        }

        [Fact]
        public void CriteriaOfScanSummariesGoThroughATempTableOnOneConnection()
        {
            Database(@"{ ""tables"": { ""#ScanCriteriaByGuidList"": [""ScanSummaryGuid char(36)""] },
                ""procedures"": { ""OSCE_iES.sp_ScanCriteria_GetScanCriteriaByScanSummaryGuidList"": { ""results"": [ { ""columns"":
                [""ScanSummaryGuid uniqueidentifier"", ""CriteriaId bigint"", ""CriteriaName nvarchar(50)"", ""CriteriaContent nvarchar(max)""],
                ""rows"": [[""6f1c7b0e-1111-2222-3333-444455556666"", null, ""retro"", ""{}""]] } ] } } }");

            new ScanCriteriaUtil().GetScanCriteriaByScanSummaryGuidList(new List<string> { "6f1c7b0e-1111-2222-3333-444455556666" }, true, out var list);

            var entity = list.Single().GetParmDictionary("scanCriteriaEntity");
            Assert.Equal((-1L, "retro"), (entity.GetLong("criteriaId"), entity.GetString("criteriaName")));
            var log = Log;
            Assert.True(log.IndexOf("CREATE TABLE #ScanCriteriaByGuidList (ScanSummaryGuid CHAR(36))") < log.IndexOf("BULK #ScanCriteriaByGuidList: 1 rows"));
            Assert.Contains("@TempTableName='#ScanCriteriaByGuidList', @IsShowAllCriteriaContent=1", log);
            Assert.Contains("DROP TABLE #ScanCriteriaByGuidList", log);
        }

        [Fact]
        public void AFailedAgentDeleteIsNotHiddenByALaterOneThatSucceeds()
        {
            Database(@"{ ""procedures"": { ""OSCE_iES.sp_ScanSummaryAgent_DeleteRowByGuid @ScanSummaryGuid='s1', @AgentGuid='a1', @CMAccountGuid='u'"": { ""error"": ""locked"" } } }");
            using (var dao = new ScanSummaryDao())
                Assert.True(CMEFErrorResult.IsFailed(dao.DeleteScanSummaryAgentByGuid(new TMCM_UserInfo { userGuid = "u" },
                    new List<Tuple<string, string>> { Tuple.Create("s1", "a1"), Tuple.Create("s2", "a2") })));
            Assert.Contains("@ScanSummaryGuid='s2'", Log);
        }

        [Fact]
        public void DefaultConfigsComeFromTheDatabaseElseTheCallersDefault()
        {
            Database(@"{ ""procedures"": { ""OSCE_iES.sp_Config_GetDefaultConfig"": { ""results"": [ { ""columns"":
                [""Category nvarchar(100)"", ""Key nvarchar(100)"", ""Value nvarchar(100)"", ""TimeStamp int""],
                ""rows"": [[""/Utility/CommandUtil/ScanSummaryUtil/"", ""SelectTopN"", ""200"", 1]] } ] } } }");
            var config = CommandUtilFactory.CreateConfigUtil();
            config.LoadDefaultConfigs();

            Assert.Equal("200", config.GetDefaultConfig("/utility/commandutil/scansummaryutil/", "selecttopn", "1000"));
            Assert.Equal("7", config.GetDefaultConfig("/Utility/CommandUtil/ScanSummaryUtil/", "Other", "7"));
        }

        [Fact]
        public void EachDecoratorStageTurnsItsParmDictionaryIntoTheNext()
        {
            var user = new TMCM_UserInfo();
            // entry: the servers of the payload's agent map become Payload.serverGuid
            var request = JObject.Parse(@"{ ""Url"": ""V1/Task/CreateQuickScan"", ""Payload"": { ""agentGuid"": { ""S-1"": [""g1""], ""S-2"": [""g2""] } } }");
            request = new EntryDecorator().Process(new ParmDictionary().SetJObject("Request", request)
                .SetString("URL", "V1/Task/CreateQuickScan").SetTMCM_UserInfo("UserInfo", user)).GetJObject("Request");
            Assert.Equal(new[] { "S-1", "S-2" }, request["Payload"]["serverGuid"].ToObject<string[]>());

            // single server: the request for S-1 carries only S-1's agents; a server the payload names no agents of is not sent
            var accessible = new MyDictionary<string, List<EndpointEntity>> { ["S-1"] = new List<EndpointEntity>(), ["S-3"] = new List<EndpointEntity>() };
            ParmDictionary SingleServer(string server) => new SingleServerDecorator().Process(new ParmDictionary().SetJObject("Request", (JObject)request.DeepClone())
                .SetString("URL", "V1/Task/CreateScan").SetString("ServerGuid", server).SetTMCM_UserInfo("UserInfo", user)
                .SetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo", accessible));
            var forS1 = SingleServer("S-1");
            Assert.True(forS1.GetBool("IsValidRequest"));
            Assert.Equal(new[] { "g1" }, forS1.GetJObject("Request")["Payload"]["agentGuid"].ToObject<string[]>());
            Assert.False(SingleServer("S-3").GetBool("IsValidRequest"));

            // single response: the answering server's guid and name go into Data
            var answer = new SingleResponseDecorator().Process(new ParmDictionary().SetJObject("Response", JObject.Parse(@"{ ""Data"": { ""serverGuid"": """", ""serverName"": """", ""hasMore"": false } }"))
                .SetString("URL", "V1/Task/CreateScan").SetString("ServerGuid", "S-1").SetString("ServerDisplayName", "Apex One")).GetJObject("Response");
            Assert.Equal(("S-1", "Apex One"), ((string)answer["Data"]["serverGuid"], (string)answer["Data"]["serverName"]));

            // aggregated response: the paging flag the caller found goes into Data.hasMore
            var final = new AggregatedResponseDecorator().Process(new ParmDictionary().SetJObject("Response", answer)
                .SetString("URL", "V1/Task/CreateScan").SetBool("HasMore", true)).GetJObject("Response");
            Assert.True((bool)final["Data"]["hasMore"]);
        }

        [Fact]
        public void TheEntryDecoratorReportsEveryAgentItDrops()
        {
            const string g1 = "00000000-0000-0000-0000-000000000001", g2 = "00000000-0000-0000-0000-000000000002", g3 = "00000000-0000-0000-0000-000000000003";
            var accessible = new MyDictionary<string, List<EndpointEntity>> {
                ["S-1"] = new List<EndpointEntity> { new EndpointEntity { Guid = CommandUtilFactory.CreateAgentUtil().ConvertGuidToTuid(g1) } }, ["S-2"] = new List<EndpointEntity>() };
            var payload = new EntryDecorator().Process(new ParmDictionary().SetString("URL", "V1/Task/ShowAgentInfo").SetTMCM_UserInfo("UserInfo", new TMCM_UserInfo())
                .SetJObject("Request", JObject.Parse($@"{{ ""Payload"": {{ ""agentGuid"": {{ ""s-1"": [""{g1}"", ""{g2}""], ""s-2"": [""{g3}""] }} }} }}"))
                .SetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo", accessible)).GetJObject("Request")["Payload"];

            Assert.Equal(new[] { g1 }, payload["agentGuid"]["S-1"].ToObject<string[]>());
            Assert.Equal(new[] { g2 }, payload["unaccessibleAgentGuid"]["s-1"].ToObject<string[]>());
            Assert.Equal(new[] { g3 }, payload["unaccessibleAgentGuid"]["s-2"].ToObject<string[]>());
        }

        [Fact]
        public void AServersErrorReplyToTheScanStatusBatchPassesItsDecorator()
        {
            Database(@"{ ""tables"": { ""#Tmp_*"": [""ScanSummaryGuid char(36)""] }, ""procedures"": {
                ""OSCE_iES.sp_ScanSummary_SearchScanSummaryGuidListInAnotherScanSummaryGuidListByServerGuid"": { ""results"": [ { ""columns"": [""ScanSummaryGuid uniqueidentifier""], ""rows"": [] } ] } } }");
            var answer = new SingleResponseDecorator().Process(new ParmDictionary()
                .SetJObject("Request", JObject.Parse(@"{ ""Payload"": { ""scanSummaryGuid"": [""6f1c7b0e-1111-2222-3333-444455556666""] } }"))
                .SetJObject("Response", JObject.Parse(@"{ ""Data"": { ""serverGuid"": , serverName: , ""content"": [ { ""statusCode"": -100202 } ] } }"))
                .SetString("URL", "V1/Task/ShowScanSummaryStatusForBatchUpdate").SetString("ServerGuid", "S-1").SetString("ServerDisplayName", "Apex One")).GetJObject("Response");
            Assert.Equal(-100202, (int)answer["Data"]["content"][0]["statusCode"]);
        }

        [Fact]
        public void AnAgentIpRangeFilterBecomesTwoNumbers()
        {
            var payload = JsonConvert.DeserializeObject<V1TaskShowAgentListPayloadRequestJson>(
                @"{ ""Payload"": { ""filter"": [ { ""type"": 8, ""value"": [""192.168.1.1"", ""192.168.1.254""] } ] } }");
            int type = 0; string value = null;
            payload.GetAgentFilterByFirstItem(ref type, ref value);
            Assert.Equal("3232235777;3232236030", value);
        }

        [Fact]
        public void AQueryStringValueIsSentAsItsOwnText()
        {
            var query = CommandUtilFactory.CreateRequestUtil().GetQueryStrRequestData(JObject.Parse(@"{ ""Payload"": { ""Data"": { ""path"": ""C:\\temp\\a.txt"" } } }"));
            Assert.Equal("path=" + Uri.EscapeDataString(@"C:\temp\a.txt"), query);
        }

        /// <summary>A managed server on 127.0.0.1 answering one request with this status and body; it hands back what it got.</summary>
        static (string url, Task<(string body, string cookie)> got) ManagedServer(int status, string body)
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)l.LocalEndpoint).Port}/WebApp/api/";
            l.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            return (url, Task.Run(() =>
            {
                var ctx = listener.GetContext();
                var got = (new StreamReader(ctx.Request.InputStream).ReadToEnd(), ctx.Request.Cookies["sid"]?.Value);
                ctx.Response.StatusCode = status;
                ctx.Response.KeepAlive = false; // no pooled connection left for a later test's server on the same port
                var bytes = System.Text.Encoding.UTF8.GetBytes(body);
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
                listener.Stop();
                return got;
            }));
        }

        static (ConnectorStatus, JObject) Send(string url)
        {
            var status = ConnectorStatus.INIT;
            JObject reply = null;
            var connector = WebConnectorFactory.CreateDefaultWebConnector();
            connector.BuildRequest(new ParmDictionary()
                .SetTMCMServerEntity("ServerEntity", new TMCMServerEntity { ServerID = "S-1", DisplayName = "Apex One", SSO = new TMCMSingleSignOnInfo { SSOCookie = JObject.Parse(@"{ ""sid"": ""abc"" }") } })
                .SetString("URL", "V1/Task/CreateScan").SetString("IpAddress", url).SetString("Content", @"{""a"":1}").SetInt("TimeOut", 10)
                .SetString("ContentType", "application/json").SetString("HttpMethod", "POST"),
                (ref ConnectorStatus s, string name, string id, ref JObject r) => { status = s; reply = r; },
                (content, name, tuid, code, msg) => new JObject { ["statusCode"] = (int)code, ["serverName"] = name, ["message"] = content },
                (error, content, name, tuid, code, msg) => error);
            connector.SendRequestAsync().Wait();
            return (status, reply);
        }

        [Fact]
        public void WebConnectorPostsToTheManagedServerWithItsSsoCookie()
        {
            var server = ManagedServer(200, @"{ ""Code"": 0, ""Data"": {} }");
            var (status, reply) = Send(server.url);

            Assert.Equal(ConnectorStatus.SUCCESS, status);
            Assert.Equal(0, (int)reply["Code"]);
            Assert.Equal(("{\"a\":1}", "abc"), server.got.Result);
        }

        [Fact]
        public void AServerErrorIsReportedThroughTheErrorResponseBuilder()
        {
            var server = ManagedServer(500, "busy");
            var (status, reply) = Send(server.url);

            Assert.Equal(ConnectorStatus.FAILED, status);
            Assert.Equal((500, "Apex One", "busy"), ((int)reply["statusCode"], (string)reply["serverName"], (string)reply["message"]));
        }

        [Fact]
        public void AThreatConnectQueryReachesTheServerAsItWasGiven()
        {
            var server = ManagedServer(200, "{}");
            Assert.Throws<BaseApiError>(() => new Core.Utility.ServerMsgSender.ThreatConnectMsgSender().Send(new ParmDictionary()
                .SetString("queryString", "YWI+Yw==").SetString("apiVersion", "v1").SetString("ThreatConnectFQDN", server.url))); // no report link in the answer
            Assert.Equal("YWI+Yw==", System.Web.HttpUtility.ParseQueryString(server.got.Result.body)["querystring"]);
        }

        [Fact]
        public void AnAttackDiscoveryFieldWithQuotesIsQuotedInTheCsv()
        {
            Database(@"{ ""procedures"": { ""OSCE_iES.sp_Config_GetDefaultConfig"": { ""results"": [ { ""columns"":
                [""Category nvarchar(100)"", ""Key nvarchar(100)"", ""Value nvarchar(100)"", ""TimeStamp int""], ""rows"": [] } ] } } }");
            File.WriteAllText(Path.Combine(home, "SystemConfiguration.xml"), "<Document><MSG><P Name=\"m_strTMS_Language\" Value=\"en_US\"/></MSG></Document>");
            var handler = new global::SchedulerHandler.Task.AttackDiscoveryNotificationHandler();
            var rec = new ParmDictionary();
            foreach (var column in handler.GetColumnName()) rec.SetString(column, "");
            rec.SetString("processCommand", "cmd.exe /c \"run me\"");
            var csv = System.Text.Encoding.UTF8.GetString(handler.GenerateFileByteArray(new List<ParmDictionary> { rec }));
            Assert.Contains(",\"cmd.exe /c \"\"run me\"\"\",", csv);
        }

        [Fact]
        public void AWeeklyScheduleBecomesACronExpression()
        {
            var crontab = CommandUtilFactory.CreateCrontabUtil();
            Assert.Equal("30 08 * * 1", crontab.Convert2CmCronExpression(6, "1:08:30"));
            Assert.Throws<BaseApiError>(() => crontab.Convert2CmCronExpression(3, "8:300"));
        }

        [Fact]
        public void ARequestToAManagedServerIsSerializedWithItsOwnPayload()
        {
            var json = JObject.Parse(new V1TaskShowScanSummaryStatusForBatchUpdatePayloadRequestJson(new List<string> { "g1" }).Serialize2String());
            Assert.Equal(("V1/Task/ShowScanSummaryStatusForBatchUpdate", true), ((string)json["Url"], (bool)json["IsSync"]));
            Assert.Equal(new[] { "g1" }, json["Payload"]["scanSummaryGuid"].ToObject<string[]>());
        }

        [Fact]
        public void TheAgentsOfARequestAreReadInEachOfTheirThreeForms()
        {
            var requests = CommandUtilFactory.CreateRequestUtil();
            JObject Request(string agentGuid) => JObject.Parse(@"{ ""Payload"": { ""agentGuid"": " + agentGuid + @", ""serverGuid"": [""s-9""] } }");

            var byServer = requests.GetRequestServerTuid2AgentGuidListDict(Request(@"{ ""s-1"": [""g1"", ""g2""], ""s-2"": [] }"), out var servers);
            Assert.Equal(new[] { "g1", "g2" }, byServer["s-1"]);
            Assert.Equal(new[] { "S-1", "S-2" }, servers);
            Assert.Equal(new[] { "g3" }, requests.GetRequestServerTuid2AgentGuidListDict(Request(@"[""g3""]"), out servers)["array"]);
            Assert.Equal(new[] { "g4" }, requests.GetRequestServerTuid2AgentGuidListDict(Request(@"""g4"""), out servers)["string"]);
            Assert.Equal(new[] { "S-9" }, servers);
        }

        [Fact]
        public void AnUploadedFileIsZippedUnderItsName()
        {
            var zip = CommandUtilFactory.CreateUploadedFileUtil().FileCompress(System.Text.Encoding.UTF8.GetBytes("<ioc/>"), "criteria.ioc");
            using (var file = new ICSharpCode.SharpZipLib.Zip.ZipFile(new MemoryStream(zip)))
            using (var reader = new StreamReader(file.GetInputStream(file.GetEntry("criteria.ioc"))))
                Assert.Equal("<ioc/>", reader.ReadToEnd());
        }
    }
}
