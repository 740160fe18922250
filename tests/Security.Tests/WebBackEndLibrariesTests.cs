using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Web.Utilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIADWidgetSettingUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommonDataUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.TMCM.Utilities.WebUtilities;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>Web back-end libraries (045 ACLProvider, 066, 077, 078, 097, 145, 146) through their own classes.</summary>
    [Collection("ProductRegistry")] // sets the process-wide db_CMConnectionString, as other classes of this collection do
    public class WebBackEndLibrariesTests : StandInDatabaseTest
    {
        public WebBackEndLibrariesTests() : base("webbackend-") { }

        /// <summary>045: which folders a user may see, the user's permission flags, and a tree edit.</summary>
        [Fact]
        public void AclProviderAnswersGuidsAndPermissionsAndEditsTheTree()
        {
            var acl = new ACLProvider(ACLProvider.ACLProviderType.DATABASE);
            acl.Initial(StartDatabase(@"{ ""procedures"": {
                ""sp_aclQueryAccessGuidListbyUserGuid"": { ""results"": [ { ""columns"": [""Guid char(36)""], ""rows"": [[""G1""], [""G2""]] } ] },
                ""sp_ACL_DM_InsertTreeNode"": {} },
                ""statements"": { ""FROM tb_AccountResourceRelation"": { ""results"": [ { ""columns"": [""Permission int""], ""rows"": [[5]] } ] } } }"));

            Assert.Equal(new[] { "G1", "G2" }, acl.GetGuidListByUserGuidPermission("U1", ResourcePermission.View));
            // 5 = the first and third bit: Generate and View, in that order.
            Assert.Equal(new[] { ResourcePermission.Generate, ResourcePermission.View }, acl.GetPermissionsByUserGuid("U1"));
            acl.InsertTreeNode("N1", TreeEntityType.Folder, "Sales", "P1", "folder.gif");
            Assert.Contains("sp_ACL_DM_InsertTreeNode @Guid='N1'", Log);
            Assert.Equal(eNode_Type.Product_Sort, ACLProvider.MappingTypeFromUIToDM(TreeEntityType.Folder));
            Assert.Equal(eNode_Type.Product_Root, ACLProvider.MappingTypeFromUIToDM(TreeEntityType.Server));
        }

        /// <summary>045: a user's resource rights are rebuilt from the folders given; the catalog may close the connection string.</summary>
        [Fact]
        public void AclProviderReplacesAUsersResourcePermissions()
        {
            string conn = StartDatabase(@"{ ""procedures"": { ""sp_InsertProductResource"": {} },
                ""statements"": { ""DATABASEPROPERTYEX"": { ""results"": [ { ""columns"": [""nvarchar(128)""], ""rows"": [[""Latin1_General_CI_AS""]] } ] } },
                ""tables"": { ""#TempEntityList"": [""Guid char(36)"", ""ProductType int"", ""EntityType int"", ""ProductVersion varchar(19)""] } }");
            conn = conn.Replace(";Initial Catalog=db_ControlManager", "") + ";Initial Catalog=db_ControlManager";
            var folders = new DataTable();
            foreach (var column in new[] { "Guid", "ProductType", "Type", "ProductVersion" }) folders.Columns.Add(column);
            folders.Rows.Add("G1", "", "Folder", "1.0");

            new ACLProvider(ACLProvider.ACLProviderType.DATABASE).UpdateUserResourcePermission("U1", new[] { "G1" }, 5, conn, folders);
            Assert.Contains("BULK #TempEntityList: 1 rows ('G1'", Log);
            Assert.Contains("sp_InsertProductResource @AccountGuid='U1', @Permission=5", Log);
            Assert.Contains("COMMIT TRANSACTION", Log);
            // a failed rebuild reaches the caller, which rolls the new account back
            File.WriteAllText(Path.Combine(dir, "data.json"), File.ReadAllText(Path.Combine(dir, "data.json")).Replace(@"""sp_InsertProductResource"": {}", @"""sp_InsertProductResource"": { ""error"": ""x"" }"));
            Assert.Throws<System.Data.SqlClient.SqlException>(() => new ACLProvider(ACLProvider.ACLProviderType.DATABASE).UpdateUserResourcePermission("U2", new[] { "G1" }, 5, conn, folders));
            Assert.EndsWith("ROLLBACK TRANSACTION", Log.TrimEnd());   // the delete is undone with the rest
        }

        /// <summary>145: the AD site list and the compliance exception labels from the database.</summary>
        [Fact]
        public void AdWidgetSettingsReadSitesAndExceptionLabels()
        {
            string conn = StartDatabase(@"{ ""procedures"": {
                ""sp_AD_QuerySiteList"": { ""results"": [ { ""columns"": [""SiteID nvarchar(36)"", ""SiteName nvarchar(64)""], ""rows"": [[""S1"", ""Taipei""]] } ] },
                ""sp_ADWidgetSetting_QueryExceptions"": { ""results"": [ { ""columns"": [""Label nvarchar(64)"", ""Note nvarchar(64)""], ""rows"": [[""L1"", null]] } ] } } }");
            var connections = System.Web.Configuration.WebConfigurationManager.ConnectionStrings;
            connections.Remove("db_CMConnectionString");
            connections.Add(new System.Configuration.ConnectionStringSettings("db_CMConnectionString", conn));
            var db = new ADWidgetSettingDatabaseUtility(new CALLEDOR_MembershipUser { UserGuid = "U1", UserName = "admin" });

            Assert.Equal("Taipei", db.QuerySiteList().Rows[0]["SiteName"]);
            var labels = db.QueryExceptionLabel((Indicator)3, IsGlobalException.Yes);
            Assert.Equal("L1", (string)labels[0]["Label"]);
            Assert.Equal("", (string)labels[0]["Note"]);
            Assert.Contains("@Inticator=3, @IsGlobal=1", Log);
            var site = new AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIADWidgetSettingUtility.DataModels.Site { SiteName = "Lab", Subnets = new System.Collections.Generic.List<string> { "10.0.0.0" } };
            Assert.Equal(ADWidgetSettingGenericError.IncorrectParameter, db.AddCustomSite(site));
            Assert.DoesNotContain("sp_InsertAuditUserEvent", Log);   // no site, no audited add
        }

        /// <summary>078: a table configured for log maintenance, and a visible log item by type.</summary>
        [Fact]
        public void LogMaintenanceConfigAnswersTablesAndVisibleItems()
        {
            string file = Path.Combine(dir, "LogMaintainence.xml");
            File.WriteAllText(file, "<LogMaintainence><LogItem type='1' name='Virus' tablename='tb_VirusLog' visible='true' purgecheckrowcounttable='tb_VirusLog'/>" +
                "<LogItem type='2' name='Hidden' tablename='tb_Hidden' visible='false' purgecheckrowcounttable=''/></LogMaintainence>");
            var cfg = new LogMaintainenceCfgWrapper(file);

            Assert.True(cfg.IsValidTable("tb_VirusLog"));
            Assert.False(cfg.IsValidTable("tb_Other"));
            cfg.GetLogItemByType(1, out LogItem item);
            Assert.Equal("Virus", item.m_name);
            Assert.Equal("tb_VirusLog", item.m_tables);
            cfg.GetLogItemByType(2, out item);
            Assert.Null(item);
        }

        /// <summary>077: widget criteria and data range parsing, and the JSON reply of a result table.</summary>
        [Fact]
        public void WidgetRequestIsParsedAndResultFormatted()
        {
            var parser = new WidgetRequestParser();
            Assert.True(parser.ReadCriteria("{\"timerange\":{\"start\":\"100\",\"end\":\"200\"},\"filtertype\":\"host\",\"filter\":[\"a\"]}"));
            Assert.Equal("200", parser.EndUTC);
            Assert.Equal("a", parser.Filter[0]);
            Assert.False(parser.ReadCriteria("[1]"));
            Assert.Null(parser.StartUTC);
            Assert.True(parser.ReadDataRange("{\"top\":1,\"bottom\":10}"));
            Assert.Equal(10, parser.DataRangeBottom);

            var table = new DataTable();
            table.Columns.Add("User");
            table.Rows.Add("alice");
            var json = Newtonsoft.Json.Linq.JObject.Parse(ResponseFormatter.ResultToJson(table, 5));
            Assert.Equal(5, (int)json["totalRecords"]);
            Assert.Equal("alice", (string)json["data"][0]["User"]);
        }

        /// <summary>097: a popup function is registered once per page type and name; an alert is JS-encoded.</summary>
        [Fact]
        public void ClientScriptsAreRegisteredOnce()
        {
            var page = new System.Web.UI.Page();
            int built = 0;
            ClientScriptUtility.BuildScriptCode build = (url, name, modal, style) => { built++; return $"function {name}(){{open('{url}')}}"; };
            ClientScriptUtility.RegisterPopupWindow(page, "pop", "a.aspx", build);
            ClientScriptUtility.RegisterPopupWindow(page, "pop", "b.aspx", build);
            Assert.Equal(2, built);
            Assert.True(page.ClientScript.IsClientScriptBlockRegistered(page.GetType(), "pop"));
            ClientScriptUtility.AlertMessage(page, "it's", "k");
            Assert.True(page.ClientScript.IsStartupScriptRegistered(page.GetType(), "k"));
        }

        /// <summary>Runs code inside an ASP.NET application domain (the code reads HttpContext.Current and the web
        /// application's connection strings), the app folder's bin being the test's own bin.</summary>
        public class AspNetDomain : MarshalByRefObject
        {
            public static AspNetDomain Create(string appDir)
            {
                // a copy, not a link: ASP.NET unloads its domain when its bin changes, other tests write into the test bin,
                // and Mono's runtime can abort the test process while it aborts that domain's threads
                Process.Start("cp", $"-r \"{AppDomain.CurrentDomain.BaseDirectory}\" \"{Path.Combine(appDir, "bin")}\"").WaitForExit();
                return (AspNetDomain)System.Web.Hosting.ApplicationHost.CreateApplicationHost(typeof(AspNetDomain), "/", appDir);
            }

            public string[] Run(string connection, Func<string[]> job)
            {
                var connections = System.Web.Configuration.WebConfigurationManager.ConnectionStrings;
                connections.Remove("db_CMConnectionString");
                connections.Add(new System.Configuration.ConnectionStringSettings("db_CMConnectionString", connection));
                System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("api", "", TextWriter.Null));
                return job();
            }
        }

        /// <summary>146: AD users and groups matching a search key; a request without one answers IncorrectParameter.</summary>
        [Fact]
        public void CommonDataFindsAdUsersAndGroups()
        {
            string conn = StartDatabase(@"{ ""procedures"": {
                ""sp_AD_QueryUserAndGroupList"": { ""results"": [ { ""columns"": [""GUID nvarchar(36)"", ""Name nvarchar(64)"", ""Domain nvarchar(64)"", ""Type int""],
                    ""rows"": [[""A1"", ""alice"", ""EXAMPLE"", 1]] } ] } } }");
            Directory.CreateDirectory(Path.Combine(dir, "App_Data"));
            var answers = AspNetDomain.Create(dir).Run(conn, () =>
            {
                var res = new CommonDataResource();
                return new[] { res.QueryADUserAndGroupList("{\"SearchKey\":\"ali\"}"), res.QueryADUserAndGroupList("{}") };
            });
            var found = Newtonsoft.Json.Linq.JObject.Parse(answers[0]);
            Assert.Equal("alice", (string)found["SearchResult"][0]["NAME"]);
            Assert.Equal("1", (string)found["SearchResult"][0]["TYPE"]);
            Assert.Contains("sp_AD_QueryUserAndGroupList @SearchKey='ali'", Log);
            Assert.Equal("0", (string)Newtonsoft.Json.Linq.JObject.Parse(answers[1])["Meta"]["Result"]);
        }

        /// <summary>146: the servers a user may install endpoint agents from: only those of the user's accessible nodes.</summary>
        [Fact]
        public void EndpointAgentInstallationListsTheUsersServers()
        {
            string conn = StartDatabase(@"{ ""statements"": {
                ""fn_ACL_GetAccessibleNodesServerOnly"": { ""results"": [ { ""columns"": [""Guid nvarchar(36)""], ""rows"": [[""S1""]] } ] },
                ""FROM tb_ServerList"": { ""results"": [ { ""columns"": [""ServerID nvarchar(36)"", ""DisplayName nvarchar(64)"", ""ProductVersion nvarchar(16)"", ""IsSaaSMode int""],
                    ""rows"": [[""S1"", ""OSCE-1"", ""14.0"", 0], [""S2"", ""OSCE-2"", ""14.0"", 0]] } ] } } }");
            Directory.CreateDirectory(Path.Combine(dir, "App_Data"));
            File.WriteAllText(Path.Combine(dir, "App_Data", "IDMapping.xml"), "<IDMapping><Category Type='SLF_PRODUCT_TVCS'><IDMappingTable Name='ProductType'>" +
                "<MapItem ID='15' Name='PT_15'/></IDMappingTable></Category></IDMapping>");
            File.WriteAllText(Path.Combine(dir, "App_Data", "StringTable.xml"), "<StringTables><Language Type='en-US'><Category Type='SLF_PRODUCT_TVCS'>" +
                "<StringTable Name='ProductID'><String ID='PT_15' DisplayName='Endpoint Suite'/></StringTable></Category></Language></StringTables>");
            var answer = Newtonsoft.Json.Linq.JObject.Parse(AspNetDomain.Create(dir).Run(conn, () => new[] { new CommonDataResource().QueryEndpointAgentInstallationInfo("U1") })[0]);
            var servers = answer["Data"]["ServerList"];
            Assert.Equal(new[] { "S1", "S1" }, servers.Select(x => (string)x["ServerID"]));
            Assert.Equal(new[] { "15", "31001" }, servers.Select(x => (string)x["ProductID"]));
            Assert.Equal("Endpoint Suite", (string)servers[0]["ProductName"]);
            Assert.Contains("@ProductID=15", Log);
        }

        /// <summary>The local managed server's web console on 127.0.0.1: answers each request with the given headers and body,
        /// and gives back the request's Cookie header and form body.</summary>
        static (string Url, System.Threading.Tasks.Task<string[]> Request, System.Net.HttpListener Listener) OneAnswer(string body, params string[] setCookies)
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var http = new System.Net.HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            var request = System.Threading.Tasks.Task.Run(() =>
            {
                var ctx = http.GetContext();
                string form = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                foreach (string c in setCookies) ctx.Response.AppendHeader("Set-Cookie", c);
                byte[] b = System.Text.Encoding.UTF8.GetBytes(body);
                ctx.Response.ContentLength64 = b.Length;
                ctx.Response.OutputStream.Write(b, 0, b.Length);
                ctx.Response.Close();
                return new[] { ctx.Request.Headers["Cookie"], form };
            });
            return ($"http://127.0.0.1:{port}", request, http);
        }

        /// <summary>025: single sign-on into the local managed console gives its cookies (for its own path), and its feature
        /// cookie turns the console's AV and DLP menus on.</summary>
        [Fact]
        public void SingleSignOnTakesTheConsoleCookiesAndFeatureSet()
        {
            var connections = System.Web.Configuration.WebConfigurationManager.ConnectionStrings;
            connections.Remove("db_CMConnectionString");
            connections.Add(new System.Configuration.ConnectionStringSettings("db_CMConnectionString", StartDatabase(@"{ ""procedures"": { ""sp_UpdateMenuItemWithFeatureKey"": {} } }")));
            var (url, request, http) = OneAnswer("ok", "session=s1; path=/", "FeatureEnableState=enableSpy@1|enableDLP@1; path=/");

            var cookies = AlmeZo.CALLEDOR.Utilities.WebUtilities.SingleConsoleUtility.SingleSignOnUtility.GetOSCEAuthCookies("http", "127.0.0.1", new Uri(url).Port, "AP-1");

            Assert.Equal("s1", cookies["session"].Value);
            Assert.Equal("/officescan", cookies["session"].Path);
            Assert.Contains("CALLEDOR_ApInfo=AP-1", request.Result[0]);
            Assert.Contains("sp_UpdateMenuItemWithFeatureKey @FeatureKeyList='AV;DLP;'", Log);
            http.Close();
        }

        /// <summary>025: a settings request posted to the managed console with its cookies; the feedback reply is read back.</summary>
        [Fact]
        public void FeedbackSettingsArePostedAndRead()
        {
            var (url, request, http) = OneAnswer("{\"SPN_FEEDBACK_SETTING\":{\"ENABLE_FEEDBACK\":1,\"FREQ_MIN_SINCE_LAST\":30}}");
            var cookies = new System.Net.CookieCollection { new System.Net.Cookie("session", "s1", "/officescan") };

            Assert.True(AlmeZo.CALLEDOR.Utilities.WebUtilities.SingleConsoleUtility.SingleSignOnUtility.PostDataToOSCE(url + "/officescan/console/cgi", cookies,
                AlmeZo.CALLEDOR.Utilities.WebUtilities.SingleConsoleUtility.OSCEDataWrapper.GetOSCEPostDataForRetrieveFeedback(), out object output));

            var feedback = ((AlmeZo.CALLEDOR.Utilities.WebUtilities.SingleConsoleUtility.FeedbackSettingObject)output).Setting;
            Assert.Equal(1, feedback.EnableFeedback);
            Assert.Equal(30, feedback.FeedbackInterval);
            Assert.Equal("id=2602", request.Result[1]);
            Assert.Contains("session=s1", request.Result[0]);
            http.Close();
        }

        /// <summary>025: renewing the managed console's session stores its cookies in the console session before returning.</summary>
        [Fact]
        public void RenewingTheConsoleSessionStoresItsCookiesBeforeReturning()
        {
            var (url, request, http) = OneAnswer("ok");
            Environment.SetEnvironmentVariable("OSCE_SESSION_URL", url + "/officescan/cgi");
            string[] kept = AspNetDomain.Create(dir).Run("", () =>
            {
                var context = System.Web.HttpContext.Current;
                System.Web.SessionState.SessionStateUtility.AddHttpSessionStateToContext(context, new System.Web.SessionState.HttpSessionStateContainer("s",
                    new System.Web.SessionState.SessionStateItemCollection(), null, 20, true, System.Web.HttpCookieMode.UseCookies, System.Web.SessionState.SessionStateMode.InProc, false));
                AlmeZo.CALLEDOR.Utilities.WebUtilities.SingleConsoleUtility.SessionStateUtility.HandleOSCESessionState(Environment.GetEnvironmentVariable("OSCE_SESSION_URL"),
                    new System.Net.CookieCollection { new System.Net.Cookie("session", "s1", "/officescan") }, AlmeZo.CALLEDOR.Utilities.WebUtilities.SingleConsoleUtility.SessionOperation.Renew);
                return new[] { (context.Session["OSCEConnInfo"] as System.Net.CookieCollection)?["session_expired"]?.Value };
            });
            Assert.Equal("no", kept[0]);
            http.Close();
        }

        /// <summary>021: a flat product-tree table becomes the tree control's nodes: each node under its parent, a managed
        /// product with its status icon and tooltip, and a disabled node not selectable.</summary>
        [Fact]
        public void FlatTreeTableBecomesTreeNodes()
        {
            Directory.CreateDirectory(Path.Combine(dir, "App_Data"));
            string html = AspNetDomain.Create(dir).Run("", () =>
            {
                var table = new DataTable("tb_TreeNode");
                foreach (var c in new[] { "Guid", "Type", "DisplayName", "ParentGuid", "IconName", "Status" }) table.Columns.Add(c);
                table.Rows.Add("R", "1", "Root", "", "folder.gif", null);
                table.Rows.Add("F", "1", "Sales & HR", "R", "folder.gif", null);
                table.Rows.Add("P", "2", "pc-1", "F", "missing.gif", "1");
                table.Rows.Add("D", "1", "Old", "R", "folder.gif", null);
                var tree = new obout_ASPTreeView_2_NET.Tree();
                var disabled = new System.Collections.Specialized.StringCollection { "NodeD" };
                var discard = new System.Collections.Specialized.StringCollection();
                new FlatTreeXmlTohierarchicalTreeXml(table).ConvertToOboutTree(ref tree, "R", false, null, null, null, "", false, ref disabled,
                    false, true, false, false, false, FlatTreeXmlTohierarchicalTreeXml.CheckType.CT_checkbox, ref discard);
                return new[] { tree.ToString() };
            })[0];

            Assert.StartsWith("<li id=\"root\" class=\"expanded\">folder.gif\" onclick=\"onselectednode('NodeR') ", html);
            Assert.Contains("<li id=\"NodeF\">", html);
            Assert.Contains("Sales &amp; HR</NOBR></span><ul><li id=\"NodeP\">product_entity.gif", html);
            Assert.Contains("<img src=\"../images/ent_active.gif\" align=\"absmiddle\" alt=\"Online\" /><span onclick=\"onselectednode('NodeP')\" title=\"Product: &#13;&#10;Host name: ", html);
            Assert.Contains("<li id=\"NodeD\">folder.gif<NOBR>Old</NOBR></li>", html);
        }

        /// <summary>146: the reply meta of a common-data call: only Success is a success; the code goes out as its number.</summary>
        [Fact]
        public void CommonDataMetaCarriesTheCode()
        {
            var meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.Success);
            Assert.Equal("1", meta.Result);
            var failed = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.IncorrectInput);
            Assert.Equal("0", failed.Result);
            Assert.Equal("10", failed.ErrorCode);
        }
    }

    /// <summary>066 writes the machine registry (the product's HomeDirectory).</summary>
    [Collection("ProductRegistry")]
    public class AgentlessUtilityTests
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "agentless-" + Path.GetRandomFileName())).FullName;

        /// <summary>066: agentless products are those listed in IDMapping.xml under the install path of SystemConfiguration.xml.</summary>
        [Fact]
        public void AgentlessProductsComeFromIdMapping()
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "HomeDirectory", dir);
            File.WriteAllText(Path.Combine(dir, "SystemConfiguration.xml"), $"<Document><MSG><P Name=\"m_strTMS_InstallPath\" Value=\"{dir}/\"/></MSG></Document>");
            // The path ends in WebUI\WebApp\App_Data\IDMapping.xml: Mono's XML reader takes the backslashes as
            // folders, the file watcher's FileInfo as one name, so both are there.
            string data = Directory.CreateDirectory(Path.Combine(dir, "WebUI", "WebApp", "App_Data")).FullName;
            File.WriteAllText(Path.Combine(data, "IDMapping.xml"),
                "<IDMapping><Category Type='SLF_PRODUCT_TVCS'><IDMappingTable Name='AgentlessProductID'><MapItem Name='SLF_PRODUCT_X' ID='77'/></IDMappingTable></Category></IDMapping>");
            File.Copy(Path.Combine(data, "IDMapping.xml"), Path.Combine(dir, @"WebUI\WebApp\App_Data\IDMapping.xml"));

            Assert.True(AgentlessUtility.IsAgentlessProduct(77));
            Assert.False(AgentlessUtility.IsAgentlessProduct(78));
            Assert.False(AgentlessUtility.IsAgentlessEndpointProduct(77));
        }

    }

    /// <summary>039 reads the install path through SystemConfiguration.xml in the product's HomeDirectory (machine registry).</summary>
    [Collection("ProductRegistry")]
    public class DigitalSignatureTests
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sign-" + Path.GetRandomFileName())).FullName;

        /// <summary>039: a hash signed with the SSO private key verifies with the public key; another hash does not.</summary>
        [Fact]
        public void SignedHashVerifiesWithThePublicKey()
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "HomeDirectory", dir);
            File.WriteAllText(Path.Combine(dir, "SystemConfiguration.xml"), $"<Document><MSG><P Name=\"m_strTMS_InstallPath\" Value=\"{dir}/\"/></MSG></Document>");
            var keys = new Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator();
            keys.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new Org.BouncyCastle.Security.SecureRandom(), 1024));
            var pair = keys.GenerateKeyPair();
            // The code joins the path with backslashes; without MONO_IOMAP that is one file name in dir.
            foreach (var (name, key) in new[] { (@"\Certificate\SSO_PKI_PrivateKey.pem", (object)pair), (@"\WebUI\download\SSO_PKI_PublicKey.pem", pair.Public) })
                using (var w = new StreamWriter(Path.Combine(dir, name)))
                    new Org.BouncyCastle.OpenSsl.PemWriter(w).WriteObject(key);
            string hash = "0123456789abcdef0123456789abcdef01234567";
            var provider = new AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICryptographyUtility.DigitalSignatureDataProvider();

            var signed = Newtonsoft.Json.Linq.JObject.Parse(provider.Sign("{\"originalData\":\"" + hash + "\"}"));
            Assert.Equal("1", (string)signed["Meta"]["Result"]);
            string signature = (string)signed["Data"]["SignedData"];
            Assert.Equal(256, signature.Length);
            var ok = Newtonsoft.Json.Linq.JObject.Parse(provider.Verify($"{{\"originalData\":\"{hash}\",\"signedData\":\"{signature}\"}}"));
            Assert.Equal("1", (string)ok["Data"]["AreEqual"]);
            var other = Newtonsoft.Json.Linq.JObject.Parse(provider.Verify($"{{\"originalData\":\"{hash.Replace('0', '9')}\",\"signedData\":\"{signature}\"}}"));
            Assert.Equal("0", (string)other["Data"]["AreEqual"]);
        }
    }

    /// <summary>151's product profile reads the console language from SystemConfiguration.xml (machine registry).</summary>
    [Collection("ProductRegistry")]
    public class ProductProfileTests
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "profile-" + Path.GetRandomFileName())).FullName;

        /// <summary>151: the product profile file gives the product types and a product version's settings list; the
        /// console's own commands are not a product type.</summary>
        [Fact]
        public void ProductProfileGivesTypesAndSettings()
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "HomeDirectory", dir);
            File.WriteAllText(Path.Combine(dir, "SystemConfiguration.xml"), "<Document><MSG><P Name='m_strTMS_Language' Value='en'/></MSG></Document>");
            string file = Path.Combine(dir, "ProductProfile.xml");
            File.WriteAllText(file, "<ProductInfos><!-- profile -->" +
                "<ProductInfo Type='SLF_PRODUCT_TVCS' Category='ANTI-VIRUS'><ProductVersionInfo Language='en' MenuVersion='1' TargetVersion='1'>" +
                "<CommandInfo><CommandItem Command='CMD_A' Category='view' UIModule='ASP.NET'/></CommandInfo></ProductVersionInfo></ProductInfo>" +
                "<ProductInfo Type='SLF_PRODUCT_X' Category='ANTI-VIRUS'><ProductVersionInfo Language='en' MenuVersion='2.00' TargetVersion='1.50'>" +
                "<CommandInfo><CommandItem Command='CMD_A' Category='view'/></CommandInfo>" +
                "<ConfigurationInfo><SettingItem DataID='7' StrID='S7' Version='2'/></ConfigurationInfo></ProductVersionInfo></ProductInfo></ProductInfos>");
            var profile = new ProductProfileXmlWrapper();

            Assert.True(profile.LoadFromFile(file));
            Assert.Equal(new[] { "SLF_PRODUCT_TVCS", "SLF_PRODUCT_X" }, profile.GetAllProductTypes());
            var settings = profile.GetConfigurationInfoXmlDocumentByProduct(new ProductProfileXmlWrapper.ProductProfile("SLF_PRODUCT_X", "ANTI-VIRUS", "en", "2.0", "1.5"));
            var item = (System.Xml.XmlElement)settings.SelectSingleNode("/ConfigurationInfo/SettingItem");
            Assert.Equal("7", item.GetAttribute("DataID"));
            Assert.Equal("S7", item.GetAttribute("StrID"));
        }

        /// <summary>151: a profile holding only the console's own product loads; there is no other product to index.</summary>
        [Fact]
        public void ProductProfileWithOnlyTheConsoleProductLoads()
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "HomeDirectory", dir);
            File.WriteAllText(Path.Combine(dir, "SystemConfiguration.xml"), "<Document><MSG><P Name='m_strTMS_Language' Value='en'/></MSG></Document>");
            string file = Path.Combine(dir, "ProductProfile.xml");
            File.WriteAllText(file, "<ProductInfos><ProductInfo Type='SLF_PRODUCT_TVCS' Category='ANTI-VIRUS'><ProductVersionInfo Language='en' MenuVersion='1' TargetVersion='1'>" +
                "<CommandInfo><CommandItem Command='CMD_A' Category='view' UIModule='ASP.NET'/></CommandInfo></ProductVersionInfo></ProductInfo></ProductInfos>");
            var profile = new ProductProfileXmlWrapper();

            Assert.True(profile.LoadFromFile(file));
            Assert.Equal(new[] { "SLF_PRODUCT_TVCS" }, profile.GetAllProductTypes());
        }
    }
}
