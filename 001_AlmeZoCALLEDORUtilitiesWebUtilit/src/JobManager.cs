/*
 * Runs a job of query documents against the database and gathers each document's outcome into a
 * QueryResultReader. Execute picks one handler by the job's serializer type. Direct results are
 * kept as in-memory tables; CSV, XML and Excel results are written to one file per document by a
 * serializer; XLS template results are rendered into one file per document. Each handler walks the
 * documents in order: it runs the pre-processor, builds the command with getCommandByDoc, then
 * executes it, and a failure caught in those steps marks the reader failed, clears its results and
 * ends the loop. After the loop each handler sends the collected view tuples to
 * CALLEDORBifHelper.BatchUpdateBIFInfo, even when the loop ended early. The row limits set at
 * construction are used only by the direct handler, which may rewrite the SQL into a smaller
 * preview query.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.IO;
using log4net;
using System.Linq;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public class JobManager
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(JobManager));

        /// <summary>
        /// Row limit for direct queries; 0 turns the size check off entirely, and the parameterless
        /// constructor leaves it at 0.
        /// </summary>
        private int m_maxRecordSize;
        /// <summary>
        /// Number of rows kept when a direct query is cut down to a preview; the SQL asks for one
        /// more row than this, and that extra row shows that more data exists.
        /// </summary>
        private int m_previewRecordSize = 0;

        /// <summary>
        /// Turns a query document into SQL text plus parameters; it is used only through
        /// getCommandByDoc.
        /// </summary>
        private IQueryCommandCreator m_queryCmdCreator;
        /// <summary>
        /// Runs the pre-processors and the three kinds of query (direct, serialized, template) for
        /// all handlers.
        /// </summary>
        private QueryCommandExecutor m_cmdExecutor;

        /// <summary>
        /// Reads log4net settings from the application configuration and leaves both limits at 0,
        /// so direct queries run with no size check and no preview rewrite.
        /// </summary>
        public JobManager()
        {
            log4net.Config.XmlConfigurator.Configure();
            m_logger.Debug("a job manager is created");

            m_queryCmdCreator = new TSQLQueryCommandCreator();

            m_cmdExecutor = new QueryCommandExecutor();

            m_maxRecordSize = 0;
            m_previewRecordSize = 0;

        }

        /// <summary>
        /// Reads log4net settings from the given file and builds the command creator from the
        /// logical and physical schema files. A maxRecordSize of 0 disables the size check in
        /// directQueryJobHandler whatever previewSize is.
        /// </summary>
        public JobManager(string metaFilePath, string schemaFilePath, string log4netCfgFilePath, int maxRecordSize, int previewSize)
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo(log4netCfgFilePath));
            m_logger.Debug("a job manager is created with given configuration");
            m_logger.Debug("logical schema = " + metaFilePath);
            m_logger.Debug("physical schema = " + schemaFilePath);

            m_queryCmdCreator = new TSQLQueryCommandCreator(metaFilePath, schemaFilePath);

            m_cmdExecutor = new QueryCommandExecutor();

            m_maxRecordSize = maxRecordSize;

            // The clamp keeps the preview TOP (preview + 1) no larger than max + 1, so the
            // preview never fetches more than max + 1 rows.
            m_previewRecordSize = (previewSize < maxRecordSize ? previewSize:maxRecordSize);
            m_logger.Debug("m_maxRecordSize = maxRecordSize = " + m_maxRecordSize);
        }

        /// <summary>
        /// Hands the job to one handler by serializer type and logs the outcome. The returned
        /// reader holds either the per-document results or, after a failure, Succeed false with the
        /// failing document's name and reason and no results.
        /// </summary>
        public QueryResultReader Execute(QueryJobWrapper jobWrapper)
        {
            m_logger.Info("Executing job...");
            m_logger.Info("job id = " + jobWrapper.JobID);
            m_logger.Info("serializer type = " + jobWrapper.ResultSerializerType);
            m_logger.Info("total query document count = " + jobWrapper.DocumentCount);

            QueryResultReader reader = null;
            // CSV, XML and EXCEL share the file serializer path; any other value gets a failed
            // reader instead of an exception.
            switch (jobWrapper.ResultSerializerType)
            {
                case ResultSerializeType.DIRECT:
                    {
                        reader = directQueryJobHandler(jobWrapper);
                    }
                    break;
                case ResultSerializeType.CSV:
                case ResultSerializeType.XML:
                case ResultSerializeType.EXCEL:
                    {
                        reader = serializeQueryJobHandler(jobWrapper);
                    }
                    break;
                case ResultSerializeType.XLS_TEMPLATE:
                    {
                        reader = templateRenderQueryJobHandler(jobWrapper);
                    }
                    break;
                default:
                    {
                        reader = noSupportJobHandler(jobWrapper);
                    }
                    break;
            }

            if (reader == null)
                m_logger.Error("result reader is null");
            else
            {
                m_logger.Info("Job finished..." + reader.Succeed + "( job id = " + jobWrapper.JobID + " )");

                dumpResultInfo(reader);
            }

            return reader;
        }

        public void AsyncExecute(QueryJobWrapper jobWrapper)
        {
            throw new Exception("this method is not implemented yet.");
        }

        public void Cancel()
        {

        }

        /// <summary>
        /// Builds a failed reader with an empty document name, because the failure belongs to the
        /// whole job rather than to one document.
        /// </summary>
        private QueryResultReader noSupportJobHandler(QueryJobWrapper jobWrapper)
        {
            QueryResultReader reader = new QueryResultReader(jobWrapper.JobID);
            setFailJobInfo(reader, string.Empty, "Unsupported Seralize Type: " + jobWrapper.ResultSerializerType.ToString());

            return reader;
        }

        /// <summary>
        /// Runs each document and keeps its rows in memory as a DataTable named after the view ID.
        /// When m_maxRecordSize is nonzero, a document whose result could exceed the limit is
        /// rewritten to fetch m_previewRecordSize + 1 rows. The extra row is then dropped, and the
        /// result records an expected size so callers can tell the data is partial.
        /// </summary>
        private QueryResultReader directQueryJobHandler(QueryJobWrapper jobWrapper)
        {
            m_logger.Info("directQueryJobHandler");
            QueryResultReader reader = new QueryResultReader(jobWrapper.JobID);

            // Collects (kind, view ID, null, user GUID) tuples for each document that got past
            // command building; they are sent in one batch after the loop.
            List<Tuple<string, string, string, string>> TIDHeadList = new List<Tuple<string, string, string, string>>();

            foreach (QueryDocWrapper docWrapper in jobWrapper.GetAllQueryDocWrapper())
            {
                #region log the doc id

                m_logger.Info("Executing document ...");
                m_logger.Info("document name : " + docWrapper.Name);
                m_logger.Info("document guid : " + docWrapper.Guid);
                m_logger.Info("document owner guid : " + docWrapper.UserGuid);

                #endregion

                QueryCommand qCmd = null;
                string errMsg = null;

                //select top n
                if (jobWrapper.ResultSerializerType == ResultSerializeType.EXCEL || jobWrapper.ResultSerializerType == ResultSerializeType.CSV)
                {
                    docWrapper.ResultType = "WFExport";
                    m_logger.DebugFormat("[directQueryJobHandler]select top = {0}, Function Type = {1}", docWrapper.SelectTopN, docWrapper.FunctionType);
                }

                // execute pre-processors with prior order
                try
                {
                    // The pre-processor output is stored on the document before the command is
                    // built, so GetQueryCommand can see it. A throw here fails the whole job and
                    // skips the remaining documents, because the break leaves the foreach and not
                    // just this try.
                    docWrapper.Appendix = m_cmdExecutor.ExecutePreProcessor(docWrapper, jobWrapper.DBProfile_ConnectionString);
                    m_logger.DebugFormat("JobManager: >>directQueryJobHandler: ExecutePreProcessor={0}", docWrapper.Appendix);
                }
                catch (Exception e)
                {
                    m_logger.Fatal(e.GetType().ToString() + " : " + e.Message);
                    setFailJobInfo(reader, docWrapper.Name, e.Message);
                    break; // just break
                }

                #region get executable query command

                bool hasQueryError = !getCommandByDoc(docWrapper, jobWrapper.DBProfile_ConnectionString, out qCmd, out errMsg);

                if (hasQueryError)
                {
                    m_logger.Error(errMsg);
                    setFailJobInfo(reader, docWrapper.Name, errMsg);
                    break; // just break
                }

                #endregion                

                int wFQueryCount = 0;
                // An empty string means there is no count. Anything else goes to int.Parse, which
                // throws for null or non-numeric text, and this call sits outside any try, so that
                // exception leaves Execute.
                if (docWrapper.WFQueryCount != "")
                    wFQueryCount = int.Parse(docWrapper.WFQueryCount);

                m_logger.Debug("original document sql : " + qCmd.CommandText);

                TIDHeadList.Add(new Tuple<string, string, string, string>("ADHocQuery", docWrapper.ViewID, null, docWrapper.UserGuid));
                // Line-of-business documents get a second tuple for the same view and user.
                if (docWrapper.QueryProductScope == QueryDoc_ProductScope.QueryDoc_ProductScope_LineOfBusiness)
                {
                    TIDHeadList.Add(new Tuple<string, string, string, string>("ADHocQueryWivInventoryGroup", docWrapper.ViewID, null, docWrapper.UserGuid));
                }

                #region check expected result size

                // queryCountTime stays 0 in this method; it is only logged and copied into the
                // result.
                int expectedSize = 0;
                double queryCountTime = 0;//seconds

                bool needCheckMaxSize = false;
                bool needSetMaxSize2Query = false;

                m_logger.Debug("m_maxRecordSize = " + m_maxRecordSize);

                // Case choice with max 100. SelectTopN 500 expects 500 and goes to preview.
                // SelectTopN 0 with no count is unbounded, so it goes to preview and its expected
                // size is fixed after the query. With SelectTopN at most 100, a count of 300
                // expects 300 and goes to preview, while a count of 80 expects 80 and runs as is.
                // SelectTopN 40 with no count expects 40 and runs as is.
                if (0 != m_maxRecordSize)
                {
                    m_logger.Debug("checking result size ...");

                    if (docWrapper.SelectTopN > m_maxRecordSize)
                    {
                        expectedSize = docWrapper.SelectTopN;
                        needCheckMaxSize = true;
                    }
                    else if (docWrapper.SelectTopN == 0 && wFQueryCount == 0)
                    {
                        needSetMaxSize2Query = true;
                        needCheckMaxSize = true;
                    }
                    else if (wFQueryCount > 0)
                    {
                        expectedSize = wFQueryCount;
                        if (expectedSize > m_maxRecordSize)
                            needCheckMaxSize = true;
                    }
                    else
                    {
                        expectedSize = docWrapper.SelectTopN;
                    }

                    m_logger.Debug("expected result size = " + expectedSize.ToString());
                    m_logger.Debug("checking time(seconds) = " + queryCountTime.ToString());
                }
                #endregion of count

                #region execute query

                if (needCheckMaxSize)
                {
                    m_logger.InfoFormat("Preview mode: select top {0}", m_previewRecordSize.ToString());
                    // SelectTopN is updated on the document, but the command text was already
                    // built, so the row cap takes effect only through the SQL rewrite on the next
                    // line.
                    docWrapper.SelectTopN = m_previewRecordSize;
                    qCmd.CommandText = getPreviewModeSQLString(qCmd.CommandText);

                }
                dumpQueryCommand(qCmd);

                DataTable dataTable = null;
                double timespan = 0;
                int rowCount = 0;
                try
                {
                    // DoDirectQuery fills dataTable and returns the query time that is logged in
                    // seconds; any exception fails the job and ends the loop, as in the earlier
                    // steps.
                    timespan = m_cmdExecutor.DoDirectQuery(qCmd, out dataTable);
                    // Name the table with the view ID so that later processing can identify it.
                    dataTable.TableName = docWrapper.ViewID;
                    if (dataTable != null)
                    {
                        // rowCount is taken before the extra preview row is removed, so in preview
                        // mode it can be one more than the rows kept.
                        rowCount = dataTable.Rows.Count;

                        // Removes only the single row at index m_previewRecordSize. With max 100,
                        // preview 50 and 51 rows fetched, the extra 51st row is dropped and 50
                        // remain.
                        if (needCheckMaxSize && rowCount > m_previewRecordSize)
                            dataTable.Rows.Remove(dataTable.Rows[m_previewRecordSize]);

                    }
                }
                catch (Exception e)
                {
                    m_logger.Fatal(e.GetType().ToString() + " : " + e.Message);
                    setFailJobInfo(reader, docWrapper.Name, e.Message);
                    break; // just break
                }

                m_logger.Debug("actual result size = " + rowCount);
                m_logger.Debug("DoDirectQuery query time(seconds) = " + timespan);

                QueryResult result = QueryResult.CreateMemoryResult(docWrapper.Name, dataTable);
                result.BaseViewId = docWrapper.ViewID;
                // Example with max 200 and preview 20: SelectTopN 500 sends TOP 21, 21 rows come
                // back, rowCount is 21 and ExpectedSize is 500, so IsFullResult is set false. For
                // an unbounded document, 21 rows give ExpectedSize -1 (more rows than the
                // preview), while 12 rows give ExpectedSize 12, which matches ActualSize. With max
                // 0, ExpectedSize is simply rowCount.
                result.ExpectedSize = m_maxRecordSize != 0 ? expectedSize : rowCount;
                if (needSetMaxSize2Query)
                {
                    if (rowCount > m_previewRecordSize)
                        result.ExpectedSize = -1;
                    else
                        result.ExpectedSize = rowCount;
                }
                result.ActualSize = rowCount;
                result.QueryTime = timespan;
                result.MaxQuerySize = m_maxRecordSize;
                result.QueryCountTime = queryCountTime;
                // Only a mismatch touches IsFullResult; when the sizes agree it keeps the value
                // CreateMemoryResult gave it.
                if (result.ExpectedSize != result.ActualSize)
                {
                    result.IsFullResult = false;
                }

                reader.AddResult(result);

                #endregion of execute query

            }

            #region Update WIV-BIf Update Infomration
            // Runs once per job after the loop, also after a break. Every document that got a
            // command is included, even one whose query then failed.
            CALLEDORBifHelper.BatchUpdateBIFInfo(jobWrapper.DBProfile_ConnectionString, TIDHeadList);
            #endregion
            return reader;
        }

        private void dumpQueryCommand(QueryCommand qCmd)
        {
            StringBuilder decParamName = new StringBuilder("");
            StringBuilder AssignParamName = new StringBuilder("");

            for (int i = 0; i < qCmd.Params.Count; i++)
            {
                QueryParameter param = qCmd.Params[i];
                string strType = "";
                string strValue = "";

                switch (param.ParamType)
                {
                    case DbType.Int32:
                        strType = "int";
                        strValue = param.ParamValue.ToString();
                        break;
                    case DbType.Decimal:
                        strType = "decimal";
                        strValue = param.ParamValue.ToString();
                        break;
                    case DbType.DateTime:
                        strType = "datetime";
                        strValue = string.Format("'{0}'", param.ParamValue.ToString());
                        break;
                    case DbType.String:
                        strType = string.Format("nvarchar({0})", param.ParamValue.ToString().Length);
                        strValue = string.Format("N'{0}'", param.ParamValue.ToString());
                        break;
                    case DbType.Boolean:
                        strType = "bit";
                        // Boolean is written as 1 or 0 through Convert.ToInt32, to match the bit
                        // declaration.
                        strValue = Convert.ToInt32(param.ParamValue).ToString();
                        break;
                    default:
                        break;
                }

                if (i != 0)
                {
                    decParamName.Append(",");
                    AssignParamName.Append(",");
                }

                decParamName.Append(param.ParamName + " " + strType);
                AssignParamName.Append(param.ParamName + "=" + strValue);
            }

            string script = string.Format("exec sp_executesql N'{0}',N'{1}',{2}",
                                        qCmd.CommandText, decParamName.ToString(), AssignParamName.ToString());

            m_logger.Info(script);

        }

        /// <summary>
        /// Replaces each run of characters outside letters, digits, whitespace and the '+' to '.'
        /// range (which covers + , - .) with one underscore. For example, "Sales/Q1*" becomes
        /// "Sales_Q1_".
        /// </summary>
        private string sanitizeFileName(string filename)
        {
            Regex rgx = new Regex("[^A-Za-z0-9+-\\.\\s]+");
            return rgx.Replace(filename, "_");
        }

        /// <summary>
        /// Writes each document's result set to its own file: the job's file path gets _# before
        /// the extension, and # is replaced with the sanitized document name. An existing file at
        /// that path is deleted first; if the delete fails, the error is only logged and the
        /// serializer is still created for the same path.
        /// </summary>
        private QueryResultReader serializeQueryJobHandler(QueryJobWrapper jobWrapper)
        {
            m_logger.Info("serializeQueryJobHandler");
            QueryResultReader reader = new QueryResultReader(jobWrapper.JobID);
            // Computed once per job; each document then fills in its own name.
            string filePath = getSeriesFileFormat(jobWrapper.ResultSerializerFilePath);

            List<Tuple<string, string, string, string>> TIDHeadList = new List<Tuple<string, string, string, string>>();

            foreach (QueryDocWrapper docWrapper in jobWrapper.GetAllQueryDocWrapper())
            {
                #region log the doc id

                m_logger.Info("Executing document ...");
                m_logger.Info("document name : " + docWrapper.Name);
                m_logger.Info("document guid : " + docWrapper.Guid);
                m_logger.Info("document owner guid : " + docWrapper.UserGuid);

                #endregion

                QueryCommand qCmd = null;
                string errMsg = null;

                // XML jobs skip this block, so ResultType and the SummaryToExport limit apply only
                // to CSV and Excel.
                if (jobWrapper.ResultSerializerType == ResultSerializeType.EXCEL || jobWrapper.ResultSerializerType == ResultSerializeType.CSV)
                {
                    docWrapper.ResultType = "WFExport";
                    m_logger.DebugFormat("[serializeQueryJobHandler]:View ID = {0}", docWrapper.ViewID);
                    // Only for the SummaryToExport view, a positive configured export limit
                    // replaces SelectTopN; this happens before getCommandByDoc runs, so the
                    // command creator sees the new value.
                    if (docWrapper.ViewID == "SummaryToExport")
                    {
                        m_logger.Debug("[serializeQueryJobHandler]:Read Export Max Rsult Size.");
                        int iMaxRowSize = getSystemConfigurationValue("m_iAdhocQueryUIExportMaxResultSize", 0);
                        if (iMaxRowSize > 0)
                            docWrapper.SelectTopN = iMaxRowSize;
                    }
                    //select top n
                    m_logger.DebugFormat("[serializeQueryJobHandler]:select top = {0}, Function Type = {1}", docWrapper.SelectTopN, docWrapper.FunctionType);
                }

                try
                {
                    docWrapper.Appendix = m_cmdExecutor.ExecutePreProcessor(docWrapper, jobWrapper.DBProfile_ConnectionString);
                    m_logger.DebugFormat("JobManager: >>serializeQueryJobHandler: ExecutePreProcessor={0}", docWrapper.Appendix);
                }
                catch (Exception e)
                {
                    m_logger.Fatal(e.GetType().ToString() + " : " + e.Message);
                    setFailJobInfo(reader, docWrapper.Name, e.Message);
                    break; // just break
                }

                #region get executable query command

                bool hasQueryError = !getCommandByDoc(docWrapper, jobWrapper.DBProfile_ConnectionString, out qCmd, out errMsg);

                if (hasQueryError)
                {
                    m_logger.Error(errMsg);
                    setFailJobInfo(reader, docWrapper.Name, errMsg);
                    break; // just break
                }

                #endregion

                TIDHeadList.Add(new Tuple<string, string, string, string>("ADHocQuery", docWrapper.ViewID, null, docWrapper.UserGuid));
                if (docWrapper.QueryProductScope == QueryDoc_ProductScope.QueryDoc_ProductScope_LineOfBusiness)
                {
                    TIDHeadList.Add(new Tuple<string, string, string, string>("ADHocQueryWivInventoryGroup", docWrapper.ViewID, null, docWrapper.UserGuid));
                }


                #region create series file path
                // Example: path out/result_#.csv and document "Sales/Q1" give
                // out/result_Sales_Q1.csv.
                string newFileName = filePath.Replace("#", sanitizeFileName(docWrapper.Name));

                if (File.Exists(newFileName))
                {
                    try
                    {
                        File.Delete(newFileName);
                    }
                    catch (Exception)
                    {
                        m_logger.Error("Can't delete the file:" + newFileName);
                    }
                }

                #endregion

                #region do query and serialize result set into file

                QueryResultSerializer serializer = QueryResultSerializer.GetSerializerByType(jobWrapper.ResultSerializerType,
                                                                                             newFileName,
                                                                                             docWrapper.ViewID,
                                                                                             jobWrapper.ITranslator,
                                                                                             jobWrapper.SerializerClassName,
                                                                                             jobWrapper.SerializerLibPath);

                // Logs the raw SQL and each parameter, not the sp_executesql form used by the
                // direct handler.
                m_logger.Info("querying with sql :" + qCmd.CommandText);
                foreach (QueryParameter item in qCmd.Params)
                {
                    m_logger.DebugFormat("Paramter : {0} - {1}", item.ParamName, item.ParamValue);
                }
                double timespan = 0;
                try
                {
                    //execute query
                    timespan = m_cmdExecutor.DoSerializedQuery(qCmd, serializer);

                }
                catch (Exception e)
                {
                    m_logger.Fatal(e.GetType().ToString() + " : " + e.Message);
                    setFailJobInfo(reader, docWrapper.Name, e.Message);
                    break; // just break
                }

                m_logger.Debug("query time(seconds) = " + timespan);

                // File results carry only the path and time; none of the size fields set by the
                // direct handler are filled here.
                QueryResult result = QueryResult.CreateFileResult(docWrapper.Name, newFileName);
                result.BaseViewId = docWrapper.ViewID;
                result.QueryTime = timespan;
                reader.AddResult(result);

                #endregion
            }

            #region Update WIV-BIF Information
            CALLEDORBifHelper.BatchUpdateBIFInfo(jobWrapper.DBProfile_ConnectionString, TIDHeadList);
            #endregion

            return reader;
        }

        /// <summary>
        /// Follows the same flow as serializeQueryJobHandler, but each document's rows are rendered
        /// into the XLS template from XlsExportInfoTemplatePath using XlsExportInfoRange, and an
        /// existing output file is not deleted first.
        /// </summary>
        private QueryResultReader templateRenderQueryJobHandler(QueryJobWrapper jobWrapper)
        {
            m_logger.Info("templateRenderQueryJobHandler");
            QueryResultReader reader = new QueryResultReader(jobWrapper.JobID);
            string filePath = getSeriesFileFormat(jobWrapper.ResultSerializerFilePath);

            List<Tuple<string, string, string, string>> TIDHeadList = new List<Tuple<string, string, string, string>>();

            foreach (QueryDocWrapper docWrapper in jobWrapper.GetAllQueryDocWrapper())
            {
                #region log the doc id

                m_logger.Info("Executing document ...");
                m_logger.Info("document name : " + docWrapper.Name);
                m_logger.Info("document guid : " + docWrapper.Guid);
                m_logger.Info("document owner guid : " + docWrapper.UserGuid);

                #endregion

                QueryCommand qCmd = null;
                string errMsg = null;

                //select top n
                if (jobWrapper.ResultSerializerType == ResultSerializeType.XLS_TEMPLATE)
                {
                    docWrapper.ResultType = "WFExport";
                    m_logger.DebugFormat("[templateRenderQueryJobHandler]:select top = {0}", docWrapper.SelectTopN);
                }

                try
                {
                    docWrapper.Appendix = m_cmdExecutor.ExecutePreProcessor(docWrapper, jobWrapper.DBProfile_ConnectionString);
                    m_logger.DebugFormat("JobManager: >>templateRenderQueryJobHandler: ExecutePreProcessor={0}", docWrapper.Appendix);
                }
                catch (Exception e)
                {
                    m_logger.Fatal(e.GetType().ToString() + " : " + e.Message);
                    setFailJobInfo(reader, docWrapper.Name, e.Message);
                    break; // just break
                }

                #region get executable query command

                bool hasQueryError = !getCommandByDoc(docWrapper, jobWrapper.DBProfile_ConnectionString, out qCmd, out errMsg);

                if (hasQueryError)
                {
                    m_logger.Error(errMsg);
                    setFailJobInfo(reader, docWrapper.Name, errMsg);
                    break; // just break
                }

                #endregion

                TIDHeadList.Add(new Tuple<string, string, string, string>("ADHocQuery", docWrapper.ViewID, null, docWrapper.UserGuid));
                if (docWrapper.QueryProductScope == QueryDoc_ProductScope.QueryDoc_ProductScope_LineOfBusiness)
                {
                    TIDHeadList.Add(new Tuple<string, string, string, string>("ADHocQueryWivInventoryGroup", docWrapper.ViewID, null, docWrapper.UserGuid));
                }


                #region create series file path
                string newFileName = filePath.Replace("#", sanitizeFileName(docWrapper.Name));

                #endregion

                #region do query and serialize result set into file

                XlsTemplateRenderer renderer = new XlsTemplateRenderer(newFileName,
                                                                       jobWrapper.XlsExportInfoRange,
                                                                       jobWrapper.ITranslator,
                                                                       jobWrapper.XlsExportInfoTemplatePath);

                m_logger.Info("querying with sql :" + qCmd.CommandText);
                foreach (QueryParameter item in qCmd.Params)
                {
                    m_logger.DebugFormat("Paramter : {0} - {1}", item.ParamName, item.ParamValue);
                }
                double timespan = 0;
                try
                {
                    //execute query and render result
                    timespan = m_cmdExecutor.DoTemplateRenderQuery(qCmd, renderer);
                }
                catch (Exception e)
                {
                    m_logger.Fatal(e.GetType().ToString() + " : " + e.Message);
                    setFailJobInfo(reader, docWrapper.Name, e.Message);
                    break; // just break
                }

                m_logger.Debug("query time(seconds) = " + timespan);

                QueryResult result = QueryResult.CreateFileResult(docWrapper.Name, newFileName);
                result.BaseViewId = docWrapper.ViewID;
                result.QueryTime = timespan;
                reader.AddResult(result);

                #endregion
            }

            #region Update WIV-BIF Information
            CALLEDORBifHelper.BatchUpdateBIFInfo(jobWrapper.DBProfile_ConnectionString, TIDHeadList);
            #endregion

            return reader;
        }

        /// <summary>
        /// Returns false with errMsg set, rather than throwing, when command creation throws or
        /// yields empty text. On success OPTION (RECOMPILE) is added: text without '|' gets it
        /// appended, and text "A|B" becomes "A OPTION (RECOMPILE) B", joining only the first two
        /// pieces.
        /// </summary>
        private bool getCommandByDoc(QueryDocWrapper docWrapper, string connStr, out QueryCommand qCmd, out string errMsg)
        {
            qCmd = null;
            errMsg = string.Empty;

            try
            {
                //try to create executable query command 
                qCmd = m_queryCmdCreator.GetQueryCommand(docWrapper, connStr);
                // An empty command counts as an error, so a blank document fails the job instead
                // of running.
                if (qCmd.CommandText == string.Empty)
                {
                    errMsg = "blank query document";
                    return false;
                }

                string[] splitSql = qCmd.CommandText.Split('|');
                if( splitSql.Length > 1 )
                    qCmd.CommandText = splitSql[0] + " OPTION (RECOMPILE) " + splitSql[1];
                else
                    qCmd.CommandText = qCmd.CommandText + " OPTION (RECOMPILE)";
            }
            catch (AdHocQueryException e)
            {
                errMsg = e.GetType().ToString() + " : " + e.Message;
                return false;
            }
            catch (Exception e)
            {
                errMsg = e.GetType().ToString() + " : " + e.Message;
                return false;
            }

            return true;
        }


        /// <summary>
        /// Inserts TOP (preview + 1) after the second SELECT in the text if there is one, otherwise
        /// after the first. The search is case-sensitive, so SQL with no upper-case SELECT comes
        /// back unchanged. Example with preview 50: "SELECT a FROM t" becomes "SELECT  TOP 51 a
        /// FROM t", because the insert goes at index 7, one past the space after SELECT.
        /// </summary>
        private string getPreviewModeSQLString(string sql)
        {
            int startIndex = sql.IndexOf("SELECT");
            if (-1 != startIndex)
            {
                int startIndex2 = sql.IndexOf("SELECT", startIndex + 1);
                if (-1 != startIndex2)
                {
                    startIndex = startIndex2;
                }

                sql = sql.Insert(startIndex + 7, " TOP " + (m_previewRecordSize + 1)+" ");
            }
            return sql;
        }

        /// <summary>
        /// Marks where the document name goes: out/result.csv becomes out/result_#.csv. A path with
        /// no '.' is returned unchanged and then holds no # for the handlers to replace.
        /// </summary>
        private string getSeriesFileFormat(string filePath)
        {
            int lastIndex = filePath.LastIndexOf('.');
            if (-1 != lastIndex)
                return filePath.Insert(lastIndex, "_#");

            return filePath;
        }

        /// <summary>
        /// Clears every result already added, so a failed job reports no data even for documents
        /// that ran before the failure.
        /// </summary>
        private void setFailJobInfo(QueryResultReader resultReader, string failDocName, string failReason)
        {
            resultReader.Succeed = false;
            resultReader.FailDocumentName = failDocName;
            resultReader.FailReason = failReason;
            resultReader.ClearAllResult();
        }

        /// <summary>
        /// FailReason is read only when Succeed is false, which is the case where setFailJobInfo
        /// has filled it.
        /// </summary>
        private void dumpResultInfo(QueryResultReader resultReader)
        {
            if (!resultReader.Succeed)
            {
                m_logger.Debug("failed document name : " + resultReader.FailDocumentName);
                m_logger.Debug("failed reason : " + resultReader.FailReason.ToString());
            }

            m_logger.Debug("total result number : " + resultReader.QueryResultNumber);
        }

        /// <summary>
        /// Casts the configured value to int, and any result of 0 or below yields defaultValue.
        /// Example: a stored 5000 returns 5000, while a stored 0 returns the default of 0, so the
        /// caller leaves SelectTopN unchanged.
        /// </summary>
        private int getSystemConfigurationValue(string key, int defaultValue)
        {
            m_logger.DebugFormat("getSystemConfigurationValue : key = {0}, default value = {1}", key, defaultValue);

            int val = (int)new XmlUtility.SystemConfigurationXmlWrapper(true).GetUInt32ByParameterName(key);

            m_logger.DebugFormat("key = {0}, default value = {1}", key, val);

            return (val <= 0 ? defaultValue : val);
	    }
	}
}
