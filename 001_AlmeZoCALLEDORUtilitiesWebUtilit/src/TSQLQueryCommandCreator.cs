/*
 * Builds a parameterized T-SQL command from a query document: a SELECT list mapped from logical
 * field IDs to physical column names, a FROM over either a base view or a table-valued function
 * call, a WHERE clause built from criteria (flat or grouped in braces), an optional ACL join, then
 * GROUP BY and ORDER BY. GetQueryCommand is the entry point. It replaces m_queryCommand, then
 * calls parseDocToCommand, which fills CommandText and adds every value parameter through
 * m_queryCommand.Params. It then derives the count queries by cutting the finished text at
 * m_mainSelectIndex and m_mainFromIndex, which parsing recorded. Because all helpers write into
 * these instance fields, the calls must run in this order on one instance. That instance cannot
 * build two commands at the same time.
 */
using log4net;
using log4net.Config;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Globalization;
using System.Diagnostics;
using System.Text.RegularExpressions;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WFCommader.WFInformation;
using AlmeZo.CALLEDOR.Utilities.WFUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /// <summary>
    /// Implementation of query command creator. In this case, the 
    /// output query command is TSQL. This component is used for 
    /// DLP and VS 8.4
    /// </summary>
	public class TSQLQueryCommandCreator : IQueryCommandCreator
	{
        #region private member
        /// <summary>
        /// Static, so one logger is shared by every instance. Each public call logs its entry and
        /// exit at Info level.
        /// </summary>
        private static readonly ILog m_logger = 
            LogManager.GetLogger(typeof(TSQLQueryCommandCreator));
        /// <summary>
        /// Stamped on every returned command so the caller knows to run the text through the SQL
        /// Server client.
        /// </summary>
        private const string QUERY_PROVIDER_NAME = "System.Data.SqlClient";
        /// <summary>
        /// Resolves logical view and field IDs to physical names (GetViewPhysicalName,
        /// GetFieldPhysicalName) and to XSD type strings such as "xs:dateTime", which pick the
        /// parameter DbType.
        /// </summary>
        private XSDLoader m_xsdLoader;
        /// <summary>
        /// Supplies operator templates, functor templates, value-set lookups for dynamic values,
        /// control types and per-view ACL keys used while building each clause.
        /// </summary>
        private UIMetaQuery m_uiMetaQuery;
        /// <summary>
        /// The command under construction. It is recreated at the start of each GetQueryCommand
        /// call, so parameters from an earlier call never carry over. Every helper that adds a
        /// parameter writes into its Params.
        /// </summary>
        private QueryCommand m_queryCommand;
        /// <summary>
        /// Character offset in CommandText where the main SELECT begins. It is 0 unless an ACL
        /// declaration is placed in front of the query, in which case it is the prefix length plus
        /// one space.
        /// </summary>
        private int m_mainSelectIndex;
        /// <summary>
        /// Character offset in CommandText of the "FROM" keyword of the main query. For "SELECT [a]
        /// AS [x]" (17 characters), " FROM " is appended at 17, so this is 18. It moves by
        /// m_mainSelectIndex when an ACL prefix is added.
        /// </summary>
        private int m_mainFromIndex;
        #endregion
 
        #region public member
        /// <summary>
        /// Both loaders receive an empty path here. Only the two-argument constructor names real
        /// metadata and schema files.
        /// </summary>
        public TSQLQueryCommandCreator()
        {
            XmlConfigurator.Configure();
            this.m_xsdLoader = XSDLoader.LoadXml("");
            this.m_uiMetaQuery = UIMetaQuery.LoadXml("");

        }
        /// <summary>
        /// comstructor.
        /// </summary>
        /// <param name="metaFilePath"></param>
        /// <param name="schemaFilePath"></param>
        public TSQLQueryCommandCreator(string metaFilePath, string schemaFilePath)
        {
            // Reads log4net settings from the application configuration on every construction,
            // before the loaders run.
            XmlConfigurator.Configure();
            this.m_xsdLoader = XSDLoader.LoadXml(schemaFilePath);
            this.m_uiMetaQuery = UIMetaQuery.LoadXml(metaFilePath);
        }


        #region IQueryCommandCreator 成員

        /// <summary>
        /// parseDocToCommand must run before getSelectCountQueryString, because the count builder
        /// relies on the offsets and CommandText that parsing leaves in the instance fields.
        /// </summary>
        public QueryCommand GetQueryCommand(QueryDocWrapper docWrapper, string connStr)
        {
            TSQLQueryCommandCreator.m_logger.Info("==> TSQLQueryCommandCreator::GetQueryCommand()");

            // A fresh command per call keeps parameter numbering and the Params collection scoped
            // to this document only.
            m_queryCommand = new QueryCommand();
            m_queryCommand.ConnString = connStr;
            m_queryCommand.ProviderName = QUERY_PROVIDER_NAME;

            // 1. parse doc and set CommandText, SelectCountCmdText
            parseDocToCommand(docWrapper, connStr);
            // The count text is sliced from the finished CommandText. Any ACL prefix in front of
            // the main SELECT is carried into each count query.
            m_queryCommand.SelectCountCmdText = getSelectCountQueryString(m_queryCommand.CommandText);

            TSQLQueryCommandCreator.m_logger.Info("<== TSQLQueryCommandCreator::GetQueryCommand()");
            return m_queryCommand;
        }

        #endregion
        #endregion

        #region private member

        /// <summary>
        /// Parse TRM, and generate adhoc query TSQL command.
        /// </summary>
        /// <param name="doc"></param>
        private void parseDocToCommand(QueryDocWrapper docWrapper, string connStr)
        {
            // Set only when the temp-table form of the ACL prefix is used. It makes the method
            // append a statement that drops that temp table.
            bool enableGroupByACL = false;
            //<Columns>
            string selectString = "SELECT ";
            // Select distinct
            if (docWrapper.SelectDistinct)
            {
                selectString += "DISTINCT ";
            }
            // select top N
            if (docWrapper.SelectTopN != 0)
            {
                // TOP is written as an integer literal taken straight from the document. A value
                // of zero means no TOP clause.
                selectString += "TOP " + docWrapper.SelectTopN + " ";
            }
            // If the document selects no columns, SelectClauseParser falls back to every
            // selectable field of the view.
            selectString += this.SelectClauseParser(docWrapper.ViewID, docWrapper.SelectClause);
            // Recorded here because the SELECT list length is final at this point. The offset
            // points one past the current end, where "FROM" will start after the leading space of
            // " FROM ".
            m_mainSelectIndex = 0;
            m_mainFromIndex = selectString.Length + 1;
            // 3. From
            selectString += " FROM ";
            // A base view is referenced by its physical name. A "View" is a table-valued function
            // call whose parameter placeholders are replaced with query parameters. Any other view
            // type stops the build with an exception.
            switch (docWrapper.ViewType)
            {
                case ViewType.BaseView:
                    selectString += "[" + m_xsdLoader.GetViewPhysicalName(docWrapper.ViewID) + "]";
                    break;
                case ViewType.View:
                    selectString += this.getITVF(docWrapper, connStr);
                    break;
                default:
                    string errorMessage = string.Format("ViewType is not defined. doc guid={0}", docWrapper.Guid);
                    TSQLQueryCommandCreator.m_logger.Error(errorMessage);
                    throw new AdHocQueryException(errorMessage);
            }

            // The logical ViewID, bracketed, becomes the table alias after either FROM form.
            selectString += " [" + docWrapper.ViewID + "]";

            // 4. Where
            string aclJoinString = string.Empty;
            string criteriaString = string.Empty;
            // When braces exist, the flat WhereClause is ignored. Both paths can set aclJoinString
            // through the ref argument.
            if (docWrapper.BraceList.Count > 0)
            {
                criteriaString = criteriaParserWithBrace(docWrapper, connStr, ref aclJoinString);
            }
            else
            {
                criteriaString = criteriaParser(docWrapper, docWrapper.WhereClause.CriterionCollection, connStr, ref aclJoinString);
            }


            if (!String.IsNullOrEmpty(aclJoinString))
            {
                // aclJoinString has the form "<join clause> ; <statement producing ACL rows>".
                // Splitting on ';' gives the join in [0] and the ACL row statement in [1]. Only
                // those two pieces are used.
                string[] aclString = aclJoinString.Split(';');
                if (aclString != null && aclString.Length > 1)
                {
                    string aclSqlString = string.Empty;
                    //inventory grouping uses a temp table, other queries use a table variable.
                    if (docWrapper.QueryProductScope == QueryDoc_ProductScope.InventoryViewGrouping)
                    {
                        // The object type and the temp-table name are passed as parameters into
                        // the existence check rather than written into the text.
                        QueryParameter paramIdentify = new QueryParameter();
                        paramIdentify.ParamType = DbType.String;
                        paramIdentify.ParamValue = "U";
                        paramIdentify = m_queryCommand.Params.Add(paramIdentify);

                        QueryParameter paramTable = new QueryParameter();
                        paramTable.ParamType = DbType.String;
                        paramTable.ParamValue = "tempdb.dbo.#temp_Inventory_ForGrouping";
                        paramTable = m_queryCommand.Params.Add(paramTable);
                        // The prefix drops any leftover #temp_Inventory_ForGrouping, recreates it
                        // keyed by Entity_Guid, and then runs the ACL statement from the join
                        // string, so the join has rows to match.
                        aclSqlString = string.Format(@"IF EXISTS ( SELECT ID FROM tempdb.dbo.sysobjects o WHERE o.xtype in ({0}) AND o.id = OBJECT_ID({1}))" +
                                        "BEGIN DROP TABLE #temp_Inventory_ForGrouping END" +
                                        " CREATE TABLE #temp_Inventory_ForGrouping (Entity_Guid CHAR(36) primary key clustered) "
                                        , paramIdentify.ParamName
                                        , paramTable.ParamName)
                                        + aclString[1];
                        // Resulting layout: ACL prefix, a space, the main SELECT ... FROM ...
                        // [ViewID], a space, then the INNER JOIN. WHERE, GROUP BY and ORDER BY are
                        // appended after the join.
                        selectString = aclSqlString + " " + selectString + " " + aclString[0];
                        enableGroupByACL = true;
                    }
                    else
                    {
                        // The table variable is filled by inserting the rows of the ACL SELECT.
                        // The join from criteriaParser then matches acl.ACL_Guid against the
                        // entity column.
                        aclSqlString = "DECLARE @acl table(acl_guid char(36) COLLATE DATABASE_DEFAULT NOT NULL PRIMARY KEY) insert into @acl " + aclString[1];
                        selectString = aclSqlString + " " + selectString + " " + aclString[0]; ;
                    }
                    // Shift both offsets past the prefix and its separating space. For example, a
                    // 120-character prefix puts the main SELECT at 121, and the FROM offset grows
                    // by 121.
                    m_mainSelectIndex = aclSqlString.Length + 1;
                    m_mainFromIndex += m_mainSelectIndex;
                }
                else
                {
                    // A join string with no ';' piece has no row statement to run first, so it is
                    // appended as is.
                    selectString += aclJoinString;
                }
            }

            TSQLQueryCommandCreator.m_logger.DebugFormat("criteriaString = {0}", criteriaString);

            // WHERE is added only when some criterion produced text. An ACL INNER JOIN still
            // restricts rows without it.
            if (criteriaString != string.Empty)
            {
                selectString += " WHERE ";
                selectString += criteriaString;
            }

            // 5.Group by
            if (docWrapper.GroupByClause != string.Empty)
            {
                selectString += " Group By ";
                // Group-by field names are mapped to physical names and bracket-quoted.
                selectString += GroupByClauseParser(docWrapper.ViewID, docWrapper.GroupByClause);
            }

            // 6.Order by
            if (docWrapper.OrderByClause != string.Empty)
            {
                selectString += " Order By ";
                // Each order-by entry must be "field ASC" or "field DESC". OrderByClauseParser
                // throws otherwise.
                selectString += OrderByClauseParser(docWrapper.ViewID, docWrapper.OrderByClause);
            }

            if (enableGroupByACL)
            {
                // The drop of the temp table is appended after a '|' separator, so CommandText
                // carries the query and the cleanup as two segments.
                m_queryCommand.CommandText = selectString + "|DROP TABLE #temp_Inventory_ForGrouping";
            }
            else
            {
                m_queryCommand.CommandText = selectString;
            }
        }

        //----------------Utility Methods for parsing-------------------
        /// <summary>
        /// Generate command text 
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        private string[] getSelectCountQueryString(string sql)
        {
            // The check looks for "GROUP BY" anywhere in the upper-cased text. A match routes to
            // one COUNT(DISTINCT) query per grouped field; otherwise a single COUNT(*) query is
            // built.
            if (sql.ToUpper().Contains("GROUP BY"))
            {
                return getGroupBySelectCountQueryString(sql);
            }
            else
            {
                return getSimpleSelectCountQueryString(sql);
            }
        }
        /// <summary>
        /// Builds one count query per GROUP BY field. Each counts distinct values of that field
        /// over the same FROM, join and WHERE, with the ORDER BY and GROUP BY clauses removed.
        /// </summary>
        private string[] getGroupBySelectCountQueryString(string sql)
        {
            // step 1: remove Order by 
            string groupByClause;

            // Everything from the last ORDER BY onward is cut, including any '|DROP TABLE' segment
            // that follows it.
            int index = sql.ToUpper().LastIndexOf("ORDER BY");
            if (index != -1)
            {
                groupByClause = sql.Remove(index);
            }
            else
            {
                groupByClause = sql;
            }

            // The text after "GROUP BY" (8 characters) is the comma-separated list of quoted
            // fields that GroupByClauseParser produced. The GROUP BY clause itself is then
            // removed.
            index = groupByClause.ToUpper().LastIndexOf("GROUP BY");
            string fieldNames = groupByClause.Substring(index + 8);
            groupByClause = groupByClause.Remove(index);

            string[] fields = fieldNames.Split(',');

            if (fields == null)
            {
                string[] nullStrings = new string[1];
                nullStrings[0] = string.Empty;
                return nullStrings;
            }
            // preString keeps any ACL prefix before the main SELECT. remainStatement runs from
            // "FROM" to just before GROUP BY. Both cuts use the offsets recorded during parsing.
            string preString = groupByClause.Substring(0, m_mainSelectIndex);
            string remainStatement = groupByClause.Substring(m_mainFromIndex);

            string[] result = new string[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                string tempField = fields[i].Trim();
                // For example, grouping by [A], [B] yields two queries: "<prefix>SELECT
                // COUNT(DISTINCT [A]) FROM ..." and the same with [B].
                result[i] = preString + "SELECT COUNT(DISTINCT ?Field) " + remainStatement;
                result[i] = result[i].Replace("?Field", tempField);
            }

            return result;
        }
        private string[] getSimpleSelectCountQueryString(string sql)
        {
            string[] resultString = new string[1];

            // Everything before the main SELECT is kept, and the select list is swapped for
            // COUNT(*).
            string preString = sql.Substring(0, m_mainSelectIndex) + "SELECT COUNT(*) ";

            int index = m_mainFromIndex;
            if (index == -1)
            {
                resultString[0] = string.Empty;
                return resultString;
            }

            // The tail from "FROM" onward is kept unchanged, so joins, WHERE, any ORDER BY and a
            // trailing '|DROP TABLE' segment stay in the count text.
            string postString = sql.Substring(index);

            resultString[0] = preString + postString;

            return resultString;
        }
        /// <summary>
        /// Returns "[physical] AS [fieldID]" for each logical field of the view whose SelectType is
        /// not ForbidSelect, joined by commas. It returns an empty string when no field qualifies.
        /// </summary>
        private string getSelectStar(string viewID)
        {
            string strSelectStar = string.Empty;
            StringBuilder totalFields = new StringBuilder();
            FieldSet logSet;
            m_uiMetaQuery.GetLogicFieldSetByViewID(viewID, out logSet);

            string format = "[{0}] AS [{1}]";
            for (int i = 0; i < logSet.Count; i++)
            {
                if (logSet[i].SelectType != FieldSelectType.ForbidSelect)
                {
                    totalFields.Append(
                        string.Format(format,
                        m_xsdLoader.GetFieldPhysicalName(viewID,
                                logSet[i].FieldID), logSet[i].FieldID)
                    );
                    totalFields.Append(",");
                }
            }

            strSelectStar = totalFields.ToString();
            if (strSelectStar.Length != 0)
            {
                // Removes the trailing comma left by the loop.
                strSelectStar = strSelectStar.Substring(0, strSelectStar.Length - 1);
            }
            return strSelectStar;
        }
        /// <summary>
        /// Builds the comma-separated select list, one item per selected field. Each item is a
        /// bracketed physical column, or a fixed value inserted verbatim, optionally wrapped by a
        /// functor template, and always followed by a quoted alias.
        /// </summary>
        private string SelectClauseParser(string viewID, SelectClause selectFieldSet)
        {
            StringBuilder result = new StringBuilder();
            // With no selected fields, the select-star list is used and the loop below runs zero
            // times.
            if (selectFieldSet.Count == 0)
            {
                result.Append(getSelectStar(viewID));
            }

            for (int i = 0; i < selectFieldSet.Count; i++)
            {
                string fieldName = string.Empty;

                string aliasName = string.Empty;
                // FieldID takes precedence over FixedValue. If both are empty, the item text stays
                // empty and only the alias is written.
                if (selectFieldSet[i].FieldID != string.Empty)
                {
                    fieldName = m_xsdLoader.GetFieldPhysicalName(viewID, selectFieldSet[i].FieldID);
                    fieldName = "[" + fieldName + "]";
                }
                else if (selectFieldSet[i].FixedValue != string.Empty)
                {
                    fieldName = selectFieldSet[i].FixedValue;
                }

                if (selectFieldSet[i].FunctorID != null && selectFieldSet[i].FunctorID != string.Empty)
                {
                    FunctorInfo functorInfo = new FunctorInfo();
                    this.m_uiMetaQuery.GetFunctorInfo(selectFieldSet[i].FunctorID, out functorInfo);
                    // The functor template wraps the column by replacing @FIELD. For example,
                    // "MAX(@FIELD)" applied to [Col1] gives "MAX([Col1])".
                    fieldName = functorInfo.FunctorString.Replace("@FIELD", fieldName);
                }
                if (i != 0)
                {
                    result.Append(", ");
                }
                result.Append(fieldName);

                // The alias defaults to the logical FieldID. quoteIdentifier doubles any ']' so
                // the alias stays one bracketed identifier.
                if (selectFieldSet[i].AliasName != null && selectFieldSet[i].AliasName != string.Empty)
                {
                    aliasName = selectFieldSet[i].AliasName;
                }
                else
                {
                    aliasName = selectFieldSet[i].FieldID;
                }

                result.Append(" AS " + quoteIdentifier(aliasName));
            }
            return result.ToString();
        }
        /// <summary>
        /// Returns the physical function-call text for a parameterized view. Each parameter's
        /// physical name in that text is replaced by a generated query-parameter name, or by the
        /// keyword "default" when the document asks for the default value.
        /// </summary>
        private string getITVF(QueryDocWrapper doc, string connStr)
        {
            string viewName = m_xsdLoader.GetViewPhysicalName(doc.ViewID);

            // Add Parameters
            if (doc.ParameterClause.Count > 0)
            {
                m_logger.DebugFormat("TSQLQueryCommandCreartor: >>getITVF: doc.ParameterClause.Count={0}", doc.ParameterClause.Count);
                foreach (Parameter para in doc.ParameterClause)
                {
                    string paraPhysicalName = m_xsdLoader.GetFieldPhysicalName(doc.ViewID, para.name);
                    m_logger.DebugFormat("TSQLQueryCommandCreartor: >>getITVF: paraPhysicalName={0}", paraPhysicalName);
                    string paraType = m_xsdLoader.GetFieldType(doc.ViewID, para.name);
                    m_logger.DebugFormat("TSQLQueryCommandCreartor: >>getITVF: paraType={0}", paraType);
                    string paraValue = para.Value;
                    m_logger.DebugFormat("TSQLQueryCommandCreartor: >>getITVF: paraValue={0}", paraValue);
                    string controlType = m_uiMetaQuery.GetControlTypeByParaName(doc.ViewID, para.name);
                    m_logger.DebugFormat("TSQLQueryCommandCreartor: >>getITVF: controlType={0}", controlType);

                    // Calculate dynamic value
                    if (paraValue.Contains("%"))
                    {
                        string ValueSetID = m_uiMetaQuery.GetValueSetIdByControlType(controlType);
                        m_logger.DebugFormat("TSQLQueryCommandCreartor: >>getITVF: valueSetID={0}", ValueSetID);
                        if (ValueSetID != string.Empty)
                        {
                            paraValue = m_uiMetaQuery.GetDynamicValue(ValueSetID, paraValue, connStr);
                        }
                        // A resolved date is first rewritten in invariant-culture form so the
                        // stricter invariant parse below can read it.
                        if (paraType == "xs:dateTime")
                        {
                            m_logger.DebugFormat("ITVF date cal from db: {0}", paraValue);
                            paraValue = DateTime.Parse(paraValue).ToString(CultureInfo.InvariantCulture);
                            m_logger.DebugFormat("ITVF date parse again: {0}", paraValue);
                        }
                    }

                    // "default" is written into the call text as a bare keyword, so no query
                    // parameter is added for it.
                    if (para.DefaultValue)
                    {
                        paraValue = "default";
                    }
                    else
                    {
                        // Replace parameters
                        switch (paraType)
                        {
                            case "xs:string":
                                // For user controls, a non-empty Appendix on the document replaces
                                // the supplied value.
                                if (controlType == FieldType.User.ToString()
                                    && !string.IsNullOrEmpty(doc.Appendix))
                                {
                                    paraValue = doc.Appendix;
                                    m_logger.DebugFormat("TSQLQueryCommandCreartor: >>getITVF: Refine paraValue={0}", paraValue);
                                }
                                break;
                            case "xs:dateTime":
                                m_logger.DebugFormat("Get xs:datetime, string = {0}", paraValue);
                                // Normalized to "yyyy-MM-ddTHH:mm:ss". NoCurrentDateDefault makes
                                // a time-only input take the date 0001-01-01 rather than today.
                                paraValue = DateTime.Parse(
                                    paraValue,
                                    CultureInfo.InvariantCulture,
                                    DateTimeStyles.NoCurrentDateDefault).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                                break;
                            // Integer and decimal values pass through as text. Their parameter
                            // DbType comes from convertXsdTypeToDbType.
                            case "xs:integer":
                                break;
                            case "xs:decimal":
                                break;
                            default:
                                // raise exception
                                string errorMessage = string.Format("Data type is not defined in xsd. type = {0}", paraType.ToString());
                                TSQLQueryCommandCreator.m_logger.Error(errorMessage);
                                throw new AdHocQueryException(errorMessage);
                        }

                        m_logger.DebugFormat("ITVF date final: {0}", paraValue);

                        QueryParameter param = new QueryParameter();
                        param.ParamType = convertXsdTypeToDbType(paraType);

                        // int.Parse throws on a non-empty count that is not numeric. An empty
                        // count leaves ufs_count at 0.
                        int ufs_count = 0;
                        if (doc.WFQueryCount != "")
                        {
                            ufs_count = int.Parse(doc.WFQueryCount);
                        }
                        if (doc.ViewID == "SummaryToExport" && ufs_count > 0
                                && paraPhysicalName == "@TemplateFileName" && doc.ResultType == "WFExport")
                        {
                            // For a workflow export of SummaryToExport, the template-file-name
                            // parameter value gets ";" plus the query count appended. For example,
                            // "t.xlsx" with count 3 becomes "t.xlsx;3".
                            paraValue = paraValue + ";" + doc.WFQueryCount;
                        }
                        param.ParamValue = paraValue;
                        param = m_queryCommand.Params.Add(param);
                        // The returned parameter's ParamName is what goes into the SQL text in
                        // place of the physical parameter name.
                        paraValue = param.ParamName;
                    }
                    // Every occurrence of the physical parameter name in the call text is
                    // replaced, not only the first.
                    viewName = viewName.Replace(paraPhysicalName, paraValue);
                }
            }
            return viewName;
        }

        
        /// <summary>
        /// Calls the scalar function fn_IsAccessRoot for the user. It returns true only when the
        /// first column of the first row reads "1". Connection or query errors are logged at Debug
        /// level and yield false.
        /// </summary>
        private bool IsAccessRoot(string connStr, string UserGuid)
        {
            bool isRoot=false;
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                string comm = "select dbo.fn_IsAccessRoot (@1)";
                SqlDataReader sdr = null;
                try
                {
                    conn.Open();
                    SqlCommand cm = conn.CreateCommand();
                    cm.CommandText = comm;
                    cm.Parameters.AddWithValue("@1", UserGuid ?? string.Empty);
                    sdr = cm.ExecuteReader();
                    if (sdr.Read() && sdr[0].ToString().Equals("1"))
                    {
                        isRoot = true;
                    }
                }
                catch (Exception e)
                {
                    m_logger.DebugFormat("Open DB failed:{0}", e.Message.ToString());
                }
                finally
                {
                    if (sdr != null) sdr.Close();
                }
            }
            return isRoot;
        }

        /// <summary>
        /// Looks up the membership user stored in the HTTP session under "UserInfo". It returns
        /// true only when that user's Authorization string equals the decimal text of
        /// DLP_RoleType.Auth. It returns false when there is no HTTP context or session user.
        /// </summary>
        private bool IsUserRoleAsRoot()
        {
            CALLEDOR_MembershipUser CurrentUser = null;
            if (HttpContext.Current != null && HttpContext.Current.Session["UserInfo"] != null && HttpContext.Current.Session["UserInfo"] is CALLEDOR_MembershipUser)
            {
                CurrentUser = HttpContext.Current.Session["UserInfo"] as CALLEDOR_MembershipUser;
            }
            if (CurrentUser != null)
            {
                WFXMLUtilty wfutility = new WFXMLUtilty();
                if (wfutility.Validate_User_RoleByUserGuid(CurrentUser).Authorization == Convert.ToInt16(DLP_RoleType.Auth).ToString("d"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Calls fn_IsSelectAll for the reference key. It returns true only when that call returns
        /// "1". Any exception is logged and treated as false.
        /// </summary>
        private bool IsWithoutACL(string connStr, string RefKey)
        {
            bool IsAll = false;
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                string comm = "select dbo.fn_IsSelectAll(@1)";
                SqlDataReader sdr = null;
                try
                {
                    conn.Open();
                    SqlCommand cm = conn.CreateCommand();
                    cm.CommandText = comm;
                    cm.Parameters.AddWithValue("@1", RefKey ?? string.Empty);
                    sdr = cm.ExecuteReader();
                    if (sdr.Read() && sdr[0].ToString().Equals("1"))
                    {
                        IsAll = true;
                    }
                }
                catch (Exception e)
                {
                    m_logger.DebugFormat("Open DB failed:{0}", e.Message.ToString());
                }
                finally
                {
                    if (sdr != null) sdr.Close();
                }
            }
            return IsAll;
        }

        /// <summary>
        /// Adds extra OR terms for specific view and column pairs; name is the physical column
        /// name. The result is appended inside the criterion, and criteriaParser wraps the
        /// criterion in parentheses when it is not empty.
        /// </summary>
        private string AddAdditionalCriteria(string viewID, string name, string[] valueArray = null)
        {
            string Additional = string.Empty;
            switch (viewID)
            {
                case "CommandTrackingDetail":
                    //adhoc bug #6349 , add"" to caompare when viewId=CommandTrackingDetail
                    if (name == "EntityID")
                    {
                        Additional = " OR [EntityID] = ''";
                    }
                    break;
                case "UserAccessView":
                    // A first value of "N/A" on ADGroupName also matches rows where the group name
                    // is NULL or empty.
                    if (name == "ADGroupName" && (valueArray!=null && valueArray.Length>0 && valueArray[0] == "N/A"))
                    {
                        Additional = " OR [ADGroupName] IS NULL OR  [ADGroupName] = ''";
                    }
                    break;

            }
            return Additional;
        }

        /// <summary>
        /// Turns one list of criteria into WHERE text. Each criterion's operator template gets the
        /// bracketed column, its AND/OR match word and parameter names. Machine_Wizard criteria do
        /// not add WHERE text; they build the ACL join returned through strACLJoinString. When no
        /// join was built and the view has an entity key, a default user-based join is added.
        /// </summary>
        private string criteriaParser(QueryDocWrapper doc, CriterionCollection criteria, string connStr, ref string strACLJoinString)
        {
            m_logger.Info("==> criteriaParser(). view id = " + doc.ViewID);

            StringBuilder result = new StringBuilder();
            StringBuilder requiredCriteria = new StringBuilder();

            bool firstCriterionRequired = false;
            string Additional = string.Empty;
            // Combine all criteria into a string
            for (int i = 0; i < criteria.Count; i++)
            {
                // An invalid criterion is logged in full, then the build stops with its guid and
                // field ID.
                if (!isValidCriterion(criteria[i]))
                {
                    dumpCriterion(criteria[i]);
                    throw new AdHocQueryException(
                        string.Format("criteria parsing fail. guid = {0}, field = {1}.", criteria[i].Guid, criteria[i].FieldId));
                }

                // 1. Get FieldName
                string fieldPhysicalName = m_xsdLoader.GetFieldPhysicalName(doc.ViewID, criteria[i].FieldId);
                m_logger.DebugFormat("criteria[{0}]'s FieldId = {1}", i.ToString(), criteria[i].FieldId);
                m_logger.DebugFormat("criteria[{0}]'s physicalName = {1}", i.ToString(), fieldPhysicalName);

                // 2. get xsd type
                string xsdType = m_xsdLoader.GetFieldType(doc.ViewID, criteria[i].FieldId);
                // refine 
                if (doc.ViewID.Equals("EntityPatternUpdate") && criteria[i].FieldId.Equals("EntityPatternUpdate_PatternStatus") && criteria[i].OperatorID.Equals("OP_EQUAL"))
                {
                    //update criteria to >= wehen PatternStatus>=2
                    string[] PatternStatusString;
                    if (criteria[i].FieldType == FieldType.Condition.ToString())
                    {
                        PatternStatusString = criteria[i].GetValues();
                    }
                    else
                    {
                        PatternStatusString = getValueStrings(doc.ViewID, criteria[i], connStr);
                    }

                    if (Convert.ToInt32(PatternStatusString[0]) >= 2)
                    {
                        criteria[i].OperatorID = "OP_GREAT_EQUAL";
                    }
                }


                //-------------------------------------------------------
                // 3. parse criteria into string which describe 'op'
                OperatorInfo opInfo = new OperatorInfo();
                // The operator template holds placeholders that are replaced below: @FIELD for the
                // column, @MATCH for the AND/OR word, and @1..@n for operands.
                m_uiMetaQuery.GetOperatorInfo(criteria[i].OperatorID, out opInfo);
                string opString = opInfo.OperatorString;

                StringBuilder matchString = new StringBuilder();
                //4. get value string 
                string[] valueArray;
                // Condition-type values are taken as they are. All other values pass through
                // getValueStrings for dynamic-value resolution and date normalization.
                if (criteria[i].FieldType == FieldType.Condition.ToString())
                {
                    valueArray = criteria[i].GetValues();
                }
                else
                {
                    valueArray = getValueStrings(doc.ViewID, criteria[i], connStr);
                }

                // Too few values aborts the build. Extra values are only logged; fixed-arity
                // operators ignore them, while variable-arity operators consume them all.
                if (valueArray.Length < opInfo.ParameterNum)
                {
                    StringBuilder sb = new StringBuilder("Invalid criterion: value counts is not enough, expected = " + opInfo.ParameterNum + "actual = " + valueArray.Length.ToString() + "{");
                    foreach (string value in valueArray)
                    {
                        sb.Append(value + ";");
                    }
                    sb.Append("}");
                    m_logger.Debug(sb.ToString());

                    throw new AdHocQueryException(
                        string.Format("criteria parsing fail. guid = {0}, field = {1}.", criteria[i].Guid, criteria[i].FieldId));
                }
                else if (valueArray.Length > opInfo.ParameterNum)
                {
                    m_logger.DebugFormat("Invalid criterion: value counts are more than expected , opInfo.ParameterNum :{0}", opInfo.ParameterNum);
                }


                // step 4.2: add condition matching 
                if (result.Length > 0)
                {
                    matchString.Append(criteria[i].MatchCondition);
                }

                opString = opString.Replace("@FIELD", "[" + fieldPhysicalName + "]");
                m_logger.DebugFormat("Before : {0}", opString);

                // step 4.4.0 add ojbect condition
                StringBuilder criteriaBuilder = new StringBuilder();
                criteriaBuilder.Append(opString);
                // When view-specific OR terms exist, "(" is appended to the match text and ")" to
                // the criterion. Wherever the template puts @MATCH, an opening parenthesis follows
                // the match word, and the closing one follows the extra terms.
                Additional = AddAdditionalCriteria(doc.ViewID, fieldPhysicalName, valueArray);
                if (Additional.Length > 0)
                {
                    m_logger.DebugFormat("Additional criteria : {0}", Additional);
                    matchString.Append("(");
                    criteriaBuilder.Append(Additional);
                    criteriaBuilder.Append(")");
                }
                opString = criteriaBuilder.ToString();
                m_logger.DebugFormat("After : {0}", opString);

                // step 4.4.1: replace match here
                opString = opString.Replace("@MATCH", matchString.ToString());
                m_logger.DebugFormat("Final : {0}", opString);

                //=========================================================================
                // ACL
                m_logger.DebugFormat("criteria[{0}].FieldType = {1}", i, criteria[i].FieldType.ToString());
                m_logger.DebugFormat("criteria[{0}].OperatorID = {1}", i, criteria[i].OperatorID.ToString());
                // Machine_Wizard criteria define the ACL scope. Only the first such criterion
                // builds the join, because the ref string stays non-empty afterwards, even across
                // braces.
                if (criteria[i].FieldType == FieldType.Machine_Wizard.ToString())
                {
                    //run here more than 1 times.
                    m_logger.DebugFormat("FieldType.Machine_Wizard : >>>");
                     
                    m_logger.DebugFormat("valueArray.Length :{0} ", valueArray.Length);

                    if (String.IsNullOrEmpty(strACLJoinString))
                    {
                        //acl thing.
                        QueryParameter paramRefKey = new QueryParameter();
                        paramRefKey.ParamType = DbType.String;
                        // Reference key source: with InventoryViewGrouping it is the Appendix when
                        // scope subscription is on, otherwise the criterion's selected node values
                        // joined by commas. For other scopes it is the document's ReferenceKey.
                        if (doc.QueryProductScope == QueryDoc_ProductScope.InventoryViewGrouping)
                        {
                            if (doc.EnableScopeSubscription)
                            {
                                m_logger.DebugFormat("EnableScopeSubscription = true, doc.Appendix = {0}", doc.Appendix);
                                paramRefKey.ParamValue = doc.Appendix;
                            }
                            else
                            {
                                m_logger.DebugFormat("EnableScopeSubscription = false");
                                paramRefKey.ParamValue = String.Join(",", criteria[i].GetSelectedNodesValues());
                            }
                        }
                        else
                        {
                            paramRefKey.ParamValue = doc.ReferenceKey;
                            m_logger.DebugFormat("ReferenceKey = {0}", doc.ReferenceKey);
                        }
                        paramRefKey = m_queryCommand.Params.Add(paramRefKey);
                        m_logger.DebugFormat("paramRefKey.ParamValue = {0}", paramRefKey.ParamValue);
                        QueryParameter paramUser = new QueryParameter();
                        paramUser.ParamType = DbType.String;
                        paramUser.ParamValue = doc.UserGuid;
                        paramUser = m_queryCommand.Params.Add(paramUser);
                        m_logger.DebugFormat("UserGuid = {0}", doc.UserGuid);
                        // ACL guid path combination
                        string strACLString = String.Empty;
                        // Widget queries choose between a server-only and an all-nodes
                        // accessible-node function. The user-selection flag is written as a
                        // literal 1 or 0, while the user and reference key go in as parameters.
                        if (doc.FunctionType == FunctionType.Widget)
                        {
                            m_logger.DebugFormat("FunctionType.Widget : >>>");
                            int IsUserSelection = doc.UserSelection ? 1 : 0;
                            if (doc.TargetType == TargetType.ServerOnly)
                            {
                                strACLString = string.Format("SELECT DISTINCT [Guid] AS ACL_Guid FROM fn_ACL_GetAccessibleNodesWidgetServerOnly({0}, {1}, {2}) WHERE [Guid] IS NOT NULL"
                                                       , IsUserSelection
                                                       , paramUser.ParamName
                                                       , paramRefKey.ParamName);
                            }
                            else
                            {
                                strACLString = string.Format("SELECT DISTINCT [Guid] AS ACL_Guid FROM fn_ACL_GetAccessibleNodesWidgetAll({0}, {1}, {2}) WHERE [Guid] IS NOT NULL"
                                                       , IsUserSelection
                                                       , paramUser.ParamName
                                                       , paramRefKey.ParamName);
                            }
                            m_logger.DebugFormat("FunctionType.Widget : <<<");
                        }
                        else
                        {
                            // Without the widget session flag, the choice is as follows. Inventory
                            // grouping runs the extraction procedure. A select-all reference key
                            // combined with a root-role user builds no ACL statement. An empty
                            // value list uses every node the user can access. Otherwise the nodes
                            // under the reference key are used.
                            if (HttpContext.Current == null || (HttpContext.Current.Session["AdHocQueryFromWidget"] == null))
                            {
                                m_logger.DebugFormat("HttpContext.Current == null  or  HttpContext.Current.Session[Global.SESSION_ADHOC_QUERY_FROM_WIDGET] == null ");
                                m_logger.DebugFormat("doc.QueryProductScope :{0}", doc.QueryProductScope.ToString());
                                if (doc.QueryProductScope == QueryDoc_ProductScope.InventoryViewGrouping)
                                {
                                    m_logger.DebugFormat("With QueryDoc_ProductScope.InventoryViewGrouping :{0}", String.Join(",", criteria[i].GetSelectedNodesValues()));

                                    strACLString = string.Format("exec sp_Inventory_ExtractEntityFromGrouping {0}, {1} ", paramRefKey.ParamName, paramUser.ParamName);
                                }
                                else if (IsWithoutACL(connStr, doc.ReferenceKey) && IsUserRoleAsRoot())
                                {
                                    m_logger.DebugFormat("With out ACL and criteriaString.Length:{0}", result.Length);
                                    if (result.Length > 0)
                                    {
                                        opString = " AND 1=1"+ "@1...";
                                    }
                                    else
                                    {
                                        opString = " 1=1" + "@1...";
                                    }
                                }                                
                                else if (valueArray.Length == 0 || (valueArray.Length == 1 && string.IsNullOrEmpty(valueArray[0])))
                                {
                                    m_logger.DebugFormat("With default ACL ");
                                    // restore original logic. use user privi against acl view.
                                    strACLString = string.Format("SELECT DISTINCT [Guid] AS ACL_Guid FROM fn_ACL_GetAccessibleNodes(NULL, {0}) WHERE [Guid] IS NOT NULL"
                                                       , paramUser.ParamName);
                                }
                                else
                                {
                                    m_logger.DebugFormat("With ACL paramRefKey:{0} , paramUser:{1}", paramRefKey.ParamName, paramUser.ParamName);
                                    strACLString = string.Format("Select DISTINCT [Guid] From fn_ACL_GetAccessibleNodes({0}, {1}) WHERE [Guid] IS NOT NULL"
                                                       , paramRefKey.ParamName
                                                       , paramUser.ParamName);
                                }
                            }
                            else
                            {
                                m_logger.DebugFormat("Other >>>");
                                // From a widget session, a root user gets no ACL statement; any
                                // other user is limited to the nodes they can access.
                                if (IsAccessRoot(connStr, doc.UserGuid) || IsUserRoleAsRoot())
                                {
                                    m_logger.DebugFormat("Other , IsAccessRoot :{0} or IsUserRoleAsRoot:{1}", IsAccessRoot(connStr, doc.UserGuid), IsUserRoleAsRoot());                                   
                                    if (result.Length > 0)
                                    {
                                       opString = " AND 1=1" + "@1...";
                                    }
                                    else
                                    {
                                        opString = " 1=1" + "@1...";
                                    }
                                }
                                else
                                {
                                    strACLString = string.Format("SELECT DISTINCT [Guid] AS ACL_Guid FROM fn_ACL_GetAccessibleNodes(NULL, {0}) WHERE [Guid] IS NOT NULL"
                                                       , paramUser.ParamName);
                                }

                            }
                        }
                        // The join string is written as "<join> ; <ACL statement>" so
                        // parseDocToCommand can split it and place the statement in front of the
                        // query.
                        if (!string.IsNullOrEmpty(strACLString))
                        {

                            if (doc.QueryProductScope == QueryDoc_ProductScope.InventoryViewGrouping)
                            {

                                // For inventory grouping, the temp table joins on the criterion's
                                // column and also on any other key columns the view lists as a
                                // comma-separated string. Keys equal to the criterion's own field
                                // ID, and keys without a physical name, are skipped.
                                string aclJoinOnClauseKey = this.m_uiMetaQuery.GetAclJoinOnClauseKeyByViewID(doc.ViewID).Trim();
                                m_logger.DebugFormat("With QueryDoc_ProductScope.InventoryViewGrouping aclJoinOnClauseKey={0}", aclJoinOnClauseKey);
                                string aclJoinOnClause = string.Format("acl.Entity_Guid = [{0}]", fieldPhysicalName);
                                if (!String.IsNullOrEmpty(aclJoinOnClauseKey))
                                {
                                    //support multi-column join for  agent guid.

                                    string[] aclJoinOnClauseKeyArray = aclJoinOnClauseKey.Split(',');
                                    foreach (string check_aclJoinOnClauseKey in aclJoinOnClauseKeyArray)
                                    {
                                        string checkstring = check_aclJoinOnClauseKey.Trim();
                                        if (!criteria[i].FieldId.Equals(checkstring))
                                        {
                                            string checkstringField = m_xsdLoader.GetFieldPhysicalName(doc.ViewID, checkstring);
                                            m_logger.DebugFormat("With QueryDoc_ProductScope.InventoryViewGrouping name={0}", checkstringField);
                                            if (!string.IsNullOrEmpty(checkstringField))
                                            {
                                                // For example, keys "A, B" with criterion field A
                                                // produce "acl.Entity_Guid = [physA] OR
                                                // acl.Entity_Guid = [physB]".
                                                aclJoinOnClause = string.Format("{0} OR acl.Entity_Guid = [{1}]", aclJoinOnClause, checkstringField);
                                            }
                                        }
                                    }
                                }
                                m_logger.DebugFormat("With QueryDoc_ProductScope.InventoryViewGrouping aclJoinOnClause={0}", aclJoinOnClause);


                                // Additional, the view-specific OR text of this criterion, is
                                // appended right after the ON condition.
                                strACLJoinString = string.Format(" INNER JOIN #temp_Inventory_ForGrouping AS acl ON ({1}){2} ; {0}", strACLString, aclJoinOnClause, Additional);
                            }
                            else
                            {
                                strACLJoinString = string.Format(" INNER JOIN @ACL AS acl ON acl.ACL_Guid = [{1}]{2} ; {0}", strACLString, fieldPhysicalName, Additional);
                            }

                        }


                        m_logger.DebugFormat("ACL join string = {0}", strACLJoinString);
                    }
                }
                else
                {
                    //IP range's characteristic don't match default parameter processor. 
                    //we process it here.
                    if (criteria[i].OperatorID == OperatorID.OP_IPADDRESS_RANGE.ToString())
                    {
                        string IPAddressMatch = "";
                        IPAddress firstips, lastips;
                        if (opInfo.ParameterNum >= 2)
                        {

                            if (IPAddress.TryParse(valueArray[0], out firstips) && IPAddress.TryParse(valueArray[1], out lastips))
                            {

                                if (firstips.AddressFamily == AddressFamily.InterNetwork && lastips.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    byte[] firstip = firstips.GetAddressBytes();
                                    byte[] lastip = lastips.GetAddressBytes();
                                    IPAddressMatch = string.Format(@"SELECT EntityIPAddress.EntityID " +
                                        "FROM    (SELECT DISTINCT EntityID  FROM  tb_EntityIPAddress WITH(NOLOCK) WHERE   (FirstOctet > {0}  OR    (FirstOctet = {0}     AND    SecondOctet > {1})     OR    (FirstOctet = {0}     AND    SecondOctet = {1}     AND    ThirdOctet > {2})     OR    (FirstOctet = {0}     AND    SecondOctet = {1}     AND    ThirdOctet = {2}     AND    FourthOctet >= {3}))     AND    (FirstOctet < {4}   OR    (FirstOctet = {4}     AND    SecondOctet < {5})     OR    (FirstOctet = {4}     AND    SecondOctet = {5}     AND    ThirdOctet < {6})      OR    (FirstOctet = {4}     AND    SecondOctet = {5}     AND    ThirdOctet = {6}     AND   FourthOctet <= {7}) )) AS EntityIPAddress",
                                        (int)firstip[0], (int)firstip[1], (int)firstip[2], (int)firstip[3], (int)lastip[0], (int)lastip[1], (int)lastip[2], (int)lastip[3]);
                                }
                                else if (firstips.AddressFamily == AddressFamily.InterNetworkV6)
                                {
                                    if (lastips.AddressFamily == AddressFamily.InterNetworkV6)
                                    {
                                    }
                                }

                            }

                        }

                        // Other address families leave the subquery text empty before it is
                        // placed, in parentheses, in place of @1.
                        opString = opString.Replace("@1", "(" + IPAddressMatch + ")");
                    }
                    else if (opInfo.VaraibleParam)
                    {
                        // Variable-arity operators get one parameter per value. The joined
                        // parameter list is placed into the template by the operator info.
                        string varOpParams = composeVariableOperandString(valueArray, opInfo, xsdType);
                        opString = opInfo.GetReplacedVariableOpString(opString, varOpParams);
                    }
                    else
                    {
                        // Fixed-arity operators map value k to placeholder @k. A configured cast
                        // is applied to the value before it becomes a parameter.
                        for (int j = 1; j <= opInfo.ParameterNum; j++)
                        {
                            string paramName = "@" + j.ToString();
                            string paramValue = valueArray[j - 1];

                            // cast operand value if need
                            if (opInfo.CastValueString != null && opInfo.CastValueString != string.Empty)
                            {
                                paramValue = opInfo.GetCastValue(paramValue);
                            }

                            // Replace parameter
                            QueryParameter param = new QueryParameter();
                            param.ParamType = convertXsdTypeToDbType(xsdType);
                            param.ParamValue = paramValue;
                            param = m_queryCommand.Params.Add(param);
                            opString = opString.Replace(paramName, param.ParamName);
                        }
                    }

                    if (criteria[i].FieldType == FieldType.Machine_Wizard.ToString()
                        && criteria[i].MatchCondition == "AND")
                    {
                        if (result.Length == 0)
                        {
                            firstCriterionRequired = true;
                        }
                        if (requiredCriteria.Length > 0 && !(opString.TrimStart().StartsWith("AND") || opString.TrimStart().StartsWith("OR")))
                        {
                            requiredCriteria.Append(string.Format(" AND {0}", opString));
                        }
                        else
                        {
                            requiredCriteria.Append(string.Format(" {0}", opString));
                        }
                        m_logger.DebugFormat("criteriaString[{0}] is required critetia. opString = {1}", i, opString);
                    }
                    else
                    {
                        // The match word, if any, is already inside opString, so criteria are
                        // simply concatenated with a space.
                        result.Append(string.Format(" {0}", opString));
                    }
                    m_logger.DebugFormat("criteriaString[{0}] = {1}", i, result.ToString());
                }
            }
            if (requiredCriteria.Length > 0)
            {
                m_logger.DebugFormat("requiredCriteria = {0}", requiredCriteria.ToString());
            }
            // add default ACL join when none was built
            if (String.IsNullOrEmpty(strACLJoinString) && !String.IsNullOrEmpty(m_uiMetaQuery.GetEntityKeyByViewID(doc.ViewID)))
            {
                m_logger.DebugFormat("==> Try to Add default ACL join string");
                string FieldPhysicalName;
                if (m_xsdLoader.TryGetFieldPhysicalName(doc.ViewID, m_uiMetaQuery.GetEntityKeyByViewID(doc.ViewID), out FieldPhysicalName))
                {
                    QueryParameter paramIdentify = new QueryParameter();
                    paramIdentify.ParamType = DbType.String;
                    paramIdentify.ParamValue = doc.UserGuid;
                    paramIdentify = m_queryCommand.Params.Add(paramIdentify);
                    m_logger.DebugFormat("UserGuid = {0}", doc.UserGuid);
                    string strACLString =
                         string.Format("SELECT DISTINCT [Guid] AS ACL_Guid FROM fn_ACL_GetAccessibleNodes(NULL, {0}) WHERE [Guid] IS NOT NULL"
                                                       , paramIdentify.ParamName);
                    strACLJoinString = string.Format(" INNER JOIN @ACL AS acl ON acl.ACL_Guid = [{1}]{2} ; {0}", strACLString, FieldPhysicalName, Additional);
                }
                m_logger.DebugFormat("<==default ACL join string = {0}", strACLJoinString);
            }
            // Non-required criteria are wrapped in one pair of parentheses before being returned.
            string ret = string.Empty;
            if (result.Length > 0)
            {
                ret += string.Format("({0})", result.ToString());
            }
            if (requiredCriteria.Length > 0)
            {
                if (firstCriterionRequired && result.Length > 0)
                {
                    ret += " AND ";
                }
                ret += requiredCriteria.ToString();
            }
            m_logger.InfoFormat("<== criteriaParser(), criteriaString = {0}.", ret);
            return ret;
        }

        /// <summary>
        /// Creates one query parameter per value, applying any cast first. It joins the parameter
        /// names with the operator's delimiter; for example, three values become three names
        /// separated by that delimiter.
        /// </summary>
        private string composeVariableOperandString(string[] valueArray, OperatorInfo opInfo, string xsdType)
        {
            StringBuilder composedString = new StringBuilder();
            for (int i = 0; i < valueArray.Length; i++)
            {
                string strValue = valueArray[i];

                // Cast value if need
                if (opInfo.CastValueString != null && opInfo.CastValueString != string.Empty)
                {
                    strValue = opInfo.GetCastValue(strValue);
                }

                QueryParameter param = new QueryParameter();
                param.ParamType = convertXsdTypeToDbType(xsdType);
                param.ParamValue = strValue;
                param = m_queryCommand.Params.Add(param);
                if (i != 0)
                {
                    composedString.Append(opInfo.GetDilemeterOfVariableOperand());
                }
                composedString.Append(param.ParamName);
            }
            return composedString.ToString();
        }

        /// <summary>
        /// Parses each brace's criteria separately and wraps each non-empty result in parentheses.
        /// Braces are joined by their own Match word. The word is added only once result has
        /// content, so a leading empty brace does not leave a dangling AND/OR.
        /// </summary>
        private string criteriaParserWithBrace(QueryDocWrapper doc, string connStr, ref string strACLJoinString)
        {
            StringBuilder result = new StringBuilder();

            for (int i = 0; i < doc.BraceList.Count; i++)
            {
                // All braces share strACLJoinString, so the ACL join built by an earlier brace
                // suppresses joins and the default join in later ones.
                string braceString = criteriaParser(doc, doc.BraceList[i].CriteriaList, connStr, ref strACLJoinString);

                TSQLQueryCommandCreator.m_logger.DebugFormat("braceString = {0}", braceString);
                // Add condition matching
                string match = string.Empty;
                if (result.Length > 0)
                {
                    match = doc.BraceList[i].Match.ToString();
                }

                if (!string.IsNullOrEmpty(braceString))
                {
                    result.Append(match + " (" + braceString + ")");
                }
            }

            return result.ToString();
        }
        /// <summary>
        /// Resolves each value piece by piece: every value is split on commas, each piece is
        /// resolved or normalized, and the pieces are re-joined with commas. The array keeps its
        /// original length, so "a,b" stays a single operand.
        /// </summary>
        private string[] getValueStrings(string viewID, Criterion crit, string connStr)
        {
            // Get criterion xsdType
            string xsdType = string.Empty;
            xsdType = m_xsdLoader.GetFieldType(viewID, crit.FieldId);

            string[] valueArray = crit.GetValues();
            for (int i = 0; i < valueArray.Length; i++)
            {
                // Seperate string with ','
                string[] perValueArray = valueArray[i].Split(',');
                for (int j = 0; j < perValueArray.Length; j++)
                {

                    string str = string.Empty;
                    // Datetime will back to DB, not to convert it.
                    bool isDateTime = xsdType == "xs:dateTime";

                    TSQLQueryCommandCreator.m_logger.DebugFormat("getValueStrings[{0}]: {1}", j.ToString(), perValueArray[j]);
                    string valueSetID = m_uiMetaQuery.GetValueSetIdByControlType(crit.FieldType);

                    // A '%' piece is replaced by the database-computed value. For dates, the
                    // result is first rewritten in invariant-culture form.
                    if (perValueArray[j].Contains("%") && valueSetID != string.Empty)
                    {
                        str = m_uiMetaQuery.GetDynamicValue(valueSetID, perValueArray[j], connStr);
                        if (isDateTime)
                        {
                            str = DateTime.Parse(str).ToString(CultureInfo.InvariantCulture);
                        }
                    }
                    else if (perValueArray[j].Contains("%"))
                    {
                        str = m_uiMetaQuery.GetDynamicValue(valueSetID, perValueArray[j], connStr);
                    }
                    else
                    {
                        str = perValueArray[j];
                    }

                    // Every date piece, dynamic or literal, ends up as "yyyy-MM-ddTHH:mm:ss".
                    // Pieces that do not parse as dates throw FormatException.
                    if (isDateTime)
                    {
                        TSQLQueryCommandCreator.m_logger.DebugFormat("Get xs:datetime, string = {0}", str);
                        str = DateTime.Parse(
                            str,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.NoCurrentDateDefault).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                    }

                    TSQLQueryCommandCreator.m_logger.DebugFormat("getValueStrings[{0}] final: {1}", j.ToString(), str);
                    perValueArray[j] = str;
                }
                valueArray[i] = String.Join(",", perValueArray);
            }
            return valueArray;
        }
        /// <summary>
        /// Maps each comma-separated logical name to its physical column and bracket-quotes it. A
        /// name without a physical mapping is used as written.
        /// </summary>
        private string GroupByClauseParser(string viewID, string groupByString)
        {
            StringBuilder result = new StringBuilder();

            string[] strs = groupByString.Split(',');
            for (int i = 0; i < strs.Length; i++)
            {
                string fieldStr = strs[i].Trim();

                string queryName = m_xsdLoader.GetFieldPhysicalName(viewID, fieldStr);

                if (queryName == string.Empty)
                {
                    queryName = fieldStr;
                }
                result.Append(quoteIdentifier(queryName));

                if (i != strs.Length - 1)
                    result.Append(", ");
            }

            return result.ToString();
        }
        /// <summary>
        /// Each entry must be "&lt;field&gt; &lt;direction&gt;", split at its first space. An entry
        /// with no space makes Substring throw. A direction other than ASC or DESC, compared
        /// case-insensitively, throws AdHocQueryException.
        /// </summary>
        private string OrderByClauseParser(string viewID, string orderByString)
        {
            string result = string.Empty;
            string[] strs = orderByString.Split(',');
            for (int i = 0; i < strs.Length; i++)
            {
                strs[i] = strs[i].Trim();

                string fieldStr = strs[i].Substring(0, strs[i].IndexOf(' '));
                string orderStatement = strs[i].Substring(strs[i].IndexOf(' ')).Trim().ToUpperInvariant();
                if (orderStatement != "ASC" && orderStatement != "DESC")
                {
                    string errorMessage = string.Format("Order by direction is not supported. direction = {0}", orderStatement);
                    TSQLQueryCommandCreator.m_logger.Error(errorMessage);
                    throw new AdHocQueryException(errorMessage);
                }
                string queryName = m_xsdLoader.GetFieldPhysicalName(viewID, fieldStr);

                if (queryName == string.Empty)
                {
                    queryName = fieldStr;
                }
                result += quoteIdentifier(queryName) + " " + orderStatement;

                if (i != strs.Length - 1)
                    result += ", ";
            }

            return result;
        }

        /// <summary>
        /// A criterion needs an operator ID, a field type, and a match condition that reads AND or
        /// OR after trimming, in any case. Any missing piece makes it invalid.
        /// </summary>
        private bool isValidCriterion(Criterion crit)
        {
            bool isValid = true;

            if (crit.OperatorID == string.Empty || crit.OperatorID == null)
            {
                isValid = false;
            }
            if (crit.MatchCondition == string.Empty || crit.MatchCondition == null)
            {
                isValid = false;
            }
            else
            {
                string match = crit.MatchCondition.Trim().ToUpperInvariant();
                if (match != "AND" && match != "OR")
                {
                    isValid = false;
                }
            }
            if (crit.FieldType == string.Empty || crit.FieldType == null)
            {
                isValid = false;
            }

            return isValid;
        }


        private static string quoteIdentifier(string name)
        {
            // Wraps the name in brackets and doubles any ']'. For example, "a]b" becomes "[a]]b]",
            // and null becomes "[]".
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Unknown or empty XSD types fall back to DbType.String, so this mapping itself never
        /// throws.
        /// </summary>
        private DbType convertXsdTypeToDbType(string paraType)
        {
            DbType dbType;

            switch (paraType)
            {
                case "xs:string":
                    dbType = DbType.String;
                    break;
                case "xs:dateTime":
                    dbType = DbType.DateTime;
                    break;
                case "xs:integer":
                    dbType = DbType.Int32;
                    break;
                case "xs:decimal":
                    dbType = DbType.Decimal;
                    break;
                default:
                    dbType = DbType.String;
                    break;
            }

            return dbType;
        }

        /// <summary>
        /// Writes every field of a failing criterion to the Debug log just before criteriaParser
        /// throws for it.
        /// </summary>
        private void dumpCriterion(Criterion crit)
        {
            TSQLQueryCommandCreator.m_logger.Debug("==> dumpCriterion().");
            TSQLQueryCommandCreator.m_logger.Debug("guid = " + crit.Guid);
            TSQLQueryCommandCreator.m_logger.Debug("field id = " + crit.FieldId);
            TSQLQueryCommandCreator.m_logger.Debug("operator id = " + crit.OperatorID);

            StringBuilder strBuilder = new StringBuilder();
            foreach (string str in crit.GetValues())
            {
                strBuilder.Append(str + ";");
            }
            TSQLQueryCommandCreator.m_logger.Debug("value = " + strBuilder.ToString());

            TSQLQueryCommandCreator.m_logger.Debug("field type = " + crit.FieldType);
            TSQLQueryCommandCreator.m_logger.Debug("criterion type = " + crit.CriterionType);
            TSQLQueryCommandCreator.m_logger.Debug("match = " + crit.MatchCondition);

            TSQLQueryCommandCreator.m_logger.Debug("<== dumpCriterion().");
        }
        #endregion
	}
}
