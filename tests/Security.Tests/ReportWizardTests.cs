using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>The Report Wizard (109 templates, 117 report generation and delivery, 137 report tables) against the SQL Server stand-in.
    /// ReportUtility keeps the install folder for the process, so all tests share one product folder.</summary>
    [Collection("ProductRegistry")]
    public class ReportWizardTests : IDisposable
    {
        static readonly string Home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wizard-" + Path.GetRandomFileName())).FullName + "/";
        static readonly string AppData = Path.Combine(ProgramRunner.Root, "WebApp", "App_Data");
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wizard-sql-" + Path.GetRandomFileName())).FullName;
        readonly Process server;
        readonly AdHocQueryTests.ConnStr conn;

        public ReportWizardTests()
        {
            File.WriteAllText(Home + "SystemConfiguration.xml", $"<Document><MSG><P Name=\"m_strTMS_InstallPath\" Value=\"{Home}\"/></MSG></Document>");
            // The code joins the install folder and backslash paths: file APIs take them as file names, XML readers (URIs) as folders; both are given.
            Directory.CreateDirectory(Home + "WebUI/WebApp/App_Data");
            foreach (var to in new[] { @"WebUI\WebApp\App_Data\", "WebUI/WebApp/App_Data/" })
                foreach (var f in new[] { "UIMeta.xml", "AdHocQueryXSD.xsd", "StringTable.xml", "IDMapping.xml" })
                    File.Copy(Path.Combine(AppData, f), Home + to + f, true);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "HomeDirectory", Home);
            Data("{}");
            server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            conn = new AdHocQueryTests.ConnStr($"Data Source=127.0.0.1,{server.StandardOutput.ReadLine().Split(':')[1]};Initial Catalog=db_ControlManager;User ID=sa;Password=x;Pooling=false");
        }

        public void Dispose() { if (!server.HasExited) server.Kill(); }

        void Data(string json) => File.WriteAllText(Path.Combine(dir, "data.json"), json);
        string Log => File.ReadAllText(Path.Combine(dir, "log.txt"));

        /// A template of two units: a static text and a pie chart of virus counts by name.
        static Template VirusTemplate()
        {
            var tpl = new Template { Title = "Viruses", Description = "Weekly viruses" };
            tpl.AddUnit(new ContentUnit { Priority = 1, Title = "About", MyType = ContentType.StaticText, Message = "Viruses found this week" });
            var pie = new ContentUnit { Priority = 2, Title = "Top viruses", MyType = ContentType.PieChart, ViewID = "VirusLog", CustomViewID = "", CreatorGuid = "",
                CategoryTitle = "Virus", ValueTitle = "Count" };
            pie.CategoryField.Add(new ReportField(FieldType.Category, "VirusLog_VirusName"));
            pie.DataField.Add(new ReportField(FieldType.Data, "VirusLog_LogTime", 0));
            tpl.AddUnit(pie);
            return tpl;
        }

        string SaveTemplate(Template tpl)
        {
            Data("{\"statements\":{\"sp_RPT_InsertCustomTemplate\":{\"rows_affected\":1}}}");
            Assert.True(new TemplateWrapper(conn).SaveNewTemplate(ref tpl, "root", "root"));
            // The file is written under the backslash name; the XML readers take the path as a URI (slashes): move it there.
            var file = Directory.GetFiles(Home, @"WebUI\exports\Templates\Custom\*.xml").Single();
            string id = Path.GetFileName(file).Substring(@"WebUI\exports\Templates\Custom\".Length, 36);
            File.Move(file, Directory.CreateDirectory(Home + "WebUI/exports/Templates/Custom").FullName + "/" + id + ".xml");
            return id;
        }

        [Fact]
        public void TemplateOfTwoUnitsIsSavedAndReadBack()
        {
            string id = SaveTemplate(VirusTemplate());
            Assert.Contains($"sp_RPT_InsertCustomTemplate @tmpId, @name , @description, @location, @creator, @modifier", Log);
            Assert.Contains($"@location='Custom\\{id}.xml'", Log);
            Data("{\"statements\":{\"FROM tb_ReportCustomTemplate\":{\"results\":[{\"columns\":[\"RPT_TemplateID varchar(36)\",\"Name nvarchar(50)\",\"Descr nvarchar(50)\",\"Location nvarchar(256)\",\"Creator nvarchar(50)\"]," +
                $"\"rows\":[[\"{id}\",\"Viruses\",\"d\",\"Custom\\\\{id}.xml\",\"root\"]]}}]}}}}}}");
            var tpl = new TemplateWrapper(conn).GetTemplate(id);
            Assert.Equal("Viruses", tpl.Title);
            Assert.Equal(2, tpl.UnitCount);
            Assert.Equal("Viruses found this week", tpl.GetUnitAt(1).Message);
            var pie = tpl.GetUnitAt(2);
            Assert.Equal(ContentType.PieChart, pie.MyType);
            Assert.Equal("VirusLog_VirusName", pie.GetCategoryFieldAt(0).Name);
            Assert.Equal("root", tpl.Creator);
        }

        string TemplateRow(string id) => "\"FROM tb_ReportCustomTemplate\":{\"results\":[{\"columns\":[\"RPT_TemplateID varchar(36)\",\"Name nvarchar(50)\",\"Descr nvarchar(50)\",\"Location nvarchar(256)\",\"Creator nvarchar(50)\"]," +
            $"\"rows\":[[\"{id}\",\"Viruses\",\"d\",\"Custom\\\\{id}.xml\",\"root\"]]}}]}}";

        string templateId;

        /// The template (the virus template if none) saved, its report instance and the query's result in the database (the virus rows
        /// if none); returns the instance.
        ReportInstance Generate(OutputFormat format, Template tpl = null,
            string result = "{\"columns\":[\"VirusLog_VirusName nvarchar(50)\",\"VirusLog_LogTime int\"],\"rows\":[[\"EICAR\",3],[\"Nimda\",1]]}")
        {
            string id = templateId = SaveTemplate(tpl ?? VirusTemplate());
            Data("{\"statements\":{" + TemplateRow(id) + ",\"sp_RPT_QueryTemplateInfos\":{\"results\":[{\"columns\":[\"ID varchar(36)\",\"Name nvarchar(50)\"],\"rows\":[[\"" + id + "\",\"Viruses\"]]}]}," +
                "\"FROM [tb_VirusLog]\":{\"results\":[" + result + "]}}}");
            return new ReportInstance { ID = Guid.NewGuid().ToString(), Name = "Weekly", Format = format, DateFrom = new DateTime(2026, 12, 1), DateTo = new DateTime(2026, 12, 8),
                ReportID = Guid.NewGuid().ToString(), SubmittedTime = new DateTime(2026, 12, 8, 1, 2, 3), EntityInfos = new string[0] };
        }

        const string AppDataDir = @"WebUI\WebApp\App_Data\";

        [Fact]
        public void XmlReportIsGeneratedFromTemplateAndQueryResults()
        {
            var creator = new XMLReportCreator(Generate(OutputFormat.XML), "issuer-guid", conn);
            creator.SetQueryConfigurationInfo(Home + AppDataDir + "UIMeta.xml", Home + AppDataDir + "AdHocQueryXSD.xsd", Home + "log4net.config", "en_US");
            Assert.True(creator.CreateReport(), Log);
            string report = File.ReadAllText(Home + @"WebUI\exports\OutputReports\Weekly_2026-12-08_01-02-03.000.xml");
            Assert.Contains("<Content Priority=\"1\"><Title>About</Title><Message>Viruses found this week</Message></Content>", report);
            Assert.Contains("<Title>Top viruses</Title><Result><Series DisplayName=\"Total\"><Category DisplayName=\"Nimda\">1</Category><Category DisplayName=\"EICAR\">3</Category>", report);
            Assert.Contains("SELECT [VLF_VirusName] AS [VirusLog_VirusName], COUNT([VLF_LogGenerationTime]) AS [TotalCount] FROM [tb_VirusLog] [VirusLog] Group By [VLF_VirusName]", Log);
        }

        [Fact]
        public void CsvReportIsGeneratedFromTemplateAndQueryResults()
        {
            var creator = new CSVReportCreator(Generate(OutputFormat.CSV), "issuer-guid", conn);
            creator.SetQueryConfigurationInfo(Home + AppDataDir + "UIMeta.xml", Home + AppDataDir + "AdHocQueryXSD.xsd", Home + "log4net.config", "en_US");
            Assert.True(creator.CreateReport(), Log);
            string report = File.ReadAllText(Home + @"WebUI\exports\OutputReports\Weekly_2026-12-08_01-02-03.000.csv");
            Assert.Contains("Viruses found this week", report);
            Assert.Contains("EICAR", report);
        }

        [Fact]
        public void PieChartOfADateFieldCountsTheRowsWithoutADate()
        {
            // The log time marked as a date field of the wizard.
            foreach (var to in new[] { @"WebUI\WebApp\App_Data\", "WebUI/WebApp/App_Data/" })
                File.WriteAllText(Home + to + "UIMeta.xml", File.ReadAllText(Path.Combine(AppData, "UIMeta.xml"))
                    .Replace("\"VirusLog_LogTime\" FieldType=\"Date\"", "\"VirusLog_LogTime\" FieldType=\"Date\" OperatorAssID=\"OP_ASS_DATE_WIZARD\""));
            var tpl = new Template { Title = "Times", Description = "Viruses by time" };
            var pie = new ContentUnit { Priority = 1, Title = "By time", MyType = ContentType.PieChart, ViewID = "VirusLog", CustomViewID = "", CreatorGuid = "",
                CategoryTitle = "Time", ValueTitle = "Count" };
            pie.CategoryField.Add(new ReportField(FieldType.Category, "VirusLog_LogTime"));
            pie.DataField.Add(new ReportField(FieldType.Data, "VirusLog_VirusName", 0));
            tpl.AddUnit(pie);
            var creator = new XMLReportCreator(Generate(OutputFormat.XML, tpl,
                "{\"columns\":[\"VirusLog_LogTime datetime\",\"TotalCount int\"],\"rows\":[[\"2026-12-02 10:00:00\",3],[null,1]]}"), "issuer-guid", conn);
            creator.SetQueryConfigurationInfo(Home + AppDataDir + "UIMeta.xml", Home + AppDataDir + "AdHocQueryXSD.xsd", Home + "log4net.config", "en_US");
            Assert.True(creator.CreateReport(), Log);
            string report = File.ReadAllText(Home + @"WebUI\exports\OutputReports\Weekly_2026-12-08_01-02-03.000.xml");
            Assert.Contains("<Category DisplayName=\"N/A\">1</Category>", report);
        }

        [Fact]
        public void ResultIsNotReadyWhenAChartsResultFileCannotBeWritten()
        {
            // Grouped by day on a date field that the metadata gives no date association: its values stay text, and writing
            // them as dates fails.
            var tpl = new Template { Title = "Days", Description = "Viruses by day" };
            var pie = new ContentUnit { Priority = 1, Title = "By day", MyType = ContentType.PieChart, ViewID = "VirusLog", CustomViewID = "", CreatorGuid = "",
                CategoryTitle = "Day", ValueTitle = "Count" };
            pie.CategoryField.Add(new ReportField(FieldType.Category, "VirusLog_LogTime", GroupType.Day));
            pie.DataField.Add(new ReportField(FieldType.Data, "VirusLog_VirusName", 0));
            tpl.AddUnit(pie);
            var instance = Generate(OutputFormat.XML, tpl, "{\"columns\":[\"VirusLog_LogTime datetime\",\"VirusLog_VirusName nvarchar(50)\"],\"rows\":[[\"2026-12-02 10:00:00\",\"EICAR\"]]}");
            Assert.False(Collect(instance).IsResultReady, Log);
        }

        [Fact]
        public void ResultIsNotReadyWhenAChartsQueryFails()
        {
            var instance = Generate(OutputFormat.XML);
            Data("{\"statements\":{" + TemplateRow(templateId) + ",\"FROM [tb_VirusLog]\":{\"error\":\"Query timeout expired\"}}}");
            Assert.False(Collect(instance).IsResultReady, Log);
        }

        ReportDataCollector Collect(ReportInstance instance)
        {
            var collector = new ReportDataCollector(conn, instance, "issuer-guid", "en_US");
            collector.IntiQueryEngine(Home + AppDataDir + "UIMeta.xml", Home + AppDataDir + "AdHocQueryXSD.xsd", Home + "log4net.config");
            collector.Execute(templateId);
            return collector;
        }

        [Fact]
        public void InstanceIsRecordedAndDeletedWithItsReportFile()
        {
            var wrapper = new InstanceWrapper(conn);
            var instance = new ReportInstance { ReportID = "6A1E5A1E-0000-4000-8000-000000000001", Name = "Weekly", Format = OutputFormat.XML,
                DateFrom = new DateTime(2026, 12, 1), DateTo = new DateTime(2026, 12, 8), SubmittedTime = new DateTime(2026, 12, 8) };
            Assert.True(wrapper.InsertInstance(instance, ReportType.Schedule));
            Assert.Contains($"@instid='{instance.ID}', @subid='6A1E5A1E-0000-4000-8000-000000000001', @name='Weekly', @isSchedule=1, @format=2", Log);
            Assert.Contains("@status=410", Log);

            File.WriteAllText(Home + @"WebUI\exports\OutputReports\Weekly.xml", "<CALLEDORReport/>");
            Data("{\"statements\":{\"sp_RPT_DeletetInstance\":{\"results\":[{\"columns\":[\"Name nvarchar(50)\",\"Format int\",\"Location nvarchar(256)\"],\"rows\":[[\"Weekly\",2,\"Weekly.xml\"]]}]}}}");
            Assert.True(wrapper.DeleteReportInstance(instance.ID, TemplateVersion.CM50, out string name));
            Assert.Equal("Weekly", name);
            Assert.False(File.Exists(Home + @"WebUI\exports\OutputReports\Weekly.xml"));
            Assert.Contains($"sp_ACL_DeleteResource", Log);
        }

        [Fact]
        public void ContentTableListsTheTemplatesUnits()
        {
            string id = SaveTemplate(VirusTemplate());
            Data("{\"statements\":{" + TemplateRow(id) + "}}");
            var rows = new ContentTableProvider(conn, "U-1", id).GetDocument(10, 1, "", true, new string[0]).SelectNodes("/Page/Table/Object");
            Assert.Equal(2, rows.Count);
            Assert.Contains("Value=\"About\" HREF=\"Edit_StaticText.aspx?type=StaticText&amp;p=1\"", rows[0].OuterXml);
            Assert.Contains("Value=\"Top viruses\" HREF=\"Edit_Views.aspx?type=PieChart&amp;p=2\"", rows[1].OuterXml);
        }

        [Fact]
        public void CascadingDeletionIsQueuedAndTheCascadingProcessorIsAskedAndNotified()
        {
            int port = ProgramRunner.FreePort();
            Data("{\"statements\":{\"insert into tb_ReportDelQueue\":{\"rows_affected\":1}," + ProcessRow("ID_CAS_PROCESSOR", port) + "}}");
            conn.ConnStrKey = "wizard-" + Guid.NewGuid();
            var requests = new List<ushort>();
            using (var cas = new IPCServer(port))
            {
                cas.IPCResponseHandler += (IPCBufferReader request, ref StreamBuffer response) =>
                {
                    ushort id = request.PopUInt16();
                    requests.Add(id);
                    response.AddUInt16((ushort)(id + 1)).AddInt32(1);
                };
                var util = new CasReportUtility(conn);
                util.InsertDeleteQueue("INST-1", 2);
                Assert.True(util.IsCascading());
                util.NotifyCasServerToUploadDelList();
            }
            Assert.Contains("@id='INST-1'", Log);
            Assert.Contains("@type=2", Log);
            Assert.Equal(new ushort[] { (ushort)CALLEDORCasProcessorIPC.CasMcpCmd.SC_CAS_QUERY_CASCADING_STATE_REQUEST, (ushort)CALLEDORReportServerIPC.enReportServerIPCMessage.SC_RPT_DELETE_REPORT_REQUEST }, requests);
        }


        static string ProcessRow(string name, int port) => "\"SELECT PI_Name\":{\"results\":[{\"table\":\"tb_ProcessInfo\",\"keys\":[\"PI_Name\"],\"columns\":[\"PI_Name nvarchar(64)\",\"PI_State int\",\"PI_FileName nvarchar(260)\",\"PI_ListenPort int\",\"PI_HostName nvarchar(64)\"]," +
            $"\"rows\":[[\"{name}\",1,\"x.exe\",{port},\"localhost\"]]}}]}}";

        /// ASP.NET hands WebConnectionStrings the web application's connection strings; here the test host's. The process table
        /// it names is kept for the process (and Fill adds rows), so it is read afresh.
        void UseWebConnection()
        {
            var connections = System.Web.Configuration.WebConfigurationManager.ConnectionStrings;
            connections.Remove("db_CMConnectionString");
            connections.Add(new System.Configuration.ConnectionStringSettings("db_CMConnectionString", conn.GetConnectionString(), "System.Data.SqlClient"));
            var web = new AlmeZo.CALLEDOR.Utilities.Web.WebConnectionStrings("db_CMConnectionString");
            var processes = AlmeZo.CALLEDOR.Utilities.DB.ProcessInfoTable.GetProcessInfoTable(web);
            processes.ProcessesInfoTable.Clear();
            processes.Reload(web);
        }

        [Fact]
        public void ScheduledSubscriptionIsStoredMappedToItsTemplateAndTheScheduleReloaded()
        {
            int port = ProgramRunner.FreePort();
            Data("{\"statements\":{\"sp_RPT_InsertSubscription\":{\"rows_affected\":1},\"sp_RPT_DeleteMappingBySub\":{\"rows_affected\":0},\"sp_RPT_InsertSubTmpMapping\":{\"rows_affected\":1}," + ProcessRow("ID_CMD_PROCESSOR", port) + "}}");
            UseWebConnection();
            var requests = new List<ushort>();
            var report = new ReportProfile { Name = "Weekly viruses", Version = TemplateVersion.CM50, MyType = ReportType.Schedule, Templates = "T-1,T-2",
                Target = "", Frequency = (int)ScheduleType.Weekly, FrequencyEveryX = 1, Issuer = "root", IssuerGUID = "U-1", MailSubject = "", MailBody = "" };
            using (var server = new IPCServer(port))
            {
                server.IPCResponseHandler += (IPCBufferReader request, ref StreamBuffer response) =>
                {
                    ushort id = request.PopUInt16();
                    requests.Add(id);
                    response.AddUInt16((ushort)(id + 1)).AddInt32(0);
                };
                Assert.True(new CustomProfileWrapper(conn).InsertSubscription(report));
            }
            Assert.Contains($"@subid='{report.ID}', @name='Weekly viruses', @desc=", Log);
            Assert.Contains($"sp_RPT_InsertSubTmpMapping @subid, @tmpid', '@subid char(36),@tmpid char(36)', @subid='{report.ID}', @tmpid='T-2", Log);
            Assert.Equal(new[] { (ushort)CALLEDORReportServerIPC.enReportServerIPCMessage.SC_RPT_RELOAD_NEW_SCHEDULE_REQUEST }, requests);
        }

        [Fact]
        public void OnetimeSubscriptionForYesterdayCoversYesterday()
        {
            int port = ProgramRunner.FreePort();
            Data("{\"statements\":{\"sp_RPT_InsertSubscription\":{\"rows_affected\":1},\"sp_RPT_DeleteMappingBySub\":{\"rows_affected\":0},\"sp_RPT_InsertSubTmpMapping\":{\"rows_affected\":1}," + ProcessRow("ID_CMD_PROCESSOR", port) + "}}");
            UseWebConnection();
            var report = new ReportProfile { Name = "Yesterday", Version = TemplateVersion.CM50, MyType = ReportType.Onetime, Templates = "T-1",
                Target = "", Frequency = (int)ScheduleType.Onetime, FrequencyOption = 2, Issuer = "root", IssuerGUID = "U-1", MailSubject = "", MailBody = "" };
            using (var server = new IPCServer(port))
            {
                server.IPCResponseHandler += (IPCBufferReader request, ref StreamBuffer response) =>
                {
                    response.AddUInt16((ushort)(request.PopUInt16() + 1)).AddInt32(0);
                };
                Assert.True(new CustomProfileWrapper(conn).InsertSubscription(report));
            }
            Assert.Equal((DateTime.Today.AddDays(-1), DateTime.Today.AddMilliseconds(-1)), (report.From, report.To));
            Assert.Contains($"@isSchedule=0, @format=0, @orientation=0, @from={DateTime.Today.AddDays(-1):yyyy-MM-dd} 00:00:00.000,", Log);
        }

        /// <summary>The instance mailed through the SMTP stand-in to group G-1 (user U-1, extra address ops@example.test),
        /// with the settings and statements given besides; returns the mail as the stand-in wrote it.</summary>
        string MailOf(ReportInstance instance, string settings = "", string statements = "")
        {
            int smtpPort = ProgramRunner.FreePort(), ipcPort = ProgramRunner.FreePort();
            var mails = Directory.CreateDirectory(Path.Combine(dir, "mails")).FullName;
            File.WriteAllText(Home + "SystemConfiguration.xml", $"<Document><MSG><P Name=\"m_strTMS_InstallPath\" Value=\"{Home}\"/><P Name=\"m_strSMTPServerName\" Value=\"127.0.0.1\"/>" +
                $"<P Name=\"m_strSMTPServerPort\" Value=\"{smtpPort}\"/><P Name=\"m_strAdminEMailAddress\" Value=\"admin@example.test\"/><P Name=\"m_iSMTPEnable\" Value=\"0\"/>{settings}</MSG></Document>");
            Data("{\"statements\":{\"FROM dbo.tb_GroupAndUserRelation\":{\"results\":[{\"columns\":[\"USER_ID nvarchar(64)\"],\"rows\":[[\"U-1\"]]}]}," +
                "\"FROM dbo.tb_NtfUserGROUP\":{\"results\":[{\"columns\":[\"Add_EMailAddress nvarchar(64)\"],\"rows\":[[\"ops@example.test\"]]}]}," + statements + ProcessRow("ID_CMD_PROCESSOR", ipcPort) + "}}");
            UseWebConnection();
            using (var smtp = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SmtpServer.exe")}\" {smtpPort} {mails}") { UseShellExecute = false, RedirectStandardOutput = true }))
            using (var ipc = new IPCServer(ipcPort))
            try
            {
                smtp.StandardOutput.ReadLine();
                ipc.IPCResponseHandler += (IPCBufferReader request, ref StreamBuffer response) =>
                {
                    ushort id = request.PopUInt16();
                    response.AddUInt16((ushort)(id + 1)).AddUnicodeStr("<UserInfos><User Id=\"U-1\" Name=\"root\" Mail=\"root@example.test\"/></UserInfos>");
                };
                var deliverer = new ReportDeliverer(instance);
                Assert.Equal(new[] { "U-1" }, deliverer.Recipients);
                Assert.True(deliverer.SendMail(), deliverer.FailReason);
            }
            finally { smtp.Kill(); }
            return File.ReadAllText(Directory.GetFiles(mails).Single());
        }

        [Fact]
        public void FinishedReportIsMailedToTheGroupsUsersAndItsExtraAddresses()
        {
            string mail = MailOf(new ReportInstance { ID = "I-1", Name = "Weekly", Recipients = "(G)G-1", Format = OutputFormat.XML,
                DateFrom = new DateTime(2026, 12, 1), DateTo = new DateTime(2026, 12, 8), NotifictionSubject = "", NotifictionBody = "" });
            Assert.Contains("RCPT TO:<root@example.test>", mail);
            Assert.Contains("RCPT TO:<ops@example.test>", mail);
            Assert.Contains("Subject: Report: Weekly", mail);
        }

        [Fact]
        public void ReportsOverTheMailLimitAreNotAttachedWhenTwoShareANameAndOneHasNoExtension()
        {
            string id1 = Guid.NewGuid().ToString(), id2 = Guid.NewGuid().ToString();
            foreach (var file in new[] { "Weekly_1.xml", "Weekly_2" })
                File.WriteAllText(Home + @"WebUI\exports\OutputReports\" + file, "<CALLEDORReport>" + new string('x', 2048) + "</CALLEDORReport>");
            string mail = MailOf(new ReportInstance { ID = id1, Name = "Weekly", Recipients = "(G)G-1", Format = OutputFormat.XML, IsAttached = true,
                DateFrom = new DateTime(2026, 12, 1), DateTo = new DateTime(2026, 12, 8), NotifictionSubject = "", NotifictionBody = "" },
                "<P Name=\"m_iZipReportAttachment\" Value=\"0\"/><P Name=\"m_strMaxSMTPReportKBSize\" Value=\"1\"/>",
                "\"From v_ReportInstance\":{\"results\":[{\"columns\":[\"RPT_InstanceID varchar(36)\",\"RPT_OutputFormat int\",\"RPT_Status int\",\"RPT_Version int\",\"RPT_InstanceLocation nvarchar(50)\",\"RPT_Name nvarchar(50)\"]," +
                $"\"rows\":[[\"{id1}\",2,110,2,\"Weekly_1.xml\",\"Weekly\"],[\"{id2}\",2,110,2,\"Weekly_2\",\"Weekly\"]]}}]}},");
            Assert.DoesNotContain("Content-Disposition: attachment", mail, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void HistoryTableListsTheSubscriptionsReportsOfItsVersion()
        {
            Data("{\"statements\":{\"from v_ReportInstance\":{\"results\":[{\"columns\":[\"RPT_InstanceID varchar(36)\",\"RPT_ID varchar(36)\",\"RPT_Name nvarchar(50)\",\"RPT_DateFrom datetime\",\"RPT_DateTo datetime\"," +
                "\"RPT_OutputFormat int\",\"RPT_Version int\",\"ReportType nvarchar(10)\",\"RPT_Size int\",\"RPT_Status int\",\"RPT_SubmittedTime datetime\",\"RPT_CompletedTime datetime\",\"RPT_IsUseCalendarDay int\",\"RPT_InstanceLocation nvarchar(50)\",\"CanDelete int\"]," +
                "\"rows\":[[\"I-1\",\"S-1\",\"Weekly\",\"2026-12-01 00:00:00\",\"2026-12-08 00:00:00\",2,2,\"1\",2048,110,\"2026-12-08 01:00:00\",\"2026-12-08 01:05:00\",0,\"Weekly.xml\",1]]}]}}}");
            var provider = new HistoryTableProvider(conn.GetConnectionString(), new AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership.CALLEDOR_MembershipUser { UserGuid = "U-1", UserName = "root" })
                { ID = "S-1", Version = "5.0" };
            var rows = provider.GetDocument(10, 1, "", true, new string[0]).SelectNodes("/Page/Table/Object");
            Assert.Contains("@m_SubID='S-1', @version=2", Log);
            Assert.Equal(1, rows.Count);
            Assert.Contains("Weekly", rows[0].OuterXml);
            Assert.Contains("<Data Type=\"data\" Value=\"12/08/2026 01:05 AM\" /><Data Type=\"data\" Value=\"EXCEL\" /><Data Type=\"data\" Value=\"2 KB\" />", rows[0].OuterXml);
        }

        [Fact]
        public void MyReportsTableLinksACompletedReportWhoseFileNameHasNoExtension()
        {
            Data("{\"statements\":{\"sp_ACL_GetMyReportInstanceList\":{\"results\":[{\"columns\":[\"RPT_InstanceID varchar(36)\",\"RPT_ID varchar(36)\",\"RPT_Name nvarchar(50)\",\"RPT_DateFrom datetime\",\"RPT_DateTo datetime\"," +
                "\"RPT_OutputFormat int\",\"RPT_Version int\",\"ReportType nvarchar(10)\",\"RPT_Size int\",\"RPT_Status int\",\"RPT_SubmittedTime datetime\",\"RPT_CompletedTime datetime\",\"RPT_IsUseCalendarDay int\",\"RPT_InstanceLocation nvarchar(50)\"]," +
                "\"rows\":[[\"I-1\",\"S-1\",\"Weekly\",\"2026-12-01 00:00:00\",\"2026-12-08 00:00:00\",2,2,\"1\",2048,110,\"2026-12-08 01:00:00\",\"2026-12-08 01:05:00\",0,\"Weekly\"]]}]}}}");
            var rows = new MyReportTableProvider(conn.GetConnectionString(), "U-1").GetDocument(10, 1, "", true, new string[0]).SelectNodes("/Page/Table/Object");
            Assert.Equal(1, rows.Count);
            Assert.Contains("HREF=\"Report.aspx?InstID=Weekly&amp;", rows[0].OuterXml);
        }

        [Fact]
        public void OnetimeTableShowsCreatedThenGeneratedTimeAndLinksAReportWhoseFileNameHasNoExtension()
        {
            Data("{\"statements\":{\"v_ReportOnetime\":{\"results\":[{\"columns\":[\"RPT_ID varchar(36)\",\"RPT_Name nvarchar(50)\",\"RPT_Description nvarchar(50)\",\"RPT_From datetime\",\"RPT_To datetime\",\"RPT_Freq int\"," +
                "\"RPT_CreatedDate datetime\",\"RPT_Version int\",\"RPT_OutputFormat int\",\"RPT_Size int\",\"RPT_Status int\",\"RPT_InstanceID varchar(36)\",\"RPT_LatestUpdateTime datetime\",\"RPT_InstanceLocation nvarchar(50)\",\"RPT_Type int\",\"CanDelete int\"]," +
                "\"rows\":[[\"S-1\",\"Yesterday\",\"d\",\"2026-12-07 00:00:00\",\"2026-12-07 23:59:00\",0,\"2026-12-08 01:00:00\",2,2,2048,110,\"I-1\",\"2026-12-08 01:05:00\",\"Yesterday\",1,1]]}]}}}");
            var provider = new OnetimeTableProvider(conn.GetConnectionString(), new AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership.CALLEDOR_MembershipUser { UserGuid = "U-1", UserName = "root" });
            var rows = provider.GetDocument(10, 1, "", true, new string[0]).SelectNodes("/Page/Table/Object");
            Assert.Equal(1, rows.Count);
            Assert.Contains("<Data Type=\"data\" Value=\"12/08/2026 01:00 AM\" /><Data Type=\"data\" Value=\"12/08/2026 01:05 AM\" />", rows[0].OuterXml);
            Assert.Contains("HREF=\"Report.aspx?InstID=Yesterday&amp;", rows[0].OuterXml);
        }

        [Fact]
        public void EndpointTopNReadFromAParameterDocumentTakesTheConfiguredOverride()
        {
            File.WriteAllText(Home + "SystemConfiguration.xml", $"<Document><MSG><P Name=\"m_strTMS_InstallPath\" Value=\"{Home}\"/><P Name=\"m_ID_CTD_N_ENDPOINT_TOP_N\" Value=\"50\"/></MSG></Document>");
            Directory.CreateDirectory(Home + "Resource");
            foreach (var f in new[] { @"Resource\\ReportTemplateProfile.xml", "Resource/ReportTemplateProfile.xml" })
                File.WriteAllText(Home + f, "<Document/>");
            var param = new TemplateParamWrapper();
            param.SetTemplateParam("<Document><MSG><Group><P Name=\"TypeID\" Value=\"ID_CTD_N_ENDPOINT\"/><P Name=\"ID_TOP_N\" Value=\"10\"/></Group></MSG></Document>");
            Assert.Equal("50", param.GetGroupValueWithKey()["ID_CTD_N_ENDPOINT_TOP_N"]);
        }

        /// <summary>The rows of a grid result whose one numeric column holds the values given, in order; the top 2, descending.</summary>
        int[] TopTwoDescending(params string[] values)
        {
            File.WriteAllText(Path.Combine(dir, "meta.xml"), "<InformationMetaDatas><InformationMetaData><QueryViews><View ViewID=\"V\"><FieldSet>" +
                "<Field FieldID=\"V_Count\" FieldType=\"Number\" FunctorAssID=\"FT_ASS_NUMERIC\"/></FieldSet></View></QueryViews></InformationMetaData></InformationMetaDatas>");
            File.WriteAllText(Path.Combine(dir, "grid.xml"), "<R><VIEW>" + string.Concat(values.Select(v => $"<ITEM><FIELD>{v}</FIELD></ITEM>")) + "</VIEW></R>");
            var meta = new AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery.UIMetaQuery(Path.Combine(dir, "meta.xml"));
            var translator = new AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery.UITranslator(meta, new AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.StringTableXmlWrapper(), null);
            var unit = new ContentUnit { MyType = ContentType.GridTable };
            unit.DataField.Add(new ReportField(FieldType.Data, "V_Count") { SortedRank = 1, OrderBy = OrderType.DESC });
            unit.MyProperties.Add(new Property(FieldType.Data) { TopN = 2 });
            string[] fields = { "V_Count" };
            return (int[])new GridTopNRowIndexCollector("I-1", Path.Combine(dir, "grid.xml"), translator, meta).GetTopNRowIndexArray(ref unit, ref fields);
        }

        [Fact]
        public void NumericTopNDescendingKeepsTheLargestValues() => Assert.Equal(new[] { 2, 1 }, TopTwoDescending("2", "5", "9", "4"));

        [Fact]
        public void NumericTopNKeepsADecimalValueOfTheFirstRows() => Assert.Equal(new[] { 3, 1 }, TopTwoDescending("2", "7.5", "5", "9"));

        [Fact]
        public void NumericTopNOfFewerRowsListsEachRowOnce() => Assert.Equal(new[] { 0 }, TopTwoDescending("4"));

        [Fact]
        public void TemplateTableShowsACreatorNameWithAnAmpersand()
        {
            Data("{\"statements\":{\"tb_ReportCustomTemplate RCT\":{\"results\":[{\"columns\":[\"RPT_TemplateID varchar(36)\",\"RPT_TemplateName nvarchar(50)\",\"RPT_TemplateDescription nvarchar(50)\",\"RPT_Creator nvarchar(50)\"," +
                "\"RPT_ModifiedUser nvarchar(50)\",\"RPT_LastUpdatedDate datetime\",\"Quantity int\",\"RPT_TemplateLocation nvarchar(256)\",\"CanDelete int\"]," +
                "\"rows\":[[\"T-1\",\"Viruses\",\"d\",\"R&D\",\"R&D\",null,null,\"Custom\\\\T-1.xml\",1]]}]}}}");
            var provider = new TemplateTableProvider(conn.GetConnectionString(), new AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership.CALLEDOR_MembershipUser { UserGuid = "U-1", UserName = "root" });
            var rows = provider.GetDocument(10, 1, "", true, new string[0]).SelectNodes("/Page/Table/Object");
            Assert.Equal(1, rows.Count);
            Assert.Contains("<Data Type=\"data\" Value=\"R&amp;D\" /><Data Type=\"data\" Value=\"R&amp;D\" />", rows[0].OuterXml);
        }
    }
}
