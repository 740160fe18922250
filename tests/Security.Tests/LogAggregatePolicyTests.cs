using System;
using System.Diagnostics;
using System.IO;
using AlmeZo.CALLEDOR.Utilities.LogAggregateModule;
using Xunit;

namespace Security.Tests
{
    /// <summary>012's LogAggregatePolicy (COM-visible; here called as the class it is) against the SQL stand-in.</summary>
    public class LogAggregatePolicyTests
    {
        const string R1 = "11111111-1111-1111-1111-111111111111", R2 = "22222222-2222-2222-2222-222222222222";

        static string Table(string name, string columns, string rows) =>
            $@"""SELECT * FROM {name}"": {{ ""results"": [ {{ ""table"": ""{name}"", ""keys"": [""RuleID""], ""columns"": [{columns}], ""rows"": [{rows}] }} ] }}";

        [Fact]
        public void GetMatchGivesTheEnabledRuleOfLowestPriorityWhoseScopeHoldsTheEntity()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lagg-" + Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(dir, "data.json"), "{ \"statements\": { " + string.Join(", ",
                Table("tb_LogAggregatePolicy", @"""RuleID uniqueidentifier"", ""Priority int"", ""Name nvarchar(64)"", ""Enabled bit"", ""Comment nvarchar(64)""",
                    $@"[""{R1}"", 1, ""first"", false, """"], [""{R2}"", 2, ""second"", true, """"]"),
                Table("tb_LogAggregateTargetProduct", @"""RuleID uniqueidentifier"", ""ProductType int""", $@"[""{R1}"", 0], [""{R2}"", 15]"),
                Table("tb_LogAggregateTargetScope", @"""RuleID uniqueidentifier"", ""NodeID nvarchar(36)"", ""NodeType int""", $@"[""{R1}"", ""N1"", 1], [""{R2}"", ""N1"", 1]"),
                Table("tb_LogAggregateRuleSetting", @"""RuleID uniqueidentifier"", ""LogID int"", ""LogSetting int""", "")) +
                " }, \"procedures\": { \"sp_IsEntityParentOrSelf\": { \"output\": { \"@Result\": true } } } }");
            using (var server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    string port = server.StandardOutput.ReadLine().Split(':')[1];
                    ILogAggregatePolicy policy = new LogAggregatePolicy();
                    policy.InitData($"Data Source=127.0.0.1,{port};Initial Catalog=db_ControlManager;User ID=sa;Password=x");
                    Assert.Equal(2, policy.Count);
                    // rule 1 (all products, priority 1) is disabled: rule 2 of product 15 is the match
                    Assert.Equal(new Guid(R2), policy.GetMatch(15, "E1").ruleID);
                    Assert.Null(policy.GetMatch(7, "E1"));
                    Assert.Contains("sp_IsEntityParentOrSelf @ParentGuid='N1', @Guid='E1'", File.ReadAllText(Path.Combine(dir, "log.txt")));
                }
                finally { server.Kill(); }
            }
        }
    }
}
