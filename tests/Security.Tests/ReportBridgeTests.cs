using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>The managed halves of the native report bridges, called as the native code calls them (ANSI and wide C strings).</summary>
    [Collection("ProductRegistry")]
    public unsafe class ReportBridgeTests
    {
        static sbyte[] A(string s) => (sbyte[])(object)Encoding.Default.GetBytes(s + "\0");

        [Fact]
        public void CrystalBridgeExportsReportWithSubreportAndParameters()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "crwrapper-" + Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(dir, "Main.rpt"), "{?ID_REPORT_TITLE}");
            File.WriteAllText(Path.Combine(dir, "Virus.rpt"), "{?DateFrom}");
            var output = Path.Combine(dir, "out.pdf");
            fixed (sbyte* main = A(Path.Combine(dir, "Main.rpt")), sub = A(Path.Combine(dir, "Virus.rpt")), title = A("Virus list"),
                   dsn = A("dsn"), db = A("db_ControlManager"), user = A("sa"), pw = A("x"), name = A("ID_REPORT_TITLE"), from = A("DateFrom"), file = A(output), subName = A("Virus.rpt"))
            fixed (char* weekly = "Weekly", day = "2026-12-01")
            {
                Assert.True(CRWrapperCLR.mgInitial());
                Assert.True(CRWrapperCLR.mgOpenReport(main));
                CRWrapperCLR.mgSetDatabaseName(dsn, db, user, pw);
                Assert.True(CRWrapperCLR.mgAddSubReport(sub, title, 1, 1));
                Assert.Equal(2, CRWrapperCLR.mgGetAllParameterFieldData());
                Assert.Equal(1, CRWrapperCLR.mgGetGroupIdByReportName(subName));
                CRWrapperCLR.mgAddParameterField(name, 0, weekly, 0);
                CRWrapperCLR.mgAddParameterField(from, 0, day, 1);
                Assert.True(CRWrapperCLR.mgSetExportFormatType(31));
                Assert.True(CRWrapperCLR.mgSetExportDestinationType(1));
                Assert.True(CRWrapperCLR.mgSetExportDiskFileName(file));
                Assert.True(CRWrapperCLR.mgExportReport());
            }
            var report = File.ReadAllText(output);
            Assert.Contains("(PortableDocFormat)", report);
            Assert.Contains(".ID_REPORT_TITLE = Weekly", report);
            Assert.Contains("Virus.rpt.DateFrom = 2026-12-01", report);
            Assert.Contains("logon dsn/db_ControlManager as sa", report);
        }

        /// The report-viewer bridge (073) over DynamicReport: its profile is read from Resource/&lt;lang&gt; under the application folder.
        [Fact]
        public void ReportViewerBridgeExportsReportFromStoredProcedure()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "clrviewer-" + Path.GetRandomFileName())).FullName;
            string dsn = "rpt_" + Path.GetRandomFileName().Replace(".", "");
            var profile = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource", "en_US")).FullName;
            File.WriteAllText(Path.Combine(profile, "ReportTemplateProfile.xml"), "<Document><MSG><Group><ReportName>AVSummary</ReportName><SQL>sp_RPT_AVSummary</SQL><DataSource>dsAV</DataSource>" +
                "<SQLParameter Name=\"@Title\" Type=\"SqlDbType.NVarChar\" Size=\"64\">ID_REPORT_TITLE</SQLParameter></Group></MSG></Document>");
            File.WriteAllText(Path.Combine(dir, "AVSummary.rdlc"), "<Report xmlns=\"http://schemas.microsoft.com/sqlserver/reporting/2010/01/reportdefinition\"><DataSets><DataSet Name=\"d\"/></DataSets>" +
                "<ReportParameters><ReportParameter Name=\"ID_REPORT_TITLE\"/></ReportParameters><ReportSections><ReportSection><Body/></ReportSection></ReportSections></Report>");
            File.WriteAllText(Path.Combine(dir, "data.json"), "{\"procedures\":{\"sp_RPT_AVSummary\":{\"results\":[{\"columns\":[\"Virus nvarchar(20)\",\"Count int\"],\"rows\":[[\"EICAR\",3]]}]}}}");
            using (var server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(ProgramRunner.Root, "bin", "SqlServer.exe")}\" 0 data.json log.txt")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true }))
            try
            {
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\ODBC.INI\" + dsn, "Server", "127.0.0.1," + server.StandardOutput.ReadLine().Split(':')[1]);
                var output = Path.Combine(dir, "out.pdf");
                fixed (sbyte* msg = A("start"), name = A("AVSummary"), lang = A("en_US"), rdlc = A(Path.Combine(dir, "AVSummary.rdlc")), dsnA = A(dsn), db = A("db_ControlManager"),
                       user = A("sa"), pw = A(""), title = A("ID_REPORT_TITLE"), file = A(output))
                fixed (char* weekly = "Weekly")
                {
                    Module1.mgMSLog(0, msg);
                    Assert.Equal(1, Module1.mgMSInitial(name));
                    Assert.True(Module1.mgMSSetLang(lang));
                    Assert.True(Module1.mgMSOpenReport(rdlc));
                    Module1.mgMSSetDatabaseName(dsnA, db, user, pw);
                    Assert.Equal(1, Module1.mgMSGetAllParameterFieldData());
                    Assert.True(Module1.mgMSAddParameterField(title, weekly, 0));
                    Assert.True(Module1.mgMSSetExportFormatType(0));
                    Assert.True(Module1.mgMSSetExportDiskFileName(file));
                    Assert.True(Module1.mgMSReadRecords(name));
                    Assert.True(Module1.mgMSExportReport());
                }
                var report = File.ReadAllText(output);
                Assert.Contains("ID_REPORT_TITLE = Weekly", report);
                Assert.Contains("dsAV: EICAR | 3", report);
            }
            finally
            {
                server.Kill();
                // DynamicReport's scratch copy of the definition, under its backslash name beside bin/
                File.Delete(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "\\Resource\\en_US\\all.rdlc");
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\ODBC\ODBC.INI\" + dsn, false);
            }
        }

        /// 119: the report templates' strings (embedded) and their localized lookup with format arguments from the .resources files in .\\Resource.
        [Fact]
        public void ReportTemplateStringIsLocalizedWithItsArguments()
        {
            string text = NormeDex.ResourceEx.MSReportTemplates.overall_ctd_channel_compare_to1;
            Assert.Equal("Detections increased by {0} compared to the previous period", text);
            // the file the build writes to bin/Resource, where a program finds it (its folder is the working folder, MONO_IOMAP=all);
            // without MONO_IOMAP the code's .\Resource is one folder name: the file is copied into a folder of that name
            const string name = "NormeDex.ResourceEx.MSReportTemplates.resources";
            var res = Path.Combine(Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), ".\\Resource")).FullName, name);
            File.Copy(Path.Combine(ProgramRunner.Root, "bin", "Resource", name), res, true);
            try
            {
                Assert.Equal("Detections increased by 12 compared to the previous period",
                    NormeDex.ResourceEx.LocalizedValue.GetString("overall_ctd_channel_compare_to1", "en-US", "12"));
            }
            finally { File.Delete(res); }
        }
    }
}
