/*
 * Turns a saved log query document into the filter and request objects the log search UI uses,
 * runs it as an ad hoc query job, and shapes the result into a paged response table.
 * GenAllFiltersAndRequestFromDoc parses the document's criteria once and feeds the same time
 * range, selected nodes and advanced filters into both outputs. GenerateResultTable runs the
 * document, keeps a copy of the document and the successful result reader in the HTTP session, and
 * wraps the in-memory result in a LogQueryResultProvider. getResultTableFromSession later rebuilds
 * that provider from the same two session entries, and ComposeLogSearchDataTable turns a request
 * plus provider into column metadata and one page of records.
 */
using System;
using System.Collections.Generic; //List
using log4net;
using System.Reflection;
using System.Globalization;           // CultureInfo class
using System.Text;                              // StringBuilder
using System.Xml;                               //  XML lib
using System.Web;                               //  HTTP lib
using System.Data;                              // ADO.net
using System.Configuration;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership; // CALLEDOR_MembershipUser

using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility.DataModels;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility
{
    /// <summary>
    /// Each instance is bound to one user, whose GUID identifies the filter resource and the query
    /// job and whose RowsPerPage sets the page size.
    /// </summary>
    class LogQueryUtility : LogSearchCommon
    {
        // For Log search logic
        public const string SESSION_LOGSEARCH_UI_QUERY_RESULT_READER = "AdHocQuery_QueryResultReader";

        /// <summary>
        /// Session key for the document stored by executeQueryToReader before the job runs, so the
        /// entry is written even when execution then fails.
        /// </summary>
        public const string SESSION_LOGSEARCH_UI_DOC = "AdHocQuery_QueryDocument";

        private static readonly log4net.ILog m_log = LogManager.GetLogger(typeof(LogQueryUtility));
        /// <summary>
        /// Rebuilt by setConfiguration on every executeQueryToReader call and not read anywhere
        /// else in this class.
        /// </summary>
        private AdHocQueryConfigurationWrapper m_configuration;
        private CALLEDOR_MembershipUser m_user;

        public LogQueryUtility(CALLEDOR_MembershipUser user)
        {
            m_user = user;
            Initializer();
        }

        /// <summary>
        /// Both outputs come from one pass over the document's criteria. The product type reported
        /// by QueryAllLogSearchFiltersForSavedFilter through pType is copied into the request at
        /// the end.
        /// </summary>
        public void GenAllFiltersAndRequestFromDoc(QueryDocWrapper doc, out AllFilters allFilters, out Search_Request request)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: Doc.Name={1},Doc.ViewID={2}, Doc.GUID={3}", MethodBase.GetCurrentMethod().Name, doc.Name, doc.ViewID, doc.Guid);

            TimeRangeValue defaultTimeRange;
            List<string> selectedNodes;
            List<Search_AdvancedFilter> advancedFilters;

            LogFilterResource resource = new LogFilterResource("UI_LogsSearch", m_user.UserGuid, false);

            GenFilterInformationFromDoc(doc, resource, out defaultTimeRange, out selectedNodes, out advancedFilters);

            // The product scope is converted through Int16 before widening to int, so a scope
            // value outside the Int16 range throws OverflowException.
            int productTypeNum = Convert.ToInt16(doc.QueryProductScope);
            int pType = 0;
            allFilters = resource.QueryAllLogSearchFiltersForSavedFilter(m_user, doc.ViewID, defaultTimeRange, productTypeNum, selectedNodes, out pType);

            // The filter set is tied back to the saved document by GUID and name, and its advanced
            // filters are overwritten with the ones parsed from the document.
            allFilters.SavedFilterGUID = doc.Guid;
            allFilters.FilterName = doc.Name;
            allFilters.AdvancedFilters = advancedFilters;

            // Same string form of RowsPerPage that ComposeToSearchRequest puts into
            // request.RecordsPerPage, so filter set and request agree on page size.
            allFilters.RecordsPerPage = string.Format("{0}", m_user.RowsPerPage);

            // The request must exist before the next line, because ComposeToSearchRequest is what
            // creates request.Products.
            request = ComposeToSearchRequest(doc, defaultTimeRange, selectedNodes, advancedFilters);

            // A pType of 0 is sent as the two-character "00"; any other value becomes its decimal
            // string, e.g. 3 gives "3".
            request.Products.SelectedProductType = ((pType == 0 ) ? "00" : pType.ToString() );

            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: Compose request successfully. ", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Each criterion is sorted by field id against the view's time-range key and entity key. A
        /// time-range match is checked first; an entity match counts only when FieldType
        /// upper-cases to "MACHINE_WIZARD"; everything else becomes an advanced filter. Later
        /// criteria overwrite the time range and the selected nodes, while advanced filters
        /// accumulate in document order.
        /// </summary>
        private void GenFilterInformationFromDoc(QueryDocWrapper doc, LogFilterResource filterResource, out TimeRangeValue timeRange, out List<string> selectedNodes, out List<Search_AdvancedFilter> advancedFilters)
        {
            string timeRangeKey = m_uiMeta.GetTimeRangeKeyByViewID(doc.ViewID);
            string entityKey = m_uiMeta.GetEntityKeyByViewID(doc.ViewID);

            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: TimeRangeField={1}, EntityField={2} . ", MethodBase.GetCurrentMethod().Name, timeRangeKey, entityKey);

            // These "%all%" defaults with empty bounds remain when the document has no criterion
            // on the time-range field.
            timeRange= new TimeRangeValue();    // "%all%", "", ""
            timeRange.ID = "%all%";
            timeRange.Begin = "";
            timeRange.End = "";

            selectedNodes = new List<string>();

            advancedFilters = new List<Search_AdvancedFilter>();

            foreach (Criterion c in doc.WhereClause.CriterionCollection)
            {
                // A NOT BETWEEN criterion on the time field cannot be expressed as a
                // TimeRangeValue, so it becomes an advanced filter; any other operator is read as
                // a value pair.
                if (c.FieldId == timeRangeKey)
                {
                    //advanced filter
                    if (c.OperatorID == "OP_STR_NOT_BETWEEN")
                    {
                        //Advanced filter
                        Search_AdvancedFilter archiveFilter = new Search_AdvancedFilter();
                        archiveFilter.FieldID = c.FieldId;
                        archiveFilter.FieldName = m_translator.GetFieldDisplayNameById(archiveFilter.FieldID);
                        archiveFilter.OpID = c.OperatorID;
                        archiveFilter.OpName = m_translator.GetOperatorDisplayNameById(archiveFilter.OpID);
                        archiveFilter.Values = new List<string>(c.GetValues());
                        // Only the exact string "AND" maps to "1"; any other value, including
                        // null, maps to "0".
                        if (c.__MatchCondition == "AND")
                        {
                            archiveFilter.MatchCondition = "1";
                        }
                        else
                        {
                            archiveFilter.MatchCondition = "0";
                        }

                        advancedFilters.Add(archiveFilter);

                        // Resetting to "%all%" leaves the NOT BETWEEN condition to the advanced
                        // filter alone and clears any range set by an earlier criterion on the
                        // same field.
                        timeRange.ID = "%all%";
                        timeRange.Begin = "";
                        timeRange.End = "";
                        
                        m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: Advanced Filter={1}, {2}, {3}, {4} . ", MethodBase.GetCurrentMethod().Name, archiveFilter.FieldID, archiveFilter.OpID, archiveFilter.Values[0], archiveFilter.MatchCondition);
                    }
                    else
                    {
                        string[] periods = c.GetValues();

                        // Only a two-value criterion gives a usable range; any other count falls
                        // back to "%last24hours%".
                        if (periods.Length == 2)
                        {
                            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: TimeRangeValues={1} - {2} . ", MethodBase.GetCurrentMethod().Name, periods[0], periods[1]);

                            // Only the first value is tested. For values {"%x%", "y"} the ID
                            // becomes "%x%" and both bounds are dropped. For {"A", "B"} the ID is
                            // "%custom%" with Begin "A" and End "B".
                            if (periods[0].StartsWith("%"))
                            {
                                //Predefined time range
                                timeRange.ID = periods[0];
                                timeRange.Begin = "";
                                timeRange.End = "";
                            }
                            else
                            {
                                //Custom time range
                                timeRange.ID = "%custom%";
                                timeRange.Begin = periods[0];
                                timeRange.End = periods[1];
                            }
                        }
                        else
                        {
                            //Default time range - %last24hours%
                            timeRange.ID = "%last24hours%";
                            timeRange.Begin = "";
                            timeRange.End = "";
                        }

                        m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: TimeRange.ID={1},  TimeRange.Begin={2}, TimeRange.End={3} . ", MethodBase.GetCurrentMethod().Name, timeRange.ID, timeRange.Begin, timeRange.End);
                    }
                }
                else if (c.FieldId == entityKey && "MACHINE_WIZARD" == c.FieldType.ToUpper())
                {
                    //Selected products.
                    selectedNodes = new List<string>(c.GetSelectedNodesValues());

                    // A later matching criterion replaces this list rather than adding to it.
                    m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: The count of selected nodes={1} . ", MethodBase.GetCurrentMethod().Name, selectedNodes.Count);
                }
                else
                {
                    //Advanced filter
                    Search_AdvancedFilter archiveFilter = new Search_AdvancedFilter();
                    // Built the same way as the NOT BETWEEN time filter: display names come from
                    // the translator and the values are copied into a new list.
                    archiveFilter.FieldID = c.FieldId;
                    archiveFilter.FieldName = m_translator.GetFieldDisplayNameById(archiveFilter.FieldID);
                    archiveFilter.OpID = c.OperatorID;
                    archiveFilter.OpName = m_translator.GetOperatorDisplayNameById(archiveFilter.OpID);
                    archiveFilter.Values = new List<string>(c.GetValues());
                    if (c.__MatchCondition == "AND")
                    {
                        archiveFilter.MatchCondition = "1";
                    }
                    else
                    {
                        archiveFilter.MatchCondition = "0";
                    }

                    advancedFilters.Add(archiveFilter);

                    // A criterion with no values logs an empty first value.
                    m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: Advanced Filter={1}, {2}, {3}, {4} . ", MethodBase.GetCurrentMethod().Name, archiveFilter.FieldID, archiveFilter.OpID, (archiveFilter.Values.Count > 0 ? archiveFilter.Values[0] : ""), archiveFilter.MatchCondition);
                }
            }
        }

        private Search_Request ComposeToSearchRequest(QueryDocWrapper doc, TimeRangeValue timeRange, List<string> selectedNodes, List<Search_AdvancedFilter> advancedFilters)
        {
            // Paging always starts at index 0. Sorting comes from the document's order-by clause,
            // and falls back to UIMeta defaults when that clause is empty. Custom columns, the
            // time range and the product scope are then copied into the request.
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: ViewID={1} . ", MethodBase.GetCurrentMethod().Name, doc.ViewID);

            Search_Request request = new Search_Request();

            //BeginIndex.
            request.BeginIndex = "0";
            // Matches allFilters.RecordsPerPage set in GenAllFiltersAndRequestFromDoc.
            request.RecordsPerPage = string.Format("{0}", m_user.RowsPerPage);

            //DataView.
            request.DataView = doc.ViewID;

            //Sort by, order by
            string strOrderByClause = doc.OrderByClause;

            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: OrderByClause={1} . ", MethodBase.GetCurrentMethod().Name, doc.OrderByClause);

            if (strOrderByClause.Length > 0)
            {
                // The clause is expected as "FIELD DIRECTION". "TIME DESC" gives SortBy "TIME" and
                // ASC "0". A single token, or a clause whose double spaces create extra empty
                // entries, does not split into two parts, so SortBy and ASC stay as Search_Request
                // constructs them.
                string[] order = strOrderByClause.Split(new char[] { ' ' });

                if (order.Length == 2)
                {
                    request.SortBy = order[0];

                    // The comparison is case-sensitive, so "asc" yields descending ("0").
                    if (order[1] == "ASC")
                    {
                        request.ASC = "1";
                    }
                    else
                    {
                        request.ASC = "0";
                    }
                }
            }
            else
            {
                //Get default sort key and asc
                request.SortBy = m_uiMeta.GetDefaultSortKeyByViewID(doc.ViewID);
                request.ASC = m_uiMeta.GetDefaultSortASCByViewID(doc.ViewID);

                // Used only when UIMeta has no default sort key for the view. Ascending is then
                // forced, and SortBy stays "" if the logic field set is missing or empty.
                if (request.SortBy == "")
                {
                    //Select first field in logic set
                    FieldSet fieldSet = null;
                    m_uiMeta.GetLogicFieldSetByViewID(doc.ViewID, out fieldSet);
                    if (fieldSet != null && fieldSet.Count > 0)
                    {
                        request.SortBy = fieldSet[0].FieldID;
                    }
                    m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: Get sort by field from logic field set. SortBy={1} . ", MethodBase.GetCurrentMethod().Name, request.SortBy);

                    request.ASC = "1";
                }
            }
            
            //Advanced filter from document.
            request.AdvancedFilters = advancedFilters;

            //Customized column
            if (doc.CustomizedColumns.Length > 0)
            {
                // Entries are not trimmed, so "A, B" yields "A" and " B".
                string[] custColumns = doc.CustomizedColumns.Split(new char[] { ',' });
                request.CustomizedColumns = new List<string>(custColumns);
            }
            else
            {
                // An empty column string means the view's default Normal columns.
                request.CustomizedColumns = GetDefaultColumnsList(doc.ViewID);
            }

            //Time range
            request.TimeRange = new Search_TimeRange();
            request.TimeRange.ID = timeRange.ID;
            request.TimeRange.Begin = timeRange.Begin;
            request.TimeRange.End = timeRange.End;

            //Products
            request.Products = new Search_Products();
            // The scope's numeric value is sent as a decimal string. SelectedProductType is filled
            // in later by GenAllFiltersAndRequestFromDoc.
            request.Products.Type = ((int)doc.QueryProductScope).ToString();

            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: request.Products.Type={1} . ", MethodBase.GetCurrentMethod().Name, request.Products.Type);
            
            // The request holds the same list instance that was passed in.
            request.Products.SelectedProduct = selectedNodes;

            return request;
        }

        public List<string> GetDefaultColumnsList(string strViewID)
        {
            // Returns the IDs of the Normal-type fields in the view's logic field set, in set
            // order. A missing field set is logged and yields an empty list rather than null.
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: ViewID={1} . ", MethodBase.GetCurrentMethod().Name, strViewID);

            List<string> defaultColumns = new List<string>();

            FieldSet logicFieldSet;

            m_uiMeta.GetLogicFieldSetByViewID(strViewID, out logicFieldSet);

            if (logicFieldSet != null)
            {
                for (int i = 0; i < logicFieldSet.Count; i++)
                {
                    //Select type = Resource field set
                    if (logicFieldSet[i].SelectType == FieldSelectType.Normal)
                    {
                        // ColumnInfo only carries the name here; the title is left unset and only
                        // the name goes into the list.
                        ColumnInfo columnInfo = new ColumnInfo();
                        columnInfo.name = logicFieldSet[i].FieldID;
                        defaultColumns.Add(columnInfo.name);
                    }
                }
            }
            else
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Can't get logic field set from UIMeta.xml by ViewID. ViewID={1} . ", MethodBase.GetCurrentMethod().Name, strViewID);
            }

            return defaultColumns;
        }

        //##########################################################################################
        /// <summary>
        /// Generate result table
        /// </summary>
        /// <param name="doc">query document</param>
        /// <returns>LogQueryResultProvider</returns>
        public LogQueryResultProvider GenerateResultTable(QueryDocWrapper doc)
        {
            //Execute query
            QueryResultReader resultReader = executeQueryToReader(doc);

            // The provider stays null when the job throws or reports failure, and callers must
            // handle that. ComposeLogSearchDataTable returns an empty table for a null provider.
            LogQueryResultProvider provider = null;

            if (resultReader == null)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Can't generate QueryResultReader by query document . ", MethodBase.GetCurrentMethod().Name);

                return provider;
            }

            // The reader goes into session only on success, so a failed run does not overwrite the
            // reader already stored there.
            if (resultReader.Succeed)
            {
                //Serialzed query result reader to session
                HttpContext.Current.Session[SESSION_LOGSEARCH_UI_QUERY_RESULT_READER] = resultReader;

                m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: Set QueryResultReader to session . ", MethodBase.GetCurrentMethod().Name);

                //Compose LogQueryResultProvider
                provider = ComposeToResultTableProvider(doc.Guid, resultReader);
            }
            else
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: QueryResultReader.Succeed is false . ", MethodBase.GetCurrentMethod().Name);
            }

            return provider;
        }

        /// <summary>
        /// Get query result from session and then genernate LogQueryResultProvider
        /// </summary>
        /// <returns>LogQueryResultProvider</returns>
        public LogQueryResultProvider getResultTableFromSession()
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]. ", MethodBase.GetCurrentMethod().Name);

            LogQueryResultProvider provider = null;

            // Both entries must be present and of the right type; a missing entry fails the "is"
            // test, and the result is then null.
            if (HttpContext.Current.Session[SESSION_LOGSEARCH_UI_QUERY_RESULT_READER] is QueryResultReader
                && HttpContext.Current.Session[SESSION_LOGSEARCH_UI_DOC] is QueryDocWrapper)
            {
                QueryResultReader resultReader = HttpContext.Current.Session[SESSION_LOGSEARCH_UI_QUERY_RESULT_READER] as QueryResultReader;
                QueryDocWrapper doc = HttpContext.Current.Session[SESSION_LOGSEARCH_UI_DOC] as QueryDocWrapper;

                m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: Get Dcoument and QueryResultReader from Session. Doc.ViewID={1}, Doc.GUID={2}. ", MethodBase.GetCurrentMethod().Name, doc.ViewID, doc.Guid);

                //Compose LogQueryResultProvider

                provider = ComposeToResultTableProvider(doc.Guid, resultReader);
            }
            else
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Can't get Document and QueryResultReader from Session. ", MethodBase.GetCurrentMethod().Name);
            }

            return provider;
        }


        /// <summary>
        /// Compose to LogQueryResultProvider
        /// </summary>
        /// <param name="resultReader"></param>
        /// <returns></returns>
        private LogQueryResultProvider ComposeToResultTableProvider(string strDocGuid, QueryResultReader resultReader)
        {
            // Walks every result slice. Each Memory slice builds a new provider, so the last such
            // slice wins, and the over-size flag is recomputed for each of them. Null and
            // non-memory slices are only logged. When no Memory slice exists, including an empty
            // Results collection, an empty provider is returned instead of null.
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: GUID={1}. ", MethodBase.GetCurrentMethod().Name, strDocGuid);

            bool isResultEmpty = true;
            bool isOverMaxQuerySize = false;
            string resultsWarning = string.Empty;

            LogQueryResultProvider provider = null;

            foreach (System.Collections.DictionaryEntry result in resultReader.Results)
            {
                QueryResult querySlice = (QueryResult)result.Value;

                if (querySlice != null)
                {
                    if (querySlice.ResultType == QueryResultType.Memory)
                    {
                        m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: ResultType is memory result. ", MethodBase.GetCurrentMethod().Name);

                        isResultEmpty = false;

                        //Over max query size.
                        if (querySlice.ActualSize > querySlice.MaxQuerySize)
                        {
                            // Looks up message key "ID_ERRCODE_2" in the string table.
                            // MaxQuerySize is passed as both format arguments {0} and {1}.
                            string strMSGKeyName = string.Format("ID_ERRCODE_{0}", 2);

                            resultsWarning = string.Format(m_stringTable.GetDisplayNameByID(strMSGKeyName, "SLF_PRODUCT_TVCS", "LogSearchErrMsg"), querySlice.MaxQuerySize, querySlice.MaxQuerySize);

                            isOverMaxQuerySize = true;

                            m_log.WarnFormat("__WebAPILogSearchUtility__: [{0}]: Actual size > Max query size limit. ActualSize={1}, MaxQuerySize={2}. ", MethodBase.GetCurrentMethod().Name, querySlice.ActualSize, querySlice.MaxQuerySize);
                        }
                        else
                        {
                            isOverMaxQuerySize = false;
                        }

                        DateTime begin = DateTime.Now;

                        provider = new LogQueryResultProvider(strDocGuid, querySlice.GetResultTable(), querySlice.BaseViewId, m_strUIMetaPath, m_strStringTablePath, CALLEDOR_MembershipUser.CodePage, m_translator, isOverMaxQuerySize, resultsWarning);
                    }
                    else
                    {
                        m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: ResultType is not memory result. ", MethodBase.GetCurrentMethod().Name);
                    }
                }
                else
                {
                    m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Result is null. ", MethodBase.GetCurrentMethod().Name);
                }
            }

            if (isResultEmpty)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Is empty result. ", MethodBase.GetCurrentMethod().Name);

                // The fallback uses an empty DataTable, a blank view id and a DefaultTranslator,
                // so callers still get a provider with zero records.
                provider = new LogQueryResultProvider(strDocGuid, new DataTable(), "", m_strUIMetaPath, m_strStringTablePath, CALLEDOR_MembershipUser.CodePage, new DefaultTranslator(), isOverMaxQuerySize, resultsWarning);
            }

            return provider;
        }



        /// <summary>
        /// Excute query
        /// </summary>
        /// <param name="doc">Qurery document</param>
        /// <returns>QueryResultReader</returns>
        private QueryResultReader executeQueryToReader(QueryDocWrapper doc)
        {
            // The steps run in this order: store the document in session, build the configuration,
            // create a job for the user's GUID, point it at the "db_CMConnectionString" connection
            // string, add the document, then execute. Only ExecuteJob sits inside the try, so
            // failures while building the job propagate to the caller, while execution failures
            // are logged and return null.
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: GUID={1}. ", MethodBase.GetCurrentMethod().Name, doc.Guid);

            //Serialzed doc to sesstion
            HttpContext.Current.Session[SESSION_LOGSEARCH_UI_DOC] = doc.Clone();

            //Create a job
            string strUserGuid = m_user.UserGuid;

            // Rebuilt on every run, so changes to the system configuration's result size take
            // effect on the next query.
            m_configuration = setConfiguration();

            AdHocQuery.AdHocQuery aQry = new AdHocQuery.AdHocQuery(m_configuration, PoolType.Web);

            QueryJobWrapper job = AdHocQuery.AdHocQuery.CreateJob(strUserGuid);

            // Both provider name and connection string are read from the same named entry in the
            // application's connectionStrings section.
            job.DBProfile_ConnectionString = ConfigurationManager.ConnectionStrings["db_CMConnectionString"].ConnectionString;
            job.DBProfile_ProviderName = ConfigurationManager.ConnectionStrings["db_CMConnectionString"].ProviderName;

            job.AddQueryDoc(doc);

            //Execute job
            try
            {
                return aQry.ExecuteJob(job, PoolType.Web);
            }
            catch (Exception exec)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Failed to execute job. Exception={1}. ", MethodBase.GetCurrentMethod().Name, exec.ToString());

                return null;
            }
        }

        /// <summary>
        /// Create configuration.
        /// </summary>
        /// <returns></returns>
        private AdHocQueryConfigurationWrapper setConfiguration()
        {
            AdHocQueryConfigurationWrapper config = new AdHocQueryConfigurationWrapper();

            // Paths are built by plain concatenation, so m_strInstallPath must end with a path
            // separator for these to resolve.
            string localWebConfigPath = m_strInstallPath + "WebUI\\WebApp\\Web.Config";

            config.SetConfiguration("UI_Metadata_File_Path", m_strUIMetaPath);
            config.SetConfiguration("XML_Schema_File_Path", getXsdPath());
            config.SetConfiguration("Log4Net_Config_File_Path", localWebConfigPath);

            config.SetConfiguration("Connection_String_Reader", m_connStrReader);

            // One value drives both the maximum result size and the preview size.
            int iMaxUIResultSize = getMaxUIResultSize();

            //Set max query size.
            config.SetConfiguration("UI_Max_Result_Size", iMaxUIResultSize);

            //Set max query preview size.
            config.SetConfiguration("UI_Preview_Result_Size", iMaxUIResultSize);

            return config;
        }

        private int getMaxUIResultSize()
        {
            int maxUIResultSize = 0;
            // A missing or non-numeric setting yields 0.
            if (Int32.TryParse(m_sysCfg.GetValueByParameterName("m_iAdhocQueryUIMaxResultSize"), out maxUIResultSize) == false)
            {
                maxUIResultSize = 0;    // Default maximum size
            }
            return maxUIResultSize;
        }

        private string getXsdPath()
        {
            // The schema path in the system configuration is relative to the install path and is
            // appended directly.
            return (m_strInstallPath + m_sysCfg.GetValueByParameterName("m_adhocQuerySchemaFilePath"));
        }

        // For Log search logic ################################################################################

        public LogSearchDataTable ComposeLogSearchDataTable(Search_Request request, LogQueryResultProvider resultTblProvider)
        {
            // A null provider yields an empty LogSearchDataTable. Otherwise the table is filled
            // with document and paging metadata, visible columns, the column chooser, hidden
            // columns and then one page of records. BeginIndex and RecordsPerPage go through
            // Convert.ToInt32, so a null string becomes 0 and a non-numeric one throws
            // FormatException.
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: request.DataView={1}. ", MethodBase.GetCurrentMethod().Name, request.DataView);

            LogSearchDataTable data = new LogSearchDataTable();

            if (resultTblProvider == null)
            {
                //return empty response
                return data;
            }

            data.LogDocGUID = resultTblProvider.getDocGuid();
            data.ViewID = request.DataView;

            //Total count
            data.TotalCount = string.Format("{0}", resultTblProvider.GetRecordCount());
            data.BeginIndex = request.BeginIndex;

            //Sort field
            data.SortBy = request.SortBy;
            data.ASC = request.ASC;

            // Only a null value gets the default "0"; any other value, including "", is passed
            // through.
            if (request.HideAdvancedFilter == null)
            {
                data.HideAdvancedFilter = "0";      // Default value
            }
            else
            {
                data.HideAdvancedFilter = request.HideAdvancedFilter;
            }

            //Columns
            Dictionary<string, string> dicColumns = resultTblProvider.GetColumns(FieldSelectType.Normal);

            // addColumnsInfoToResponse removes each customized column from dicColumns; the
            // dictionary is not read again in this method.
            addColumnsInfoToResponse(ref data, request, dicColumns);

            //Customized columns
            addCustomizedColumnsToResponse(ref data, request);

            //Hidden columns
            data.HiddenColumns = new List<ColumnInfo>();

            // Hidden columns come from the provider's CriteriaHidden fields and keep the
            // provider's titles rather than translator lookups.
            foreach (KeyValuePair<string, string> pair in resultTblProvider.GetColumns(FieldSelectType.CriteriaHidden))
            {
                ColumnInfo columnInfo = new ColumnInfo();
                columnInfo.name = pair.Key;
                columnInfo.title = pair.Value;
                data.HiddenColumns.Add(columnInfo);
            }

            //Get records.
            bool asc = true;

            // Only the exact string "0" means descending; any other value, including null, sorts
            // ascending.
            if ( request.ASC == "0")
            {
                asc = false;
            }

            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: GetResponseRecords. BeginIdex={1}, RecordsPerPage={2}, SortBy={3}, ASC={4}. ", MethodBase.GetCurrentMethod().Name, request.BeginIndex, request.RecordsPerPage, request.SortBy, asc);


            string strFieldKey = request.SortBy; 
            // The provider may change the sort key it receives. The value it returns is written
            // back into request.SortBy, while data.SortBy keeps the value copied earlier.
            data.Records = resultTblProvider.GetResponseRecords(Convert.ToInt32(request.BeginIndex), Convert.ToInt32(request.RecordsPerPage), ref strFieldKey, asc);
            request.SortBy = strFieldKey;

            // This is the number of records on the returned page, while TotalCount holds the
            // provider's full record count.
            data.ResponseRecordCount = string.Format("{0}", data.Records.Count);

            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: data.ResponseRecordCount={1}. ", MethodBase.GetCurrentMethod().Name, data.ResponseRecordCount);

            return data;
        }

        /// <summary>
        /// Customized columns keep the request's order and are titled through the translator.
        /// Without customized columns, the Normal fields of the view's logic set are listed
        /// instead, and nothing is added when that set is missing.
        /// </summary>
        private void addColumnsInfoToResponse(ref LogSearchDataTable data, Search_Request request, Dictionary<string, string> dicColumns)
        {
            data.Columns = new List<ColumnInfo>();

            //Respond user selected columns
            if (request.CustomizedColumns.Count > 0)
            {
                foreach (string str in request.CustomizedColumns)
                {
                    ColumnInfo columnInfo = new ColumnInfo();
                    columnInfo.name = str;
                    columnInfo.title = m_translator.GetFieldDisplayNameById(str);
                    data.Columns.Add(columnInfo);

                    // Removing a key that is not in the dictionary is a no-op, so unknown
                    // customized column names are still listed.
                    dicColumns.Remove(str);
                }
            }
            else
            {
                //Respond default columns
                FieldSet logicFieldSet;

                m_uiMeta.GetLogicFieldSetByViewID(data.ViewID, out logicFieldSet);

                if (logicFieldSet != null)
                {
                    for (int i = 0; i < logicFieldSet.Count; i++)
                    {
                        //Select type = Resource field set
                        if (logicFieldSet[i].SelectType == FieldSelectType.Normal)
                        {
                            ColumnInfo columnInfo = new ColumnInfo();
                            columnInfo.name = logicFieldSet[i].FieldID;
                            columnInfo.title = m_translator.GetFieldDisplayNameById(logicFieldSet[i].FieldID);
                            data.Columns.Add(columnInfo);
                        }
                    }
                }
            }
        }

        private void addCustomizedColumnsToResponse(ref LogSearchDataTable data, Search_Request request)
        {
            // Builds a single "all fields" group listing the view's Normal and Hidden fields. A
            // field is marked selected when it is in the request's customized list, or, when that
            // list is empty, when it is a Normal field. For example, Normal A and Hidden B with no
            // customized columns give A "1", B "0" and a group flag of "0".
            bool selectedAll = true;
            data.CustomizedColumns = new List<CustomizedColumnsData>();

            //Respond all fields in UIMeta.xml
            CustomizedColumnsData columnsData = new CustomizedColumnsData();
            columnsData.ID = "CUSTOMIZEDCOLUMN_ALL_FIELDS"; //Use id to get the display name in string table.
            columnsData.Name = m_translator.GetFieldDisplayNameById(columnsData.ID);
            columnsData.Child = new List<CustomizedColumn>();

            FieldSet logicFieldSet;

            m_uiMeta.GetLogicFieldSetByViewID(data.ViewID, out logicFieldSet);

            if (logicFieldSet != null)
            {
                for (int i = 0; i < logicFieldSet.Count; i++)
                {
                    //Select type = Resource field set OR Logic field set
                    if (logicFieldSet[i].SelectType == FieldSelectType.Normal
                        || logicFieldSet[i].SelectType == FieldSelectType.Hidden)
                    {
                        CustomizedColumn column = new CustomizedColumn();
                        column.ID = logicFieldSet[i].FieldID;
                        column.Name = m_translator.GetFieldDisplayNameById(logicFieldSet[i].FieldID);

                        // Default selected 
                        if ((request.CustomizedColumns.Count > 0 && request.CustomizedColumns.Contains(column.ID))
                            || (request.CustomizedColumns.Count == 0 && logicFieldSet[i].SelectType == FieldSelectType.Normal))  // Default column 
                        {
                            column.IsSelected = "1";
                        }
                        else
                        {
                            column.IsSelected = "0";
                            selectedAll = false;
                        }

                        columnsData.Child.Add(column);
                    }
                }
            }

            // The group is "1" only when no child was unselected, which includes the case of a
            // missing logic set or no qualifying fields.
            if (selectedAll)
            {
                columnsData.IsSelected = "1";
            }
            else
            {
                columnsData.IsSelected = "0";
            }

            data.CustomizedColumns.Add(columnsData);
        }

    }   // class LogQueryUtility

}	// namespace
