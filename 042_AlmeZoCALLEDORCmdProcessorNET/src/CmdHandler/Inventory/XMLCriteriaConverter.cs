/*
 * Loads search-criteria definitions from an XML file into nested dictionaries, then uses them to
 * turn a client's search request into one SQL statement. The first class handles quick search
 * under the SearchResource element and the second handles advanced search under AdvSearchResource.
 * For either one, XmlToObject must run first: it adds two entries to the caller's definition
 * dictionary, the display filters under the target name and the per-id SQL criteria under the
 * target name plus "_sql". BindParamToSQLCollection later reads the "_sql" entry, hands each
 * requested criterion to XMLCriteriaDefinitionHelper, and has the helper merge the collected
 * fragments. Failures are logged and swallowed, so callers see empty strings or missing entries
 * rather than exceptions.
 */
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.CmdProcessor.NET.CmdHandler.Inventory
{
    /// <summary>
    /// Quick-search converter; all members are static, so the parsed definition lives only in the
    /// dictionary the caller passes in and later passes back.
    /// </summary>
    public class XMLSearchCriteriaConverter
    {
        private static readonly ILog m_log = LogManager.GetLogger(typeof(XMLSearchCriteriaConverter));
        /// <summary>
        /// Root element name; it is joined with the target type below into the XPath
        /// "calledor/SearchResource".
        /// </summary>
        private static string m_strXMLRoot = "calledor";
        /// <summary>
        /// Used three ways: in the XPath, as the key of the filter entry in the definition
        /// dictionary (with "_sql" appended for the SQL entry), and as the key the request
        /// hashtable must contain.
        /// </summary>
        private static string m_strXmlTargetType = "SearchResource";

        /// <summary>
        /// Fills dictDefinition with "SearchResource" mapped to id to FilterInfo and
        /// "SearchResource_sql" mapped to id to a dictionary of CriteriaSQLInfo. Both Add calls
        /// throw if the keys already exist, so a second call on the same dictionary ends in the
        /// catch below and leaves the earlier entries unchanged. A load or parse failure also ends
        /// there, and nothing is added.
        /// </summary>
        public static void XmlToObject(string strCriteriaFilepath, ref Dictionary<string, object> dictDefinition)
        {
            m_log.InfoFormat("__CmdHandler_Inventory__: Enter {0}", MethodInfo.GetCurrentMethod().Name);
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(strCriteriaFilepath);

                // The XPath is relative to the document node, so it only matches SearchResource
                // elements directly under a top-level calledor element.
                XmlNodeList xRoot = doc.SelectNodes(String.Format("{0}/{1}", m_strXMLRoot, m_strXmlTargetType));
                if (xRoot != null)
                {
                    m_log.InfoFormat("__CmdHandler_Inventory__: XPatch select node = {0}/{1}", m_strXMLRoot, m_strXmlTargetType);
                    Dictionary<string, object> dictRootSQLSearch = new Dictionary<string, object>();
                    Dictionary<string, object> dictFilter = null;

                    // The parser reads only the first matched node. If the file has no
                    // SearchResource element, iterating that missing node throws, the outer catch
                    // logs it, and no entries are added.
                    dictFilter = ParseSearchXmlResource(xRoot, ref dictRootSQLSearch);
                    if (dictFilter != null)
                    {
                        // Both entries are added together, so a definition that has one key always
                        // has the other.
                        dictDefinition.Add(m_strXmlTargetType, dictFilter);
                        dictDefinition.Add(String.Format("{0}_{1}", m_strXmlTargetType, "sql"), dictRootSQLSearch);
                    }
                }
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodInfo.GetCurrentMethod().Name, exc.Message);
            }
            m_log.InfoFormat("__CmdHandler_Inventory__: Leave {0}", MethodInfo.GetCurrentMethod().Name);
        }

        /* Below process gossips for Search(Quick search) */
        public static string BindParamToSQLCollection(Hashtable hbRequestCriteria, Dictionary<string, object> dictCriteriaDefinition)
        {
            m_log.InfoFormat("__CmdHandler_Inventory__: Enter {0}", MethodInfo.GetCurrentMethod().Name);
            string strSQLStmt = string.Empty;

            try
            {
                if (hbRequestCriteria.ContainsKey(m_strXmlTargetType))
                {
                    BindSearchParamToSQLCollection((Hashtable)hbRequestCriteria[m_strXmlTargetType],
                        dictCriteriaDefinition, ref strSQLStmt);
                    m_log.DebugFormat("__CmdHandler_Inventory__: SQL statement for Search = {0}", strSQLStmt);
                }
            }
            catch (SystemException exc)
            {
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodInfo.GetCurrentMethod().Name, exc.Message);
            }
            m_log.InfoFormat("__CmdHandler_Inventory__: Leave {0}", MethodInfo.GetCurrentMethod().Name);
            return strSQLStmt;
        }
        /// <summary>
        /// Builds the quick-search SQL into strSQLStmt and returns the same string. Each request
        /// key must be an id from the "_sql" definition, and each leaf criterion under that id
        /// receives the same request string. Leaves whose sourceType is "function" go into a list
        /// of function fragments, and all others go into a statement dictionary. Both are merged at
        /// the end by GenerateSingleSQLStmt.
        /// </summary>
        private static string BindSearchParamToSQLCollection(Hashtable hbSearchRequest, Dictionary<string, object> dictCriteria, ref string strSQLStmt)
        {
            CriteriaSQLInfo objPrevSQLCriteria = null;
            CriteriaSQLInfo objSQLCriteria = null;
            InventoryGenericError iErr = InventoryGenericError.Success;
            Dictionary<string, SQLStmtInfo> dictSingleSQLCollection = new Dictionary<string, SQLStmtInfo>();
            List<string> listSingleFunctionCollection = new List<string>();

            // A null ref string also counts as missing input here. Otherwise the output starts
            // from an empty string, not from whatever the caller passed.
            if ((null == hbSearchRequest) || (null == dictCriteria) || (null == strSQLStmt))
            {
                return String.Empty;
            }
            strSQLStmt = string.Empty;
            try
            {
                // Get Search definition
                string strTargetKey = String.Format("{0}_{1}", m_strXmlTargetType, "sql");
                // If XmlToObject never added this entry, the lookup throws. The catch logs it and
                // the merge below then runs on empty collections.
                Dictionary<string, object> dictSearchDefinition = (Dictionary<string, object>)dictCriteria[strTargetKey];

                foreach (string key in hbSearchRequest.Keys)
                {
                    /* check the existence and definition/data type of criteria by using property name.
                    * Check if the type of the property is integer?string?ArrayList?Hashtable?
                    * If its type isn’t what we expected, then return failed result.
                    */
                    if (!dictSearchDefinition.ContainsKey(key))
                    {
                        // The break leaves the loop, and the fragments collected so far still
                        // reach GenerateSingleSQLStmt below. That happens because only helper
                        // failures return early.
                        m_log.DebugFormat("__CmdHandler_Inventory__: Incorrect parameter. AdvSearch criteria of advanced search = {0}", key);
                        iErr = InventoryGenericError.IncorrectParameter;
                        break;
                    }

                    // One request id can fan out to several leaf criteria. For example, an id with
                    // two enabled child elements produces two fragments from one input value.
                    Dictionary<string, CriteriaSQLInfo> dictSearchItemCollection = (Dictionary<string, CriteriaSQLInfo>)dictSearchDefinition[key];
                    foreach (string strSearchItemName in dictSearchItemCollection.Keys)
                    {
                        objSQLCriteria = dictSearchItemCollection[strSearchItemName];

                        // All input parameters will be regarded as stringtype.
                        string strRequest = (string)hbSearchRequest[key];
                        /* For compatible to FillInSQLConditionStmt of InventoryDatabaseUtility.cs,
                         * using nested ArrayList to include paramter.
                        */
                        ArrayList arrayItem = new ArrayList();
                        // Wraps the single value twice. A request value "abc" becomes [["abc"]],
                        // which is the nested list shape that the helpers also accept from
                        // advanced search.
                        ArrayList arrayFilter = new ArrayList();
                        arrayFilter.Add(strRequest);
                        arrayItem.Add(arrayFilter);
                        // The comparison is case-sensitive, so only the exact text "function"
                        // selects the function path.
                        if (objSQLCriteria.sourceType.Equals("function"))
                        {
                            iErr = XMLCriteriaDefinitionHelper.GenerateSQLFunctionStmt(arrayItem, objSQLCriteria, listSingleFunctionCollection);
                        }
                        else
                        {
                            // The contents of hbAdvRequest is validated and had converted to type string.
                            iErr = XMLCriteriaDefinitionHelper.GenerateSQLStmt(arrayItem,  objSQLCriteria, dictSingleSQLCollection, objPrevSQLCriteria);
                        }
                        // The first helper failure returns an empty string at once and skips the
                        // merge, so a request with one bad value produces no SQL at all.
                        if (InventoryGenericError.Success != iErr)
                        {
                            m_log.DebugFormat("__CmdHandler_Inventory__: GenerateSQLStmt/GenerateSQLFunctionStmt fail. Error code = {0}", iErr.ToString());
                            return String.Empty;
                        }

                        // Only the first leaf processed is remembered. Every later GenerateSQLStmt
                        // call receives that same first criterion, and the first call receives
                        // null.
                        if (null == objPrevSQLCriteria)
                        {
                            objPrevSQLCriteria = objSQLCriteria;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodInfo.GetCurrentMethod().Name, exc.Message);
            }

            // The safe-word list is filled by the helper, but this quick-search path does not read
            // it afterwards. Only the advanced path turns it into a cache string.
            List<string> arraySafeWords = new List<string>();
            // The third argument is false here and true in the advanced path. That is the only
            // difference between the two merge calls.
            iErr = XMLCriteriaDefinitionHelper.GenerateSingleSQLStmt(dictSingleSQLCollection, listSingleFunctionCollection, false, ref strSQLStmt, ref arraySafeWords);
            // A merge error is only logged. The method still returns whatever the helper left in
            // strSQLStmt.
            if (InventoryGenericError.Success != iErr)
            {
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: XMLCriteriaDefinitionHelper.GenerateSingleSQLStmt error = {1}", MethodInfo.GetCurrentMethod().Name, iErr);
            }

            return strSQLStmt;
        }

        /// <summary>
        /// Turns the id-to-FilterInfo dictionary into
        /// {"SearchResource":[{"name","ResourceType","param","placeholder"?}, ...]}. Both
        /// ResourceType and param carry the filter id. A null or empty dictionary gives null. An
        /// entry that is not a FilterInfo fails the cast and also gives null.
        /// </summary>
        private static JObject ConvertSearchObjectToJObject(Dictionary<string, object> dictSearchObject)
        {
            JObject jobjResult = null;
            m_log.DebugFormat("__CmdHandler_Inventory__: Enter ConvertSearchObjectToJObject");

            if (null == dictSearchObject)
            {
                return null;
            }

            try
            {
                if (dictSearchObject.Keys.Count > 0)
                {
                    jobjResult = new JObject();
                    jobjResult.Add(m_strXmlTargetType, new JArray());

                    foreach (string key in dictSearchObject.Keys)
                    {
                        JObject objRootStruct = new JObject();

                        FilterInfo objFilter = (FilterInfo)dictSearchObject[key];
                        objRootStruct.Add("name", objFilter.UIString);
                        objRootStruct.Add("ResourceType", objFilter.id);
                        objRootStruct.Add("param", objFilter.id);
                        // The placeholder is written only when the parser set one from a
                        // placeholderid attribute. Other filters simply have no placeholder
                        // property.
                        if ((null != objFilter.m_attribute) && objFilter.m_attribute.ContainsKey("placeholder"))
                        {
                            // [DcsCommand.cpp] Such string will be encoded, so there's not need to encode it anymore.
                            objRootStruct.Add("placeholder", objFilter.m_attribute["placeholder"]);
                        }
                        ((JArray)jobjResult[m_strXmlTargetType]).Add(objRootStruct);
                    }
                }
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodInfo.GetCurrentMethod().Name, exc.Message);
                jobjResult = null;
            }
            m_log.DebugFormat("__CmdHandler_Inventory__: Leave ConvertSearchObjectToJObject");
            return jobjResult;
        }

        /// <summary>
        /// Walks the direct children of the first SearchResource node. Each element with attributes
        /// becomes a filter only if it has an id and its enable attribute is exactly "1". This is
        /// stricter than the leaf parsing, which only rejects "0". The leaf criteria of each kept
        /// filter go into dictRootSQLSearch under the same id.
        /// </summary>
        private static Dictionary<string, object> ParseSearchXmlResource(XmlNodeList xList, ref Dictionary<string, object> dictRootSQLSearch)
        {
            Dictionary<string, object> dictFilter = null;
            Dictionary<string, CriteriaSQLInfo> dictSubRootSQLSearch = null;

            if (null == xList)
            {
                return null;
            }

            dictFilter = new Dictionary<string, object>();
            foreach (XmlNode node in xList.Item(0))
            {
                // Text, comment and attribute-less nodes are skipped before any attribute is read.
                if ((node.NodeType == XmlNodeType.Element) && (node.Attributes.Count > 0))
                {
                    try
                    {
                        Dictionary<string, string> hbAttri = new Dictionary<string, string>();

                        // parse each attribute of <SearchResource>
                        for (int i = 0; i < node.Attributes.Count; i++)
                        {
                            hbAttri.Add(node.Attributes[i].Name, node.Attributes[i].Value);
                        }

                        // An element without enable, or with enable set to "true", is silently
                        // skipped here, because only the literal "1" passes.
                        if (hbAttri.ContainsKey("id") && hbAttri.ContainsKey("enable") && hbAttri["enable"].Equals("1"))
                        {
                            dictSubRootSQLSearch = new Dictionary<string, CriteriaSQLInfo>();
                            // The leaves are parsed before the filter is built. The new dictionary
                            // is only stored at the end, so a skipped element leaves nothing
                            // behind.
                            ParseSearchSingleXmlNode(node, ref dictSubRootSQLSearch);

                            /* remove the limitation in criteria definition.
                             * Because of xPath query result is a bad regular format XML file, so copy valid ones to
                             * here instead of passing xPath query result directly.
                             */
                            FilterInfo objFilter = new FilterInfo();
                            objFilter.id = hbAttri["id"];
                            // The display text is looked up by the id itself, not by a separate
                            // string-id attribute as in advanced search.
                            objFilter.UIString = XMLCriteriaDefinitionHelper.GetUIString(hbAttri["id"]);
                            if (hbAttri.ContainsKey("placeholderid"))
                            {
                                if (null == objFilter.m_attribute)
                                {
                                    objFilter.m_attribute = new Dictionary<string, string>();
                                }

                                // [DcsCommand.cpp] Such string will be encoded, so there's not need to encode it anymore.
                                objFilter.m_attribute["placeholder"] = XMLCriteriaDefinitionHelper.GetUIString(hbAttri["placeholderid"]);
                            }
                            // A duplicate id makes this Add throw ArgumentException. That is not
                            // the NullReferenceException caught below, so it escapes to
                            // XmlToObject, and no definition is stored.
                            dictFilter.Add(hbAttri["id"], objFilter);
                            dictRootSQLSearch.Add(hbAttri["id"], dictSubRootSQLSearch);
                        }
                    }
                    catch (System.NullReferenceException exNullReference)
                    {
                        m_log.DebugFormat("__CmdHandler_Inventory__: No enable attribute in search item.  Set default to true. Exception = {0}", exNullReference.Message.ToString());
                    }
                }
            }
            return dictFilter;
        }

        /*
        * This function parses XML nodes of search criteria by travelsing
        * all child nodes of xRootNode which be given.
        */
        private static void ParseSearchSingleXmlNode(XmlNode xRootNode, ref Dictionary<string, CriteriaSQLInfo> dictSQLItem)
        {
            foreach (XmlNode xItem in xRootNode.ChildNodes)
            {
                if ((xItem.NodeType == XmlNodeType.Element) && (xItem.Attributes.Count > 0))
                {
                    try
                    {
                        bool bEnable = true;
                        Dictionary<string, string> hbAttri = new Dictionary<string, string>();

                        // parse each attribute
                        for (int i = 0; i < xItem.Attributes.Count; i++)
                        {
                            // The name match ignores case but the value match does not. So
                            // ENABLE="0" disables the element, while enable="false" does not.
                            // Attributes after a disabling one are never read.
                            if (xItem.Attributes[i].Name.ToLower().Equals("enable") && xItem.Attributes[i].Value.Equals("0"))
                            {
                                bEnable = false;
                                break;
                            }
                            hbAttri.Add(xItem.Attributes[i].Name, xItem.Attributes[i].Value);
                        }

                        // add filter into root filter
                        if (bEnable && hbAttri.ContainsKey("source"))
                        {
                            CriteriaSQLInfo objFilter = null;

                            // The helper may return null, and such a leaf is left out without a
                            // log entry.
                            objFilter = XMLCriteriaDefinitionHelper.ConvertLeafObjectToSQLObject(hbAttri);
                            if (null != objFilter)
                            {
                                dictSQLItem.Add(hbAttri["id"], objFilter);
                            }
                        }
                    }
                    catch (SystemException exc)
                    {
                        m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodInfo.GetCurrentMethod().Name, exc.Message);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Advanced-search converter; it follows the same two-step pattern as the quick-search class
    /// but also accepts a stored search id in place of full criteria.
    /// </summary>
    public class XMLAdvSearchCriteriaConverter
    {
        private static readonly ILog m_log = LogManager.GetLogger(typeof(XMLAdvSearchCriteriaConverter));
        private static string m_strXMLRoot = "calledor";
        private static string m_strXmlTargetType = "AdvSearchResource";
        /// <summary>
        /// A static limit with a default of 10, overwritten by every XmlToObject call that finds
        /// the configuration value. Because it is static, it is shared by all callers.
        /// </summary>
        private static int m_nAdvSearchCriteriaMaximum = 10;

        /// <summary>
        /// Reads the criteria limit from system configuration and then parses AdvSearchResource.
        /// Definitions are stored as "AdvSearchResource" mapped to id to FilterInfo for the root
        /// filters and "AdvSearchResource_sql" mapped to a flat id to CriteriaSQLInfo dictionary
        /// over all nested items.
        /// </summary>
        public static void XmlToObject(string strCriteriaFilepath, ref Dictionary<string, object> dictDefinition)
        {
            m_log.InfoFormat("__CmdHandler_Inventory__: Enter {0}", MethodInfo.GetCurrentMethod().Name);
            try
            {
                SystemConfigurationXmlWrapper objSysCfgXml = new SystemConfigurationXmlWrapper();
                objSysCfgXml.LoadFromFile("");
                string strCriteriaLimitation = objSysCfgXml.GetValueByParameterName("m_iInventoryCriteriaLimitInAdvSearch");
                if (false == String.IsNullOrEmpty(strCriteriaLimitation))
                {
                    // A non-numeric value throws FormatException. The catch then skips the whole
                    // XML parse, so no advanced-search definition is stored. For example, the
                    // value "10" sets the limit to 10, while "ten" loads nothing.
                    m_nAdvSearchCriteriaMaximum = Convert.ToInt32(strCriteriaLimitation);
                }

                m_log.InfoFormat("__CmdHandler_Inventory__: The maximum of AdvSearch criteria = {0} (Default is 10)", m_nAdvSearchCriteriaMaximum);

                XmlDocument doc = new XmlDocument();
                doc.Load(strCriteriaFilepath);

                XmlNodeList xRoot = doc.SelectNodes(String.Format("{0}/{1}", m_strXMLRoot, m_strXmlTargetType));
                if (xRoot != null)
                {
                    m_log.InfoFormat("__CmdHandler_Inventory__: XPatch select node = {0}/{1}", m_strXMLRoot, m_strXmlTargetType);
                    Dictionary<string, CriteriaSQLInfo> dictSQLSearch = new Dictionary<string, CriteriaSQLInfo>();
                    Dictionary<string, FilterInfo> dictFilter = null;

                    // The SQL dictionary is filled through the ref argument. The returned filter
                    // dictionary is null when no enabled root element has an id, and that null is
                    // still stored below.
                    dictFilter = ParseAdvSearchXmlResource(xRoot, ref dictSQLSearch);
                    if (dictSQLSearch != null)
                    {
                        // Both Add calls throw on keys that already exist, so repeated loading
                        // into the same dictionary is logged and leaves the first definition in
                        // place.
                        dictDefinition.Add(m_strXmlTargetType, dictFilter);
                        dictDefinition.Add(String.Format("{0}_{1}", m_strXmlTargetType, "sql"), dictSQLSearch);
                    }
                }
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodInfo.GetCurrentMethod().Name, exc.Message);
            }
            m_log.InfoFormat("__CmdHandler_Inventory__: Leave {0}", MethodInfo.GetCurrentMethod().Name);
        }

        /* Below process gossips for AdvSearch(Advanced search) */
        public static string BindParamToSQLCollection(
            InventoryDatabaseUtility objInventory,
            Hashtable hbRequestCriteria, string strUserGuid, Dictionary<string, object> dictCriteriaDefinition,
            ref string strSQLCacheStmt)
        {
            m_log.InfoFormat("__CmdHandler_Inventory__: Enter {0}", MethodInfo.GetCurrentMethod().Name);
            string strSQLStmt = string.Empty;

            try
            {
                if (hbRequestCriteria.ContainsKey(m_strXmlTargetType))
                {
                    object request = hbRequestCriteria[m_strXmlTargetType];

                    if (request.GetType() == typeof(Hashtable))
                    {
                        BindAdvSearchParamToSQLCollection((Hashtable)hbRequestCriteria[m_strXmlTargetType], dictCriteriaDefinition,
                                                          ref strSQLStmt, ref strSQLCacheStmt);
                    }
                    else if (request.GetType() == typeof(ArrayList))
                    {
                        ArrayList arrayRequest = (ArrayList)hbRequestCriteria[m_strXmlTargetType];
                        // The statement is written through the ref argument and also returned, and
                        // both carry the same string.
                        strSQLStmt = QueryAdvSearchSQLStmtByID(objInventory, arrayRequest, strUserGuid,
                                                               ref strSQLStmt, ref strSQLCacheStmt);
                    }
                    else
                    {
                        m_log.DebugFormat("__CmdHandler_Inventory__: Incorrect criteria type. Criteria's type = {0}", request.GetType());
                    }
                }
            }
            catch (SystemException exc)
            {
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodInfo.GetCurrentMethod().Name, exc.Message);
            }
            m_log.InfoFormat("__CmdHandler_Inventory__: Leave {0}", MethodInfo.GetCurrentMethod().Name);
            return strSQLStmt;
        }

        /*
         * Client send a ID of AdvSearch to Svr and query SQL statement from DB.
         */
        private static string QueryAdvSearchSQLStmtByID(InventoryDatabaseUtility objInventory, ArrayList arrayRequest, string strUserGuid, ref string strSQLStmt, ref string strSQLCacheStmt)
        {
            if (0 == arrayRequest.Count)
            {
                return String.Empty;
            }
            // The database call also fills strSQLCacheStmt through its ref argument, for the given
            // user.
            strSQLStmt = objInventory.QuertyInventoryAdvSearchSetting((string)arrayRequest[0], "sql", strUserGuid, ref strSQLCacheStmt);
            m_log.DebugFormat("__CmdHandler_Inventory__: Query SQL stmt of AdvSearch ID = {0}, SQL stmt = {1}, Cache SQL stmt = {2}", arrayRequest[0], strSQLStmt, strSQLCacheStmt);
            return strSQLStmt;
        }

        /*
		 * Client send all criteria to Svr and Parse then in here.
		*/
        private static void BindAdvSearchParamToSQLCollection(Hashtable hbSearchRequest, Dictionary<string, object> dictCriteria,
                                                              ref string strSQLStmt, ref string strSQLCacheStmt)
        {
            CriteriaSQLInfo objPrevSQLCriteria = null;
            CriteriaSQLInfo objSQLCriteria = null;
            InventoryGenericError iErr = InventoryGenericError.Success;
            Dictionary<string, SQLStmtInfo> dictSingleSQLCollection = new Dictionary<string, SQLStmtInfo>();
            List<string> listSingleFunctionCollection = new List<string>();

            // Unlike the quick-search binder, strSQLStmt is not cleared here, so the caller's
            // value stays until the merge helper writes it.
            if ((null == hbSearchRequest) || (null == dictCriteria))
            {
                return;
            }
            try
            {
                // Get AdvSearch definition
                string strTargetKey = String.Format("{0}_{1}", m_strXmlTargetType, "sql");
                // This lookup is flat. Nested items at any depth were registered under their own
                // ids, so the request keys must match item ids, not the root filter ids.
                Dictionary<string, CriteriaSQLInfo> dictSearchDefinition = (Dictionary<string, CriteriaSQLInfo>)dictCriteria[strTargetKey];

                foreach (string key in hbSearchRequest.Keys)
                {
                    /* check the existence and definition/data type of AdvSearch criteria by using property name.
                     * Check if the type of the property is integer?string?ArrayList?Hashtable?
                     * If its type isn’t what we expected, then return failed result.
                    */
                    if (!dictSearchDefinition.ContainsKey(key))
                    {
                        m_log.DebugFormat("__CmdHandler_Inventory__: Incorrect parameter. AdvSearch criteria of advanced search = {0}", key);
                        iErr = InventoryGenericError.IncorrectParameter;
                        break;
                    }

                    objSQLCriteria = dictSearchDefinition[key];
                    object request = hbSearchRequest[key];

                    // The type must match exactly, so a subclass of ArrayList or a plain string
                    // value is rejected. The break still lets the merge below run on the fragments
                    // collected so far.
                    if (request.GetType() != typeof(ArrayList))
                    {
                        m_log.DebugFormat("__CmdHandler_Inventory__: Incorrect parameter type. Parameter's type = {0}", request.GetType());
                        iErr = InventoryGenericError.IncorrectParameter;
                        break;
                    }

                    m_log.DebugFormat("__CmdHandler_Inventory__: AdvSearch criteria = {0}", key);
                    ArrayList arrayItem = (ArrayList)hbSearchRequest[key];

                    if (objSQLCriteria.sourceType.Equals("function"))
                    {
                        iErr = XMLCriteriaDefinitionHelper.GenerateSQLFunctionStmt(arrayItem, objSQLCriteria, listSingleFunctionCollection);
                    }
                    else if (objSQLCriteria.sourceType.Equals("none"))
                    {
                        // A "none" criterion adds no SQL. Because continue skips the assignment
                        // below, it also never becomes the remembered previous criterion.
                        continue;
                    }
                    else
                    {
                        iErr = XMLCriteriaDefinitionHelper.GenerateSQLStmt(arrayItem, objSQLCriteria, dictSingleSQLCollection, objPrevSQLCriteria);
                    }
                    if (InventoryGenericError.Success != iErr)
                    {
                        m_log.DebugFormat("__CmdHandler_Inventory__: GenerateSQLStmt/GenerateSQLFunctionStmt fail. Error code = {0}", iErr.ToString());
                        // A helper failure returns before the merge, so strSQLStmt and
                        // strSQLCacheStmt keep their incoming values.
                        return;
                    }

                    if (null == objPrevSQLCriteria)
                    {
                        objPrevSQLCriteria = objSQLCriteria;
                    }
                }
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodInfo.GetCurrentMethod().Name, exc.Message);
            }

            List<string> arraySafeWords = new List<string>();
            // The merge is called with true here, unlike quick search, and it is the only source
            // of the safe words used for the cache string.
            iErr = XMLCriteriaDefinitionHelper.GenerateSingleSQLStmt(dictSingleSQLCollection, listSingleFunctionCollection, true,
                                                                     ref strSQLStmt, ref arraySafeWords);
            if (InventoryGenericError.Success != iErr)
            {
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: XMLCriteriaDefinitionHelper.GenerateSingleSQLStmt error = {1}", MethodInfo.GetCurrentMethod().Name, iErr);
            }

            // With no safe words, strSQLCacheStmt is left as the caller passed it, not cleared.
            if (arraySafeWords.Count > 0)
            {
                strSQLCacheStmt = string.Empty;
                for (int i = 0; i < arraySafeWords.Count; i++)
                {
                    if (0 == i)
                    {
                        strSQLCacheStmt = String.Format(";sql={0}", arraySafeWords[i]);
                    }
                    else
                    {
                        // Each word gets its own ";sql=" prefix. For example, the words ["a","b"]
                        // give ";sql=a" after the first pass and ";sql=a;sql=b" after the second.
                        strSQLCacheStmt = String.Format("{0};sql={1}", strSQLCacheStmt, arraySafeWords[i]);
                    }
                }
                m_log.DebugFormat("__CmdHandler_Inventory__: Cache SQL statement for AdvSearch = {0}", strSQLCacheStmt);
            }
            return;
        }

        /// <summary>
        /// Builds the root filters from the direct children of the first AdvSearchResource node.
        /// Unlike quick search, a root only needs an id and no enable="0". There is no try block
        /// here, so an exception such as a duplicate root id escapes to XmlToObject and nothing is
        /// stored.
        /// </summary>
        private static Dictionary<string, FilterInfo> ParseAdvSearchXmlResource(XmlNodeList xList, ref Dictionary<string, CriteriaSQLInfo> dictSQLFilter)
        {
            Dictionary<string, FilterInfo> dictFilter = null;

            if (null == xList)
            {
                return null;
            }

            foreach (XmlNode node in xList.Item(0))
            {
                if ((node.NodeType == XmlNodeType.Element) && (node.Attributes.Count > 0))
                {
                    bool bEnable = true;
                    Dictionary<string, string> hbAttri = new Dictionary<string, string>();

                    // parse each attribute of  <AdvSearchResource>
                    for (int i = 0; i < node.Attributes.Count; i++)
                    {
                        if (node.Attributes[i].Name.ToLower().Equals("enable") && node.Attributes[i].Value.Equals("0"))
                        {
                            bEnable = false;
                            break;
                        }
                        // Only attributes before a disabling enable are collected, and a disabled
                        // root is skipped anyway.
                        hbAttri.Add(node.Attributes[i].Name, node.Attributes[i].Value);
                    }

                    // collect root filters and child filters
                    if (bEnable && hbAttri.ContainsKey("id"))
                    {
                        // Add to root filter
                        if (null == dictFilter)
                        {
                            dictFilter = new Dictionary<string, FilterInfo>();
                        }

                        FilterInfo objFilter = new FilterInfo();
                        // This reads the same value as hbAttri["id"], since the id attribute was
                        // copied above.
                        objFilter.id = node.Attributes["id"].Value;
                        // An empty strid counts as absent, and the id itself becomes the display
                        // text.
                        if (hbAttri.ContainsKey("strid") && hbAttri["strid"].Length > 0)
                        {
                            objFilter.UIString = XMLCriteriaDefinitionHelper.GetUIString(hbAttri["strid"]);
                        }
                        else
                        {
                            objFilter.UIString = objFilter.id;
                        }
                        // The filter keeps the same attribute dictionary instance that was built
                        // from the element, not a copy.
                        objFilter.m_attribute = hbAttri;

                        dictFilter.Add(objFilter.id, objFilter);
                        // The root is added before its children are parsed. A root whose children
                        // all fail still appears, with a null child dictionary.
                        ParseAdvSearchSingleItem(node, ref objFilter, ref dictSQLFilter);
                    }
                }
            }
            return dictFilter;
        }

        /*
        * This function parses XML nodes of Advanced search criteria by travelsing
        * all child nodes of xRootNode which be given.
        * Parameters:
        *     Name			 In/Out  Description
        *     ---------------------------------------------------------------
        *     xRootNode      in  The root node which is gonna be parsed.
        *     dictSQLFilter  out Criteria collection is keyed by id and its along with CriteriaSQLInfo.
        */
        private static void ParseAdvSearchSingleItem(XmlNode xRoot, ref FilterInfo objParentFilter, ref Dictionary<string, CriteriaSQLInfo> dictSQLFilter)
        {
            FilterInfo objChildFilter = null;
            bool bEnable = true;

            Dictionary<string, string> hbAttri = null;

            foreach (XmlNode xItem in xRoot)
            {
                if ((xItem.NodeType == XmlNodeType.Element) && (xItem.Attributes.Count > 0))
                {
                    try
                    {
                        // The flag and attribute dictionary are reset for each child, so one
                        // disabled child does not carry over to the next.
                        bEnable = true;
                        hbAttri = new Dictionary<string, string>();

                        // parse each attribute of root node, and store to hashtable then can get it by key.
                        for (int i = 0; i < xItem.Attributes.Count; i++)
                        {
                            if (xItem.Attributes[i].Name.ToLower().Equals("enable") && xItem.Attributes[i].Value.Equals("0"))
                            {
                                bEnable = false;
                                break;
                            }
                            hbAttri.Add(xItem.Attributes[i].Name, xItem.Attributes[i].Value);
                        }

                        if (bEnable && hbAttri.ContainsKey("id"))
                        {
                            objChildFilter = new FilterInfo();
                            objChildFilter.id = hbAttri["id"];
                            if (hbAttri.ContainsKey("strid") && hbAttri["strid"].Length > 0)
                            {
                                objChildFilter.UIString = XMLCriteriaDefinitionHelper.GetUIString(hbAttri["strid"]);
                            }
                            else
                            {
                                objChildFilter.UIString = objChildFilter.id;
                            }
                            objChildFilter.m_attribute = hbAttri;

                            if (null == objParentFilter.m_child)
                            {
                                objParentFilter.m_child = new Dictionary<string, FilterInfo>();
                            }
                            // A child id repeated under the same parent throws here and is caught.
                            // That happens before the SQL registration, so the repeat gets no
                            // criterion.
                            objParentFilter.m_child.Add(objChildFilter.id, objChildFilter);

                            // HasChildNodes is also true for text or comment content. In that case
                            // the parser finds no parameter elements and m_param is set to null.
                            if (xItem.HasChildNodes)
                            {
                                JObject jobjParam = ParseAdvSearchParameterAndValueList(xItem, ref objChildFilter);
                                objChildFilter.m_param = jobjParam;
                            }

                            /* remove the limitation in criteria definition.
                             * Because of xPath query result is a bad regular format XML file, so copy valid ones to
                             * here instead of passing xPath query result directly.
                             */
                            if (hbAttri.ContainsKey("source"))
                            {
                                // SQL ids must be unique across the whole AdvSearchResource, not
                                // just within one parent. A later duplicate is logged and ignored,
                                // so the first definition wins.
                                if (dictSQLFilter.ContainsKey(hbAttri["id"]))
                                {
                                    m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Incorrect Advanced search configuration.  There are more than one AdvSearch id in Advanced Search.", MethodInfo.GetCurrentMethod().Name);
                                }
                                else
                                {
                                    CriteriaSQLInfo objSQlfilter = null;
                                    objSQlfilter = XMLCriteriaDefinitionHelper.ConvertLeafObjectToSQLObject(hbAttri);
                                    if (null != objSQlfilter)
                                    {
                                        dictSQLFilter.Add(hbAttri["id"], objSQlfilter);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodInfo.GetCurrentMethod().Name, exc.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Builds {"param":[...]} from the enabled child elements that have id, type and size. Each
        /// entry holds id, an optional placeholder, size, type, an optional maxlen and an optional
        /// autocomplete. Checkbox and dropdown entries also get a "value" list. Null is returned
        /// when no child qualifies.
        /// </summary>
        private static JObject ParseAdvSearchParameterAndValueList(XmlNode xRootNode, ref FilterInfo objParentFilter)
        {
            JObject jobjResult = null;

            foreach (XmlNode xItem in xRootNode.ChildNodes)
            {
                if ((xItem.NodeType == XmlNodeType.Element) && (xItem.Attributes.Count > 0))
                {
                    try
                    {
                        bool bEnable = true;
                        Dictionary<string, string> hbAttri = new Dictionary<string, string>();

                        // parse each attribute of param
                        for (int i = 0; i < xItem.Attributes.Count; i++)
                        {
                            if (xItem.Attributes[i].Name.ToLower().Equals("enable") && xItem.Attributes[i].Value.Equals("0"))
                            {
                                bEnable = false;
                                break;
                            }
                            hbAttri.Add(xItem.Attributes[i].Name, xItem.Attributes[i].Value);
                        }

                        // [DcsCommand.cpp] Such string will be encoded, so there's not need to encode it anymore.
                        if (bEnable)
                        {
                            // Do not check "placeholder" attribute because it's optional.
                            if (hbAttri.ContainsKey("id") && hbAttri.ContainsKey("type") && hbAttri.ContainsKey("size"))
                            {
                                if (null == jobjResult)
                                {
                                    jobjResult = new JObject();
                                    jobjResult.Add("param", new JArray());
                                }

                                // The entry is appended before it is filled. The later Add calls
                                // still show up because the array holds this same object.
                                JObject objStruct = new JObject();
                                ((JArray)jobjResult["param"]).Add(objStruct);

                                objStruct.Add("id", hbAttri["id"]);
                                // It's optoinal
                                if (hbAttri.ContainsKey("strid"))
                                {
                                    // The placeholder here is resolved from strid, not from a
                                    // placeholderid attribute as in quick search, and an empty
                                    // strid adds no placeholder.
                                    if (!String.IsNullOrEmpty(hbAttri["strid"].ToString()))
                                    {
                                        objStruct.Add("placeholder", XMLCriteriaDefinitionHelper.GetUIString(hbAttri["strid"]));
                                    }
                                }
                                objStruct.Add("size", hbAttri["size"]);
                                objStruct.Add("type", hbAttri["type"]);

                                // It's optoinal for text type.
                                if (hbAttri.ContainsKey("maxlen"))
                                {
                                    objStruct.Add("maxlen", hbAttri["maxlen"]);
                                }

                                // It's optoinal for checkbox/dropdown type.
                                if (hbAttri.ContainsKey("autocomplete"))
                                {
                                    objStruct.Add("autocomplete", hbAttri["autocomplete"]);
                                }

                                // Parse possible value of param if param type is checkbox or dropdown.
                                JArray jarrayValue = new JArray();
                                // The type match is exact and case-sensitive, so "Dropdown" gets
                                // no value list. Other types never have a "value" property.
                                if (hbAttri["type"].Equals("checkbox") || hbAttri["type"].Equals("dropdown"))
                                {
                                    foreach (XmlNode node in xItem.ChildNodes)
                                    {
                                        if ((node.NodeType == XmlNodeType.Element) && (node.Attributes.Count > 0))
                                        {
                                            // Reusing the flag is harmless, because the parameter
                                            // itself has already been accepted by the time option
                                            // elements are checked.
                                            bEnable = true;
                                            Dictionary<string, string> hbValueAttri = new Dictionary<string, string>();
                                            // parse each attribute of param value
                                            for (int i = 0; i < node.Attributes.Count; i++)
                                            {
                                                if (node.Attributes[i].Name.ToLower().Equals("enable") && node.Attributes[i].Value.Equals("0"))
                                                {
                                                    bEnable = false;
                                                    break;
                                                }
                                                hbValueAttri.Add(node.Attributes[i].Name, node.Attributes[i].Value);
                                            }

                                            // [DcsCommand.cpp] Such string will be encoded, so there's not need to encode it anymore.
                                            if (bEnable)
                                            {
                                                // Each option becomes {"id","name"}, and both are
                                                // optional. For example, a dropdown parameter with
                                                // id "os", size "20" and one option with id "1" and
                                                // no strid gives
                                                // {"id":"os","size":"20","type":"dropdown","value":[{"id":"1"}]}.
                                                // An option with neither attribute adds an empty
                                                // object.
                                                JObject objValueIDAndName = new JObject();
                                                // Id must be defined.
                                                if (hbValueAttri.ContainsKey("id"))
                                                {
                                                    objValueIDAndName.Add("id", hbValueAttri["id"]);
                                                }

                                                /* reference from [DcsDefault.h]
                                                 * #define AUTOCOMPLETE_OTHERS
                                                 */
                                                // It's optoinal.
                                                if (hbValueAttri.ContainsKey("strid") && !String.IsNullOrEmpty(hbValueAttri["strid"]))
                                                {
                                                    objValueIDAndName.Add("name", XMLCriteriaDefinitionHelper.GetUIString(hbValueAttri["strid"]));
                                                }
                                                jarrayValue.Add(objValueIDAndName);
                                            }
                                        }
                                    }
                                    objStruct.Add("value", jarrayValue);
                                }
                            }
                        }
                    }
                    catch (SystemException exc)
                    {
                        m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodInfo.GetCurrentMethod().Name, exc.Message);
                    }
                }
            }
            // The final parameter object is logged in full, or the word "null" when no parameter
            // qualified.
            m_log.DebugFormat("__CmdHandler_Inventory__: {0}: Param = {1}", MethodInfo.GetCurrentMethod().Name, jobjResult == null ? "null" : jobjResult.ToString());
            return jobjResult;
        }
    }
}
