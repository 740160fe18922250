using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace Security.Tests
{
    public class SplitDocxTablesTests
    {
        static Table MakeTable(string name, int rows) =>
            new Table(Enumerable.Range(0, rows).Select(i => new TableRow(new TableCell(new Paragraph(new Run(new Text(name + i)))))));

        [Fact]
        public void SplitsTableRowsIntoFilesOf5000()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "splitdocx-" + Path.GetRandomFileName())).FullName;
            var src = Path.Combine(dir, "big.docx");
            using (var doc = WordprocessingDocument.Create(src, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                doc.AddMainDocumentPart().Document = new Document(new Body(
                    MakeTable("a", 3000), new Paragraph(new Run(new Break())), MakeTable("b", 3000)));

            var (code, output) = ProgramRunner.Run("SplitDocxTables.exe", $"\"{src}\"", stdin: "x");

            Assert.Equal(0, code);
            Assert.Contains("Total table rows in this file: 6000 (Split to 2 files.)", output);
            Assert.Contains("All done. Press any key.", output);
            using (var doc = WordprocessingDocument.Open(Path.Combine(dir, "big-1.docx"), false))
            {
                var tables = doc.MainDocumentPart.Document.Body.Elements<Table>().ToList();
                Assert.Equal(new[] { 3000, 2000 }, tables.Select(t => t.Elements<TableRow>().Count()));
                Assert.Equal("b1999", tables[1].Elements<TableRow>().Last().InnerText);
            }
            using (var doc = WordprocessingDocument.Open(Path.Combine(dir, "big-2.docx"), false))
            {
                var body = doc.MainDocumentPart.Document.Body;
                // table a is gone with the page-break paragraph after it
                Assert.IsType<Table>(body.FirstChild);
                Assert.Equal(1000, body.Elements<Table>().Single().Elements<TableRow>().Count());
                Assert.Equal("b2000", body.Elements<Table>().Single().Elements<TableRow>().First().InnerText);
            }
        }

        [Fact]
        public void MissingArgumentOrFileGivesItsMessage()
        {
            Assert.Contains("Usage: SplitDocxTables [docx file1 name] [file2 ...]", ProgramRunner.Run("SplitDocxTables.exe", "").Output);
            var (_, output) = ProgramRunner.Run("SplitDocxTables.exe", "/nonexistent/none.docx", stdin: "x");
            Assert.Contains("Could not find", output);
            Assert.Contains("All done. Press any key.", output);
        }
    }
}
