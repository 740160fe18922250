using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;

using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml;
using System.Reflection;

using System.Diagnostics;
using System.Data.SqlClient;
using System.Data;
using System.Security;
using Microsoft.Reporting.WinForms;

using System.Xml.Linq;

using log4net;
using log4net.Config;

using Rdl;
using System.Collections;

using WebSupergoo.ABCpdf10;
using WebSupergoo.ABCpdf10.Objects;
using WebSupergoo.ABCpdf10.Atoms;
using System.Threading;
using System.Runtime.InteropServices;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;


namespace AlmeZo.CALLEDOR.CSharpReportViewer
{
    /// <summary>
    /// One instance holds the state of one report at a time: InitDynamicReport builds that state
    /// and RefineDynamicReport wipes and rebuilds it, so an instance can serve a sequence of
    /// reports but not two at once. The static m_strExDir is shared by every instance.
    /// </summary>
    public class DynamicReport
    {
        // ABCPdf
        private static readonly string THIRDPARTY_ABCPDF_KEY_VALUE = "YOUR_ABCPDF_LICENSE_KEY";
        /// <summary>
        /// Field name under which RefinePDFFile hands the license value to Doc.SetInfo; the same
        /// value is also passed to XSettings.InstallRedistributionLicense there.
        /// </summary>
        private static readonly string THIRDPARTY_ABCPDF_KEY_TYPE = "License";

        /// <summary>
        /// Named logger shared by all instances; its appenders come from
        /// CSharpReportViewer.dll.config, which InitDynamicReport loads through XmlConfigurator
        /// after changing the current directory.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger("CSharpReportViewer");

        /// <summary>
        /// Report engine for the whole run: InitDynamicReport creates it, AddSubReport registers
        /// subreport definitions on it, ReadRecords attaches data sources and handlers, and
        /// ExportReport loads the main definition and renders.
        /// </summary>
        private LocalReport m_rpvMainLocalReport;
        /// <summary>
        /// Main-report parameters in the order SetParameterValue received them; ExportReport passes
        /// them to LocalReport.SetParameters and CalculateMainReportIndexNumber scans them for
        /// ID_INDEX_ entries.
        /// </summary>
        private List<Microsoft.Reporting.WinForms.ReportParameter> m_paramList;

        /// <summary>
        /// One entry per parameter of each loaded report, main and every subreport, tagged with its
        /// report name and exposed through AllParameterFields; a name used by two reports appears
        /// twice.
        /// </summary>
        private List<ParaNameDotNet> m_allparamList;

        /// <summary>
        /// Receives the serialized main RDL in ExportReport; it is disposed right after
        /// LoadReportDefinition, so it serves a single export.
        /// </summary>
        private MemoryStream m_ms;

        /// <summary>
        /// Report profile loaded by OpenReport from ReportTemplateProfile.xml; dataset names,
        /// titles, template paths, stored procedures and SQL parameters are all read from it, so
        /// every such lookup fails before OpenReport has run.
        /// </summary>
        private XDocument m_xdoc;

        /// <summary>
        /// Decides the code path in OpenReport, ReadRecords, QueryDataFromDB and ExportReport: the
        /// three special names have their own branches, every other name is a single-table report.
        /// </summary>
        private string m_ReportName = "";
        /// <summary>
        /// Name of the language folder under Resource; LoadSubReportDefinition turns the underscore
        /// into a hyphen for the Language element, e.g. en_US becomes en-US.
        /// </summary>
        private string m_lang = "en_US";
        /// <summary>
        /// Seconds applied to SqlCommand.CommandTimeout in QueryDataFromDB; RefineDynamicReport
        /// puts it back to 1800, so a custom value has to be set again after each refinement.
        /// </summary>
        private int m_SQLQueryTimeOutValue = 1800;

        /// <summary>
        /// Holds the main RDL model: loaded in OpenReport, extended by AddSubReport,
        /// SetParameterValue and CalculateMainReportIndexNumber, and serialized in ExportReport.
        /// </summary>
        private RdlGenerator m_gen;

        /// <summary>
        /// Parameter values as strings, keyed two ways: for the main report the parameter name maps
        /// straight to its value; for any other report name the key is that report name and the
        /// value is a nested Hashtable of its parameters. QueryDataFromDB and AddSubReport read
        /// values from here.
        /// </summary>
        private Hashtable m_parametersHashTable;
        /// <summary>
        /// Last error code set through SetLastErrorCode; only RefineDynamicReport returns it to 0,
        /// so a code can outlive the failure that set it.
        /// </summary>
        private int m_iErrorCode;

        /// <summary>
        /// Dataset name of the main report, taken from the profile's DataSource element in
        /// OpenReport; the main template's DataSet and report items are renamed to it, and
        /// ReadRecords uses it as the data source name for single-table reports.
        /// </summary>
        private string m_mainreport_dataset_name = "";

        /// <summary>
        /// Renderer choice: ExportReport matches "PDF" and "EXCEL" exactly and renders Word for
        /// anything else; CalculateMainReportIndexNumber also has a separate "WORD" case.
        /// </summary>
        private string m_OutputFormatType = "";
        /// <summary>
        /// Target file for the rendered bytes, opened with FileMode.Create; when ABCpdf refinement
        /// is enabled the same file is rewritten in place.
        /// </summary>
        private string m_OutputDiskFileName = "";
        /// <summary>
        /// Connection string built by SetDatabaseName; empty until that call and cleared again by
        /// RefineDynamicReport.
        /// </summary>
        private string m_connectString = "";

        /// <summary>
        /// Invariant culture used when parsing and formatting numbers from PDF content streams and
        /// the body height, so coordinates keep a dot as decimal separator whatever the machine
        /// culture is.
        /// </summary>
        private System.Globalization.CultureInfo cultureEN = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// Clears every per-report field and then runs InitDynamicReport, so CurrentLang,
        /// CurrentSQLQueryTimeOutValue, the connection string and OutputDiskFileName fall back to
        /// defaults and must be set again. dictTmpDataTables is not touched, so its entries carry
        /// over to the next report on this instance.
        /// </summary>
        public void RefineDynamicReport(string strReportName = "MainReport")
        {
            // 在export之后，必须清空所有的data member才能生成新报表.
            m_rpvMainLocalReport = null;
            m_paramList = null;
            m_allparamList = null;
            m_ms = null;
            m_xdoc = null;
            m_ReportName = "";
            m_lang = "en_US";
            m_SQLQueryTimeOutValue = 1800;
            m_gen = null;
            m_mainreport_dataset_name = "";
            m_OutputFormatType = "";
            m_OutputDiskFileName = "";
            m_connectString = "";
            m_parametersHashTable = null;
            // CurrentPath is recomputed by InitDynamicReport below, but ResourcePath stays empty
            // until the next OpenReport.
            m_CurrentPath = "";
            m_ResourcePath = "";
            m_iErrorCode = 0;
            // m_strExDir is static, so clearing it here affects every instance.
            m_strExDir = null;

            // 初始化DynamicReport所需元素
            // 相当于构造函数，但需要实例化后显示调用
            // 引擎可对其进行缓存而仅须实例化一次
            InitDynamicReport(strReportName);             
        }

        #region RefinePDFFile()
        /// <summary>
        /// Static and so shared by all instances; RefinePDFFile stores the process current
        /// directory here on each call.
        /// </summary>
        private static String m_strExDir = null;

