/*
 * Splits each .docx file named on the command line into several .docx files, each keeping one
 * window of table rows. Main builds an output prefix per file and calls SplitOneDocx. SplitOneDocx
 * counts the rows in a read-only pass, then, for each window of iMaxRowPerTable rows, hands a
 * fresh in-memory copy of the original to OutputTheseRows. OutputTheseRows walks the body's
 * top-level tables in order, and CountAndKeepTheseRows deletes every row before or after the
 * window, recursing into tables nested in cells and sharing one running row counter passed by ref.
 * Tables left empty are removed along with an adjacent text-free paragraph whose first run holds a
 * Break.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using DocumentFormat.OpenXml.Office.CoverPageProps;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace SplitDocxTables
{
    class Program
    {
        /// <summary>
        /// Rows per output file; passed unchanged as iRowsPerFile to every split of every file.
        /// </summary>
        static int iMaxRowPerTable = 5000;
        /// <summary>
        /// Written only by DisplayPrgress, as the estimated number of output files used to scale
        /// the percentage.
        /// </summary>
        static int iSplitFileCount = 0;

        /// <summary>
        /// Each backspace-space-backspace erases one character, so this clears up to 30 characters
        /// left of the cursor and lets the next message overwrite the old one on the same console
        /// line.
        /// </summary>
        static void MoveCursorToScreenLeft()
        {
            for (int i = 0; i < 30; i++)
            {
                Console.Write("\b \b");
            }
        }

        static void ShowConsoleMessage(string s)
        {
            MoveCursorToScreenLeft();
            Console.Write(s);
        }

        /// <summary>
        /// Overall progress is the running row counter plus one whole file's rows for each earlier
        /// split, printed only when it is a multiple of 1000 (including 0). Example: 12000 rows,
        /// 5000 per file, split 1, row 1000 gives 13000; file count is 12000/5000+1 = 3;
        /// 13000*100/36000 = 36%.
        /// </summary>
        static void DisplayPrgress(int iCurrentRow,int iRowsPerFile, int iCurrentSplitIndex, int iTotalRowsInFile)
        {
            int iCurrentProgress = iCurrentRow + iTotalRowsInFile * iCurrentSplitIndex;
            if (iCurrentProgress % 1000 != 0)
                return;

            iSplitFileCount = iTotalRowsInFile /iRowsPerFile + 1;
            iCurrentProgress = iCurrentProgress * 100 / (iTotalRowsInFile* iSplitFileCount);
            MoveCursorToScreenLeft();
            for (int i = 0; i < 6; i++)
            {
                Console.Write("\b \b");
            }
            Console.Write(iCurrentProgress+"% ");
        }

        /// <summary>
        /// The result is the table's own rows plus, recursively, the rows of tables sitting
        /// directly in those rows' cells. Example: 3 rows where one cell holds a 2-row table gives
        /// 5.
        /// </summary>
        static int CountRowsInATable(Table table)
        {
            int totalCount = 0;
            var rows = table.Elements<TableRow>();
            if (rows == null)
                return 0;
            totalCount = rows.Count();
            foreach (var row in rows)
            {
                var cells = row.Elements<TableCell>();
                if (cells == null)
                    break;

                foreach (var cell in cells)
                {
                    var tables = cell.Elements<Table>();
                    if (tables == null)
                        break;

                    foreach (var t in tables)
                    {
                        totalCount += CountRowsInATable(t);
                    }
                }
            }
            return totalCount;
        }

        /// <summary>
        /// The document is opened read-only, so counting leaves the stream as it was. Counting
        /// starts only from tables that are direct children of the body, the same tables
        /// OutputTheseRows walks.
        /// </summary>
        static int CountTotalRowsInFile(MemoryStream stream)
        {
            Console.Write("Counting rows...");
            int totalTableRowCount = 0;
            using (WordprocessingDocument doc = WordprocessingDocument.Open(stream, false))
            {

                Body body = doc.MainDocumentPart.Document.Body;
                int tableCount = body.Elements<Table>().Count();
                var tables = body.Elements<Table>();
                for (int index = 0; index < tableCount; index++)
                {
                    Table currentTable = tables.ElementAt(index);
                    if (currentTable != null)
                    {
                        totalTableRowCount += CountRowsInATable(currentTable);
                    }
                }
            }
            Console.WriteLine("");
            return totalTableRowCount;
        }

        /// <summary>
        /// Advances iCurrentRow once per row and once per nested row, in document order, and
        /// deletes rows outside iStartingRow up to iStartingRow + iRowsPerFile. index is the
        /// caller's position in its list of sibling tables, and it is decremented when this table
        /// is removed so the caller's next ElementAt reaches the table that moved into its place.
        /// </summary>
        static void CountAndKeepTheseRows(ref int index, ref Table table, int iCurrentSplitIndex, int iStartingRow, int iRowsPerFile, ref int iCurrentRow,int iTotalRowsInFile)
        {
            // The count is taken before any removal. iTotalRemovedRowCount then offsets ElementAt
            // because each removed row shifts later rows down: after row 0 is removed, original
            // row 1 sits at 1 - 1 = 0.
            int totalTableRowCount = table.Elements<TableRow>().Count();
            if (totalTableRowCount == 0)
                return;

            int iTotalRemovedRowCount = 0;
            for (int index2 = 0; index2 < totalTableRowCount; index2++)
            {
                DisplayPrgress(iCurrentRow, iRowsPerFile, iCurrentSplitIndex, iTotalRowsInFile);
                TableRow row = table.Elements<TableRow>().ElementAt(index2 - iTotalRemovedRowCount);
                // Rows at or past the window's end are removed without visiting their nested
                // tables, so the counter advances by one for the whole row.
                if (iCurrentRow >= iStartingRow + iRowsPerFile)
                {
                    iTotalRemovedRowCount += 1;
                    row.Remove();
                    iCurrentRow += 1;
                    /////// If it's the last row of this table, also delete the table
                    if (table.Elements<TableRow>().Count() == 0)
                    {
                        // A paragraph before the table is deleted with it only when its first run
                        // holds a Break element and the paragraph has no text. Other paragraphs
                        // are kept.
                        var paragraph = table.PreviousSibling<Paragraph>();
                        if (paragraph != null)
                        {
                            Run run = paragraph.GetFirstChild<Run>();
                            if (run != null)
                            {
                                Break tableBreak = run.GetFirstChild<Break>();
                                if (tableBreak != null && string.IsNullOrEmpty(paragraph.InnerText))
                                {
                                    paragraph.Remove();
                                }
                            }
                        }
                        table.Remove();
                        index -= 1;
                        // Returning is sound here because the table has no rows left to visit.
                        return;
                    }
                }
                else
                {
                    var totalCells = row.Elements<TableCell>().Count();
                    // For a row the counter has not yet carried past the window, an AtLeast height
                    // above 0x41C5 is switched to the Auto rule; the height value itself is left
                    // as it was.
                    var height = row.TableRowProperties == null ? null : row.TableRowProperties.OfType<TableRowHeight>().FirstOrDefault();
                    if ((height != null) && (height.Val > 0x41C5) && (height.HeightType == HeightRuleValues.AtLeast))
                    {
                        height.HeightType = HeightRuleValues.Auto;
                    }

                    for (int i = 0; i < totalCells; i++)
                    {
                        var tc = row.Elements<TableCell>().ElementAt(i);
                        if (tc == null) break;

                        var tableCount = tc.Elements<Table>().Count();
                        // tableIndex is incremented before each recursive call and decremented by
                        // it when the nested table is removed, so ElementAt(tableIndex) keeps
                        // landing on the next table still present.
                        int tableIndex = 0;
                        for (int j = 0; j < tableCount; j++)
                        {
                            var embeddedTable = tc.Elements<Table>().ElementAt(tableIndex);
                            if (embeddedTable == null)
                                break;
                            tableIndex++;
                            CountAndKeepTheseRows(ref tableIndex, ref embeddedTable, iCurrentSplitIndex, iStartingRow, iRowsPerFile, ref iCurrentRow,iTotalRowsInFile);

                        }
                    }
                    // This check runs after the nested tables, so iCurrentRow already includes
                    // their rows. Example: start 5000, counter 4998 on reaching the row, two
                    // nested rows removed brings it to 5000, which is not below 5000, so the outer
                    // row is kept.
                    if (iCurrentRow < iStartingRow)
                    {
                        iTotalRemovedRowCount += 1;
                        row.Remove();
                        /////// If it's the last row of this table, also delete the table
                        if (table.Elements<TableRow>().Count() == 0)
                        {
                            // Same paragraph rule as in the trailing case, but here the paragraph
                            // checked is the one after the table.
                            var paragraph = table.NextSibling<Paragraph>();
                            if (paragraph != null)
                            {
                                Run run = paragraph.GetFirstChild<Run>();
                                if (run != null)
                                {
                                    Break tableBreak = run.GetFirstChild<Break>();
                                    if (tableBreak != null && string.IsNullOrEmpty(paragraph.InnerText))
                                    {
                                        paragraph.Remove();
                                    }
                                }
                            }
                            table.Remove();
                            index -= 1;
                            // Counted here because the return skips the increment at the end of
                            // the loop.
                            iCurrentRow += 1;
                            return;
                        }
                    }
                    // Reached for kept rows and for removed leading rows that did not empty their
                    // table.
                    iCurrentRow += 1;
                }
            }
        }



        /// <summary>
        /// Edits the given stream in place, so each call needs its own copy of the original.
        /// tableCount is taken once, so the loop runs once per original top-level table while index
        /// follows the live positions.
        /// </summary>
        static void OutputTheseRows(MemoryStream stream, string sPrefix, int iCurrentSplitIndex, int iStartingRow, int iRowsPerFile, int iTotalRowsInFile)
        {
            int iFileIndex = iCurrentSplitIndex + 1;
            using (WordprocessingDocument doc = WordprocessingDocument.Open(stream, true))
            {
                ShowConsoleMessage("Reading whole document to memory...");
                Body body = doc.MainDocumentPart.Document.Body;
                ShowConsoleMessage("Read completed.");
                int tableCount = body.Elements<Table>().Count();
                int iCurrentRow = 0;
                int index = 0;
                for (int index1 = 0; index1 < tableCount; index1++)
                {
                    Table currentTable = body.Elements<Table>().ElementAt(index);
                    if (currentTable == null)
                        break;
                    // Advanced before the call, so a removal (index -= 1 in the callee) leaves it
                    // pointing at the table that moved into this slot.
                    index += 1;
                    CountAndKeepTheseRows(ref index, ref currentTable, iCurrentSplitIndex, iStartingRow, iRowsPerFile, ref iCurrentRow, iTotalRowsInFile);
                }

            }
            // The bytes are taken after the using block because disposing the editable document
            // saves the edits into the stream. Example: prefix dir/report and split 0 give
            // dir/report-1.docx.
            String outputFileName = sPrefix + "-" + iFileIndex + ".docx";
            DateTime dt = DateTime.Now;
            MoveCursorToScreenLeft();
            Console.WriteLine("Generate: " + outputFileName + "  (" + dt.ToShortTimeString() + ")");
            File.WriteAllBytes(outputFileName, stream.ToArray());
        }

        /// <summary>
        /// A read error prints the message and returns, so Main goes on to the remaining files.
        /// </summary>
        static void SplitOneDocx(string sSourceFilePath, string sPrefix, int iRowsPerFile)
        {
            Console.WriteLine("Working on " + sSourceFilePath + " ...");
            Console.WriteLine("Starting time: " + DateTime.Now.ToShortTimeString());
            byte[] byteArray = null;
            try
            {
                byteArray = File.ReadAllBytes(sSourceFilePath);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message.ToString() + "");
                return;
            }

            // mem holds the untouched original and is never opened as a document. WriteTo copies
            // all of its contents into each new working stream whatever its position.
            using (MemoryStream mem = new MemoryStream())
            {
                mem.Write(byteArray, 0, (int)byteArray.Length);
                MemoryStream stream = new MemoryStream();
                mem.WriteTo(stream);

                int totalTableRowCount = CountTotalRowsInFile(stream);
                // Ceiling division: 12001 rows / 5000 gives 2, and the remainder adds one, for 3
                // files. Zero rows produce no output, since the loop below never runs.
                int totalSplitCount = totalTableRowCount / iRowsPerFile;
                if ((totalTableRowCount % iRowsPerFile) != 0)
                    totalSplitCount++;

                Console.WriteLine("Total table rows in this file: " + totalTableRowCount + " (Split to " + totalSplitCount + " files.)");

                int iFileIndex = 0;
                for (var startRow = 0; startRow < totalTableRowCount; startRow += iRowsPerFile)
                {
                    OutputTheseRows(stream, sPrefix, iFileIndex++, startRow, iRowsPerFile, totalTableRowCount);
                    // The first window reuses the stream that was counted, and after the last
                    // window no further copy is made.
                    if (startRow + iRowsPerFile >= totalTableRowCount)
                        break;

                    stream = new MemoryStream();
                    mem.WriteTo(stream);
                }
            }
        }

        /// <summary>
        /// Directory plus file name without extension, so outputs land beside the source:
        /// dir/report.docx gives dir/report.
        /// </summary>
        static string CalculatePrefix(string sSourceFilePath)
        {
            string sLocation = Path.GetDirectoryName(sSourceFilePath);
            string sFilename = Path.GetFileNameWithoutExtension(sSourceFilePath);
            return Path.Combine(sLocation, sFilename);
        }

        /// <summary>
        /// Each argument is split on its own with the same rows-per-file limit. The total elapsed
        /// time is printed at the end, and the program waits for a key before exiting.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: SplitDocxTables [docx file1 name] [file2 ...]");
                return;
            }

            DateTime dt = DateTime.Now;
            for (int i = 0; i < args.Length; i++)
            {
                string sPrefix = CalculatePrefix(args[i]);
                SplitOneDocx(args[i],sPrefix, iMaxRowPerTable);
            }
            DateTime dt2 = DateTime.Now;
            Console.WriteLine("Spend time="+(dt2-dt));
            Console.WriteLine("All done. Press any key.");
            Console.ReadKey();
        }
    }
}
