using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Bussiness;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Common.CommonDefinition.CmService;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Response;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    /// <summary>The TMCM SDK data provider (142), the Core definitions over it (127), the policy database
    /// utilities (136), the SaaS utility (144) and the WebServiceProvider ConfigService (104): the product's
    /// settings in Mono's registry and SystemConfiguration.xml, the database in stubs/SqlServer.</summary>
    [Collection("ProductRegistry")]
    public class TmcmSdkTests : IDisposable
    {
        const string Tvcs = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";
        readonly string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sdk-" + Path.GetRandomFileName())).FullName;
        Process server;

        public TmcmSdkTests()
        {
            File.WriteAllText(Path.Combine(home, "DataSource.xml"),
                $"<DataSource><Source ID=\"sa\" Password=\"{new EncryptDecrypt().NewEncryptStr("pw")}\"/></DataSource>");
            foreach (var key in new[] { Tvcs, @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\AlmeZo\TVCS" })
            {
                Registry.SetValue(key, "HomeDirectory", home);
                Registry.SetValue(key, "DBName", "db_ControlManager");
                Registry.SetValue(key, "SQLWinAccount", "0");
                Registry.SetValue(key, "SQLServer", "127.0.0.1,1");
            }
            SysConfig(("m_strTMS_InstallPath", home + "/"));
        }

        public void Dispose() { if (server != null && !server.HasExited) server.Kill(); }

        void SysConfig(params (string name, string value)[] p) =>
            File.WriteAllText(Path.Combine(home, "SystemConfiguration.xml"), "<Document><MSG>" +
                string.Concat(p.Select(x => $"<P Name=\"{x.name}\" Value=\"{x.value}\"/>")) + "</MSG></Document>");

        /// <summary>Starts stubs/SqlServer with these procedure answers and points the product's settings at it.</summary>
        void Database(string procedures)
        {
            File.WriteAllText(Path.Combine(home, "data.json"), "{ \"procedures\": {" + procedures + "} }");
            server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = home, UseShellExecute = false, RedirectStandardOutput = true });
            Registry.SetValue(Tvcs, "SQLServer", "127.0.0.1," + server.StandardOutput.ReadLine().Split(':')[1]);
        }

        string Log => File.ReadAllText(Path.Combine(home, "log.txt"));

        [Fact]
        public void ManagedServersComeByProductThenByGuid()
        {
            Database(@"""dbo.sp_TMCMSDK_QueryServerGuidListByProductType"": { ""results"": [ { ""columns"": [""ServerID varchar(36)""], ""rows"": [[""S-1""], [""S-2""]] } ] },
                ""dbo.sp_TMCMSDK_QueryServerInfoByGuidList"": { ""results"": [ { ""columns"": [""ServerID varchar(36)"", ""DisplayName nvarchar(50)"", ""ProductID varchar(8)"",
                  ""Protocol varchar(8)"", ""Host varchar(50)"", ""Port varchar(8)"", ""SSOInfo int"", ""SSOCookie varchar(50)""],
                  ""rows"": [[""S-1"", ""Apex One"", ""15"", ""https"", ""10.1.1.5"", ""4343"", 1, ""c""]] } ] }");
            IServerService servers = CmServiceFactory.CreateServerService();

            Assert.Equal(new[] { "S-1", "S-2" }, servers.GetServerGuidListByProductID("15", "0"));
            var info = servers.GetServerInfoByGuid(new[] { "S-1" }).Single();
            Assert.Equal(("Apex One", "15", "10.1.1.5", "4343", 1), (info.DisplayName, info.ProductID, info.Host, info.Port, info.SSO.SSOInfo));
            Assert.Contains("dbo.sp_TMCMSDK_QueryServerGuidListByProductType @UserGuid=NULL, @ProductID='15', @PluginID='0'", Log);
            Assert.Contains("@GuidList='S-1', @WithPassword=0, @NeedSSO=1", Log);
        }

        [Fact]
        public void WrapperGivesNullWhenTheDatabaseCannotBeReached()
        {
            // Nothing listens on the configured port: the SDK throws, the Core wrapper logs and gives the default.
            Assert.Null(CmServiceFactory.CreateServerService().GetServerGuidListByProductID("15", "0"));
        }

        [Fact]
        public void EndpointInfoOfAGuidListIsReadInTheUsersScope()
        {
            Database(@"""dbo.sp_TMCMSDK_QueryEndpointInfoByGuidList"": { ""results"": [ { ""columns"": [""ClientGuid varchar(36)"", ""MachineName nvarchar(50)"",
                ""ProductType int"", ""IsOnline bit""], ""rows"": [[""C-1"", ""pc-1"", 15, true]] } ] }");
            var user = new TMCM_UserInfo { userGuid = "U-1" };

            var list = CmServiceFactory.CreateEndpointService().GetEndpointInfoByGuidList(
                new List<EndpointEntity> { new EndpointEntity { Guid = "C-1" } }, 15, 3, user);

            Assert.Equal(("C-1", "pc-1", 15, true), (list[0].ClientGuid, list[0].MachineName, list[0].ProductType, list[0].IsOnline));
            Assert.Contains("@UserGuid='U-1', @ProductID=15, @PluginID=3, @GuidList=", Log);
            Assert.Contains("C-1", Log.Split(new[] { "@GuidList=" }, StringSplitOptions.None)[1]);
        }

        [Fact]
        public void CommandItemStatusesGoAsXmlByReceiverAndAMissingReceiverFails()
        {
            Database("");
            var items = new List<CommandItemTrackingEntity>
            {
                new CommandItemTrackingEntity { EntityID = "E-1", Status = CommandItemTrackingStatus.Failure_Time_Out, ErrorDescription = "late" }
            };

            Assert.True(CmServiceFactory.CreateCommandTrackingService().UpdateCommendItemTrackingByEntityID("CT-1", items));
            Assert.Contains("sp_CommandTracking_UpdateCommandItemByReceiverID @CTID='CT-1', @CITListInXml='<CITS><CIT ReceiverID=\"E-1\" Status=\"710\" Description=\"late\" /></CITS>'", Log);

            items.Add(new CommandItemTrackingEntity { EntityID = "" });
            Assert.False(new CommandTrackingService().UpdateCommendItemTrackingByEntityID("CT-2", items));
            Assert.DoesNotContain("CT-2", Log);
        }

        [Fact]
        public void ImportantLabelsOfAUserAndAnUnknownResourceTypeRefused()
        {
            Database(@"""sp_TMCMSDK_Inventory_QueryImportantLabelScope"": { ""results"": [ { ""columns"": [""GUID varchar(36)"", ""ResourceType int""],
                ""rows"": [[""L-1"", 1], [""L-2"", 2]] } ] }");
            var labels = new LabelService().GetListOfImportanceObject("U-1", 0);

            Assert.Equal(new[] { "L-1:1", "L-2:2" }, labels.Select(l => l.Guid + ":" + l.ResourceType));
            Assert.Contains("sp_TMCMSDK_Inventory_QueryImportantLabelScope @userGUID='U-1', @type=0", Log);
            Assert.Throws<ArgumentException>(() => new LabelService().GetListOfImportanceObject("U-1", 7));
        }

        [Fact]
        public void UserByGuidCarriesRolesAndTheSuperUserFlag()
        {
            Database(@"""dbo.sp_TMCMSDK_QueryUserByGuid"": { ""results"": [
                { ""columns"": [""UserName nvarchar(50)"", ""FullName nvarchar(50)"", ""MailAddress varchar(50)"", ""PhoneNumber varchar(9)"", ""MobilePhoneNumber varchar(9)"",
                  ""DomainName varchar(9)"", ""ADObjectGuid varchar(9)"", ""Category int"", ""IsReadOnly bit""], ""rows"": [[""root"", ""Root"", ""r@x"", null, null, null, null, 0, false]] },
                { ""columns"": [""RoleName varchar(50)""], ""rows"": [[""_SuperUsers""], [""DLP_Compliance_Officer""]] } ] }");
            var user = CmServiceFactory.CreateTMCMUserInfoService().GetTMCMUserByGuid("U-9");

            Assert.Equal(("U-9", "root", "r@x", true, 1), (user.userGuid, user.username, user.mailAddress, user.isSuperUser, user.isDLPComplianceOfficer));
            Assert.Contains("dbo.sp_TMCMSDK_QueryUserByGuid @UserGuid='U-9'", Log);
        }

        [Fact]
        public void StringTableAndIdMappingGiveMappedDisplayNames()
        {
            var data = Directory.CreateDirectory(Path.Combine(home, "WebUI", "WebApp", "App_Data")).FullName;
            File.WriteAllText(Path.Combine(data, "IDMapping.xml"), @"<IDMapping><Category Type='SLF_PRODUCT_TVCS'>
                <IDMappingTable Name='MITRE_Tactics'><MapItem ID='1' Name='TA0001'/><MapItem ID='2' Name='TA0002'/><MapItem ID='3' Name='TA9999'/></IDMappingTable></Category></IDMapping>");
            File.WriteAllText(Path.Combine(data, "StringTable.xml"), @"<StringTables><Language Type='en_US'><Category Type='MITRE'>
                <StringTable Name='MITRE_Tactics'><String ID='TA0001' DisplayName='Initial Access'/><String ID='TA0002' DisplayName='Execution'/></StringTable></Category></Language></StringTables>");

            // The SDK's paths end in WebUI\WebApp\App_Data\X.xml: Mono's XML reader takes the backslashes as
            // folders, the file watcher's FileInfo as one name, so both are there.
            foreach (var f in new[] { "IDMapping.xml", "StringTable.xml" })
                File.Copy(Path.Combine(data, f), Path.Combine(home, @"WebUI\WebApp\App_Data\" + f));

            var names = CmServiceFactory.CreateStringTableService().GetIdMappingMappedIdName(IDMappingService.TableName.MITRE_Tactics, StringTableService.TableName.MITRE_Tactics);

            Assert.Equal(new Dictionary<string, string> { ["1"] = "Initial Access", ["2"] = "Execution" }, names);
        }

        [Fact]
        public void SettingsAndConsoleInfoComeFromSystemConfiguration()
        {
            SysConfig(("m_strTMS_InstallPath", home + "/"), ("m_IGServer", "ig.local"), ("m_EnableSaaSMode", "1"), ("m_strProtocol", "https"),
                ("m_strWebServer_HostName", "cm.local"), ("m_uiWebServer_Https_Port", "4343"), ("m_uiWebServer_Port", "80"));

            Assert.Equal("ig.local", ConfigService.GetSystemConfigurationSetting(SystemConfigurationProperty.IGServer));
            var provider = new AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.WebServiceProvider.NET.Service.ConfigService();
            Assert.Equal("cm.local", provider.GetSystemConfigurationSetting("m_strWebServer_HostName"));
            Assert.Equal(home + "/", provider.GetInstallPath());

            var cm = TMCMServerService.GetTMCMInfo();
            Assert.Equal((TMCM_SERVER_RUNNING_MODE.SAAS, "cm.local", 4343, home), (cm.RunningMode, cm.Web.HostName, cm.Web.Port, cm.InstallPath));

            Assert.Equal("F8A2C1D3-4B5E-6F70-8192-A3B4C5D6E7F8", CommonUtilityService.TUIDConvertToGUID(CommonUtilityService.GUIDConvertToTUID("F8A2C1D3-4B5E-6F70-8192-A3B4C5D6E7F8")));
        }

        [Fact]
        public void ScheduleJobAddGivesTheNewJobsGuid()
        {
            Database(@"""dbo.sp_TMCMSDK_AddScheduleJob"": { ""output"": { ""@JobGUID"": ""J-42"" }, ""return"": 0 }, ""dbo.sp_TMCMSDK_DeleteScheduleJob"": { ""return"": 1 }");
            var jobs = CmServiceFactory.CreateScheduleJobService();
            string guid = null;

            Assert.True(jobs.AddScheduleJob(new TMCMScheduleJobEntity { DllName = "Scan.dll", CommandText = "Run", CronExpression = "0 * * * *" }, ref guid));
            Assert.Equal("J-42", guid);
            Assert.False(jobs.DeleteScheduleJob("J-42"));
            Assert.Contains("@DllName='Scan.dll', @CommandText='Run', @CronExpression='0 * * * *'", Log);
        }

        [Fact]
        public void ResponsesCarryDataOnSuccessAndTheApiErrorOtherwise()
        {
            var ok = new SuccessResponseService(JObject.Parse("{ 'Data': { 'n': 1 }, 'TimeZone': 8 }")).Build().Response;
            Assert.Equal((1, 0, "Success"), (ok.Meta.Result, ok.Meta.ErrorCode, ok.Meta.ErrorMsg));
            Assert.Equal(1, (int)((BaseResponse)ok.Data).Data["n"]);

            var failed = new ErrorResponseService(new BaseApiError(CMEFErrorCode.CMEF_E_GENERAL_FAILED, "boom")).Build().Response;
            Assert.Equal((0, "boom", 400), (failed.Meta.Result, failed.Meta.ErrorMsg, ((BaseResponse)failed.Data).ResponseCode));
        }

        [Fact]
        public void ProxyPasswordIsStoredEncryptedAndSystemInfoGivesTheConsoleUrl()
        {
            Database(@"""sp_Policy_AddProxy"": { ""return"": 0 },
                ""sp_Policy_GetSystemInfo"": { ""results"": [ { ""columns"": [""SYS_SystemID varchar(36)"", ""SYS_Protocol varchar(8)"", ""SYS_HostName varchar(20)"", ""SYS_Port varchar(8)""],
                  ""rows"": [[""SYS-1"", ""https"", ""cm.local"", ""443""]] } ] }");
            string conn = AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.Config.ConnectionString;

            Assert.Equal(0, AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility.ProxyList.AddProxy(conn, "p", "http", "proxy.local", 8080, "bob", "s3cret", "U-1"));
            Assert.DoesNotContain("s3cret", Log);
            var stored = System.Text.RegularExpressions.Regex.Match(Log, "@UserID='bob', @Password='([^']+)', @CreatedUserID='U-1'").Groups[1].Value;
            Assert.Equal("s3cret", new EncryptDecrypt().NewDecryptStr(stored));

            var sys = AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility.ServerCommonUtility.GetSystemInfo(conn);
            Assert.Equal(("SYS-1", "https://cm.local:443/WebApp/Login.aspx"), (sys.Guid, sys.ConsoleURL));
        }

        [Fact]
        public void ServerMetricsAreStoredWithADecimalPointUnderACommaCulture()
        {
            Database(@"""sp_UpdateServerDetailStatus"": { ""return"": 0 }");
            string conn = AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.Config.ConnectionString;
            var status = JObject.Parse("{ 'status': 101, 'disk_now': '12.5', 'disk_total': 100, 'disk_percent': 12.5, 'cpu_average': 3.25, 'memory_now': 1.5, 'memory_total': 8, 'memory_percent': 18.75 }");
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility.ServerCommonUtility.UpdateServerDetailStatus(conn, "S-1", status); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            Assert.Contains("@DiskUsage='12.5', @DiskTotal='100', @DiskPercent='12.5', @CPUUsage='3.25', @MemoryUsage='1.5', @MemoryTotal='8', @MemoryPercent='18.75'", Log);
        }

        [Fact]
        public void SaasDbConfigAndWebConsoleCheck()
        {
            Registry.SetValue(Tvcs, "SQLServer", "127.0.0.1,1433");
            var db = new System.Data.SqlClient.SqlConnectionStringBuilder(new AlmeZo.CALLEDOR.SaaSUtility.Utilities.DBConfig().GetTMCMDBConnStr());
            Assert.Equal(("127.0.0.1,1433", "db_ControlManager", "sa", "pw"), (db.DataSource, db.InitialCatalog, db.UserID, db.Password));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            SysConfig(("m_strProtocol", "http"), ("m_strWebServer_HostName", "127.0.0.1"), ("m_uiWebServer_Port", port.ToString()));
            string request = null;
            var console = Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    request = new StreamReader(stream).ReadLine();
                    var ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    stream.Write(ok, 0, ok.Length);
                }
            });
            var web = new AlmeZo.CALLEDOR.SaaSUtility.Utilities.WebUtility();

            Assert.True(web.IsCALLEDORWebConsoleAlive());
            console.Wait(5000);
            listener.Stop();
            Assert.Equal("GET /WebApp/Login.html HTTP/1.1", request);
            Assert.False(web.IsCALLEDORWebConsoleAlive());
        }

        [Fact]
        public void HttpClientGoesThroughTheConfiguredProxy()
        {
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            SysConfig(("m_uiUseProxyToUpdate", "1"), ("m_uiProxyProtocol", "HTTP"), ("m_strProxyServer", "127.0.0.1"),
                ("m_strProxyPort", ((IPEndPoint)proxy.LocalEndpoint).Port.ToString()), ("m_strProxyUserName", ""), ("m_strProxyPassword", ""));
            string request = null;
            var answer = Task.Run(() =>
            {
                using (var client = proxy.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    request = new StreamReader(stream).ReadLine();
                    var ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                    stream.Write(ok, 0, ok.Length);
                }
            });

            using (var http = ProxyHttpClientFactory.Create())
                Assert.Equal("ok", http.GetStringAsync("http://cas.example.invalid/api/v1").Result);
            answer.Wait(5000);
            proxy.Stop();
            Assert.Equal("GET http://cas.example.invalid/api/v1 HTTP/1.1", request);
        }

        [Fact]
        public void ParameterBagExtendsCopiesAndFallsBackOnDbNull()
        {
            var parms = new Core.Common.CommonDefinition.Paramter.ParmDictionary().SetString("Name", "a").SetInt("Count", 1);
            var copy = new Core.Common.CommonDefinition.Paramter.ParmDictionary(parms);
            parms.ExtendParmDictionary(new Core.Common.CommonDefinition.Paramter.ParmDictionary().SetInt("Count", 2).SetBool("On", true))
                 .SetIntOrDefault("Port", DBNull.Value).SetStringOrDefault("Host", DBNull.Value);

            Assert.Equal(("a", 2, true, -1, "N/A"), (parms.GetString("Name"), parms.GetInt("Count"), parms.TryGetBool("On", false), parms.GetInt("Port"), parms.GetString("Host")));
            Assert.Equal(1, copy.GetInt("Count"));
            Assert.False(copy.TryGetBool("On", false));
            Assert.True(CMEFErrorResult.IsFailed(CMEFErrorCode.CMEF_E_SQL_NO_RESULT) && CMEFErrorResult.IsNoResult(CMEFErrorCode.CMEF_E_SQL_NO_RESULT));
        }

        [Fact]
        public void ChangeListCheckHitsOnAPositiveReturnAndFailsOnANegativeOne()
        {
            Database(@"""sp_Policy_CheckEntityByChangeID"": { ""return"": 2 }");
            string conn = AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.Config.ConnectionString;
            string user = Guid.NewGuid().ToString(), change = Guid.NewGuid().ToString();

            Assert.Equal(1, AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper.PolicyChangeList.CheckEntityByChangeID(conn, user, "15", change, 1, "E-1", "").Result);
            Assert.Contains($"sp_Policy_CheckEntityByChangeID @userID={user}, @productID='15', @changeID={change}, @treeType=1, @entityValue='E-1'\n", Log);

            File.WriteAllText(Path.Combine(home, "data.json"), @"{ ""procedures"": { ""sp_Policy_CheckEntityByChangeID"": { ""return"": -3 } } }");
            var e = Assert.Throws<AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper.PolicyDatabaseWrapperException>(() =>
                AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper.PolicyChangeList.CheckEntityByChangeID(conn, user, "15", change, 1, "E-1", null));
            Assert.Equal(-3, e.ErrorCode);
        }

        [Fact]
        public void SaasCustomisationEditsMenuUpdatesAndNotificationMethods()
        {
            Database("");
            File.WriteAllText(Path.Combine(home, "MenuList.xml"), "<CALLEDOR><Root><Service id='7050' url='old'/><Service id='7051' url='keep'/></Root></CALLEDOR>");
            File.WriteAllText(Path.Combine(home, "ActiveUpdateInfo.xml"), "<ActiveUpdateInfo><Component Value='0x2DA'/><Component Value='0x001'/></ActiveUpdateInfo>");
            // The code joins the home folder and a backslash path: on Linux one folder name.
            var category = Directory.CreateDirectory(Path.Combine(home, @"WebUI\WebApp\App_Data\EventNotification", "Virus")).FullName;
            File.WriteAllText(Path.Combine(category, "e1.json"), "{ 'NotifySettings': { 'NTEventLog': { 'Enabled': true }, 'SysLog': { 'Enabled': true }, 'Trigger': {}, 'SNMP': {}, 'Email': { 'Enabled': true } } }");
            var misc = new AlmeZo.CALLEDOR.SaaSUtility.Utilities.MiscUtility();

            misc.UpdateSupportLinkTo(home, "https://support.example/");
            misc.RemoveUpdateComponents(home);
            misc.HideNotificationMethods(home, AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.Config.ConnectionString);

            Assert.Contains("id=\"7050\" url=\"https://support.example/\"", File.ReadAllText(Path.Combine(home, "MenuList.xml")));
            Assert.DoesNotContain("0x2DA", File.ReadAllText(Path.Combine(home, "ActiveUpdateInfo.xml")));
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(category, "e1.json")))["NotifySettings"];
            Assert.Equal((false, true, true), ((bool)settings["NTEventLog"]["Enabled"], (bool)settings["SysLog"]["Hide"], (bool)settings["Email"]["Enabled"]));
            Assert.Contains("UPDATE dbo.tb_SendSysLogNotification SET EnableNotification=0;", Log);
        }

        [Fact]
        public void CloudCallCarriesTheTokenAndRetriesOnceWithAFreshOneAfter401()
        {
            Database(@"""dbo.sp_SCO_SyncProductServerStatus"": { ""return"": 0 },
                ""dbo.sp_AD_QueryADSyncStatus"": { ""results"": [ { ""columns"": [""IsEnabled bit""], ""rows"": [[true]] } ] },
                ""dbo.sp_SCO_GetCASToken"": { ""results"": [ { ""columns"": [""ServiceUrl varchar(50)"", ""Token varchar(20)"", ""Expired bit"", ""SupportAPIType int""],
                  ""rows"": [[""CAS_URL"", ""tok-2"", false, 1]] } ] }");
            var cas = new TcpListener(IPAddress.Loopback, 0);
            cas.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)cas.LocalEndpoint).Port}/";
            File.WriteAllText(Path.Combine(home, "data.json"), File.ReadAllText(Path.Combine(home, "data.json")).Replace("CAS_URL", url));
            SysConfig(("m_EnableADSync", "1"), ("m_CASServiceUrl", url), ("m_CASUserToken", "tok-1"));
            var cmConnections = System.Web.Configuration.WebConfigurationManager.ConnectionStrings;
            cmConnections.Remove("db_CMConnectionString");
            cmConnections.Add(new System.Configuration.ConnectionStringSettings("db_CMConnectionString",
                AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.Config.ConnectionString));
            var requests = new List<string>();
            var service = Task.Run(() =>
            {
                foreach (var reply in new[] { "401 Unauthorized\r\nContent-Length: 0", "200 OK\r\nContent-Length: 9\r\n\r\n{\"n\":42}\n" })
                    using (var client = cas.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var reader = new StreamReader(stream);
                        for (string line; !string.IsNullOrEmpty(line = reader.ReadLine());)
                            if (line.StartsWith("GET") || line.StartsWith("Authorization")) requests.Add(line);
                        var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 " + reply.Replace("Content-Length", "Connection: close\r\nContent-Length") + (reply.Contains("\r\n\r\n") ? "" : "\r\n\r\n"));
                        stream.Write(bytes, 0, bytes.Length);
                    }
            });
            IEndpointMessageDRProvider provider = new EndpointMessageDRProvider(EndpointMessageDRApiType.CAS_SweepForEmailMessage);
            provider.SetQueryString(new Dictionary<string, string> { ["mailbox"] = "a@b" });

            Assert.Equal(EndpointMessageDRStatus.Success, provider.Status);
            var response = provider.Execute();
            service.Wait(5000);
            cas.Stop();

            Assert.Equal((HttpStatusCode.OK, "{\"n\":42}\n"), (response.HttpStatusCode, response.Body));
            Assert.Equal(new[] { "GET /v1/sweeping/mails?mailbox=a%40b HTTP/1.1", "Authorization: Bearer tok-1",
                                 "GET /v1/sweeping/mails?mailbox=a%40b HTTP/1.1", "Authorization: Bearer tok-2" }, requests);
        }

        [Fact]
        public void HttpClientTunnelsThroughAConfiguredSocks5ProxyWithItsAccount()
        {
            var socks = new TcpListener(IPAddress.Loopback, 0);
            socks.Start();
            SysConfig(("m_uiUseProxyToUpdate", "1"), ("m_uiProxyProtocol", "SOCKS5"), ("m_strProxyServer", "127.0.0.1"),
                ("m_strProxyPort", ((IPEndPoint)socks.LocalEndpoint).Port.ToString()), ("m_strProxyUserName", "bob"),
                ("m_strProxyPassword", new EncryptDecrypt().NewEncryptStr("pw5")));
            string seen = null;
            var proxy = Task.Run(() =>
            {
                // A SOCKS5 proxy that takes user/password, logs what it was asked and answers the tunnelled request itself.
                using (var client = socks.AcceptTcpClient())
                {
                    var s = client.GetStream();
                    Func<int, byte[]> read = n => { var b = new byte[n]; for (int got = 0; got < n;) got += s.Read(b, got, n - got); return b; };
                    read(read(2)[1]);
                    s.Write(new byte[] { 5, 2 }, 0, 2);
                    read(1); var user = Encoding.UTF8.GetString(read(read(1)[0])); var pass = Encoding.UTF8.GetString(read(read(1)[0]));
                    s.Write(new byte[] { 1, 0 }, 0, 2);
                    var head = read(5); var host = Encoding.ASCII.GetString(read(head[4])); var port = read(2);
                    s.Write(new byte[] { 5, 0, 0, 1, 0, 0, 0, 0, 0, 0 }, 0, 10);
                    seen = $"{user}:{pass}@{host}:{port[0] * 256 + port[1]} " + new StreamReader(s).ReadLine();
                    var ok = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\n\r\nok");
                    s.Write(ok, 0, ok.Length);
                }
            });

            using (var http = ProxyHttpClientFactory.Create())
                Assert.Equal("ok", http.GetStringAsync("http://cas.example.invalid:8080/api?x=1").Result);
            proxy.Wait(5000);
            socks.Stop();
            Assert.Equal("bob:pw5@cas.example.invalid:8080 GET /api?x=1 HTTP/1.0", seen);
        }

        [Fact]
        public void AuditEventIsNamedFromItsXmlAndStoredWithItsDescription()
        {
            Database(@"""sp_InsertAuditUserEvent"": { ""return"": 77 }");
            var events = Path.Combine(home, "AuditUserEvent.xml");
            File.WriteAllText(events, "<TMCM><EVENT EVENT_ID='1001' EVENT_NAME='Logon' Description='User {0} logged on from {1}'/></TMCM>");
            AlmeZo.CALLEDOR.Utilities.WebUtilities.AuditUtilityModule.InitAuditUtilityModule(events);
            var user = new TMCM_UserInfo { userGuid = "U-1", username = "bob", adGroupName = "" };

            int id = AuditingService.GetAuditEventIDByName("Logon");
            Assert.Equal(1001, id);
            Assert.Equal(77, AuditingService.AuditUserBehavior(id, 1, new[] { "bob", "10.0.0.9" }, user));
            Assert.Contains("@EventType=1001, @UserGuid='U-1', @UserID='bob', @ImpersonatedADGroupName='', @Result=1, @Description='User bob logged on from 10.0.0.9'", Log);
            Assert.Throws<ArgumentException>(() => AuditingService.AuditUserBehavior(id, 1, null));
        }

        [Fact]
        public void ProfileDeviationsCountOnlyManagedSettingsThatDifferUnderTheirPermission()
        {
            string child = @"{ 'managed_settings': [ { 'wcomponent_name': 'AV', 'wcomponent_version': '1', 'settings': [
                { 'name': 'a', 'setting_mode': '1', 'inheritance_permission': '2', 'value': { 'v': 1 }, 'base_value': { 'v': 2 } },
                { 'name': 'b', 'setting_mode': '1', 'inheritance_permission': '3', 'value': { 'isEmpty': '1', 'v': 1 }, 'base_value': { 'v': 2 } },
                { 'name': 'c', 'setting_mode': '1', 'inheritance_permission': '3', 'value': { 'isEmpty': '0', 'v': 1 }, 'base_value': { 'v': 2 } },
                { 'name': 'd', 'setting_mode': '0', 'inheritance_permission': '2', 'value': { 'v': 1 }, 'base_value': { 'v': 2 } } ] },
              { 'wcomponent_name': 'FW', 'settings': [ { 'name': 'e', 'setting_mode': '1', 'inheritance_permission': '2', 'value': 1, 'base_value': 1 } ] } ] }";
            int count = 99;

            var result = JObject.Parse(AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper.PolicyProfile.GetSettingDeviations(child, ref count));

            Assert.Equal(2, count);
            Assert.Equal(new[] { "a", "c" }, result["deviations"].Single()["settings"].Select(x => (string)x["name"]));
            Assert.Equal("{\"deviations\":[]}", AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper.PolicyProfile.GetSettingDeviations("not json", ref count));
            Assert.Equal(0, count);
        }

        [Fact]
        public void PolicyCommandResultGoesToTrackingWithTheMessageOnlyForA500()
        {
            Database(@"""sp_Policy_UpdateCommandTracking"": { ""return"": 0 }");
            string conn = AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness.Config.ConnectionString;
            var result = new AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility.ProductServerResult { errCode = "500", message = "disk full" };

            AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper.PolicyCommandTracking.UpdateCommandTracking(conn, "S-1", "AV", result, "C-1", "I-1");
            result.errCode = "0";
            AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper.PolicyCommandTracking.UpdateCommandTracking(conn, "S-1", "AV", result, "C-1", "I-2");

            Assert.Contains("@cmditemid='I-1', @isSuccess=0, @errCode=500, @errMsg='disk full'", Log);
            Assert.Contains("@cmditemid='I-2', @isSuccess=1, @errCode=0, @errMsg='No Message'", Log);
        }

        [Fact]
        public void CommandTrackingAddWritesItemsAndNeedsAUser()
        {
            Database(@"""dbo.sp_TMCMSDK_CreateCommandTracking"": { ""results"": [ { ""columns"": [""CommandTrackingID varchar(36)"", ""UserAccessID varchar(20)"", ""MessageID int"",
                ""Parameters varchar(20)"", ""ItemID varchar(9)"", ""ReceiverID varchar(9)"", ""Status int"", ""Description varchar(9)""],
                ""rows"": [[""CT-7"", ""bob"", 5, ""p"", ""I-1"", ""E-1"", 410, """"]] } ] }");
            var tracking = new CommandTrackingEntity { AccessUser = new TMCM_UserInfo { username = "bob" }, MessageID = 5, Parameters = "p" };
            tracking.Items.Add(new CommandItemTrackingEntity { ItemID = "I-1", EntityID = "E-1", Status = CommandItemTrackingStatus.In_Progress_Submit });

            var stored = new CommandTrackingService().AddCommandTracking(tracking);

            Assert.Equal(("CT-7", "bob", "E-1", CommandItemTrackingStatus.In_Progress_Submit), (stored.CommandTrackingID, stored.AccessUser.username, stored.Items[0].EntityID, stored.Items[0].Status));
            Assert.Contains("@UserAccessID='bob', @MessageID=5, @Parameters='p', @CITListInXml='<CITS><CIT ItemID=\"I-1\" ReceiverID=\"E-1\" Status=\"410\" Description=\"\" /></CITS>'", Log);
            Assert.Throws<ArgumentNullException>(() => new CommandTrackingService().AddCommandTracking(new CommandTrackingEntity { AccessUser = new TMCM_UserInfo() }));
        }

        [Fact]
        public void SaasCommandRunsThroughCmdWithItsVariablesAndGivesItsExitCode()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.Combine(ProgramRunner.Root, "stubs", "cmd") + ":" + path);
            try
            {
                var misc = new AlmeZo.CALLEDOR.SaaSUtility.Utilities.MiscUtility();
                Assert.Equal(0, misc.ExecuteCommand("echo $SAAS_X> out.txt", home, new Dictionary<string, string> { ["SAAS_X"] = "v1" }));
                Assert.Equal("v1", File.ReadAllText(Path.Combine(home, "out.txt")).Trim());
                Assert.Equal(3, misc.ExecuteCommand("exit 3", home));
            }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
        }
    }
}
