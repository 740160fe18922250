using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>The MS report command (050) over DynamicReport (008), the report bridges (007, 073).</summary>
    [Collection("ProductRegistry")]
    public class ReportTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "report-" + Path.GetRandomFileName())).FullName;
        readonly string dsn = "rpt_" + Path.GetRandomFileName().Replace(".", "");
        Process server;

        public void Dispose()
        {
            if (server != null && !server.HasExited) server.Kill();
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\ODBC\ODBC.INI\" + dsn, false);
        }

        /// The program folder (links to bin/) with the report profile.
        string App()
        {
            var app = Directory.CreateDirectory(Path.Combine(dir, "app", "Resource", "en_US")).Parent.Parent.FullName;
            foreach (var f in Directory.GetFiles(Path.Combine(ProgramRunner.Root, "bin")))
                if (f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config"))
                    Process.Start("ln", $"-s \"{f}\" \"{app}\"").WaitForExit();
            // the shipped profile: beside the exe for DynamicReport, and in the parent of the report folder for MSReportCmd's compound reports
            foreach (var profile in new[] { Path.Combine(app, "Resource", "en_US"), dir })
                Process.Start("ln", $"-s \"{Path.Combine(ProgramRunner.Root, "bin", "Resource", "en_US", "ReportTemplateProfile.xml")}\" \"{profile}\"").WaitForExit();
            return app;
        }

        void StartSql()
        {
            File.WriteAllText(Path.Combine(dir, "data.json"), "{\"procedures\":{\"sp_RPT_AVSummary\":{\"results\":[{\"columns\":[\"Virus nvarchar(20)\",\"Count int\"],\"rows\":[[\"EICAR\",3]]}]}}}");
            server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            using (var k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ODBC\ODBC.INI\" + dsn))
            {
                k.SetValue("Server", "127.0.0.1," + server.StandardOutput.ReadLine().Split(':')[1]);
                k.Flush();
            }
            // the export reads m_IsABCpdfEnable from SystemConfiguration.xml in the product folder
            File.WriteAllText(Path.Combine(dir, "SystemConfiguration.xml"), "<Document><MSG><P Name=\"m_IsABCpdfEnable\" Value=\"false\"/></MSG></Document>");
            using (var k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\AlmeZo\TVCS"))
            {
                k.SetValue("HomeDirectory", dir);
                k.Flush();
            }
            Directory.CreateDirectory(Path.Combine(dir, "Reports"));
            File.WriteAllText(Path.Combine(dir, "Reports", "AVSummary.rdlc"),
                "<Report xmlns=\"http://schemas.microsoft.com/sqlserver/reporting/2010/01/reportdefinition\"><DataSets><DataSet Name=\"d\"/></DataSets>" +
                "<ReportParameters><ReportParameter Name=\"ID_REPORT_TITLE\"/><ReportParameter Name=\"DateFrom\"/><ReportParameter Name=\"DateTo\"/></ReportParameters>" +
                "<ReportSections><ReportSection><Body><ReportItems><Tablix Name=\"x\"><DataSetName>d</DataSetName></Tablix></ReportItems></Body></ReportSection></ReportSections></Report>");
        }

        string Job(string report, string groups = "")
        {
            var job = Path.Combine(dir, "job.xml");
            string P(string n, string v) => $"<P Name=\"{n}\" Value=\"{v}\"/>";
            File.WriteAllText(job, "<Document><MSG>" + P("RPTFilePathName", dir + "\\Reports\\" + report) + P("ID_FilePathName", dir + "/out.pdf") +
                P("ID_ExportFormatType", "31") + P("ID_RPT_IsUsingCalendarDay", "0") + P("DateFrom", "2026-12-01 00:00:00") + P("DateTo", "2026-12-02 00:00:00") +
                P("ID_RPT_IssueUser", "root") + P("ID_RPT_IssueUserGUID", "g") + P("ID_RPT_IssueDateInX", "x") + P("ID_REPORT_TITLE", "Weekly") +
                P("ID_REPORT_DESCRIPTION", "d") + P("ID_Account", "sa") + P("ID_DBName", "db_ControlManager") + P("ID_DSN", dsn) + P("ID_Password", "") +
                groups.Replace("'", "\"") + "</MSG></Document>");
            return job;
        }

        string RunJob(string job)
        {
            var (code, output) = ProgramRunner.Run(Path.Combine(App(), "MSReportCmd.exe"), $"-config={job} -lang=en_US -sqltimeout=30", workDir: dir);
            Assert.True(code == 0, code + output);
            return File.ReadAllText(Path.Combine(dir, "out.pdf"));
        }

        [Fact]
        public void MSReportCmdRendersReportFromStoredProcedure()
        {
            StartSql();
            var report = RunJob(Job("AVSummary.rdlc"));
            Assert.Contains("ID_REPORT_TITLE = Weekly", report);
            Assert.Contains("dsAV: EICAR | 3", report);
            Assert.Contains("sp_RPT_AVSummary @DateFrom=2026-12-01 00:00:00.000, @DateTo=2026-12-02 00:00:00.000", File.ReadAllText(Path.Combine(dir, "log.txt")));
        }

        [Fact]
        public void CompoundReportTakesEachSubreportsDataWithItsGroupsParameters()
        {
            StartSql();
            File.WriteAllText(Path.Combine(dir, "Reports", "MainReport.rdlc"),
                "<Report xmlns=\"http://schemas.microsoft.com/sqlserver/reporting/2010/01/reportdefinition\"><DataSets><DataSet Name=\"d\"/></DataSets>" +
                "<ReportParameters><ReportParameter Name=\"ID_INDEX_1\"/></ReportParameters><ReportSections><ReportSection><Body/></ReportSection></ReportSections></Report>");
            var report = RunJob(Job("MainReport.rdlc", $"<Group Type='1'><P Name='RPTFilePathName' Value='{dir}\\Reports\\AVSummary.rdlc'/>" +
                "<P Name='TypeID' Value='av'/><P Name='SubReportTitle' Value='Virus summary'/><P Name='DateFrom' Value='2026-11-01 00:00:00'/><P Name='DateTo' Value='2026-11-02 00:00:00'/></Group>"));
            Assert.Contains("ID_INDEX_1 = Virus summary", report);
            Assert.Contains("[AVSummary]\ndsAV: EICAR | 3", report);
            Assert.Contains("sp_RPT_AVSummary @DateFrom=2026-11-01 00:00:00.000, @DateTo=2026-11-02 00:00:00.000", File.ReadAllText(Path.Combine(dir, "log.txt")));
        }

        [Fact]
        public void MSReportCmdWithoutConfigFails()
        {
            var (code, output) = ProgramRunner.Run("MSReportCmd.exe", "-lang=en_US", workDir: dir);
            Assert.NotEqual(0, code);
            Assert.Contains("The URL cannot be empty", output);
        }
    }
}
