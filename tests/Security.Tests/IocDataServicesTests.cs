using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIIOCsUtility;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>099: the OpenIOC / STIX / YARA data services called as the web layer calls them (signed-in user, raw request
    /// JSON), the SQL Server stand-in answering, the string and ID tables under the install path of SystemConfiguration.xml.</summary>
    [Collection("ProductRegistry")]
    public class IocDataServicesTests : IDisposable
    {
        readonly string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ioc-" + Path.GetRandomFileName())).FullName + "/";
        Process sql;
        static readonly string A = new string('A', 40), B = new string('B', 40);
        static readonly System.Reflection.FieldInfo AuditEvents = typeof(AuditUtilityModule).GetField("m_auditUserEventWrapper",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

        static CALLEDOR_MembershipUser User() => new CALLEDOR_MembershipUser("CALLEDOR_MembershipProvider", "U-1", "root", "Administrator",
            "", "Root", "root@example.test", "", "", DateTime.Now, DateTime.Now, true, "", "R-1", 0, "", "", "", UserFrom.Web);

        void Start(string data)
        {
            File.WriteAllText(home + "data.json", "{ \"procedures\": { \"sp_InsertAuditUserEvent\": { \"return\": 5 }, " + data + " } }");
            // the shipped sample home's settings (with its upload limits), under this test's install path
            File.WriteAllText(home + "SystemConfiguration.xml", File.ReadAllText(Path.Combine(ProgramRunner.Root, "122_AlmeZo", "home", "SystemConfiguration.xml"))
                .Replace("<MSG Type='TVCS_SYSTEM_CONFIGURATION'>", $"<MSG><P Name='m_strTMS_InstallPath' Value='{home}'/>"));
            // The code's paths end in WebUI\WebApp\App_Data\X: Mono's XML reader takes the backslashes as folders, the
            // file watcher and Directory.GetFiles as one name, so both are there.
            string appData = Directory.CreateDirectory(home + "WebUI/WebApp/App_Data").FullName + "/";
            // the shipped ID and string tables, schemas and YARA compiler stand-in (WebApp/Bin/yara32.exe), under both paths
            string web = Path.Combine(ProgramRunner.Root, "WebApp");
            foreach (string f in new[] { "IDMapping.xml", "StringTable.xml" })
                foreach (string to in new[] { appData + f, home + @"WebUI\WebApp\App_Data\" + f })
                    File.Copy(Path.Combine(web, "App_Data", f), to);
            // the STIX schema folders are read as STIX\v1.2, cyBox\objects and cyBox\external
            string v12 = "App_Data/IOCsSchema/STIX/v1.2/", stix = Directory.CreateDirectory(home + @"WebUI\WebApp\App_Data\IOCsSchema/STIX\v1.2").FullName + "/";
            foreach (var (link, target) in new[] { (appData + "IOCsSchema", "App_Data/IOCsSchema"), (stix + "../OpenIOC", "App_Data/IOCsSchema/OpenIOC"),
                (stix + @"cyBox\objects", v12 + "cyBox/objects"), (stix + @"cyBox\external", v12 + "cyBox/external"),
                (home + "WebUI/WebApp/Bin", "Bin"), (home + @"WebUI\WebApp\Bin", "Bin") }.Concat(Directory.GetFileSystemEntries(Path.Combine(web, v12)).Select(e => (stix + Path.GetFileName(e), e))))
                Process.Start("ln", $"-s \"{Path.Combine(web, target)}\" \"{link}\"").WaitForExit();
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "HomeDirectory", home);
            sql = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = home, UseShellExecute = false, RedirectStandardOutput = true });
            string conn = $"Data Source=127.0.0.1,{sql.StandardOutput.ReadLine().Split(':')[1]};Initial Catalog=db_ControlManager;User ID=sa;Password=x;Pooling=false";
            var connections = System.Web.Configuration.WebConfigurationManager.ConnectionStrings;
            connections.Remove("db_CMConnectionString");
            connections.Add(new System.Configuration.ConnectionStringSettings("db_CMConnectionString", conn));
            // The audit module keeps the first event file it is given (process-wide): the shipped one, and none left behind.
            AuditEvents.SetValue(null, null);
            AuditUtilityModule.InitAuditUtilityModule(Path.Combine(web, "App_Data", "AuditUserEventLog.xml"));
        }

        string Log => File.ReadAllText(home + "log.txt");

        public void Dispose()
        {
            AuditEvents.SetValue(null, null);
            if (sql != null && !sql.HasExited) sql.Kill();
        }

        const string FileColumns = @"""columns"": [""FileHashID varchar(40)"", ""FileName nvarchar(256)"", ""FileContent_BASE64 varchar(max)"", ""UploadedTime datetime"",
            ""UploadedFrom int"", ""UploadedBy nvarchar(64)"", ""ExtractingStatus int"", ""Title nvarchar(64)"", ""ShortDesc nvarchar(64)""]";

        [Fact]
        public void FilingCabinetListsThePageAndTheTotalFromTheProcedure()
        {
            Start(@"""sp_IOCs_QueryYARAFile"": { ""output"": { ""@DataTotalCountWithoutPagination"": 7 }, ""results"": [ { " + FileColumns + @",
                ""rows"": [[""" + A + @""", ""a.yar"", ""cnVsZQ=="", ""2026-01-02 03:04:05"", 2, ""root"", null, null, null]] } ] }");
            var root = JObject.FromObject(new YARADataService(User()).GetFilingCabinet("{\"FileHashIDList\":[\"" + A + "\"],\"PageSize\":5}"));
            Assert.Equal(1, (int)root["Meta"]["Result"]);
            Assert.Equal("a.yar", (string)root["Data"]["FilingCabinet"][0]["FileName"]);
            Assert.Equal("2026-01-02 03:04:05", (string)root["Data"]["FilingCabinet"][0]["FileAddedDatetime"]);
            Assert.Null(root["Data"]["FilingCabinet"][0]["FileContent"]); // a listing carries no content
            Assert.Equal(7, (int)root["Data"]["TotalIOCCount"]);
            Assert.Contains($"sp_IOCs_QueryYARAFile @FileHashIDs='{A}', @FuzzyMatchString=NULL, @PageNumber=1, @PageSize=5", Log);
        }

        [Fact]
        public void DownloadHandsBackTheStoredContent()
        {
            Start(@"""sp_IOCs_QuerySTIXFile"": { ""output"": { ""@DataTotalCountWithoutPagination"": 1 }, ""results"": [ { " + FileColumns + @",
                ""rows"": [[""" + B + @""", ""b.xml"", ""PHN0aXgvPg=="", ""2026-01-02 03:04:05"", 1, ""root"", 1, null, ""s""]] } ] }");
            var root = JObject.FromObject(new STIXDataService(new TMCM_MembershipUser { UserGuid = "U-1", UserName = "root" }).DownloadFile("{\"FileHashID\":\"" + B + "\"}"));
            Assert.Equal("b.xml", (string)root["Data"]["FileName"]);
            Assert.Equal("PHN0aXgvPg==", (string)root["Data"]["FileContentBase64"]);
            Assert.Contains($"sp_IOCs_QuerySTIXFile @FileHashIDs='{B}'", Log);
        }

        [Fact]
        public void UploadStoresTheSchemaValidFileAndAnswersPartialContentForTheOther()
        {
            Start(@"""sp_IOCs_AddOpenIOCFile"": { ""output"": { ""@Result"": 1 } }");
            string good = Convert.ToBase64String(Encoding.UTF8.GetBytes("<ioc xmlns='http://schemas.mandiant.com/2010/ioc' id='i-1' last-modified='2026-01-02T03:04:05'>"
                + "<short_description>Evil</short_description><definition><Indicator operator='OR' id='i-2'><IndicatorItem id='i-3' condition='is'>"
                + "<Context document='FileItem' search='FileItem/Md5sum' type='mir'/><Content type='md5'>0123456789abcdef0123456789abcdef</Content></IndicatorItem></Indicator></definition></ioc>"));
            string bad = Convert.ToBase64String(Encoding.UTF8.GetBytes("<ioc xmlns='http://schemas.mandiant.com/2010/ioc' id='i-1'><other/></ioc>"));
            var res = new OpenIOCDataService(User()).UploadFiles("[{\"FileName\":\"good.ioc\",\"FileContentBase64\":\"" + good + "\"},{\"FileName\":\"bad.ioc\",\"FileContentBase64\":\"" + bad + "\"}]");
            Assert.Equal(System.Net.HttpStatusCode.PartialContent, res.HttpStatus);
            var messages = JObject.FromObject(res)["Data"]["UploadedResultMessageList"];
            Assert.Equal("1 OpenIOC file(s) added", (string)messages[0]["Message"]);
            Assert.Equal("Failed: 1 not valid", (string)messages[1]["Message"]);
            string stored = Assert.Single(Log.Split('\n'), l => l.Contains("sp_IOCs_AddOpenIOCFile")); // the other is not stored
            Assert.Contains("@FileName='good.ioc'", stored);
            Assert.Contains("@UploadedBy='root', @ShortDesc='Evil'", stored);
            // audited as unsuccessful (result 0), errors first, naming both files
            Assert.Contains("@EventType=12001", Log);
            Assert.Contains("@Result=0", Log);
            Assert.Contains("1 not valid (\"bad.ioc\"); 1 OpenIOC file(s) added (\"good.ioc\"); ", Log);
        }

        [Fact]
        public void YaraUploadStoresTheRulesThatCompile()
        {
            Start(@"""sp_IOCs_AddYARAFile"": { ""output"": { ""@Result"": 1 } }");
            string good = Convert.ToBase64String(Encoding.UTF8.GetBytes("rule evil { strings: $a = \"evil\" condition: $a }"));
            string bad = Convert.ToBase64String(Encoding.UTF8.GetBytes("rule broken { condition: nope }"));
            var res = new YARADataService(User()).UploadFiles("[{\"FileName\":\"good.yar\",\"FileContentBase64\":\"" + good + "\"},{\"FileName\":\"bad.yar\",\"FileContentBase64\":\"" + bad + "\"}]");
            Assert.Equal(System.Net.HttpStatusCode.PartialContent, res.HttpStatus);
            Assert.Contains("@FileName='good.yar'", Assert.Single(Log.Split('\n'), l => l.Contains("sp_IOCs_AddYARAFile")));
            Assert.Contains("@EventType=12001", Log);
            Assert.Contains("@Description='IOC file upload: Some YARA files not added. 1 not valid (\"bad.yar\"); ", Log); // the first sentence
        }

        [Fact]
        public void YaraUploadRefusesContentThatIsNotBase64AndStoresTheNextFile()
        {
            Start(@"""sp_IOCs_AddYARAFile"": { ""output"": { ""@Result"": 1 } }");
            string good = Convert.ToBase64String(Encoding.UTF8.GetBytes("rule evil { strings: $a = \"evil\" condition: $a }"));
            var res = new YARADataService(User()).UploadFiles("[{\"FileName\":\"plain.yar\",\"FileContentBase64\":\"rule plain\"},{\"FileName\":\"good.yar\",\"FileContentBase64\":\"" + good + "\"}]");
            Assert.Equal(System.Net.HttpStatusCode.PartialContent, res.HttpStatus);
            Assert.Contains("@FileName='good.yar'", Assert.Single(Log.Split('\n'), l => l.Contains("sp_IOCs_AddYARAFile")));
        }

        [Fact]
        public void StixUploadStoresTheTwoValidPackagesAndRefusesTheThird()
        {
            Start(@"""sp_IOCs_AddSTIXFile"": { ""output"": { ""@Result"": 1 } }");
            string Stix(string name, string body) => "{\"FileName\":\"" + name + "\",\"FileContentBase64\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes(
                "<stix:STIX_Package xmlns:stix='http://stix.mitre.org/stix-1' version='1.2'>" + body + "</stix:STIX_Package>")) + "\"}";
            // an observable whose object is a CybOX Address or DomainName object
            string Observable(string obj, string version, string props) => "<stix:Observables xmlns:cybox='http://cybox.mitre.org/cybox-2' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'"
                + $" xmlns:o='http://cybox.mitre.org/objects#{obj}Object-{version}'><cybox:Observable><cybox:Object><cybox:Properties xsi:type='o:{obj}ObjectType'>{props}</cybox:Properties></cybox:Object></cybox:Observable></stix:Observables>";
            var res = new STIXDataService(new TMCM_MembershipUser { UserGuid = "U-1", UserName = "root" }).UploadFiles("[" + Stix("a.xml", Observable("Address", "2", "<o:Address_Value>192.0.2.7</o:Address_Value>"))
                + "," + Stix("b.xml", Observable("DomainName", "1", "<o:Value>evil.example</o:Value>")) + "," + Stix("bad.xml", "<stix:Other/>") + "]");
            Assert.Equal(System.Net.HttpStatusCode.PartialContent, res.HttpStatus);
            var stored = Array.FindAll(Log.Split('\n'), l => l.Contains("sp_IOCs_AddSTIXFile"));
            Assert.Equal(2, stored.Length);
            Assert.DoesNotContain(stored, l => l.Contains("bad.xml"));
        }

        [Fact]
        public void DeleteAuditsTheNamesOfTheDeletedFiles()
        {
            Start(@"""sp_IOCs_DeleteYARAFile"": { ""output"": { ""@Result"": 1, ""@FileName"": ""a.yar"" } }");
            var root = JObject.FromObject(new YARADataService(User()).DeleteFiles("{\"FileHashIDList\":[\"" + A + "\"]}"));
            Assert.Equal(1, (int)root["Meta"]["Result"]);
            Assert.Equal(A, (string)root["Data"][0]["FileHashID"]);
            Assert.Equal((int)DeletedFileResult.Success, (int)root["Data"][0]["DeletedStatus"]);
            Assert.Contains($"sp_IOCs_DeleteYARAFile @FileHashID='{A}'", Log);
            Assert.Contains("@EventType=12003", Log);
            Assert.Contains("\"a.yar\"; ", Log);
        }

        [Fact]
        public void ExtractionInfoGivesEveryRequestedFileItsRulesAndRefusesABadHash()
        {
            Start(@"""sp_IOCs_QueryIOCFileExtractingInfo"": { ""results"": [ { ""columns"": [""FileHashID varchar(40)"", ""UDSOID varchar(10)""],
                ""rows"": [[""" + A + @""", ""u1""], [""" + A + @""", ""u2""]] } ] }");
            var service = new OpenIOCDataService(User());
            var root = JObject.FromObject(service.GetFileExtractingInfos("{\"FileHashIDList\":[\"" + A + "\",\"" + B + "\"]}"));
            Assert.Equal(new[] { "u1", "u2" }, root["Data"][0]["UDSOIDs"].ToObject<string[]>());
            Assert.Empty(root["Data"][1]["UDSOIDs"]);
            Assert.Contains($"sp_IOCs_QueryIOCFileExtractingInfo @FileHashIDs='{A},{B}', @FileType=1", Log);

            var refused = service.GetFileExtractingInfos("{\"FileHashIDList\":[\"short\"]}");
            Assert.Equal(System.Net.HttpStatusCode.BadRequest, refused.HttpStatus);
            Assert.Equal((int)AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared.GeneralError.RequireFormatCorrect, refused.Meta.ErrorCode);
        }
    }
}
