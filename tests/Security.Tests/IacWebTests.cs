using System;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>The web app with the OSCE_iAC procedures the rule and tree requests call (stubs/SqlServer).</summary>
    public class IacWebFixture : WebAppHost
    {
        static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        static string Json(string s) => Newtonsoft.Json.JsonConvert.ToString(s);
        const string Tree = @"""StatusCode int"", ""Selector nvarchar(max)"", ""Name nvarchar(50)"", ""NodeType int"", ""AirScore int"", ""GlobalUsage int"", ""ApacUsage int"", ""EmeaUsage int"",
            ""JpnUsage int"", ""LarUsage int"", ""NabuUsage int"", ""MajorVersion int"", ""MinorVersion int"", ""Ordering int"", ""SiblingCount int"", ""ChildCount int"", ""ParentSelector nvarchar(max)""";

        public IacWebFixture() : base(@"{ ""procedures"": {
            ""dbo.sp_TMCMSDK_QueryUserByGuid"": { ""results"": [ { ""columns"": [""UserName nvarchar(50)"", ""FullName nvarchar(50)"", ""MailAddress varchar(50)"", ""PhoneNumber varchar(9)"",
                ""MobilePhoneNumber varchar(9)"", ""DomainName varchar(9)"", ""ADObjectGuid varchar(9)"", ""Category int"", ""IsReadOnly bit""], ""rows"": [[""root"", ""Root"", """", null, null, null, null, 0, false]] },
                { ""columns"": [""RoleName varchar(50)""], ""rows"": [[""_SuperUsers""]] } ] },
            ""OSCE_iAC.sp_GetRuleList"": { ""results"": [ { ""columns"": [""RuleGuid varchar(36)"", ""RuleName nvarchar(50)"", ""RuleType int"", ""LastModifiedTime datetime"", ""TotalRuleCount int""],
                ""rows"": [[""r-1"", ""Block editors"", 2, ""2026-01-01T00:00:00"", 1]] } ] },
            ""OSCE_iAC.sp_GetRulePolicy"": { ""results"": [ { ""columns"": [""ResourceId varchar(36)"", ""PolicyId varchar(36)"", ""DisplayName nvarchar(50)"", ""isInherited smallint"", ""PolicyVersion int""],
                ""rows"": [[""r-1"", ""p-1"", ""Office"", 0, 3]] } ] },
            ""OSCE_iAC.sp_InsertRule"": { ""results"": [ { ""columns"": [""RuleGuid varchar(36)"", ""StatusCode int""], ""rows"": [[""R-2"", 0]] } ] },
            ""OSCE_iAC.sp_UpdateRule"": { ""results"": [ { ""columns"": [""StatusCode int""], ""rows"": [[-402]] } ] },
            ""OSCE_iAC.sp_DeleteRule"": { ""results"": [ { ""columns"": [""RuleName nvarchar(50)"", ""ReturnValue int""], ""rows"": [[""Block editors"", 0], [""Block torrent"", 0]] } ] },
            ""OSCE_iAC.sp_GetTreeNode"": { ""results"": [ { ""columns"": [" + Tree + @"], ""rows"": [[0, """ + B64("[{\"id\":[\"dev\",\"acme\"]}]") + @""", ""Acme"", 2, -1, 100, -1, -1, -1, -1, -1, -1, -1, 1, 1, 1, """ + B64("[{\"id\":[\"dev\"]}]") + @"""]] } ] },
            ""OSCE_iAC.sp_QueryPolicySettings"": { ""results"": [ { ""columns"": [""PolicyID uniqueidentifier"", ""Settings nvarchar(max)""],
                ""rows"": [[""0A000000-0000-4000-8000-000000000001"", ""{\""data\"":[{\""settings\"":{\""ruleMappings\"":{\""R-1\"":{},\""R-2\"":{}}}}]}""]] } ] },
            ""OSCE_iAC.sp_InsertRaw"": { ""results"": [ { ""columns"": [""RawGuid varchar(36)"", ""CreatedTime datetime"", ""RawStatus varchar(8)""], ""rows"": [[""H-1"", ""2026-01-01T00:00:00"", ""0""]] } ] },
            ""OSCE_iAC.sp_ExportRule"": { ""results"": [ { ""columns"": [""RuleGuid varchar(36)"", ""RawGuid varchar(36)"", ""RuleContent nvarchar(max)"", ""RawData nvarchar(max)"", ""DefaultRuleStatus int""],
                ""rows"": [[""R-1"", ""H-1"", " + Json(IacWebTests.Rule) + @", ""aa,c:\\a.exe,,"", -1]] } ] },
            ""OSCE_iAC.sp_GetRule"": { ""results"": [ { ""columns"": [""RuleGuid varchar(36)"", ""RuleContent nvarchar(max)""], ""rows"": [[""r-1"", " + Json(IacWebTests.Rule) + @"]] } ] },
            ""OSCE_iAC.sp_ImportRuleConfirmReplacement"": { ""results"": [ { ""columns"": [""StatusCode int""], ""rows"": [[0]] } ] },
            ""OSCE_iAC.sp_GetRaw"": { ""results"": [ { ""columns"": [""RawData nvarchar(max)""], ""rows"": [[""aa,c:\\a.exe,,bb,c:\\b.exe,,""]] } ] },
            ""OSCE_iAC.sp_SearchTreeNode"": { ""results"": [ { ""columns"": [" + Tree + @", ""ApplicationCount int""], ""rows"": [[0, """ + B64("[{\"id\":[\"dev\",\"acme\"]}]") + @""", ""Acme"", 3, -1, 100, -1, -1, -1, -1, -1, -1, -1, 1, 1, 0, """ + B64("[{\"id\":[\"dev\"]}]") + @""", 7]] } ] },
            ""OSCE_iAC.sp_GetGraySWTreeNode"": { ""results"": [ { ""columns"": [""StatusCode int"", ""Selector nvarchar(max)"", ""Name nvarchar(50)"", ""NodeType int"", ""AirScore int"", ""GlobalUsage int"", ""ApacUsage int"", ""EmeaUsage int"", ""JpnUsage int"", ""LarUsage int"", ""NabuUsage int"", ""Vendor nvarchar(50)"", ""ParentSelector nvarchar(max)""],
                ""rows"": [[0, """ + B64("[{\"id\":[\"p2p\",\"tor\"]}]") + @""", ""Tor"", 3, -1, 5, -1, -1, -1, -1, -1, ""Tor Project"", """ + B64("[{\"id\":[\"p2p\"]}]") + @"""]] } ] },
            ""OSCE_iAC.sp_GetBlockedApplication"": { ""results"": [ { ""columns"": [""LogGenLocalDate datetime"", ""FileName nvarchar(50)"", ""FileHash varchar(40)"", ""Count int""], ""rows"": [[""2026-01-02T00:00:00"", ""tor.exe"", ""aa"", 4]] } ] },
            ""OSCE_iAC.sp_GetParentTreeNode"": { ""results"": [ { ""columns"": [""Name nvarchar(50)"", ""Selector nvarchar(max)"", ""ChildCount int""], ""rows"": [[""Development"", """ + B64("[{\"id\":[\"dev\"]}]") + @""", 1]] } ] } },
          ""statements"": { ""FROM v_UserInfo"": { ""results"": [ { ""columns"": [""UserGuid nvarchar(36)"", ""UserName nvarchar(64)"", ""RoleDisplayName nvarchar(64)"",
            ""DomainName nvarchar(64)"", ""FullName nvarchar(64)"", ""MailAddress nvarchar(64)"", ""PhoneNumber nvarchar(64)"", ""MobilePhoneNumber nvarchar(64)"",
            ""CreateTime datetime"", ""LastLoginTime datetime"", ""IsActivate int"", ""CreatorGuid nvarchar(36)"", ""CMGuid nvarchar(36)"", ""Category int"",
            ""CategoryDisplayName nvarchar(64)"", ""ObjectGuid nvarchar(36)"", ""BaseDN nvarchar(64)""],
            ""rows"": [[""11111111-1111-1111-1111-111111111111"", ""root"", ""Administrator"", """", ""Root"", """", """", """", null, null, 1, """", """", 1, """", """", """"]] } ] } } }") { }
    }

    /// <summary>iAC requests through IacApi.ashx (CategoryRouting.ApiEntry): {"param":{category, function, parameter, body}}.</summary>
    public class IacWebTests : IClassFixture<IacWebFixture>
    {
        readonly IacWebFixture web;
        public IacWebTests(IacWebFixture web) { this.web = web; }

        internal const string Rule = @"{ ""ruleName"": ""Block editors"", ""ruleMethod"": ""css"", ""ruleType"": ""block"", ""isReportOnly"": false, ""trustedLevel"": ""none"", ""ruleContent"": {},
            ""sourceSelectors"": [ { ""selector"": { ""composite"": [ { ""id"": [""dev"", ""acme""] } ] }, ""parentSelectors"": [] } ] }";

        /// <summary>The request's answer: Data {data, error} and Meta.</summary>
        JObject Call(string category, string function, string parameter, string body = "{}", string method = "POST")
        {
            var (status, text) = web.Send(method, "/IacApi.ashx", $@"{{ ""param"": {{ ""category"": ""{category}"", ""function"": ""{function}"", ""parameter"": {parameter}, ""body"": {body} }} }}", session: true);
            Assert.True(status == 200, status + " " + text);
            return JObject.Parse(text);
        }

        [Fact]
        public void RuleListGivesRulesWithTheirTargetPolicies()
        {
            var r = Call("rule", "getList", @"{ ""pageSize"": 5 }");
            var rule = r["Data"]["data"]["ruleList"][0];
            Assert.Equal(new JValue("block"), rule["ruleType"]);
            Assert.True((bool)rule["isReportOnly"]);
            Assert.Equal("Office", (string)rule["targetPolicies"][0]["DisplayName"]);
            Assert.Equal(1, (int)r["Data"]["data"]["ruleTotalCount"]);
            Assert.Contains("OSCE_iAC.sp_GetRuleList @DefaultRuleStatus=-1, @OrderBy='LastModifiedTime', @OrderDirection='0', @PageNum='1', @PageSize='5'", web.SqlLog);
        }

        [Fact]
        public void WithoutASessionTheAnswerIs401()
        {
            Assert.Equal(401, web.Send("POST", "/IacApi.ashx", @"{ ""param"": { ""category"": ""rule"", ""function"": ""getList"", ""parameter"": {}, ""body"": {} } }").Status);
        }

        [Fact]
        public void CreateStoresTheRuleAndItsAgentFormat()
        {
            var r = Call("rule", "create", @"{ ""ruleMethod"": ""css"" }", Rule);
            Assert.Equal(0, (int)r["Data"]["error"]["errorCode"]);
            Assert.Equal("R-2", (string)r["Data"]["data"]["ruleGuid"]);
            Assert.Matches(@"OSCE_iAC.sp_InsertRule @RuleGuid='00000000-0000-0000-0000-000000000000', @RuleType=1, @RuleName='Block editors', @RuleMethod=0, @RuleContent='\{.*""ruleName"":""Block editors"".*', @ClientRuleContent='\{.*tmcss", web.SqlLog);
        }

        [Fact]
        public void ARuleFailingTheSchemaIsRefused()
        {
            var r = Call("rule", "create", @"{ ""ruleMethod"": ""css"" }", Rule.Replace(@"""block""", @"""forbid"""));
            Assert.Equal(-103, (int)r["Data"]["error"]["errorCode"]);
            Assert.Equal(0, (int)r["Meta"]["result"]);
            Assert.DoesNotContain("forbid", web.SqlLog);
        }

        [Fact]
        public void UpdateOfTheDefaultRuleAnswersTheDatabasesWarning()
        {
            var r = Call("rule", "update", @"{ ""ruleMethod"": ""css"", ""ruleGuid"": ""r-1"" }", Rule.Replace("Block editors", "Block editors 2"), "PUT");
            Assert.Equal(-402, (int)r["Data"]["error"]["errorCode"]);
            Assert.Contains("OSCE_iAC.sp_UpdateRule @RuleGuid='R-1', @RuleType=1, @RuleName='Block editors 2'", web.SqlLog);
        }

        [Fact]
        public void DeleteNamesTheDeletedRules()
        {
            var r = Call("rule", "delete", @"{ ""ruleGuidList"": [""r-1"", ""r-2""] }", method: "DELETE");
            Assert.Equal(0, (int)r["Data"]["error"]["errorCode"]);
            Assert.Equal(2, (int)r["Data"]["data"]["affectedRow"]);
            Assert.Contains("OSCE_iAC.sp_DeleteRule @RuleGuid='r-1,r-2'", web.SqlLog);
        }

        [Fact]
        public void CreateAndDeleteAreAuditedWithTheRuleName()
        {
            int from = web.SqlLog.Length;
            Call("rule", "create", @"{ ""ruleMethod"": ""css"" }", Rule);
            Call("rule", "delete", @"{ ""ruleGuidList"": [""r-1"", ""r-2""] }", method: "DELETE");
            var log = web.SqlLog.Substring(from);
            Assert.Matches(@"sp_InsertAuditUserEvent @AuditTime=.*, @EventType=16002, .*@UserID='root', .*@Result=1, @Description='iAC rule created: Block editors'", log);
            Assert.Matches(@"sp_InsertAuditUserEvent @AuditTime=.*, @EventType=16004, .*@UserID='root', .*@Result=1, @Description='iAC rule deleted: Block editors, Block torrent'", log);
        }

        [Fact]
        public void TheTmcssTreeGivesChildNodesWithTheirParents()
        {
            var r = Call("rule", "getCssTreeNode", @"{ ""selector"": ""[{\""id\"":[\""dev\""]}]"" }");
            var node = r["Data"]["data"]["cssTreeNodeList"][0];
            Assert.Equal("Acme", (string)node["name"]);
            Assert.Equal("acme", (string)node["selector"][0]["id"][1]);
            Assert.Equal("Development", (string)node["parentSelectors"][0]["name"]);
            Assert.Contains("OSCE_iAC.sp_GetTreeNode @Selector='W3siaWQiOlsiZGV2Il19XQ=='", web.SqlLog);
        }
    
        [Fact]
        public void APolicyFlagQueuesThePolicyAndLinksItsRules()
        {
            var r = Call("scheduler", "policyFlag", @"{ ""policyGuid"": ""0a000000-0000-4000-8000-000000000001"", ""taskGuid"": ""t-1"" }");
            Assert.Equal(1, (int)r["Meta"]["result"]);
            Assert.Contains("OSCE_iAC.sp_InsertContentHistory @ActionType=", web.SqlLog);
            Assert.Contains("OSCE_iAC.sp_QueryPolicySettings @PolicyTaskID='t-1'", web.SqlLog);
            Assert.Contains("OSCE_iAC.sp_InsertPolicyRule @PolicyGuid='0a000000-0000-4000-8000-000000000001', @RuleGuidList='R-1,R-2'", web.SqlLog);
        }
    
        /// <summary>A file upload (multipart) of the given kind (X-FilePost-Type).</summary>
        JObject Upload(string type, string fileName, byte[] content)
        {
            var req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create($"http://127.0.0.1:{web.Port}/IacApi.ashx");
            req.Method = "POST";
            new AlmeZo.CALLEDOR.Web.Utilities.WebApiSessionIDHelper().AttachWebApiSessionID("http", "127.0.0.1", web.Port.ToString(), ref req);
            req.Headers["X-FilePost-Type"] = type;
            req.ContentType = "multipart/form-data; boundary=b0";
            using (var w = req.GetRequestStream())
            {
                var head = Encoding.ASCII.GetBytes($"--b0\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{fileName}\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                var tail = Encoding.ASCII.GetBytes("\r\n--b0--\r\n");
                w.Write(head, 0, head.Length); w.Write(content, 0, content.Length); w.Write(tail, 0, tail.Length);
            }
            using (var resp = req.GetResponse())
                return JObject.Parse(new System.IO.StreamReader(resp.GetResponseStream()).ReadToEnd());
        }

        [Fact]
        public void ARuleImportFileCannotBeDecryptedWithoutTheProductsKey()
        {
            var r = Upload("RuleImportMain", "criteria_set.acexport", Encoding.ASCII.GetBytes("U2FsdGVk"));
            Assert.Equal(-207, (int)r["Data"]["error"]["errorCode"]);
        }

        [Fact]
        public void AnUploadedHashListZipIsDeduplicatedAndStored()
        {
            string h1 = new string('a', 40), h2 = new string('b', 40);
            var zip = new System.IO.MemoryStream();
            using (var a = new System.IO.Compression.ZipArchive(zip, System.IO.Compression.ZipArchiveMode.Create, true))
            using (var w = new System.IO.StreamWriter(a.CreateEntry("hashes.csv").Open()))
                w.Write($"\"File Hash,File Path\"\n{h1},c:\\a.exe\n{h2},c:\\b.exe\n{h1},c:\\c.exe\n");
            var r = Upload("HashUpload", "hashes.zip", zip.ToArray());
            Assert.Equal(0, (int)r["Data"]["error"]["errorCode"]);
            Assert.Equal(2, (int)r["Data"]["data"]["hashTotalCount"]);
            Assert.Equal(1, (int)r["Data"]["data"]["hashDuplicatedCount"]);
            Assert.Contains($"OSCE_iAC.sp_InsertRaw @RawGuid='00000000-0000-0000-0000-000000000000', @DuplicateCount='1', @RecordCount='2', @RawData='{h1},c:\\a.exe,,{h2},c:\\b.exe,,'", web.SqlLog);
        }

        [Fact]
        public void ExportGivesTheRulesWithTheirHashLists()
        {
            var r = Call("rule", "export", @"{ ""ruleGuidList"": [""r-1"", ""r-3""] }");
            Assert.Equal(0, (int)r["Data"]["error"]["errorCode"]);
            Assert.Equal("R-1", (string)r["Data"]["data"]["rules"][0]["ruleGuid"]);
            Assert.Equal("Block editors", (string)r["Data"]["data"]["rules"][0]["body"]["ruleName"]);
            Assert.Equal(@"aa,c:\a.exe,,", (string)r["Data"]["data"]["raws"]["H-1"]);
            Assert.Contains("OSCE_iAC.sp_ExportRule @RuleGuid='r-1,r-3'", web.SqlLog);
        }

        [Fact]
        public void ConfirmingAnImportReplacesTheRuleWithThePendingOne()
        {
            var r = Call("rule", "importConfirmReplacement", @"{ ""ruleGuidList"": [""r-1""] }");
            Assert.Equal("R-1", (string)r["Data"]["data"]["successfulList"][0]);
            Assert.Contains("OSCE_iAC.sp_GetRule @RuleGuid='r-1', @RuleStatus=2", web.SqlLog);
            Assert.Matches(@"OSCE_iAC.sp_ImportRuleConfirmReplacement @RuleGuid='R-1', @ClientRuleContent='\{.*tmcss", web.SqlLog);
        }

        [Fact]
        public void TheTmcssSearchGivesMatchingApplicationsAndTheirCount()
        {
            var r = Call("rule", "searchCssTreeNode", @"{ ""keyWord"": ""acm"", ""type"": 3 }");
            Assert.Equal("Acme", (string)r["Data"]["data"]["cssTreeNodeList"][0]["name"]);
            Assert.Equal("Development", (string)r["Data"]["data"]["cssTreeNodeList"][0]["parentSelectors"][0]["name"]);
            Assert.Equal(7, (int)r["Data"]["data"]["applicationCount"]);
            Assert.Contains("OSCE_iAC.sp_SearchTreeNode @SearchKeyWord='acm', @NodeType='3'", web.SqlLog);
        }

        [Fact]
        public void AHashListDownloadsAsACsvFileOneRecordALine()
        {
            var (status, text) = web.Send("POST", "/IacApi.ashx?file=1", @"{ ""param"": { ""category"": ""file"", ""function"": ""downloadHashRawFile"", ""parameter"": { ""hashRawGuid"": ""H-1"" }, ""body"": {} } }", session: true);
            Assert.Equal(200, status);
            Assert.Equal("aa,c:\\a.exe,,\nbb,c:\\b.exe,,\n", text);
            Assert.Contains("OSCE_iAC.sp_GetRaw @RawGuid='H-1', @IsImport=0", web.SqlLog);
        }

        [Fact]
        public void TheGraySoftwareTreeGivesNodesWithTheirVendor()
        {
            var r = Call("rule", "getGraySoftwareTreeNode", @"{ ""selector"": ""[{\""id\"":[\""p2p\""]}]"" }");
            var node = r["Data"]["data"]["cssTreeNodeList"][0];
            Assert.Equal("Tor Project", (string)node["vendor"]);
            Assert.Equal("p2p", (string)node["parentSelectors"][0]["selector"][0]["id"][0]);
        }

        [Fact]
        public void TheBlockedApplicationsWidgetListsHitsPerDay()
        {
            var r = Call("widget", "blockedApplications", @"{ ""start"": 1767225600, ""end"": 1767398400, ""top"": 5, ""nameType"": 0 }", method: "PUT");
            Assert.Equal(4, (int)r["Data"]["data"]["01-02"][0]["hits"]);
            Assert.Empty(r["Data"]["data"]["01-01"]);
            Assert.Contains("OSCE_iAC.sp_GetBlockedApplication @RFKEY=NULL, @UserGuid=", web.SqlLog);
        }

        [Fact]
        public void ARequestKeepsItsUserWhileAnotherRequestStarts()
        {
            var alice = new AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.TMCM_UserInfo { userGuid = "A" };
            using (new AlmeZo.TMCM.SDK.OSCE_iAC.CategoryRouting(alice))
            {
                var other = new System.Threading.Thread(() => new AlmeZo.TMCM.SDK.OSCE_iAC.CategoryRouting(new AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.TMCM_UserInfo { userGuid = "B" }).Dispose());
                other.Start();
                other.Join();
                Assert.Same(alice, AlmeZo.TMCM.SDK.OSCE_iAC.CategoryRouting._UserInfo);
            }
        }
    }
}