        /// <summary>
        /// Rewrites the drawing commands in the content streams of a rendered PDF: adjacent border
        /// segments become single lines or closed rectangles, grey shading rectangles on one row
        /// become one wider rectangle, text pieces on one baseline become one text object, white
        /// fills and simple clip rectangles are dropped. It makes one pass over the PDF objects,
        /// treats each qualifying stream's text line by line as space-separated tokens with fixed
        /// positions for the PDF operators m, l, S, re, rg, BT, Td, Tj and ET, and writes the
        /// result back Flate-compressed. The finished document replaces the input file.
        /// </summary>
        private void RefinePDFFile(string pdfifle)
        {
            #region ABCpdf

            NumberFormatInfo provider = cultureEN.NumberFormat;

            m_strExDir = System.Environment.CurrentDirectory;
            // Installs the license for the process and then sets it on the document via SetInfo
            // before the input is read.
            XSettings.InstallRedistributionLicense(THIRDPARTY_ABCPDF_KEY_VALUE);
            Doc doc = new Doc();
            doc.SetInfo(0, THIRDPARTY_ABCPDF_KEY_TYPE, THIRDPARTY_ABCPDF_KEY_VALUE);
            // Reads the PDF written by ExportReport; the same path is the final destination.
            doc.Read(pdfifle);

            // IDs of FontFile2 streams met so far; those font programs are excluded from text
            // rewriting. The list fills during this same pass, so it only holds fonts whose
            // FontObject came earlier in ObjectSoup.
            List<int> liBuff = new List<int>();

            // Exact type comparisons with GetType() == typeof(...) mean only StreamObject, PixMap
            // and FontObject themselves are handled, not subclasses.
            foreach (IndirectObject obj in doc.ObjectSoup)
            {   
                if (obj.GetType() == typeof(StreamObject))
                {
                    StreamObject so = obj as StreamObject;
                    if (so != null)
                    {
                        log.DebugFormat("ID = {0}, Length = {1}, Type = {2}", so.ID, so.Length, so.GetType());

                        // Skips recorded font-file streams and any stream for which Decompress
                        // returns false.
                        if (!liBuff.Contains(so.ID) && so.Decompress())
                        {
                            // Receives the rewritten stream line by line; it replaces the stream
                            // content only when the check below admits the stream.
                            StringBuilder sbBuilder = new StringBuilder();

//LineText Start
                            List<string> listBorders = new List<string>();

                            // Shading rectangles keyed by y and height; [0] is the first original
                            // line written to sbBuilder and [1] its widened version, swapped in
                            // after the line loop.
                            Dictionary<string, string[]> dictShadings = new Dictionary<string, string[]>();
                            // Text objects keyed by baseline y (token 11); [0] is the first
                            // original BT line written to sbBuilder and [1] the merged text object
                            // that replaces it after the line loop.
                            Dictionary<string, string[]> dictTexts = new Dictionary<string, string[]>();
//LineText End

                            string strStreamText = so.GetText();

                            log.DebugFormat("RefinePDFFile: soText.GetText()={0}", strStreamText);

                            
                            // Only streams with a clip rectangle ("re W n") or a text line ending
                            // in "T* ET" are rewritten; any other stream keeps its original text.
                            if (strStreamText.IndexOf("re W n") >= 0 || strStreamText.IndexOf("T* ET") >= 0)
                            {
                                using (StringReader sr = new StringReader(strStreamText))
                                {
                                    string strLineText = string.Empty;
                                    // Lines containing an empty dash array "[]" are collected as
                                    // border segments; any other line first flushes the collected
                                    // segments and is then handled by its prefix.
                                    while ((strLineText = sr.ReadLine()) != null)
                                    {
                                        log.DebugFormat("RefinePDFFile: Line Text = {0}", strLineText);

//LineText Start

                                        #region LineText

                                        if (strLineText.Contains("[]"))
                                        {
                                            log.DebugFormat("RefinePDFFile: Contains []");

                                            // Border lines carry the start point in tokens 9 and
                                            // 10, "m" at 11, the next point in 12 and 13 and "l"
                                            // at 14; tokens 0 to 8 are the leading settings,
                                            // including the "[]".
                                            string[] strTokens = strLineText.Split(' ');

                                            // A line of more than 16 tokens is a path through four
                                            // points P1 (9,10), P2 (12,13), P3 (15,16) and P4
                                            // (18,19); it is split into the segments P1-P2, P2-P3,
                                            // P4-P3 and P1-P4, each ending in "l S".
                                            if (strTokens.Length > 16)
                                            {
                                                log.DebugFormat("RefinePDFFile: Line Text = {0}", strLineText);

                                                string strBorder = string.Empty;
                                                // Segment template of 16 tokens: the first 14 copied
                                                // from the line, then "l S" to stroke it; slots 9,
                                                // 10, 12 and 13 are overwritten below to select each
                                                // segment's endpoints.
                                                string[] strTmpTokens = new string[16];
                                                Array.Copy(strTokens, strTmpTokens, 14);
                                                strTmpTokens[14] = "l";
                                                strTmpTokens[15] = "S";

                                                strBorder = string.Join(" ", strTmpTokens);

                                                log.DebugFormat("RefinePDFFile: Split Text 1 = {0}", strBorder);

                                                // Each segment string is kept once, so a border
                                                // shared by two neighbouring cells is drawn once.
                                                if (!listBorders.Contains(strBorder))
                                                {
                                                    listBorders.Add(strBorder);
                                                }

                                                // Second segment P2-P3: start taken from tokens 12
                                                // and 13, end from 15 and 16.
                                                strTmpTokens[9] = strTokens[12];
                                                strTmpTokens[10] = strTokens[13];
                                                strTmpTokens[12] = strTokens[15];
                                                strTmpTokens[13] = strTokens[16];
                                                strBorder = string.Join(" ", strTmpTokens);
                                                log.DebugFormat("RefinePDFFile: Split Text 2 = {0}", strBorder);
                                                if (!listBorders.Contains(strBorder))
                                                {
                                                    listBorders.Add(strBorder);
                                                }

                                                // Third segment P4-P3: only the start changes, to
                                                // tokens 18 and 19, while the end stays at 15 and
                                                // 16.
                                                strTmpTokens[9] = strTokens[18];
                                                strTmpTokens[10] = strTokens[19];
                                                strBorder = string.Join(" ", strTmpTokens);
                                                log.DebugFormat("RefinePDFFile: Split Text 3 = {0}", strBorder);
                                                if (!listBorders.Contains(strBorder))
                                                {
                                                    listBorders.Add(strBorder);
                                                }

                                                // Fourth segment P1-P4: start restored to tokens 9
                                                // and 10, end set to 18 and 19.
                                                strTmpTokens[9] = strTokens[9];
                                                strTmpTokens[10] = strTokens[10];
                                                strTmpTokens[12] = strTokens[18];
                                                strTmpTokens[13] = strTokens[19];
                                                strBorder = string.Join(" ", strTmpTokens);
                                                log.DebugFormat("RefinePDFFile: Split Text 4 = {0}", strBorder);
                                                if (!listBorders.Contains(strBorder))
                                                {
                                                    listBorders.Add(strBorder);
                                                }
                                            }
                                            else
                                            {
                                                // Lines of 16 tokens or fewer are taken as single
                                                // segments already in the m, l, S form.
                                                if (!listBorders.Contains(strLineText))
                                                {
                                                    listBorders.Add(strLineText);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            log.DebugFormat("not RefinePDFFile: Contains []");

                                            // save listBorders content to sbBuilder then clear
                                            if (listBorders.Count > 0)
                                            {
                                                log.DebugFormat("RefinePDFFile: listBorders.Count > 0");

                                                // Segments are grouped per line: vertical ones (same
                                                // x in tokens 9 and 12) under "v-x", the rest under
                                                // "h-y" with the start y. A SortedList inside each
                                                // group orders them by end y for vertical and by
                                                // start x for horizontal lines.
                                                Dictionary<string, SortedList<double, string[]>> dictBorders = new Dictionary<string, SortedList<double, string[]>>();
                                                // Merged runs keyed by their start point "x-y". When
                                                // a vertical and a horizontal run share a start
                                                // point, the vertical ends up here and the
                                                // horizontal in dictShortTokens, in either group
                                                // order.
                                                Dictionary<string, string> dictLongTokens = new Dictionary<string, string>();
                                                // Start points shared by two runs; each is a
                                                // candidate top-left corner for the rectangle merge
                                                // below.
                                                Dictionary<string, string> dictShortTokens = new Dictionary<string, string>();
                                                string strLineEnding = string.Empty;

                                                //Ex:
                                                //  100 39 m 100 84 l S
                                                //  100 39 m 100 781 l S
                                                //  iLeftX iLeftY m iRightX iRightY l S

                                                foreach (string strBorder in listBorders)
                                                {
                                                    log.DebugFormat("RefinePDFFile: Border = {0}", strBorder);

                                                    string strBorderKey = string.Empty;
                                                    double dSortedKey = 0;
                                                    int iSortedIndex = 0;
                                                    string[] strTokens = strBorder.Split(' ');

                                                    // iSortedIndex names the token compared when two
                                                    // segments of one group share a sort key: start y
                                                    // (10) for vertical lines, end x (12) for horizontal
                                                    // ones.
                                                    if (strTokens[9] == strTokens[12])
                                                    {
                                                        dSortedKey = Convert.ToDouble(strTokens[13], provider);
                                                        iSortedIndex = 10;
                                                        strBorderKey = "v-" + strTokens[9];
                                                    }
                                                    else
                                                    {
                                                        dSortedKey = Convert.ToDouble(strTokens[9], provider);
                                                        iSortedIndex = 12;
                                                        strBorderKey = "h-" + strTokens[10];
                                                    }
                                                    log.DebugFormat("RefinePDFFile: Border Key = {0}, Sorted Key = {1}, Sorted Index = {2}", strBorderKey, dSortedKey, iSortedIndex);

                                                    // The first segment of a line creates that line's
                                                    // group.
                                                    if (!dictBorders.ContainsKey(strBorderKey))
                                                    {
                                                        log.DebugFormat("RefinePDFFile: Border Key doesn't exist!");

                                                        SortedList<double, string[]> listSortedTokens = new SortedList<double, string[]>();
                                                        listSortedTokens.Add(dSortedKey, strTokens);
                                                        dictBorders.Add(strBorderKey, listSortedTokens);
                                                    }
                                                    else if (!dictBorders[strBorderKey].ContainsKey(dSortedKey))
                                                    {
                                                        log.DebugFormat("RefinePDFFile: Sorted Key doesn't exist!");

                                                        dictBorders[strBorderKey].Add(dSortedKey, strTokens);
                                                    }
                                                    else
                                                    {
                                                        // Same line and same sort key: the segment with the
                                                        // larger value at iSortedIndex replaces the stored
                                                        // one and the other is dropped. Example: vertical
                                                        // segments at x 100 ending at y 39 and starting at
                                                        // 84 and 781 keep the one starting at 781.
                                                        if (Convert.ToDouble(strTokens[iSortedIndex], provider) > Convert.ToDouble(dictBorders[strBorderKey][dSortedKey][iSortedIndex], provider))
                                                        {
                                                            log.DebugFormat("RefinePDFFile: Tokens = {0}, {1}", strTokens[iSortedIndex], dictBorders[strBorderKey][dSortedKey][iSortedIndex]);

                                                            dictBorders[strBorderKey][dSortedKey] = strTokens;
                                                        }
                                                        else
                                                        {
                                                            log.DebugFormat("RefinePDFFile: .. Tokens = {0}, {1}", strTokens[iSortedIndex], dictBorders[strBorderKey][dSortedKey][iSortedIndex]);
                                                        }
                                                    }
                                                }

                                                foreach (KeyValuePair<string, SortedList<double, string[]>> kvpBorders in dictBorders)
                                                {
                                                    // Vertical group, visited by ascending end y. A run
                                                    // starts as the first segment's start and end; a
                                                    // later segment whose end lies above the run's start
                                                    // leaves a gap, closes the run and opens a new one,
                                                    // while a touching or overlapping segment raises the
                                                    // run's start if it starts higher. Example at x 100:
                                                    // segments 739 to 700 and 784 to 739 give one run
                                                    // 784 to 700, keyed "100-784".
                                                    if (kvpBorders.Key.StartsWith("v"))
                                                    {
                                                        string[] strDelLines = null;
                                                        double dDelDelLineBagin = 0;
                                                        double dDelLineEnd = 0;

                                                        // strDelLines stays the first segment's token array
                                                        // and is reused as template for every run emitted
                                                        // from this group, so each run keeps that segment's
                                                        // leading tokens 0 to 8.
                                                        foreach (string[] strDelLine in kvpBorders.Value.Values)
                                                        {
                                                            if (strDelLines == null)
                                                            {
                                                                strDelLines = strDelLine;
                                                                dDelDelLineBagin = Convert.ToDouble(strDelLines[10], provider);
                                                                dDelLineEnd = Convert.ToDouble(strDelLines[13], provider);
                                                            }
                                                            else
                                                            {
                                                                double dLineBegin = Convert.ToDouble(strDelLine[10], provider);
                                                                double dLineEnd = Convert.ToDouble(strDelLine[13], provider);

                                                                // Gap found: store the finished run, then start a
                                                                // new run from this segment.
                                                                if (dLineEnd > dDelDelLineBagin)
                                                                {
                                                                    strDelLines[10] = dDelDelLineBagin.ToString(cultureEN);
                                                                    strDelLines[13] = dDelLineEnd.ToString(cultureEN);
                                                                    strLineEnding = string.Format(@"{0}-{1}", strDelLines[9], strDelLines[10]);

                                                                    if (!dictLongTokens.ContainsKey(strLineEnding))
                                                                    {
                                                                        dictLongTokens.Add(strLineEnding, string.Join(" ", strDelLines));
                                                                    }
                                                                    else
                                                                    {
                                                                        // A run already starts at this point: the stored run
                                                                        // moves to dictShortTokens and this vertical run
                                                                        // takes its place.
                                                                        dictShortTokens.Add(strLineEnding, dictLongTokens[strLineEnding]);
                                                                        dictLongTokens[strLineEnding] = string.Join(" ", strDelLines);
                                                                    }

                                                                    dDelDelLineBagin = dLineBegin;
                                                                    dDelLineEnd = dLineEnd;
                                                                }
                                                                else if (dLineBegin > dDelDelLineBagin)
                                                                {
                                                                    dDelDelLineBagin = dLineBegin;
                                                                }
                                                            }
                                                        }

                                                        // Stores the last open run of the group, which the
                                                        // loop itself never stores.
                                                        strDelLines[10] = dDelDelLineBagin.ToString(cultureEN);
                                                        strDelLines[13] = dDelLineEnd.ToString(cultureEN);

                                                        strLineEnding = string.Format(@"{0}-{1}", strDelLines[9], strDelLines[10]);

                                                        if (!dictLongTokens.ContainsKey(strLineEnding))
                                                        {
                                                            dictLongTokens.Add(strLineEnding, string.Join(" ", strDelLines));
                                                        }
                                                        else
                                                        {
                                                            dictShortTokens.Add(strLineEnding, dictLongTokens[strLineEnding]);
                                                            dictLongTokens[strLineEnding] = string.Join(" ", strDelLines);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Horizontal group, visited by ascending start x,
                                                        // with the variable roles swapped: dDelDelLineBagin
                                                        // holds the run's end x (token 12) and dDelLineEnd
                                                        // its start x (token 9). A segment starting beyond
                                                        // the run's end closes the run; one that touches or
                                                        // overlaps extends the end. Example at y 39: 100 to
                                                        // 150 and 150 to 200 become "100 39 m 200 39 l S",
                                                        // keyed "100-39".
                                                        string[] strDelLines = null;
                                                        double dDelDelLineBagin = 0;
                                                        double dDelLineEnd = 0;

                                                        foreach (string[] strDelLine in kvpBorders.Value.Values)
                                                        {
                                                            if (strDelLines == null)
                                                            {
                                                                strDelLines = strDelLine;
                                                                dDelDelLineBagin = Convert.ToDouble(strDelLines[12], provider);
                                                                dDelLineEnd = Convert.ToDouble(strDelLines[9], provider);
                                                            }
                                                            else
                                                            {
                                                                double dLineBegin = Convert.ToDouble(strDelLine[12], provider);
                                                                double dLineEnd = Convert.ToDouble(strDelLine[9], provider);

                                                                if (dLineEnd > dDelDelLineBagin)
                                                                {
                                                                    strDelLines[12] = dDelDelLineBagin.ToString(cultureEN);
                                                                    strDelLines[9] = dDelLineEnd.ToString(cultureEN);
                                                                    strLineEnding = string.Format(@"{0}-{1}", strDelLines[9], strDelLines[10]);

                                                                    if (!dictLongTokens.ContainsKey(strLineEnding))
                                                                    {
                                                                        dictLongTokens.Add(strLineEnding, string.Join(" ", strDelLines));
                                                                    }
                                                                    else
                                                                    {
                                                                        // Unlike the vertical case, a horizontal run meeting
                                                                        // an existing start point goes to dictShortTokens
                                                                        // and the stored run stays.
                                                                        dictShortTokens.Add(strLineEnding, string.Join(" ", strDelLines));
                                                                    }

                                                                    dDelDelLineBagin = dLineBegin;
                                                                    dDelLineEnd = dLineEnd;
                                                                }
                                                                else if (dLineBegin > dDelDelLineBagin)
                                                                {
                                                                    dDelDelLineBagin = dLineBegin;
                                                                }
                                                            }
                                                        }

                                                        // Stores the last open run of the group.
                                                        strDelLines[12] = dDelDelLineBagin.ToString(cultureEN);
                                                        strDelLines[9] = dDelLineEnd.ToString(cultureEN);

                                                        strLineEnding = string.Format(@"{0}-{1}", strDelLines[9], strDelLines[10]);

                                                        if (!dictLongTokens.ContainsKey(strLineEnding))
                                                        {
                                                            dictLongTokens.Add(strLineEnding, string.Join(" ", strDelLines));
                                                        }
                                                        else
                                                        {
                                                            dictShortTokens.Add(strLineEnding, string.Join(" ", strDelLines)); 
                                                        }
                                                    }
                                                }

                                                // For each shared start point, with the vertical run
                                                // as left edge and the horizontal run as top edge,
                                                // tries to close a rectangle: a line starting at the
                                                // vertical's end point (bottom edge) and one
                                                // starting at the horizontal's end point (right
                                                // edge) must exist and match the vertical in token
                                                // 4. On success the four edges become one path;
                                                // otherwise the top edge is written alone and the
                                                // left edge stays in dictLongTokens.
                                                foreach (string strBorder in dictShortTokens.Keys)
                                                {
                                                    string[] strTokens = dictLongTokens[strBorder].Split(' ');
                                                    string strSuffixKey = string.Format(@"{0}-{1}", strTokens[12], strTokens[13]);
                                                    string strOtherColor = strTokens[4];

                                                    // No bottom edge starts at the left edge's end, or
                                                    // it differs in token 4: the top edge is written
                                                    // alone.
                                                    if ((!dictLongTokens.ContainsKey(strSuffixKey)) || (strOtherColor != dictLongTokens[strSuffixKey].Split(' ')[4]))
                                                    {
                                                        sbBuilder.AppendLine(dictShortTokens[strBorder]);
                                                    }
                                                    else
                                                    {
                                                        // Room for the merged path: the 16 tokens of a
                                                        // segment plus 6 for two more points with their "l"
                                                        // operators and the closing "s".
                                                        string[] strMerTokens = new string[strTokens.Length + 6];
                                                        Array.Copy(strTokens, strMerTokens, 14);

                                                        strTokens = dictShortTokens[strBorder].Split(' ');

                                                        string strPrefixKey = string.Format(@"{0}-{1}", strTokens[12], strTokens[13]);

                                                        // Top edge differs in token 4, or no right edge
                                                        // starts at its end point, or that edge differs: the
                                                        // top edge is written alone.
                                                        if ((strOtherColor != strTokens[4] || !dictLongTokens.ContainsKey(strPrefixKey) || (strOtherColor != dictLongTokens[strPrefixKey].Split(' ')[4])))
                                                        {
                                                            sbBuilder.AppendLine(dictShortTokens[strBorder]);
                                                        }
                                                        else
                                                        {
                                                            // Merged path "P m Q l R l S l s": P and Q are the
                                                            // left edge's start and end, R the right edge's end
                                                            // (tokens 12,13) and S its start (tokens 9,10); "s"
                                                            // closes back to P and strokes. Example: P 100 784,
                                                            // Q 100 700, S 200 784, R 200 700 give "100 784 m
                                                            // 100 700 l 200 700 l 200 784 l s".
                                                            strTokens = dictLongTokens[strPrefixKey].Split(' ');
                                                            strMerTokens[14] = "l";
                                                            strMerTokens[15] = strTokens[12];
                                                            strMerTokens[16] = strTokens[13];
                                                            strMerTokens[17] = "l";

                                                            strMerTokens[18] = strTokens[9];
                                                            strMerTokens[19] = strTokens[10];
                                                            strMerTokens[20] = "l";
                                                            strMerTokens[21] = "s";
                                                            sbBuilder.AppendLine(string.Join(" ", strMerTokens));

                                                            // Removes the left, bottom and right edges so the
                                                            // final loop does not draw them again; the top edge
                                                            // lives only in dictShortTokens and is not written
                                                            // separately.
                                                            dictLongTokens.Remove(strBorder);
                                                            dictLongTokens.Remove(strSuffixKey);
                                                            dictLongTokens.Remove(strPrefixKey);
                                                        }
                                                    }
                                                }

                                                // Writes every run not consumed by a rectangle,
                                                // after the top edges and merged paths written
                                                // above.
                                                foreach (string strBorder in dictLongTokens.Values)
                                                {
                                                    sbBuilder.AppendLine(strBorder.Trim());
                                                }

                                                // Empties all buffers so the next block of border
                                                // lines starts fresh.
                                                listBorders.Clear();
                                                dictBorders.Clear();
                                                dictLongTokens.Clear();
                                                dictShortTokens.Clear();
                                            }

                                            //T* ET
                                            if (strLineText.StartsWith("BT"))
                                            {
                                                log.DebugFormat("RefinePDFFile: strLineText Start with 'BT'");

                                                // A text line has the form "BT font size Tf ... x y
                                                // Td (text) Tj T* ET": the operand lies between the
                                                // first "(" and the last ")", its surrounding spaces
                                                // are trimmed in the line, and the baseline y in
                                                // token 11 keys the merge.
                                                int iPosLeftParentheses = strLineText.IndexOf("(");
                                                int iPosRightParentheses = strLineText.LastIndexOf(")");

                                                log.DebugFormat("RefinePDFFile: strLine={0}", strLineText);
                                                log.DebugFormat("RefinePDFFile: iPosLeftParentheses={0}, iPosRightParentheses={1}, Length={2}", iPosLeftParentheses, iPosRightParentheses, strLineText.Length);

                                                string strContent = string.Empty;
                                                string strContentOld = string.Empty;
                                                string strContentNew = string.Empty;

                                                if (iPosLeftParentheses >= 0 && iPosRightParentheses >= 0 && iPosRightParentheses > iPosLeftParentheses)
                                                {
                                                    // strContentOld is the exact operand to replace and
                                                    // strContentNew its trimmed form, e.g. "( Total )"
                                                    // becomes "(Total)".
                                                    strContent = strLineText.Substring(iPosLeftParentheses + 1, iPosRightParentheses - iPosLeftParentheses - 1);
                                                    strContentNew = @"(" + strContent.Trim() + @")";
                                                    strContentOld = @"(" + strContent + @")";
                                                }

                                                //CJK
                                                if (string.IsNullOrEmpty(strContent.Trim()))
                                                {
                                                    // A blank literal string falls back to a hex string
                                                    // operand "<...>", handled the same way.
                                                    iPosLeftParentheses = strLineText.IndexOf("<");
                                                    iPosRightParentheses = strLineText.LastIndexOf(">");

                                                    if (iPosLeftParentheses >= 0 && iPosRightParentheses >= 0 && iPosRightParentheses > iPosLeftParentheses)
                                                    {
                                                        log.DebugFormat("RefinePDFFile: Exist Hex Data (Unicode Data)");
                                                        strContent = strLineText.Substring(iPosLeftParentheses + 1, iPosRightParentheses - iPosLeftParentheses - 1);
                                                        strContentNew = @"<" + strContent.Trim() + @">";
                                                        strContentOld = @"<" + strContent + @">";
                                                    }
                                                }

                                                //CJK
                                                if (!(string.IsNullOrEmpty(strContent.Trim())))
                                                {
                                                    log.DebugFormat("RefinePDFFile: strContent={0}, strContent.Trim()={1}", strContentOld, strContentNew);

                                                    // Only lines with non-blank text reach this point; a
                                                    // BT line whose text is blank is not written to
                                                    // sbBuilder at all.
                                                    strLineText = strLineText.Replace(strContentOld, strContentNew);

                                                    log.DebugFormat("RefinePDFFile: After replace, strLineText={0}", strLineText);

                                                    // Tokens 10 and 11 are the Td operands x and y,
                                                    // tokens 1 and 2 the font name and size.
                                                    string[] strTmpTokens = strLineText.Split(' ');

                                                    // A text object already exists on this baseline:
                                                    // this piece is appended to it as a relative move
                                                    // followed by a show.
                                                    if (dictTexts.ContainsKey(strTmpTokens[11]))
                                                    {
                                                        log.DebugFormat("RefinePDFFile: dictTexts contains key '{0}'", strTmpTokens[11]);
                                                        log.DebugFormat("RefinePDFFile: strTextTokens={0}", dictTexts[strTmpTokens[11]][1].Replace("T* ET", string.Empty));

                                                        // Stored merged object with its trailing "T* ET"
                                                        // removed, so new operators go before a fresh "T*
                                                        // ET".
                                                        string[] strTextTokens = dictTexts[strTmpTokens[11]][1].Replace("T* ET", string.Empty).Split(' ');

                                                        // Td moves relative to the start of the current
                                                        // line, so the piece's offset is its absolute x
                                                        // minus every x move already in the object. Example:
                                                        // first piece at 225.16, new piece at 300.5 gives
                                                        // 75.34; a third at 400 gives 400 - 225.16 - 75.34 =
                                                        // 99.5.
                                                        double dOffset = Convert.ToDouble(strTmpTokens[10], provider);
                                                        log.DebugFormat("RefinePDFFile: strTmpTokens[10]={0}", Convert.ToDouble(strTmpTokens[10], provider));

                                                        int iTIndex = -1;

                                                        log.DebugFormat("RefinePDFFile: dOffset={0} - start", dOffset);
                                                        log.DebugFormat("RefinePDFFile: while loop of searching 'Td' in strTextTokens - start");
                                                        while ((iTIndex = Array.IndexOf(strTextTokens, "Td", iTIndex + 1)) != -1)
                                                        {
                                                            //225.16 581.74 Td

                                                            log.DebugFormat("RefinePDFFile: iTIndex = {0}, Length={1}", iTIndex, strTmpTokens.Length);

                                                            dOffset = dOffset - Convert.ToDouble(strTextTokens[iTIndex - 2], provider);
                                                        }
                                                        log.DebugFormat("RefinePDFFile: while loop of searching 'Td' in strTextTokens - end");
                                                        log.DebugFormat("RefinePDFFile: dOffset={0} - end", dOffset);

                                                        // iTmp1 is the index where the appended operators
                                                        // begin.
                                                        int iTmp1 = strTextTokens.Length;
                                                        // 7 : ' Tj T* ET'
                                                        int iTmp2 = 7;

                                                        // A line ending in "re f" also carries a filled
                                                        // rectangle in its last six tokens, which is copied
                                                        // after the text and needs six more slots.
                                                        if (strLineText.EndsWith("re f"))
                                                        {
                                                            iTmp2 = iTmp2 + 6;
                                                        }

                                                        // Appended layout: offset, 0, Td, the font-and-text
                                                        // string, Tj, the optional six rectangle tokens,
                                                        // then T* ET.
                                                        Array.Resize<string>(ref strTextTokens, iTmp1 + iTmp2);
                                                        strTextTokens[iTmp1 + 0] = dOffset.ToString(cultureEN); // offset X
                                                        strTextTokens[iTmp1 + 1] = "0";
                                                        strTextTokens[iTmp1 + 2] = "Td";

                                                        // The show operand is everything between the first
                                                        // Td and the last Tj of the line.
                                                        int iTdPos = strLineText.IndexOf("Td");
                                                        int iTjPos = strLineText.LastIndexOf("Tj");
                                                        string strContentString = strLineText.Substring(iTdPos + 2, iTjPos - iTdPos - 2);

                                                        log.DebugFormat("RefinePDFFile: contentString = {0}", strContentString);

                                                        // Sets the font again from tokens 1 and 2 and text
                                                        // render mode 0 before the operand, so each piece
                                                        // carries its own font.
                                                        strTextTokens[iTmp1 + 3] = String.Format("{0} {1} Tf 0 Tr {2}", strTmpTokens[1], strTmpTokens[2], strContentString.Trim());

                                                        strTextTokens[iTmp1 + 4] = "Tj";

                                                        if (strLineText.EndsWith("re f"))
                                                        {
                                                            // Copies "x y w h re f" of the filled rectangle
                                                            // after the text.
                                                            strTextTokens[iTmp1 + 5] = strTmpTokens[strTmpTokens.Length - 6];
                                                            strTextTokens[iTmp1 + 6] = strTmpTokens[strTmpTokens.Length - 5];
                                                            strTextTokens[iTmp1 + 7] = strTmpTokens[strTmpTokens.Length - 4];
                                                            strTextTokens[iTmp1 + 8] = strTmpTokens[strTmpTokens.Length - 3];
                                                            strTextTokens[iTmp1 + 9] = strTmpTokens[strTmpTokens.Length - 2];
                                                            strTextTokens[iTmp1 + 10] = strTmpTokens[strTmpTokens.Length - 1];
                                                            strTextTokens[iTmp1 + 11] = "T*";
                                                            strTextTokens[iTmp1 + 12] = "ET";
                                                        }
                                                        else
                                                        {
                                                            strTextTokens[iTmp1 + 5] = "T*";
                                                            strTextTokens[iTmp1 + 6] = "ET";
                                                        }

                                                        // The current line itself is not written to
                                                        // sbBuilder; it lives on only inside the merged
                                                        // object that later replaces the first line of this
                                                        // baseline.
                                                        dictTexts[strTmpTokens[11]][1] = string.Join(" ", strTextTokens);

                                                        log.DebugFormat("RefinePDFFile: strTextTokens={0} - finished", dictTexts[strTmpTokens[11]][1]);
                                                    }
                                                    else
                                                    {
                                                        log.DebugFormat("RefinePDFFile: dictTexts does not contain key '{0}'", strTmpTokens[11]);

                                                        // First piece on this baseline: [0] is the line as
                                                        // written, [1] a rebuilt object holding tokens 0 to
                                                        // 11, the Td, the text operand, Tj and T* ET;
                                                        // anything after Tj in the original is left out of
                                                        // [1].
                                                        string[] strTextTokens = new string[2];
                                                        strTextTokens[0] = strLineText.Trim();

                                                        int iTdPos = strLineText.IndexOf("Td");
                                                        int iTjPos = strLineText.LastIndexOf("Tj");
                                                        string strContentString = strLineText.Substring(iTdPos + 2, iTjPos - iTdPos - 2);

                                                        log.DebugFormat("RefinePDFFile: contentString = {0}", strContentString);

                                                        string[] strTokens = strLineText.Split(' ');

                                                        // Tokens 0 to 11 are copied one by one, ending with
                                                        // the Td operands x and y.
                                                        StringBuilder sbDocString = new StringBuilder();
                                                        sbDocString.Append(strTokens[0] + " ");
                                                        sbDocString.Append(strTokens[1] + " ");
                                                        sbDocString.Append(strTokens[2] + " ");
                                                        sbDocString.Append(strTokens[3] + " ");
                                                        sbDocString.Append(strTokens[4] + " ");
                                                        sbDocString.Append(strTokens[5] + " ");
                                                        sbDocString.Append(strTokens[6] + " ");
                                                        sbDocString.Append(strTokens[7] + " ");
                                                        sbDocString.Append(strTokens[8] + " ");
                                                        sbDocString.Append(strTokens[9] + " ");
                                                        sbDocString.Append(strTokens[10] + " ");
                                                        sbDocString.Append(strTokens[11] + " ");
                                                        sbDocString.Append(string.Format(@"Td {0} Tj T* ET", strContentString.Trim()));
                                                        strTextTokens[1] = sbDocString.ToString();

                                                        dictTexts.Add(strTmpTokens[11], strTextTokens);
                                                        // The original line is written now and swapped for
                                                        // [1] after the line loop.
                                                        sbBuilder.AppendLine(strLineText.Trim());
                                                    }
                                                }
                                            }
                                            else if (strLineText.StartsWith("1 1 1 rg"))
                                            {
                                                // White fill lines are dropped from the stream.
                                                log.DebugFormat("RefinePDFFile: strLine starts with '1 1 1 rg'");
                                            }
                                            else if (strLineText.StartsWith("0.933 0.933 0.933 rg"))
                                            {
                                                // Light grey cell shading; tokens 4 to 7 are x, y,
                                                // width and height. Rectangles with the same y and
                                                // height share a key, and each later one adds its
                                                // width to the first, which keeps its x. Example:
                                                // widths 18.874 and 34.604 on one row give one
                                                // rectangle 53.478 wide.
                                                log.DebugFormat("RefinePDFFile: strLine starts with '0.933 0.933 0.933 rg'");

                                                //0.933 0.933 0.933 rg
                                                //238.799 xxx 18.874 22.527 re
                                                //238.799 xxx 18.874 22.527 re f

                                                string[] strTokens = strLineText.Split(' ');
                                                string strKey = string.Format(@"{0}-{1}", strTokens[5], strTokens[7]);

                                                if (dictShadings.ContainsKey(strKey))
                                                {
                                                    string[] strTmpTokens = dictShadings[strKey][1].Split(' ');
                                                    // Adds this rectangle's width to the stored one,
                                                    // formatted with the invariant culture.
                                                    strTmpTokens[6] = (Convert.ToDouble(strTmpTokens[6], provider) + Convert.ToDouble(strTokens[6], provider)).ToString(cultureEN);
                                                    dictShadings[strKey][1] = string.Join(" ", strTmpTokens);
                                                }
                                                else
                                                {
                                                    string[] strShadingTokens = new string[2];
                                                    strShadingTokens[0] = strLineText.Trim();
                                                    strShadingTokens[1] = strLineText.Trim();
                                                    dictShadings.Add(strKey, strShadingTokens);
                                                    // Only the first rectangle of a key is written;
                                                    // later ones are dropped and the first is widened
                                                    // after the loop.
                                                    sbBuilder.AppendLine(strLineText.Trim());
                                                }
                                            }
                                            else if (strLineText.StartsWith("0.867 0.867 0.867 rg"))
                                            {
                                                // Same merging as the other grey in the same
                                                // dictionary, so the key is y and height whatever
                                                // the colour.
                                                log.DebugFormat("RefinePDFFile: strLine starts with '0.867 0.867 0.867 rg'");

                                                //0.867 0.867 0.867 rg
                                                //231.07 xxx 34.604 22.527 re

                                                //0.867 0.867 0.867 rg
                                                //270.75 xxx 34.604 22.527 re
                                                string[] strTokens = strLineText.Split(' ');
                                                string strKey = string.Format(@"{0}-{1}", strTokens[5], strTokens[7]);

                                                if (dictShadings.ContainsKey(strKey))
                                                {
                                                    string[] strTmpTokens = dictShadings[strKey][1].Split(' ');
                                                    strTmpTokens[6] = (Convert.ToDouble(strTmpTokens[6], provider) + Convert.ToDouble(strTokens[6], provider)).ToString(cultureEN);
                                                    dictShadings[strKey][1] = string.Join(" ", strTmpTokens);
                                                }
                                                else
                                                {
                                                    string[] strShadingTokens = new string[2];
                                                    strShadingTokens[0] = strLineText.Trim();
                                                    strShadingTokens[1] = strLineText.Trim();
                                                    dictShadings.Add(strKey, strShadingTokens);
                                                    sbBuilder.AppendLine(strLineText.Trim());
                                                }
                                            }
                                            else if (strLineText.StartsWith("q ") && strLineText.EndsWith("re W n") && strLineText.Split(' ').Length == 8)
                                            {
                                                // Clip lines of exactly eight tokens ("q x y w h re
                                                // W n") keep only the save operator q, so the clip
                                                // rectangle disappears.
                                                log.DebugFormat("RefinePDFFile: strLine starts with 'q' and ends with 're W n' and length==8");
                                                // 462.29 0 16.96 842 re
                                                // q 462.29 0 16.96 842 re W n 1 1 1 rg 0 0 0 rg BT ET
                                                // q 492 0 5 842 re W n 0.54 0.6863 0.8784 rg 0 0 0 rg BT ET
                                                // q 338.7 733.05 158.98 31.95 re W n 1 1 1 rg 0 0 0 rg BT ET

                                                //q 338.7 733.05 158.98 31.95 re W n
                                                sbBuilder.AppendLine(@"q");
                                            }
                                            else
                                            {
                                                log.DebugFormat("RefinePDFFile: otherwise");

                                                // Any other line passes through trimmed.
                                                sbBuilder.AppendLine(strLineText.Trim());
                                            }
                                        }
                                        #endregion LineText
//LineText End
                                    }
                                }

                                log.DebugFormat("RefinePDFFile: Start to handling dictShadings");

                                // Swaps each first shading line for its widened version;
                                // StringBuilder.Replace replaces every occurrence of that text.
                                foreach (string[] strTokens in dictShadings.Values)
                                {
                                    sbBuilder.Replace(strTokens[0], strTokens[1]);
                                }

                                log.DebugFormat("RefinePDFFile: Start to handling dictTexts");

                                // Swaps each first text line of a baseline for the merged text
                                // object.
                                foreach (string[] strTokens in dictTexts.Values)
                                {
                                    sbBuilder.Replace(strTokens[0], strTokens[1]);
                                }

                                // Drops save/restore pairs left empty, matching a q and a Q
                                // separated by a single line feed.
                                sbBuilder.Replace("q\nQ", "");

                                log.DebugFormat("RefinePDFFile: After refined, sbBuilder.ToString() = {0}", sbBuilder.ToString());

                                // Writes the rewritten commands back and recompresses the stream
                                // with Flate.
                                so.SetText(sbBuilder.ToString());
                                so.CompressFlate();
                            }
                        }
                        log.DebugFormat("Length = {0}", so.Length);
                    }
                }
                else if (obj.GetType() == typeof(PixMap))
                {
                    // Images are only logged, not changed.
                    PixMap pix = obj as PixMap;

                    log.DebugFormat("Image Compressed Size = {0}", pix.Length);
                    log.DebugFormat("Image Bitmap Size = {0}", pix.Length);
                    log.DebugFormat("Image Jpeg Compressed Size = {0}", pix.Length);
                    log.DebugFormat("Image Flate Compressed Size = {0}", pix.Length);
                }
                else if (obj.GetType() == typeof(FontObject))
                {
                    FontObject fontObj = obj as FontObject;

                    if (fontObj != null)
                    {
                        log.DebugFormat("ID = {0}, Type = {1}", fontObj.ID, fontObj.GetType());

                        // Follows the font's FontDescriptor to its FontFile2 stream and records
                        // that stream's ID so later passes of the loop skip it.
                        IndirectObject descObj = fontObj.ResolveObj(Atom.GetItem(fontObj.Atom, "FontDescriptor"));
                        if (descObj != null)
                        {
                            log.DebugFormat("FontDescriptor = {0}", descObj.ID);

                            StreamObject font2Obj = descObj.ResolveObj(Atom.GetItem(descObj.Atom, "FontFile2")) as StreamObject;
                            if (font2Obj != null)
                            {
                                log.DebugFormat("FontFile2 = {0}", font2Obj.ID);

                                liBuff.Add(font2Obj.ID);
                            }
                        }
                    }
                }
            }

            // Saves to a temporary file whose path is ResourcePath with Output.pdf appended,
            // copies it over the input with overwrite, then deletes it; none of this is inside a
            // try, so failures reach ExportReport's handler.
            doc.Save(ResourcePath + @"Output.pdf");
            doc.Clear();
            doc.Dispose();

            File.Copy(ResourcePath + @"Output.pdf", pdfifle, true);
            File.Delete(ResourcePath + @"Output.pdf");
            #endregion ABCpdf
        }
        #endregion RefinePDFFile()

        #region DumpRdl
        /// <summary>
        /// Writes the whole generated RDL to all.rdlc under ResourcePath; MemoryStream.WriteTo
        /// copies the full buffer without moving Position, so the caller's rewound stream stays
        /// usable. Write errors are logged and swallowed, but a failure to create the file throws
        /// to the caller.
        /// </summary>
        private void DumpRdl(MemoryStream rdl)
        {
            log.Debug("===> Enter DynamicReport.DumpRdl()");

            log.DebugFormat("DynamicReport.DumpRdl() ===> ResourcePath = {0}{1}", ResourcePath, @"\all.rdlc");
            using (FileStream file = new FileStream(ResourcePath + @"\all.rdlc", FileMode.Create))
            {
                try
                {
                    rdl.WriteTo(file);
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("DynamicReport.DumpRdl() ===> Error Message = {0}", ex.Message);
                }
            }
        }
        #endregion DumpRdl()

        /// <summary>
        /// Loads one subreport template, adapts its dataset name, page break and language,
        /// registers it on the LocalReport under subreportname, and returns the parameters found in
        /// it. Needs m_xdoc from OpenReport, since the dataset name comes from the profile.
        /// </summary>
        private Rdl.ReportParametersType LoadSubReportDefinition(ref LocalReport rpvMainLocalReport, String subreportname, String subreportpath, Boolean IsLastSubReport = false)
        {
            log.DebugFormat("===> Enter  LoadSubReportDefinition() {0},{1}", subreportname, subreportpath);

            // This variable will contain the content of the embedded rdl file. 
            MemoryStream ms = new MemoryStream();

            RdlGenerator gen = new RdlGenerator();

            // The profile's DataSource value for this report; the subreport handlers add their
            // ReportDataSource under the same name.
            string strSubReportDatasetName = GetReportDataSetName(subreportname);

            XmlDocument xmlsubDoc = new XmlDocument();
            XmlNamespaceManager subNsmgr = new XmlNamespaceManager(xmlsubDoc.NameTable);
            xmlsubDoc.Load(subreportpath);

            // Binds the template's default namespace to the prefix rpt so XPath can address RDL
            // elements; a template without an xmlns attribute throws here.
            string rootns = xmlsubDoc.DocumentElement.Attributes["xmlns"].Value;
            subNsmgr.AddNamespace("rpt", rootns);

            // Only the first DataSet is renamed, and every DataSetName directly under a Body
            // report item is pointed at it.
            xmlsubDoc.SelectSingleNode("/rpt:Report/rpt:DataSets/rpt:DataSet", subNsmgr).Attributes["Name"].Value = strSubReportDatasetName;

            XmlNodeList subDataSetNames = xmlsubDoc.SelectNodes("/rpt:Report/rpt:ReportSections/rpt:ReportSection/rpt:Body/rpt:ReportItems/*/rpt:DataSetName", subNsmgr);
            for (int i = 0; i < subDataSetNames.Count; i++)
            {
                subDataSetNames[i].InnerText = strSubReportDatasetName;
            }

            // Only the last subreport loses the PageBreak of its first Tablix; earlier ones keep
            // theirs.
            if (IsLastSubReport)
            {
                // Remove Last PageBreak
                XmlNode ddd = xmlsubDoc.SelectSingleNode("/rpt:Report/rpt:ReportSections/rpt:ReportSection/rpt:Body/rpt:ReportItems/rpt:Tablix/rpt:PageBreak", subNsmgr);
                if (ddd != null)
                {
                    ddd.ParentNode.RemoveChild(ddd);
                }
            }
            
                // Adds a Language element with the hyphenated culture name; appending through
                // InnerXml re-parses all of the root's content from text.
                XmlElement xeLanguage = xmlsubDoc.CreateElement("Language");
                xeLanguage.InnerText = m_lang.Replace(@"_", "-");
                xmlsubDoc.DocumentElement.InnerXml += xeLanguage.OuterXml;

            XmlNodeReader subNodes = new XmlNodeReader(xmlsubDoc);

            // The generator reads the adjusted XML and then serializes its model into ms, which is
            // rewound before LoadSubreportDefinition reads it.
            gen.LoadReport(subNodes, 29.7);
            subNodes.Close();

            gen.WriteXml(ms);

            ms.Position = 0;
            // Embed the rdl file as a stream to the report
            // Now pass the Stream object which contains the dynamically generated rdl
            rpvMainLocalReport.LoadSubreportDefinition(subreportname, ms);
            ms.Dispose();

            // A fresh RdlGenerator is used for each subreport, so the returned parameters belong
            // to this subreport only.
            return gen.GetReportParameters();
        }

        #region Get Report Template Path
        // 根据Report名的到ITE_TEMPLATE_NAME
        public string GetReportTemplatePath(string strReportName)
        {
            log.DebugFormat("__DynamicReport__:  GetReportTemplatePath >> Enter  GetReportTemplatePath({0})", strReportName);

            // Takes the first profile Group whose ReportName matches, then its P elements named
            // ID_TEMPLATE_NAME, and returns the Value attribute of the first. A missing group
            // throws NullReferenceException while the query is built; the P filter is deferred and
            // runs once for the log line and again for the return.
            var getTemplateNamePara =
                from ele in (from el in m_xdoc.Element("Document").Element("MSG").Elements("Group")
                             where (string)el.Element("ReportName") == strReportName
                             select el).FirstOrDefault().Elements("P")
                where ele.Attribute("Name").Value == "ID_TEMPLATE_NAME"
                select ele;

            log.DebugFormat("__DynamicReport__:  GetReportTemplatePath >> Leave  GetReportTemplatePath >> ID_TEMPLATE_NAME = {0}", getTemplateNamePara.FirstOrDefault().Attribute("Value").Value.ToString());

            return getTemplateNamePara.FirstOrDefault().Attribute("Value").Value;
        }
        #endregion

        #region Get Report Title
        // 根据Report名的到TITLE
        public string GetReportTitle(string strReportName)
        {
            log.DebugFormat("__DynamicReport__:  GetReportTitle >> Enter  GetReportTitle({0})", strReportName);

            // Same lookup as GetReportTemplatePath, for the P element named ID_REPORT_TITLE.
            var getTemplateNamePara =
                from ele in (from el in m_xdoc.Element("Document").Element("MSG").Elements("Group")
                             where (string)el.Element("ReportName") == strReportName
                             select el).FirstOrDefault().Elements("P")
                where ele.Attribute("Name").Value == "ID_REPORT_TITLE"
                select ele;

            log.DebugFormat("__DynamicReport__:  GetReportTitle >> Leave  GetReportTitle >> ID_REPORT_TITLE = {0}", getTemplateNamePara.FirstOrDefault().Attribute("Value").Value.ToString());

            return getTemplateNamePara.FirstOrDefault().Attribute("Value").Value;
        }
        #endregion

        #region Get Report DataSet Name
        /// <summary>
        /// Returns the text of the first DataSource element among all Groups whose ReportName
        /// matches; First throws InvalidOperationException when there is none, and m_xdoc must
        /// already be loaded.
        /// </summary>
        private string GetReportDataSetName(string ReportName)
        {
            log.DebugFormat("===> Enter  GetReportDataSetName() {0}", ReportName);

            var getdsname =
                (from el in m_xdoc.Element("Document").Element("MSG").Elements("Group")
                 where (string)el.Element("ReportName") == ReportName
                 select el).Elements("DataSource").First();

            return getdsname.Value;
        }
        #endregion

        #region Handle Report SubreportProcessing Event
        /// <summary>
        /// Supplies data for a subreport of "MainReport" when the LocalReport raises
        /// SubreportProcessing: finds the generator's subreport element whose Items[0] equals
        /// e.ReportPath and adds one data source under the profile's dataset name for that report.
        /// A table cached in dictTmpDataTables under the report name is used as is; otherwise the
        /// stored procedure runs with parameters from the nested table keyed by the element's Name.
        /// Errors are logged and swallowed, leaving that subreport without a data source.
        /// </summary>
        private void SubreportProcessingEventHandler(object sender, SubreportProcessingEventArgs e)
        {
            log.Debug("Enter=> SubreportProcessingEventHandler");

            string strSubreportName = "";
            string strReportName = "";
            string strSubReportDatasetName = "";
            DataSet subreportDataSet = null;

            List<object> lstSubreportinfo = m_gen.GetSubReportObjects();

            try
            {
                foreach (object subreportobj in lstSubreportinfo)
                {
                    // The loop stops at the first element whose Items[0] text equals e.ReportPath;
                    // non-matching elements are skipped.
                    strReportName = ((Rdl.SubreportType)(subreportobj)).Items[0].ToString();
                    log.DebugFormat("__DynamicReport__: SubreportProcessingEventHandler >> Handle Report Name = {0}", strReportName);

                    if (e.ReportPath == strReportName)
                    {
                        strSubreportName = ((Rdl.SubreportType)(subreportobj)).Name;
                        strSubReportDatasetName = GetReportDataSetName(strReportName);

                        // different DataSets for different subreports
                        if (dictTmpDataTables.ContainsKey(strReportName))
                        {
                            log.DebugFormat("__DynamicReport__: SubreportProcessingEventHandler >> Get datasource from dictTmpDataTables[{0}]", strReportName);

                            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                            .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                                strSubReportDatasetName,
                                dictTmpDataTables[strReportName]));
                            break;
                        }

                        log.DebugFormat("QueryDataFromDB(ReportName, SubReportName) = ({0},{1})", strReportName, strSubreportName);
                        // The element's Name selects the nested parameter Hashtable that
                        // SetParameterValue stored under that name.
                        subreportDataSet = QueryDataFromDB(strReportName, strSubreportName);

                        log.Debug(" e.DataSources.Add(new ReportDataSource(SubReportDatasetName, subreportDataSet.Tables[0]))");

                        ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                            .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                                strSubReportDatasetName,
                                subreportDataSet.Tables[0]));

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("SubreportProcessingEventHandler: Error = {0}", ex.Message);
            }

            log.Debug("Leave=> SubreportProcessingEventHandler");
        }

        /// <summary>
        /// Handler for "AllCMReportForGlobal": on every call, whatever e.ReportPath is, it runs all
        /// 14 stored procedures with top-level parameters (empty subreport name) and adds every
        /// result. The literal names have to equal the profile's DataSource values, because
        /// LoadSubReportDefinition renames each subreport's dataset to that value. Query exceptions
        /// are not caught here, and an empty result gets a placeholder row from QueryDataFromDB.
        /// </summary>
        private void AllCMReportForGlobalSubreportProcessingEventHandler(object sender, SubreportProcessingEventArgs e)
        {

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "VirusEntryPointAnalysis_10_dataset",
                        QueryDataFromDB("VirusEntryPointAnalysis_10", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "AllEntityInfectList_dataset",
                        QueryDataFromDB("AllEntityInfectList", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "EmailVirusInfectionSourceReport_10_dataset",
                        QueryDataFromDB("EmailVirusInfectionSourceReport_10", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "FileVirusInfectionSourceReport_10_dataset",
                        QueryDataFromDB("FileVirusInfectionSourceReport_10", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "DailyVirusCount_dataset",
                        QueryDataFromDB("DailyVirusCount", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "VirusNameVsInfections_10_dataset",
                        QueryDataFromDB("VirusNameVsInfections_10", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "Top10SecurityViolation_dataset",
                        QueryDataFromDB("Top10SecurityViolation", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "VirusInfectionByTypeAndProductType_dataset",
                        QueryDataFromDB("VirusInfectionByTypeAndProductType", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "WebSecurityLogAnalysisTop10_dataset",
                        QueryDataFromDB("WebSecurityLogAnalysisTop10", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "OfficeScanReport_dataset",
                        QueryDataFromDB("OfficeScanReport", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "FilterEventsByFrequency",
                        QueryDataFromDB("FilterEventsByFrequency", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "FilterEventsByPolicy",
                        QueryDataFromDB("FilterEventsByPolicy", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "SpamSumForRecipients_dataset",
                        QueryDataFromDB("SpamSumForRecipients", "").Tables[0]
                        ));
            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "SpamSumForDomains_dataset",
                        QueryDataFromDB("SpamSumForDomains", "").Tables[0]
                        ));
        }

        /// <summary>
        /// Handler for "AllCMReport": the same pattern over the 17 subreports ExportReport adds for
        /// this name, three more than the global variant; all queries run again on each call.
        /// </summary>
        private void AllCMReportSubreportProcessingEventHandler(object sender, SubreportProcessingEventArgs e)
        {
            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "VirusEntryPointAnalysis_10_dataset",
                        QueryDataFromDB("VirusEntryPointAnalysis_10", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "AllEntityInfectList_dataset",
                        QueryDataFromDB("AllEntityInfectList", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "EmailVirusInfectionSourceReport_10_dataset",
                        QueryDataFromDB("EmailVirusInfectionSourceReport_10", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "FileVirusInfectionSourceReport_10_dataset",
                        QueryDataFromDB("FileVirusInfectionSourceReport_10", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "DailyVirusCount_dataset",
                        QueryDataFromDB("DailyVirusCount", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "VirusNameVsInfections_10_dataset",
                        QueryDataFromDB("VirusNameVsInfections_10", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "Top10SecurityViolation_dataset",
                        QueryDataFromDB("Top10SecurityViolation", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "DeploymentRate_dataset",
                        QueryDataFromDB("DeploymentRate", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "VirusInfectionByTypeAndProductType_dataset",
                        QueryDataFromDB("VirusInfectionByTypeAndProductType", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "WebSecurityLogAnalysisTop10_dataset",
                        QueryDataFromDB("WebSecurityLogAnalysisTop10", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "OfficeScanReport_dataset",
                        QueryDataFromDB("OfficeScanReport", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "FilterEventsByFrequency",
                        QueryDataFromDB("FilterEventsByFrequency", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "FilterEventsByPolicy",
                        QueryDataFromDB("FilterEventsByPolicy", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "SpamSumForRecipients_dataset",
                        QueryDataFromDB("SpamSumForRecipients", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "SpamSumForDomains_dataset",
                        QueryDataFromDB("SpamSumForDomains", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "OfficeScanDeploymentStatus_dataset",
                        QueryDataFromDB("OfficeScanDeploymentStatus", "").Tables[0]
                        ));

            ((Collection<Microsoft.Reporting.WinForms.ReportDataSource>)e.DataSources)
                    .Add(new Microsoft.Reporting.WinForms.ReportDataSource(
                        "OfficeScanDeploymentNonCurrent_dataset",
                        QueryDataFromDB("OfficeScanDeploymentNonCurrent", "").Tables[0]
                        ));
        }
        #endregion

        #region Query Data From DB
        /// <summary>
        /// Runs the stored procedure the profile names for ReportName and returns its result set.
        /// Each SQLParameter element becomes an input parameter whose value is looked up by the
        /// element's text, in the top-level parameter table when subReportName is empty and
        /// otherwise in the nested table stored under subReportName. SQL errors are mapped to error
        /// codes and rethrown.
        /// </summary>
        private DataSet QueryDataFromDB(String ReportName, String subReportName = "")
        {
            log.DebugFormat("===> Enter  QueryDataFromDB() {0},{1}", ReportName, subReportName);

            DataSet dataSet = new DataSet();

            SqlConnection conn = null;
            SqlCommand cmd = null;
            SqlDataAdapter adapter = null;

            try
            {
                var getquery =
                    from el in m_xdoc.Element("Document").Element("MSG").Elements("Group")
                    where (string)el.Element("ReportName") == ReportName
                    select el;

                // First throws when no group or no SQL element matches; that exception is logged
                // by the general catch and rethrown.
                XElement sqlcommand = getquery.Elements("SQL").First();
                var sqlParameter = getquery.Elements("SQLParameter");

                log.DebugFormat("===> Call stored procedure {0}", sqlcommand.Value);
                conn = new SqlConnection(m_connectString);
                cmd = new SqlCommand(sqlcommand.Value, conn);
                // The SQL element holds a procedure name, not a statement.
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (XElement sqlparam in sqlParameter)
                {
                    SqlParameter param;
                    // Only VarChar and NVarChar read the Size attribute, which must parse as an
                    // integer.
                    if (sqlparam.Attribute("Type").Value == "SqlDbType.VarChar")
                    {
                        param = new SqlParameter(sqlparam.Attribute("Name").Value, SqlDbType.VarChar, Convert.ToInt32(sqlparam.Attribute("Size").Value));
                    }
                    else if (sqlparam.Attribute("Type").Value == "SqlDbType.NVarChar")
                    {
                        param = new SqlParameter(sqlparam.Attribute("Name").Value, SqlDbType.NVarChar, Convert.ToInt32(sqlparam.Attribute("Size").Value));
                    }
                    else
                    {
                        // Other types use the (name, value) constructor with the Type text as
                        // initial value; the assignment below replaces it, so the SQL type is
                        // inferred from the actual value.
                        param = new SqlParameter(sqlparam.Attribute("Name").Value, sqlparam.Attribute("Type").Value);
                    }
                    // All parameters are inputs; nothing is read back from the procedure except
                    // its result set.
                    param.Direction = ParameterDirection.Input;

                    if (subReportName == "")
                    {
                        if (sqlparam.Attribute("Type").Value == "SqlDbType.DateTime")
                        {
                            // the Starttime and Endtime need to same as SRS
                            log.DebugFormat("===> Sql Parameter {0} is SqlDbType.DateTime and the value is {1}", sqlparam.Value, m_parametersHashTable[sqlparam.Value].ToString());
                            // Date values arrive as strings from SetParameterValue and are parsed
                            // with DateTime.Parse under the current culture; a missing key fails
                            // at ToString and the query is not run.
                            param.Value = DateTime.Parse(m_parametersHashTable[sqlparam.Value].ToString());
                        }
                        else
                        {
                            param.Value = m_parametersHashTable[sqlparam.Value];
                        }
                    }
                    else
                    {
                        // Nested table that SetParameterValue created for a non-main report name.
                        Hashtable htSubReport = (Hashtable)m_parametersHashTable[subReportName];
                        if (sqlparam.Attribute("Type").Value == "SqlDbType.DateTime")
                        {
                            // the Starttime and Endtime need to same as SRS
                            log.DebugFormat("===> Sql Parameter {0} is SqlDbType.DateTime and the value is {1}", sqlparam.Value, htSubReport[sqlparam.Value].ToString());
                            param.Value = DateTime.Parse(htSubReport[sqlparam.Value].ToString());
                        }
                        else
                        {
                            param.Value = htSubReport[sqlparam.Value];
                        }
                        
                    }

                    cmd.Parameters.Add(param);

                    log.DebugFormat("===> Sql Parameter {0}", param.Value.ToString());
                }

                log.DebugFormat("===> cmd.CommandTimeout = {0}", CurrentSQLQueryTimeOutValue);
                // CommandTimeout is in seconds.
                cmd.CommandTimeout = CurrentSQLQueryTimeOutValue;

                log.DebugFormat("===> new SqlDataAdapter(cmd)");
                adapter = new SqlDataAdapter(cmd);

                log.DebugFormat("===> adapter.Fill(dataSet)");
                // Fill opens and closes the connection itself, so no explicit Open is needed.
                adapter.Fill(dataSet);
                log.DebugFormat("===> adapter.Fill(dataSet) Finished");
            }
            catch (OutOfMemoryException exp1)
            {
                SetLastErrorCode((int)ExportReportErrorCode.VIEWER_EXPORT_FAIL_OUTOFMEMORY);
                log.Fatal(exp1.ToString());
                throw;
            }
            catch (SqlException sqe)
            {
                // SQL Server error numbers choose the code: -2 timeout, 2 cannot connect, 2812
                // stored procedure not found, 18456 login failed, anything else the general export
                // failure. The code is stored before rethrowing so GetLastErrorCode can report it.
                if (sqe.Number == -2)
                {
                    SetLastErrorCode((int)ExportReportErrorCode.VIEWER_SQL_QUERY_TIMEOUT);
                    log.ErrorFormat("Timeout occurred for Report {0}. Default timeout value:{1}.", ReportName, CurrentSQLQueryTimeOutValue);
                }
                else if (sqe.Number == 2)
                {
                    SetLastErrorCode((int)ExportReportErrorCode.VIEWER_SQL_CANNOT_CONNECT);
                    log.Fatal(sqe.ToString());
                }
                else if (sqe.Number == 2812)
                {
                    SetLastErrorCode((int)ExportReportErrorCode.VIEWER_SQL_CANNOT_FIND_SP);
                    log.Fatal(sqe.ToString());
                }
                else if (sqe.Number == 18456)
                {
                    SetLastErrorCode((int)ExportReportErrorCode.VIEWER_AUTH_FAILED);
                    log.Fatal(sqe.ToString());
                }
                else
                {
                    SetLastErrorCode((int)ExportReportErrorCode.VIEWER_EXPORT_FAIL);
                    log.Fatal(sqe.ToString());
                }
                throw;
            }
            catch (Exception ex)
            {
                log.Fatal(ex.ToString());
                throw;
            }
            finally
            {
                // Adapter, command and connection are disposed whether the query succeeded or not.
                if (adapter != null)
                {
                    adapter.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (conn != null)
                {
                    conn.Dispose();
                }
            }

            // For the three special report names every result, main or subreport, gets one
            // placeholder row when its first table is empty, so that table has a row to render;
            // for other names an empty table is returned as is. A result without any table fails
            // at Tables[0].
            if (MainReportName == "MainReport" || MainReportName == "AllCMReport" || MainReportName == "AllCMReportForGlobal")
            {
                log.DebugFormat("===> add dummy data");
                DataTable table = dataSet.Tables[0];

                if (table.Rows.Count == 0)
                {
                    // try add some dummy data
                    DataRow dummyRow = table.NewRow();
                    // check whether exist null column in current row, assign instead with some default value
                    foreach (DataColumn column in table.Columns)
                    {
                        // Placeholders by column type: -1 for numbers, false for Boolean,
                        // 1900-01-01 for dates, "NoData" for strings, an empty string otherwise.
                        // Columns with a DefaultValue are already non-null on a new row and keep
                        // it.
                        if (dummyRow.IsNull(column))
                        {
                            switch (Type.GetTypeCode(column.DataType))
                            {
                                case TypeCode.SByte:
                                case TypeCode.Byte:
                                case TypeCode.Int16:
                                case TypeCode.UInt16:
                                case TypeCode.Int32:
                                case TypeCode.UInt32:
                                case TypeCode.Int64:
                                case TypeCode.UInt64:
                                case TypeCode.Single:
                                case TypeCode.Double:
                                case TypeCode.Decimal:
                                    dummyRow[column] = -1;
                                    break;
                                case TypeCode.Boolean:
                                    dummyRow[column] = false;
                                    break;
                                case TypeCode.DateTime:
                                    dummyRow[column] = new DateTime(1900, 1, 1);
                                    break;
                                case TypeCode.String:
                                    dummyRow[column] = "NoData";
                                    break;
                                case TypeCode.Empty:
                                    dummyRow[column] = string.Empty;
                                    break;
                                default:
                                    dummyRow[column] = string.Empty;
                                    break;
                            }
                        }
                    }
                    // Exactly one placeholder row is added.
                    table.Rows.Add(dummyRow);
                }
            }
            return dataSet;
        }
        #endregion

        #region Get Report Parameter Fields
        /// <summary>
        /// Appends one entry per report parameter, tagged with ReportName, to m_allparamList;
        /// repeated calls and names shared across reports add further entries.
        /// </summary>
        private void CollectReportParametersInfo(string ReportName, ReportParametersType reportparas)
        {
            for (int i = 0; i < reportparas.ReportParameter.Length; i++)
            {
                ParaNameDotNet tmpparam = default(ParaNameDotNet);

                tmpparam.strName = reportparas.ReportParameter[i].Name;
                tmpparam.strReportName = ReportName;

                m_allparamList.Add(tmpparam);
            }
        }
        /// <summary>
        /// Returns the live list, filled by OpenReport and AddSubReport and replaced by a new list
        /// in InitDynamicReport.
        /// </summary>
        public List<ParaNameDotNet> AllParameterFields
        {
            get { return m_allparamList; }
        }
        #endregion

        #region Init DynamicReport
        /// <summary>
        /// Application base directory without trailing separator, set by InitDynamicReport.
        /// </summary>
        private string m_CurrentPath = "";
        /// <summary>
        /// CurrentPath, then \Resource\, then CurrentLang, set by OpenReport; it locates the
        /// profile, subreport templates, the RDL dump and the temporary PDF.
        /// </summary>
        private string m_ResourcePath = "";
        /// <summary>
        /// Tables consulted by SubreportProcessingEventHandler before querying; neither
        /// InitDynamicReport nor RefineDynamicReport clears it.
        /// </summary>
        private Dictionary<string, DataTable> dictTmpDataTables = new Dictionary<string, DataTable>();

        /// <summary>
        /// Prepares a fresh report context: sets the working directory, configures logging, creates
        /// the LocalReport with its trust settings, and allocates the generator, stream and
        /// parameter containers. Output defaults to PDF and the report name to strReportName.
        /// </summary>
        private void InitDynamicReport(string strReportName)
        {
            System.Diagnostics.ProcessModule pm = System.Diagnostics.Process.GetCurrentProcess().MainModule;
            
            if (pm != null)
            {
                // Under Mono MainModule is the runtime (mono-sgen); the program's folder is the application base.
                this.CurrentPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            }
            else
            {
                // Fallback when the process reports no main module.
                this.CurrentPath = ".\\";
            }
            log.DebugFormat("Current Directory:{0}", CurrentPath);
            // Changes the current directory of the whole process, so relative paths such as the
            // log4net config file below resolve against the application folder.
            Directory.SetCurrentDirectory(CurrentPath);

            // The config file name is relative and is found only because of the directory change
            // above.
            XmlConfigurator.Configure(new FileInfo("CSharpReportViewer.dll.config"));

            m_rpvMainLocalReport = new LocalReport();

            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            // Assembly name of the trusted code module, versioned from this assembly's file
            // version major and minor parts; e.g. file version 3.5.x.y gives Version=3.5.
            string codemodule = string.Format("NormeDex.ResourceEx, Version={0}, Culture=neutral, PublicKeyToken=e0a9053f10099132",string.Format("{0}.{1}",versionInfo.FileMajorPart,versionInfo.FileMinorPart));

          log.DebugFormat("Trust code module:{0}", codemodule);

            // Host evidence is enumerated only to log each item and the total count.
            System.Security.Policy.Evidence evi = System.Reflection.Assembly.GetExecutingAssembly().Evidence;
            IEnumerator hostEnumerator = evi.GetHostEnumerator();
            int count = 0;
            while (hostEnumerator.MoveNext())
            {
                object host = hostEnumerator.Current;
                log.DebugFormat("Host Info:{0}", host);
                count++;
            }

            log.DebugFormat("Assembly location:{0},Host Info Count:{1}",assembly.Location, count);

            // Report expressions run in the current AppDomain with this assembly's evidence, the
            // module named above is trusted there, and rendered reports may load external images.
            m_rpvMainLocalReport.ExecuteReportInCurrentAppDomain(evi);
            m_rpvMainLocalReport.AddTrustedCodeModuleInCurrentAppDomain(codemodule);
            m_rpvMainLocalReport.EnableExternalImages = true;

            // New containers replace any from an earlier report, so parameters and generator state
            // never carry over.
            m_ms = new MemoryStream();

            m_gen = new RdlGenerator();

            m_paramList = new List<Microsoft.Reporting.WinForms.ReportParameter>();
            m_allparamList = new List<ParaNameDotNet>();

            m_parametersHashTable = new Hashtable();

            // Defaults that callers can change afterwards through the properties.
            OutputFormatType = "PDF";
            MainReportName = strReportName;
        }
        #endregion

        /// <summary>
        /// Fields start at their declared values here, so no clearing is needed before
        /// InitDynamicReport.
        /// </summary>
        public DynamicReport(string ReportName = "MainReport")
        {
            // 相当于构造函数，但需要实例化后显示调用
            // 引擎可对其进行缓存而仅须实例化一次
            InitDynamicReport(ReportName);            
        }
        

        #region OpenReport
        /// <summary>
        /// Loads the profile for CurrentLang and the main template at the path MainReport, renames
        /// the template's dataset to the profile's name for MainReportName, hands it to the
        /// generator, then records the main report's parameters. CurrentLang must be set before the
        /// call because ResourcePath is derived here. Any exception is logged and turns into false.
        /// </summary>
        public bool OpenReport(string MainReport)
        {
            log.DebugFormat("===> Enter  OpenReport() {0}", MainReport);

            bool bRet = false;

            XmlReader xr = null;

            try
            {
                // e.g. CurrentPath C:\App and language en_US give C:\App\Resource\en_US, without
                // trailing separator.
                ResourcePath = CurrentPath + "\\Resource\\" + CurrentLang;
                log.DebugFormat("Resource Directory:{0}", ResourcePath);

                m_xdoc = XDocument.Load(ResourcePath + @"\ReportTemplateProfile.xml");
                // The dataset name is looked up by MainReportName, not by the template path passed
                // in.
                MainReportDataSetName = GetReportDataSetName(MainReportName);

                XmlDocument xmlDoc = new XmlDocument();
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);

                xmlDoc.Load(MainReport);

                // Binds the template's default namespace to rpt; a template without xmlns throws
                // and the method returns false.
                string rootns = xmlDoc.DocumentElement.Attributes["xmlns"].Value;
                nsmgr.AddNamespace("rpt", rootns);

                xmlDoc.SelectSingleNode("/rpt:Report/rpt:DataSets/rpt:DataSet", nsmgr).Attributes["Name"].Value = MainReportDataSetName;

                XmlNodeList dataSetNames = xmlDoc.SelectNodes("/rpt:Report/rpt:ReportSections/rpt:ReportSection/rpt:Body/rpt:ReportItems/*/rpt:DataSetName", nsmgr);
                for (int i = 0; i < dataSetNames.Count; i++)
                {
                    dataSetNames[i].InnerText = MainReportDataSetName;
                }

                // The three special names pass their own numeric argument to LoadReport and keep
                // all page breaks.
                if (MainReportName == "MainReport")
                {
                    xr = new XmlNodeReader(xmlDoc);
                    m_gen.LoadReport(xr, 0);
                }
                else if (MainReportName == "AllCMReport")
                {
                    xr = new XmlNodeReader(xmlDoc);
                    m_gen.LoadReport(xr, 18);
                }
                else if (MainReportName == "AllCMReportForGlobal")
                {
                    xr = new XmlNodeReader(xmlDoc);
                    m_gen.LoadReport(xr, 16.1);
                }
                else
                {
                    // Remove Last PageBreak
                    XmlNode ddd = xmlDoc.SelectSingleNode("/rpt:Report/rpt:ReportSections/rpt:ReportSection/rpt:Body/rpt:ReportItems/rpt:Tablix/rpt:PageBreak", nsmgr);
                    if (ddd != null)
                    {
                        ddd.ParentNode.RemoveChild(ddd);
                    }
                    xr = new XmlNodeReader(xmlDoc);
                    m_gen.LoadReport(xr, 0);                    
                }

                // ParameterFields reads from m_gen, so this has to follow LoadReport.
                CollectReportParametersInfo(MainReportName, ParameterFields);
                bRet = true;
            }
            catch (Exception ex1)
            {
                log.Fatal(ex1.ToString());
                bRet = false;
            }
            finally
            {
                if (xr != null)
                {
                    xr.Close();
                }
            }

            return bRet;
        }
        #endregion

        #region Set Parameter fields
        /// <summary>
        /// Stores a parameter value for the main report or for another named report; for a key
        /// already stored, later values are ignored in the hashtables. The key "ResourcePath"
        /// always receives the current ResourcePath instead of value, so it is meaningful only
        /// after OpenReport.
        /// </summary>
        public void SetParameterValue(string key, string value, string ReportName = "MainReport")
        {
            if (key == "ResourcePath")
            {
                value = ResourcePath;
            }

            log.DebugFormat("===> Enter  SetParameterValue() {0},{1},{2}", key, value, ReportName);

            // Main parameters go both to the hashtable, where QueryDataFromDB and AddSubReport
            // read them, and to m_paramList, which becomes the LocalReport's parameter list.
            if (ReportName == "MainReport")
            {
                if (!m_parametersHashTable.ContainsKey(key))
                {
                    Microsoft.Reporting.WinForms.ReportParameter param;
                    param = new Microsoft.Reporting.WinForms.ReportParameter(key, value);
                    m_parametersHashTable.Add(key, value);
                    m_paramList.Add(param);
                }
            }
            else
            {
                // Other reports get a nested Hashtable stored under their name, created on first
                // use.
                if (!m_parametersHashTable.ContainsKey(ReportName))
                {
                    Hashtable ht1 = new Hashtable();
                    ht1.Add(key, value);
                    m_parametersHashTable.Add(ReportName, ht1);
                }
                else
                {
                    Hashtable ht2 = (Hashtable)m_parametersHashTable[ReportName];
                    if (!ht2.ContainsKey(key))
                    {
                        ht2.Add(key, value);
                    }
                }
                // The generator receives every call, including repeated keys the hashtable
                // ignored.
                m_gen.SetParameterField(key, value, ReportName);
            }

        }

        /// <summary>
        /// Seconds for each stored procedure call in QueryDataFromDB.
        /// </summary>
        public int CurrentSQLQueryTimeOutValue
        {
            get { return m_SQLQueryTimeOutValue; }
            set { m_SQLQueryTimeOutValue = value; }
        }

        /// <summary>
        /// Selects the Resource subfolder in OpenReport and the language used by
        /// LoadSubReportDefinition and CalculateMainReportIndexNumber; set it before OpenReport.
        /// </summary>
        public string CurrentLang
        {
            get { return m_lang; }
            set { m_lang = value; }
        }

        /// <summary>
        /// Filled by OpenReport from the profile; ReadRecords uses it for single-table reports.
        /// </summary>
        public string MainReportDataSetName
        {
            get { return m_mainreport_dataset_name; }
            set { m_mainreport_dataset_name = value; }
        }
        #endregion

        #region Get Parameter fields
        /// <summary>
        /// Main-report parameters as currently held by the generator; meaningful after OpenReport.
        /// </summary>
        public Rdl.ReportParametersType ParameterFields
        {
            get { return m_gen.GetReportParameters(); }
        }

        /// <summary>
        /// Returns 0 whatever has been loaded; the collected parameters are in AllParameterFields.
        /// </summary>
        public int GetParameterFieldCount()
        {
            return 0;
        }
        #endregion

        #region AddSubReport
        /// <summary>
        /// Loads and registers a subreport template, records its parameters, and asks the generator
        /// to place it in the main report. Each subreport parameter is bound to the top-level value
        /// with the same name, or null when none was set, not to values stored under the
        /// subreport's own nested table.
        /// </summary>
        public void AddSubReport(string strreportname, string strsubreport, int iGroupIndex, int iNewPage, string subreportpath, Boolean IsLastSubReport = false)
        {
            log.DebugFormat("===> Enter  AddSubReport() {0},{1},{2},{3}", strreportname, strsubreport, iGroupIndex, iNewPage, subreportpath);

            Rdl.ParametersType param = new Rdl.ParametersType();
            List<Rdl.ParameterType> pri = new List<Rdl.ParameterType>();

            // Registers the definition on m_rpvMainLocalReport through the ref argument and
            // returns its parameters.
            Rdl.ReportParametersType rpm = LoadSubReportDefinition(ref m_rpvMainLocalReport, strsubreport, subreportpath, IsLastSubReport);
            CollectReportParametersInfo(strsubreport, rpm);

            for (int i = 0; i < rpm.ReportParameter.Length; i++)
            {
                Rdl.ParameterType pr = new Rdl.ParameterType();
                pr.Name = rpm.ReportParameter[i].Name;
                // Top-level lookup: a Hashtable returns null for a missing key.
                pr.Items = new object[] { m_parametersHashTable[pr.Name] };
                pr.ItemsElementName = new Rdl.ItemsChoiceType10[] { Rdl.ItemsChoiceType10.Value };
                pri.Add(pr);
            }

            param.Parameter = pri.ToArray();

            // Names, group index, new-page flag, the parameter bindings and the output format go
            // straight to the generator.
            m_gen.CreateSubreport(strreportname, strsubreport, iGroupIndex, iNewPage, param, OutputFormatType);
        }
        #endregion
        #region CalculateMainReportIndexNumber
        /// <summary>
        /// Builds numbered index entries in the main report from parameters named ID_INDEX_n with a
        /// non-empty value, in the order they were set, then gives the generator an end position
        /// and, for most formats, a body height. Needs the parameters set, the generator loaded by
        /// OpenReport and the output format chosen.
        /// </summary>
        public void CalculateMainReportIndexNumber()
        {
            log.DebugFormat("===> Enter  CalculateMainReportIndexNumber() ");

            const double dRdlReportTitleEndTop = 8.80825;
            double dTmpReportEndTop = 0;

            int iIndex = 0;

            foreach (Microsoft.Reporting.WinForms.ReportParameter param in m_paramList)
            {
                // Empty ID_INDEX_ values are skipped and do not use up a number.
                if (param.Name.Contains("ID_INDEX_") && !(param.Values[0].Equals("")))
                {
                    iIndex++;
                    int iPos = param.Name.LastIndexOf("_");
                    // The text after the last underscore must be an integer, or Convert.ToInt32
                    // throws.
                    int iPos2 = Convert.ToInt32(param.Name.Substring(iPos + 1));

                    // Numbers entries consecutively: if ID_INDEX_3 is the first non-empty one, its
                    // expression is ="1." & Parameters!ID_INDEX_3.Value.
                    string strIndexValue = @"=""" + iIndex + @"."" & Parameters!ID_INDEX_" + iPos2 + @".Value";

                    m_gen.Lang = m_lang;
                    m_gen.CreateIndex(iPos2, strIndexValue);
                    // Each entry moves the end position 0.5 below 8.80825, e.g. three entries give
                    // 10.30825; with no entries it stays 0.
                    dTmpReportEndTop = dRdlReportTitleEndTop + iIndex * 0.5;
                }
            }

            //A4 paper height
            const double A4_HEIGHT = 29.7;

            // EXCEL gets only the end position; PDF and every unmatched format also get a 29.7cm
            // body height when the end lies above that.
            switch (OutputFormatType)
            {
                // Word adds one slot for a page-break rectangle, so three entries give 10.80825
                // and none gives 9.30825.
                case "WORD":
                    iIndex++;
                    m_gen.CreatePageBreakRectangle();

                    dTmpReportEndTop = dRdlReportTitleEndTop + iIndex * 0.5;
                    m_gen.EndTop = dTmpReportEndTop;

                    if (dTmpReportEndTop < A4_HEIGHT)
                    {
                        // cultureEN makes the text "29.7cm" regardless of machine culture.
                        m_gen.SetBodyHeight(A4_HEIGHT.ToString(cultureEN) + "cm");
                    }
                    break;
                case "EXCEL":
                    m_gen.EndTop = dTmpReportEndTop;
                    break;
                case "PDF":
                    m_gen.EndTop = dTmpReportEndTop;

                    if (dTmpReportEndTop < A4_HEIGHT)
                    {
                        m_gen.SetBodyHeight(A4_HEIGHT.ToString(cultureEN) + "cm");
                    }
                    break;
                default:
                    m_gen.EndTop = dTmpReportEndTop;

                    if (dTmpReportEndTop < A4_HEIGHT)
                    {
                        m_gen.SetBodyHeight(A4_HEIGHT.ToString(cultureEN) + "cm");
                    }
                    break;
            }
        }
        #endregion
        #region ExportReport
        /// <summary>
        /// Completes the main RDL, loads it into the LocalReport with the main parameters, renders
        /// it and writes the bytes to OutputDiskFileName. For the two composite names the fixed
        /// subreport lists are added here; for "MainReport" only the generator's LoadSubReports
        /// runs. Any exception yields false with an error code.
        /// </summary>
        public bool ExportReport()
        {
            log.DebugFormat("===> Enter ExportReport()");
            try
            {
                log.DebugFormat("===> ExportReport : MainReportName == {0}", MainReportName);
                if (MainReportName == "MainReport")
                {
                    m_gen.LoadSubReports();
                }
                else if (MainReportName == "AllCMReport")
                {
                    // Group indexes run 1 to 17 in list order; only the last entry passes true,
                    // removing its final PageBreak.
                    AddSubReport("subreport1", "VirusEntryPointAnalysis_10", 1, 1, ResourcePath + @"\Reports\VirusEntryPointAnalysis_10.rdlc", false);
                    AddSubReport("subreport2", "AllEntityInfectList", 2, 1, ResourcePath + @"\Reports\AllEntityInfectList.rdlc", false);
                    AddSubReport("subreport3", "EmailVirusInfectionSourceReport_10", 3, 1, ResourcePath + @"\Reports\EmailVirusInfectionSourceReport_10.rdlc", false);
                    AddSubReport("subreport4", "FileVirusInfectionSourceReport_10", 4, 1, ResourcePath + @"\Reports\FileVirusInfectionSourceReport_10.rdlc", false);
                    AddSubReport("subreport5", "DailyVirusCount", 5, 1, ResourcePath + @"\Reports\DailyVirusCount.rdlc", false);
                    AddSubReport("subreport6", "VirusNameVsInfections_10", 6, 1, ResourcePath + @"\Reports\VirusNameVsInfections_10.rdlc", false);
                    AddSubReport("subreport7", "Top10SecurityViolation", 7, 1, ResourcePath + @"\Reports\Top10SecurityViolation.rdlc", false);
                    AddSubReport("subreport8", "DeploymentRate", 8, 1, ResourcePath + @"\Reports\DeploymentRate.rdlc", false);
                    AddSubReport("subreport9", "VirusInfectionByTypeAndProductType", 9, 1, ResourcePath + @"\Reports\VirusInfectionByTypeAndProductType.rdlc", false);
                    AddSubReport("subreport10", "WebSecurityLogAnalysisTop10", 10, 1, ResourcePath + @"\Reports\WebSecurityLogAnalysisTop10.rdlc", false);
                    AddSubReport("subreport11", "OfficeScanReport", 11, 1, ResourcePath + @"\Reports\OfficeScanReport.rdlc", false);
                    AddSubReport("subreport12", "FilterEventsByFrequency", 12, 1, ResourcePath + @"\Reports\FilterEventsByFrequency.rdlc", false);
                    AddSubReport("subreport13", "FilterEventsByPolicy", 13, 1, ResourcePath + @"\Reports\FilterEventsByPolicy.rdlc", false);
                    AddSubReport("subreport14", "SpamSumForRecipients", 14, 1, ResourcePath + @"\Reports\SpamSumForRecipients.rdlc", false);
                    AddSubReport("subreport15", "SpamSumForDomains", 15, 1, ResourcePath + @"\Reports\SpamSumForDomains.rdlc", false); 
                    AddSubReport("subreport16", "OfficeScanDeploymentStatus", 16, 1, ResourcePath + @"\Reports\OfficeScanDeploymentStatus.rdlc", false);
                    AddSubReport("subreport17", "OfficeScanDeploymentNonCurrent", 17, 1, ResourcePath + @"\Reports\OfficeScanDeploymentNonCurrent.rdlc", true);

                    m_gen.LoadSubReports();
                }
                else if (MainReportName == "AllCMReportForGlobal")
                {
                    // The same list without DeploymentRate and the two deployment status reports,
                    // 14 entries, with the last again flagged as last.
                    AddSubReport("subreport1", "VirusEntryPointAnalysis_10", 1, 1, ResourcePath + @"\Reports\VirusEntryPointAnalysis_10.rdlc", false);
                    AddSubReport("subreport2", "AllEntityInfectList", 2, 1, ResourcePath + @"\Reports\AllEntityInfectList.rdlc", false);
                    AddSubReport("subreport3", "EmailVirusInfectionSourceReport_10", 3, 1, ResourcePath + @"\Reports\EmailVirusInfectionSourceReport_10.rdlc", false);
                    AddSubReport("subreport4", "FileVirusInfectionSourceReport_10", 4, 1, ResourcePath + @"\Reports\FileVirusInfectionSourceReport_10.rdlc", false);
                    AddSubReport("subreport5", "DailyVirusCount", 5, 1, ResourcePath + @"\Reports\DailyVirusCount.rdlc", false);
                    AddSubReport("subreport6", "VirusNameVsInfections_10", 6, 1, ResourcePath + @"\Reports\VirusNameVsInfections_10.rdlc", false);
                    AddSubReport("subreport7", "Top10SecurityViolation", 7, 1, ResourcePath + @"\Reports\Top10SecurityViolation.rdlc", false);
                    AddSubReport("subreport8", "VirusInfectionByTypeAndProductType", 8, 1, ResourcePath + @"\Reports\VirusInfectionByTypeAndProductType.rdlc", false);
                    AddSubReport("subreport9", "WebSecurityLogAnalysisTop10", 9, 1, ResourcePath + @"\Reports\WebSecurityLogAnalysisTop10.rdlc", false);
                    AddSubReport("subreport10", "OfficeScanReport", 10, 1, ResourcePath + @"\Reports\OfficeScanReport.rdlc", false);
                    AddSubReport("subreport11", "FilterEventsByFrequency", 11, 1, ResourcePath + @"\Reports\FilterEventsByFrequency.rdlc", false);
                    AddSubReport("subreport12", "FilterEventsByPolicy", 12, 1, ResourcePath + @"\Reports\FilterEventsByPolicy.rdlc", false);
                    AddSubReport("subreport13", "SpamSumForRecipients", 13, 1, ResourcePath + @"\Reports\SpamSumForRecipients.rdlc", false);
                    AddSubReport("subreport14", "SpamSumForDomains", 14, 1, ResourcePath + @"\Reports\SpamSumForDomains.rdlc", true);

                    m_gen.LoadSubReports();
                }

                // Serializes the generator's RDL and rewinds it for the debug dump and
                // LoadReportDefinition.
                m_gen.WriteXml(m_ms);

                m_ms.Position = 0;

                DumpRdl(m_ms);

                log.Debug("Dynamic.ExportReport() ===> Go to LoadReportDefinition()");
                m_rpvMainLocalReport.LoadReportDefinition(m_ms);
                // The stream is disposed after loading, so a second export on the same setup
                // cannot reuse it.
                m_ms.Dispose();

                log.Debug("Dynamic.ExportReport() ===> Go to SetParameters()");
                // Only main-report parameters; subreport parameters were bound through the
                // generator in AddSubReport.
                m_rpvMainLocalReport.SetParameters(m_paramList);

                Warning[] warnings;
                String[] streamids;
                String mimeType;
                String encoding;
                String fileNameExtension;
                
                byte[] output = new byte[1];

                // "PDF" and "EXCEL" are matched exactly, EXCEL rendering as EXCELOPENXML; any
                // other value, "WORD" included, renders WORDOPENXML.
                if (OutputFormatType == "PDF")
                {
                    output = m_rpvMainLocalReport.Render("PDF", null, out mimeType, out encoding, out fileNameExtension, out streamids, out warnings);

                    // FileMode.Create overwrites an existing file at the target path.
                    using (FileStream fs = new FileStream(m_OutputDiskFileName, FileMode.Create))
                    {
                        fs.Write(output, 0, output.Length);
                    }

                    var tmpxmlwrapper = new SystemConfigurationXmlWrapper(true);

                    if (tmpxmlwrapper != null)
                    {
                        // ABCpdf refinement runs only when the system configuration value
                        // m_IsABCpdfEnable equals "true" in any letter case; it rewrites the file
                        // just written.
                        if (tmpxmlwrapper.GetValueByParameterName("m_IsABCpdfEnable").ToLower() == "true")
                        {
                            RefinePDFFile(m_OutputDiskFileName);
                        }
                    }
                }
                else if(OutputFormatType == "EXCEL")
                {
                    output = m_rpvMainLocalReport.Render("EXCELOPENXML", null, out mimeType, out encoding, out fileNameExtension, out streamids, out warnings);
                    using (FileStream fs = new FileStream(m_OutputDiskFileName, FileMode.Create))
                    {
                        fs.Write(output, 0, output.Length);
                    }
                }
                else
                {
                    output = m_rpvMainLocalReport.Render("WORDOPENXML", null, out mimeType, out encoding, out fileNameExtension, out streamids, out warnings);
                    using (FileStream fs = new FileStream(m_OutputDiskFileName, FileMode.Create))
                    {
                        fs.Write(output, 0, output.Length);
                    }
                }

            }
            catch (OutOfMemoryException excp)
            {
                log.Info("Failed to export file");
                log.Fatal(excp.ToString());
                // Out-of-memory failures get their own code.
                SetLastErrorCode((int)ExportReportErrorCode.VIEWER_EXPORT_FAIL_OUTOFMEMORY);
                return false;
            }
            catch (Exception excp)
            {
                log.Info("Failed to export file");
                log.Fatal(excp.ToString());
                // Any other exception maps to the general export failure; if it came from
                // QueryDataFromDB, the more specific code set there is replaced.
                SetLastErrorCode((int)ExportReportErrorCode.VIEWER_EXPORT_FAIL);
                return false;
            }

            log.Info("Export file successfully");
            return true;

        }
        #endregion

        #region MainReport / SubReport Name

        /// <summary>
        /// Set by InitDynamicReport; OpenReport builds ResourcePath from it.
        /// </summary>
        public string CurrentPath
        {
            get { return m_CurrentPath; }
            set { m_CurrentPath = value; }
        }

        public string ResourcePath
        {
            get { return m_ResourcePath; }
            set { m_ResourcePath = value; }
        }

        /// <summary>
        /// Compared with "MainReport", "AllCMReport" and "AllCMReportForGlobal" in OpenReport,
        /// ReadRecords, QueryDataFromDB and ExportReport.
        /// </summary>
        public string MainReportName
        {
            get { return m_ReportName; }
            set { m_ReportName = value; }
        }

        protected void SetLastErrorCode(int value)
        {
            m_iErrorCode = value;
        }

        /// <summary>
        /// Reading the code does not clear it.
        /// </summary>
        public int GetLastErrorCode()
        {
            int iRet;

            iRet = m_iErrorCode;

            log.InfoFormat("Last Error Code:{0}", iRet);

            return iRet;
        }
        #endregion

        #region Output Format Type
        public string OutputFormatType
        {
            get { return m_OutputFormatType; }
            set
            {
                m_OutputFormatType = value;

                log.DebugFormat("===> Enter OutputFormatType() set {0}", m_OutputFormatType);
            }
        }

        /// <summary>
        /// Must be set before ExportReport; an empty path makes the FileStream constructor throw
        /// and the export return false.
        /// </summary>
        public string OutputDiskFileName
        {
            get { return m_OutputDiskFileName; }
            set
            {
                m_OutputDiskFileName = value;

                log.DebugFormat("===> Enter OutputDiskFileName() set {0}", m_OutputDiskFileName);
            }
        }
        #endregion

        #region ReadRecords
        /// <summary>
        /// Attaches the main data source to the LocalReport and, for the three special names,
        /// subscribes the matching SubreportProcessing handler. Those names bind the first table of
        /// a dsDummy dataset as "dsDummy_dtDummy"; any other name runs its own query with
        /// ReportName and binds the first table under MainReportDataSetName. Each call adds another
        /// data source and another handler subscription, and query exceptions are not caught here.
        /// </summary>
        public bool ReadRecords(string ReportName)
        {
            log.DebugFormat("===> Enter ReadRecords() {0}", ReportName);

            DataSet dataSet;
            Microsoft.Reporting.WinForms.ReportDataSource reportDataSource = new Microsoft.Reporting.WinForms.ReportDataSource();

            if (MainReportName == "MainReport")
            {
                dataSet = new dsDummy();

                reportDataSource.Name = "dsDummy_dtDummy";
                reportDataSource.Value = dataSet.Tables[0];
                // Subreports of "MainReport" are filled one at a time, matched by report path.
                m_rpvMainLocalReport.SubreportProcessing += new Microsoft.Reporting.WinForms.SubreportProcessingEventHandler(SubreportProcessingEventHandler);
            }
            else if (MainReportName == "AllCMReport")
            {
                dataSet = new dsDummy();

                reportDataSource.Name = "dsDummy_dtDummy";
                reportDataSource.Value = dataSet.Tables[0];
                // This handler adds all 17 subreport data sources on each call.
                m_rpvMainLocalReport.SubreportProcessing += new Microsoft.Reporting.WinForms.SubreportProcessingEventHandler(AllCMReportSubreportProcessingEventHandler);
            }
            else if (MainReportName == "AllCMReportForGlobal")
            {
                dataSet = new dsDummy();

                reportDataSource.Name = "dsDummy_dtDummy";
                reportDataSource.Value = dataSet.Tables[0];
                m_rpvMainLocalReport.SubreportProcessing += new Microsoft.Reporting.WinForms.SubreportProcessingEventHandler(AllCMReportForGlobalSubreportProcessingEventHandler);
            }
            else
            {
                // The query result gets no placeholder row here, since the name is not one of the
                // special three.
                dataSet = QueryDataFromDB(ReportName);

                reportDataSource.Name = MainReportDataSetName;
                reportDataSource.Value = dataSet.Tables[0];
            }

            // Needs m_rpvMainLocalReport from InitDynamicReport; called before ExportReport
            // renders.
            m_rpvMainLocalReport.DataSources.Add(reportDataSource);
            return true;
        }
        #endregion

        #region Set DB Status and Password
        /// <summary>
        /// Builds the SQL Server connection string from an ODBC DSN entry in the registry: the
        /// registry's Server value becomes the data source, while catalog, user and password come
        /// from the arguments and the registry Database value is only logged. When the DSN has a
        /// Trusted_Connection value it is appended. The password is kept out of the log.
        /// </summary>
        public void SetDatabaseName(string DSN, string DataBase, string Account, string Password)
        {
            log.DebugFormat("===> Enter SetDatabaseName() {0},{1},{2},{3}", DSN, DataBase, Account, "");
            string server = RegistryWOW6432.GetRegKey64(RegHive.HKEY_LOCAL_MACHINE, @"SOFTWARE\ODBC\ODBC.INI\" + DSN, "Server");
            string database =RegistryWOW6432.GetRegKey64(RegHive.HKEY_LOCAL_MACHINE, @"SOFTWARE\ODBC\ODBC.INI\" + DSN, "Database");
            string windowsldap =RegistryWOW6432.GetRegKey64(RegHive.HKEY_LOCAL_MACHINE, @"SOFTWARE\ODBC\ODBC.INI\" + DSN, "Trusted_Connection");
            log.DebugFormat("Server={0},Database={1},Trusted_Connection={2}", server, database, windowsldap);
            // An empty Trusted_Connection value selects the plain form, e.g. "Data
            // Source=srv;Initial Catalog=db;User ID=u;Password=p".
            if (windowsldap == "")
            {
                m_connectString = @"Data Source=" + server + ";Initial Catalog=" + DataBase + ";User ID=" + Account + ";Password=" + Password;

            }
            else
            {
                // Otherwise the registry value is appended as Trusted_Connection after the
                // credentials.
                m_connectString = @"Data Source=" + server + ";Initial Catalog=" + DataBase + ";User ID=" + Account + ";Password=" + Password + ";Trusted_Connection=" + windowsldap;
            }
        }
        #endregion
    }
}
