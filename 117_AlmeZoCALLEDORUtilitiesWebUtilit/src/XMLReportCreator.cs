/*
 * Builds an XML report file for one report instance. The constructor records the instance, issuer
 * and connection, and loads the instance's template ID and name lists. CreateReport then opens a
 * UTF-16 writer on the report path and writes the header block through WriteReportInfo. For each
 * template, in list order, it runs the data collector and writes one Template element; its Content
 * children come from WriteContentToFile, WriteDyanamicTableResult or a saved per-unit result file.
 * The first CnCDetection_TOP10CncServer unit met also fills ExportDDIDetailInfo for callers to
 * read afterwards. ChartColorTab separately loads category, status and color mappings from
 * ChartColors.xml and answers lookups by category index.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.XmlUtility;
using static AlmeZo.CALLEDOR.Utilities.WebUtilities.ACLProvider;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>
    /// Works on state inherited from TextReportCreator: the instance, the template lists, the
    /// collector, the result folder and localized strings such as m_StrNoData, m_StrTotal and
    /// m_StrGrandTotal. Each object is tied to the ReportInstance passed to its constructor.
    /// </summary>
    public class XMLReportCreator : TextReportCreator
    {
        /// <summary>
        /// Stays null until CreateReport meets a unit whose ViewID is CnCDetection_TOP10CncServer.
        /// After that it is never replaced, so only the first such unit's TopN and the instance's
        /// dates are kept.
        /// </summary>
        private ExportDDIDetailInfo m_exportDDIDetailInfo;

        private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof(XMLReportCreator));

        public ExportDDIDetailInfo ExportDDIDetailInfo
        {
            get { return m_exportDDIDetailInfo; }
        }

        /// <summary>
        /// Order matters here. Logging is configured before the first Info call so that call
        /// follows the configured appenders, and m_iConnStr must be set before InstanceWrapper is
        /// built from it. GetTemplateInfoByInstanceID fills m_TempIDList and m_TempNameList through
        /// out parameters; CreateReport walks the ID list and WriteReportInfo walks the name list,
        /// so both depend on this call.
        /// </summary>
        public XMLReportCreator(ReportInstance instance, String issuerguid, IConnectionString connStr)
        {
            InitLog4net();
            // instance is dereferenced here first, so a null instance throws
            // NullReferenceException before any member is set.
            m_logger.Info(string.Format("[InstanceID = {0}] Start XMLReportCreator constructor", instance.ID));
            // set basic members
            this.m_Instance = instance;

            this.m_InstID = instance.ID;
            this.m_issuerGuid = issuerguid;
            GetStortedFolder();

            this.m_iConnStr = connStr;

            InstanceWrapper wrap = new InstanceWrapper(m_iConnStr);
            // The two lists are expected to line up: CreateReport emits templates in ID-list order
            // while the header's TemplateList is written in name-list order.
            wrap.GetTemplateInfoByInstanceID(this.m_InstID, out this.m_TempIDList, out this.m_TempNameList);

        }

        /// <summary>
        /// Reapplies the log4net XML configuration from the file that
        /// ReportUtility.GetLoggerLocation points to. This runs on every construction, so each new
        /// creator reloads the settings.
        /// </summary>
        protected void InitLog4net()
        {
            log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(ReportUtility.GetLoggerLocation()));
        }
        /// <summary>
        /// Create report
        /// <returns>
        /// False means this method encounter some errors.
        /// True means the method ends successfully.
        /// </returns>
        /// </summary>
        public bool CreateReport()
        {
            // The output path comes from GetReportName. The same path is passed to XmlTextWriter
            // below, which creates or overwrites the file.
            String outputfile = GetReportName();
            m_logger.Info(string.Format("[InstanceID = {0}] Start  CreateReport() ", this.m_InstID));
            m_logger.Info(string.Format("[Output report Nme = {0}] ", outputfile));

            // The result folder must exist before the collector runs. ReportContentFactory reads
            // from it, and the grid-table path below opens saved result files inside it.
            if (!System.IO.Directory.Exists(m_strResultExDir))
            {
                // mkdir stroageResult Foler
                System.IO.Directory.CreateDirectory(m_strResultExDir);
            }

            m_logger.Debug(string.Format("[InstanceID = {0}] Init ReportDataCollector ", this.m_InstID));

            // Init DataCollection
            this.m_Collector = new ReportDataCollector(this.m_iConnStr, this.m_Instance, m_issuerGuid, m_codePage);
            // The query engine has to be initialized before Execute is called per template in the
            // loop below.
            this.m_Collector.IntiQueryEngine(this.m_uimeta, this.m_xsdpath, this.m_log4netconfigpath);

            if (!System.IO.File.Exists(outputfile))
                System.IO.File.Delete(outputfile);

            // begin create xml report.

            System.Xml.XmlTextWriter xWriter;

            // Encoding.Unicode makes the writer emit UTF-16 little-endian with a byte order mark.
            xWriter = new System.Xml.XmlTextWriter(outputfile, System.Text.Encoding.Unicode);
            try
            {
                // Passing true writes standalone="yes" in the XML declaration.
                xWriter.WriteStartDocument(true);
                xWriter.WriteStartElement("CALLEDORReport");

                //ReportName , DataPeriod, CreatedTime,  Issuer, GeneratedBy,  Note, Show TemplateList
                WriteReportInfo(ref xWriter);

                // ReportContent stays open for the whole template loop and is closed after it,
                // just before the root element.
                xWriter.WriteStartElement("ReportContent");
                TemplateWrapper twrapper = new TemplateWrapper(this.m_iConnStr);
                // templateIndex advances in step with the foreach, so m_TempIDList[templateIndex]
                // used for the result file path always equals the current TemplateID. The early
                // return in the inner catch leaves it unincremented, but the loop ends there
                // anyway.
                int templateIndex = 0;
                foreach (string TemplateID in this.m_TempIDList)
                {
                    //execute every template and store in StorageResult folder

                    m_logger.Debug(string.Format("[InstanceID = {0}] Call ReportDataCollector.Execute() to execute template content. TemplateID={1} ", this.m_InstID, TemplateID));
                    // Execute sits outside the inner try. Its failures skip the inner handler and
                    // reach the outer catch, which also returns false.
                    this.m_Collector.Execute(TemplateID);
                    try
                    {
                        ReportContentFactory ResultContents = new ReportContentFactory(this.m_iConnStr, TemplateID, m_strResultExDir);
                        int unitCount = ResultContents.TotalUnitCount;
                        // The unit loop is bounded by templateInfo.UnitCount from this metadata.
                        // Priorities are one-based strings: for i = 0 the unit is fetched with
                        // UnitAt("1").
                        Template templateInfo = twrapper.GetTemplate(TemplateID);

                        //Write the contents of the template into the result file
                        xWriter.WriteStartElement("Template");
                        xWriter.WriteAttributeString("Name", templateInfo.Title);

                        for (int i = 0; i < templateInfo.UnitCount; i++)
                        {
                            int priority = i + 1;
                            ContentUnit unit = ResultContents.UnitAt(priority.ToString());
                            m_logger.InfoFormat("[InstanceID={0}] Template ID={1},   Unit Priority ={2}, Type ={3}", this.m_InstID, TemplateID, priority.ToString(), unit.MyType.ToString());
                            // If UnitAt returns null, reading MyType throws. The inner catch then
                            // logs the error, closes the writer and returns false.
                            if (unit.MyType != ContentType.GridTable)
                            {
                                //not result Gridview
                                m_logger.DebugFormat("[InstanceID={0}] Call ReportContentFactory.GetContentData()", this.m_InstID);
                                ContentData data = ResultContents.GetContentData(priority.ToString());
                                // Non-grid units get their data object from the factory and are
                                // written by WriteContentToFile; grid tables take the branch below
                                // instead.
                                WriteContentToFile(priority, ref unit, ref data, ref xWriter);
                            }
                            else
                            {
                                // this's result and result is grid table. 
                                // no return data, must append result xml into report result.
                                m_logger.DebugFormat("[InstanceID={0}] GridTable, Append XML", this.m_InstID);

                                xWriter.WriteStartElement("Content");
                                xWriter.WriteAttributeString("Priority", priority.ToString());
                                xWriter.WriteStartElement("Title");
                                xWriter.WriteString(unit.Title);
                                xWriter.WriteEndElement();

                                // The file name uses the zero-based loop index, not the priority.
                                // For template T and the unit with priority 3 (i = 2), the path is
                                // m_strResultExDir + T + "_doc_2.xml". The folder string is
                                // concatenated directly, so it must end with a path separator.
                                string resultXmlPath = this.m_strResultExDir + this.m_TempIDList[templateIndex] + "_doc_" + i.ToString() + ".xml";

                                if (System.IO.File.Exists(resultXmlPath))
                                {
                                    xWriter.WriteStartElement("Result");
                                    System.IO.FileStream fs = new System.IO.FileStream(resultXmlPath, System.IO.FileMode.Open);
                                    System.Xml.XPath.XPathDocument xpDocResult = new XPathDocument(fs);
                                    System.Xml.XPath.XPathNavigator xp = xpDocResult.CreateNavigator();
                                    // Only the first VIEW under the QueryResults root is copied. A
                                    // missing VIEW and a VIEW with no children both produce
                                    // m_StrNoData, so Result always gets either the copied node or
                                    // that text.
                                    xp = xp.SelectSingleNode("QueryResults/VIEW");
                                    if (xp != null)
                                    {
                                        if (xp.HasChildren == true)
                                        {
                                            // WriteNode with true copies the VIEW element itself
                                            // with its whole subtree, including default
                                            // attributes, into the report.
                                            xWriter.WriteNode(xp, true);
                                        }
                                        else
                                        {
                                            xWriter.WriteString(this.m_StrNoData);
                                        }
                                    }
                                    else
                                    {
                                        xWriter.WriteString(this.m_StrNoData);
                                    }
                                    xWriter.WriteEndElement();
                                    fs.Close();
                                }
                                else
                                {
                                    // When the collector left no result file for this unit, an
                                    // explicit Result with the no-data text keeps the output shape
                                    // the same as in the other branches.
                                    xWriter.WriteStartElement("Result");
                                    xWriter.WriteString(this.m_StrNoData);
                                    xWriter.WriteEndElement();
                                }
                                // Closes the Content element opened for this grid-table unit.
                                xWriter.WriteEndElement();
                            }

                            // This check runs for every unit type. The null test below makes only
                            // the first matching unit across all templates count.
                            if (unit.ViewID == "CnCDetection_TOP10CncServer")
                            {
                                if (m_exportDDIDetailInfo == null)
                                {
                                    m_logger.DebugFormat("ViewID={0}, Date From : {1}, Date To :{2}, TopN : {3}"
                                        , unit.ViewID
                                        , m_Instance.DateFrom.ToString()
                                        , m_Instance.DateTo.ToString()
                                        , unit.GetProperties(FieldType.Category).TopN
                                        );
                                    // The dates are formatted with a fixed
                                    // year-month-dayThour:minute:second pattern and an en-US
                                    // culture, so separators and digits do not depend on the
                                    // thread's culture. TopN is read from the unit's Category
                                    // properties.
                                    m_exportDDIDetailInfo = new ExportDDIDetailInfo(unit.ViewID, this.m_InstID,
                                        this.m_Instance.ReportID, m_issuerGuid,
                                        this.m_Instance.DateFrom.ToString("yyyy-MM-ddTHH:mm:ss", new System.Globalization.CultureInfo("en-US", true)),
                                        this.m_Instance.DateTo.ToString("yyyy-MM-ddTHH:mm:ss", new System.Globalization.CultureInfo("en-US", true)
                                        ), unit.GetProperties(FieldType.Category).TopN);
                                }
                            }
                        }
                        // Closes the Template element. It is reached only after every unit was
                        // written without an exception.
                        xWriter.WriteEndElement();
                    }
                    catch (System.Exception excp)
                    {
                        // Errors are logged at Debug level only. Returning here stops processing
                        // any remaining templates.
                        m_logger.Debug(string.Format("[InstanceID = {0}] Error occurs when warting template result", this.m_InstID), excp);
                        xWriter.Close();
                        return false;
                    }
                    templateIndex++;
                }
                xWriter.WriteEndElement(); //</ReportContent>
                xWriter.WriteEndElement(); // </CALLEDORReport>
            }
            catch (System.Exception excp)
            {
                // Catches failures from Execute, from the header and from opening elements. The
                // finally block still closes the writer before false is returned.
                m_logger.Debug(string.Format("[InstanceID = {0}] Error occurs when warting template result", this.m_InstID), excp);
                return false;
            }
            finally
            {
                xWriter.Close();
            }

            return true;
        }

        /// <summary>
        /// Writes one Content element, holding Title plus Message or Result, into the currently
        /// open Template element. data is cast according to unit.MyType, so a ContentData of
        /// another runtime type throws InvalidCastException, which CreateReport's inner catch turns
        /// into a false result. Types not listed reach default and write nothing at all for that
        /// priority.
        /// </summary>
        private void WriteContentToFile(int priority, ref ContentUnit unit, ref ContentData data, ref XmlTextWriter xWriter)
        {
            switch (unit.MyType)
            {
                default:
                    break;
                // Static text needs no data object; the unit's own Title and Message are written
                // as text.
                case ContentType.StaticText:
                    {
                        xWriter.WriteStartElement("Content");
                        xWriter.WriteAttributeString("Priority", priority.ToString());
                        xWriter.WriteStartElement("Title");
                        xWriter.WriteString(unit.Title);
                        xWriter.WriteEndElement();
                        xWriter.WriteStartElement("Message");
                        xWriter.WriteString(unit.Message);
                        xWriter.WriteEndElement();
                        xWriter.WriteEndElement();
                        break;
                    }
                // The three chart kinds share one layout: one Series element per series name, each
                // holding one Category element per value.
                case ContentType.BarChart:
                case ContentType.PieChart:
                case ContentType.LineChart:
                    {
                        xWriter.WriteStartElement("Content");
                        xWriter.WriteAttributeString("Priority", priority.ToString());
                        xWriter.WriteStartElement("Title");
                        xWriter.WriteString(unit.Title);
                        xWriter.WriteEndElement();

                        ChartData Rdata = (ChartData)data;
                        // The no-data branch closes both Result and Content itself, matching the
                        // two closing calls at the end of the data branch.
                        if (!Rdata.HasData)
                        {
                            xWriter.WriteStartElement("Result");
                            xWriter.WriteString(this.m_StrNoData);
                            xWriter.WriteEndElement();
                            xWriter.WriteEndElement();
                        }
                        else
                        {

                            xWriter.WriteStartElement("Result");
                            foreach (string series in Rdata.SeriesNames)
                            {
                                xWriter.WriteStartElement("Series");
                                xWriter.WriteAttributeString("DisplayName", series);

                                // values[j] is paired with CategoryLabel[j], so CategoryLabel
                                // needs at least as many entries as each series has values.
                                // Otherwise the index throws inside CreateReport's try.
                                double[] values = Rdata.GetValue(series);

                                for (int j = 0; j < values.Length; j++)
                                {
                                    xWriter.WriteStartElement("Category");
                                    xWriter.WriteAttributeString("DisplayName", Rdata.CategoryLabel[j]);
                                    // Example: series critical with values {4, 7} and labels {Mon,
                                    // Tue} gives Category Mon = 4 and Category Tue = 7.
                                    // double.ToString uses the current culture, so decimals may
                                    // appear as 1,5 in some cultures.
                                    xWriter.WriteString(values[j].ToString());
                                    xWriter.WriteEndElement();
                                }
                                xWriter.WriteEndElement();
                            }
                            xWriter.WriteEndElement();
                            xWriter.WriteEndElement();
                        }
                        break;
                    }
                // Opens Content, Title and Result, then fills Result either with the no-data text
                // or with the layout from WriteDyanamicTableResult.
                case ContentType.GridTable:
                    {
                        xWriter.WriteStartElement("Content");
                        xWriter.WriteAttributeString("Priority", priority.ToString());
                        xWriter.WriteStartElement("Title");
                        xWriter.WriteString(unit.Title);
                        xWriter.WriteEndElement();

                        xWriter.WriteStartElement("Result");
                        TableData Rdata = (TableData)data;
                        if (!Rdata.HasData)
                        {
                            xWriter.WriteString(this.m_StrNoData);

                        }
                        else
                        {
                            WriteDyanamicTableResult(ref Rdata, ref xWriter);
                        }
                        xWriter.WriteEndElement();


                        xWriter.WriteEndElement();
                        break;
                    }
            }
        }

        /// <summary>
        /// Lays out a TableData as RowGroup, RowSubGroup and Column elements with row, group and
        /// grand totals. The layout is chosen by how many series fields (columns) and category
        /// fields (row levels) the table has. Cell values are fetched by keys that join category
        /// names and the column name with m_StrSplitLetter, using m_StrEmptyWord where a level is
        /// absent, so keys must match how TableData stored them. Any combination other than the six
        /// handled writes nothing, leaving the caller's Result element empty.
        /// </summary>
        private void WriteDyanamicTableResult(ref TableData source, ref XmlTextWriter xWriter)
        {
            if (source.NumOfSeriesFields == 0 && source.NumOfCategoryFields == 0)
            {
                //*    Sample : There is only total severity count
                //
                // | Total |
                // | 100   |
                ///////////////////////////
                xWriter.WriteStartElement("RowGroup");
                xWriter.WriteAttributeString("DisplayName", m_StrTotal);
                xWriter.WriteStartElement("Column");
                xWriter.WriteAttributeString("DisplayName", m_StrTotal);
                // With no series and no categories the single value is stored under an empty-word
                // key on both sides of the separator.
                xWriter.WriteString((source.GetValue(m_StrEmptyWord + m_StrSplitLetter + m_StrEmptyWord)).ToString());
                xWriter.WriteEndElement();
                xWriter.WriteEndElement();
            }
            else if (source.NumOfSeriesFields == 1 && source.NumOfCategoryFields == 0)
            {
                //*    Sample : There is only total severity count
                //
                // | critical                | major                 | medium                 | low                  | 
                // | att_svr_host_critical   | att_svr_host_major    | att_svr_host_medium    | att_svr_host_low
                //
                ///////////////////////////
                Double sum = 0;
                xWriter.WriteStartElement("RowGroup");
                // Example: columns critical = 3 and major = 5 give two Column elements and then a
                // GrandTotal column holding 8. The RowGroup here has no DisplayName.
                for (int i = 0; i < source.TableColumnCount; i++)
                {
                    string key = m_StrEmptyWord + m_StrSplitLetter + source.TableColunmNames[i];
                    Double element = source.GetValue(key);
                    xWriter.WriteStartElement("Column");
                    xWriter.WriteAttributeString("DisplayName", source.TableColunmNames[i]);
                    xWriter.WriteString(element.ToString());
                    xWriter.WriteEndElement();
                    sum = sum + element;
                }
                xWriter.WriteStartElement("Column");
                xWriter.WriteAttributeString("DisplayName", m_StrGrandTotal);
                xWriter.WriteString(sum.ToString());
                xWriter.WriteEndElement();
                xWriter.WriteEndElement();

            }
            else if (source.NumOfSeriesFields == 0 && source.NumOfCategoryFields == 1)
            {
                //*    Sample : There is only total severity count
                //
                // |                         | Total                  | 
                // | att_svr_os_windows_house| 100                    |
                // | att_svr_os_windows_35687| 100                    |
                // | att_svr_os_linux_house  | 100                    |
                ///////////////////////////
                Double sum = 0;
                String[] firstCategoryList = source.FirstCategoryNameList;
                // Each category gets its own unnamed RowGroup, and its label goes on the Column
                // instead. Example: A = 2 and B = 5 give rows A:2 and B:5, then a GrandTotal row
                // holding 7.
                for (int j = 0; j < source.FirstCategoryCount; j++)
                {
                    String key = firstCategoryList[j] + m_StrSplitLetter + m_StrEmptyWord;
                    Double element = source.GetValue(key);
                    xWriter.WriteStartElement("RowGroup");
                    xWriter.WriteStartElement("Column");
                    xWriter.WriteAttributeString("DisplayName", firstCategoryList[j]);
                    xWriter.WriteString(element.ToString());
                    xWriter.WriteEndElement();
                    xWriter.WriteEndElement();
                    sum = sum + element;
                }

                xWriter.WriteStartElement("RowGroup");
                xWriter.WriteStartElement("Column");
                xWriter.WriteAttributeString("DisplayName", m_StrGrandTotal);
                xWriter.WriteString(sum.ToString());
                xWriter.WriteEndElement();
                xWriter.WriteEndElement();
            }
            else if (source.NumOfSeriesFields == 1 && source.NumOfCategoryFields == 1)
            {
                Double totalSum = 0;
                // Despite its name, rowTotalArray accumulates column totals across all rows, one
                // slot per table column. Example: rows X {1, 2} and Y {3, 4} give row totals 3 and
                // 7, footer columns 4 and 6, and a grand total of 10.
                double[] rowTotalArray = new double[source.TableColumnCount];
                String[] firstCategoryList = source.FirstCategoryNameList;
                for (int i = 0; i < source.FirstCategoryCount; i++)
                {
                    xWriter.WriteStartElement("RowGroup");
                    xWriter.WriteAttributeString("DisplayName", firstCategoryList[i]);
                    Double rowTotalSum = 0;
                    for (int j = 0; j < source.TableColumnCount; j++)
                    {
                        String key = firstCategoryList[i] + m_StrSplitLetter + source.TableColunmNames[j];
                        Double element = source.GetValue(key);
                        xWriter.WriteStartElement("Column");
                        xWriter.WriteAttributeString("DisplayName", source.TableColunmNames[j]);
                        xWriter.WriteString(element.ToString());
                        xWriter.WriteEndElement();
                        //sum
                        rowTotalSum = rowTotalSum + element;
                        //col array
                        rowTotalArray[j] = rowTotalArray[j] + element;
                    }
                    xWriter.WriteStartElement("Column");
                    xWriter.WriteAttributeString("DisplayName", m_StrGrandTotal);
                    xWriter.WriteString(rowTotalSum.ToString());
                    xWriter.WriteEndElement();
                    xWriter.WriteEndElement();
                }
                // The footer row reuses m_StrGrandTotal both as its RowGroup name and for its last
                // Column.
                xWriter.WriteStartElement("RowGroup");
                xWriter.WriteAttributeString("DisplayName", m_StrGrandTotal);
                for (int i = 0; i < rowTotalArray.Length; i++)
                {
                    xWriter.WriteStartElement("Column");
                    xWriter.WriteAttributeString("DisplayName", source.TableColunmNames[i]);
                    xWriter.WriteString(rowTotalArray[i].ToString());
                    xWriter.WriteEndElement();
                    totalSum = totalSum + rowTotalArray[i];
                }
                xWriter.WriteStartElement("Column");
                xWriter.WriteAttributeString("DisplayName", m_StrGrandTotal);
                xWriter.WriteString(totalSum.ToString());
                xWriter.WriteEndElement();
                xWriter.WriteEndElement();
            }
            else if (source.NumOfCategoryFields == 2 && source.NumOfSeriesFields == 0)
            {
                //*    Sample : There is only total severity count, 2 categories
                //
                //                           Total
                // Virtualization Server     
                // att_svr_host              100
                // att_svr_os_windows        100
                // att_svr_os_linux          500
                // Subtotal                  700

                // Tablet                     
                // att_tab_ios                       111
                // Subtotal                          111

                // Grand Total                       811
                ////////////////////////////
                Double totalSum = 0;
                // firstCatTotalArray holds one subtotal per first-level category, built while that
                // category's second-level rows are written.
                Double[] firstCatTotalArray = new Double[source.FirstCategoryCount];
                String[] firstCategoryList = source.FirstCategoryNameList;
                for (int i = 0; i < source.FirstCategoryCount; i++)
                {
                    // Each first-level category supplies its own second-level names, and each cell
                    // key has three parts: first, second and the empty word. Example: group A with
                    // items 2 and 3 writes two item rows and then a subtotal row of 5.
                    String[] secondCategoryList = source.GetSecondCategory(firstCategoryList[i]);
                    for (int j = 0; j < secondCategoryList.Length; j++)
                    {
                        String key = firstCategoryList[i] + m_StrSplitLetter + secondCategoryList[j] + m_StrSplitLetter + m_StrEmptyWord;
                        Double element = source.GetValue(key);
                        // write item
                        xWriter.WriteStartElement("RowGroup");
                        xWriter.WriteAttributeString("DisplayName", firstCategoryList[i]);
                        xWriter.WriteStartElement("RowSubGroup");
                        xWriter.WriteAttributeString("DisplayName", secondCategoryList[j]);
                        xWriter.WriteStartElement("Column");
                        xWriter.WriteAttributeString("DisplayName", m_StrTotal);
                        xWriter.WriteString(element.ToString());
                        xWriter.WriteEndElement();
                        xWriter.WriteEndElement();
                        xWriter.WriteEndElement();
                        //record secondary category total.
                        firstCatTotalArray[i] = firstCatTotalArray[i] + element;
                    }
                    // write first category subtotal
                    xWriter.WriteStartElement("RowGroup");
                    xWriter.WriteAttributeString("DisplayName", firstCategoryList[i]);
                    xWriter.WriteStartElement("RowSubGroup");
                    xWriter.WriteAttributeString("DisplayName", "");
                    xWriter.WriteStartElement("Column");
                    xWriter.WriteAttributeString("DisplayName", m_StrTotal);
                    xWriter.WriteString(firstCatTotalArray[i].ToString());
                    xWriter.WriteEndElement();
                    xWriter.WriteEndElement();
                    xWriter.WriteEndElement();
                    //record total
                    totalSum = totalSum + firstCatTotalArray[i];

                }
                // last grand total
                xWriter.WriteStartElement("RowGroup");
                xWriter.WriteAttributeString("DisplayName", "");
                xWriter.WriteStartElement("RowSubGroup");
                xWriter.WriteAttributeString("DisplayName", m_StrGrandTotal);
                xWriter.WriteStartElement("Column");
                xWriter.WriteAttributeString("DisplayName", m_StrTotal);
                xWriter.WriteString(totalSum.ToString());
                xWriter.WriteEndElement();
                xWriter.WriteEndElement();
                xWriter.WriteEndElement();

            }
            else if (source.NumOfCategoryFields == 2 && source.NumOfSeriesFields == 1)
            {
                //////////////////////////
                //*    Sample : There are severity counts and two group by columns
                //
                //                            critical        major        medium     low        Grand Total
                //  Virtualization Server     
                //      att_svr_host          12              13           14          15         55
                //      att_svr_os_windows
                //      att_svr_os_linux
                //      Subtotal
                //  Tablet                     
                //      att_tab_os_ipad
                //      Subtotal
                ////////////////////////////
                Double[] ColTotalSummationArray = new Double[source.TableColumnCount];
                String[] firstCategoryList = source.FirstCategoryNameList;
                for (int i = 0; i < source.FirstCategoryCount; i++)
                {
                    //write contentsB
                    Double[] rowTotalArray = new Double[source.TableColumnCount];
                    String[] secondCategoryList = source.GetSecondCategory(firstCategoryList[i]);
                    for (int j = 0; j < secondCategoryList.Length; j++)
                    {
                        // write rowGroup title
                        xWriter.WriteStartElement("RowGroup");
                        xWriter.WriteAttributeString("DisplayName", firstCategoryList[i]);
                        xWriter.WriteStartElement("RowSubGroup");
                        xWriter.WriteAttributeString("DisplayName", secondCategoryList[j]);
                        Double RowTotalSum = 0;
                        for (int k = 0; k < source.TableColumnCount; k++)
                        {
                            String key = firstCategoryList[i] + m_StrSplitLetter + secondCategoryList[j] + m_StrSplitLetter + source.TableColunmNames[k];
                            // Example: group A with rows a1 {1, 2} and a2 {3, 4} gives row totals
                            // 3 and 7 and subtotal columns {4, 6} totalling 10. If group B adds
                            // {5, 0}, the grand columns become {9, 6} with a total of 15.
                            Double element = source.GetValue(key);
                            xWriter.WriteStartElement("Column");
                            xWriter.WriteAttributeString("DisplayName", source.TableColunmNames[k]);
                            xWriter.WriteString(element.ToString());
                            xWriter.WriteEndElement();
                            RowTotalSum = RowTotalSum + element;

                            rowTotalArray[k] = rowTotalArray[k] + element;
                        }
                        // write row total
                        xWriter.WriteStartElement("Column");
                        xWriter.WriteAttributeString("DisplayName", m_StrGrandTotal);
                        xWriter.WriteString(RowTotalSum.ToString());
                        xWriter.WriteEndElement();
                        xWriter.WriteEndElement();
                        xWriter.WriteEndElement();
                    }
                    //write first category group total
                    xWriter.WriteStartElement("RowGroup");
                    xWriter.WriteAttributeString("DisplayName", firstCategoryList[i]);
                    xWriter.WriteStartElement("RowSubGroup");
                    // Here the subtotal's RowSubGroup is named m_StrTotal, whereas the
                    // two-category layout without series leaves it empty.
                    xWriter.WriteAttributeString("DisplayName", m_StrTotal);
                    //write content
                    Double firstCategoryTotalSum = 0;
                    for (int k = 0; k < rowTotalArray.Length; k++)
                    {
                        xWriter.WriteStartElement("Column");
                        xWriter.WriteAttributeString("DisplayName", source.TableColunmNames[k]);
                        xWriter.WriteString(rowTotalArray[k].ToString());
                        xWriter.WriteEndElement();
                        firstCategoryTotalSum = firstCategoryTotalSum + rowTotalArray[k];

                        ColTotalSummationArray[k] = ColTotalSummationArray[k] + rowTotalArray[k];
                    }
                    //write total
                    xWriter.WriteStartElement("Column");
                    xWriter.WriteAttributeString("DisplayName", m_StrGrandTotal);
                    xWriter.WriteString(firstCategoryTotalSum.ToString());
                    xWriter.WriteEndElement();
                    xWriter.WriteEndElement();


                    xWriter.WriteEndElement();
                }
                //close each first category
                xWriter.WriteStartElement("RowGroup");
                xWriter.WriteAttributeString("DisplayName", m_StrGrandTotal);
                xWriter.WriteStartElement("RowSubGroup");
                xWriter.WriteAttributeString("DisplayName", "");
                //write content
                Double GrandTotalSum = 0;
                for (int k = 0; k < ColTotalSummationArray.Length; k++)
                {
                    xWriter.WriteStartElement("Column");
                    xWriter.WriteAttributeString("DisplayName", source.TableColunmNames[k]);
                    xWriter.WriteString(ColTotalSummationArray[k].ToString());
                    xWriter.WriteEndElement();
                    GrandTotalSum = GrandTotalSum + ColTotalSummationArray[k];
                }
                //write total
                xWriter.WriteStartElement("Column");
                xWriter.WriteAttributeString("DisplayName", m_StrGrandTotal);
                xWriter.WriteString(GrandTotalSum.ToString());
                xWriter.WriteEndElement();
                xWriter.WriteEndElement();


                xWriter.WriteEndElement();
            }
        }


        /// <summary>
        /// Writes the header elements in a fixed order: ReportName, DataPeriod, CreatedTime,
        /// Issuer, GeneratedBy, Note and TemplateList. They go directly under the root, before
        /// ReportContent is opened.
        /// </summary>
        private void WriteReportInfo(ref System.Xml.XmlTextWriter wirter)
        {
            // Only the displayed end is shifted by one second, so an end stored at the last second
            // of a period shows as the start of the next one. DateTo itself is not changed.
            DateTime datetoOutput = m_Instance.DateTo.AddSeconds(1);
            String CreatedTime = System.DateTime.Now.ToString(FactoryResource.ReportDateTimePattern);
            String DataPeriod = string.Empty;
            
            // A DateFrom equal to m_Mintime means no lower bound, and the period is shown as the
            // all-dates resource text instead of a range.
            if (m_Instance.DateFrom == m_Mintime)
            {
                DataPeriod = FactoryResource.MailBody_PeriodAllDates;
            }
            else 
            {
                DataPeriod = String.Format("{0} - {1}", m_Instance.DateFrom.ToString(FactoryResource.ReportDateTimePattern), datetoOutput.ToString(FactoryResource.ReportDateTimePattern));
            }

            // The database-backed ACL provider is initialized with the report's connection string
            // only to read the product tree root. Its display name fills GeneratedBy and the Note,
            // and stays empty when no root node is returned.
            ACLProvider aclProvider = new ACLProvider(AlmeZo.CALLEDOR.Utilities.WebUtilities.ACLProvider.ACLProviderType.DATABASE);
            aclProvider.Initial(this.m_iConnStr.GetConnectionString());

            var productNode = aclProvider.GetProductTreeRootNode();

            String BasicName = "";
            if (productNode != null)
            {
                BasicName = productNode.DisplayName;
            }

            // The note resource is used as a format string with BasicName as its {0} argument. A
            // null resource yields an empty Note element.
            String TargetNote = FactoryResource.TextReport_Target_CM_Note;
            if (TargetNote != null)
            {
                TargetNote = string.Format(TargetNote, BasicName);
            }
            else
                TargetNote = "";
            wirter.WriteStartElement("ReportName");
            wirter.WriteString(m_Instance.Name);
            wirter.WriteEndElement();

            wirter.WriteStartElement("DataPeriod");
            wirter.WriteString(DataPeriod);
            wirter.WriteEndElement();

            wirter.WriteStartElement("CreatedTime");
            wirter.WriteString(CreatedTime);
            wirter.WriteEndElement();

            wirter.WriteStartElement("Issuer");
            wirter.WriteString(this.m_Instance.Issuer);
            wirter.WriteEndElement();

            wirter.WriteStartElement("GeneratedBy");
            wirter.WriteString(BasicName);
            wirter.WriteEndElement();

            wirter.WriteStartElement("Note");
            wirter.WriteString(TargetNote);
            wirter.WriteEndElement();

            wirter.WriteStartElement("TemplateList");
            // One Item per template name, in the order the constructor loaded them.
            for (int outloop = 0; outloop < m_TempNameList.Count; outloop++)
            {
                wirter.WriteStartElement("Item");
                wirter.WriteString(m_TempNameList[outloop]);
                wirter.WriteEndElement();
            }
            wirter.WriteEndElement();
        }
    }




    /// <summary>
    /// Error type for XML result handling, carrying only a message to its XmlWrapperException base.
    /// </summary>
    public class XMLResultException : XmlWrapperException
    {
        public XMLResultException(String message)
            :
            base(message)
        {
        }
    }

    /// <summary>
    /// Error type for report factory failures, carrying only a message to its UtilityException
    /// base.
    /// </summary>
    public class ReportFactoryException : UtilityException
    {
        public ReportFactoryException(String message)
            :
            base(message)
        {
        }
    }

    //Maps the color to the status
    class ColorMap
    {
        /// <summary>
        /// Defaults to status 0 with an empty color when built with the parameterless constructor.
        /// </summary>
        private int _status;
        private string _color;

        public ColorMap()
        {
            this._color = "";
            this._status = 0;
        }

        public int Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        public string Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
            }
        }

        public ColorMap(int aStatus, string aColor)
        {
            this._color = aColor;
            this._status = aStatus;
        }
    }

    /// <summary>
    /// One named category with its status-to-color pairs. Pairs are kept in insertion order, and
    /// duplicates are allowed.
    /// </summary>
    class ChartColorTabEntry
    {
        private string _CategoryName;

        private List<ColorMap> _ColorMap = new List<ColorMap>();

        public ChartColorTabEntry()
        {
            this._CategoryName = "";
        }

        public string CategoryName
        {
            get
            {
                return this._CategoryName;
            }
            set
            {
                _CategoryName = value;
            }
        }

        public void AddColorMap(int aStatus, string aColor)
        {
            ColorMap temp = new ColorMap(aStatus, aColor);

            this._ColorMap.Add(temp);
        }

        /// <summary>
        /// Linear search that returns the color of the first pair with a matching status, or an
        /// empty string when none matches.
        /// </summary>
        public string GetColorMapForStatus(int aStatus)
        {
            string ret = "";
            for (int i = 0; i < this._ColorMap.Count; i++)
            {
                if (this._ColorMap[i].Status == aStatus)
                {
                    ret = this._ColorMap[i].Color;
                    break;
                }
            }

            return ret;
        }

    }

    /// <summary>
    /// Chart color table filled from ChartColors.xml by the constructor. Categories are looked up
    /// by name with IndexForCategoryName, and colors by that index plus a status.
    /// </summary>
    public class ChartColorTab
    {
        private List<ChartColorTabEntry> m_ChartColorTab = new List<ChartColorTabEntry>();

        public ChartColorTab()
        {
            this.Init();
        }

        /// <summary>
        /// Appends without checking for an existing name. With duplicates, name lookups find only
        /// the first entry.
        /// </summary>
        private void AddCategory(string aCategoryName)
        {
            ChartColorTabEntry ctBarChartEntry = new ChartColorTabEntry();
            ctBarChartEntry.CategoryName = aCategoryName;

            m_ChartColorTab.Add(ctBarChartEntry);
        }

        private int GetNumberOfCategories()
        {
            return m_ChartColorTab.Count;
        }

        //Returns the index of the category, or -1 if it is not found
        public int IndexForCategoryName(string aCategoryName)
        {
            int ret = -1;

            for (int i = 0; i < m_ChartColorTab.Count; i++)
            {
                if (aCategoryName == m_ChartColorTab[i].CategoryName)
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }

        private void AddMapToCategory(int CategoryIndex, int aStatus, string aColor)
        {
            this.m_ChartColorTab[CategoryIndex].AddColorMap(aStatus, aColor);
        }

        //Returns the string containing the color, the status maps to
        public string GetColorMapForStatus(int CategoryIndex, int aStatus)
        {
            return this.m_ChartColorTab[CategoryIndex].GetColorMapForStatus(aStatus);
        }


        private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof(ChartColorTab));
        
        /// <summary>
        /// Each child of the root element becomes a category, in document order. Within it, each
        /// child's first attribute is read as the integer status and its second as the color, by
        /// position rather than attribute name. A non-numeric status makes Convert.ToInt32 throw
        /// FormatException; the catch only logs it, so categories and pairs added before the
        /// failure are kept. Calling Init again appends a second copy, and lookups keep returning
        /// the first one.
        /// </summary>
        public void Init()
        {
            // The path is built by concatenating the install path with a Windows relative path, so
            // GetInstallPath must end with a backslash.
            string FilePath = ReportUtility.GetInstallPath()+ @"WebUI\WebApp\App_Data\" + "ChartColors.xml";

            try
            {
                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    XmlDocument Doc = new XmlDocument();
                    // With XmlResolver set to null, the document does not resolve external
                    // resources such as DTDs while loading.
                    Doc.XmlResolver = null;
                    Doc.Load(fs);

                    for (int categories = 0; categories < Doc.DocumentElement.ChildNodes.Count; categories++)
                    {
                        Console.WriteLine(string.Format("Category ({0}) {1}", categories, Doc.DocumentElement.ChildNodes[categories].Name));
                        this.AddCategory(Doc.DocumentElement.ChildNodes[categories].Name);

                        // Index is the count after the category was added, so Index - 1 is the new
                        // entry's position, which the pairs below are attached to.
                        int Index = this.GetNumberOfCategories();

                        for (int Status = 0; Status < Doc.DocumentElement.ChildNodes[categories].ChildNodes.Count; Status++)
                        {
                            // Get the status value
                            int i = 0;
                            string Name = Doc.DocumentElement.ChildNodes[categories].ChildNodes[Status].Attributes[i].Name;
                            string Value = Doc.DocumentElement.ChildNodes[categories].ChildNodes[Status].Attributes[i].Value;
                            int statusValue = Convert.ToInt32(Value);

                            // Get the status color
                            i = 1;

                            string ColorName = Doc.DocumentElement.ChildNodes[categories].ChildNodes[Status].Attributes[i].Name;
                            string ColorValue = Doc.DocumentElement.ChildNodes[categories].ChildNodes[Status].Attributes[i].Value;

                            this.AddMapToCategory(Index - 1, statusValue, ColorValue);

                        }
                    }
                    fs.Close();
                }
            }
            catch (System.Exception ex)
            {
                m_logger.Error(string.Format("ChartColors.xml Exception occurs {0}. ", ex));
            }
        }

        /// <summary>
        /// Same search as IndexForCategoryName, reported as true or false instead of an index.
        /// </summary>
        public bool bIsHandledCategory(string aCategoryName)
        {
            bool ret = false;

            for (int i = 0; i < m_ChartColorTab.Count; i++)
            {
                if (aCategoryName == m_ChartColorTab[i].CategoryName)
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }

    }

    

}
