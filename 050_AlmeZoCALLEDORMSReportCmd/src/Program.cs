/*
 * Reads an XML message file of named parameters, configures a DynamicReport from it, and exports
 * the report as PDF, Word or Excel, returning the report's last error code as the process exit
 * code. Main parses the switches, loads the XML, copies the top-level P values into static fields,
 * picks the culture and output format, and opens the main report. When the report file's base name
 * is "MainReport", each numbered Group element becomes a subreport, and a group that the template
 * profile lists for several outputs makes extra exports that are zipped together afterwards.
 * ProcessParametersMS fills parameters through EnumParameterFieldNames and MSAddParameterField,
 * which read the shared static report, parameter list and subreport-to-group map, so it must run
 * after all subreports are added.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using AlmeZo.CALLEDOR.CSharpReportViewer;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.MSReportCmd
{
    /// <summary>
    /// Output formats chosen in Main from the export type number; the upper-cased name, such as
    /// "XLSX", is the format key passed to QueryMultipleReport.
    /// </summary>
    public enum ReportFormat
    {
        PDF,
        XLSX,
        DOCX
    }
    
    /// <summary>
    /// Holds all run state in static fields, so each process produces one report run, with the
    /// extra exports done sequentially by reusing the same fields.
    /// </summary>
    class Program
    {
        static private log4net.ILog log = log4net.LogManager.GetLogger("MSReportCmd");

        /// <summary>
        /// Resolved in the parent folder of the main report's folder, not beside the report file
        /// itself.
        /// </summary>
        static string m_ReportTemplateProfile = "ReportTemplateProfile.xml";
        
        
        /// <summary>
        /// Shown only when no argument is given, after which Main returns 1 without touching any
        /// report.
        /// </summary>
        static void PrintHelp()
        {
            Console.WriteLine("MSReportCmd.exe -sqltimeout=600 -config=.\\IPCMsg.xml -lang=en_US");
        }
    
        /// <summary>
        /// Stays true for a single report; Main clears it for a compound report, and while it is
        /// true EnumParameterFieldNames gives every parameter group index 0 so all of them go
        /// through the fixed-name switch.
        /// </summary>
        static private bool bIsCM25Report = true;
        /// <summary>
        /// Loaded once in Main and read again by ProcessParametersMS to find per-group parameter
        /// values, so it must stay loaded for the whole run.
        /// </summary>
        static private XmlDocument xmlDoc = new XmlDocument();
        /// <summary>
        /// Used only to decrypt the ID_Password value before it is handed to the report's database
        /// settings.
        /// </summary>
        static EncryptDecrypt calledorEncryptObject = new EncryptDecrypt();
        /// <summary>
        /// Maps a subreport name to its group number; filled as subreports are added in Main, read
        /// by EnumParameterFieldNames, and replaced before each extra export so only that export's
        /// subreport is mapped.
        /// </summary>
        static Hashtable subReportToGroupIdMap = new Hashtable();
        /// <summary>
        /// Grows by one entry per parameter field each time EnumParameterFieldNames runs and is
        /// searched by MSAddParameterField; Main replaces it before each extra export so entries
        /// from the previous export do not linger.
        /// </summary>
        static List<DS_MSParaNameDotNet> DS_ParaList = new List<DS_MSParaNameDotNet>();
        /// <summary>
        /// Created in Main before any other method here runs; every method dereferences it without
        /// a null check.
        /// </summary>
        static DynamicReport msDynamicReport;
        /// <summary>
        /// Filled from the XML in Main and read by ProcessParametersMS; strDateTo may be shifted
        /// back one second when the calendar-day flag is 1.
        /// </summary>
        static string strDateTo, strDateFrom, strIssueUser, strTitle, strDescription, strDSN, strUser, strPassword, strDBName;
        static string issueDateInX, issueUserGuid;

        /// <param name="iGroupIndex">0: the report with no subreport</param>
        static bool MSAddParameterField(string strKey, string strValue, int iGroupIndex)
        {
            // Group 0 sets the value on "MainReport" and, for the shared keys listed below, also
            // copies it into each subreport that declares a parameter of the same name. Any other
            // group sets only the first DS_ParaList entry with matching name and group, on report
            // "subreport" plus the group number. Always returns true, whether or not a match was
            // found.
            log.DebugFormat("__MSReportCmd__: MSAddParameterField >> Enter MSAddParameterField({0}, {1}, {2})", strKey, strValue, iGroupIndex);
            if (iGroupIndex == 0) // Not compound report
            {
                log.DebugFormat("__MSReportCmd__: MSAddParameterField >> iGroupIndex == 0");
                log.DebugFormat("__MSReportCmd__: MSAddParameterField >> msDynamicReport.SetParameterValue({0}, {1}, {2})", strKey, strValue, "MainReport");
                msDynamicReport.SetParameterValue(strKey, strValue, "MainReport");

                // Only these keys are propagated from the main report into subreports; any other
                // group-0 key stays on the main report alone.
                if (strKey == "DateFrom" ||
                    strKey == "DateTo" ||
                    strKey == "ID_REPORT_TITLE" ||
                    strKey == "ID_REPORT_DESCRIPTION" ||
                    strKey == "ID_RPT_IssueUser" ||
                    strKey == "ID_RPT_IsUsingCalendarDay" ||
                    strKey == "Lang" ||
                    strKey == "ResourcePath" ||
                    strKey == "ID_RPT_IssueDateInX" ||
                    strKey == "ID_RPT_IssueUserGUID")
                {
                    log.DebugFormat("__MSReportCmd__: MSAddParameterField >> DS_ParaList.Count = {0}", DS_ParaList.Count);
                    for (int i = 0; i < DS_ParaList.Count; i++)
                    {
                        // An entry whose subreport name is absent from subReportToGroupIdMap
                        // carries -1 and is skipped. For example, an entry named "DateFrom" with
                        // group index 2 receives the same value on "subreport2".
                        if (DS_ParaList[i].iGroupIndex != -1 && DS_ParaList[i].strName == strKey && DS_ParaList[i].strSubReportName.Length != 0)  // not MainReport
                        {
                            log.DebugFormat("__MSReportCmd__: MSAddParameterField >> msDynamicReport.SetParameterValue({0}, {1}, {2})", strKey, strValue, "subreport" + DS_ParaList[i].iGroupIndex);
                            msDynamicReport.SetParameterValue(strKey, strValue, "subreport" + DS_ParaList[i].iGroupIndex);
                        }
                    }
                }

                log.DebugFormat("__MSReportCmd__: MSAddParameterField >> Leave MSAddParameterField({0}, {1}, {2})", strKey, strValue, iGroupIndex);
                return true;
            }
            log.DebugFormat("__MSReportCmd__: MSAddParameterField >> DS_ParaList.Count = {0}", DS_ParaList.Count);
            for (int i = 0; i < DS_ParaList.Count; i++)
            {
                // Stops at the first entry with this name and group, so a duplicate entry for the
                // same pair is never set a second time.
                if (DS_ParaList[i].strName == strKey && DS_ParaList[i].iGroupIndex == iGroupIndex)
                {
                    log.DebugFormat("__MSReportCmd__: MSAddParameterField >> msDynamicReport.SetParameterValue({0}, {1}, {2})", strKey, strValue, "subreport" + iGroupIndex);
                    msDynamicReport.SetParameterValue(strKey, strValue, "subreport" + iGroupIndex);
                    break;
                }
            }

            log.DebugFormat("__MSReportCmd__: MSAddParameterField >> Leave MSAddParameterField({0}, {1}, {2})", strKey, strValue, iGroupIndex);
            return true;
        }

        /// <summary>
        /// Appends one DS_ParaList entry per report parameter, tagged with its group from
        /// subReportToGroupIdMap or -1 when the subreport name is not mapped. If the caller's array
        /// holds at least DS_ParaList.Count items, each slot gets a new entry and lCountItem
        /// becomes that count; otherwise lCountItem becomes 0 and nothing is copied. With 12 fields
        /// and a 12-slot array from ProcessParametersMS, all 12 are copied. Always returns true.
        /// </summary>
        static bool EnumParameterFieldNames(ref DS_MSParaNameDotNet[] pParameterArr, ref int lCountItem, bool bDistinct)
        {
            log.Debug("__MSReportCmd__: EnumParameterFieldNames >> Enter EnumParameterFieldNames()");

            List<ParaNameDotNet> pParaNameArr = msDynamicReport.AllParameterFields;
            log.DebugFormat("__MSReportCmd__: EnumParameterFieldNames >> msDynamicReport.AllParameterFields.Count = {0}", pParaNameArr.Count);

            for (int i = 0; i < pParaNameArr.Count; i++)
            {
                DS_MSParaNameDotNet ds = new DS_MSParaNameDotNet();
                log.DebugFormat("__MSReportCmd__: EnumParameterFieldNames >> ds.strName = {0}; ds.strSubReportName = {1}", pParaNameArr[i].strName, pParaNameArr[i].strReportName);
                ds.strName = pParaNameArr[i].strName;
                ds.strSubReportName = pParaNameArr[i].strReportName;
                log.DebugFormat("__MSReportCmd__: EnumParameterFieldNames >> ds.strSubReportName = {0};", ds.strSubReportName);

                if (subReportToGroupIdMap.ContainsKey(ds.strSubReportName))
                {
                    ds.iGroupIndex = (int)subReportToGroupIdMap[pParaNameArr[i].strReportName];
                    log.DebugFormat("__MSReportCmd__: EnumParameterFieldNames >> ds.iGroupIndex = {0};", ds.iGroupIndex);
                }
                else
                {
                    ds.iGroupIndex = -1;
                    log.DebugFormat("__MSReportCmd__: EnumParameterFieldNames >> ds.iGroupIndex = {0};", ds.iGroupIndex);
                }

                DS_ParaList.Add(ds);
            }

            int iCount = DS_ParaList.Count;
            log.DebugFormat("__MSReportCmd__: EnumParameterFieldNames >> DS_ParaList.Count = {0}", iCount);

            //because pParameterArr is an array. We need to check the size
            if (iCount <= lCountItem)
            {
                log.DebugFormat("__MSReportCmd__: EnumParameterFieldNames >> iCount:{0} <= lCountItem:{1}", iCount, lCountItem);
                for (int j = 0; j < iCount; j++)
                {
                    pParameterArr[j] = new DS_MSParaNameDotNet();

                    DS_MSParaNameDotNet ds = pParameterArr[j];

                    log.DebugFormat("__MSReportCmd__: EnumParameterFieldNames >> DS_ParaList[j].strName = {0}; DS_ParaList[j].strSubReportName = {1}", DS_ParaList[j].strName, DS_ParaList[j].strSubReportName);
                    ds.strName = DS_ParaList[j].strName;
                    ds.strSubReportName = DS_ParaList[j].strSubReportName;

                    // In compound mode every parameter outside "MainReport" takes its group from
                    // the map, so each such subreport name must be a key there, since unboxing a
                    // missing entry throws.
                    if (ds.strSubReportName != "MainReport" && !bIsCM25Report)
                    {
                        int gId = (int)subReportToGroupIdMap[ds.strSubReportName];
                        ds.iGroupIndex = gId;
                    }
                    else
                    {
                        // Main-report parameters and all single-report parameters get 0, which
                        // sends them to the fixed-name switch in ProcessParametersMS.
                        ds.iGroupIndex = 0;
                    }
                }

                lCountItem = iCount;
            }
            else
            {
                log.DebugFormat("__MSReportCmd__: EnumParameterFieldNames >> iCount:{0} !<= lCountItem:{1}", iCount, lCountItem);
                // A zero count makes the loop in ProcessParametersMS do nothing, leaving every
                // parameter unset.
                lCountItem = 0;
            }

            log.Debug("__MSReportCmd__: EnumParameterFieldNames >> Leave EnumParameterFieldNames()");
            return true;
        }

        #region Process parameter routine
        /// <summary>
        /// Sizes the array to the report's parameter count, lets EnumParameterFieldNames fill it,
        /// then assigns values. Group-0 parameters take the fields read in Main, matched by exact
        /// name; any name not in the switch keeps whatever value the report already had. Other
        /// groups read the Value of the P element with that name inside the Group element whose
        /// Type equals the group number. Main passes the hyphenated culture such as "ja-JP" for
        /// Lang, while CurrentLang holds the raw switch value such as "ja_JP".
        /// </summary>
        static bool ProcessParametersMS(string strCultureLang)
        {
            log.DebugFormat("__MSReportCmd__: ProcessParametersMS >> Enter ProcessParametersMS({0})", strCultureLang);

            int iCount = msDynamicReport.AllParameterFields.Count;
            log.DebugFormat("__MSReportCmd__: ProcessParametersMS >> msDynamicReport.AllParameterFields.Count = {0}", iCount);

            if (iCount > 0)
            {
                DS_MSParaNameDotNet[] pds = new DS_MSParaNameDotNet[iCount];

                bool result = EnumParameterFieldNames(ref pds, ref iCount, false);

                log.DebugFormat("__MSReportCmd__: ProcessParametersMS >> EnumParameterFieldNames() return {0}", result);

                for (int i = 0; i < iCount; i++)
                {
                    log.DebugFormat("__MSReportCmd__: ProcessParametersMS >> pds[{0}].iGroupIndex = {1}", i, pds[i].iGroupIndex);
                    if (pds[i].iGroupIndex == 0) //not a compound Report, not in 66 report
                    {
                        log.DebugFormat("__MSReportCmd__: ProcessParametersMS >> pds[i].iGroupIndex == 0 AND pds[i].strName = {0}", pds[i].strName);
                        switch (pds[i].strName)
                        {
                            case "DateFrom":
                                MSAddParameterField(pds[i].strName, strDateFrom, 0);
                                break;
                            case "DateTo":
                                MSAddParameterField(pds[i].strName, strDateTo, 0);
                                break;
                            case "ID_RPT_IssueUser":
                                MSAddParameterField(pds[i].strName, strIssueUser, 0);
                                break;
                            case "ID_REPORT_DESCRIPTION":
                                MSAddParameterField(pds[i].strName, strDescription, 0);
                                break;
                            case "ID_REPORT_TITLE":
                                MSAddParameterField(pds[i].strName, strTitle, 0);
                                break;
                            case "Lang":
                                MSAddParameterField(pds[i].strName, strCultureLang, 0);
                                break;
                            case "ResourcePath":
                                MSAddParameterField(pds[i].strName, "", 0);
                                break;
                            case "ID_RPT_IssueDateInX":
                                MSAddParameterField(pds[i].strName, issueDateInX, 0);
                                break;
                            case "ID_RPT_IssueUserGUID":
                                MSAddParameterField(pds[i].strName, issueUserGuid, 0);
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        log.Debug("__MSReportCmd__: ProcessParametersMS >> pds[i].iGroupIndex != 0");
                        // The group number goes straight into the XPath, so group 3 looks up
                        // Group[@Type='3']; a missing Group or P element simply leaves that
                        // parameter unset.
                        XmlNode node = xmlDoc.SelectSingleNode("/Document/MSG/Group[@Type='" + pds[i].iGroupIndex + "']");
                        if (node != null)
                        {
                            log.Debug("__MSReportCmd__: ProcessParametersMS >> node != null");
                            XmlNode ParameterNode = node.SelectSingleNode("./P[@Name='" + pds[i].strName + "']");
                            if (ParameterNode != null)
                            {
                                log.Debug("__MSReportCmd__: ProcessParametersMS >> ParameterNode != null");
                                // A matched P element must carry a Value attribute, or this
                                // dereference throws.
                                log.DebugFormat("__MSReportCmd__: ProcessParametersMS >> MSAddParameterField({0}, {1}, {2})", pds[i].strName, ParameterNode.Attributes["Value"].Value, pds[i].iGroupIndex);
                                MSAddParameterField(pds[i].strName, ParameterNode.Attributes["Value"].Value, pds[i].iGroupIndex);
                            }
                        }
                    }
                }
            }

            log.DebugFormat("__MSReportCmd__: ProcessParametersMS >> Leave ProcessParametersMS({0})", strCultureLang);
            return true;
        }
        #endregion

        /// <summary>
        /// Returns false only for IOException, such as a file held open elsewhere; other
        /// exceptions, for example on denied access, propagate to the caller. Main ignores the
        /// result and checks File.Exists afterwards.
        /// </summary>
        static bool TryToDelete(string f)
        {
            try
            {
                File.Delete(f);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns 1 after printing help when there are no arguments; otherwise runs the whole
        /// export and returns the report's last error code. Exceptions from missing XML elements,
        /// bad numbers or file access are not caught and end the process.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                PrintHelp();
                return 1;
            }

            var path = AppDomain.CurrentDomain.BaseDirectory;

            int iNumGroup = 0;
            string IPCFilePath = string.Empty;
            string strCultureLang = string.Empty;
            string strCultureLanguage = string.Empty;
            // Used when no -sqltimeout switch is given; a non-numeric value makes int.Parse throw.
            int iSQLThreadTimeout = 1800;
            foreach (string arg in args)
            {
                // Each Substring offset equals its prefix length (12, 8 and 6 characters); unknown
                // switches are ignored and a repeated switch keeps its last value.
                if (arg.StartsWith("-sqltimeout="))
                {
                    iSQLThreadTimeout = int.Parse(arg.Substring(12));
                }
                else if (arg.StartsWith("-config="))
                {
                    IPCFilePath = arg.Substring(8);
                }
                else if (arg.StartsWith("-lang="))
                {
                    strCultureLang = arg.Substring(6);
                }
            }

            // With no resolver, loading does not fetch external resources such as DTDs referenced
            // by the file.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(IPCFilePath);
            // These paths only match P elements directly under /Document/MSG, so the P elements
            // inside Group elements never shadow them.
            XmlNode RPTFilePathNameElement = xmlDoc.SelectSingleNode("/Document/MSG/P[@Name='RPTFilePathName']");
            XmlNode ID_FilePathNameElement = xmlDoc.SelectSingleNode("/Document/MSG/P[@Name='ID_FilePathName']");
            XmlNode ID_ExportFormatTypeElement = xmlDoc.SelectSingleNode("/Document/MSG/P[@Name='ID_ExportFormatType']");
            XmlNode ID_RPT_IsUsingCalendarDayElement = xmlDoc.SelectSingleNode("/Document/MSG/P[@Name='ID_RPT_IsUsingCalendarDay']");
            XmlNode DateFromElement = xmlDoc.SelectSingleNode("/Document/MSG/P[@Name='DateFrom']");
            XmlNode DateToElement = xmlDoc.SelectSingleNode("/Document/MSG/P[@Name='DateTo']");
            XmlNode ID_RPT_IssueUserElement = xmlDoc.SelectSingleNode("/Document/MSG/P[@Name='ID_RPT_IssueUser']");
            XmlNode ID_RPT_IssueUserGUIDElement = xmlDoc.SelectSingleNode("/Document/MSG/P[@Name='ID_RPT_IssueUserGUID']");
            XmlNode ID_RPT_IssueDateInXElement = xmlDoc.SelectSingleNode("/Document/MSG/P[@Name='ID_RPT_IssueDateInX']");
            XmlNode ID_REPORT_TITLEElement = xmlDoc.SelectSingleNode("/Document/MSG/P[@Name='ID_REPORT_TITLE']");
            XmlNode ID_REPORT_DESCRIPTIONElement = xmlDoc.SelectSingleNode("/Document/MSG/P[@Name='ID_REPORT_DESCRIPTION']");
            XmlNode ID_AccountElement = xmlDoc.SelectSingleNode("/Document/MSG/P[@Name='ID_Account']");
            XmlNode ID_DBNameElement = xmlDoc.SelectSingleNode("/Document/MSG/P[@Name='ID_DBName']");
            XmlNode ID_DSNElement = xmlDoc.SelectSingleNode("/Document/MSG/P[@Name='ID_DSN']");
            XmlNode ID_PasswordElement = xmlDoc.SelectSingleNode("/Document/MSG/P[@Name='ID_Password']");

            // Every one of these top-level P elements must exist with a Value attribute, otherwise
            // this block throws before any report is opened.
            var rootRPTFilePathNameValue = RPTFilePathNameElement.Attributes["Value"].Value;
            var rootID_FilePathNameValue = ID_FilePathNameElement.Attributes["Value"].Value;
            var rootID_RPT_IsUsingCalendarDayValue = ID_RPT_IsUsingCalendarDayElement.Attributes["Value"].Value;
            strDateFrom = DateFromElement.Attributes["Value"].Value;
            strDateTo = DateToElement.Attributes["Value"].Value;
            strIssueUser = ID_RPT_IssueUserElement.Attributes["Value"].Value;
            issueUserGuid = ID_RPT_IssueUserGUIDElement.Attributes["Value"].Value;
            issueDateInX = ID_RPT_IssueDateInXElement.Attributes["Value"].Value;
            strTitle = ID_REPORT_TITLEElement.Attributes["Value"].Value;
            strDescription = ID_REPORT_DESCRIPTIONElement.Attributes["Value"].Value;
            strDSN = ID_DSNElement.Attributes["Value"].Value;
            strDBName = ID_DBNameElement.Attributes["Value"].Value;
            strUser = ID_AccountElement.Attributes["Value"].Value;
            strPassword = calledorEncryptObject.NewDecryptStr(ID_PasswordElement.Attributes["Value"].Value);
            // Parsed before the thread culture is set below, so DateTo is read with the process's
            // default culture. With the flag at 1 a midnight DateTo becomes 23:59:59 of the
            // previous day, written back in yyyy-MM-dd HH:mm:ss form.
            if (int.Parse(rootID_RPT_IsUsingCalendarDayValue) == 1)
            {
                DateTime dateTimeDateTo = DateTime.Parse(strDateTo);
                dateTimeDateTo = dateTimeDateTo.AddSeconds(-1);
                strDateTo = dateTimeDateTo.ToString("yyyy-MM-dd HH:mm:ss");
            }
            int iExportFormatType = int.Parse(ID_ExportFormatTypeElement.Attributes["Value"].Value);
            // Takes the text between the last backslash and the last dot: for "X\Sales.rpt" x is 1
            // and z is 7, so Substring(2, 5) gives "Sales".
            int x = rootRPTFilePathNameValue.LastIndexOf("\\");
            int z = rootRPTFilePathNameValue.LastIndexOf(".");

            string strReportName = rootRPTFilePathNameValue.Substring(x + 1, z - x - 1);

            string[] allowedTranslationCulture = new string[] { "ja_JP", "zh_TW", "fr_FR", "de_DE", "es_ES", "it_IT", "ko_KR", "pl_PL", "ru_RU", "zh_CN" };

            // Only the listed cultures pass through, with "_" turned into "-"; anything else,
            // including an empty or en_US switch, falls back to "en-US".
            if (allowedTranslationCulture.Contains(strCultureLang))
            {
                strCultureLanguage = strCultureLang.Replace("_", "-");
            }
            else
            {
                strCultureLanguage = "en-US";
            }

            // Set before the report is opened so later string formatting uses the selected
            // culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(strCultureLanguage, true); // for the StringFormat

            msDynamicReport = new DynamicReport(strReportName);
            msDynamicReport.CurrentLang = strCultureLang;
            msDynamicReport.CurrentSQLQueryTimeOutValue = iSQLThreadTimeout;

            // MAIN REPORT FILE NAME
            msDynamicReport.OpenReport(rootRPTFilePathNameValue);
            // Set the database server
            msDynamicReport.SetDatabaseName(strDSN, strDBName, strUser, strPassword);
            // Set DiskFileName
            msDynamicReport.OutputDiskFileName = rootID_FilePathNameValue;

            // The enum value later selects which profile outputs QueryMultipleReport returns for
            // this format.
            var rootFormat = ReportFormat.PDF;
            // 14 selects Word, 36 selects Excel, and every other number falls back to PDF.
            if (iExportFormatType == 14)
            {
                rootFormat =ReportFormat.DOCX;
                msDynamicReport.OutputFormatType = "WORD";
            }
            else if (iExportFormatType == 36)
            {
                rootFormat = ReportFormat.XLSX;
                msDynamicReport.OutputFormatType = "EXCEL";
            }
            else
            {
                rootFormat = ReportFormat.PDF;
                msDynamicReport.OutputFormatType = "PDF";
            }

            bool isMultipleReportSubreport = false;
            List<Tuple<string, string, string, string>> ReportList = new List<Tuple<string, string, string, string>>();

            // Only an exact, case-sensitive base name of "MainReport" switches on the compound
            // path; any other report is exported alone with no subreports.
            if (strReportName == "MainReport") // Is it a compound report?
            {
                bIsCM25Report = false;

                // constain the max number of the subgroup
                int num = 1;
                // Scans Group Type 1, 2, ... and stops at the first missing number, so with groups
                // 1 to 3 present num ends at 4 and iNumGroup is 3; a group after a gap is never
                // read. At most 65 groups are taken, and each found group must have a
                // SubReportTitle P element.
                for (num = 1; num < 66; num++)
                {
                    XmlNode node = xmlDoc.SelectSingleNode("/Document/MSG/Group[@Type='" + num + "']");
                    if (node == null)
                        break;
                XmlNode nodeSub = node.SelectSingleNode("./P[@Name='SubReportTitle']");
                    msDynamicReport.SetParameterValue("ID_INDEX_" + num, nodeSub.Attributes["Value"].Value, "MainReport");
                }
                iNumGroup = num - 1;

                // clear the title in the other field
                for (int j = num; j < 66; j++)
                {
                    msDynamicReport.SetParameterValue("ID_INDEX_" + j, "", "MainReport");
                }
                msDynamicReport.CalculateMainReportIndexNumber();

                #region MAIN to SUB
                
                UISETAdapter configDoc = new UISETAdapter();
                // For a main report at "X\Reports\Main\MainReport.rpt" this loads
                // "X\Reports\ReportTemplateProfile.xml".
                configDoc.LoadConfig(Path.Combine(Directory.GetParent(Path.GetDirectoryName(rootRPTFilePathNameValue)).FullName, m_ReportTemplateProfile));
                for (int i = 1; i <= iNumGroup; i++)
                {
                    // Each group counted above must also carry RPTFilePathName and TypeID P
                    // elements, or this loop throws.
                    XmlNode node = xmlDoc.SelectSingleNode("/Document/MSG/Group[@Type='" + i + "']");
                    String strSubRPTPathName = node.SelectSingleNode("./P[@Name='RPTFilePathName']").Attributes["Value"].Value;
                    var strProfileID = node.SelectSingleNode("./P[@Name='TypeID']").Attributes["Value"].Value;

                    int y = strSubRPTPathName.LastIndexOf("\\");
                    int w = strSubRPTPathName.LastIndexOf(".");

                    // By default the subreport is named after its own file's base name; a
                    // multi-output group replaces both name and path with its first profile entry
                    // below.
                    string strSubName = strSubRPTPathName.Substring(y + 1, w - y - 1);

                    // A non-empty list means this group yields several output files, one per
                    // profile entry, instead of a single embedded subreport.
                    var reportList = configDoc.QueryMultipleReport(strProfileID, rootFormat.ToString().ToUpper());
                    if (reportList.Count > 0)
                    {
                        // need to modify subreport name
                        Console.WriteLine("There is a subreport for different ones");
                        isMultipleReportSubreport = true;
                        string outputSubReportName = string.Empty;
                        // Marks where this group's entries start in ReportList, since earlier
                        // groups may already have added theirs.
                        int groupFirstIndex = ReportList.Count;
                        foreach (var subReport in reportList)
                        {
                            ProfileGroup subReportGroup = configDoc.QueryReportName(subReport.ID).FirstOrDefault();
                            // for the template xml setting
                            Console.WriteLine(string.Format("The subReportName = {0}", subReportGroup.ReportName.InnerText));
                            Console.WriteLine(string.Format("The subReportNameTemplate = {0}", configDoc.QueryPTagValueByName("ID_TEMPLATE_NAME", subReportGroup)));
                            // for the Description.xml setting
                            Console.WriteLine(string.Format("The subReport format = {0}", subReport.Extension.Format.ToUpper()));
                            // file name 
                            if (subReport.Extension.Format.ToUpper() == "XLSX")
                            {
                                Console.WriteLine(string.Format("The subReport {0} format is XLSX", rootID_FilePathNameValue));
                                Console.WriteLine(string.Format("It is the same name = {0}", ReportList.Exists(t => Path.GetFileNameWithoutExtension(t.Item4) == Path.GetFileNameWithoutExtension(rootID_FilePathNameValue))));

                                // An XLSX entry whose base name matches one already listed gets the
                                // first free number suffix from "2" so its output does not overwrite
                                // an earlier file.
                                if (ReportList.Exists(t => Path.GetFileNameWithoutExtension(t.Item4) == Path.GetFileNameWithoutExtension(rootID_FilePathNameValue)))
                                {
                                    int suffix = 2;
                                    do
                                    {
                                        outputSubReportName = Path.Combine(Path.GetDirectoryName(rootID_FilePathNameValue), Path.GetFileNameWithoutExtension(rootID_FilePathNameValue) + suffix + "." + subReport.Extension.Format.ToLower());
                                        suffix++;
                                    } while (ReportList.Exists(t => t.Item4 == outputSubReportName));
                                }
                                else
                                {
                                    outputSubReportName = Path.Combine(Path.GetDirectoryName(rootID_FilePathNameValue), Path.GetFileNameWithoutExtension(rootID_FilePathNameValue) + "." + subReport.Extension.Format.ToLower());
                                }
                            }
                            else
                            {
                                outputSubReportName = Path.Combine(Path.GetDirectoryName(rootID_FilePathNameValue), Path.GetFileNameWithoutExtension(rootID_FilePathNameValue) + "." + subReport.Extension.Format.ToLower());
                            }

                            Console.WriteLine(string.Format("The subReport outputFilePath = {0}", outputSubReportName));

                            // Tuple order is profile report name, template path in the subreport's
                            // own folder, format, then output path; the later export loop and the
                            // zip step read these items by position.
                            ReportList.Add(new Tuple<string, string, string, string>(
                                subReportGroup.ReportName.InnerText,
                                Path.Combine(Path.GetDirectoryName(strSubRPTPathName), Path.GetFileName(configDoc.QueryPTagValueByName("ID_TEMPLATE_NAME", subReportGroup))),
                                subReport.Extension.Format,
                                outputSubReportName
                                ));
                        }

                        // The group's first entry is embedded in the main export; ReportList
                        // entries from index 1 onward are exported separately after it.
                        strSubName = ReportList[groupFirstIndex].Item1;
                        strSubRPTPathName = ReportList[groupFirstIndex].Item2;

                        // Writes 0 to a marker file in an OutputReports folder beside the output,
                        // which must already exist; a later step deletes the marker after zipping
                        // or overwrites it with -1.
                        using (StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(rootID_FilePathNameValue), "OutputReports", Path.GetFileNameWithoutExtension(rootID_FilePathNameValue) + ".log")))
                        {
                            sw.Write(0);
                        }
                    }
                    else
                    {
                        Console.WriteLine("The subreport is only for one");
                    }

                    if (i == iNumGroup)
                    {
                        // The last group differs only in the final argument being true; the map
                        // keeps the first group number seen for a given subreport name.
                        msDynamicReport.AddSubReport("subreport" + i, strSubName, i, 1, strSubRPTPathName, true);
						if(!subReportToGroupIdMap.ContainsKey(strSubName))
						{
		                    subReportToGroupIdMap.Add(strSubName, i);
						}
                    }
                    else
                    {
                        msDynamicReport.AddSubReport("subreport" + i, strSubName, i, 1, strSubRPTPathName, false);
						if(!subReportToGroupIdMap.ContainsKey(strSubName))
						{
		                    subReportToGroupIdMap.Add(strSubName, i);
						}
                    }
                }
                #endregion
            }

            #region first generator pdf/word/excel
            // Runs after all subreports are added, because EnumParameterFieldNames needs
            // subReportToGroupIdMap filled to route subreport parameters.
            ProcessParametersMS(strCultureLanguage);
            msDynamicReport.ReadRecords(strReportName);
            msDynamicReport.ExportReport();
            int lastErrCode = msDynamicReport.GetLastErrorCode();
            #endregion

            #region for the multipleReport
            // Exports ReportList entries from index 1 one at a time, stopping at the first nonzero
            // error code so later files are not produced after a failure.
            if (isMultipleReportSubreport)
            {
                string FilePath = string.Empty;
                for (int i = 1; i < ReportList.Count; i++)
                {
                    if (lastErrCode != 0)
                    {
                        break;
                    }

                    FilePath = ReportList[i].Item4;
                    // Fresh collections make the next EnumParameterFieldNames call see only this
                    // export's parameters and its single subreport mapping.
                    DS_ParaList = new List<DS_MSParaNameDotNet>();
                    subReportToGroupIdMap = new Hashtable();
                    msDynamicReport.RefineDynamicReport("MainReport");
                    msDynamicReport.CurrentLang = strCultureLang;
                    msDynamicReport.CurrentSQLQueryTimeOutValue = iSQLThreadTimeout;
                    // MAIN REPORT FILE NAME
                    msDynamicReport.OpenReport(rootRPTFilePathNameValue);
                    // Set the database server
                    msDynamicReport.SetDatabaseName(strDSN, strDBName, strUser, strPassword);
                    msDynamicReport.OutputDiskFileName = FilePath;
                    if (ReportList[i].Item3.ToUpper() == "DOCX")
                    {
                        msDynamicReport.OutputFormatType = "WORD";
                    }
                    else if (ReportList[i].Item3.ToUpper() == "XLSX")
                    {
                        msDynamicReport.OutputFormatType = "EXCEL";
                    }
                    else
                    {
                        msDynamicReport.OutputFormatType = "PDF";
                    }
                    // add subreport title
                    msDynamicReport.SetParameterValue("ID_INDEX_1", msDynamicReport.GetReportTitle(ReportList[i].Item1), "MainReport");
                    // clear the title in the other field
                    for (int j = 2; j < 66; j++)
                    {
                        msDynamicReport.SetParameterValue("ID_INDEX_" + j, "", "MainReport");
                    }
                    msDynamicReport.CalculateMainReportIndexNumber();

                    msDynamicReport.AddSubReport("subreport1", ReportList[i].Item1, 1, 1, ReportList[i].Item2, false);
                    subReportToGroupIdMap.Add(ReportList[i].Item1, 1);

                    ProcessParametersMS(strCultureLanguage);
                    // strReportName is "MainReport" here, since this loop is reached only on the
                    // compound path.
                    msDynamicReport.ReadRecords(strReportName);
                    msDynamicReport.ExportReport();
                    lastErrCode = msDynamicReport.GetLastErrorCode();
                }

                // Zipping is attempted only when every export succeeded; after a failure the
                // marker file keeps the 0 written earlier.
                if (lastErrCode == 0)
                {
                    bool isZipFileFlag = false;
                    var zipFullFilePathName = Path.Combine(Path.GetDirectoryName(rootID_FilePathNameValue), "OutputReports", Path.GetFileNameWithoutExtension(rootID_FilePathNameValue) + ".zip");

                    // If the old zip cannot be deleted it still exists, so the check below skips
                    // zipping and the flag is set true.
                    if (File.Exists(zipFullFilePathName))
                    {
                        TryToDelete(zipFullFilePathName);
                    }

                    // FilePath holds the last extra output; with only one ReportList entry it
                    // stays empty, File.Exists is false, nothing is zipped and the flag is still
                    // set true.
                    if (File.Exists(rootID_FilePathNameValue) && File.Exists(FilePath) && !File.Exists(zipFullFilePathName))
                    {
                        ZipWrapper zw = new ZipWrapper(zipFullFilePathName);
                        Dictionary<string, string> ziplist = new Dictionary<string, string>();
                        foreach (var f in ReportList)
                        {
                            // Keyed by full output path, with each file stored under its bare file
                            // name inside the zip.
                            ziplist.Add(f.Item4, Path.GetFileName(f.Item4));
                        }

                        zw.FileList = ziplist;
                        isZipFileFlag = zw.Eecute();
                        zw = null;
                    }
                    else
                    {
                        isZipFileFlag = true;
                    }

                    log.DebugFormat("__MSReportCmd__: Main >> isZipFileFlag = {0}", isZipFileFlag);

                    if (isZipFileFlag)
                    {
                        log.Debug("__MSReportCmd__: Main >> Try to delete the temp file");
                        // A successful zip, or a skipped one, removes the marker file.
                        TryToDelete(Path.Combine(Path.GetDirectoryName(rootID_FilePathNameValue), "OutputReports", Path.GetFileNameWithoutExtension(rootID_FilePathNameValue) + ".log"));
                    }
                    else
                    {
                        // A failed zip overwrites the marker with -1 instead.
                        using (StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(rootID_FilePathNameValue), "OutputReports", Path.GetFileNameWithoutExtension(rootID_FilePathNameValue) + ".log")))
                        {
                            sw.Write(-1);
                        }
                    }
                }
            }
            #endregion

            // 0 means every export succeeded; on the single-report path this is the code from the
            // only export.
            return lastErrCode;
        }
    }
}
