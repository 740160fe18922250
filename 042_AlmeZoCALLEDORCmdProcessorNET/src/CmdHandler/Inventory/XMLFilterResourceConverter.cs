/*
 * Reads a filter tree from an XML file into FilterInfo nodes and a table of per-criterion SQL
 * info, and stores both in a caller-supplied definition dictionary under "FilterResource" and
 * "FilterResource_sql". Request hashtables are turned into SQL text by picking one criterion kind
 * and building CriteriaSQLInfo objects: fixed ones for tag, AD and user requests, or entries
 * looked up in that SQL table for filter requests. XMLCriteriaDefinitionHelper then generates the
 * statement. Private converters turn the parsed tree into JSON nodes, merging database-supplied
 * entries into tag, advanced-search and AD nodes and replacing warning keys with text set through
 * SetSpecialDictionary. XmlToObject has to fill the definition dictionary before a filter request
 * can find its "_sql" entry, and failures are logged rather than thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using log4net;
using AlmeZo.CALLEDOR.CmdProcessor.NET.CmdHandler.Inventory;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary> 
/// Build the XMLFilterResourceConverter class
/// </summary>
namespace AlmeZo.CALLEDOR.CmdProcessor.NET.CmdHandler.Inventory
{
    /// <summary>
    ///  XMLFilterResourceConverter
    /// </summary>
    public class XMLFilterResourceConverter
    {        
        #region Constructor
        /// <summary>
        /// Empty instance constructor; every member of the class is static, so callers need no
        /// instance.
        /// </summary>
        public XMLFilterResourceConverter()
        {
        }
        #endregion

        #region Public
        /// <summary>
        /// Convert XML resource to object.
        /// </summary>
        /// <param name="strCriteriaFilepath">XML resource file path</param>
        public static void XmlToObject(string strCriteriaFilepath, string strRootName, ref Dictionary<string, object> dictDefinition)
        {
			// Every failure, from a missing or malformed file to a key already present in
			// dictDefinition, ends in the catch below, which only logs. If "FilterResource"
			// already exists nothing is added; if only "FilterResource_sql" exists, the first
			// entry is added and the second Add throws.
			m_log.InfoFormat("__CmdHandler_Inventory__: Enter {0}", MethodBase.GetCurrentMethod().Name);
            try
            {
                // Rebuilt on every call. It maps a special filter kind to the filter id used for
                // each resource kind, e.g. "TagResource" -> UserResource -> "Ft_CustomUserTag".
                // These ids equal the DEF_TAG_NAME_* constants that ConvertFilterObjectToJObject
                // checks.
                m_dictSpecialFilterKey = new Dictionary<string, object>();
                Dictionary<string,string> tmpDict = new Dictionary<string,string>();
                // special filter key
                tmpDict.Add("UserResource", "Ft_CustomUserTag");
                tmpDict.Add("EndpointResource", "Ft_CustomEndpointTag");
                m_dictSpecialFilterKey.Add("TagResource", tmpDict);
                tmpDict = new Dictionary<string,string>();
                tmpDict.Add("UserResource", "Ft_CustomUserFilter");
                tmpDict.Add("EndpointResource", "Ft_CustomEndpointFilter");
                m_dictSpecialFilterKey.Add("AdvSearchResource", tmpDict);

                XmlDocument objDoc = new XmlDocument();
                // With no resolver, XmlDocument.Load does not fetch external resources such as
                // DTDs or external entities that the file references.
                objDoc.XmlResolver = null;
                // A missing file or malformed XML throws here and goes straight to the catch,
                // leaving dictDefinition unchanged.
                objDoc.Load(strCriteriaFilepath);

                // With the fixed members this selects "calledor/FilterResource". It matches only
                // direct children of the root element, and element names are case-sensitive.
                XmlNodeList xList = objDoc.SelectNodes(string.Format("{0}/{1}", m_strXMLRoot, m_strXmlTargetType));

                if (xList != null)
                {
					m_log.InfoFormat("__CmdHandler_Inventory__: XPatch select node = {0}/{1}", m_strXMLRoot, m_strXmlTargetType);
                    /* declaration */
                    Dictionary<String, CriteriaSQLInfo> dictSQLFilter = new Dictionary<string, CriteriaSQLInfo>();

                    // Only the first matched FilterResource element is parsed, and later ones are
                    // ignored. If nothing matched, the parser dereferences a null first item and
                    // the exception lands in the catch below.
                    FilterInfo objFilterDefinition = null;

                    /* parse source */
                    objFilterDefinition = ParseFilterXmlResource(xList, strRootName, ref dictSQLFilter);

                    // ParseFilterXmlResource returns null only for a null list, so a root whose
                    // enable attribute is not "1" is still stored here, but without children. The
                    // "FilterResource_sql" key written next is the one
                    // BindFilterParamToSQLCollection reads back.
                    if (objFilterDefinition != null)
                    {
                        // Overwrites the "CALLEDOR" default chosen in ParseFilterXmlResource, even
                        // when strRootName is null or empty.
                        objFilterDefinition.UIString = strRootName;
                        // filter / tag definition
                        dictDefinition.Add(m_strXmlTargetType, objFilterDefinition);

                        // SQL definition
                        dictDefinition.Add(string.Format("{0}_{1}", m_strXmlTargetType, "sql"), dictSQLFilter);
                    }//end if (objFilterDefinition != null)                                           
                }//end if (xList != null)
            }
            catch (Exception ex)
            {                
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
            }
			m_log.InfoFormat("__CmdHandler_Inventory__: Leave {0}", MethodBase.GetCurrentMethod().Name);
        }
        /// <summary>
        /// Set the dictionary of special character
        /// </summary>
        public static void SetSpecialDictionary(Dictionary<string, string> dictSpecialString)
        {
            // The lock makes concurrent callers of this setter replace the field one at a time.
            lock (m_lock)
            {
                // The caller's dictionary instance is kept, so later changes to it are seen by
                // ConvertFilterObjectToJObject. A null value makes that converter leave out
                // WARNING.
                m_dictSpecialString = dictSpecialString;
            }
        }
        /// <summary>
        /// Bind request into SQL statement by XML resource file.  
        /// </summary>
        /// <param name="strResourceType">Specify the resource type of filtered result</param>
        /// <param name="hbRequestCriteria">Request parameter</param>
        /// <param name="dictCriteriaDefinition">XML Resouce file</param>
        /// <returns>SQL string.</returns>
        public static string BindParamToSQLCollection(   InventoryDatabaseUtility objInventory, 
                                                            Hashtable hbRequestCriteria,
                                                            string strResourceType,                         
                                                            Dictionary<string, object> dictCriteriaDefinition)
        {
			// Request keys are tested in a fixed priority order (FilterResource, TagResource,
			// ADResource, UserResource), and only the first present key is used. For example,
			// {TagResource, UserResource} produces tag SQL only.
			m_log.InfoFormat("__CmdHandler_Inventory__: Enter {0}", MethodBase.GetCurrentMethod().Name);
            // Stays empty, and is returned as empty, when a binder fails early or throws before
            // the helper writes into it.
            string strSQLStmt = string.Empty;
            try
            {
                // The value must be a Hashtable mapping criterion ids to ArrayLists. Any other
                // type throws InvalidCastException, a SystemException, so the caller gets an empty
                // string.
                if (hbRequestCriteria.ContainsKey("FilterResource"))
                {   // user defined filter
                    BindFilterParamToSQLCollection((Hashtable)hbRequestCriteria["FilterResource"] , 
                                                                    dictCriteriaDefinition, 
                                                                    ref strSQLStmt);
                }//end if (hbRequestCriteria.ContainsKey("FilterResource"))
                else if (hbRequestCriteria.ContainsKey("TagResource"))
                {   // CALLEDOR / Root tag                
                    // The value must be an ArrayList of tag ids. Each id becomes one condition on
                    // the TagID column.
                    BindTagParamToSQLCollection((ArrayList)hbRequestCriteria["TagResource"] , 
                                                                    ref strSQLStmt);
                }//end else if (hbRequestCriteria.ContainsKey("TagResource"))
                else if (hbRequestCriteria.ContainsKey("ADResource"))
                {   // CALLEDOR / CALLEDOR GUID / (OU)                                                    
                    // The values are compared against OuGUID or ParentGUID, depending on
                    // strResourceType, as set up in BindADParamToSQLCollection.
                    ArrayList arrayAD = (ArrayList)hbRequestCriteria["ADResource"];
                    BindADParamToSQLCollection(strResourceType, arrayAD, ref strSQLStmt);
                }//end else if (hbRequestCriteria.ContainsKey("ADResource"))
                else if (hbRequestCriteria.ContainsKey("UserResource"))
                {  // CALLEDOR / CALLEDOR GUID / (OU) / user tag
                    // A single string is expected here, not a list. The binder wraps it into a
                    // one-element list itself.
                    BindUserParamToSQLCollection((string)hbRequestCriteria["UserResource"], ref strSQLStmt);
                }//end else if (hbRequestCriteria.ContainsKey("UserResource"))  
                else
                {
                    // No recognised key produces an empty string and is logged at info level, not
                    // as an error.
                    m_log.InfoFormat("__CmdHandler_Inventory__: No matching parameter for FilterResouce.  Exit.", MethodBase.GetCurrentMethod().Name);
					m_log.InfoFormat("__CmdHandler_Inventory__: Leave {0}", MethodBase.GetCurrentMethod().Name);
                    return string.Empty;
                }//end else if(hbRequestCriteria.ContainsKey("UserResource"))                               
            }    
            catch(SystemException ex)
            {
					// Only SystemException is caught. This covers a null hbRequestCriteria, wrong
					// value types and missing dictionary keys; other exception types propagate to
					// the caller.
					m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
            }//end try

		    m_log.InfoFormat("__CmdHandler_Inventory__: Leave {0}", MethodBase.GetCurrentMethod().Name);
            return strSQLStmt;
        }
        /// <summary>
        /// Bind AD resource / AD resoure with user node to SQL statement.
        /// </summary>
        /// <param name="strResourceType">Request resource type</param>
        /// <param name="arrayRequest">Request criteria</param>
        /// <param name="strSQLStmt">SQL statement</param>
		public static void BindADParamToSQLCollection(  string strResourceType, 
                                                        ArrayList arrayRequest, 
                                                        ref string strSQLStmt)
        {
            // Both AD variants join ADResource_Temp on GUID and use the "sql" source type. The
            // joinSourceSQL query has to expose a GUID column for that join.
            CriteriaSQLInfo objSQLCondition = new CriteriaSQLInfo();
            objSQLCondition.joinSource = DEF_AD_OBJECT_TABLE;
            objSQLCondition.joinField = DEF_AD_OBJECT_JOIN_FIELD; ;
            // An exact, case-sensitive "UserResource" selects the user view, and every other value
            // selects the computer relation. A null strResourceType throws here, which
            // BindParamToSQLCollection catches.
            if (strResourceType.Equals("UserResource"))
            {
                objSQLCondition.joinSourceSQL = DEF_AD_USER_SOURCESQL;
                objSQLCondition.wherefield = DEF_AD_USER_WHERE_FIELD;
            }
            else
            {   // AD Computer
                // This query aliases MI_MachineID as GUID so its rows line up with the GUID join
                // field of the AD table.
                objSQLCondition.joinSourceSQL = DEF_AD_OBJECT_SOURCESQL_twisted;
                objSQLCondition.wherefield = DEF_AD_OBJECT_WHERE_FIELD;
            }//end else
            objSQLCondition.sourceType = DEF_SQL_AD_SOURCETYPE;
            objSQLCondition.whereType = DEF_SQL_AD_WHERETYPE;
            m_log.DebugFormat("__CmdHandler_Inventory__: Add AD parameter to SQL collection.", MethodBase.GetCurrentMethod().Name);

            // All values share one condition object, and the helper receives them as separate
            // single-value entries.
            AddToSQLCollection(arrayRequest, objSQLCondition, ref strSQLStmt);  
        }
		/// <summary>
		/// Bind tag resource SQL statement.
		/// </summary>
		/// <param name="arrayRequest">Request criteria</param>
		/// <param name="strSQLStmt">SQL</param>
		public static void BindTagParamToSQLCollection(ArrayList arrayRequest, 
                                                        ref string strSQLStmt)
		{
            // The "table" source type reads tb_Inventory_TagScope directly, so no sub-query is
            // given. Rows are filtered by TagID and joined through ObjectID.
            CriteriaSQLInfo objSQLCondition = new CriteriaSQLInfo();
            objSQLCondition.joinSource = DEF_TAG_OBJECT_TABLE;
            objSQLCondition.joinField = DEF_TAG_OBJECT_JOIN_FIELD;
            objSQLCondition.joinSourceSQL = string.Empty;
            objSQLCondition.sourceType = DEF_SQL_TAG_SOURCETYPE;
            objSQLCondition.wherefield = DEF_TAG_WHERE_FIELD;
            objSQLCondition.whereType = DEF_SQL_TAG_WHERETYPE;
            m_log.DebugFormat("__CmdHandler_Inventory__: Add Tag parameter to SQL collection.", MethodBase.GetCurrentMethod().Name);

            AddToSQLCollection(arrayRequest, objSQLCondition, ref strSQLStmt);
		}
        /// <summary>
        /// Bind user resource to SQL collection
        /// </summary>
        /// <param name="strRequest">User GUID</param>
        /// <param name="strSQLStmt">SQL string</param>
		public static void BindUserParamToSQLCollection(string strRequest, 
                                                            ref string strSQLStmt)
		{
            // Machines are found through tb_MachineEntityRelation by filtering MI_UserGuid and
            // joining on MI_MachineID.
            CriteriaSQLInfo objSQLCondition = new CriteriaSQLInfo();
            objSQLCondition.joinSource = DEF_USER_OBJECT_TABLE;
            objSQLCondition.joinField = DEF_USER_OBJECT_JOIN_FIELD;
            objSQLCondition.joinSourceSQL = string.Empty;
            objSQLCondition.sourceType = DEF_SQL_USER_SOURCETYPE;
            objSQLCondition.wherefield = DEF_USER_WHERE_FIELD;
            objSQLCondition.whereType = DEF_SQL_USER_WHERETYPE;
            // A null strRequest still becomes a one-element list containing null, so it passes
            // AddToSQLCollection's null check.
            ArrayList arrayUser = new ArrayList();
            arrayUser.Add(strRequest);
            m_log.DebugFormat("__CmdHandler_Inventory__: Add User parameter to SQL collection.", MethodBase.GetCurrentMethod().Name);

            AddToSQLCollection(arrayUser, objSQLCondition, ref strSQLStmt);
		}
        #endregion
        #region Private Method
        /// <summary>
        /// Bind filter resource to SQL statement
        /// </summary>
        /// <param name="hbFilterRequest">Request criteria</param>
        /// <param name="dictCriteria">XML resource</param>
        /// <param name="strSQLStmt">SQL statement</param>
        private static void BindFilterParamToSQLCollection( Hashtable hbFilterRequest,  
                                                            Dictionary<string, object> dictCriteria, 
                                                            ref string strSQLStmt)
    	{
            /* declaration */
            CriteriaSQLInfo objLastSQLCondition = null;
            // objLastSQLCondition is null for the first criterion handled and is then fixed to
            // that criterion's info. For keys handled in order A, B, C, GenerateSQLStmt receives
            // null for A and A's info for both B and C.
            CriteriaSQLInfo objSQLCondition = null;
            InventoryGenericError objRetcode = InventoryGenericError.Success;
            // Source-type conditions collect in dictConditionSQLCmd and function-type ones in
            // listFunctionName. Both are merged into one statement after the loop.
            Dictionary<string, SQLStmtInfo> dictConditionSQLCmd = new Dictionary<string, SQLStmtInfo>();
            List<string> listFunctionName = new List<string>();

            /* check input */
            if (hbFilterRequest == null || hbFilterRequest.Count == 0 || dictCriteria == null)
            {
                // Returns without touching strSQLStmt, so BindParamToSQLCollection returns an
                // empty string.
                return;
            }//end if (hbFilterRequest == null || hbFilterRequest.Count == 0 || dictCriteria == null)
                        
            try
            {   /* inner parameter*/
                // Hashtable enumeration order is unspecified, so the order in which criteria are
                // handled, and which one becomes objLastSQLCondition, is not fixed.
                foreach (DictionaryEntry hbPair in hbFilterRequest)
                {   // request parameter                
                    // e.g. UART, ServiceGUIDFilter
                    string strCriteriaCollection = (string)hbPair.Key;
                    // Each key is a criterion id that ParseFilterSingleXmlNode stored, from a
                    // node's id attribute, when that node had a "source" attribute.
                    m_log.DebugFormat("__CmdHandler_Inventory__: Request key = {0}", strCriteriaCollection);

                    // e.g. [uart, ...], [{Service GUID}, ...]
                    ArrayList arrayRequest = (ArrayList)hbFilterRequest[hbPair.Key];

                    // definition sql criteria e.g. resource_sql:UserResource, ProductCrid, 
                    string strDefinitionSQLKey = string.Format("{0}_{1}", m_strXmlTargetType, "sql");
                    // If dictCriteria has no "FilterResource_sql" entry, this throws
                    // KeyNotFoundException. The catch then skips to final generation with nothing
                    // collected.
                    Dictionary<string, CriteriaSQLInfo> dictCriteriaSQLInfo = (Dictionary<string, CriteriaSQLInfo>)dictCriteria[strDefinitionSQLKey];
                   
                    // check if the specific local combined resource has special sql format.
                    if (!dictCriteriaSQLInfo.ContainsKey(strCriteriaCollection))
                    {   // abnormal input
                        // An unknown id stops the loop, but the statement is still built from the
                        // criteria handled before it. For order A (known), X (unknown), B (known),
                        // the SQL covers A only.
                        m_log.DebugFormat("__CmdHandler_Inventory__: Incorrect parameter. AdvSearch criteria of advanced search = {0}", strCriteriaCollection);
                        objRetcode = InventoryGenericError.IncorrectParameter;
                        break;
                    }//end AdvSearch criteria exists.

                    // fetch SQL info
                    objSQLCondition = dictCriteriaSQLInfo[strCriteriaCollection];
                    // The condition object comes from the parsed XML definition and is shared by
                    // every request that names this criterion.
                    m_log.DebugFormat("__CmdHandler_Inventory__: Filter's criteria = {0}", strCriteriaCollection);
    
                    // interator of request parameter  
                    ArrayList arrayBoundRequest = new ArrayList();
                    // Each request value is wrapped in its own one-element list, e.g. ["a","b"]
                    // becomes [["a"],["b"]], which is the shape both generators receive.
                    for(int intCnt = 0; intCnt < arrayRequest.Count; intCnt ++ )
                    {   // remove unnecessary '"'
                        ArrayList arrayTarget = new ArrayList();
                        arrayTarget.Add(arrayRequest[intCnt]);
                        arrayBoundRequest.Add(arrayTarget);
                    }//end for(int intCnt = 0; intCnt < arrayRequest.Count; intCnt ++ )

                    // The comparison is exact and case-sensitive against "function". A null
                    // sourceType throws and is caught below.
                    if (objSQLCondition.sourceType.Equals(DEF_SQL_FUNCTION_SOURCETYPE))
                    {   /* Function */
                        objRetcode = XMLCriteriaDefinitionHelper.GenerateSQLFunctionStmt(arrayBoundRequest,
                                                                                                    objSQLCondition,
                                                                                                    listFunctionName);
                    }//end if (objSQLCondition.sourceType.Equals(DEF_SQL_FUNCTION_SOURCETYPE))
                    else
                    {   /* Source */
                        objRetcode = XMLCriteriaDefinitionHelper.GenerateSQLStmt(arrayBoundRequest,
                                                                                      objSQLCondition,
                                                                                      dictConditionSQLCmd,
                                                                                      objLastSQLCondition);
                    }//end else

                    // Unlike the unknown-key case, a generator failure returns before
                    // GenerateSingleSQLStmt, so strSQLStmt stays as it was passed in.
                    if (objRetcode != InventoryGenericError.Success)
                    {   // system error
                         m_log.DebugFormat("__CmdHandler_Inventory__: GenerateSQLStmt/GenerateSQLFunctionStmt fail. Error code = {0}", objRetcode.ToString());
                         return;
                    }// Get SQL string fail.
                       
                    if (objLastSQLCondition == null) 
                    {   // init to false                         
                        // Set only once, so later criteria never replace the first one.
                        objLastSQLCondition = objSQLCondition;
                    }//end if (objLastSQLCondition == null) 
                }// request parameter/filter               
            }
            catch(SystemException ex)
            {
                // After a caught exception, execution still falls through to build SQL from
                // whatever was collected before the failure.
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
            }

            // generate sql string            
            List<string> arrayResult = null;
            // Merges the collected source conditions and function names into one statement written
            // through strSQLStmt. The true flag is passed to the helper unchanged.
            objRetcode = XMLCriteriaDefinitionHelper.GenerateSingleSQLStmt(dictConditionSQLCmd,
                                                                                            listFunctionName,
                                                                                            true,
                                                                                            ref strSQLStmt,
                                                                                            ref arrayResult);
            if( objRetcode != InventoryGenericError.Success)
            {
                // The failure is only logged, and strSQLStmt holds whatever the helper left in it.
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: XMLCriteriaDefinitionHelper.GenerateSingleSQLStmt error = {1}", MethodBase.GetCurrentMethod().Name, objRetcode);
            }
			return;
    	}
        
        /// <summary>
        /// Add to SQL collection
        /// </summary>
        /// <param name="listValue">value</param>
        /// <param name="sqlItem">SQL item</param>
        /// <param name="strSQLStmt">SQL statement</param>
        public static void AddToSQLCollection( ArrayList listValue, 
                                                CriteriaSQLInfo sqlItem, 
                                                ref string strSQLStmt)
        {
            /* declaration */
            CriteriaSQLInfo objLastSQLCondition = null;
            // Single-condition counterpart of BindFilterParamToSQLCollection. It collects one
            // condition, then builds the statement the same way.
            InventoryGenericError objRetcode = InventoryGenericError.Success;
            Dictionary<string, SQLStmtInfo> dictConditionSQLCmd = new Dictionary<string, SQLStmtInfo>();
            List<string> listFunctionName = new List<string>();

            /* check input */
            if (listValue == null || sqlItem == null)
            {
                // Returns with strSQLStmt untouched, which is empty when called through
                // BindParamToSQLCollection.
                return;
            }//end if (listValue == null || sqlItem == null)
                        
            try
            {   /* bind parameter */
                // remove unnecessary '"'
                ArrayList arrayRequest = new ArrayList();
                // Wraps each value in its own one-element list, e.g. ["t1","t2"] becomes
                // [["t1"],["t2"]].
                for(int intCnt = 0; intCnt < listValue.Count; intCnt ++ )
                {
                    ArrayList arrayTarget = new ArrayList();
                    arrayTarget.Add(listValue[intCnt]);
                    arrayRequest.Add(arrayTarget);
                }

                // "function" conditions feed listFunctionName, and any other source type feeds
                // dictConditionSQLCmd.
                if (sqlItem.sourceType.Equals(DEF_SQL_FUNCTION_SOURCETYPE))
                {   /* Function */             
                    objRetcode = XMLCriteriaDefinitionHelper.GenerateSQLFunctionStmt(arrayRequest,
                                                                                                sqlItem,
                                                                                                listFunctionName);
                }//end if (sqlItem.sourceType.Equals(DEF_SQL_FUNCTION_SOURCETYPE))
                else
                {   /* Source */
                     // objLastSQLCondition is always null at this call, because only one condition
                     // is ever generated here.
                     objRetcode = XMLCriteriaDefinitionHelper.GenerateSQLStmt(arrayRequest,
                                                                                       sqlItem,
                                                                                       dictConditionSQLCmd,
                                                                                       objLastSQLCondition);

                }//end else
            
                if (objRetcode != InventoryGenericError.Success)
                {   // system error
                     // Returns before GenerateSingleSQLStmt, so strSQLStmt is left unchanged.
                     m_log.DebugFormat("__CmdHandler_Inventory__: GenerateSQLStmt/GenerateSQLFunctionStmt fail. Error code = {0}", objRetcode.ToString());
                     return;
                }// Get SQL string fail.
                   
                if (objLastSQLCondition == null) 
                {   // init to false                         
                    objLastSQLCondition = sqlItem;
                }//end if (objLastSQLCondition == null) 

            }
            catch(SystemException ex)
            {
                // As in the filter path, execution continues to final generation with whatever was
                // collected before the exception.
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
            }                        

            // generate sql string            
            List<string> arrayResult = null;
            // Turns the single collected condition into the final statement text through
            // strSQLStmt.
            objRetcode = XMLCriteriaDefinitionHelper.GenerateSingleSQLStmt(dictConditionSQLCmd,
                                                                                            listFunctionName,
                                                                                            true,
                                                                                            ref strSQLStmt,
                                                                                            ref arrayResult);
            if( objRetcode != InventoryGenericError.Success)
            {
                // Only logged; no exception reaches BindParamToSQLCollection.
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: XMLCriteriaDefinitionHelper.GenerateSingleSQLStmt error = {1}", MethodBase.GetCurrentMethod().Name, objRetcode);
            }
			return;
        }

        /// <summary>
        /// Convert filter object to JObject
        /// </summary>
        /// <param name="objFilter">Filter definition</param>        
        /// <param name="JObject">DB resource</param>
        /// <param name="bEnableAD">Insert AD resource at bottom/head of CHILD</param>
        /// <returns>Filter / Tag data. Please re-arrange the sequence of the JSON. If fail, return null</returns>
        private static JObject ConvertFilterObjectToJObject(FilterInfo objFilter, JObject objMergeDBData, bool bEnableAD)
        {
            // Recursive: each node becomes a JObject, and its XML children plus any database
            // entries become its CHILD array. Property order follows the Add calls below.
            JObject jsonResult = null;

            if (objFilter == null)
            {
                // A null node yields null, and a parent converting it receives that null as a
                // child result.
                return null;
            }

            try
            {
                jsonResult = new JObject();
                // NAME and GUID are always written first. Every other property is optional.
                jsonResult.Add(DEF_NAME_TAG, objFilter.UIString);
                jsonResult.Add(DEF_RESOURCE_TAG, objFilter.id);

                if (objFilter.m_attribute.ContainsKey(DEF_NODETYPE_TAG))
                {
                    // Attribute lookups use the exact lower-case XML attribute names, because the
                    // parsed attribute dictionaries use the default case-sensitive comparer.
                    jsonResult.Add(DEF_NODETYPE_JSON_TAG, objFilter.m_attribute[DEF_NODETYPE_TAG].ToString());
                }//end if

                if (objFilter.m_attribute.ContainsKey(DEF_ICON_TAG))
                {
                    jsonResult.Add(DEF_ICON_JSON_TAG, objFilter.m_attribute[DEF_ICON_TAG].ToString());
                }

                if (objFilter.m_attribute.ContainsKey(DEF_HYPERLINK_TAG))
                {
                    jsonResult.Add(DEF_HYPERLINK_JSON_TAG, objFilter.m_attribute[DEF_HYPERLINK_TAG].ToString());
                }//end if

                if (objFilter.m_attribute.ContainsKey(DEF_CRITICALITY_TAG))
                {
                    jsonResult.Add(DEF_CRITICALITY_JSON_TAG, objFilter.m_attribute[DEF_CRITICALITY_TAG].ToString());
                }//end if

                if (objFilter.m_attribute.ContainsKey(DEF_WARNING_TAG))
                {
                    // special character for warning message
                    string strWarning = objFilter.m_attribute[DEF_WARNING_TAG].ToString();
                    // The warning attribute holds a key into m_dictSpecialString, such as
                    // "$REMAIN_LICENSE$". If the key is unknown or the dictionary is null, WARNING
                    // is omitted entirely rather than copied raw.
                    if (m_dictSpecialString != null 
                        && m_dictSpecialString.ContainsKey(strWarning))
                    {
                        jsonResult.Add(DEF_WARNING_JSON_TAG, m_dictSpecialString[strWarning]);
                    }
                }//end if

                if (objFilter.m_attribute.ContainsKey(DEF_ISLEAF_TAG))
                {
                    jsonResult.Add(DEF_ISLEAF_JSON_TAG, objFilter.m_attribute[DEF_ISLEAF_TAG].ToString());
                    // Only the exact string "1" marks a leaf, and leaves get
                    // HAS_EXPAND_COLLAPSE_ICON false.
                    if (objFilter.m_attribute[DEF_ISLEAF_TAG].ToString().Equals("1"))
                    {
                        jsonResult.Add(DEF_EXPAND_COLLAPSE_ICON_JSON_TAG, false);
                        // A "param" attribute wins over ResourceType for PARAM. If "param" is
                        // present but empty, no PARAM is written at all, even when ResourceType
                        // exists.
                        if (objFilter.m_attribute.ContainsKey(DEF_PARAM_TAG))
                        {
                            if (!string.IsNullOrEmpty(objFilter.m_attribute[DEF_PARAM_TAG].ToString()))
                            {
                                jsonResult.Add(DEF_PARAM_JSON_TAG, objFilter.m_attribute[DEF_PARAM_TAG].ToString());
                            }
                        }
                        else if (objFilter.m_attribute.ContainsKey(DEF_ITEM_RESOURCETYPE))
                        {
                            jsonResult.Add(DEF_PARAM_JSON_TAG, objFilter.m_attribute[DEF_ITEM_RESOURCETYPE].ToString());
                        }
                    }//end if                
                }//end if

                // Both parse paths add ResourceType to every non-root node, so such nodes always
                // carry it, under the same name as the attribute.
                if (objFilter.m_attribute.ContainsKey(DEF_ITEM_RESOURCETYPE))
                {
                    jsonResult.Add(DEF_ITEM_RESOURCETYPE, objFilter.m_attribute[DEF_ITEM_RESOURCETYPE].ToString());
                }

                JArray jCHILD = new JArray();
                // Children are converted with the same merge data and flag, in m_child enumeration
                // order, so database merging applies at any depth.
                if (objFilter.m_child != null)
                {
                    // loop to convert child
                    foreach (string key in objFilter.m_child.Keys)
                    {
                        JObject jsonTmp = ConvertFilterObjectToJObject(objFilter.m_child[key], objMergeDBData, bEnableAD);
                        jCHILD.Add(jsonTmp);
                    }//end foreach
                }//end objFilter.m_child

                // insert DB resource if exist (tag / AD / advanced search)
                if (objMergeDBData != null)
                {
                    // Only these five ids take database entries. The USER_ADVANCED and
                    // ENDPOINT_ADVANCED constants hold the same strings as CUSTOM_USERFILTER and
                    // CUSTOM_ENDPOINTFILTER.
                    if (objFilter.id.Equals(DEF_TAG_NAME_CUSTOM_USERTAG)
                    || objFilter.id.Equals(DEF_TAG_NAME_CUSTOM_ENDPOINTTAG)
                    || objFilter.id.Equals(DEF_TAG_NAME_USER_ADVANCED)
                    || objFilter.id.Equals(DEF_TAG_NAME_ENDPOINT_ADVANCED) 
                    || objFilter.id.Equals(DEF_TAG_NAME_AD))
                    {
                        try
                        {
                            bool bExist = false;
                            // bExist becomes true when the merge data has a top-level property
                            // named exactly like this node's id.
                            foreach (KeyValuePair<string, JToken> jElement in objMergeDBData)
                            {
                                if (jElement.Key.Equals(objFilter.id))
                                {
                                    bExist = true;
                                    break;
                                }
                            }//end foreach
                            // For the AD node, the XML children are dropped when bEnableAD is set
                            // or the database has AD entries, so database entries take their
                            // place. The | operator evaluates both operands.
                            if (objFilter.id.Equals(DEF_TAG_NAME_AD) && (bEnableAD | bExist))
                            {   // clear all child item
                                jCHILD.RemoveAll();
                            }//end if (objFilter.id.Equals(DEF_TAG_NAME_AD)) 

                            // contain leaf with DB but no DB data
                            if (!bExist && objFilter.m_child == null)
                            {   // filter
                                // The node has neither database entries nor XML children, so it is
                                // shown as a leaf without an expand icon.
                                jsonResult[DEF_ISLEAF_JSON_TAG] = DEF_TRUE_VALUE;
                                jsonResult[DEF_EXPAND_COLLAPSE_ICON_JSON_TAG] = false;
                            }//end if
                            else if (bExist)
                            {   // tag
                                string strType = string.Empty;
                                string strLeaf = DEF_TRUE_VALUE;
                                // A value that is not a JArray throws InvalidCastException here,
                                // which the inner catch logs. Items already appended stay in
                                // CHILD.
                                JArray jPool = (JArray)objMergeDBData[objFilter.id];
                                for (int intCnt = 0; intCnt < jPool.Count; intCnt++)
                                {   // not in order 
                                    // Sets the ICON and the PARAM resource type for each database
                                    // item according to which special node it belongs to.
                                    switch (objFilter.id)
                                    {
                                        case DEF_TAG_NAME_CUSTOM_USERTAG:
                                            {   // user tag
                                                strType = DEF_AD_RESOURCE_TYPE_TAG;
                                                jPool[intCnt][DEF_ICON_JSON_TAG] = DEF_ICON_USER;
                                                break;
                                            }//end user tag
                                        case DEF_TAG_NAME_CUSTOM_ENDPOINTTAG:
                                            {   // endpoint tag
                                                strType = DEF_AD_RESOURCE_TYPE_TAG;
                                                jPool[intCnt][DEF_ICON_JSON_TAG] = DEF_ICON_ENDPOINT;
                                                break;
                                            }//end endpoint tag
                                        case DEF_TAG_NAME_AD:
                                            {   // AD tag    
                                                // AD entries keep strLeaf "0", so they get neither
                                                // USERDEFINED nor the expand flag and remain
                                                // expandable folders.
                                                strLeaf = DEF_FALSE_VALUE;
                                                strType = DEF_AD_RESOURCE_TYPE_AD;
                                                jPool[intCnt][DEF_ICON_JSON_TAG] = DEF_ICON_AD_FOLDER;
                                                break;
                                            }
                                        case DEF_TAG_NAME_USER_ADVANCED:
                                            {   // user advanced search    
                                                strType = DEF_AD_RESOURCE_TYPE_ADVANCED_SEARCH;
                                                jPool[intCnt][DEF_ICON_JSON_TAG] = DEF_ICON_USER;
                                                break;
                                            }
                                        case DEF_TAG_NAME_ENDPOINT_ADVANCED:
                                            {   // endpoint advanced search                                                    
                                                strType = DEF_AD_RESOURCE_TYPE_ADVANCED_SEARCH;
                                                jPool[intCnt][DEF_ICON_JSON_TAG] = DEF_ICON_ENDPOINT;
                                                break;
                                            }
                                    }//end switch(objFilter.id)
                                    ((JObject)jPool[intCnt]).Add(DEF_NODETYPE_JSON_TAG, DEF_NODETYPE_AD_OBJECT);                                                                                                            
                                    ((JObject)jPool[intCnt]).Add(DEF_PARAM_JSON_TAG, strType);
                                    // Tag and advanced-search items are marked user-defined
                                    // leaves. JObject.Add throws if an item already has one of the
                                    // added properties, and the inner catch then ends the loop for
                                    // the remaining items.
                                    if (strLeaf.Equals(DEF_TRUE_VALUE))
                                    {   // tag
                                        ((JObject)jPool[intCnt]).Add(DEF_USER_DEFINED_TOKEN, DEF_TRUE_VALUE);
                                        ((JObject)jPool[intCnt]).Add(DEF_EXPAND_COLLAPSE_ICON_JSON_TAG, false);
                                    }
                                
                                    // merge
                                    jCHILD.Add(jPool[intCnt]);    
                                }//end for (int intCnt = 0; intCnt < jPool.Count; intCnt ++)
                            }//end if
                        }
                        catch (Exception ex)
                        {
                            // Errors while merging database data only cut that merge short. The
                            // node itself is still returned with the children gathered so far.
                            m_log.ErrorFormat("__CmdHandler_Inventory__: Doesn't have {0}. ConvertFilterObjectToJObject Exception = {1}", objFilter.id, ex.Message.ToString());
                        }
                    }//end if (objFilter.id.Equals(DEF_TAG_NAME_CUSTOM_USERTAG)...)
                }//end if (objMergeDBData != null)

                // With no children, the node is forced to a leaf and overwrites earlier values.
                // For example, XML isleaf="0" whose children are all disabled, with no database
                // data, ends with ISLEAF "1".
                if (jCHILD.Count > 0)
                {
                    jsonResult.Add(DEF_CHILD_TAG, jCHILD);
                }
                else
                {   // filter
                    jsonResult[DEF_ISLEAF_JSON_TAG] = DEF_TRUE_VALUE;
                    jsonResult[DEF_EXPAND_COLLAPSE_ICON_JSON_TAG] = false;
                }//end if (jCHILD.Count > 0)
            }
            catch (Exception ex)
            {
                // Any failure discards the partial object, and the caller receives null.
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                jsonResult = null;
            }

            return jsonResult;
        }
        /// <summary>
        /// Get partial filter object to JObject
        /// </summary>
        /// <param name="objFilter">Filter definition</param>
        /// <param name="strTargetGUID">Target resource</param>
        /// <param name="objDBResult">DB resource</param>
        /// <returns>Filter / Tag data. If fail / None, return null</returns>
        private static JObject ConvertPartialFilterObjectToJObject(FilterInfo objFilter, string strTargetGUID, JObject objDBResult)
        {
            // Depth-first search for the node whose id equals strTargetGUID. The matched node is
            // converted with only its matching database array as merge data.
            JObject jsonResult = null;
            FilterInfo objTargetFilter = null;

            if (objFilter == null 
                || string.IsNullOrEmpty(strTargetGUID)
                || objDBResult == null)
            {
                // All three inputs are required, so an empty target or a missing database result
                // returns null without searching.
                return null;
            }

            try
            {
                // The id match is exact and case-sensitive.
                if(objFilter.id.Equals(strTargetGUID))
                {   // find the targeted 
                    objTargetFilter = objFilter;

                    // Tag ids take the UserResource or EndpointResource array from objDBResult and
                    // wrap it under the target id, so ConvertFilterObjectToJObject finds it
                    // through its bExist check. A missing key yields a null value from the JObject
                    // indexer.
                    if (strTargetGUID.Equals(DEF_TAG_NAME_CUSTOM_USERTAG) 
                            || strTargetGUID.Equals(DEF_TAG_NAME_CUSTOM_ENDPOINTTAG))
                    {   // tag
                        JObject jsonTag = new JObject();
                        jsonTag.Add(strTargetGUID, (strTargetGUID.Equals(DEF_TAG_NAME_CUSTOM_USERTAG))?
                                                                                        objDBResult[DEF_RESOURCE_USER] : 
                                                                                        objDBResult[DEF_RESOURCE_ENDPOINT]);

                        // bEnableAD is false, so an AD node's XML children are only replaced when
                        // the wrapper itself holds AD data.
                        jsonResult = ConvertFilterObjectToJObject(objTargetFilter, jsonTag, false);
                    }//end if (strTargetGUID.Equals(DEF_TAG_NAME_CUSTOM_USERTAG)...)
                    else if (strTargetGUID.Equals(DEF_TAG_NAME_CUSTOM_USERFILTER)
                        || strTargetGUID.Equals(DEF_TAG_NAME_CUSTOM_ENDPOINTFILTER))
                    {   // filter
                        // Advanced-search filter ids are handled like tags, taking the user or
                        // endpoint array selected by the target id.
                        JObject jsonFilter = new JObject();
                        jsonFilter.Add(strTargetGUID, (strTargetGUID.Equals(DEF_TAG_NAME_CUSTOM_USERFILTER))?
                                                                                        objDBResult[DEF_RESOURCE_USER] : 
                                                                                        objDBResult[DEF_RESOURCE_ENDPOINT]);

                        jsonResult = ConvertFilterObjectToJObject(objTargetFilter, jsonFilter, false);
                    }//end else

                    // When the matched node gives no result, such as an id other than these four,
                    // the search continues into that node's own children.
                    if (jsonResult != null)
                    {
                        return jsonResult;
                    }
                }//end if(objFilter.id.Equals(strTargetGUID))
                else if (objFilter.m_child == null)
                {
                    // A non-matching node with no children ends this branch of the search.
                    return null;
                }//end else if

                // search in children
                foreach (string key in objFilter.m_child.Keys)
                {
                    // Children are searched in key order, and the first non-null result wins.
                    jsonResult = ConvertPartialFilterObjectToJObject(objFilter.m_child[key], 
                                                                                                strTargetGUID, 
                                                                                                objDBResult);
                    if (jsonResult != null)
                    {
                        return jsonResult;
                    }
                }//end foreach
            }
            catch (Exception ex)
            {
                // Errors anywhere in the search end it with null.
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                jsonResult = null;
			}//end try
            return jsonResult;
        }
        /// <summary>
        /// Parse XML resource. If fail, return null.
        /// </summary>
        /// <param name="xList">Xml node list</param>
        /// <param name="strSQLFilter">SQL used for filter</param>
        /// <returns>Filter / Tag definition.  If fail and/or no definition, return null.</returns>
        private static FilterInfo ParseFilterXmlResource(XmlNodeList xList, 
                                                                            string strRootName,
                                                                            ref Dictionary<string, CriteriaSQLInfo> dictSQLFilter)
        {
            /* declaration */
            Dictionary<string, FilterInfo> temp = null;
            // Always created, so the method returns a non-null node for any non-null list, even
            // when the root is disabled.
            FilterInfo objCurrentFilter = new FilterInfo();

            /* check to input */
            if (xList == null)
            {
                // The only null return of this method.
                return null;
            }
            
            /* check digraph*/            
            XmlNode tmpNode = xList.Item(0);
            // Collects the root element's attributes. Well-formed XML cannot repeat an attribute
            // name, so these Adds do not collide.
            Dictionary<string, string> tmpAttribute = new Dictionary<string,string>();
            // For an empty node list the first item is null and this line throws. The exception
            // propagates to XmlToObject's catch.
            if (tmpNode.NodeType == XmlNodeType.Element
                && tmpNode.Attributes.Count > 0)
            {   // read attribute                    
                for (int intInnerCnt = 0; intInnerCnt < tmpNode.Attributes.Count; intInnerCnt++)
                {
                    tmpAttribute.Add(tmpNode.Attributes[intInnerCnt].Name, tmpNode.Attributes[intInnerCnt].Value);
                }//end for                            

                // The root is enabled only when "enable" (exact lower-case name) equals "1". Child
                // nodes work the other way: they count as enabled unless enable is "0".
                if (tmpAttribute.ContainsKey(DEF_ENABLE_TAG)
                    && tmpAttribute[DEF_ENABLE_TAG].ToString().Equals("1"))
                { 
                    // A root without an id attribute throws KeyNotFoundException here, which
                    // XmlToObject catches, so nothing is stored.
                    objCurrentFilter.id = tmpAttribute[DEF_ID_TAG];
                    // case sensitive
                    objCurrentFilter.UIString = string.IsNullOrEmpty(strRootName) ? "CALLEDOR": strRootName;
                    objCurrentFilter.attribute = tmpAttribute;
                }//end if
            }//end if

            /* assemble */
            if (objCurrentFilter.m_attribute != null)
            {   
                /* retrieve the target type for the sake of result and sql String */
                foreach (XmlNode xRoot in xList.Item(0))
                {                    
                    // Only element children with at least one attribute are read. Text, comments
                    // and attribute-less elements are skipped together with their subtrees.
                    if (xRoot.NodeType == XmlNodeType.Element
                        && xRoot.Attributes.Count > 0)
                    {   // read attribute
                        bool isValid = true;
                        Dictionary<string, string> attribute = new Dictionary<string,string>();

                        for (int intInnerCnt = 0; intInnerCnt < xRoot.Attributes.Count; intInnerCnt++)
                        {
                            // The attribute name is compared case-insensitively, but the value
                            // must be exactly "0". A disabled node is skipped with its whole
                            // subtree.
                            if (xRoot.Attributes[intInnerCnt].Name.ToLower().Equals(DEF_ENABLE_TAG) 
                                && xRoot.Attributes[intInnerCnt].Value.Equals("0"))
                            {   // disable
                                isValid = false;
                                break;
                            }//end if

                            attribute.Add(xRoot.Attributes[intInnerCnt].Name, xRoot.Attributes[intInnerCnt].Value);
                        }//end for                            
                        
                        /* leaf node */
                        if (isValid  && attribute.ContainsKey(DEF_ID_TAG))
                        {
                            // Created on the first valid child only, so a root with no valid
                            // children keeps m_child null, which ConvertFilterObjectToJObject
                            // turns into a leaf.
                            if (temp == null)
                            {
                                temp = new Dictionary<string, FilterInfo>();
                            }

                            // init node
                            FilterInfo xNode = new FilterInfo();
                            xNode.id = xRoot.Attributes[DEF_ID_TAG].Value;
                            if (attribute.ContainsKey(DEF_STRING_ID_TAG))
                            {   // string ID
                                // The display text is resolved from the strid attribute. Without
                                // one, the raw id is shown.
                                xNode.UIString = XMLCriteriaDefinitionHelper.GetUIString(attribute[DEF_STRING_ID_TAG]);
                            }//end else
                            else
                            {   // no string ID
                                xNode.UIString = xNode.id;
                            }//end else

                            // merge resource type
                            attribute.Add(DEF_ITEM_RESOURCETYPE, xNode.id);

                            // The node's own id is stored as ResourceType, and its nested nodes
                            // inherit it. An element that already has a ResourceType attribute
                            // makes the Add above throw, uncaught here, which loses the whole
                            // parse.
                            xNode.m_attribute = attribute;
                            // A duplicate top-level id throws ArgumentException, which is not
                            // caught here and also abandons the whole parse in XmlToObject.
                            temp.Add(xNode.id, xNode);
                            
                            // to save tag / filter distinct SQL                         
                            if (attribute.ContainsKey(DEF_ISLEAF_TAG) && attribute[DEF_ISLEAF_TAG].ToString().Equals("0"))
                            {
                                // Only nodes with isleaf exactly "0" get a subtree. A top-level
                                // node's own "source" attribute is not turned into SQL; only
                                // nested nodes are checked for one.
                                ParseFilterSingleXmlNode(xRoot, xNode.id, ref xNode, ref dictSQLFilter);
                            }//end if
                        }//EDN if (isValid)
                    }//end if (xRoot.NodeType == XmlNodeType.Element  && xRoot.Attributes.Count > 0)
                }//end foreach
            }//end if

            /* assign */
            objCurrentFilter.m_child = temp;
                                                          
            return objCurrentFilter;            
        }
        /// <summary>
        /// Parse a XML node.
        /// </summary>
        /// <param name="xRoot">XML node</param>
        /// <param name="objCurrenetFilter">Current nested filter definition</param>
        /// <param name="objParentFilter">Parent filter definition</param>
        /// <param name="dictSQLFilter">Container of SQL</param>
        private static void ParseFilterSingleXmlNode(       XmlNode xRoot, 
                                                                    string strResourceType,
                                                                    ref FilterInfo objParentFilter, 
                                                                    ref Dictionary<string, CriteriaSQLInfo> dictSQLFilter)
        {
            // Walks one level of children and recurses for non-leaves. strResourceType is the id
            // of the top-level ancestor and is passed down unchanged.
            FilterInfo objCurrentFilter = null;
            bool isValid = true;           
            Dictionary<string, string> attribute = null;
            // Iterates direct child nodes only; deeper levels are reached through recursion.
            foreach (XmlNode xChild in xRoot)
            {   // child
                if (xChild.NodeType == XmlNodeType.Element && xChild.Attributes.Count > 0)
                {                        
                    // The per-child try means one bad child, such as a duplicate id or attribute
                    // key, is logged and skipped while its siblings are still parsed.
                    try
                    {   /* check to input */
                        // Reset for each child, so a disabled sibling does not disable the next
                        // one.
                        isValid = true;
                        attribute = new Dictionary<string, string>();

                        for (int intInnerCnt = 0; intInnerCnt < xChild.Attributes.Count; intInnerCnt++)
                        {
                            // Same disable rule as for top-level nodes: the name is compared
                            // case-insensitively and the value must be exactly "0".
                            if (xChild.Attributes[intInnerCnt].Name.ToLower().Equals(DEF_ENABLE_TAG) 
                                && xChild.Attributes[intInnerCnt].Value.Equals("0"))
                            {   // disable
                                isValid = false;
                                break;
                            }//end if

                            attribute.Add(xChild.Attributes[intInnerCnt].Name, xChild.Attributes[intInnerCnt].Value);
                        }//end for - attribute

                        // A child needs both to be enabled and to carry an id to become a node.
                        if (isValid == true && attribute.ContainsKey(DEF_ID_TAG))
                        {
                            objCurrentFilter = new FilterInfo();
                            objCurrentFilter.id = attribute[DEF_ID_TAG];
                            // Marks the node with the top-level ancestor's id. If the element
                            // already has a ResourceType attribute, this Add throws and the child
                            // is skipped before it joins its parent.
                            attribute.Add(DEF_ITEM_RESOURCETYPE, strResourceType);                            
                            if (attribute.ContainsKey(DEF_STRING_ID_TAG))
                            {   // string ID
                                objCurrentFilter.UIString = XMLCriteriaDefinitionHelper.GetUIString(attribute[DEF_STRING_ID_TAG]);
                            }//end else
                            else
                            {   // no string ID
                                objCurrentFilter.UIString = objCurrentFilter.id;
                            }
                            // The same dictionary is later read by ConvertFilterObjectToJObject
                            // and passed to ConvertLeafObjectToSQLObject, so keys added below
                            // reach both.
                            objCurrentFilter.m_attribute = attribute;                                             

                            if (objParentFilter.m_child == null)
                            {
                                // Created on the first valid child, so a parent with no valid
                                // children keeps m_child null.
                                objParentFilter.m_child = new Dictionary<string, FilterInfo>();
                            }

                            // A duplicate id under the same parent throws and the child is
                            // skipped. The node joins its parent before its subtree and SQL are
                            // handled, so it stays in the tree if those later steps throw.
                            objParentFilter.m_child.Add(objCurrentFilter.id, objCurrentFilter);

                            // A missing isleaf counts as a leaf. Leaves record the resource type
                            // under "Param", a different key from "param" because the comparer is
                            // case-sensitive.
                            if (attribute.ContainsKey(DEF_ISLEAF_TAG) && attribute[DEF_ISLEAF_TAG].ToString().Equals("0"))
                            {   // non-leaf
                                ParseFilterSingleXmlNode(xChild, strResourceType, ref objCurrentFilter, ref dictSQLFilter);                                
                            }//end if
                            else 
                            {   // leaf
                                // copy resource type to param tag
                                attribute.Add(DEF_LEAF_PARAM_TAG, strResourceType);                            
                            }//end else
    
                            // Any node with a "source" attribute, leaf or not, becomes a SQL
                            // criterion. Because of the recursion order above, a node's
                            // descendants are added before the node itself.
                            if (attribute.ContainsKey("source"))
                            {                                                                  
                                // criteria / SQL
                                CriteriaSQLInfo objSQLConditionTmp = null;
                                objSQLConditionTmp = XMLCriteriaDefinitionHelper.ConvertLeafObjectToSQLObject(attribute);
                                // A null conversion result means the node simply has no SQL entry.
                                if (objSQLConditionTmp != null)
                                {
                                    // Keys are ids from the whole tree, and they are what
                                    // BindFilterParamToSQLCollection matches request keys against.
                                    // The same id in two branches throws here, and the second node
                                    // keeps its tree entry but gets no SQL.
                                    dictSQLFilter.Add(attribute[DEF_ID_TAG], objSQLConditionTmp);
                                }//end if (objSQLConditionTmp != null)                                   
                            }//end if (attribute.ContainsKey("source"))
                        }//end if                              
                    }
                    catch (Exception ex)
                    {
                        // Logged and skipped. The loop moves on to the next child.
                        m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                    }//end try
                }//end if
             }//end foreach
        }//end private static void ParseFilterSingleXmlNode
        #endregion
        #region Constant
        // SQL definition of AD resource
        private const string DEF_AD_OBJECT_TABLE = "ADResource_Temp";
        /// <summary>
        /// The AD temp table is joined to the AD sub-query on this column.
        /// </summary>
        private const string DEF_AD_OBJECT_JOIN_FIELD = "GUID";
        private const string DEF_AD_USER_SOURCESQL = "SELECT GUID, OuGUID FROM v_AD_User";
        private const string DEF_AD_USER_WHERE_FIELD = "OuGUID";
        /// <summary>
        /// Selects distinct machine ids, aliased as GUID, with their ParentGUID, by joining the
        /// OU-computer relation to the machine entity relation on the AD object GUID. WITH(NOLOCK)
        /// is a SQL Server hint that reads that table without shared locks.
        /// </summary>
        private const string DEF_AD_OBJECT_SOURCESQL_twisted = "SELECT DISTINCT MI_MachineID AS GUID, ParentGUID FROM v_AD_OuComputerRelation AS AD INNER JOIN tb_MachineEntityRelation AS E WITH(NOLOCK) ON AD.GUID = E.MI_ADObjectGuid";
        private const string DEF_AD_OBJECT_WHERE_FIELD = "ParentGUID";
        /// <summary>
        /// The "sql" source type tells the helper to use joinSourceSQL as the row source.
        /// </summary>
        private const string DEF_SQL_AD_SOURCETYPE = "sql";
        private const string DEF_SQL_AD_WHERETYPE = "equal";
        // SQL definition of tag resource
        private const string DEF_TAG_OBJECT_TABLE = "tb_Inventory_TagScope";
        private const string DEF_TAG_OBJECT_JOIN_FIELD = "ObjectID";
        private const string DEF_TAG_WHERE_FIELD = "TagID";
        /// <summary>
        /// The "table" source type reads joinSource directly, with no sub-query.
        /// </summary>
        private const string DEF_SQL_TAG_SOURCETYPE = "table";
        private const string DEF_SQL_TAG_WHERETYPE = "equal";
        // SQL definition of user resource
        private const string DEF_USER_OBJECT_TABLE = "tb_MachineEntityRelation";
        /// <summary>
        /// The machine id column that user-based conditions join on.
        /// </summary>
        private const string DEF_USER_OBJECT_JOIN_FIELD = "MI_MachineID";
        private const string DEF_USER_WHERE_FIELD = "MI_UserGuid";
        private const string DEF_SQL_USER_SOURCETYPE = "table";
        private const string DEF_SQL_USER_WHERETYPE = "equal";
        /// <summary>
        /// The source type that sends a condition to GenerateSQLFunctionStmt instead of
        /// GenerateSQLStmt.
        /// </summary>
        private const string DEF_SQL_FUNCTION_SOURCETYPE = "function";
        // XML attribute
        private const string DEF_ID_TAG = "id";
        /// <summary>
        /// XML attribute names are matched case-sensitively, except "enable" in the child disable
        /// checks.
        /// </summary>
        private const string DEF_ENABLE_TAG = "enable";
        private const string DEF_STRING_ID_TAG = "strid";
        private const string DEF_NODETYPE_TAG = "nodetype";
        private const string DEF_ICON_TAG = "icon";
        private const string DEF_HYPERLINK_TAG = "hyperlink";
        private const string DEF_CRITICALITY_TAG = "criticality";
        private const string DEF_WARNING_TAG = "warning";
        private const string DEF_ISLEAF_TAG = "isleaf";
        private const string DEF_PARAM_TAG = "param";
        /// <summary>
        /// Differs from "param" only in case. Both can exist in one attribute dictionary because
        /// its keys are case-sensitive.
        /// </summary>
        private const string DEF_LEAF_PARAM_TAG = "Param";
        /// <summary>
        /// Used both as an attribute-dictionary key and, unchanged, as a JSON property name.
        /// </summary>
        private const string DEF_ITEM_RESOURCETYPE = "ResourceType";
        // JSON tag
        private const string DEF_NAME_TAG = "NAME";
        /// <summary>
        /// The node id is emitted under this property name.
        /// </summary>
        private const string DEF_RESOURCE_TAG = "GUID";
        private const string DEF_NODETYPE_JSON_TAG = "NODETYPE";
        private const string DEF_ICON_JSON_TAG = "ICON";
        private const string DEF_HYPERLINK_JSON_TAG = "HYPERLINK";
        private const string DEF_CRITICALITY_JSON_TAG = "CRITICALITY";
        private const string DEF_WARNING_JSON_TAG = "WARNING";
        private const string DEF_ISLEAF_JSON_TAG = "ISLEAF";
        private const string DEF_PARAM_JSON_TAG = "PARAM";
        private const string DEF_EXPAND_COLLAPSE_ICON_JSON_TAG = "HAS_EXPAND_COLLAPSE_ICON";
        private const string DEF_CHILD_TAG = "CHILD";
        private const string DEF_USER_DEFINED_TOKEN = "USERDEFINED";
        /// <summary>
        /// Flag values are written as the strings "1" and "0", not as JSON booleans.
        /// </summary>
        private const string DEF_TRUE_VALUE = "1";
        private const string DEF_FALSE_VALUE = "0";
        /// <summary>
        /// Written as NODETYPE on every database item merged into the tree.
        /// </summary>
        private const string DEF_NODETYPE_AD_OBJECT = "6";
        // icon
        private const string DEF_ICON_USER = "users";
        private const string DEF_ICON_ENDPOINT = "endpoints";
        private const string DEF_ICON_AD_FOLDER = "folder";
        // resource type of DB data
        private const string DEF_AD_RESOURCE_TYPE_TAG = "TagResource";
        private const string DEF_AD_RESOURCE_TYPE_AD = "ADResource";
        private const string DEF_AD_RESOURCE_TYPE_ADVANCED_SEARCH = "AdvSearchResource";
        /// <summary>
        /// Keys of objDBResult that ConvertPartialFilterObjectToJObject reads, and resource-type
        /// values for BindADParamToSQLCollection and XmlToObject.
        /// </summary>
        private const string DEF_RESOURCE_USER = "UserResource";
        private const string DEF_RESOURCE_ENDPOINT = "EndpointResource";
        // filter / tag name
        private const string DEF_TAG_NAME_CUSTOM_USERTAG = "Ft_CustomUserTag";
        private const string DEF_TAG_NAME_CUSTOM_ENDPOINTTAG = "Ft_CustomEndpointTag";
        private const string DEF_TAG_NAME_USER_ADVANCED = "Ft_CustomUserFilter";
        private const string DEF_TAG_NAME_ENDPOINT_ADVANCED = "Ft_CustomEndpointFilter";
        /// <summary>
        /// Same strings as the USER_ADVANCED and ENDPOINT_ADVANCED constants, so checks using
        /// either pair match the same ids.
        /// </summary>
        private const string DEF_TAG_NAME_CUSTOM_USERFILTER = "Ft_CustomUserFilter";
        private const string DEF_TAG_NAME_CUSTOM_ENDPOINTFILTER = "Ft_CustomEndpointFilter";
        /// <summary>
        /// Also the literal request key in BindParamToSQLCollection and the value of
        /// DEF_AD_RESOURCE_TYPE_AD.
        /// </summary>
        private const string DEF_TAG_NAME_AD = "ADResource";
        #endregion
        #region Member
        /// <summary>
        /// One logger shared by all static methods of the class.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(typeof(XMLFilterResourceConverter));
        /// <summary>
        /// Combined with m_strXmlTargetType into the selection path "calledor/FilterResource".
        /// </summary>
        private static string m_strXMLRoot = "calledor";   // Root name of filter xml
        /// <summary>
        /// Also builds the definition keys "FilterResource" and "FilterResource_sql" used by
        /// XmlToObject and BindFilterParamToSQLCollection.
        /// </summary>
        private static string m_strXmlTargetType = "FilterResource";   // The target node for the sake of the semantics defined in xml
        /// <summary>
        /// Replaced with a new dictionary on every XmlToObject call.
        /// </summary>
        private static Dictionary<string, object> m_dictSpecialFilterKey;
        /// <summary>
        /// Guards writes of m_dictSpecialString in SetSpecialDictionary.
        /// </summary>
        private static object m_lock = new object();
        /// <summary>
        /// Maps warning keys to display text. It is replaced as a whole through
        /// SetSpecialDictionary and read when building WARNING.
        /// </summary>
        private static Dictionary<string, string> m_dictSpecialString;    // dict for special character, e.g. $REMAIN_LICENSE$
        #endregion
    }
}
