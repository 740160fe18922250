/*
 * Runs ad hoc queries for each chart or table unit of a report template and turns each result into
 * a file in the report instance's export folder. The file is an XML document of VIEW/ITEM/FIELD
 * elements, or a tab-separated CSV for dynamic tables when the instance asks for CSV. The
 * constructor fixes the date range and loads the UI metadata and translations; IntiQueryEngine
 * must then create the query engine before Execute loads the template and hands each unit to
 * ComposeQueryDocs. That method calls QueryMajorResult to build and run the query and to read the
 * engine's result file into a DataTable through one of three readers (grid rows, summarized
 * values, or in-memory time-bucket aggregation). It then translates values to display names,
 * sorts, adds reference views and writes the output. The steps share the IDs that name the files,
 * the time-bucket start date, the readiness flag behind IsResultReady and the last query reader,
 * which ClearResult can release.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Xml.Xsl;
using System.Globalization;
using log4net;

using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    #region Pre-set definition
    public class ReportDataCollector
    {
        #region Private/Public Members
        /// <summary>
        /// Template ID set by Execute; it names each unit's result file and is also the job ID, so
        /// it also names the job's serializer file.
        /// </summary>
        private string m_tempId;
        /// <summary>
        /// Report instance ID taken from the instance in the constructor; every log line is
        /// prefixed with it and it forms the last folder of the export directory.
        /// </summary>
        private string m_InstId;
        /// <summary>
        /// The instance is changed in place: CalculateDataRange overwrites its DateFrom, DateTo and
        /// IsUseCalendarDay.
        /// </summary>
        private ReportInstance m_Instance;
        /// <summary>
        /// Issuer GUID that replaces the user GUID on every query document, both loaded and newly
        /// created.
        /// </summary>
        private string m_IssuerGuid;
        /// <summary>
        /// Start of the range split into time buckets and written as From in time reference views.
        /// It begins as DateFrom and is reset per time-field unit in QueryMajorResult, possibly to
        /// the earliest time found in the data.
        /// </summary>
        private DateTime m_ActuralDateFromForUnit;
        private Template m_Template;
        /// <summary>
        /// Reader of the most recently executed job. QueryMajorResult sets it to null after reading
        /// a result and after a failed run, so it stays set only when an exception escapes during
        /// execution.
        /// </summary>
        private QueryResultReader m_AdhocQueryReader;
        /// <summary>
        /// App_Data folder under the install path that holds UIMeta.xml, IDMapping.xml and
        /// StringTable.xml.
        /// </summary>
        private string m_strAppDataDir;
        /// <summary>
        /// Per-instance output folder: the report export directory followed by the instance ID and
        /// a backslash.
        /// </summary>
        private string m_strQueryResultExportDir;
        /// <summary>
        /// Shared by all instances; the log4net configuration it depends on is loaded by
        /// InitLog4net in each constructor.
        /// </summary>
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(ReportDataCollector));
        /// <summary>
        /// Sentinel start date; when the instance's DateFrom equals it, QueryMajorResult asks the
        /// database for the earliest time in the view instead of bucketing from this value.
        /// </summary>
        private DateTime m_Mintime = new DateTime(1900, 1, 1);
        /// <summary>
        /// Starts true, so a template with no chart or table units reports its result as ready.
        /// </summary>
        private bool m_ResultIsReady = true;
        /// <summary>
        /// One color table shared by all collectors; TranslateResultResultTable asks it which
        /// columns carry status codes and what color each code maps to.
        /// </summary>
        private static ChartColorTab m_ColorTabChart = new ChartColorTab();
        /// <summary>
        /// Operator association ID that marks a field as a date field in the UI metadata; such
        /// fields get DateTime columns.
        /// </summary>
        private const string OP_ASS_DATE_WIZARD = "OP_ASS_DATE_WIZARD";
        /// <summary>
        /// Magic string to be used of count
        /// </summary>
        private string MAGIC_COUNT = "FT_COUNT";
        /// <summary>
        /// Functor association ID that marks a field as numeric; such fields get decimal columns.
        /// </summary>
        private const string NUMERIC_FTASS = "FT_ASS_NUMERIC";

        /// <summary>
        /// Metadata queries over UIMeta.xml: view types, field types, functor and operator
        /// associations and time keys.
        /// </summary>
        private UIMetaQuery m_UMeta;
        /// <summary>
        /// Maps field, view and value IDs to display names in the code page given to the
        /// constructor.
        /// </summary>
        private UITranslator m_UTranslator;
        private IConnectionString m_iConnStr;
        /// <summary>
        /// Query engine; null until IntiQueryEngine runs, and ExecutJob uses it without a check.
        /// </summary>
        private AdHocQuery.AdHocQuery m_AdHocQuery;

        /// <summary>
        /// Start point for the InitStartTime/GetExpendedTime timing pair; only ComposeQueryDocs
        /// uses it.
        /// </summary>
        private DateTime m_startTime;
        private TimeSpan m_expendedTime;
        /// <summary>
        /// Code page handed to UITranslator in IntiRequiredInfo.
        /// </summary>
        private string m_CodePage;
        private string m_ErrorMessage = string.Empty;
        /// <summary>
        /// Alias and column name of the aggregated value column; summarized and timed readers both
        /// create their value column under this name.
        /// </summary>
        private string m_CountAlias = "TotalCount";
        #endregion

        /// <summary>
        /// Construction order matters: the instance's date range is adjusted before anything reads
        /// it, and m_CodePage is assigned before IntiRequiredInfo passes it to the translator. The
        /// query engine is not created here; IntiQueryEngine must be called separately.
        /// </summary>
        public ReportDataCollector(IConnectionString connStr, ReportInstance instance, string issuerguid, string codePage)
        {
            // log4net is configured from the report logger file on every construction, so the
            // configuration applies to the whole process, not just this instance.
            InitLog4net();

            m_iConnStr = connStr;
            m_Instance = instance;
            // The instance must not be null; its ID is read immediately and used in every later
            // log line.
            m_InstId = m_Instance.ID;
            m_IssuerGuid = issuerguid;
            m_logger.Info(string.Format("[InstanceID = {0}] Report data period is from {1} to {2}, IsUseCalendarDay={3}, OutputFormat=={4}, Issuer={5}",
                                    m_InstId, m_Instance.DateFrom.ToLongDateString(), m_Instance.DateTo.ToLongDateString(), m_Instance.IsUseCalendarDay, m_Instance.Format.ToString(), m_IssuerGuid));

            //---- calculate the date range -----
            CalculateDataRange(m_Instance.DateFrom, m_Instance.DateTo, m_Instance.IsUseCalendarDay);
            // Must precede IntiRequiredInfo, which passes m_CodePage to the UITranslator.
            m_CodePage = codePage;
            // Builds the App_Data and export paths and loads the metadata and translator used by
            // every later step.
            IntiRequiredInfo();
        }

        /// <summary>
        /// Reloads the XML configuration from the path ReportUtility returns; a missing or invalid
        /// file is handled by log4net itself, not here.
        /// </summary>
        private void InitLog4net()
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo(ReportUtility.GetLoggerLocation()));
        }

        /// <summary>
        /// Creates the ad hoc query engine for the report-service pool from the three file paths
        /// and the connection-string reader held by this collector. Execute depends on it: without
        /// this call m_AdHocQuery stays null when a job runs.
        /// </summary>
        public void IntiQueryEngine(string uimetapath, string xsdpath, string log4netconfigpath)
        {
            // Settings are passed by key; the connection string entry is the IConnectionString
            // object itself rather than a string.
            AdHocQueryConfigurationWrapper config = new AdHocQueryConfigurationWrapper();
            config.SetConfiguration("UI_Metadata_File_Path", uimetapath);
            config.SetConfiguration("XML_Schema_File_Path", xsdpath);
            config.SetConfiguration("Log4Net_Config_File_Path", log4netconfigpath);
            config.SetConfiguration("Connection_String_Reader", m_iConnStr);
            m_AdHocQuery = new AdHocQuery.AdHocQuery(config, PoolType.ReportService);
        }

        /// <summary>
        /// Writes the range back into the instance and seeds the bucket start with the same from
        /// value. The calendar-day flag is stored as given and does not change the range.
        /// </summary>
        private void CalculateDataRange(DateTime from, DateTime to, bool isusecalendar)
        {
            m_Instance.IsUseCalendarDay = isusecalendar;
            m_Instance.DateFrom = from;
            // Default bucket start for every unit; QueryMajorResult may later replace it for
            // time-field units.
            m_ActuralDateFromForUnit = from;
            m_Instance.DateTo = to;
            // Makes the end inclusive by stepping back one millisecond: a DateTo at 00:00:00.000
            // becomes 23:59:59.999 of the previous day.
            m_Instance.DateTo = m_Instance.DateTo.AddMilliseconds(-1);
            m_logger.Info(string.Format("[InstanceID = {0}] Calculate date range, actural date range is from {1} to {2}, ",
                                        m_InstId, m_Instance.DateFrom.ToLongDateString(), m_Instance.DateTo.ToLongDateString()));
        }
        /// <summary>
        /// Builds paths by plain string concatenation, so the install and export directories
        /// returned by ReportUtility need a trailing separator for these paths to resolve.
        /// </summary>
        private void IntiRequiredInfo()
        {
            m_strAppDataDir = ReportUtility.GetInstallPath() + @"WebUI\WebApp\App_Data\";
            // Each instance writes into its own subfolder named after the instance ID.
            m_strQueryResultExportDir = ReportUtility.GetReportExportDirectory() + m_InstId + @"\";

            //get uimeta Path
            string strUIMetaPath = m_strAppDataDir + "UIMeta.xml";
            // ID mapping and string table files are read by the translator together with the UI
            // metadata.
            string strMappingPath = m_strAppDataDir + "IDMapping.xml";
            string strTransLationPath = m_strAppDataDir + "StringTable.xml";

            // Loaded once per collector and reused for every unit.
            m_UMeta = new UIMetaQuery(strUIMetaPath);
            m_UTranslator = new UITranslator(strUIMetaPath, strTransLationPath, strMappingPath, m_CodePage);
            // Display names come back without XML encoding; values written through XmlTextWriter
            // are escaped by the writer, and CSV output writes them as they are.
            m_UTranslator.SetXmlEncode(false);
            m_logger.Debug(string.Format("[InstanceID = {0}] Report output folder : {1}, ",
                                            m_InstId, m_strQueryResultExportDir));
        }
        /// <summary>
        /// Loads the template by ID and runs all of its units. Only XML and SQL exceptions are
        /// logged here before being rethrown; any other exception propagates unlogged by this
        /// method.
        /// </summary>
        public void Execute(string tempid)
        {
            try
            {
                // Stored before anything else because result file names and job IDs built later
                // depend on it.
                m_tempId = tempid;

                //---- Load template -----
                TemplateWrapper tpclass = new TemplateWrapper(m_iConnStr);
                // Template title, unit count and units are all read from this object in
                // StartQueryJob.
                m_Template = tpclass.GetTemplate(m_tempId);
                m_logger.Info(string.Format("[InstanceID = {0}] Read templateID={1},  name = : {2}.  ",
                    m_InstId, m_tempId, m_Template.Title));

                //---- Run query ( queryname = unit name ) -----
                m_logger.Info(string.Format("[InstanceID = {0}] Start a new query task for templateID={1})", m_InstId, m_tempId));
                // Measures the time taken by all units together for the debug log.
                DateTime currentTime = DateTime.Now;
                // Runs every unit in turn; a failure in one unit aborts the remaining units.
                StartQueryJob();
                TimeSpan expendTime = DateTime.Now.Subtract(currentTime);
                m_logger.Debug(string.Format("[InstanceID = {0}] Complete a query task for templateID={1}), Expended seconds ={2} ", m_InstId, m_tempId, expendTime.TotalSeconds.ToString()));
            }
            catch (System.Xml.XmlException err)
            {
                // The error is logged with the instance ID and rethrown to the caller.
                m_logger.Error(string.Format("[InstanceID = {0}] Execute() ", m_InstId), err);
                throw err;
            }
            catch (System.Data.SqlClient.SqlException sqlerr)
            {
                // SQL errors from the query engine are logged the same way and rethrown.
                m_logger.Error(string.Format("[InstanceID = {0}] Execute() ", m_InstId), sqlerr);
                throw sqlerr;
            }
        }
        /// <summary>
        /// Reflects the last unit that reached a readiness decision in ComposeQueryDocs, or true if
        /// none did.
        /// </summary>
        public bool IsResultReady
        { get { return m_ResultIsReady; } }

        #region Start Query Job
        /// <summary>
        /// Walks the template's units in order. Units are fetched 1-based, while query document
        /// names use the 0-based counter: the first unit is fetched with index 1 and named "doc_0".
        /// </summary>
        private void StartQueryJob()
        {
            // Zero units makes this a no-op, leaving IsResultReady true.
            int unitCount = m_Template.UnitCount;
            if (unitCount != 0)
            {
                for (int i = 0; i < unitCount; i++)
                {
                    int index = i + 1;   //unit index start from 1
                    //#P1: find the reference unit
                    ContentUnit aUnit = m_Template.GetUnitAt(index);
                    // The document name ties the query document, the engine result lookup in
                    // QueryMajorResult and the output file name together.
                    string queryDocName = "doc_" + i.ToString();

                    // Logs the 1-based position, the unit count, and the unit's title and type.
                    m_logger.Info(string.Format("[InstanceID = {0}] CurrentUnit({1} out of{2}), Current unit name={3}, type={4}", m_InstId, index, unitCount, aUnit.Title, aUnit.MyType.ToString()));

                    //#P2: Construct query document
                    switch (aUnit.MyType)
                    {
                        // Only these six types are queried; any other type, such as
                        // ContentType.TopN, is skipped and produces no output file.
                        case ContentType.PieChart:
                        case ContentType.BarChart:
                        case ContentType.LineChart:
                        case ContentType.GroupPieChart:
                        case ContentType.GridTable:
                        case ContentType.DynamicTable:
                            m_logger.Info(string.Format("[InstanceID = {0}] Start to compose query document. query document name= {1}", m_InstId, queryDocName));
                            DateTime currentTime = DateTime.Now;
                            // The unit is passed by reference but is a local copy of the
                            // template's unit reference, so reassigning it there does not change
                            // the template.
                            ComposeQueryDocs(ref aUnit, queryDocName);
                            TimeSpan expendTime = DateTime.Now.Subtract(currentTime);
                            m_logger.Info(string.Format("[InstanceID = {0}] Complete query for a unit . Expended seconds = {1}",
                                m_InstId, expendTime.TotalSeconds.ToString()));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the job scoped to this report's ID with the date filter switched off, so rows from
        /// any time are returned.
        /// </summary>
        private void ExecutJob(out QueryResultReader qReader, ref QueryJobWrapper qJob)
        {
            m_logger.Info(string.Format("[InstanceID = {0}] Execute queryjob: query all, not set time priod ", m_InstId));
            // Scope subscription is keyed by the report ID of the instance.
            m_AdHocQuery.EnableScopeSubscription(m_Instance.ReportID);
            m_AdHocQuery.DisableDateSubscription();
            // Returns the reader through the out parameter; the caller checks it for null and for
            // FailReason.
            qReader = m_AdHocQuery.ExecuteJob(qJob, PoolType.ReportService);
        }
        /// <summary>
        /// Same as the overload above but restricts the job to the given range; QueryMajorResult
        /// passes both ends in invariant "yyyy-MM-ddTHH:mm:ss" form.
        /// </summary>
        private void ExecutJob(out QueryResultReader qReader, ref QueryJobWrapper qJob, string datefrom, string dateto)
        {
            m_logger.Info(string.Format("[InstanceID = {0}] Execute queryjob: data period from {1} to {2} ", m_InstId, datefrom, dateto));
            m_AdHocQuery.EnableScopeSubscription(m_Instance.ReportID);
            // Date subscription receives the range as strings, so milliseconds from DateTo are not
            // passed on.
            m_AdHocQuery.EnableDateSubscription(datefrom, dateto);
            qReader = m_AdHocQuery.ExecuteJob(qJob, PoolType.ReportService);
        }

        /// <summary>
        /// Builds the query document for one unit in one of two ways. A unit with a CustomViewID
        /// loads a saved, untranslated query document; otherwise a blank document is created for
        /// the unit's view. In both cases the name, user and product scope are set the same way,
        /// and scopes other than the two handled keep the document's default.
        /// </summary>
        private QueryDocWrapper InitQueryDocWrapper(string queryDocName, ContentUnit aUnit)
        {
            m_logger.Info(string.Format("[InstanceID = {0}] START InitQueryDocWrapper() ", m_InstId));
            QueryDocWrapper doc;
            // An empty CustomViewID means no saved view; the comparison is with string.Empty, so a
            // null ID would take the saved-view path.
            if (aUnit.CustomViewID != string.Empty)
            {
                try
                {
                    m_logger.Debug(string.Format("[InstanceID = {0}] Load saved query document, CustomViewID = {1} ", m_InstId, aUnit.CustomViewID));
                    // Loads the saved document by its creator and view ID; a null return is turned
                    // into an exception just below.
                    doc = AdHocQuery.AdHocQuery.LoadUntranslatedSavedQueryDoc(aUnit.CreatorGuid, aUnit.CustomViewID, m_iConnStr);
                    if (doc != null)
                    {
                        // Renaming is required: QueryMajorResult later finds the engine result
                        // with GetResultByName(docName).
                        doc.Name = queryDocName;
                        // Runs the saved query as the issuer of this report rather than as the
                        // document's creator.
                        doc.UserGuid = m_IssuerGuid;
                        if (m_Instance.ProductScopeType == ProductScopeType.ProductDirectory)
                        {
                            doc.QueryProductScope = QueryDoc_ProductScope.ProductDirectory;
                        }
                        else if (m_Instance.ProductScopeType == ProductScopeType.InventoryViewGrouping)
                        {
                            doc.QueryProductScope = QueryDoc_ProductScope.InventoryViewGrouping;
                        }
                    }
                    else
                    {
                        // Thrown inside the try so it is logged by the catch below like any other
                        // load failure before being rethrown.
                        throw new Exception(string.Format("Fail to load adhoc query document. creator guid={0}, custom view ID={1}", aUnit.CreatorGuid, aUnit.CustomViewID));
                    }
                }
                catch (Exception ex)
                {
                    // Every failure on the saved-view path, including the one thrown above, is
                    // logged and rethrown to ComposeQueryDocs' caller.
                    m_logger.Error(string.Format("[InstanceID = {0}] Exception occurs. ", m_InstId), ex);
                    throw ex;
                }
            }
            else
            {
                m_logger.Debug(string.Format("[InstanceID = {0}] CustomViewID is empty. Create new query document instance.", m_InstId));
                // New documents start empty; QueryMajorResult adds the select fields, group-by
                // items and criteria.
                doc = new QueryDocWrapper();
                doc.ViewID = aUnit.ViewID;
                // the engine needs the view type, which the UI metadata gives for the unit's view
                doc.ViewType = (ViewType)Enum.Parse(typeof(ViewType), m_UMeta.GetViewType(aUnit.ViewID));
                // Same naming rule as the saved-view path, so the result lookup by document name
                // works for both.
                doc.Name = queryDocName;
                doc.UserGuid = m_IssuerGuid;

                if (m_Instance.ProductScopeType == ProductScopeType.ProductDirectory)
                {
                    doc.QueryProductScope = QueryDoc_ProductScope.ProductDirectory;
                }
                else if (m_Instance.ProductScopeType == ProductScopeType.InventoryViewGrouping)
                {
                    doc.QueryProductScope = QueryDoc_ProductScope.InventoryViewGrouping;
                }
            }
            // Logs the product scope actually used, including a default left in place.
            m_logger.Info(string.Format("[InstanceID = {0}] Finish InitQueryDocWrapper(), doc.QueryProductScope={1}", m_InstId, doc.QueryProductScope.ToString()));
            return doc;
        }

        /// <summary>
        /// Builds a time reference as a "Key=value;Key=value" string, which OutputXMLResult turns
        /// into the attributes of an attribute-only VIEW element. For tableName "Category_0" and
        /// GroupType Day it yields "DisplayName=Category_0;IsRef=true;FieldName=&lt;display
        /// name&gt;;GroupType=Day;From=&lt;bucket start&gt;;To=&lt;adjusted DateTo&gt;".
        /// OutputXMLResult splits on ';' and then '=', so each piece must hold exactly one key and
        /// value.
        /// </summary>
        private string OutputTimeRefDoc(string tableName, string fieldID, GroupType type)
        {
            m_logger.Info(string.Format("[InstanceID = {0}] START OutputTimeRefDoc(), Field name= {1}, Group type ={2}",
                                        m_InstId, fieldID, type.ToString()));

            // The field's translated display name is written as FieldName, while DisplayName
            // carries the tableName argument.
            string displayName = m_UTranslator.GetFieldDisplayNameById(fieldID);
            StringBuilder sb = new StringBuilder();
            // From uses the per-unit bucket start, which may be the earliest time found in the
            // data, and To uses the DateTo already reduced by one millisecond; both use the
            // current culture's default DateTime format.
            sb.Append(string.Format("DisplayName={0};IsRef=true;FieldName={1};GroupType={2};From={3};To={4}",
                                                                tableName,
                                                                displayName,
                                                                type.ToString(),
                                                                m_ActuralDateFromForUnit.ToString(),
                                                                m_Instance.DateTo.ToString()));

            m_logger.Info(string.Format("[InstanceID = {0}] Finish OutputTimeRefDoc, writing to RefView DisplayName {1}", m_InstId, tableName));
            return sb.ToString();
        }

        /// <summary>
        /// Writes a tab-separated text file. The header row is "#" followed by each column caption,
        /// and each data row starts with its 1-based row number. Every value, header caption
        /// included, is followed by a tab. Example for columns A and B with one row (x, y):
        /// "#\tA\tB\t" then "1\tx\ty\t". A table with no rows gets the header plus the no-data
        /// text.
        /// </summary>
        private void OutputGridTableToCSV(ref DataTable qTable, string outputfile, int topN)
        {
            m_logger.Info(string.Format("[InstanceID = {0}] Start OutputGridTableToCSV(), Write CSV file to {1}", m_InstId, outputfile));
            StringBuilder sb = new StringBuilder();
            DataColumnCollection cols = qTable.Columns;
            // The leading "#" heads the row-number column.
            string qColumns = "#" + m_StrToken;
            StringBuilder sb2 = new StringBuilder();
            for (int col = 0; col < cols.Count; col++)
            {
                sb2.Append(cols[col].Caption + m_StrToken);
            }
            qColumns += sb2.ToString();
            sb.AppendLine(qColumns);
            m_logger.Debug(string.Format("[InstanceID = {0}] {1}", m_InstId, qColumns));
            int rcount = qTable.Rows.Count;
            // TopN limits the rows only when it is positive and smaller than the row count: 50
            // rows with TopN 10 write 10 rows, TopN 0 or 60 writes all 50.
            if (topN > 0 && topN < rcount)
            {
                rcount = topN;
            }
            if (rcount > 0)
            {
                for (int row = 0; row < rcount; row++)
                {
                    DataRow qRow = qTable.Rows[row];
                    // Row numbers start at 1 and follow the table's current order, which is
                    // already sorted by the caller.
                    qColumns = (row + 1).ToString() + m_StrToken;
                    // The column buffer is reused, so it must be cleared before each row.
                    sb2.Clear();
                    for (int col = 0; col < cols.Count; col++)
                    {
                        string strValue = string.Empty;
                        // The type comes from the stored value, so a DBNull cell falls to the last
                        // branch and becomes an empty field.
                        Type valueType = qRow[col].GetType();
                        if (valueType == typeof(DateTime))
                        {
                            // DateTime values use the report's full date-time pattern.
                            strValue = ((DateTime)qRow[col]).ToString(FactoryResource.ReportDateTimeFullPattern);
                        }
                        else if (valueType == typeof(float) || valueType == typeof(double))
                        {
                            // float and double go through decimal, so a double of 1E-07 is written
                            // as 0.0000001. NaN, infinity and magnitudes beyond decimal's range
                            // make Convert.ToDecimal throw an OverflowException.
                            strValue = Convert.ToDecimal(qRow[col]).ToString();
                        }
                        else
                        {
                            strValue = qRow[col].ToString();
                        }
                        sb2.Append(strValue + m_StrToken);
                    }
                    qColumns += sb2.ToString();
                    sb.AppendLine(qColumns);
                    m_logger.Debug(string.Format("[InstanceID = {0}] {1}", m_InstId, qColumns));
                }
            }
            else
            {
                // The no-data text follows the header line.
                sb.AppendLine(FactoryResource.Pivot_NoData);
            }
            try
            {
                // FileMode.Create replaces an existing file, and Encoding.Unicode writes UTF-16
                // little-endian text with a byte-order mark.
                using (StreamWriter sw = new StreamWriter(new FileStream(outputfile, FileMode.Create), Encoding.Unicode))
                {
                    sw.Write(sb.ToString());
                    sw.Close();
                }
                m_logger.Debug(string.Format("[InstanceID = {0}] Write to CSV", m_InstId));
            }
            catch (IOException err)
            {
                // Only IOExceptions are logged here; they are rethrown like any other exception,
                // which ends the remaining units of Execute.
                m_logger.Error(string.Format("[InstanceID = {0}] Error occurs in OutputGridTableToCSV()", m_InstId), err);
                throw err;
            }
            m_logger.Info(string.Format("[InstanceID = {0}] FINISH OutputGridTableToCSV(),  Complete CSV file convertion", m_InstId));
        }

        #region Time measurement...

        /// <summary>
        /// Sets the shared start time read by GetExpendedTime; calls are not nested, so a second
        /// InitStartTime restarts the measurement.
        /// </summary>
        void InitStartTime()
        {
            m_startTime = DateTime.Now;
        }

        /// <summary>
        /// Returns the seconds since the last InitStartTime as text and keeps the span in
        /// m_expendedTime.
        /// </summary>
        string GetExpendedTime()
        {
            m_expendedTime = DateTime.Now.Subtract(m_startTime);
            return m_expendedTime.TotalSeconds.ToString();
        }

        #endregion
        /// <summary>
        /// 1. qType: for judge if this template is grid type 
        /// </summary>
        /// <param name="aUnit"></param>
        /// <param name="docName"></param>
        private void ComposeQueryDocs(ref ContentUnit aUnit, string docName)
        {
            // Processes one unit in order: query, readiness check, value translation, then
            // type-specific handling. Dynamic tables are sorted by their grid sort string and
            // written as CSV or XML; charts are resorted and get time reference views. The XML
            // write result becomes the readiness flag.
            m_logger.Info(string.Format("[InstanceID = {0}] START ComposeQueryDocs()", m_InstId));
            // Starts the timer reported after the query step.
            InitStartTime();
            //create query document
            DataTable qTable;

            // The output name joins the template ID and document name: template ID 5 and "doc_0"
            // give "5_doc_0.xml" in the instance folder.
            string resultFilePath = m_strQueryResultExportDir + m_tempId + "_" + docName + ".xml";

            #region 1: Query data
            // Fills qTable from the engine result, or leaves it null when the engine reports a
            // failure; exceptions from the query are rethrown by QueryMajorResult.
            QueryMajorResult(ref aUnit, docName, out qTable);

            m_logger.Debug(string.Format("[InstanceID = {0}] expended time of query major document  {1}, Output file path =  {2}",
                m_InstId, GetExpendedTime(), resultFilePath));

            // A null table marks the unit as not ready and skips output, as a failed write of the
            // result file does below. Only the last unit processed decides IsResultReady.
            if (qTable != null)
            {
                m_ResultIsReady = true;
            }
            else
            {
                m_logger.Error(string.Format("[InstanceID = {0}] Error!!! Query failure. ", m_InstId));
                m_ResultIsReady = false;
                return;
            }
            #endregion

            // Translation runs before sorting and output, so both see display values; it may also
            // add a Color column for color-coded status columns.
            TranslateResultResultTable(ref qTable);

            #region 3: Start to Export result view
            if (aUnit.MyType == ContentType.DynamicTable)
            {
                for (int i = qTable.Columns.Count - 1; i >= 0; i--)
                {
                    if (qTable.Columns.Contains("Color"))
                        qTable.Columns.RemoveAt(i);
                }
            }
            // An empty result writes no XML file and keeps the readiness flag true from the check
            // above; only a CSV dynamic table still gets a file with its header and no-data line.
            if (qTable.Rows.Count == 0)
            {
                m_logger.Info(string.Format("[InstanceID = {0}] Result is Empty. Count of Row is 0", m_InstId));
                m_logger.Info(string.Format("[InstanceID = {0}] FINISH ComposeQueryDocs() ", m_InstId));
                //Output csv file if the output format is csv
                if (m_Instance.Format == OutputFormat.CSV && aUnit.MyType == ContentType.DynamicTable)
                {
                    // The CSV name keeps the path up to its first '.' and appends ".csv":
                    // "…\5_doc_0.xml" becomes "…\5_doc_0.csv".
                    string csvFileName = resultFilePath.Substring(0, resultFilePath.IndexOf(".")) + ".csv";
                    OutputGridTableToCSV(ref qTable, csvFileName, aUnit.GetProperties(FieldType.Data).TopN);
                }
                return;
            }
            //if no data, not export ref view for time.
            List<string> refData = new List<string>();
            // Reference tables written after the main view; only dynamic tables add one.
            List<DataTable> refView = new List<DataTable>();
            // Start of the sorting and output timing logged at the end.
            DateTime nowtime = DateTime.Now;
            #region 3.1: if Grid Table: have different behavior....
            if (aUnit.MyType == ContentType.DynamicTable)
            {
                #region Grid Type
                //add additional reference view
                refView.Add(GetGirdTableRefView(ref aUnit, true));
                // Two versions of the grid reference are built: the display-name version is
                // written to the output, while this field-ID version supplies a sort expression
                // that matches qTable's column names, which are field IDs.
                DataTable sortOrderRefView = GetGirdTableRefView(ref aUnit, false);
                // Row 0, column 1 is the SortingString; it is empty only when the unit has no
                // sorted fields and no data fields, and then the query order is kept.
                if (sortOrderRefView.Rows[0][1].ToString() != string.Empty)
                {
                    using (DataView qSortedView = new DataView(qTable))
                    {
                        // A DataView sort expression such as "fieldA ASC,fieldB DESC" orders the
                        // rows; an unknown column name in it makes DataView throw.
                        qSortedView.Sort = sortOrderRefView.Rows[0][1].ToString();
                        // ToTable produces a new table in the sorted order, so later output and
                        // TopN limits follow this order.
                        qTable = qSortedView.ToTable();
                    }
                }

                // CSV dynamic tables stop here: no XML file is written and the readiness flag
                // stays true from the query check.
                if (m_Instance.Format == OutputFormat.CSV)
                {
                    string csvFileName = resultFilePath.Substring(0, resultFilePath.IndexOf(".")) + ".csv";
                    m_logger.Info(string.Format("[InstanceID = {0}] Unit is GridTable, Write to CSV", m_InstId));
                    OutputGridTableToCSV(ref qTable, csvFileName, aUnit.GetProperties(FieldType.Data).TopN); 
                    return;
                    #endregion
                }
            }
            else
            {
                #region Chart Type...
                // Returns a new table sorted by the category and series settings, with date-marked
                // columns converted to DateTime.
                qTable = GetSortedQueryResult(ref aUnit, ref qTable);
                m_logger.Debug(string.Format("[InstanceID = {0}]  Number of Category/Row  fields = {1} ", m_InstId, aUnit.CategoryCount));
                // Each time-grouped category field gets a reference named by its position: a
                // Day-grouped second category field becomes "Category_1".
                for (int cs = 0; cs < aUnit.CategoryCount; cs++)
                {
                    // GroupType None marks a plain field; any other group type marks a time field
                    // that needs a reference view.
                    if (aUnit.CategoryField[cs].GroupType != GroupType.None)
                    {
                        m_logger.Debug(string.Format("[InstanceID = {0}]  Field  ={1} is  Time Field ,GroupType={2} ",
                            m_InstId, aUnit.CategoryField[cs].Name, (int)aUnit.CategoryField[cs].GroupType));
                        string refView1 = OutputTimeRefDoc("Category_" + cs.ToString(), aUnit.CategoryField[cs].Name, aUnit.CategoryField[cs].GroupType);
                        refData.Add(refView1);
                    }
                }
                // The logged count comes from SeriesField.Count while the loop below uses
                // SeriesCount.
                m_logger.Debug(string.Format("[InstanceID = {0}]  Number of Series fields = {1}", m_InstId, aUnit.SeriesField.Count));
                //Series Field Time Ref.
                for (int ss = 0; ss < aUnit.SeriesCount; ss++)
                {
                    if (aUnit.SeriesField[ss].GroupType != GroupType.None)
                    {
                        m_logger.Debug(string.Format("[InstanceID = {0}]  Field  ={1} is Time Field  ,GroupType={2} ",
                            m_InstId, aUnit.SeriesField[ss].Name, (int)aUnit.SeriesField[ss].GroupType));
                        // Series references are named "Series_" plus the 0-based series position,
                        // matching the category naming above.
                        string refView2 = OutputTimeRefDoc("Series_" + ss.ToString(), aUnit.SeriesField[ss].Name, aUnit.SeriesField[ss].GroupType);
                        refData.Add(refView2);
                    }
                }
                #endregion
                // Both chart and XML dynamic table output go through the write below.
                m_logger.Debug(string.Format("[InstanceID = {0}]  Save final result to XML file = {1}",
                    m_InstId, resultFilePath));
            }
            #endregion

            // A failed write returns false instead of throwing, so the unit is marked not ready
            // while later units still run.
            m_ResultIsReady = OutputXMLResult(resultFilePath, ref qTable, ref refView, ref refData, ref aUnit);

            #endregion

            // Covers sorting, reference building and the XML write, not the query itself.
            TimeSpan sortTime = DateTime.Now.Subtract(nowtime);
            m_logger.Info(string.Format("[InstanceID = {0}] FINISH ComposeQueryDocs(),  Total expended time of  sorting and filtering  = {1}", m_InstId, sortTime.TotalSeconds.ToString()));
        }

        /// <summary>
        /// Writes a UTF-16 XML file whose root QueryResults holds the main VIEW (IsRef false) of
        /// ITEM rows, each with one FIELD per column. After it come one IsRef true VIEW per
        /// reference table and one attribute-only VIEW per time reference string. Any exception is
        /// logged and turned into a false return.
        /// </summary>
        private bool OutputXMLResult(string filePath, ref DataTable resultTable, ref List<DataTable> refViews, ref List<string> refData, ref ContentUnit aUnit)
        {
            try
            {
                // The writer is created on the path directly, so an existing file is replaced.
                using (XmlTextWriter xWriter = new XmlTextWriter(filePath, Encoding.Unicode))
                {
                    // Writes the XML declaration with standalone="yes".
                    xWriter.WriteStartDocument(true);
                    xWriter.WriteStartElement("QueryResults");

                    xWriter.WriteStartElement("VIEW");
                    // The view name is the table name, which QueryMajorResult set to the
                    // translated view name.
                    xWriter.WriteAttributeString("DisplayName", resultTable.TableName);
                    xWriter.WriteAttributeString("IsRef", "false");
                    //Check row count
                    int rcount = resultTable.Rows.Count;
                    if (aUnit.MyType == ContentType.DynamicTable)
                    {
                        // Same TopN rule as the CSV writer: it applies only when positive and
                        // smaller than the row count.
                        int topN = aUnit.GetProperties(FieldType.Data).TopN;
                        if (topN > 0 && topN < rcount)
                        {
                            rcount = topN;
                        }
                    }
                    // Counts written rows; the loop stops once it reaches the limit, so 50 rows
                    // with TopN 10 give 10 ITEM elements.
                    int count = 0;
                    foreach (DataRow row in resultTable.Rows)
                    {
                        xWriter.WriteStartElement("ITEM");
                        for (int column = 0; column < resultTable.Columns.Count; column++)
                        {
                            xWriter.WriteStartElement("FIELD");
                            xWriter.WriteAttributeString("DisplayName", resultTable.Columns[column].Caption);
                            // The unit's group type for the column decides the value format: plain
                            // fields keep their full value, hourly fields get date and time, and
                            // other groups get a date only.
                            GroupType type = aUnit.GetGroupTypeByField(resultTable.Columns[column].ColumnName);
                            string value = string.Empty;
                            // Plain fields: null, DBNull and empty values become the no-data text,
                            // dates use the full pattern, and float and double go through decimal.
                            if (type == GroupType.None || type == GroupType.Unknown)//date, numeric value
                            {
                                if (row[column] == null || row[column].ToString() == string.Empty)
                                {
                                    value = FactoryResource.NullData;
                                }
                                else
                                {
                                    string strValue = string.Empty;
                                    Type valueType = row[column].GetType();
                                    if (valueType == typeof(DateTime))
                                    {
                                        DateTime date = (DateTime)row[column];
                                        strValue = date.ToString(FactoryResource.ReportDateTimeFullPattern);
                                    }
                                    else if (valueType == typeof(float) || valueType == typeof(double))
                                    {
                                        // Converting through decimal avoids exponent notation; NaN
                                        // or out-of-range doubles throw and end the write with a
                                        // false return.
                                        decimal tt = Convert.ToDecimal(row[column]);
                                        strValue = tt.ToString();
                                    }
                                    else
                                    {
                                        strValue = row[column].ToString();
                                    }
                                    value = strValue;
                                }
                            }
                            else if (type == GroupType.Hour)
                            {
                                // Hourly groups require a DateTime value; any other value, DBNull
                                // included, throws an InvalidCastException caught below, and the
                                // method returns false.
                                DateTime date = (DateTime)row[column];
                                value = date.ToString(FactoryResource.ReportDateTimePattern);
                            }
                            else
                            {
                                // Day, week and month groups use the date-only pattern with the
                                // same DateTime requirement.
                                DateTime date = (DateTime)row[column];
                                value = date.ToString(FactoryResource.ReportDatePattern);
                            }
                            xWriter.WriteString(value);
                            xWriter.WriteEndElement();
                        }
                        xWriter.WriteEndElement();
                        count++;
                        // The check runs after writing, so the limit counts written rows exactly.
                        if (count >= rcount) break;
                    }
                    xWriter.WriteEndElement();
                    // Reference tables are written with every row and plain ToString values,
                    // without TopN or date formatting.
                    foreach (DataTable refTable in refViews)
                    {
                        xWriter.WriteStartElement("VIEW");
                        xWriter.WriteAttributeString("DisplayName", refTable.TableName);
                        xWriter.WriteAttributeString("IsRef", "true");
                        foreach (DataRow row in refTable.Rows)
                        {
                            xWriter.WriteStartElement("ITEM");
                            for (int column = 0; column < refTable.Columns.Count; column++)
                            {
                                xWriter.WriteStartElement("FIELD");
                                xWriter.WriteAttributeString("DisplayName", refTable.Columns[column].Caption);
                                xWriter.WriteString(row[column].ToString());
                                xWriter.WriteEndElement();
                            }
                            xWriter.WriteEndElement();
                        }
                    }

                    // Each time reference string becomes one VIEW element whose attributes are its
                    // key and value pairs, in order.
                    foreach (string refRow in refData)
                    {
                        //refRow is "Key1=value1;Key2=value2...."
                        xWriter.WriteStartElement("VIEW");
                        string[] Splitter = { ";" };
                        // Empty segments are kept, so a trailing ';' yields a piece without '='
                        // and indexing kv[1] throws; the catch then returns false.
                        string[] keyValues = refRow.Split(Splitter, StringSplitOptions.None);
                        foreach (string keyValue in keyValues)
                        {
                            string[] KeyValueSplitter = { "=" };
                            string[] kv = keyValue.Split(KeyValueSplitter, StringSplitOptions.None);
                            // The key is used directly as the attribute name and must therefore be
                            // a valid XML name.
                            xWriter.WriteAttributeString(kv[0], kv[1]);
                        }
                        xWriter.WriteEndElement();
                    }

                    xWriter.WriteEndElement();
                    xWriter.Close();
                }
            }
            catch (Exception err)
            {
                // Logged with the instance ID and file path; the partly written file is left on
                // disk.
                m_logger.Error(string.Format("[{0}]Error occurs while writing result to file {1}", m_InstId, filePath), err);
                // Write errors are logged and reported through the return value, not thrown.
                // ComposeQueryDocs marks the result as not ready.
                return false;
            }
            // Reached only when the whole document was written and closed.
            return true;
        }

        /// <summary>
        /// Builds a one-row "GridTable" reference with the categorized field list, a sort string
        /// and the data TopN. With useDisplayedName the names are translated and sort entries are
        /// bracketed ("[Name] ASC"); without it raw field IDs are used, so the sort string can
        /// serve as a DataView.Sort on the result table. With sorted fields f1 ASC and f2 DESC, the
        /// raw form is "f1 ASC,f2 DESC".
        /// </summary>
        private DataTable GetGirdTableRefView(ref ContentUnit aUnit, bool useDisplayedName)
        {
            DataTable DisplayResultTable = new DataTable("GridTable");
            DisplayResultTable.Columns.Add("CategorizedOrder", typeof(string));
            DisplayResultTable.Columns.Add("SortingString", typeof(string));
            DisplayResultTable.Columns.Add("TopN", typeof(int));
            string order = string.Empty;
            string sortstr = string.Empty;
            // Categorized fields become a comma-joined list, stored in the first column.
            List<ReportField> cField = aUnit.GetCategorizedDataField();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < cField.Count;i++ )
            {
                if (useDisplayedName)
                {
                    sb.Append(m_UTranslator.GetFieldDisplayNameById(cField[i].Name) + ",");
                }
                else
                {
                    sb.Append(cField[i].Name + ",");
                }
            }
            // Only the trailing comma is removed, so an empty field list gives an empty string.
            order = sb.ToString().TrimEnd(',');

            // The same builder is reused for the sort entries, so it is cleared first.
            cField = aUnit.GetSortedDataField();
            sb.Clear();
            for (int i = 0; i < cField.Count; i++)
            {
                if (useDisplayedName)
                {
                    sb.Append(string.Format("[{0}] {1},",m_UTranslator.GetFieldDisplayNameById(cField[i].Name), cField[i].OrderBy));
                }
                else
                {
                    sb.Append(string.Format("{0} {1},", cField[i].Name, cField[i].OrderBy));
                }
            }
            // sortstr is still empty here, so this simply takes the built entries.
            sortstr += sb.ToString();
            // With no sorted field, the first data field is sorted descending by its raw field ID,
            // in both name modes. With no sorted fields and no data fields the string stays empty.
            if (sortstr == string.Empty && aUnit.DataField.Count > 0)
            {
                sortstr = string.Format("{0} {1} ", aUnit.DataField[0].Name, OrderType.DESC);
            }
            else
            {
                sortstr = sortstr.TrimEnd(',');
            }
            // TopN comes from the data properties, the same value the CSV and XML writers use to
            // limit rows.
            Property pInfo = aUnit.GetProperties(FieldType.Data);

            // Column order matters: ComposeQueryDocs reads the sort string from column index 1.
            DataRow dataRow = DisplayResultTable.NewRow();
            dataRow[0] = order;
            dataRow[1] = sortstr;
            dataRow[2] = pInfo.TopN;
            DisplayResultTable.Rows.Add(dataRow);
            return DisplayResultTable;
        }

        /// <summary>
        /// Maps a time group to its grouping functor ID; any other group type yields an empty
        /// string.
        /// </summary>
        private string GetGroupFunctorID(GroupType gType)
        {
            switch (gType)
            {
                case GroupType.Hour:
                    return "FT_GROUP_HOUR";
                case GroupType.Day:
                    return "FT_GROUP_DAY";
                case GroupType.Week:
                    return "FT_GROUP_WEEK";
                case GroupType.Month:
                    return "FT_GROUP_MONTH";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Builds the query job and document for one unit and runs it for the instance's date
        /// range. It reads the engine's result file into qTable with the reader that fits the unit:
        /// grid rows, in-memory time grouping, or summarized values. qTable is null when the engine
        /// reports a failure, exceptions are logged and rethrown, and the return value is the
        /// result file path, or empty on failure.
        /// </summary>
        private string QueryMajorResult(ref ContentUnit aUnit, string docName, out  DataTable qTable)
        {
            m_logger.Info(string.Format("[InstanceID = {0}] START QueryMajorResult(), Query Document Name = {1}",
                        m_InstId, docName));

            //#1.InitializeJob
            QueryJobWrapper job = InitNewQueryJobWrapper(m_tempId, m_Instance.Format, false);

            //#2.1 Initialize query document
            QueryDocWrapper qDoc = InitQueryDocWrapper(docName, aUnit);
            // Column IDs in select order: categories, then series, then data fields or the count
            // alias. The readers match result FIELD elements to columns by this position.
            List<string> selectFieldIDs = new List<string>();

            //#2.2 Add select field
            bool bTimeField = false;
            // Any time field switches the query to raw rows without GROUP BY; grouping and
            // aggregation then happen in memory in ReadTimedResultToTable.
            if (aUnit.TimeFields.Count > 0)
            {
                bTimeField = true;
            }
            try
            {
                // Category fields are selected and, without time fields, grouped on, so the
                // database aggregates per category and series combination.
                for (int cs = 0; cs < aUnit.CategoryCount; cs++)
                {
                    qDoc.AddSelectField(aUnit.GetCategoryFieldAt(cs).Name);

                    //if timefield, convert that field in the groupBy to empty string
                    if (!bTimeField)
                    {
                        // Group-by items are added only when the database does the aggregation.
                        qDoc.AddGroupByItem(aUnit.GetCategoryFieldAt(cs).Name);
                    }
                    selectFieldIDs.Add(aUnit.GetCategoryFieldAt(cs).Name);
                }
                for (int ss = 0; ss < aUnit.SeriesCount; ss++)
                {
                    // Series fields follow the categories in both the select list and the group-by
                    // list, matching the reader column order.
                    qDoc.AddSelectField(aUnit.GetSeriesFieldAt(ss).Name);
                    if (!bTimeField)
                    {
                        qDoc.AddGroupByItem(aUnit.GetSeriesFieldAt(ss).Name);
                    }
                    selectFieldIDs.Add(aUnit.GetSeriesFieldAt(ss).Name);
                }
                //new for topN adhoc
                if (aUnit.ViewID == "CnCDetection_TOP10CncServer")
                {
                    // For this one view a parameter criterion carries the TopN limit. Its value
                    // comes from the category properties for TopN units and from the data
                    // properties for any other type.
                    Criterion criteria = new Criterion();
                    // Each criterion gets a fresh GUID.
                    criteria.Guid = Guid.NewGuid().ToString();
                    criteria.FieldId = "CnCDetection_TOP10CncServer_Param_TopN";
                    criteria.OperatorID = "OP_EQUAL";                   
                    if (ContentType.TopN == aUnit.MyType)
                    {
                        criteria.SetValue(aUnit.GetProperties(FieldType.Category).TopN.ToString());
                    }
                    else
                    {
                        criteria.SetValue(aUnit.GetProperties(FieldType.Data).TopN.ToString());
                    }
                    
                    // The parameter's field type is looked up from the metadata rather than set by
                    // hand.
                    criteria.FieldType = this.m_UMeta.GetFieldTypeByFieldId(criteria.FieldId);
                    criteria.MatchCondition = "AND";
                    List<string> valueKeys = new List<string>();
                    m_UMeta.GetParameterNames(criteria.FieldId, aUnit.ViewID, out valueKeys);
                    // Marks the criterion as a parameter rather than a filter condition.
                    criteria.CriterionType = CriterionType.Parameter.ToString();
                    qDoc.AddCriterion(criteria);
                }
                // Grid tables select raw data fields with no aggregate function, one column per
                // field.
                if (aUnit.MyType == ContentType.DynamicTable)
                {//Grid Table
                    for (int ds = 0; ds < aUnit.DataCount; ds++)
                    {
                        qDoc.AddSelectField(aUnit.GetDataFieldAt(ds).Name);
                        selectFieldIDs.Add(aUnit.GetDataFieldAt(ds).Name);
                    }
                }
                else
                {
                    // Without time fields each data field is aggregated by the database under the
                    // count alias. The functor comes from the first data field's associations at
                    // its FunctorIndex and defaults to FT_COUNT when the metadata lists none; an
                    // index outside that list throws and is rethrown below.
                    if (bTimeField == false)
                    {
                        for (int ds = 0; ds < aUnit.DataCount; ds++)
                        {
                            string mFunctorID = MAGIC_COUNT;
                            List<FunctorInfo> finfo;
                            this.m_UMeta.GetFunctorAssociationsByFieldID(aUnit.GetDataFieldAt(0).Name, out finfo);
                            if (finfo.Count > 0)
                            {
                                mFunctorID = finfo[aUnit.GetDataFieldAt(0).FunctorIndex].FunctorID;
                            }
                            // Every aggregated field uses the same alias, so the reader sees the
                            // aggregate as the TotalCount column.
                            qDoc.AddSelectField(aUnit.GetDataFieldAt(ds).Name, mFunctorID, m_CountAlias);
                            // The alias, not the field ID, is recorded, matching the value column
                            // the summarized reader creates.
                            selectFieldIDs.Add(m_CountAlias);
                        }
                    }
                    else
                    {
                        // With time fields the raw data values are selected;
                        // ReadTimedResultToTable applies the functor itself.
                        for (int ds = 0; ds < aUnit.DataCount; ds++)
                        {
                            qDoc.AddSelectField(aUnit.GetDataFieldAt(ds).Name);
                            selectFieldIDs.Add(aUnit.GetDataFieldAt(ds).Name);
                        }
                    }
                }
                // Duplicate rows are kept, so in-memory counting in ReadTimedResultToTable sees
                // every raw row.
                qDoc.SelectDistinct = false;
                qDoc.EnableScopeSubscription = true;
            }
            catch (Exception err)
            {
                m_logger.Error(string.Format("[InstanceID = {0}] Error occurs during creating query document.", m_InstId), err);
                throw err;
            }
           

            // The job holds this unit's single document; the result is found again by document
            // name.
            job.AddQueryDoc(qDoc);

            //3.Execute job
            string filePath = string.Empty;
            // The translated view name becomes the table name once reading is done.
            string viewName = m_UTranslator.GetViewDisplayNameById(aUnit.ViewID);
            // The readers may rename the table from the file's DisplayName; it is set back to the
            // view name at the end.
            qTable = new DataTable(viewName);
            try
            {
                // Invariant, second-precision strings: the inclusive DateTo ending in .999 is sent
                // as hh:mm:59 of the same second.
                string datefrom = m_Instance.DateFrom.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                string dateto = m_Instance.DateTo.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                // The reader is stored in the field so the catch below can log its failure reason.
                ExecutJob(out m_AdhocQueryReader, ref job, datefrom, dateto);
                // An empty FailReason marks success. On any other outcome qTable is null, which
                // ComposeQueryDocs marks as a query failure.
                if (m_AdhocQueryReader != null && m_AdhocQueryReader.FailReason == string.Empty)
                {
                    // The engine result file for this unit's document is found by document name.
                    filePath = m_AdhocQueryReader.GetResultByName(docName).FilePath;
                    if (aUnit.MyType == ContentType.DynamicTable)
                    {
                        // Grid tables keep row-level data and are read with their TopN row
                        // selection.
                        ReadRegularResultToTable(ref aUnit, filePath, selectFieldIDs.ToArray(), ref qTable);
                    }
                    else
                    {
                        if (bTimeField)
                        {
                            // When DateFrom is the sentinel minimum date, a second in-memory job
                            // fetches the earliest time in the view. Time buckets then start there
                            // instead of at the sentinel.
                            if (m_Instance.DateFrom == m_Mintime)
                            {
                                //Check minnumal time to update time zone.
                                job = InitMemoryQueryJobWrapper(m_InstId, OutputFormat.MEMORY, false);
                                // Fallback if the lookup fails: buckets from DateTo to DateTo,
                                // which GetTimeGroupList turns into a single bucket.
                                m_ActuralDateFromForUnit = m_Instance.DateTo;
                                // Separate document name, so the lookup result can be fetched by
                                // name, for example "doc_0_min".
                                string docName2 = docName + "_min";
                                QueryDocWrapper qDoc2 = InitQueryDocWrapper(docName2, aUnit);
                                string TimeField = m_UMeta.GetTimeKeyByViewID(aUnit.ViewID);
                                // Selects the minimum of the view's time key under the alias
                                // MinTime.
                                qDoc2.AddSelectField(TimeField, "FT_MIN", "MinTime");
                                job.AddQueryDoc(qDoc2);
                                // Overwrites the reader field; the main result was already located
                                // through filePath above.
                                ExecutJob(out m_AdhocQueryReader, ref job, datefrom, dateto);
                                if (m_AdhocQueryReader != null && m_AdhocQueryReader.FailReason == string.Empty)
                                {
                                    using (DataTable minTable = m_AdhocQueryReader.GetResultByName(docName2).GetResultTable())
                                    {
                                        DateTime dtMinResult;
                                        // Any missing, null or unparseable value keeps the DateTo
                                        // fallback; the parse uses the current culture.
                                        if (minTable != null && minTable.Rows.Count > 0
                                                    && minTable.Rows[0][0] != null
                                                    && DateTime.TryParse(minTable.Rows[0][0].ToString(), out dtMinResult))
                                        {
                                            m_ActuralDateFromForUnit = dtMinResult;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Otherwise buckets start at the instance's own DateFrom.
                                m_ActuralDateFromForUnit = m_Instance.DateFrom;
                            }
                            // Groups time values into buckets and aggregates in memory with the
                            // data field's functor.
                            ReadTimedResultToTable(ref aUnit, filePath, selectFieldIDs.ToArray(), ref qTable);
                        }
                        else
                        {
                            // Reads rows the database already aggregated: group columns as text,
                            // the last column as the decimal value.
                            ReadSummarizedResultToTable(ref aUnit, filePath, selectFieldIDs.ToArray(), ref qTable);
                        }
                    }
                    m_logger.Debug(string.Format("[InstanceID = {0}] Execute queryjob Success!! TableName ={1}", m_InstId, qTable.TableName));
                    // Cleared after reading, so ClearResult has nothing to release after a normal
                    // run.
                    m_AdhocQueryReader = null;
                }
                else
                {
                    // A null reader and a reported failure reason are logged separately; both lead
                    // to a null table.
                    if (m_AdhocQueryReader == null)
                    {
                        m_logger.Error(string.Format("[InstanceID = {0}] Error AdhocQueryReader is null", m_InstId));
                    }
                    else
                    {
                        m_logger.Error(string.Format("[InstanceID = {0}] Error reported from AdhocQueryReader: {1}", m_InstId, m_AdhocQueryReader.FailReason));
                    }
                    m_AdhocQueryReader = null;
                    // A null table is how ComposeQueryDocs learns of the failure.
                    qTable = null;
                }
            }
            catch (Exception err)
            {
                // Exceptions from the engine or the readers are logged with the reader's failure
                // reason when one exists, then rethrown.
                if (m_AdhocQueryReader == null)
                {
                    m_logger.Error(string.Format("[InstanceID = {0}] Error AdhocQueryReader is null", m_InstId));
                }
                else
                {
                    m_logger.Error(string.Format("[InstanceID = {0}] Error reported from AdhocQueryReader: {1}", m_InstId, m_AdhocQueryReader.FailReason));
                }
                m_logger.Error(string.Format("[InstanceID = {0}] Error occurred while executed query ", m_InstId), err);
                throw err;
            }
            if (qTable != null)
                qTable.TableName = viewName;
            m_logger.Info(string.Format("[InstanceID = {0}] FINISH QueryMajorResult() , Filepath = {1}", m_InstId, filePath));
            // ComposeQueryDocs does not use the returned path.
            return filePath;
        }
        #region Read Query Result
        /// <summary>
        /// Read Query Result For Grid Table.
        /// </summary>
        /// <param name="sourceFilePah"></param>
        /// <param name="fieldIDs"></param>
        /// <param name="resultTable"></param>
        private void ReadRegularResultToTable(ref ContentUnit aUnit, string sourceFilePah, string[] fieldIDs, ref DataTable resultTable)
        {
            // Reads a grid result in stages. First the TopN collector returns the 0-based row
            // positions to keep. Then typed columns are created, named by field ID and captioned
            // with display names. Finally the file is streamed VIEW, ITEM, FIELD, keeping only
            // listed rows and mapping each FIELD to a column by position.
            m_logger.Info(string.Format("[InstanceID = {0}] START ReadRegularResultToTable(), sourceFilePath = {1}",
                                        m_InstId, sourceFilePah));
            // Counts every ITEM, kept or not, so positions match the collector's index array.
            int rowNumber = 0;
            string strSeverityType = string.Empty;
            // -1 means no severity column; a value of 0 or more marks the column whose codes are
            // replaced by display text.
            int severityColumnIndex = -1;
           
            //read all topN index first
            GridTopNRowIndexCollector tIndexCollector = new GridTopNRowIndexCollector(m_InstId, sourceFilePah, m_UTranslator, m_UMeta);
            // fieldIDs is passed by reference and the columns are built after this call, so they
            // follow any change the collector makes to it.
            Array topNindexArray = tIndexCollector.GetTopNRowIndexArray(ref aUnit, ref fieldIDs);
            // create columns first.
            for (int i = 0; i < fieldIDs.Length; i++)
            {
                Type t;
                //change to apply template xml, not view meta xml if the field is numeric
                if (m_UMeta.GetFunctorAssociationIDByFieldID(fieldIDs[i]) == NUMERIC_FTASS)
                {
                    t = typeof(decimal);
                }
                else if (m_UMeta.GetOperatorAssociationIDByFieldID(fieldIDs[i]) == OP_ASS_DATE_WIZARD)
                {
                    t = typeof(DateTime);
                }
                else
                {
                    t = typeof(string);
                }
                string displayName = m_UTranslator.GetFieldDisplayNameById(fieldIDs[i]);
                // Severity columns stay string because their codes may be replaced by display
                // text.
                if (displayName == TemplateEnhance.ECESeverityColName ||
                    displayName == TemplateEnhance.SeverityColName)
                {
                    t = typeof(string);
                }
                // Columns are named by field ID; the sort string from GetGirdTableRefView relies
                // on these names.
                DataColumn dataCol = resultTable.Columns.Add(fieldIDs[i], t);
                dataCol.Caption = displayName;

                // Severity translation applies only to CSV and HTML output and only to views whose
                // ID is a name defined in ShowSeverityIcon.
                if (m_Instance.Format == OutputFormat.CSV ||
                    m_Instance.Format == OutputFormat.HTML)
                {
                    if (Enum.IsDefined(typeof(ShowSeverityIcon), aUnit.ViewID))
                    {
                        if (dataCol.Caption == TemplateEnhance.ECESeverityColName)
                        {
                            m_logger.DebugFormat("[ReadRegularResultToTable] Found host severity column: {0}, fieldIndex={1}", dataCol.Caption, i);
                            // If both severity captions occur, the later column wins, since one
                            // index and type are kept.
                            severityColumnIndex = i;
                            strSeverityType = "DDI_ECE_Severity";
                        }
                        else if (dataCol.Caption == TemplateEnhance.SeverityColName)
                        {
                            m_logger.DebugFormat("[ReadRegularResultToTable] Found severity column: {0}, fieldIndex={1}", dataCol.Caption, i);
                            severityColumnIndex = i;
                            strSeverityType = "DDI_LogSeverity";
                        }
                    }
                }
            }

             // HttpContext.Current is null outside a web request, so this line needs a running
             // request; the resulting exception is outside the try and is not logged here.
             StringTableXmlWrapper m_StringTable;
            m_StringTable = (StringTableXmlWrapper)XmlUtility.XmlResourceManager.GetStringTableResource
                (System.Web.HttpContext.Current.Server.MapPath("~/App_Data/StringTable.xml"),
                CALLEDOR_MembershipUser.CodePage);

            try
            {
                // FileMode.Open requires the result file to exist; a missing file throws and is
                // logged at debug level below before rethrowing.
                using (XmlTextReader xTextReader = new XmlTextReader(new FileStream(sourceFilePah, FileMode.Open)))
                {
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched.
                    xTextReader.XmlResolver = null;
                    if (xTextReader != null && xTextReader.ReadToDescendant("VIEW"))
                    {
                        if (xTextReader.HasAttributes)
                        {
                            // Replaced by the view name again when QueryMajorResult finishes.
                            resultTable.TableName = xTextReader.GetAttribute("DisplayName");
                        }
                        if (xTextReader.ReadToDescendant("ITEM"))
                        {
                            do
                            {
                                // Array.IndexOf scans the index array once per ITEM.
                                if (Array.IndexOf(topNindexArray, rowNumber) != -1)
                                {
                                    DataRow newRow = resultTable.NewRow();
                                    int colNumber = 0;
                                    if (xTextReader.ReadToDescendant("FIELD"))
                                    {
                                        do
                                        {
                                            // ReadString returns the element's text, or an empty
                                            // string for an empty element.
                                            string value = xTextReader.ReadString();
                                            // Blank values depend on the column type: string gets
                                            // the no-data text, decimal gets 0 and DateTime gets
                                            // DBNull.
                                            if (value.Trim() == string.Empty)
                                            {
                                                Type type = resultTable.Columns[colNumber].DataType;
                                                //if if the type of the result column is string or numeric, set the value to null sting
                                                if (type == typeof(string))
                                                {
                                                    newRow[colNumber] = FactoryResource.NullData;
                                                }
                                                else if (type == typeof(decimal))
                                                {
                                                    newRow[colNumber] = 0;
                                                }
                                                else if (type == typeof(DateTime))
                                                {
                                                    newRow[colNumber] = DBNull.Value;
                                                }
                                            }
                                            else if (severityColumnIndex == colNumber && strSeverityType != string.Empty && m_StringTable != null)
                                            {
                                                // A log severity code 3 is looked up as
                                                // "DDI_LogSeverity_3"; a host severity code 3
                                                // becomes "(3)" followed by the display name of
                                                // "DDI_ECE_Severity_3".
                                                string displayName = string.Empty;
                                                if (strSeverityType == "DDI_LogSeverity")
                                                {
                                                    displayName = m_StringTable.GetDisplayNameByID("DDI_LogSeverity_" + value
                                                                                        , "SLF_PRODUCT_TVCS"
                                                                                        , strSeverityType, CALLEDOR_MembershipUser.CodePage);
                                                }
                                                else if (strSeverityType == "DDI_ECE_Severity")
                                                {
                                                    displayName = "(" + value + ")" + m_StringTable.GetDisplayNameByID("DDI_ECE_Severity_" + value
                                                                                        , "SLF_PRODUCT_TVCS"
                                                                                        , strSeverityType, CALLEDOR_MembershipUser.CodePage);
                                                }
                                                newRow[colNumber] = displayName;
                                            }
                                            else
                                            {
                                                // Text that is not a decimal in a decimal column
                                                // becomes "0": "abc" is stored as 0. Text in a
                                                // DateTime column is converted by the DataRow and
                                                // throws when it cannot be parsed.
                                                decimal t = 0;
                                                if (resultTable.Columns[colNumber].DataType == typeof(decimal) &&
                                                    !decimal.TryParse(value, out t))
                                                {
                                                    m_logger.Debug(string.Format("ReadRegularResultToTable: the innerXml :{0} has change to 0 ", value));
                                                    value = "0";
                                                }

                                                newRow[colNumber] = value;
                                            }
                                            // More FIELD elements than columns make the next
                                            // assignment throw an IndexOutOfRangeException.
                                            colNumber++;
                                        } while (xTextReader.ReadToNextSibling("FIELD"));
                                    }
                                    // Only rows listed by the TopN collector reach the table.
                                    resultTable.Rows.Add(newRow);
                                }
                                // Advanced for every ITEM so the next position check lines up with
                                // the source file.
                                rowNumber++;
                            } while (xTextReader.ReadToNextSibling("ITEM"));
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Logged at debug level only, then rethrown to QueryMajorResult.
                m_logger.Debug(string.Format("[InstanceID = {0}] Error on reading Grid Table result", m_InstId), err);
                throw err;
            }
            m_logger.Info(string.Format("[InstanceID = {0}] Finish ReadRegularResultToTable()", m_InstId));
        }
        /// <summary>
        /// ReadQueryResultQuickVersion (ptt version :) )(XML Version)
        /// </summary>
        /// <param name="sourceFilePah"></param>
        /// <param name="fieldIDs"></param>
        /// <param name="resultTable"></param>
        private void ReadSummarizedResultToTable(ref ContentUnit aUnit, string sourceFilePah, string[] fieldIDs, ref DataTable resultTable)
        {
            // Reads database-aggregated rows. Every field but the last becomes a string column
            // named by its ID, and the last becomes the decimal TotalCount column. With one
            // category, one series and one data field, fieldCount is 3, the two group values fill
            // columns 0 and 1 and the aggregate fills column 2. A row is added only when its last
            // value parses as a decimal.
            m_logger.Info(string.Format("[InstanceID = {0}] START ReadSummarizedResultToTable(), sourceFilePath = {1}",
                                        m_InstId, sourceFilePah));
            // The column count is taken from the unit, not from the number of field IDs passed in.
            int fieldCount = aUnit.SeriesCount + aUnit.CategoryCount + aUnit.DataField.Count;
            int valueCount = fieldCount - 1; //magic number: the last field is couted value
            // With a single field only the value column is created.
            if (fieldCount > 1)
            {
                //All fields(string) are category except the last one (decimal) is data field
                for (int i = 0; i < fieldCount - 1; i++)
                {
                    // Caption is the translated display name; the column name stays the field ID.
                    resultTable.Columns.Add(fieldIDs[i], typeof(string)).Caption = m_UTranslator.GetFieldDisplayNameById(fieldIDs[i]);
                }
            }
            //Add value columns
            resultTable.Columns.Add(m_CountAlias, typeof(decimal)).Caption =  m_CountAlias;

            try
            {
                // Same file handling as the grid reader: the file must exist and external
                // resources are not resolved.
                using (XmlTextReader xTextReader = new XmlTextReader(new FileStream(sourceFilePah, FileMode.Open)))
                {
                    xTextReader.XmlResolver = null;
                    if (xTextReader != null && xTextReader.ReadToDescendant("VIEW"))
                    {
                        if (xTextReader.HasAttributes)
                        {
                            // Replaced by the view name when QueryMajorResult finishes.
                            resultTable.TableName = xTextReader.GetAttribute("DisplayName");
                        }
                        if (xTextReader.ReadToDescendant("ITEM"))
                        {
                            do
                            {
                                // One row per ITEM, added only after its value parses.
                                DataRow newRow = resultTable.NewRow();
                                if (xTextReader.ReadToDescendant("FIELD"))
                                {
                                    int colNumber = 0;
                                    do
                                    {
                                        string tValue = xTextReader.ReadString();
                                        // Empty values become the no-data text before either
                                        // branch below uses them.
                                        if (tValue == string.Empty)
                                        {
                                            tValue = FactoryResource.NullData;
                                        }
                                        // Group values are stored as text.
                                        if (colNumber < valueCount)
                                            newRow[colNumber] = tValue;
                                        else
                                        {
                                            decimal value = 0;
                                            //Check numerical field
                                            if(!decimal.TryParse(tValue, out value))
                                            {
                                                m_logger.Debug(string.Format("[InstanceID = {0}] value of aggregation column  is null. SKIP", m_InstId));
                                                // In a do-while, continue jumps to the
                                                // ReadToNextSibling condition, so the reader still
                                                // advances while this row is dropped.
                                                continue;//Cannot convert SKIP
                                            }
                                            // The aggregate always lands in the value column, and
                                            // adding the row completes it.
                                            newRow[valueCount] = value;
                                            resultTable.Rows.Add(newRow);
                                        }
                                      
                                        colNumber++;
                                    } while (xTextReader.ReadToNextSibling("FIELD"));
                                }
                            } while (xTextReader.ReadToNextSibling("ITEM"));
                        }
                    }
                }
            }
            catch (Exception err)
            {
                m_logger.Debug(string.Format("[InstanceID = {0}] Error on Sumarized result", m_InstId), err);
                throw err;
            }
            m_logger.Info(string.Format("[InstanceID = {0}] Finish ReadSummarizedResultToTable()", m_InstId));
        }

        /// <summary>
        /// Read query result grouped by time.
        /// </summary>
        /// <param name="sourceFilePah"></param>
        /// <param name="fieldIDs"></param>
        /// <param name="resultTable"></param>
        private void ReadTimedResultToTable(ref ContentUnit aUnit, string sourceFilePah, string[] fieldIDs, ref DataTable resultTable)
        {
            // Groups raw rows into time buckets and aggregates them in memory. The key of a row is
            // its group values joined by '$', with time values replaced by bucket labels. FT_SUM
            // adds values, FT_COUNT counts rows and FT_DISTINCT_COUNT counts distinct values per
            // key. Example: rows (L, h1, 5) and (L, h1, 3) give one row with 8 under FT_SUM, 2
            // under FT_COUNT and 2 under FT_DISTINCT_COUNT. Any other functor adds every row as
            // read.
            m_logger.Info(string.Format("[InstanceID = {0}] START ReadTimedResultToTable()",
                                        m_InstId));

            // Bucket tables are kept per column position; non-time positions stay null.
            Dictionary<string, TimeRange>[] timeGrouping = new Dictionary<string, TimeRange>[fieldIDs.Length];

            // The last position is the data field, so it never gets buckets.
            for (int i = 0; i < fieldIDs.Length - 1; i++)
            {
                if (aUnit.TimeFields.ContainsKey(fieldIDs[i]))
                {
                    m_logger.Debug(string.Format("[InstanceID = {0}] Tiime field ={1}.", m_InstId, fieldIDs[i]));
                    // Buckets span from the per-unit start date to the inclusive DateTo.
                    timeGrouping[i] = GetTimeGroupList(aUnit.TimeFields[fieldIDs[i]], m_ActuralDateFromForUnit, m_Instance.DateTo);
                }
            } //for the series grouping field, we guess there is only one time field......

            int fieldCount = aUnit.SeriesCount + aUnit.CategoryCount + aUnit.DataField.Count;
            int valueCount = fieldCount - 1; //magic number: the last field is couted value

            // Same typing rule as the grid reader; with a single field no columns are created at
            // all.
            if (fieldCount > 1)
            {
                //All fields(string) are category except the last one (decimal) is data field
                for (int i = 0; i < fieldCount - 1; i++)
                {
                    //Modifiy for clone new data type
                    Type t;
                    //change to apply template xml, not view meta xml if the field is numeric
                    if (m_UMeta.GetFunctorAssociationIDByFieldID(fieldIDs[i]) == NUMERIC_FTASS)
                    {
                        t = typeof(decimal);
                    }
                    else if (m_UMeta.GetOperatorAssociationIDByFieldID(fieldIDs[i]) == OP_ASS_DATE_WIZARD)
                     {
                          t = typeof(DateTime);
                      }
                      else
                       {
                           t = typeof(string);
                       }


                    // The value column follows the group columns, at index valueCount.
                    resultTable.Columns.Add(fieldIDs[i], t).Caption = m_UTranslator.GetFieldDisplayNameById(fieldIDs[i]);
                }
                //Add value columns
                resultTable.Columns.Add(m_CountAlias, typeof(decimal)).Caption = m_CountAlias;
            }
            //get Functor ID , for  count valide value by grouping
            string s_Caclulate_Functor_ID =MAGIC_COUNT;
            // Functor chosen like the query side: the first data field's association at its
            // FunctorIndex, or FT_COUNT when none is listed.
            List<FunctorInfo> finfo;           
            this.m_UMeta.GetFunctorAssociationsByFieldID(aUnit.GetDataFieldAt(0).Name, out finfo);
            if (finfo.Count > 0)
            {
              s_Caclulate_Functor_ID = finfo[aUnit.GetDataFieldAt(0).FunctorIndex].FunctorID;
            }
          
            m_logger.Debug(string.Format("[InstanceID = {0}] Functor ID ={1}", m_InstId, s_Caclulate_Functor_ID));
            // Keys in the order their rows were added; because rows enter the table only through
            // these branches, a key's list index is also its row index.
            List<string> oldTableList = new List<string>();
            // Key plus value pairs already counted, used only by FT_DISTINCT_COUNT.
            List<string> oldTableList_distinct = new List<string>();
            //distinct count  row checker
            string s_hashrow;
            // Parsed value of the current row for FT_SUM.
            decimal d_sum = 0;

            try
            {
                using (XmlTextReader xTextReader = new XmlTextReader(new FileStream(sourceFilePah, FileMode.Open)))
                {
                    xTextReader.XmlResolver = null;
                    if (xTextReader != null && xTextReader.ReadToDescendant("VIEW"))
                    {
                        if (xTextReader.HasAttributes)
                        {
                            resultTable.TableName = xTextReader.GetAttribute("DisplayName");
                        }

                        if (xTextReader.ReadToDescendant("ITEM"))
                        {
                            do
                            {
                                // A fresh row per ITEM; it is discarded when its key already
                                // exists and the existing row is updated instead.
                                DataRow newRow = resultTable.NewRow();
                                // Group key built field by field, for example
                                // "bucketLabel$host1$".
                                string sTempUnion = string.Empty;
                                string tempValue = string.Empty;
                                if (xTextReader.ReadToDescendant("FIELD"))
                                {
                                    int colNumber = 0;
                                    do
                                    {
                                        // Group fields come first and the data value last,
                                        // matching the select order.
                                        tempValue = xTextReader.ReadString();

                                        if (colNumber < valueCount)
                                        {
                                            //if we must grouping by time.. do some convert here
                                            if (resultTable.Columns[colNumber].DataType == typeof(DateTime))
                                            {
                                                // DateTime.Parse uses the current culture and throws
                                                // on empty or unparseable text; the bucket label is
                                                // stored instead of the raw time.
                                                string gtime = GetMatchTime(ref timeGrouping[colNumber], aUnit.TimeFields[fieldIDs[colNumber]], DateTime.Parse(tempValue));
                                                newRow[colNumber] = gtime;
                                                // The label goes into the key, so rows in the same
                                                // bucket share a key.
                                                sTempUnion += gtime + "$";//Convert time to union 
                                            }
                                            else
                                            {
                                                // Non-time group values go into the key as read.
                                                newRow[colNumber] = tempValue;
                                                sTempUnion += tempValue + "$";//Convert time to union 
                                            }
                                        }
                                        else
                                        {
                                            switch (s_Caclulate_Functor_ID)
                                            {
                                                // A value that does not parse adds nothing; continue
                                                // moves to the next FIELD through the loop
                                                // condition.
                                                case "FT_SUM":
                                                    if (!decimal.TryParse(tempValue, out d_sum))
                                                    {
                                                        m_logger.Debug(string.Format("[InstanceID = {0}] value of aggregation column  is null. SKIP", m_InstId));
                                                        continue; //Cannot convert SKIP
                                                    }
                                                    // Contains and IndexOf each scan the key list, so
                                                    // each row costs time proportional to the number of
                                                    // groups so far.
                                                    if (oldTableList.Contains(sTempUnion))
                                                    {
                                                        int rowindex = oldTableList.IndexOf(sTempUnion);
                                                        newRow = resultTable.Rows[rowindex];
                                                        // Adds to the stored total of the existing group
                                                        // row.
                                                        newRow[valueCount] = (decimal)newRow[valueCount] + d_sum;
                                                    }
                                                    else
                                                    {
                                                        // Key and row are added together to keep list and
                                                        // row indexes aligned.
                                                        oldTableList.Add(sTempUnion);
                                                        newRow[valueCount] = d_sum;
                                                        resultTable.Rows.Add(newRow);
                                                    }
                                                    break;
                                                // Counts the row whatever its value, including empty
                                                // or non-numeric values.
                                                case "FT_COUNT":
                                                    if (oldTableList.Contains(sTempUnion))
                                                    {
                                                        int rowindex = oldTableList.IndexOf(sTempUnion);
                                                        newRow = resultTable.Rows[rowindex];
                                                        newRow[valueCount] = (decimal)newRow[valueCount] + 1;
                                                    }
                                                    else
                                                    {
                                                        oldTableList.Add(sTempUnion);
                                                        newRow[valueCount] = 1;
                                                        resultTable.Rows.Add(newRow);
                                                    }
                                                    break;
                                                case "FT_DISTINCT_COUNT":
                                                    // Key plus raw value: "L$h1$" with value "5" gives
                                                    // "L$h1$5", so a second 5 in the same group is
                                                    // ignored.
                                                    s_hashrow = sTempUnion + tempValue;
                                                    if (oldTableList_distinct.Contains(s_hashrow)) //already count ,do nothing , skip
                                                    {
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        if (oldTableList.Contains(sTempUnion))
                                                        {
                                                            int rowindex = oldTableList.IndexOf(sTempUnion);
                                                            newRow = resultTable.Rows[rowindex];
                                                            newRow[valueCount] = (decimal)newRow[valueCount] + 1;
                                                        }
                                                        else
                                                        {
                                                            oldTableList.Add(sTempUnion);
                                                            newRow[valueCount] = 1;
                                                            resultTable.Rows.Add(newRow);
                                                        }
                                                        // Recorded after counting so repeats of this value
                                                        // in the group are skipped.
                                                        oldTableList_distinct.Add(s_hashrow);
                                                    }
                                                    break;
                                                // Other functors leave the value column unset here;
                                                // the row is added after all fields are read.
                                                default:
                                                    break;
                                            }
                                        }
                                        colNumber++;
                                    } while (xTextReader.ReadToNextSibling("FIELD"));
                                }
                                // Aggregating functors already added or updated their row; for any
                                // other functor each ITEM is added as a row with its value column
                                // left null.
                                switch (s_Caclulate_Functor_ID)
                                {
                                    case "FT_SUM":
                                    case "FT_COUNT":
                                    case "FT_DISTINCT_COUNT":
                                        break;
                                    default:
                                        resultTable.Rows.Add(newRow);
                                        break;
                                }
                            } while (xTextReader.ReadToNextSibling("ITEM"));
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Logged at debug level only, then rethrown to QueryMajorResult.
                m_logger.Debug(string.Format("[InstanceID = {0}] Error on Sumarized result", m_InstId), err);
                throw err;
            }
            m_logger.Info(string.Format("[InstanceID = {0}] Finish ReadTimedResultToTable()",
                                        m_InstId));
        }
        #endregion

        /// <summary>
        /// Creates a job like InitNewQueryJobWrapper but sets no result file path; QueryMajorResult
        /// reads its result through GetResultTable.
        /// </summary>
        private QueryJobWrapper InitMemoryQueryJobWrapper(string jobID, OutputFormat fileformat, bool hasTranslator)
        {
            m_logger.Info(string.Format("[InstanceID = {0}] START InitMemoryQueryJobWrapper()", m_InstId));
            QueryJobWrapper job = AdHocQuery.AdHocQuery.CreateJob(jobID);
            //Config DBConnection
            string ProviderName;
            // Connection string and provider name come from the same key of the connection-string
            // reader.
            job.DBProfile_ConnectionString = m_iConnStr.GetConnectionString(m_iConnStr.ConnStrKey, out ProviderName);
            job.DBProfile_ProviderName = ProviderName;
            job.ResultSerializerType = ResultSerializeType.XML;
            if (hasTranslator)
            {
                // A translator is attached only on request; the shown callers pass false.
                job.ITranslator = m_UTranslator;
            }
            return job;
        }

        /// <summary>
        /// Creates a job on the instance's connection whose XML result path is the export folder
        /// plus the job ID and ".xml". Every unit of a template uses the template ID as job ID and
        /// so shares this path; the readers locate their own file by document name.
        /// </summary>
        private QueryJobWrapper InitNewQueryJobWrapper(string jobID, OutputFormat fileformat, bool hasTranslator)
        {
            m_logger.Info(string.Format("[InstanceID = {0}] START InitNewQueryJobWrapper()", m_InstId));
            QueryJobWrapper job = AdHocQuery.AdHocQuery.CreateJob(jobID);
            //Config DBConnection
            string ProviderName;
            job.DBProfile_ConnectionString = m_iConnStr.GetConnectionString(m_iConnStr.ConnStrKey, out ProviderName);
            job.DBProfile_ProviderName = ProviderName;

            // Result path in the per-instance folder, for example "…\<instance ID>\5.xml" for
            // template 5.
            job.ResultSerializerFilePath = m_strQueryResultExportDir + jobID + ".xml";
            job.ResultSerializerType = ResultSerializeType.XML;
            if (hasTranslator)
            {
                job.ITranslator = m_UTranslator;
            }
            return job;
        }

        /// <summary>
        /// Hourly buckets are labeled by start time and all other buckets by start day; the labels
        /// are the bucket dictionary keys.
        /// </summary>
        private string GetTimeLabel(GroupType gType, TimeRange pair)
        {

            if (gType == GroupType.Hour)
            {
                return pair.StartTime;
            }
            else
            {
                return pair.StartDay;
            }
        }

        /// <summary>
        /// Splits from..to into consecutive half-open buckets [Start, End) keyed by label, with the
        /// last bucket ending at to. Example for Month, from mid-month of month M to the 10th of
        /// month M+2: [1st of M, 1st of M+1), [1st of M+1, 1st of M+2) and [1st of M+2, to). Two
        /// buckets with the same label make Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, TimeRange> GetTimeGroupList(GroupType type, DateTime from, DateTime to)
        {
            m_logger.Info(string.Format("[InstanceID = {0}] START GetTimeGroupList(), GroupType = {1}, Time range From {2} to {3}",
                                            new object[] { m_InstId, type, from.ToString(), to.ToString() }));

            Dictionary<string, TimeRange> result = new Dictionary<string, TimeRange>();
            DateTime tempDate = from;
            switch (type)
            {
                case GroupType.Hour:
                    // Hour alignment removes the minutes only; seconds and milliseconds stay as
                    // they were.
                    tempDate = tempDate.AddMinutes(-tempDate.Minute);
                    break;
                case GroupType.Day:
                    tempDate = tempDate.Date;
                    break;
                case GroupType.Week:
                    // Week alignment steps back to the preceding Sunday at midnight, since
                    // DayOfWeek counts from Sunday as 0: a Wednesday 14:00 becomes the Sunday
                    // before at 00:00.
                    tempDate = tempDate.AddDays(-(int)tempDate.DayOfWeek).Date;
                    break;
                case GroupType.Month:
                    // Month alignment moves to the first of the month at midnight.
                    tempDate = new DateTime(tempDate.Year, tempDate.Month, 1);
                    break;
            }
            m_logger.Info(string.Format("[InstanceID = {0}] Start from check point ={1}  ", m_InstId, tempDate.ToString()));

            string label;
            TimeRange pair = new TimeRange();

            // Each pass labels the current bucket start and then advances it.
            do
            {
                pair = new TimeRange();
                pair.Start = tempDate;
                label = GetTimeLabel(type, pair);
                if (type == GroupType.Month)
                {
                    // Months advance by calendar month, so bucket lengths follow the month
                    // lengths.
                    tempDate = tempDate.AddMonths(1);
                }
                else
                {
                    // Other groups advance by as many hours as the group type's integer value.
                    tempDate = tempDate.AddHours((int)type);
                }
                // The bucket that would reach to is not added here; the code after the loop closes
                // it at to.
                if (tempDate >= to) break;
                pair.End = tempDate;
                result.Add(label, pair);
            } while (tempDate < to);
            // Closes the final bucket at to. When from and to fall in one bucket, as in the
            // DateTo-to-DateTo fallback, this is the only bucket.
            pair.End = to;
            result.Add(label, pair);

            m_logger.Info(string.Format("[InstanceID = {0}] FINISH GetTimeGroupList() ", m_InstId));

            return result;
        }

        /// <summary>
        /// Returns the label of the first bucket with Start &lt;= target &lt; End, scanning in
        /// dictionary order. Values outside every bucket, such as a value equal to the final End,
        /// fall back to the target formatted with the report date-time pattern.
        /// </summary>
        private string GetMatchTime(ref Dictionary<string, TimeRange> __TimeGrouping, GroupType type, DateTime target)
        {
            foreach (string timeKey in __TimeGrouping.Keys)
            {
                TimeRange range = __TimeGrouping[timeKey];
                string SrcTime, EndTime;

                if (type == GroupType.Hour)
                {
                    SrcTime = range.StartTime;
                    EndTime = range.EndTime;
                }
                else
                {
                    SrcTime = range.StartDay;
                    EndTime = range.EndDay;
                }

                // The bounds are compared as DateTime values.
                if (target.CompareTo(range.Start) >= 0 && target.CompareTo(range.End) < 0)
                {
                    return timeKey;
                }
            }
            // The fallback text becomes its own group key in ReadTimedResultToTable.
            return target.ToString(FactoryResource.ReportDateTimePattern);

        }

        /// <summary>
        /// Builds a DataView sort string from the category and series settings, copies the table
        /// with date-marked columns converted to DateTime so they sort by time, and returns a
        /// sorted copy. The value column sits at index CategoryCount + SeriesCount. Example: one
        /// category sorted on value DESC and one plain series sorted ASC give "[TotalCount] DESC,
        /// [series column] ASC".
        /// </summary>
        private DataTable GetSortedQueryResult(ref ContentUnit aUnit, ref DataTable aTable)
        {
            m_logger.Info(string.Format("[InstanceID = {0}] START SortingQueryResult() ", m_InstId));
            Property propertyCat = aUnit.GetProperties(FieldType.Category);
            int fieldCount = aUnit.CategoryCount + aUnit.SeriesCount;
            string sortString = string.Empty;
            // Category sorting applies only when a sorted field type is set and there are category
            // columns.
            if (propertyCat.SortedFieldType != FieldType.Unknown && aUnit.CategoryCount > 0)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < aUnit.CategoryCount; i++)
                {
                    if (aUnit.CategoryField[i].GroupType != GroupType.None)
                    {
                        // Time-grouped category columns are always sorted ascending, whatever the
                        // configured order.
                        sb.Append(string.Format(" [{0}] {1},", aTable.Columns[i].ColumnName, "ASC"));
                    }
                    else
                    {
                        if (propertyCat.TypeOfSortedOn == SortedOn.Value)
                        {
                            // Sorting on value uses the aggregate column with the category's
                            // configured order.
                            sb.Append(string.Format(" [{0}] {1},", aTable.Columns[fieldCount].ColumnName, propertyCat.OrderBy.ToString()));
                        }
                        else
                        {
                            sb.Append(string.Format(" [{0}] {1},", aTable.Columns[i].ColumnName, propertyCat.OrderBy.ToString()));
                        }
                    }
                }
                sortString = sb.ToString();
            }


            // Series columns follow the categories, at index CategoryCount plus the series
            // position.
            Property propertySeries = aUnit.GetProperties(FieldType.Series);
            if (propertySeries.SortedFieldType != FieldType.Unknown && aUnit.SeriesCount > 0)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < aUnit.SeriesCount; i++)
                {
                    // Plain series fields sort on their own column.
                    if (aUnit.SeriesField[i].GroupType == GroupType.None)
                    {
                        sb.Append(string.Format(" [{0}] {1},", aTable.Columns[aUnit.CategoryCount + i].ColumnName, propertySeries.OrderBy.ToString()));
                    }
                    else
                    {
                        if (propertySeries.TypeOfSortedOn == SortedOn.Value)
                        {
                            // A time-grouped series sorts on the value column only when the
                            // categories do not already sort on it.
                            if (propertyCat.TypeOfSortedOn != SortedOn.Value)
                            {
                                sb.Append(string.Format(" [{0}] {1},", aTable.Columns[fieldCount].ColumnName, propertySeries.OrderBy.ToString()));
                            }
                        }
                        else
                        {
                            sb.Append(string.Format(" [{0}] {1},", aTable.Columns[aUnit.CategoryCount + i].ColumnName, propertySeries.OrderBy.ToString()));
                        }
                    }
                }
                sortString += sb.ToString();
            }

            // An empty sort string leaves DataView in its original order.
            sortString = sortString.TrimEnd(',');
            m_logger.Debug(string.Format("[InstanceID = {0}] Sorting string = {1} ", m_InstId, sortString));
            DataTable Result = new DataTable(aTable.TableName);

            // The copy with date conversion is made only when there are rows; an empty table is
            // sorted as it is.
            if (aTable.Rows.Count > 0)
            {
                for (int i = 0; i < aTable.Columns.Count; i++)
                {
                    DataColumn aColumn;
                    //if this field is an time field======
                    if (m_UMeta.GetOperatorAssociationIDByFieldID(aTable.Columns[i].ColumnName) == OP_ASS_DATE_WIZARD)
                    {
                        aColumn = new DataColumn(aTable.Columns[i].ColumnName, typeof(DateTime));
                    }
                    else
                    {
                        aColumn = new DataColumn(aTable.Columns[i].ColumnName, aTable.Columns[i].DataType);
                    } //=======================
                    aColumn.Caption = aTable.Columns[i].Caption;
                    Result.Columns.Add(aColumn);
                    m_logger.Debug(string.Format("[InstanceID = {0}] Column  Name  = {1}, Type ={2} ", m_InstId, aColumn.ColumnName, aColumn.DataType.ToString()));
                }

                for (int i = 0; i < aTable.Rows.Count; i++)
                {
                    DataRow row = aTable.Rows[i];
                    DataRow newRow = Result.NewRow();
                    for (int j = 0; j < aTable.Columns.Count; j++)
                    {

                        if (Result.Columns[j].DataType == typeof(DateTime))
                        {
                            DateTime dtValue;
                            // Parsing uses the current culture; text that fails, the no-data text
                            // included, becomes DBNull and sorts as null.
                            if (DateTime.TryParse(row[j].ToString(), out dtValue))
                            {
                                newRow[j] = dtValue;
                            }
                            else
                            {
                                newRow[j] = DBNull.Value;
                            }

                        }
                        else
                        {
                            // Other values are copied unchanged into a column of the same type.
                            newRow[j] = row[j];
                        }
                    }
                    Result.Rows.Add(newRow);
                }
                // ToTable returns a new table in the sorted order; the caller replaces its
                // reference with it.
                DataView dataSorted = new DataView(Result);
                dataSorted.Sort = sortString;
                return dataSorted.ToTable();
            }
            else
            {
                // Without rows only the column layout matters, so the sort is applied to the
                // original table.
                DataView dataSorted = new DataView(aTable);
                dataSorted.Sort = sortString;
                return dataSorted.ToTable();
            }
        }

        /// <summary>
        /// Replaces raw values with display names in translatable columns and skips the no-data
        /// text. When the color table handles a column and rows exist, a Color column is added and
        /// filled from each row's status code before that code is translated. float and double
        /// values go through decimal before lookup so their text matches the translation keys.
        /// </summary>
        private void TranslateResultResultTable(ref DataTable resultTable)
        {
            bool hasColorCode = false;
            // Holds each column's color-table index, or -1; it is sized before the Color column
            // exists.
            int[] haveTransColumnArray = new int[resultTable.Columns.Count];
            // The translatable flag list is a field reused by every call, so it must be emptied
            // first.
            m_isTransColumnArray.Clear();
            for (int i = 0; i < resultTable.Columns.Count; i++)
            {
                DataColumn aCol = resultTable.Columns[i];
                haveTransColumnArray[i] = -1;

                if (m_ColorTabChart.bIsHandledCategory(aCol.ColumnName))
                {
                    hasColorCode = true;
                    // The index selects the status-to-color map used for this column.
                    haveTransColumnArray[i] = m_ColorTabChart.IndexForCategoryName(aCol.ColumnName);
                }
                // One flag per column, in column order, so flag index equals column index.
                m_isTransColumnArray.Add(m_UTranslator.IsTranslatableField(aCol.ColumnName));
            }

            if (hasColorCode)
            {
                // The Color column is added only when there are rows to fill.
                if (resultTable.Rows.Count > 0)
                {
                    resultTable.Columns.Add("Color");
                    // A false flag for Color keeps the flags aligned with the columns and stops
                    // the loop before it reads the shorter color index array at that position.
                    m_isTransColumnArray.Add(false);
                }
                foreach (DataRow aRow in resultTable.Rows)
                {
                    for (int i = 0; i < resultTable.Columns.Count; i++)
                    {
                        // DBNull passes this check as an empty string and is sent for translation.
                        if (m_isTransColumnArray[i] && (aRow[i].ToString() != FactoryResource.NullData))
                        {
                            if (haveTransColumnArray[i] != -1)
                            {
                                // The status code must convert to an integer; a non-numeric value
                                // throws a FormatException, which reaches Execute's caller.
                                string ColorValue = m_ColorTabChart.GetColorMapForStatus(haveTransColumnArray[i], Convert.ToInt32(aRow[i]));
                                // An empty color leaves the row's Color cell unset.
                                if (ColorValue != "")
                                {
                                    aRow["Color"] = ColorValue;
                                }
                            }
                            string sValue = string.Empty;
                            Type type = aRow[i].GetType();
                            if (type == typeof(float) || type == typeof(double))
                            {
                                decimal temp = Convert.ToDecimal(aRow[i]);
                                sValue = temp.ToString();
                            }
                            else
                            {
                                sValue = aRow[i].ToString();
                            }
                            // Stored back into the same cell; a string column takes the display
                            // name as it is.
                            aRow[i] = m_UTranslator.GetValueDisplayNameByValue(resultTable.Columns[i].ColumnName, sValue);
                        }
                    }
                }
            }
            else
            {
                // Same translation without color handling.
                foreach (DataRow aRow in resultTable.Rows)
                {
                    for (int i = 0; i < resultTable.Columns.Count; i++)
                    {
                        if (m_isTransColumnArray[i] && (aRow[i].ToString() != FactoryResource.NullData))
                        {
                            string sValue = string.Empty;
                            Type type = aRow[i].GetType();
                            if (type == typeof(float) || type == typeof(double))
                            {
                                decimal temp = Convert.ToDecimal(aRow[i]);
                                sValue = temp.ToString();
                            }
                            else
                            {
                                sValue = aRow[i].ToString();
                            }
                            aRow[i] = m_UTranslator.GetValueDisplayNameByValue(resultTable.Columns[i].ColumnName, sValue);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Translatable flag per column of the table last passed to TranslateResultResultTable,
        /// Color column included.
        /// </summary>
        private List<bool> m_isTransColumnArray = new List<bool>();
        #endregion
        /// <summary>
        /// force to clean reader result(file, SQL table...),
        /// shoud be call at the end of report create operation to reduce the volume of stored data
        /// </summary>
        public void ClearResult()
        {
            // Releases the engine results only while a reader is still held; QueryMajorResult
            // clears the reference after each success or reported failure, so a reader remains
            // only when an exception ended the query step.
            if (m_AdhocQueryReader != null)
            {
                m_AdhocQueryReader.ClearAllResult();
            }
        }
        #region Common variables
        /// <summary>
        /// Field separator for CSV output; a tab, so values with commas need no quoting.
        /// </summary>
        protected string m_StrToken = "\t";
        #endregion
    }
    #endregion
}
