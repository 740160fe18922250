using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using AlmeZo.CALLEDOR.Utilities.ACKeyUtility;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Xunit;

namespace Security.Tests
{
    /// <summary>015: ACKeyUtility (deploy items for an activation code, command tracking) and CLPUtility on stubs/SqlServer.</summary>
    public class ACKeyUtilityTests : StandInDatabaseTest
    {
        public ACKeyUtilityTests() : base("ackey-") { }

        /// <summary>The data file: sp_GetLicenseCommandType and sp_License_IsProfileUnchanged return these values; a tb_ServerList row when asked.</summary>
        static string Data(int commandType, int unchanged, bool serverRow) =>
            "{ \"procedures\": { \"sp_GetLicenseCommandType\": { \"return\": " + commandType + " }, \"sp_License_IsProfileUnchanged\": { \"return\": " + unchanged + " } },"
            + " \"statements\": { \"FROM tb_ACInfo\": { \"results\": [ { \"columns\": [\"Profile nvarchar(max)\"], \"rows\": [[\"P&1\"]] } ] }"
            + (serverRow ? ", \"FROM tb_ServerList\": { \"results\": [ { \"columns\": [\"Username nvarchar(64)\", \"Password nvarchar(256)\", \"ProductID int\", \"Port int\", \"Protocol nvarchar(8)\", \"ServerName nvarchar(256)\"],"
                + " \"rows\": [[\"adm\", \"" + new EncryptDecrypt().NewEncryptStr("p&w") + "\", 15, 4343, \"https\", \"https://10.0.0.5:4343/\"]] } ] }" : "")
            + " } }";

        /// <summary>Renew: one request per product from its tb_ServerList row (password decrypted) and the code's profile; other command types are dropped.</summary>
        [Fact]
        public void DeployItemsCarryTheRenewRequestAndDropOtherCommandTypes()
        {
            string conn = StartDatabase(Data(1, 0, true));
            var items = new ACKeyUtility(conn, "root", "AC-1", "g1,g2").GetDeployItems();

            Assert.Equal(new[] { "g1", "g2" }, items.Select(i => i.entityGuid));
            Assert.All(items, i => { Assert.Equal(ACKeyUtility.DeployItem.CMD_ID_RENEW, i.licenseCmdID); Assert.Null(i.result); });
            string settings = "{\r\n  \"settings\": {\r\n    \"AC\": \"AC-1\",\r\n    \"LicenseProfile\": \"P&1\"\r\n  }\r\n}".Replace("\r\n", Environment.NewLine);
            Assert.Equal("act=command&commandtype=command_pr_renew_request&ApplyToServer=1&DynamicGetData=1&ServerID=g1&TargetServerIP=10.0.0.5"
                + "&TargetPort=4343&TargetProtocol=https&ProductID=15&ID=adm&Password=p%26w&Settings=" + Uri.EscapeDataString(settings),
                Encoding.ASCII.GetString(items[0].encodedParameters));
            Assert.Contains("sp_GetLicenseCommandType @EntityGuid='g2', @AC='AC-1'", Log);
            Assert.Contains("sp_License_IsProfileUnchanged @EntityGuid='g1', @AC='AC-1'", Log);

            File.WriteAllText(Path.Combine(dir, "data.json"), Data(7, 0, true));
            Assert.Empty(new ACKeyUtility(conn, "root", "AC-1", "g1").GetDeployItems());
        }

