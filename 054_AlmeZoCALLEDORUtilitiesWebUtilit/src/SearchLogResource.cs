/*
 * Handles web API log search calls. It turns a JSON request into an ad hoc query document, stores
 * that as a temporary document, reloads it untranslated by its GUID and hands it to
 * LogQueryUtility to build the result table. The reply is serialized to JSON with a meta block
 * from ReturnCodeUtility. QueryLogByFilters can reuse a provider cached in the session.
 * QueryLogByDrilldown gets its document from DrilldownQueryGenerator for a jump or WF action.
 * ComposeQueryDocument adds criteria in a fixed order: time range, product scope, then advanced
 * filters. serializeDocumentToDB reads m_user for auditing, so m_user must be set before it runs.
 */
using log4net;
using System;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility.DataModels;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility
{
    public class SearchLogResource : LogSearchCommon
    {
        private CALLEDOR_MembershipUser m_user;

        /// <summary>
        /// Leaves m_user null. Both query methods assign it from their user argument before they
        /// use it.
        /// </summary>
        public SearchLogResource()
        {
            Initializer();
        }

        public SearchLogResource(CALLEDOR_MembershipUser user)
        {
            Initializer();
            m_user = user;
        }
        public string QueryLogByFilters(CALLEDOR_MembershipUser user, string strParm)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            Search_Request request = (Search_Request)Newtonsoft.Json.JsonConvert.DeserializeObject(strParm, typeof(Search_Request));
            m_user = user;

            // Convert.ToInt16 throws on text that is not a number or is outside the Int16 range. A
            // null RecordsPerPage becomes 0. For a value of 0 or less, the user's stored page size
            // is used, and 0 is first replaced by 10. For example, "0" with RowsPerPage 0 sets the
            // user to 10 and the request to "10".
            if (Convert.ToInt16(request.RecordsPerPage) <= 0)
            {
                if (user.RowsPerPage == 0)
                {
                    user.RowsPerPage = 10;
                }

                request.RecordsPerPage = string.Format("{0}", user.RowsPerPage);
            }
            else
            {
                // A positive requested size is written back to the user, so later requests that
                // send 0 or less fall back to it.
                if (m_user.RowsPerPage != Convert.ToInt16(request.RecordsPerPage))
                {
                    user.RowsPerPage = Convert.ToInt16(request.RecordsPerPage);
                }
            }
            
            m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: userGUID={1}, Dataview={2}, TimeRange={3}, SortBy={4}, RecordsPerPage={5}", System.Reflection.MethodBase.GetCurrentMethod().Name, m_user.UserGuid, request.DataView, request.TimeRange.ID, request.SortBy, request.RecordsPerPage);

            LogSearchResponse result = new LogSearchResponse();
            LogSearchError errCode = LogSearchError.Success;

            AdHocQuery.LogQueryResultProvider provider = null;
            LogQueryUtility queryUtility = new LogQueryUtility(m_user);

            // Only "0" tries the session cache. A cache miss, "1", or any other value leads to the
            // new-search branch below.
            if (request.NewSearch == "0")
            {
                provider = queryUtility.getResultTableFromSession();
            }
            if (request.NewSearch == "1" || provider == null)
            {
                m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: New search! Compose new query document and query result reader", System.Reflection.MethodBase.GetCurrentMethod().Name);

                AdHocQuery.QueryDocWrapper doc = this.ComposeQueryDocument(m_user.UserGuid, request);
                // "none" takes the default case of serializeDocumentToDB, so the document is saved
                // as a temporary document. The method returns its GUID, and the document is then
                // read back from the database by that GUID.
                string guid = serializeDocumentToDB("none", doc);
                doc = AdHocQuery.AdHocQuery.LoadUntranslatedSavedQueryDoc(m_user.UserGuid, guid, m_connStrReader);

                // The reload can return null, so the GUID is logged as empty in that case.
                m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: New query document. GUID={1}", System.Reflection.MethodBase.GetCurrentMethod().Name, doc == null ? string.Empty : doc.Guid);

                provider = queryUtility.GenerateResultTable(doc);
            }


            if (provider != null)
            {
                result.Data = queryUtility.ComposeLogSearchDataTable(request, provider);

                // Going over the maximum query size still returns data. ExceedRecordsLimitation
                // counts as success in CreateMeta, so the result flag stays "1".
                if (provider.isExceedMaxQuerySize())
                {
                    errCode = LogSearchError.ExceedRecordsLimitation;
                }
            }
            else
            {
                // Reached when no provider exists, which includes a failed reload above.
                errCode = LogSearchError.InternalError;
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: Failed to compose result table provider.", System.Reflection.MethodBase.GetCurrentMethod().Name);
            }


            result.Meta = ReturnCodeUtility.CreateMeta(errCode, m_stringTable, string.Empty);
            string jsonResult = Newtonsoft.Json.JsonConvert.SerializeObject(result);

            return jsonResult;
        }

        public string QueryLogByDrilldown(CALLEDOR_MembershipUser user, string strParm)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            AdHocQuery.JumpURLParam request = (AdHocQuery.JumpURLParam)Newtonsoft.Json.JsonConvert.DeserializeObject(strParm, typeof(AdHocQuery.JumpURLParam));
            m_user = user;

            m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: Action={1}", System.Reflection.MethodBase.GetCurrentMethod().Name, request.Action);

            LogSearchError errCode = LogSearchError.Success;
            bool bExceedMaxResultLimit = false;
            string strLogQueryMaxRM = string.Empty;

            LoadFilterOutputRoot jsonResult = new LoadFilterOutputRoot();
            jsonResult.Data = new LoadFilterOutputData();

            try
            {
                DrilldownQueryGenerator gen = new DrilldownQueryGenerator(request, m_uiMeta, m_user, m_connStrReader);
                AdHocQuery.QueryDocWrapper doc = null;

                // The action is compared after ToUpper, so "jump" and "Jump" match. A null Action
                // throws here, is caught below and is reported as InternalError.
                if (request.Action.ToUpper() == "JUMP")
                {
                    m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: Jump Action. SrcView={1}, DestView={2}, SrcDocGUID={3}", System.Reflection.MethodBase.GetCurrentMethod().Name, request.SrcView, request.DestView, request.SrcDOCGUID);

                    doc = gen.GetDrilldownQueryDocForJump();
                }
                else if (request.Action.ToUpper() == "WF")
                {
                    m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: WF Action", System.Reflection.MethodBase.GetCurrentMethod().Name);

                    doc = gen.GetDrilldownQueryDocForWF();

                    m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: ReferenceKey = {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, doc.ReferenceKey);

                    // The widget query held in the session is cleared once the WF document has
                    // been generated.
                    System.Web.HttpContext.Current.Session["AdHocQueryFromWidget"] = null;
                }
                else
                {
                    m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: Unknow action={1}", System.Reflection.MethodBase.GetCurrentMethod().Name, request.Action);
                    errCode = LogSearchError.IncorrectParameter;
                    // The early returns skip the leave log at the end of the method, and Data
                    // stays empty.
                    jsonResult.Meta = ReturnCodeUtility.CreateMeta(errCode, m_stringTable, string.Empty);
                    return Newtonsoft.Json.JsonConvert.SerializeObject(jsonResult);
                }

                if (doc == null)
                {
                    m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: Cannot find log query document object.", System.Reflection.MethodBase.GetCurrentMethod().Name);
                    errCode = LogSearchError.UnknowError;
                    jsonResult.Meta = ReturnCodeUtility.CreateMeta(errCode, m_stringTable, string.Empty);
                    return Newtonsoft.Json.JsonConvert.SerializeObject(jsonResult);
                }

                // Same save-then-reload step as in QueryLogByFilters. The document is stored as a
                // temporary document, and the untranslated copy is read back by the returned GUID.
                doc = AdHocQuery.AdHocQuery.LoadUntranslatedSavedQueryDoc(m_user.UserGuid, this.serializeDocumentToDB("none", doc), m_connStrReader);

                AllFilters filters;
                AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility.DataModels.Search_Request filter;
                LogQueryUtility queryUtility = new LogQueryUtility(m_user);
                // Rebuilds both the filter panel data and a Search_Request from the stored
                // document. That request then drives the data table composition below.
                queryUtility.GenAllFiltersAndRequestFromDoc(doc, out filters, out filter);
                // Drilldown results are shown with the advanced filter hidden and not linked to
                // any saved filter, so the saved filter GUID is cleared.
                filter.HideAdvancedFilter = "1";
                filters.HideAdvancedFilter = "1";
                filters.SavedFilterGUID = "";
                m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: Generate all filters data and request from query document.", System.Reflection.MethodBase.GetCurrentMethod().Name);

                AdHocQuery.LogQueryResultProvider provider = queryUtility.GenerateResultTable(doc);
                m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: Generate LogQueryResultProvider.", System.Reflection.MethodBase.GetCurrentMethod().Name);

                jsonResult.Data.Filters = filters;
                jsonResult.Data.DataTable = queryUtility.ComposeLogSearchDataTable(filter, provider);
                jsonResult.Data.LogFilter = filter;
                m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: Compose log search data table.", System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                // Any failure after the try starts is reported as InternalError. Fields of Data
                // assigned before the exception remain in the reply.
                m_log.ErrorFormat("__WebAPILogSearchUtility__:{0}, Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                errCode = LogSearchError.InternalError;
            }

            if (bExceedMaxResultLimit)
            {
                jsonResult.Meta = ReturnCodeUtility.CreateMeta(LogSearchError.ExceedRecordsLimitation, m_stringTable, strLogQueryMaxRM);
            }
            else
            {
                jsonResult.Meta = ReturnCodeUtility.CreateMeta(errCode, m_stringTable, string.Empty);
            }
            string jsonResultString = Newtonsoft.Json.JsonConvert.SerializeObject(jsonResult);
            m_log.DebugFormat("__WebAPILogSearchUtility__: <<<< Leave {0}.{1}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return jsonResultString;
        }

        /// <summary>
        /// Returns an empty string whatever the parameter is.
        /// </summary>
        public string ExportLogData(string strParm)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string whatever the parameter is.
        /// </summary>
        public string CheckExportingStatus(string strParm)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return string.Empty;
        }

        public AdHocQuery.QueryDocWrapper ComposeQueryDocument(string strUserGUID, Search_Request request)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}, UserGUID={2}, DataView={3}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, strUserGUID, request.DataView);
            AdHocQuery.QueryDocWrapper queryDoc = new AdHocQuery.QueryDocWrapper();
            queryDoc.UserGuid = strUserGUID;

            // A saved filter GUID is reused as the document GUID. Without one, a fresh GUID is
            // generated.
            if (request.SavedFilterGUID != null && request.SavedFilterGUID.Length > 0)
            {
                queryDoc.Guid = request.SavedFilterGUID;
            }
            else
            {
                queryDoc.Guid = System.Guid.NewGuid().ToString(); ;
            }

            // Null lists are replaced with empty ones on the caller's request object, so the loops
            // in the helper methods below can run over them.
            if (request.AdvancedFilters == null)
            {
                request.AdvancedFilters = new System.Collections.Generic.List<Search_AdvancedFilter>();
            }

            if (request.CustomizedColumns == null)
            {
                request.CustomizedColumns = new System.Collections.Generic.List<string>();
            }

            queryDoc.Name = request.FilterName;
            queryDoc.ViewID = request.DataView;
            // Enum.Parse throws if the view type string from the metadata is not a member name of
            // ViewType.
            queryDoc.ViewType = (AdHocQuery.ViewType)Enum.Parse(typeof(AdHocQuery.ViewType), m_uiMeta.GetViewType(queryDoc.ViewID));
            queryDoc.FunctionType = AdHocQuery.FunctionType.ADMIN;

            // The product step must run before the advanced filter step. It may append a value to
            // an advanced filter, and that value only reaches the document when addAdvancedFilters
            // turns the filters into criteria.
            addTimeRangeCrietria(ref request, ref queryDoc);
            m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: Add time range to crietria.", System.Reflection.MethodBase.GetCurrentMethod().Name);

            addSelectedProductsCrietria(ref request, ref queryDoc);
            m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: Add selected product to crietria.", System.Reflection.MethodBase.GetCurrentMethod().Name);

            addAdvancedFilters(ref request, ref queryDoc);
            m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: Add advanced filters", System.Reflection.MethodBase.GetCurrentMethod().Name);

            // Descending is the default. Only ASC equal to "1" switches to ascending.
            AdHocQuery.OrderByClauseType orderbyType = AdHocQuery.OrderByClauseType.DESC;

            if (request.ASC == "1")
            {
                orderbyType = AdHocQuery.OrderByClauseType.ASC;
            }

            // Only an empty SortBy triggers the default lookup. A null SortBy skips it and then
            // fails the check below, so no order-by item is added.
            if (request.SortBy == string.Empty)
            {
                request.SortBy = m_uiMeta.GetDefaultSortKeyByViewID(request.DataView);

                // The last fallback is the first logic field of the view, always sorted ascending
                // whatever ASC was. If the field set is empty, SortBy stays empty and no order-by
                // is added.
                if (request.SortBy == string.Empty)
                {
                    AdHocQuery.FieldSet fieldset;
                    m_uiMeta.GetLogicFieldSetByViewID(queryDoc.ViewID, out fieldset);

                    if (fieldset.Count > 0)
                        request.SortBy = fieldset[0].FieldID;

                    m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: Get sort by field from logic field set. SortBy={1} . ", System.Reflection.MethodBase.GetCurrentMethod().Name, request.SortBy);

                    orderbyType = AdHocQuery.OrderByClauseType.ASC;
                }
            }

            if (!string.IsNullOrEmpty(request.SortBy))
            {
                m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: Add order by item. SortBy={1}", System.Reflection.MethodBase.GetCurrentMethod().Name, request.SortBy);

                queryDoc.AddOrderByItem(request.SortBy, orderbyType);
            }

            addCustomizedColumns(request, ref queryDoc);
            m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: Add customized columns.", System.Reflection.MethodBase.GetCurrentMethod().Name);

            // Select fields come from the view's logic fields, not from the request, so every call
            // adds the same fields for a given view.
            addAllQueryField(ref queryDoc);
            m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: Add all query fields.", System.Reflection.MethodBase.GetCurrentMethod().Name);

            return queryDoc;
        }

        /// <summary>
        /// Adds a one-of criterion on the view's entity key for the selected products, unless an
        /// advanced filter already covers the entity.
        /// </summary>
        private void addSelectedProductsCrietria(ref Search_Request request, ref AdHocQuery.QueryDocWrapper doc)
        {
            string strEntityFieldName = m_uiMeta.GetEntityKeyByViewID(doc.ViewID);
            m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: Entity field name={1}.", System.Reflection.MethodBase.GetCurrentMethod().Name, strEntityFieldName);

            foreach (Search_AdvancedFilter criteria in request.AdvancedFilters)
            {
                // Finds the customized column whose name matches the filter's field ID, then reads
                // its values.
                a_customcol_obj columnObj = request.CustomizedColumnObjList.Find(x => x.colname == criteria.FieldID);

                if (!string.IsNullOrEmpty(columnObj.values))
                {
                    // For a product-scope-equals filter in the four listed subfeatures, the
                    // column's values are added to that filter. The method returns with no
                    // separate product criterion, and the added value becomes part of the
                    // criterion built later in addAdvancedFilters.
                    if (criteria.OpID == AdHocQuery.OperatorID.OP_PRODSCOPE_EQ.ToString().Trim() && (request.SubFeature == LogSearchSubFeature.EventListView || request.SubFeature == LogSearchSubFeature.LiveXView || request.SubFeature == LogSearchSubFeature.SecurityMessageListView || request.SubFeature == LogSearchSubFeature.Widget))
                    {
                        criteria.Values.Add(columnObj.values);
                        m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: Find entity key in advanced filter. Key={1}.", System.Reflection.MethodBase.GetCurrentMethod().Name, strEntityFieldName);
                        return;
                    }
                }

                // An advanced filter on the entity key field also suppresses the product
                // criterion, leaving the user's own filter in charge.
                if (criteria.FieldID == strEntityFieldName)
                {                    
                    m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: Find entity key in advanced filter. Key={1}.", System.Reflection.MethodBase.GetCurrentMethod().Name, strEntityFieldName);
                    return;
                }
            }

            // This loop only logs each selected product.
            foreach(string product in request.Products.SelectedProduct)
            {
                m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: SelectedProduct={1}.", System.Reflection.MethodBase.GetCurrentMethod().Name, product);

            }

            // No criterion is added if the view has no entity key.
            if (!string.IsNullOrEmpty(strEntityFieldName) && request.Products.SelectedProduct != null)
            {
                AdHocQuery.Criterion criteria = new AdHocQuery.Criterion();
                criteria.Guid = System.Guid.NewGuid().ToString();
                criteria.FieldId = strEntityFieldName;
                criteria.OperatorID = AdHocQuery.OperatorID.OP_ONE_OF.ToString();
                criteria.FieldType = AlmeZo.CALLEDOR.Utilities.DataAdapter.Common.DataAdapterDefine.DataType.Machine_Wizard.ToString();
                criteria.MatchCondition = "AND";
                criteria.SetSelectedNodesValue(request.Products.SelectedProduct.ToArray<string>());

                //Parameterized Query
                System.Collections.Generic.List<string> oUserSelectedParameterFieldsName = new System.Collections.Generic.List<string>();
                // A criterion is Parameterized when the metadata lists parameter names for its
                // field in this view, and Static otherwise. The time range and advanced filter
                // methods follow the same rule.
                m_uiMeta.GetParameterNames(strEntityFieldName, doc.ViewID, ref oUserSelectedParameterFieldsName);

                if (oUserSelectedParameterFieldsName.Count == 0)
                {
                    criteria.CriterionType = AdHocQuery.CriterionType.Static.ToString();
                }
                else
                {
                    criteria.CriterionType = AdHocQuery.CriterionType.Parameterized.ToString();
                }

                doc.AddCriterion(criteria);

                AdHocQuery.QueryDoc_ProductScope productQueryScope;
                // Enum.TryParse also accepts numeric text. IsDefined rejects numbers that are not
                // named members; for example, "99" parses but is refused. The scope then keeps its
                // previous value, as it does for text that cannot be parsed.
                if (Enum.TryParse(request.Products.Type, out productQueryScope)
                    && Enum.IsDefined(typeof(AdHocQuery.QueryDoc_ProductScope), productQueryScope))
                {

                    doc.QueryProductScope = productQueryScope;
                }
            }
        }

        private void addTimeRangeCrietria(ref Search_Request request, ref AdHocQuery.QueryDocWrapper doc)
        {
            string strTimeFieldName = m_uiMeta.GetTimeRangeKeyByViewID(doc.ViewID);
            m_log.DebugFormat("__WebAPILogSearchUtility__: {0}: Time range field name={1}.", System.Reflection.MethodBase.GetCurrentMethod().Name, strTimeFieldName);

            // Views with no time range key get no time criterion.
            if (strTimeFieldName.Length > 0)
            {
                AdHocQuery.Criterion criteria = new AdHocQuery.Criterion();
                criteria.Guid = System.Guid.NewGuid().ToString();
                criteria.FieldId = strTimeFieldName;
                criteria.OperatorID = AdHocQuery.OperatorID.OP_STR_BETWEEN.ToString(); ;
                criteria.MatchCondition = "AND";
                criteria.FieldType = this.m_uiMeta.GetFieldTypeByFieldId(criteria.FieldId); ;
                string strBeginTimeValue = string.Empty;
                string strEndTimeValue = string.Empty;

                // Only the ID "%custom%" takes its bounds from Begin and End. Every other ID goes
                // through GetTimeRangeValues.
                if (request.TimeRange.ID == "%custom%")
                {
                    strBeginTimeValue = request.TimeRange.Begin;
                    strEndTimeValue = request.TimeRange.End;
                }
                else
                {
                    GetTimeRangeValues(request.TimeRange.ID, ref strBeginTimeValue, ref strEndTimeValue);
                }

                // The two values are the lower and upper bounds of the between operator, in that
                // order.
                criteria.SetValue(new string[] { strBeginTimeValue, strEndTimeValue });

                System.Collections.Generic.List<string> oUserSelectedParameterFieldsName = new System.Collections.Generic.List<string>();
                m_uiMeta.GetParameterNames(criteria.FieldId, doc.ViewID, ref oUserSelectedParameterFieldsName);

                if (oUserSelectedParameterFieldsName.Count == 0)
                {
                    criteria.CriterionType = AdHocQuery.CriterionType.Static.ToString();
                }
                else
                {
                    criteria.CriterionType = AdHocQuery.CriterionType.Parameterized.ToString();
                }

                
                doc.AddCriterion(criteria);
            }
        }

        private void GetTimeRangeValues(string strTimeRangeID, ref string strBegin, ref string strEnd)
        {
            // A preset range is passed on unresolved. The range ID becomes the begin value and
            // "%now%" the end. For example, ID "X" gives the pair ("X", "%now%").
            strEnd = "%now%";
            strBegin = strTimeRangeID;
        }

        /// <summary>
        /// Turns each advanced filter into a criterion. The field type comes from the metadata,
        /// except for the entity key field, which is typed Text.
        /// </summary>
        private void addAdvancedFilters(ref Search_Request request, ref AdHocQuery.QueryDocWrapper doc)
        {
            string strEntityFieldName = m_uiMeta.GetEntityKeyByViewID(doc.ViewID);

            foreach (Search_AdvancedFilter criteria in request.AdvancedFilters)
            {
                AdHocQuery.Criterion query = new AdHocQuery.Criterion();

                query.Guid = System.Guid.NewGuid().ToString();
                query.FieldId = criteria.FieldID;
                query.OperatorID = criteria.OpID;

                // "0" means OR. Any other value, including null, gives AND.
                switch(criteria.MatchCondition)
                {
                    case "0": //OR
                        query.MatchCondition = "OR";
                        break;
                    default:
                        query.MatchCondition = "AND";
                        break;
                }

                if (query.FieldId == strEntityFieldName)
                {
                    query.FieldType = AlmeZo.CALLEDOR.Utilities.DataAdapter.Common.DataAdapterDefine.DataType.Text.ToString();
                }
                else
                {
                    query.FieldType = m_uiMeta.GetFieldTypeByFieldId(query.FieldId);
                }

                // Two or more values are set as an array, and exactly one as a single value. With
                // none, no value is set on the criterion.
                if (criteria.Values.Count > 1)
                {
                    query.SetValue(criteria.Values.ToArray<string>());
                }
                else
                {
                    if (criteria.Values.Count == 1)
                    {
                        query.SetValue(criteria.Values[0]);
                    }
                }
                
                System.Collections.Generic.List<string> oUserSelectedParameterFieldsName = new System.Collections.Generic.List<string>();
                m_uiMeta.GetParameterNames(query.FieldId, doc.ViewID, ref oUserSelectedParameterFieldsName);

                if (oUserSelectedParameterFieldsName.Count == 0)
                {
                    query.CriterionType = AdHocQuery.CriterionType.Static.ToString();
                }
                else
                {
                    query.CriterionType = AdHocQuery.CriterionType.Parameterized.ToString();
                }

                doc.AddCriterion(query);
            }
        }

        /// <summary>
        /// This function is used to add field to logquerydocument based on logic fields of a view
        /// </summary>
        private void addAllQueryField(ref AdHocQuery.QueryDocWrapper doc)
        {
            AdHocQuery.FieldSet fieldset;
            m_uiMeta.GetLogicFieldSetByViewID(doc.ViewID, out fieldset);

            if (fieldset != null)
            {
                for (int i = 0; i < fieldset.Count; i++)
                {
                    if (fieldset[i].SelectType != AdHocQuery.FieldSelectType.EXCLUSIVE)
                        doc.AddSelectField(fieldset[i].FieldID);
                }
            }
        }

        /// <summary>
        /// This function is used to add customized column to logquerydocument based on user selection
        /// </summary>
        private void addCustomizedColumns(Search_Request request, ref AdHocQuery.QueryDocWrapper doc)
        {
            // Joins the chosen columns with commas and no spaces. For example, ["A", "B"] gives
            // "A,B", and an empty list gives "".
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            foreach (string column in request.CustomizedColumns)
            {
                if (builder.Length > 0)
                {
                    builder.Append(",");
                }

                builder.Append(column);
            }

            doc.CustomizedColumns = builder.ToString();
        }

        /// <summary>
        /// Serialize Document to db for using.
        /// </summary>
        public string serializeDocumentToDB(string saveAction, AdHocQuery.QueryDocWrapper doc)
        {
           m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            // A null document returns null with nothing saved and no audit entry.
            string newQueryResGuid = null;
            if (doc != null)
            {
                m_log.DebugFormat("__WebAPILogSearchUtility__: saveAction={0}, doc.GUID={1}", saveAction, doc.Guid);

                // "update" and a failed save return the document's own GUID. "insert" and the
                // default case replace it with the GUID the store returns.
                newQueryResGuid = doc.Guid;

                enAuditEventID eventID = enAuditEventID.AuditEvnetID_Log_QueryProfile_Create;

                // result target default = success
                enUserOperationResult result = enUserOperationResult.UserOperation_Success;
                bool auditCurTargetLog = true;

                try
                {
                    switch (saveAction)
                    {
                        case "insert":
                            eventID = enAuditEventID.AuditEvnetID_Log_QueryProfile_Create;
                            newQueryResGuid = AdHocQuery.AdHocQuery.CreateSavedQueryDoc(doc, ResourceACLType.UserGroup, m_connStrReader);
                            break;

                        case "update":
                            eventID = enAuditEventID.AuditEvnetID_Log_QueryProfile_Modify;
                            AdHocQuery.AdHocQuery.UpdateSavedQueryDoc(doc, m_connStrReader);
                            break;

                        default:
                            // Temporary saves are not audited. Their GUIDs are kept in the session
                            // list instead.
                            auditCurTargetLog = false;
                            newQueryResGuid = AdHocQuery.AdHocQuery.CreateTempQueryDoc(doc, ResourceACLType.UserGroup, m_connStrReader);
                            updateTempQueryList(newQueryResGuid);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and recorded as a failed result, not rethrown, so
                    // the caller still gets a GUID back.
                    result = enUserOperationResult.UserOperation_Fail;
                    m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: Exception:{1}.", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                }

                if (auditCurTargetLog)
                {
                    // The audit entry needs m_user to be set, and it records the document name
                    // with the operation result.
                    AuditUtilityModule.AuditUserLog(m_connStrReader.GetConnectionString(), ((System.Web.Security.MembershipUser)m_user).UserName, m_user.ADGroupName, m_user.UserGuid, eventID, result, new string[] { doc.Name });
                }
            }
            return newQueryResGuid;
        }

        /// <summary>
        /// Adds a temporary document GUID to the session list, starting a new list if the session
        /// holds none. Null and duplicate GUIDs are skipped.
        /// </summary>
        private void updateTempQueryList(string guid)
        {
            System.Collections.Generic.List<string> targetlist;
            if (System.Web.HttpContext.Current.Session["AdHocQuery_TempQuery_List"] is System.Collections.Generic.List<string>)
            {
                targetlist = System.Web.HttpContext.Current.Session["AdHocQuery_TempQuery_List"] as System.Collections.Generic.List<string>;
            }
            else
            {
                targetlist = new System.Collections.Generic.List<string>();
            }

            if (guid != null && !targetlist.Contains(guid))
            {
                targetlist.Add(guid);
            }

            // Writing the list back is needed for a newly created list. Without it, that list
            // would never reach the session.
            System.Web.HttpContext.Current.Session["AdHocQuery_TempQuery_List"] = targetlist;
        }

        private static readonly ILog m_log = LogManager.GetLogger(typeof(SearchLogResource));
    }
}
