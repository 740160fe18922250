using System.IO;
using System.Text;
using Xunit;

namespace Security.Tests
{
    /// <summary>The managed halves of the native report bridges, called as the native code calls them (ANSI and wide C strings).</summary>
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
    }
}
