/*
 * Fills an Excel 97-2003 workbook template from a database reader and saves the result under a
 * separate path. render opens the template at TemplatePath and writes every reader row into the
 * sheet named by Range. It also copies five named columns of each row into a DLPLogRecord. It then
 * writes the grouped records, with a date-extracting formula, into a second data sheet.
 * ConvertNumToColString turns a zero-based column index into the letter name that formula needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.Common;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.POIFS.FileSystem;
using NPOI.HSSF.Util;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public class XlsTemplateRenderer
    {
        private static readonly log4net.ILog m_logger
            = log4net.LogManager.GetLogger(typeof(QueryCommandExecutor));

        /// <summary>
        /// Destination of the finished workbook; an existing file at this path is overwritten.
        /// </summary>
        private string m_serializedFilePath;
        /// <summary>
        /// Name of the template sheet that receives the raw reader rows.
        /// </summary>
        private string m_rendererRange;

        /// <summary>
        /// Maps each column name and raw value to the display string written into the cells.
        /// </summary>
        private IResultTranslator m_translator;

        /// <summary>
        /// Workbook used as the starting point; render only reads it.
        /// </summary>
        private string m_templatePath;

        public XlsTemplateRenderer(string filePath, string range, IResultTranslator translator,string templatePath)
        {
            m_serializedFilePath = filePath;
            m_rendererRange = range;

            m_translator = translator;

            m_templatePath = templatePath;
        }

        public string FilePath
        {
            get { return m_serializedFilePath; }
            set { m_serializedFilePath = value; }
        }

        public string Range
        {
            get { return m_rendererRange; }
        }

        public IResultTranslator Translator
        {
            get { return m_translator; }
            set { m_translator = value; }
        }

        public string TemplatePath
        {
            get { return m_templatePath; }
            set { m_templatePath = value; }
        }

        /// <summary>
        /// Returns false only when reader is not a DbDataReader; any other failure is logged and
        /// rethrown instead of being reported through the return value. The reader must sit before
        /// its first row, since the loop consumes it with Read. The template must contain the sheet
        /// named by Range.
        /// </summary>
        public bool render(object reader)
        {
            bool isSuccessed = true;

            // Output to template file.
            FileStream templateFSOut = null;

            FileStream templateFSInput = null; 

            try
            {
                //--Sheet1                
                DbDataReader dbReader = reader as DbDataReader;

                templateFSInput = new FileStream(this.TemplatePath, FileMode.Open, FileAccess.Read);
                
                HSSFWorkbook hssfworkbook = new HSSFWorkbook(templateFSInput);

                NPOI.HPSF.DocumentSummaryInformation dsi = NPOI.HPSF.PropertySetFactory.CreateDocumentSummaryInformation();
                dsi.Company = "EXAMPLECORP";
                hssfworkbook.DocumentSummaryInformation = dsi;

                NPOI.HPSF.SummaryInformation si = NPOI.HPSF.PropertySetFactory.CreateSummaryInformation();
                si.Subject = "DLP Log Report";
                hssfworkbook.SummaryInformation = si;

                ISheet sheet = hssfworkbook.GetSheet(this.Range);

                // Ordinals of the five columns copied into each DLPLogRecord. A value of -1 means
                // the column was not found, so no ordinal matches it and that record field stays
                // empty.
                int ID = -1;
                int Account = -1;
                int Channel = -1;
                int TemplateName = -1;
                int LogGenerationTime = -1;
               
                // This early return still runs the finally block, which closes the template stream
                // opened above.
                if (dbReader == null)
                {
                    return false;
                }

                for (int i = 0; i < dbReader.FieldCount; ++i)
                {
                    string fieldName = dbReader.GetName(i);
                    // Names match exactly and case-sensitively; if a name appears twice, the later
                    // ordinal wins.
                    if ("SummarytoExportDLP_ID".Equals(fieldName))
                    {
                        ID = i; 
                    }
                    else if("SummarytoExportDLP_Account".Equals(fieldName))
                    {
                        Account = i;
                    }
                    else if ("SummarytoExportDLP_Channel".Equals(fieldName))
                    {
                        Channel = i;
                    }
                    else if ("SummarytoExportDLP_TemplateName".Equals(fieldName))
                    {
                        TemplateName = i;
                    }
                    else if ("SummarytoExportDLP_LogGenerationTime".Equals(fieldName))
                    {
                        LogGenerationTime = i ;
                    }
                }

                List<DLPLogRecord> listDLPLog = new List<DLPLogRecord>(500);
                int inxSheet = 0;

                // inxSheet is incremented before use, so data starts at row 1 and the template's
                // row 0 is left as it is. After the loop, inxSheet equals the number of rows read.
                while (dbReader.Read())
                {
                    inxSheet++;
                    sheet.CreateRow(inxSheet);

                    string tmpID = string.Empty; 
                    string tmpAccount = string.Empty;
                    string tmpChannel = string.Empty; 
                    string tmpTemplateName = string.Empty;
                    string tmpLogGenerationTime = string.Empty;

                    for (int i = 0; i < dbReader.FieldCount; ++i)
                    {                       
                        Type dataType = dbReader.GetFieldType(i);

                        // Cell i mirrors reader ordinal i, so the sheet's columns follow the
                        // query's column order.
                        sheet.GetRow(inxSheet).CreateCell(i);
                        String str = string.Empty;
                        if (typeof(Int32) == dataType)
                        {
                            str = Translator.GetValueDisplayNameByValue(dbReader.GetName(i), dbReader[i].ToString());
                            sheet.GetRow(inxSheet).GetCell(i).SetCellValue(str);
                        }
                        else if (Type.GetType("System.Boolean") == dataType)
                        {
                            // Booleans become "1" or "0" before translation and DBNull becomes an
                            // empty string, so the translator sees the same numeric form it gets
                            // for integer columns.
                            str = Translator.GetValueDisplayNameByValue(dbReader.GetName(i),
                                dbReader.IsDBNull(i) ? string.Empty : Convert.ToInt32(dbReader.GetBoolean(i)).ToString());
                            sheet.GetRow(inxSheet).GetCell(i).SetCellValue(str);
                        }
                        else
                        {
                            str = Translator.GetValueDisplayNameByValue(dbReader.GetName(i), dbReader[i].ToString());
                            sheet.GetRow(inxSheet).GetCell(i).SetCellValue(str);
                        }

                        // The record fields receive the translated text, not the raw value.
                        if ( Convert.ToInt32(i).Equals( ID))
                        {
                            tmpID = str;
                        }
                        else if (Convert.ToInt32(i).Equals(Account))
                        {
                            tmpAccount = str;
                        }
                        else if (Convert.ToInt32(i).Equals(Channel))
                        {
                            tmpChannel = str;
                        }
                        else if (Convert.ToInt32(i).Equals( TemplateName))
                        {
                            tmpTemplateName = str;
                        }
                        else if (Convert.ToInt32(i).Equals(LogGenerationTime))
                        {
                             tmpLogGenerationTime = str;
                        }
                    }

                    // Each record also keeps the sheet row it was written to.
                    DLPLogRecord dlpLogRecord = new DLPLogRecord(tmpID, tmpAccount, tmpChannel, tmpTemplateName, 
                        tmpLogGenerationTime,
                        inxSheet);

                    listDLPLog.Add(dlpLogRecord);
                }

                // With no rows read, row 1 of the template is removed.
                if (inxSheet == 0)
                {
                    sheet.RemoveRow(sheet.GetRow(1));
                    
                }

                // refresh formula
                sheet.ForceFormulaRecalculation = true; 

                //--Sheet2
                inxSheet = 0;

                // The second sheet is looked up by a fixed name first, and by a localized name
                // only when that lookup fails.
                ISheet sheetDataSource = hssfworkbook.GetSheet("DataSource");

                //--SLF_PRODUCT_TVCS
                if (sheetDataSource == null)
                {
                    // Reads the configured language, then loads StringTable.xml from the install
                    // directory and asks it for the display name of the SLF_PRODUCT_TVCS entry,
                    // which is then used as the sheet name.
                    SystemConfigurationXmlWrapper systemConfigXmlWrapper = new SystemConfigurationXmlWrapper(true);
                    string almeZo_language = systemConfigXmlWrapper.GetValueByParameterName("m_strTMS_Language");
                    systemConfigXmlWrapper.ClearResource();

                    String str_calledorInstallPath = AlmeZo.CALLEDOR.Utilities.CommonRegistry.GetCalledorInstallPath();
                    String str_calledorStringTableXMLFilePath = "";
                    // Joins with exactly one backslash: install paths C:\Prog and C:\Prog\ both
                    // give C:\Prog\StringTable.xml.
                    if (str_calledorInstallPath.EndsWith("\\"))
                    {
                        str_calledorStringTableXMLFilePath = str_calledorInstallPath + "StringTable.xml";
                    }
                    else
                    {
                        str_calledorStringTableXMLFilePath = str_calledorInstallPath + "\\StringTable.xml";
                    }
                    StringTableXmlWrapper stringTableXmlWrapper = new StringTableXmlWrapper(almeZo_language);
                    stringTableXmlWrapper.LoadFromFile(str_calledorStringTableXMLFilePath);

                    string SLF_PRODUCT_TVCS = stringTableXmlWrapper.GetDisplayNameByID("DataSource", "SLF_PRODUCT_TVCS", "Internal");
                    stringTableXmlWrapper.ClearResource();

                    sheetDataSource = hssfworkbook.GetSheet(SLF_PRODUCT_TVCS);
                }

                //--Top 5
                Dictionary<String, List<DLPLogRecord>> dlpLogRecordDictionary = DLPLogRecord.groupByTemplateTop5(listDLPLog);
                // Records are written group after group into one continuous run of rows starting
                // at row 1. Groups follow the dictionary's enumeration order, and records within a
                // group follow the order of each list.
                foreach (KeyValuePair<String, List<DLPLogRecord>> kvp in dlpLogRecordDictionary)
                {
                    foreach (DLPLogRecord dlpLogRecord in kvp.Value)
                    {
                        inxSheet++;
                        sheetDataSource.CreateRow(inxSheet);

                        sheetDataSource.GetRow(inxSheet).CreateCell(0);
                        sheetDataSource.GetRow(inxSheet).GetCell(0).SetCellValue(dlpLogRecord.ID);

                        sheetDataSource.GetRow(inxSheet).CreateCell(1);
                        sheetDataSource.GetRow(inxSheet).GetCell(1).SetCellValue(dlpLogRecord.User);

                        sheetDataSource.GetRow(inxSheet).CreateCell(2);
                        sheetDataSource.GetRow(inxSheet).GetCell(2).SetCellValue(dlpLogRecord.Channel);

                        sheetDataSource.GetRow(inxSheet).CreateCell(3);
                        sheetDataSource.GetRow(inxSheet).GetCell(3).SetCellValue(dlpLogRecord.Template);
                        
                        sheetDataSource.GetRow(inxSheet).CreateCell(4);
                        sheetDataSource.GetRow(inxSheet).GetCell(4).SetCellValue(dlpLogRecord.Time);

                        sheetDataSource.GetRow(inxSheet).CreateCell(5);
                        // Excel rows are 1-based while NPOI counts from 0, hence inxSheet+1;
                        // column index 4 converts to E. For inxSheet 3 the cell gets MID($E4, 1,
                        // 10), which is the first ten characters of the Time text in column E of
                        // the same row.
                        sheetDataSource.GetRow(inxSheet).GetCell(5).SetCellFormula("MID($" + ConvertNumToColString(4) + (inxSheet+1) + ", 1, 10)");
                    }                    
                }

                if (inxSheet == 0)
                {
                    // Handles an empty result the same way as the first sheet.
                    sheetDataSource.RemoveRow(sheetDataSource.GetRow(1));
                }

                // refresh formula
                sheetDataSource.ForceFormulaRecalculation = true;

                //--
                templateFSOut = new FileStream(FilePath, FileMode.Create);
                // The stream is closed here and again in finally, which is harmless because
                // closing a FileStream twice has no further effect.
                hssfworkbook.Write(templateFSOut);
                templateFSOut.Close();

            }
            catch (System.Exception e)
            {
                // This is set just before the rethrow, so it never reaches the return below;
                // callers see the exception instead.
                isSuccessed = false;

                m_logger.FatalFormat("render fail :{0}", e.ToString());

                throw e;
            }
            finally
            {
                if (templateFSOut != null)
                    templateFSOut.Close(); 

                if (templateFSInput != null)
                    templateFSInput.Close();
            }
            
            return isSuccessed;
        }

        /// <summary>
        /// Converts a zero-based column index into its spreadsheet letter name, using base 26 with
        /// digits 1 to 26 instead of 0 to 25.
        /// </summary>
        public static string ConvertNumToColString(int col)
        {
            int num = col + 1;

            string colStr = "";//Column name

            int remain = num;

            int tempNum = 0;
            while (remain > 0)
            {
                tempNum = remain % 26;
                // A remainder of 0 stands for Z. Col 25 gives num 26, so tempNum is 26, remain is
                // 0 and the result is Z. Col 27 gives num 28: 28 % 26 = 2 gives B, then remain
                // (28-2)/26 = 1 gives A, so the result is AB.
                if (tempNum == 0)
                {
                    tempNum = 26;
                }
                remain = (remain - tempNum) / 26;
                // Adding 64 maps 1 to 'A' through 26 to 'Z'. Each letter is prepended because the
                // remainders come out least significant first. A negative col skips the loop and
                // returns an empty string.
                colStr = (char)(tempNum + 64) + colStr;
            }
            return colStr;
        }
    }
}
