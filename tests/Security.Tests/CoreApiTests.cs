using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>The web app with the database answers the Core command pipeline asks for.</summary>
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
                ""POST /officescan_iesconsole/V1/Task/CreateProcessTermination"": { ""body"": { ""Code"": 0, ""Message"": ""OK"", ""Data"": {
                    ""content"": [ { ""statusCode"": 0, ""content"": { ""processTerminationSummaryGuid"": ""7E3D0000-0000-4000-8000-000000000001"" } } ] } } },
                ""PUT /officescan_iesconsole/V1/Task/ShowScanCount"": { ""body"": { ""Code"": 0, ""Data"": { ""content"": [ { ""statusCode"": 0, ""content"": { ""scanCountList"": [
                    { ""scanSummaryGuid"": """ + Summary1 + @""", ""count"": 1 }, { ""scanSummaryGuid"": """ + Summary2 + @""", ""count"": 1 } ] } } ] } } },
                ""PUT /officescan_iesconsole/V1/Task/ShowScanList"": { ""body"": { ""Code"": 0, ""Data"": { ""content"": [ { ""statusCode"": 0, ""content"": { ""scanEntity"": [
                    { ""scanSummaryGuid"": """ + Summary1 + @""", ""agentGuid"": """ + Agent + @""" }, { ""scanSummaryGuid"": """ + Summary2 + @""", ""agentGuid"": """ + Agent2 + @""" } ] } } ] } } },
                ""PUT /officescan_iesconsole/V1/Content/ShowContent"": { ""body"": { ""Code"": 0, ""Data"": { ""lastContentId"": 2, ""hasMore"": false, ""content"": [ { ""statusCode"": 0, ""content"": {
                    ""agentServerMeta"": [ { ""agentGuid"": """ + Agent + @""", ""content"": ""bad.exe"" }, { ""agentGuid"": """ + Agent2 + @""", ""content"": ""bad.exe"" } ] } } ] } } },
                ""POST /officescan_iesconsole/V1/Task/DeleteScan scheduleGuid"": { ""status"": 500, ""body"": { ""Code"": -1 } },
                ""POST /officescan_iesconsole/V1/Task/"": { ""body"": { ""Code"": 0, ""Data"": { ""content"": [ { ""statusCode"": 0, ""content"": { ""scanSummaryGuid"": """ + Summary1 + @""" } } ] } } } }");
            managed = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "CloudServer.exe")}\" 0 answers.json managed.log")
                { WorkingDirectory = Managed, UseShellExecute = false, RedirectStandardOutput = true });
            return managed.StandardOutput.ReadLine().Split(':')[1];
        }

        public const string Server = "5E1A0000-0000-4000-8000-000000000051", Agent = "A9E00000-0000-4000-8000-0000000000A1", Agent2 = "A9E00000-0000-4000-8000-0000000000A2",
            Summary1 = "5C000000-0000-4000-8000-000000000001", Summary2 = "5C000000-0000-4000-8000-000000000002";
        /// <summary>The console's id of the managed server (the request names it by GUID).</summary>
        public static readonly string Tuid = AlmeZo.CALLEDOR.Utilities.WebUtilities.GuidTuidUtil.GUIDConvertToTUID(Server),
            AgentTuid = AlmeZo.CALLEDOR.Utilities.WebUtilities.GuidTuidUtil.GUIDConvertToTUID(Agent), AgentTuid2 = AlmeZo.CALLEDOR.Utilities.WebUtilities.GuidTuidUtil.GUIDConvertToTUID(Agent2);
        /// <summary>A scan summary row (OSCE_iES.tb_ScanSummary) of the root user.</summary>
        const string SummaryColumns = @"""columns"": [""ScanSummaryId bigint"", ""ScanSummaryGuid uniqueidentifier"", ""Name nvarchar(50)"", ""Status smallint"", ""TaskType smallint"", ""ScanType smallint"",
            ""EndpointType smallint"", ""SubmitTime int"", ""FinishTime int"", ""ScanScheduleId bigint"", ""CMAccountGuid varchar(36)"", ""CMAccountName nvarchar(50)""]";

        /// <summary>Schedule 42 of the root user, with its console job.</summary>
        const string Schedule = @"{ ""results"": [ { ""columns"": [""ScanScheduleId bigint"", ""ScanScheduleGuid uniqueidentifier"", ""CmJobGuid varchar(36)"",
                ""CmCronExpression varchar(50)"", ""CriteriaId bigint"", ""Name nvarchar(50)"", ""UserTimezone smallint"", ""Status smallint"", ""RepeatType smallint"", ""RepeatValue varchar(20)"",
                ""EndpointType smallint"", ""StartDate int"", ""EndDate int"", ""ScanType smallint""], ""rows"": [[42, ""5C500000-0000-4000-8000-000000000001"", ""10B00000-0000-4000-8000-000000000001"",
                ""30 08 * * 1"", 7, ""weekly retro"", 0, 1, 6, ""1:08:30"", 0, 1797206400, 1799884800, 0]] } ] }";

        public static string ManagedLog => File.Exists(Path.Combine(Managed, "managed.log")) ? File.ReadAllText(Path.Combine(Managed, "managed.log")) : "";

        public CoreApiFixture() : base(@"{ ""procedures"": {
            ""dbo.sp_TMCMSDK_QueryUserByGuid"": { ""results"": [ { ""columns"": [""UserName nvarchar(50)"", ""FullName nvarchar(50)"", ""MailAddress varchar(50)"", ""PhoneNumber varchar(9)"",
                ""MobilePhoneNumber varchar(9)"", ""DomainName varchar(9)"", ""ADObjectGuid varchar(9)"", ""Category int"", ""IsReadOnly bit""], ""rows"": [[""root"", ""Root"", """", null, null, null, null, 0, false]] },
                { ""columns"": [""RoleName varchar(50)""], ""rows"": [[""_SuperUsers""]] } ] },
            ""dbo.sp_TMCMSDK_QueryServerGuidListByProductType"": { ""results"": [ { ""columns"": [""ServerID varchar(36)""], ""rows"": [["""  + Tuid + @"""]] } ] },
            ""dbo.sp_TMCMSDK_QueryEndpointsByParentGuid"": { ""results"": [ { ""columns"": [""Guid varchar(36)""], ""rows"": [["""  + AgentTuid + @"""], [""" + AgentTuid2 + @"""]] } ] },
            ""OSCE_iES.sp_Agent_GetFilteredEnableAgentByAgentGuidList"": { ""results"": [ { ""columns"": [""EntityID varchar(36)""], ""rows"": [["""  + AgentTuid + @"""], [""" + AgentTuid2 + @"""]] } ] },
            ""dbo.sp_TMCMSDK_QueryEndpointInfoByGuidList"": { ""results"": [ { ""columns"": [""ClientGuid varchar(36)"", ""MachineName nvarchar(50)"", ""IPAddressList varchar(50)"",
                ""ServerGuid varchar(36)"", ""IsOnline bit"", ""IsEnable bit"", ""IsolateStatus int""], ""rows"": [["""  + AgentTuid + @""", ""pc-1"", ""10.0.0.7"", """ + Tuid + @""", true, true, 0]] } ] },
            ""dbo.sp_TMCMSDK_QueryServerInfoByGuidList"": { ""results"": [ { ""columns"": [""ServerID varchar(36)"", ""DisplayName nvarchar(50)"", ""ProductID varchar(8)"",
                ""Protocol varchar(8)"", ""Host varchar(50)"", ""Port varchar(8)"", ""SSOInfo int"", ""SSOCookie varchar(50)""],
                ""rows"": [["""  + Tuid + @""", ""Apex One"", ""15"", ""http"", ""127.0.0.1"", """ + StartManagedServer() + @""", 1, ""{\""sid\"":\""abc\""}""]] } ] },
            ""OSCE_iES.sp_Agent_GetFilteredAgentInfoListCount"": { ""results"": [ { ""columns"": [""int""], ""rows"": [[1]] } ] },
            ""OSCE_iES.sp_Agent_GetFilteredAgentInfoList"": { ""results"": [ { ""columns"": [""EntityID varchar(36)"", ""ServerID varchar(36)"", ""IPAddressList varchar(50)"",
                ""MachineName nvarchar(50)"", ""MachineGuid varchar(36)"", ""OSTypeUIString nvarchar(50)"", ""PlatformTypeUIString nvarchar(50)"", ""UserName nvarchar(50)"", ""UserGuid varchar(36)""],
                ""rows"": [["""  + AgentTuid + @""", """ + Tuid + @""", ""10.0.0.7"", ""pc-1"", ""m-1"", ""Windows 10"", ""Desktop"", ""ann"", ""u-1""]] } ] },
            ""dbo.sp_TMCMSDK_CreateCommandTracking"": { ""results"": [ { ""columns"": [""CommandTrackingID varchar(36)"", ""UserAccessID nvarchar(50)"", ""MessageID int"", ""Parameters nvarchar(50)""],
                ""rows"": [[""C7000000-0000-4000-8000-000000000001"", ""root"", 130001, """"]] } ] },
            ""OSCE_iES.sp_ProcessTerminationCmdTrackingRetriever_CreateRow"": { ""results"": [ { ""columns"": [""Id bigint"", ""ServerGuid varchar(36)"", ""CmdTrackingGuid varchar(36)"",
                ""ProcessTerminationSummaryGuid varchar(36)"", ""SuspiciousObjectName nvarchar(50)"", ""RetrieveStatus int"", ""ProcessTerminationSummaryStatus int"", ""CreatedTime int"",
                ""UpdatedTime int"", ""CMAccountGuid varchar(36)"", ""CMAccountName nvarchar(50)""], ""rows"": [[1, """ + Tuid + @""", ""C7000000-0000-4000-8000-000000000001"",
                ""7E3D0000-0000-4000-8000-000000000001"", ""bad.exe"", 0, 0, 0, 0, ""11111111-1111-1111-1111-111111111111"", ""root""]] } ] },
            ""dbo.sp_TMCMSDK_AddScheduleJob"": { ""output"": { ""@JobGUID"": ""10B00000-0000-4000-8000-000000000001"" } },
            ""dbo.sp_TMCMSDK_DeleteScheduleJob"": { ""return"": 1 }, ""OSCE_iES.sp_ScanSchedule_UpdateStatusById"": { ""rows_affected"": 1 },
            ""OSCE_iES.sp_ScanSchedule_GetServerInfoListByScanScheduleIdList"": { ""results"": [ { ""columns"": [""ServerGuid varchar(36)"", ""ScanScheduleId bigint"",
                ""ScanScheduleGuid uniqueidentifier"", ""Name nvarchar(50)""], ""rows"": [[""" + Tuid + @""", 44, ""5C500000-0000-4000-8000-000000000044"", ""nightly""]] } ] },
            ""OSCE_iES.sp_ScanCriteria_InsertScanCriteria"": { ""results"": [ { ""columns"": [""CriteriaId bigint"", ""CriteriaName nvarchar(50)"", ""CriteriaHashId char(40)"",
                ""CriteriaContent nvarchar(max)""], ""rows"": [[7, ""retro"", ""h"", ""{}""]] } ] },
            ""OSCE_iES.sp_ScanSchedule_GetRowByScanScheduleId"": " + Schedule + @",
            ""OSCE_iES.sp_ScanSchedule_CreateRow"": " + Schedule + @",
            ""OSCE_iES.sp_Server_GetRows"": { ""results"": [ { ""columns"": [""ServerID varchar(36)"", ""ServerName nvarchar(50)"", ""ServerDisplayName nvarchar(50)"", ""ID int"",
                ""HOST varchar(50)"", ""Protocol varchar(8)"", ""PORT int""], ""rows"": [["""  + Tuid + @""", ""apex"", ""Apex One"", 3, ""127.0.0.1"", ""http"", 80]] } ] },
            ""OSCE_iES.sp_ScanSummary_GetScanSummaryByUserGuid"": { ""results"": [ { " + SummaryColumns + @", ""rows"": [
                [1, """ + Summary1 + @""", ""retro one"", 1, 4, 0, 0, 1797206400, 0, null, ""11111111-1111-1111-1111-111111111111"", ""root""],
                [2, """ + Summary2 + @""", ""retro two"", 1, 4, 0, 0, 1797206500, 0, null, ""11111111-1111-1111-1111-111111111111"", ""root""]] } ] },
            ""OSCE_iES.sp_ScanSummary_CreateRow"": { ""results"": [ { " + SummaryColumns + @", ""rows"": [
                [3, """ + Summary1 + @""", ""retro now"", 0, 4, 0, 0, 1797206600, 0, null, ""11111111-1111-1111-1111-111111111111"", ""root""]] } ] },
            ""OSCE_iES.sp_ScanSummary_GetScanSummaryGuidList"": { ""results"": [ { ""columns"": [""ScanSummaryGuid uniqueidentifier""], ""rows"": [["""  + Summary1 + @"""], [""" + Summary2 + @"""]] } ] } },
            ""tables"": { ""#Tmp_*"": [""guid char(36)"", ""ScanSummaryId bigint"", ""ScanScheduleId char(36)""], ""OSCE_iES.tb_ServerGuidScanSummary"": [""ScanSummaryId bigint"", ""ServerGuid varchar(36)"", ""ServerListId int"",
                ""Status int"", ""SafeCount int"", ""RiskCount int"", ""PendingCount int"", ""TimeoutCount int"", ""NoneCount int"", ""ProcessingCount int"", ""ErrorCount int"", ""AbortCount int"",
                ""ConnectionFailCount int"", ""SubmitTime int"", ""FinishTime int"", ""IsTimeout smallint""], ""OSCE_iES.tb_AgentGuidScanSchedule"": [""ScanScheduleId bigint"", ""ServerListId int"", ""AgentGuid varchar(36)""],
                ""OSCE_iES.tb_ServerGuidScanSchedule"": [""ScanScheduleId bigint"", ""ServerGuid varchar(36)""] },
            ""statements"": { " + User + @" } }", @"<P Name=""m_uiWebServer_Port"" Value=""80""/>") { }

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
        public void TheAgentListIsAPageOfTheConsolesAgents()
        {
            var r = Post(@"{ ""Url"": ""V1/Task/ShowAgentList"", ""TaskType"": 4, ""Payload"": { ""serverGuid"": [], ""pagination"": { ""offset"": 0, ""limit"": 10 } } }", "PUT");
            Assert.True(r["Data"]["Data"] is JObject, r.ToString());
            var content = r["Data"]["Data"]["content"][0]["content"];
            Assert.Equal(1, (int)r["Meta"]["result"]);
            Assert.Equal((CoreApiFixture.Agent.ToLower(), "pc-1", "10.0.0.7"), ((string)content["agentEntity"][0]["agentGuid"], (string)content["agentEntity"][0]["machineName"], (string)content["agentEntity"][0]["ip"]));
            Assert.Equal((0, 10, 1), ((int)content["pagination"]["offset"], (int)content["pagination"]["limit"], (int)content["pagination"]["total"]));
        }

        [Fact]
        public void AProcessTerminationGoesToTheManagedServerAndIsTrackedInTheConsole()
        {
            var r = Post(@"{ ""Url"": ""V1/Task/CreateProcessTermination"", ""TaskType"": 4, ""Payload"": { ""serverGuid"": [""" + CoreApiFixture.Server + @"""],
                ""agentGuid"": { """ + CoreApiFixture.Server + @""": [""" + CoreApiFixture.Agent + @"""] },
                ""suspiciousObjectName"": ""bad.exe"", ""terminationInfoList"": [ { ""name"": 1, ""value"": ""0123456789abcdef0123456789abcdef01234567"" } ] } }");
            Assert.True((int)r["Meta"]["result"] == 1, r.ToString());
            Assert.Equal("7E3D0000-0000-4000-8000-000000000001", (string)r["Data"]["Data"]["content"][0]["content"]["processTerminationSummaryGuid"]);
            var got = CoreApiFixture.ManagedLog;
            Assert.Contains("POST /officescan_iesconsole/V1/Task/CreateProcessTermination", got);
            Assert.Contains("\"suspiciousObjectName\": \"bad.exe\"", got);
            var sql = web.SqlLog;
            Assert.Contains("dbo.sp_TMCMSDK_CreateCommandTracking", sql);
            Assert.Contains("ReceiverID=\"" + CoreApiFixture.AgentTuid.ToLower() + "\" Status=\"410\"", sql);
            Assert.Contains("OSCE_iES.sp_ProcessTerminationCmdTrackingRetriever_CreateRow", sql);
            // the successful termination is audited
            Assert.Contains("@EventType=15004, @UserGuid='11111111-1111-1111-1111-111111111111', @UserID='root', @ImpersonatedADGroupName=NULL, @Result=1, @Description='Object terminated: bad.exe'", sql);
        }

        [Fact]
        public void WithoutASessionTheAnswerIs401()
        {
            Assert.Equal(401, web.Send("POST", "/CoreApi.ashx", @"{ ""Url"": ""V1/Task/ShowPermissionCtrl"", ""TaskType"": 4, ""Payload"": {} }").Status);
        }

        [Fact]
        public void AnEmptyBodyIsAnInvalidParameter()
        {
            var r = Post("");
            Assert.Equal((0, 400, -100002), ((int)r["Meta"]["result"], (int)r["Data"]["ResponseCode"], (int)r["Data"]["Code"]));
            Assert.Equal("Payload cannot be empty (content length of the request is 0)", (string)r["Data"]["Message"]);
        }

        [Fact]
        public void AWeeklyScanScheduleBecomesAConsoleJobAndItsRows()
        {
            var r = Post(@"{ ""Url"": ""V1/Task/CreateScanSchedule"", ""TaskType"": 4, ""Payload"": { ""name"": ""weekly retro"", ""userTimezone"": 0, ""scanType"": 0,
                ""serverGuid"": [""" + CoreApiFixture.Server + @"""], ""agentGuid"": { """ + CoreApiFixture.Server + @""": [""" + CoreApiFixture.Agent + @"""] },
                ""timeRange"": { ""rangeType"": ""all"" }, ""retroCriteria"": { ""keyword"": ""bad.exe"" }, ""scheduleCriteria"": { ""startDate"": ""2026-12-14"", ""endDate"": ""2027-01-14"", ""repeatType"": 6, ""repeatValue"": ""1:08:30"" }, ""timeout"": 60 } }");
            var content = r["Data"]["Data"]["content"][0]["content"];
            Assert.True((int)r["Meta"]["result"] == 1, r.ToString());
            Assert.Equal((42, "weekly retro"), ((int)content["scanScheduleId"], (string)content["name"]));
            var sql = web.SqlLog;
            Assert.Contains("@CommandText='SchedulerHandler.Task::ScheduleTaskJobHandler.Process', @CronExpression='30 08 * * 1'", sql);
            Assert.Contains("@CMJobGuid='10B00000-0000-4000-8000-000000000001', @CMCronExpression='30 08 * * 1', @CriteriaId=7, @Name='weekly retro'", sql);
            Assert.Contains("BULK OSCE_iES.tb_AgentGuidScanSchedule: 1 rows (42, 3, '" + CoreApiFixture.Agent.ToLower() + "')", sql);
        }

        [Fact]
        public void ADisableWhoseConsoleJobIsNotDeletedLeavesTheScheduleEnabled()
        {
            Assert.Equal(0, (int)Post(@"{ ""Url"": ""V1/Task/SetScanSchedule"", ""TaskType"": 4, ""Payload"": { ""scanScheduleId"": 42, ""status"": 0 } }")["Meta"]["result"]);
            Assert.Contains("dbo.sp_TMCMSDK_DeleteScheduleJob @JobGUID='10B00000-0000-4000-8000-000000000001'", web.SqlLog);
            Assert.Contains("OSCE_iES.sp_ScanSchedule_UpdateStatusById @ScanScheduleId=42, @Status=1", web.SqlLog);
        }

        [Fact]
        public void AScheduleItsServerFailedToDeleteIsKept()
        {
            Post(@"{ ""Url"": ""V1/Task/DeleteScanSchedule"", ""TaskType"": 4, ""Payload"": { ""scanScheduleIds"": [44] } }");
            Assert.Contains("5C500000-0000-4000-8000-000000000044", CoreApiFixture.ManagedLog, StringComparison.OrdinalIgnoreCase);
            Assert.DoesNotContain("sp_ScanSchedule_DeleteRowsByIds", web.SqlLog);
        }

        [Fact]
        public void WithoutLicenceRecordsThePermissionViewShowsNoLicence()
        {
            var content = Post(@"{ ""Url"": ""V1/Task/ShowPermissionCtrl"", ""TaskType"": 4, ""Payload"": {} }", "PUT")["Data"]["Data"]["content"][0]["content"];
            Assert.Equal((-1, 0), ((int)content["licenseMode"], (int)content["licensePeriodInDay"]));
            Assert.Contains("OSCE_iES.sp_ACInfo_GetRows", web.SqlLog);
        }

        const string S = CoreApiFixture.Server, A1 = CoreApiFixture.Agent, A2 = CoreApiFixture.Agent2;

        [Fact]
        public void BothScanListsAnswerTheServersScanRowsWithTheServer()
        {
            foreach (var api in new[] { "ShowScanListByScanSummaryGuid", "ShowScanListByAgentGuidList" })
            {
                var r = Post(@"{ ""Url"": ""V1/Task/" + api + @""", ""TaskType"": 4, ""Payload"": { ""scanType"": [0], ""taskType"": [4], ""scanStatus"": 0, ""pagination"": { ""offset"": 0, ""limit"": 10 } } }", "PUT");
                var rows = r["Data"]["Data"]["content"][0]["content"]["scanEntity"];
                Assert.True(rows is JArray, r.ToString());
                Assert.Equal(new[] { (CoreApiFixture.Summary1, S, "Apex One"), (CoreApiFixture.Summary2, S, "Apex One") },
                    rows.Select(x => ((string)x["scanSummaryGuid"], (string)x["serverGuid"], (string)x["serverName"])));
            }
        }

        [Fact]
        public void DeleteScanAndSetScanSummaryStatusRefuseAGuidNotOfItsIdAndActOnTheirOwn()
        {
            foreach (var (api, info, done) in new[] { ("DeleteScan", @"""actionType"": 2, ""deleteScanInfo""", "sp_ScanSummary_DeleteRowById @ScanSummaryId=2"),
                ("SetScanSummaryStatus", @"""scanSummaryStatus"": 4, ""scanSummaryStatusInfo""", "sp_ScanSummary_UpdateScanSummaryStatusById @CsvScanSummaryId='1,2', @ScanStatus=4") })
            {
                JObject Call(string guid2) => Post(@"{ ""Url"": ""V1/Task/" + api + @""", ""TaskType"": 4, ""Payload"": { ""serverGuid"": [""" + S + @"""], " + info + @": { """ + S + @""": [
                    { ""scanSummaryId"": 1, ""scanSummaryGuid"": """ + CoreApiFixture.Summary1 + @""" }, { ""scanSummaryId"": 2, ""scanSummaryGuid"": """ + guid2 + @""" } ] } } }");
                Assert.Equal(0, (int)Call("5C000000-0000-4000-8000-000000000003")["Meta"]["result"]);
                Assert.DoesNotContain("V1/Task/" + api, CoreApiFixture.ManagedLog);
                Assert.DoesNotContain(done, web.SqlLog);
                Assert.Equal(1, (int)Call(CoreApiFixture.Summary2)["Meta"]["result"]);
                Assert.Contains("POST /officescan_iesconsole/V1/Task/" + api, CoreApiFixture.ManagedLog);
                Assert.Contains(done, web.SqlLog);
            }
        }

        [Fact]
        public void CreateScanWithAnAgentMapReachesTheServerWithItsScanSummaryGuidAndTaskId()
        {
            var r = Post(@"{ ""Url"": ""V1/Task/CreateScan"", ""TaskType"": 4, ""Payload"": { ""name"": ""retro now"", ""scanType"": 0, ""serverGuid"": [""" + S + @"""],
                ""agentGuid"": { """ + S + @""": [""" + A1 + @""", """ + A2 + @"""] }, ""timeRange"": { ""rangeType"": ""all"" }, ""retroCriteria"": { ""keyword"": ""bad.exe"" } } }");
            Assert.True((int)r["Meta"]["result"] == 1, r.ToString());
            var sent = JObject.Parse(CoreApiFixture.ManagedLog.Split('\n').Single(l => l.StartsWith("POST /officescan_iesconsole/V1/Task/CreateScan ")).Split('|')[2]);
            Assert.True(Guid.TryParse((string)sent["TaskId"], out _) && Guid.TryParse((string)sent["Payload"]["scanSummaryGuid"], out _), sent.ToString());
            Assert.Equal(new[] { A1.ToLower(), A2.ToLower() }, sent["Payload"]["agentGuid"].ToObject<string[]>());
            Assert.Contains("OSCE_iES.sp_ScanSummary_CreateRow @ScanSummaryGuid=" + CoreApiFixture.Summary1.ToLower(), web.SqlLog);
        }

        [Fact]
        public void ShowContentAnswersTheContentOfTwoAgents()
        {
            var r = Post(@"{ ""Url"": ""V1/Content/ShowContent"", ""TaskType"": 4, ""TaskId"": ""7A5C0000-0000-4000-8000-000000000001"", ""ContentId"": """",
                ""Payload"": { ""httpApiMethod"": ""POST"", ""serverGuid"": [""" + S + @"""], ""agentGuid"": [""" + A1 + @""", """ + A2 + @"""] } }", "PUT");
            var meta = r["Data"]["Data"]["content"][0]["content"]["agentServerMeta"];
            Assert.True(meta is JArray, r.ToString());
            Assert.Equal(new[] { (A1, "Apex One"), (A2, "Apex One") }, meta.Select(m => ((string)m["agentGuid"], (string)m["serverName"])));
            Assert.Contains(@"""ContentId"": -1", CoreApiFixture.ManagedLog);
        }
    }
}
