using System;
using System.Diagnostics;
using System.IO;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommandTrackingUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIContactGroupsUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIDebugPageUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIMDRBackendUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPITwoFactorAuthUtility;
using AlmeZo.TMCM.Utilities.WebUtilities.WebAPILicenseUtility;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>The Web API back-end resources (053, 062, 085, 095, 107, 033) called as the web layer calls them,
    /// for a signed-in console user, with the SQL Server stand-in answering and SystemConfiguration.xml in the home folder.</summary>
    [Collection("ProductRegistry")]
    public class WebApiResourcesTests : IDisposable
    {
        readonly string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "webres-" + Path.GetRandomFileName())).FullName + "/";
        Process sql;

        static CALLEDOR_MembershipUser User() => new CALLEDOR_MembershipUser("CALLEDOR_MembershipProvider", "U-1", "root", "Administrator",
            "", "Root", "root@example.test", "", "", DateTime.Now, DateTime.Now, true, "", "R-1", 0, "", "", "", UserFrom.Web);

        void Start(string data, string sysConfig = "")
        {
            File.WriteAllText(Path.Combine(home, "data.json"), "{ " + data + " }");
            File.WriteAllText(Path.Combine(home, "SystemConfiguration.xml"),
                $"<Document><MSG><P Name='m_strTMS_InstallPath' Value='{home}'/>{sysConfig}</MSG></Document>");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "HomeDirectory", home);
            sql = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = home, UseShellExecute = false, RedirectStandardOutput = true });
            string conn = $"Data Source=127.0.0.1,{sql.StandardOutput.ReadLine().Split(':')[1]};Initial Catalog=db_ControlManager;User ID=sa;Password=x;Pooling=false";
            // ASP.NET hands WebConnectionStrings the web application's connectionStrings; here the test host's.
            var connections = System.Web.Configuration.WebConfigurationManager.ConnectionStrings;
            connections.Remove("db_CMConnectionString");
            connections.Add(new System.Configuration.ConnectionStringSettings("db_CMConnectionString", conn));
        }

        string Log => File.ReadAllText(Path.Combine(home, "log.txt"));

        public void Dispose() { if (sql != null && !sql.HasExited) sql.Kill(); }

        [Fact]
        public void TwoFactorConfigNeedsAllMailSettingsSavingWritesTheFlagAndAuditsAndNoMailUsersDropEmptyNames()
        {
            // TwoFactorAuthDatabaseUtility keeps the first connection string it reads, so one server answers every 2FA call.
            Start(@"""procedures"": { ""sp_InsertAuditUserEvent"": { ""return"": 5 },
                ""dbo.sp_2FA_QueryNoMailUserList"": { ""results"": [ { ""columns"": [""UserName nvarchar(64)""], ""rows"": [[""alice""], [""""], [null], [""bob""]] } ] } }",
                "<P Name='m_2FA_iEnable' Value='1'/><P Name='m_strSMTPServerName' Value='127.0.0.1'/><P Name='m_strSMTPServerPort' Value='0'/><P Name='m_strAdminEMailAddress' Value='a@b.test'/>");
            var res = new TwoFactorAuthResource(User());
            var cfg = JObject.Parse(res.QueryTwoFactorAuthConfig());
            Assert.True((bool)cfg["data"]["Enable"]);
            Assert.False((bool)cfg["data"]["SMTPEnable"]); // port 0 turns mail off
            Assert.Equal("1", (string)cfg["Meta"]["Result"]);

            // The module keeps the first event file it is given (process-wide): start from none and leave none behind.
            var wrapper = typeof(AlmeZo.CALLEDOR.Utilities.WebUtilities.AuditUtilityModule).GetField("m_auditUserEventWrapper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            wrapper.SetValue(null, null);
            AlmeZo.CALLEDOR.Utilities.WebUtilities.AuditUtilityModule.InitAuditUtilityModule(Path.Combine(ProgramRunner.Root, "WebApp", "App_Data", "AuditUserEventLog.xml"));
            try { Assert.Equal("1", (string)JObject.Parse(res.SaveTwoFactorAuthConfig("{\"Enable\":false}"))["Meta"]["Result"]); }
            finally { wrapper.SetValue(null, null); }
            Assert.Contains("Name=\"m_2FA_iEnable\" Value=\"0\"", File.ReadAllText(Path.Combine(home, "SystemConfiguration.xml")));
            Assert.Contains("@EventType=10002, @UserGuid='U-1', @UserID='root'", Log);

            var users = JObject.Parse(res.QueryNoMailUserList())["data"]["Users"];
            Assert.Equal(new[] { "alice", "bob" }, users.ToObject<string[]>());
            Assert.Contains("sp_2FA_QueryNoMailUserList", Log);
        }

        [Fact]
        public void ContactGroupListMarksConfiguredDefaultsUndeletable()
        {
            Start(@"""statements"": { ""SELECT GROUP_ID FROM tb_NtfUserGROUP"": { ""results"": [ { ""columns"": [""GROUP_ID nvarchar(64)""], ""rows"": [[""(G)Admins""], [""(G)Ops""]] } ] } }",
                "<P Name='m_strContactGroups_DefaultGroups' Value='Admins'/>");
            string json = new ContactGroupsDataResource().GetGroupList();
            var groups = JObject.Parse(json)["Data"]["groups"];
            Assert.Equal("Admins", (string)groups[0]["id"]); // the (G) mark is taken off
            Assert.Equal("0", (string)groups[0]["isDeletable"]);
            Assert.Equal("1", (string)groups[1]["isDeletable"]);
            Assert.Contains("SELECT GROUP_ID FROM tb_NtfUserGROUP ORDER BY GROUP_ID;", Log);
        }

        [Fact]
        public void MdrPendingTasksComeFromTheProcedureWithPaging()
        {
            Start(@"""procedures"": { ""sp_MDR_QueryPendingTaskList"": { ""output"": { ""@TotalRecords"": 1 }, ""results"": [ { ""columns"": [""WARNING_CNT int"", ""TaskID varchar(20)"", ""Description nvarchar(50)"", ""TaskType varchar(10)"",
                ""TargetType int"", ""ExtraInfo nvarchar(50)"", ""CreateTime datetime"", ""ExpirationTime datetime"", ""PendingCount int""],
                ""rows"": [[2, ""T-1"", ""Isolate host"", ""1"", 1, ""[\""a.exe\""]"", ""2026-01-02 03:04:05"", ""2026-01-03 03:04:05"", 3]] } ] } }");
            string json = new MDRBackendResource(User()).QueryPendingTaskInfoList(1, 10);
            var root = JObject.Parse(json);
            Assert.Equal("T-1", (string)root["Data"][0]["TaskID"]);
            Assert.Equal(new[] { "a.exe" }, root["Data"][0]["FileCollection"].ToObject<string[]>());
            Assert.Equal(1, (int)root["TotalTaskCount"]);
            Assert.Equal("1", (string)root["Meta"]["Result"]);
            Assert.Contains("sp_MDR_QueryPendingTaskList @Page=1, @PageSize=10", Log);
        }

        [Fact]
        public void IssuedCommandListPassesTheFilterToTheProcedure()
        {
            Start(@"""procedures"": { ""sp_CommandTracking_QueryCommandTracking"": { ""output"": { ""@TotalRecords"": 0 }, ""results"": [ { ""columns"": [""CT_ID int""], ""rows"": [] } ] } }");
            string json = new CommandTrackingResource(User()).QueryIssuedCommandList("{\"time_type\":\"0\",\"message_id\":\"0\",\"search_status\":[\"1\"],\"search_user\":\"root\",\"order_by\":\"TriggerTime\",\"order_direction\":\"DESC\",\"page_num\":\"1\",\"page_size\":\"10\"}");
            var root = JObject.Parse(json);
            Assert.Equal("1", (string)root["Meta"]["Result"]);
            Assert.Equal("0", (string)root["data"]["pages"]["total_records"]);
            Assert.Contains("@MessageID=0, @UserName='root', @Status=1, @OrderBy='TriggerTime', @OrderDirection='DESC', @StartRow=0, @EndRow=10", Log);
                    }

        [Fact]
        public void IssuedCommandListAnswersADatabaseErrorWhenTheProcedureFails()
        {
            Start(@"""procedures"": { ""sp_CommandTracking_QueryCommandTracking"": { ""error"": ""Timeout expired"" } }");
            // The utility keeps the first connection string it reads (process-wide): start from none and leave none behind.
            var cached = typeof(CommandTrackingDatabaseUtility).GetField("m_strConn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            cached.SetValue(null, null);
            string json;
            try { json = new CommandTrackingResource(User()).QueryIssuedCommandList("{\"time_type\":\"0\",\"message_id\":\"0\",\"search_status\":[\"1\"],\"search_user\":\"root\",\"order_by\":\"TriggerTime\",\"order_direction\":\"DESC\",\"page_num\":\"1\",\"page_size\":\"10\"}"); }
            finally { cached.SetValue(null, null); }
            var root = JObject.Parse(json);
            Assert.Equal("0", (string)root["Meta"]["Result"]);
            Assert.Equal(((int)CommandTrackingGenericError.DBError).ToString(), (string)root["Meta"]["ErrorCode"]);
        }

        [Fact]
        public void DebugPageListsTheCmdHandlersOfItsXmlAfterAll()
        {
            Start("\"statements\": { }");
            File.WriteAllText(Path.Combine(home, "CmdProcessorEventHandler.xml"), "<CmdProcessorEventHandler><Handler Filename='H1.dll'/><Handler Filename='H2.dll'/></CmdProcessorEventHandler>");
            string json = new DebugPageResource(User()).GetCmdHandlerList();
            Assert.Equal(new[] { "All", "H1.dll", "H2.dll" }, JObject.Parse(json)["data"]["Handlers"].ToObject<string[]>());
        }

        [Fact]
        public void LicenceInfoWithoutAnInstalledLicenceAnswersAnError()
        {
            Start("\"statements\": { }");
            string json = new LicenseResource(new TMCM_MembershipUser { UserGuid = "U-1", UserName = "root" }).GetTmcmPRInfo();
            // No licence is installed (no PR profile, licence API stand-in refuses): the code's own error path answers.
            var root = JObject.Parse(json);
            Assert.Equal("0", (string)root["Meta"]["Result"]);
            Assert.Equal(((int)AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared.GeneralError.Exception).ToString(), (string)root["Meta"]["ErrorCode"]);
            Assert.Equal(JTokenType.Null, root["Data"]["TMCM"].Type);
        }
    }
}
