using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Xunit;

namespace Security.Tests
{
    /// <summary>sCloudProcessor.NET's (139) generic schedule task proxy (CommonProxyTask.ProxyTask, internal to the program,
    /// so called by reflection) against the SQL Server stand-in and the console's task controller (CloudServer). It reads the
    /// machine registry (SystemConfiguration.xml's folder) and may be the first in the process to use System.Web's HttpUtility,
    /// whose start-up under Mono deadlocks with a log4net configuration read on another thread.</summary>
    [Collection("ProductRegistry")]
    public class ProxyTaskTests
    {
        static (string sql, string cloud) RunProxyTask(string serverRows)
        {
            var dir = CloudProcessorTests.TempDir();
            var ed = new EncryptDecrypt();
            using (var cloud = CloudProcessorTests.Start("CloudServer.exe", dir, "cloud.json", @"{ ""POST /WebApp/widget/task_controller.php"": { ""body"": ""1"" } }", out string cloudPort))
            using (var sql = CloudProcessorTests.Start("SqlServer.exe", dir, "data.json", @"{ ""procedures"": {
                ""sp_Policy_GetServer"": { ""results"": [ { ""columns"": [""ServerType int"", ""Password nvarchar(200)"", ""ProxyEnable nvarchar(9)"", ""ProxyServerName nvarchar(50)"",
                    ""ProxyPort nvarchar(9)"", ""ProxyProtocol nvarchar(9)"", ""ProxyUserID nvarchar(50)"", ""ProxyPassword nvarchar(200)"", ""Others nvarchar(200)""], ""rows"": [" + serverRows.Replace("PPW", ed.NewEncryptStr("ppw")) + @"] } ] },
                ""sp_Policy_GetConnectionInfo"": { ""results"": [ { ""columns"": [""sCloudProtocol varchar(8)"", ""sCloudServer varchar(64)"", ""sCloudPort varchar(8)""], ""rows"": [[""http"", ""127.0.0.1"", """ + cloudPort + @"""]] } ] } } }", out string sqlPort))
            {
                try
                {
                    var task = new DataTable();
                    foreach (var c in new[] { "ID", "ScheduleID", "ScheduleName", "Target", "Parameters" }) task.Columns.Add(c);
                    task.Columns.Add("LastUpdateUTCTime", typeof(DateTime));
                    task.Rows.Add("7", "S7", "SyncProduct", "CMD_SYNC", "ServerID=S-1&Password=" + HttpUtility.UrlEncode(ed.NewEncryptStr("secret")), new DateTime(2024, 1, 2));
                    Assembly.LoadFrom(Path.Combine(ProgramRunner.Root, "bin", "sCloudProcessor.NET.exe"))
                        .GetType("AlmeZo.CALLEDOR.sCloudProcessor.CommonSender.CommonProxyTask").GetMethod("ProxyTask")
                        .Invoke(null, new object[] { $"Data Source=127.0.0.1,{sqlPort};Initial Catalog=db_ControlManager;User ID=sa;Password=x;Pooling=false", task, "9" });
                    string Read(string f) => File.Exists(Path.Combine(dir, f)) ? File.ReadAllText(Path.Combine(dir, f)) : "";
                    return (Read("SqlServer.exe.log"), Read("CloudServer.exe.log"));
                }
                finally { cloud.Kill(); sql.Kill(); }
            }
        }

        [Fact]
        public void AScheduleTaskGoesToTheTaskControllerWithItsServersProxyAndPlainPasswords()
        {
            var (_, cloud) = RunProxyTask(@"[15, """", ""1"", ""proxy.local"", ""8080"", ""http"", ""pu"", ""PPW"", """"]");
            var post = cloud.Split('\n').First(l => l.StartsWith("POST /WebApp/widget/task_controller.php |"));
            var form = HttpUtility.ParseQueryString(post.Substring(post.LastIndexOf(" | ") + 3));
            Assert.Equal("7", form["ScheduleTaskIDNumber"]);
            Assert.Equal("CMD_SYNC", form["Target"]);
            Assert.Equal("2024-01-02T00:00:00.0000000Z", form["LastUpdateUTCTime"]);
            var parameters = HttpUtility.ParseQueryString(form["Parameters"]);
            Assert.Equal("secret", parameters["Password"]);
            Assert.Equal("proxy.local", parameters["ProxyServerName"]);
            Assert.Equal("ppw", parameters["ProxyPassword"]);
        }

        [Fact]
        public void TheTaskOfADeletedServerIsDeletedAndNotSent()
        {
            var (sql, cloud) = RunProxyTask("");
            Assert.Contains("sp_GenericScheduleTask_DeleteWithRetryTime @ScheduleID='S7'", sql);
            Assert.Contains("sp_GenericScheduleTask_SetStatus @ScheduleID='9', @Status=1", sql);
            Assert.DoesNotContain("task_controller", cloud);
        }
    }
}