        /// <summary>In a web request: a renew whose profile is unchanged is skipped, a product without a tb_ServerList row
        /// fails, each with its message from ~/App_Data/StringTable.xml.</summary>
        [Fact]
        public void UnchangedProfileIsSkippedAndUnregisteredProductFails()
        {
            string conn = StartDatabase(Data(1, 1, true));
            Directory.CreateDirectory(Path.Combine(dir, "App_Data"));
            File.WriteAllText(Path.Combine(dir, "App_Data", "StringTable.xml"), "<StringTables><Language Type=\"en-US\"><Category Type=\"SLF_PRODUCT_TVCS\"><StringTable Name=\"UiString\">"
                + "<String ID=\"ID_ERR_LICENSE_PROFILE_UNCHANGED\" DisplayName=\"unchanged\"/><String ID=\"ID_ERR_NO_ENTRY\" DisplayName=\"no entry\"/></StringTable></Category></Language></StringTables>");
            File.WriteAllText(Path.Combine(dir, "data2.json"), Data(2, 1, false));
            var answers = WebBackEndLibrariesTests.AspNetDomain.Create(dir).Run(conn, () =>
            {
                string c = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["db_CMConnectionString"].ConnectionString;
                var skipped = new ACKeyUtility(c, "root", "AC-1", "g1").GetDeployItems().Single();
                string app = System.Web.HttpRuntime.AppDomainAppPath;
                File.Copy(Path.Combine(app, "data2.json"), Path.Combine(app, "data.json"), true);
                var failed = new ACKeyUtility(c, "root", "AC-1", "g2").GetDeployItems().Single();
                return new[] { skipped.result.ErrCode, skipped.result.Message, skipped.licenseCmdID.ToString(), failed.result.ErrCode, failed.result.Message,
                    failed.licenseCmdID.ToString(), (failed.encodedParameters == null).ToString() };
            });
            Assert.Equal(new[] { CommandTrackingStatus.CTS_Skip, "unchanged", "1127", CommandTrackingStatus.CTS_Failure, "no entry", "1129", "True" }, answers);
        }

        /// <summary>One command and one command item per deployed item: a skip counts as a success, a failure as a failure.</summary>
        [Fact]
        public void CommandTrackingCountsSkipAsSuccessAndFailureAsFailure()
        {
            var ack = new ACKeyUtility(StartDatabase("{}"), "root", "AC-1", "g1");
            ack.WriteToCommandTracking("root", "AC-1", new ACKeyUtility.DeployItem { entityGuid = "g1", licenseCmdID = 1127,
                result = new DeployResult(CommandTrackingStatus.CTS_Skip, "unchanged", "ERR") }, "11111111-1111-1111-1111-111111111111");
            ack.WriteToCommandTracking("root", "AC-1", new ACKeyUtility.DeployItem { entityGuid = "g2", licenseCmdID = 1129,
                result = new DeployResult(CommandTrackingStatus.CTS_Failure, "no entry", "ERR") });

            var lines = Log.Split('\n').Where(l => l.StartsWith("sp_Create")).ToArray();
            Assert.Equal(4, lines.Length);
            Assert.Contains("@cmdid='11111111-1111-1111-1111-111111111111'", lines[0]);
            Assert.Contains("@CT_UserAccessID='root'", lines[0]);
            Assert.Contains("@CT_MessageID=1127", lines[0]);
            Assert.Contains("@CT_TotalSuccess=1, @CT_TotalFailure=0", lines[0]);
            Assert.Contains("@cmdid='11111111-1111-1111-1111-111111111111'", lines[1]);
            Assert.Contains("@CIT_ReceiverID='g1', @CIT_MessageID=1127, @CIT_Status=130, @CIT_ErrorDescription='unchanged'", lines[1]);
            Assert.Contains("@CT_TotalSuccess=0, @CT_TotalFailure=1", lines[2]);
            Assert.Contains("@CIT_Status=990", lines[3]);
            Assert.Contains("@CIT_Parameters='AC-1'", lines[3]);
        }

        /// <summary>CLPUtility: the ServerID of the product 31100 entry, or "" when there is none.</summary>
        [Fact]
        public void ScoGuidIsTheServerIdOfProduct31100()
        {
            string conn = StartDatabase("{ \"statements\": { \"WHERE ProductID = 31100\": { \"results\": [ { \"columns\": [\"ServerID char(36)\"], \"rows\": [[\"SCO-1\"]] } ] } } }");
            Assert.Equal("SCO-1", new CLPUtility(conn).GetSCOGuid());
            File.WriteAllText(Path.Combine(dir, "data.json"), "{}");
            Assert.Equal("", new CLPUtility(conn).GetSCOGuid());
        }
    }
}
