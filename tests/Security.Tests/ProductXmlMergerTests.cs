using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Security.Tests
{
    public class ProductXmlMergerTests
    {
        static string Dir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pxm-" + Path.GetRandomFileName())).FullName;

        static string Write(string dir, string rel, string text)
        {
            var path = Path.Combine(dir, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        static XDocument Merge(string type, string main, string products, string l10n = "")
        {
            var (code, output) = ProgramRunner.Run("ProductXmlMerger.exe", $"{type} \"{main}\" \"{products}\" {l10n}");
            Assert.Equal(0, code);
            return XDocument.Load(main);
        }

        const string T = "SELDEVEX_PRODUCT_TVCS";
        // A product value set new to the merge is copied attribute by attribute: all must be there.
        const string VS = " GenType='0' IdMappingCategory='' StrTableCategory='' RunAs='' GenCode=''";

        [Theory]
        [InlineData("PermissionControl", "<tmcm><UIs><pages><page ID='1'><component elementID='b' type='button'/></page></pages></UIs><RestfulResources><resource MenuID='1' Path='/a' Method='GET' Action='x'/></RestfulResources></tmcm>",
            "PermissionControl.xml", "<tmcm><UIs><pages/></UIs><RestfulResources><resource MenuID='2' Path='/b' Method='POST' Action='y'/></RestfulResources></tmcm>", "", "//resource[@Path='/b']", "//component[@elementID='b']")]
        [InlineData("IDMapping", "<IDMapping><Category Type='" + T + "'><TableMapping/><IDMappingTable Name='T1'><MapItem Name='one' ID='1'/></IDMappingTable><MessageIDMappingTable/></Category></IDMapping>",
            "IDMapping.xml", "<IDMapping><Category Type='" + T + "'><IDMappingTable Name='T1'><MapItem Name='two' ID='2'/></IDMappingTable><IDMappingTable Name='T2'/></Category></IDMapping>", "", "//IDMappingTable[@Name='T1']/MapItem[@ID='2']", "//IDMappingTable[@Name='T2']")]
        [InlineData("UIMeta", "<InformationMetaDatas><InformationMetaData ProductID='" + T + "'><ValueSets><ValueSet ValueSetID='V1'><ValueItem id='1'/></ValueSet></ValueSets><OperatorAssociations><OperatorAssociation id='O1' DefaultOpID='1'><OperatorItem id='1'/></OperatorAssociation></OperatorAssociations></InformationMetaData></InformationMetaDatas>",
            "UIMeta.xml", "<InformationMetaDatas><InformationMetaData ProductID='" + T + "'><ValueSets><ValueSet ValueSetID='V1'" + VS + "><ValueItem id='2'/></ValueSet><ValueSet ValueSetID='V2'" + VS + "/></ValueSets></InformationMetaData></InformationMetaDatas>", "", "//ValueSet[@ValueSetID='V1']/ValueItem[@id='2']", "//OperatorAssociation[@DefaultOpID='1']/OperatorItem")]
        [InlineData("Auditing", "<TMCM><EVENT EVENT_ID='1' Description='Log on'/></TMCM>",
            "en_US/AuditUserEventLog.xml", "<TMCM><EVENT EVENT_ID='50' Description='A'/></TMCM>", "en_US", "//EVENT[@EVENT_ID='50']", "//EVENT[@EVENT_ID='1']")]
        [InlineData("StringTable", "<StringTables><Language Type='en_US'><Category Type='" + T + "'><StringTable Name='Ui'><String ID='A'/></StringTable></Category></Language></StringTables>",
            "en_US/StringTable.xml", "<StringTables><Language Type='en_US'><Category Type='" + T + "'><StringTable Name='Ui'><String ID='B'/></StringTable></Category></Language></StringTables>", "en_US", "//StringTable[@Name='Ui']/String[@ID='B']", "//String[@ID='A']")]
        public void MergesProductEntriesIntoTheMainFile(string type, string mainXml, string productFile, string productXml, string l10n, string added, string kept)
        {
            var dir = Dir();
            var main = Write(dir, "main.xml", mainXml);
            Write(dir, "products/A/" + productFile, productXml);
            var merged = Merge(type, main, Path.Combine(dir, "products"), l10n);
            Assert.NotNull(System.Xml.XPath.Extensions.XPathSelectElement(merged, added));
            Assert.NotNull(System.Xml.XPath.Extensions.XPathSelectElement(merged, kept));
        }

        [Fact]
        public void AnIdAlreadyInTheMainFileLeavesItUnwritten()
        {
            var dir = Dir();
            var xml = "<IDMapping><Category Type='" + T + "'><TableMapping/><IDMappingTable Name='T1'><MapItem Name='one' ID='1'/></IDMappingTable><MessageIDMappingTable/></Category></IDMapping>";
            var main = Write(dir, "IDMapping.xml", xml);
            Write(dir, "p/A/IDMapping.xml", xml.Replace("<MapItem Name='one' ID='1'/>", "<MapItem Name='uno' ID='1'/><MapItem Name='two' ID='2'/>"));
            Merge("IDMapping", main, Path.Combine(dir, "p"));
            Assert.Equal(xml, File.ReadAllText(main));
        }

        [Fact]
        public void ScheduleJobRenumbersAllJobsAndAddsALoggerPerFile()
        {
            var dir = Dir();
            var main = Write(dir, "main/CMEFSchedulerSetting.xml", "<ScheduleJobSetting><Job id='7' name='M' start='3'><Schedule cron_exp='0 0 * * *'/><JobStep id='5' name='s' type='2'>M.Run</JobStep></Job></ScheduleJobSetting>");
            var config = Write(dir, "main/CMEFScheduler.NET.exe.config", "<configuration><log4net/></configuration>");
            Write(dir, "p/ProdA/CMEFSchedulerSetting.xml", "<ScheduleJobSetting><Job id='1' name='A' start='1'><JobStep id='9' name='a' type='2' dllName='A.dll'>A.Run</JobStep></Job></ScheduleJobSetting>");
            var jobs = Merge("ScheduleJob", main, Path.Combine(dir, "p")).Root.Elements("Job").ToList();
            Assert.Equal(new[] { "1", "2" }, jobs.Select(j => (string)j.Attribute("id")));
            Assert.All(jobs, j => Assert.Equal("1", (string)j.Attribute("start")));
            var step = jobs[1].Element("JobStep");
            Assert.Equal(("1", "1", "2", "3", "A.dll", "A.Run"), ((string)step.Attribute("id"), (string)step.Attribute("type"), (string)step.Attribute("on_success_action"), (string)step.Attribute("on_fail_action"), (string)step.Attribute("dllName"), step.Value));
            var appenders = XDocument.Load(config).Descendants("appender").Select(a => (string)a.Element("file").Attribute("value"));
            Assert.Equal(new[] { @"DebugLog\CMEFScheduler_main.log", @"DebugLog\CMEFScheduler_ProdA.log" }, appenders);
        }

        [Fact]
        public void ScheduleJobSettingAndLogPurgeAppendStepsAfterTheExistingOnes()
        {
            var dir = Dir();
            var main = Write(dir, "Schedule.xml", "<ScheduleJobSetting><Job id='3'><JobStep id='1' name='first' type='2'>sp_first</JobStep></Job><Job id='11'><JobStep id='1' name='sp_old' type='2'>sp_old</JobStep></Job></ScheduleJobSetting>");
            Write(dir, "p/A/ApexCentralScheduleJobSetting.xml", "<ScheduleJobSetting><Job id='3'><JobStep type='1' name='f' functionName='A.F' dllName='A.dll'/><JobStep type='5' name='skip' functionName='no'/><JobStep type='2' name='sp' functionName='sp_a'/></Job><Job id='99'><JobStep type='2' name='x' functionName='sp_x'/></Job></ScheduleJobSetting>");
            Write(dir, "p/A/DataPurgeSPList.txt", "sp_old.sql\nsp_new.sql\n");
            Write(dir, "p/B/DataPurgeSPList.txt", "sp_new\n");

            var job3 = Merge("ScheduleJobSetting", main, Path.Combine(dir, "p")).Root.Elements("Job").First().Elements("JobStep").ToList();
            Assert.Equal(new[] { "1:sp_first:", "2:A.F:A.dll", "3:sp_a:" }, job3.Select(s => $"{s.Attribute("id").Value}:{s.Value}:{(string)s.Attribute("dllName")}"));

            var doc = Merge("LogPurge", main, Path.Combine(dir, "p"));
            var purge = doc.Root.Elements("Job").Single(j => (string)j.Attribute("id") == "11").Elements("JobStep");
            Assert.Equal(new[] { "1:sp_old", "2:sp_new" }, purge.Select(s => s.Attribute("id").Value + ":" + s.Value));
            Assert.DoesNotContain(doc.Descendants("Job"), j => (string)j.Attribute("id") == "99");
        }

        [Fact]
        public void LoggerAddsARollingFileAppenderTwoFoldersUp()
        {
            var dir = Dir();
            var config = Write(dir, "web.config", "<configuration><log4net/></configuration>");
            var log4net = Merge("Logger", config, "ProdA").Root.Element("log4net");
            Assert.Equal(@"..\..\DebugLog\WebUI_ProdA.log", (string)log4net.Element("appender").Element("file").Attribute("value"));
            Assert.Equal("Appender_ProdA", (string)log4net.Element("logger").Element("appender-ref").Attribute("ref"));
        }

        [Fact]
        public void StringTableWithoutL10NTypeChangesNothing()
        {
            var dir = Dir();
            var xml = "<StringTables><Language Type='en_US'/></StringTables>";
            var main = Write(dir, "StringTable.xml", xml);
            Write(dir, "p/en_US/StringTable.xml", xml);
            var (code, output) = ProgramRunner.Run("ProductXmlMerger.exe", $"StringTable \"{main}\" \"{Path.Combine(dir, "p")}\"");
            Assert.Equal(0, code);
            Assert.Contains("Need input params of [L10NType]", output);
            Assert.Equal(xml, File.ReadAllText(main));
        }
    }
}
