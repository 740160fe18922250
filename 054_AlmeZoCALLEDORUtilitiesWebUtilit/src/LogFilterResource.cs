/*
 * Serves the filter panel of a log search web API. It builds JSON responses for data views, a
 * product tree, product types, time ranges and per-view advanced filters, and an AllFilters object
 * for a saved filter. Data views, time ranges and advanced filters come from UI metadata through
 * m_uiMeta and m_translator, while the product tree comes from an ACL query and is cached in the
 * ASP.NET session. BuildProductTree runs in two passes: the first caches the full tree and
 * collects accessible GUIDs, then QuerySelectedNodesByGUIDs expands those GUIDs with their
 * ancestors, and the second pass rebuilds a tree limited to them. Several public queries force
 * that rebuild before reading the cache, and each method that serializes a response turns failures
 * into a LogSearchError code in its Meta instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Web;
using System.Reflection;
using log4net;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.Common;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Acl;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility.DataModels;


namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility
{
    /// <summary>
    /// Uses members it does not declare, such as m_uiMeta, m_translator, m_stringTable and
    /// m_connStrReader, which come from LogSearchCommon. An instance is tied to one UI module and
    /// one user GUID, and anything that touches the product tree needs HttpContext.Current with
    /// session state.
    /// </summary>
    public class LogFilterResource : LogSearchCommon
    {
        /// <summary>
        /// UI module name passed to GetSystemViewTreeSourceByName to pick which data view tree is
        /// read.
        /// </summary>
        private string m_uiModule;

        /// <summary>
        /// Connection string used for the super-user query, the ACL provider and value set lookups.
        /// </summary>
        private string m_strConn;
        /// <summary>
        /// Session key under which the ProductTreeNodeDictionary is cached. No-ACL instances use a
        /// separate key, so they don't overwrite the user's cached tree.
        /// </summary>
        private string m_SESSION_PRODUCTTREE_NODES;
        /// <summary>
        /// Session key for the product type code to display name map. It is cleared in no-ACL mode,
        /// and then BuildProductTree_Impl skips storing the map.
        /// </summary>
        private string m_SESSION_PRODUCTTYPE_INFORMATION;
        /// <summary>
        /// Session key for the map from product type to its managed-server list, read by
        /// ComposeProductTypeSelectedNode. It is also cleared in no-ACL mode.
        /// </summary>
        private string m_SESSION_PRODUCTTYPE_NODE_INFORMATION;

        /// <summary>
        /// GUID whose READ permissions decide which product tree nodes are loaded and which are
        /// accessible.
        /// </summary>
        private string m_strUserGUID;
        /// <summary>
        /// Set while parsing data views to the ID of the last view marked selected, and reset at
        /// the start of each ComposeDataViewList call. QueryAllLogSearchFilters returns it as
        /// DefaultDataviewID.
        /// </summary>
        private string m_strDefaultDataview;

        /// <summary>
        /// When true, domain nodes are left out of their parent's Child list during tree builds.
        /// They stay in the GUID dictionary and their subtrees are still built. The flag is read
        /// only while building, so it must be set before the tree is built.
        /// </summary>
        public bool isMaskDomain = false;
        /// <summary>
        /// When true, nodes whose product type is 31000 or more are hidden in the same way as
        /// masked domains.
        /// </summary>
        public bool isMaskWSINodes = false;

        /// <summary>
        /// With bInitWithoutACL the tree is built for the first super-user account rather than for
        /// strUserGUID. It is cached under its own session key, and product type data is not
        /// cached.
        /// </summary>
        public LogFilterResource(string struiModule, string strUserGUID, bool bInitWithoutACL)
        {
            // Runs the base initializer first, before any inherited member such as m_connStrReader
            // below is used.
            Initializer();
            m_uiModule = struiModule;
            m_strConn = m_connStrReader.GetConnectionString();
            m_SESSION_PRODUCTTREE_NODES = SessionDataName.ProductTreeNodes;
            m_SESSION_PRODUCTTYPE_INFORMATION = SessionDataName.ProductTypeInfo;
            m_SESSION_PRODUCTTYPE_NODE_INFORMATION = SessionDataName.ProductTypeNodeListInfo;
            m_strUserGUID = strUserGUID;

            if (bInitWithoutACL)
            {
                // Replaces the caller's GUID, so strUserGUID has no effect in no-ACL mode. An
                // empty result from GetSuperUserGUID is kept as is.
                m_strUserGUID = GetSuperUserGUID();
                m_SESSION_PRODUCTTREE_NODES = SessionDataName.ProductTreeNodesNoACL;
                m_SESSION_PRODUCTTYPE_INFORMATION = "";
                m_SESSION_PRODUCTTYPE_NODE_INFORMATION = "";

                m_log.DebugFormat("__WebAPILogSearchUtility__[{0}]: Initial with NoACL",MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Returns the Guid of the first tb_Account row with Category 1 and Type 1, or an empty
        /// string when no row matches. With TOP 1 and no ORDER BY, SQL Server decides which row
        /// comes first when several match. Errors are logged and rethrown, so a database failure
        /// surfaces in the constructor.
        /// </summary>
        private string GetSuperUserGUID()
        {
            string strGUID = string.Empty;
            try
            {
                string str = "SELECT TOP 1 Guid FROM tb_Account WITH(NOLOCK) WHERE Category = 1 AND Type = 1";

                using (SqlConnection conn = new SqlConnection(m_strConn))
                {
                    using (SqlCommand cmd = new SqlCommand(str, conn))
                    {
                        using (DataTable dtnodes = new DataTable())
                        {
                            using (SqlDataAdapter adpt = new SqlDataAdapter(cmd))
                            {
                                // Fill opens and closes the connection itself, so no explicit Open
                                // is needed.
                                adpt.Fill(dtnodes);
                            }
                            if (dtnodes != null && dtnodes.Rows.Count > 0)
                            {
                                strGUID = dtnodes.Rows[0]["Guid"].ToString();
                            }
                        }
                    }
                }
            }
            catch (SqlException sql)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: SQL Exception : {1}", MethodBase.GetCurrentMethod().Name, sql.ToString());
                throw;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                throw;
            }
            return strGUID;
        }

        /// <summary>
        /// Returns the module's data view tree as JSON with no view requested, so views flagged
        /// Default="1" come back selected. An empty tree is reported as UIMetaFileError, SQL
        /// failures as SQLDBError and anything else as InternalError.
        /// </summary>
        public string QueryDataViewList()
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            string strJSON = string.Empty;
            LogSearchError eError = LogSearchError.Success;

            DataViewResponse tnResponse = new DataViewResponse();
            tnResponse.Data = new List<DataViewNode>();

            bool IsCALLEDOR60DataView = true;

            try
            {
                // The ref flag is required by ComposeDataViewList but not used here. An empty
                // selected ID never reaches the branch that sets it to false.
                tnResponse.Data = ComposeDataViewList("", ref IsCALLEDOR60DataView);
                if(tnResponse.Data.Count == 0) 
                {
                    eError = LogSearchError.UIMetaFileError;
                }
            }
            catch (SqlException sql)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: SQL Exception : {1}", MethodBase.GetCurrentMethod().Name, sql.ToString());
                eError = LogSearchError.SQLDBError;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                eError = LogSearchError.InternalError;
            }

            // Meta is built after the try so the JSON always carries a result code, even when Data
            // is still the empty list created above.
            tnResponse.Meta = ReturnCodeUtility.CreateMeta(eError, m_stringTable, string.Empty);

            strJSON = Newtonsoft.Json.JsonConvert.SerializeObject(tnResponse);
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}] ResponseJSON={1}", MethodBase.GetCurrentMethod().Name, strJSON);
            return strJSON;
        }

        /// <summary>
        /// Rebuilds the product tree from the ACL, since ComposeProductTreeRootNodeList refreshes
        /// the session cache. It returns the root with its direct children as JSON.
        /// </summary>
        public string QueryProductTreeRoot()
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            string strJSON = string.Empty;
            LogSearchError eError = LogSearchError.Success;

            ProductTreeRootLayerResponse tnResponse = new ProductTreeRootLayerResponse();

            try
            {
                tnResponse.Data = ComposeProductTreeRootNodeList();

                // A tree that could not be built leaves TreeRoot empty, which is reported as
                // InternalError.
                if (tnResponse.Data.TreeRoot.Count == 0)
                {
                    eError = LogSearchError.InternalError;
                }
            }
            catch (SqlException sql)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: SQL Exception : {1}", MethodBase.GetCurrentMethod().Name, sql.ToString());
                eError = LogSearchError.SQLDBError;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                eError = LogSearchError.InternalError;
            }

            tnResponse.Meta = ReturnCodeUtility.CreateMeta(eError, m_stringTable, string.Empty);

            strJSON = Newtonsoft.Json.JsonConvert.SerializeObject(tnResponse);
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}] ResponseJSON={1}", MethodBase.GetCurrentMethod().Name, strJSON);
            return strJSON;
        }

        /// <summary>
        /// Returns one layer of the product tree as JSON. A null or empty strNodeGUID gives the
        /// root itself; otherwise it gives the visible children of that node, filtered by
        /// productTypeList.
        /// </summary>
        public string QueryChildNodes(string strNodeGUID, List<int> productTypeList)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            string strJSON = string.Empty;
            LogSearchError eError = LogSearchError.Success;

            ProductTreeChildLayerResponse tnResponse = new ProductTreeChildLayerResponse();
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: ParentNodeGUID={1}", MethodBase.GetCurrentMethod().Name, strNodeGUID);

            try
            {
                ProductTreeNoteData tnChildData = new ProductTreeNoteData();

                // Passing true rebuilds the tree from the ACL on every call and replaces the
                // session entries, so the layer reflects current permissions.
                ProductTreeNodeDictionary nodeDic = getProductTreeDictionary(true);
                if (nodeDic == null)
                {
                    m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Fail to get product tree dictionary! ", MethodBase.GetCurrentMethod().Name);
                    eError = LogSearchError.InternalError;
                }
                else
                {
                    tnChildData.Child = new List<ProductTreeNodeResponse>();
                    // An empty GUID asks for the top layer. The root is returned alone, with its
                    // HasChild flag so the client can expand it later.
                    if (string.IsNullOrEmpty(strNodeGUID))
                    {
                        ProductTreeNodeResponse tnNodeResponse = new ProductTreeNodeResponse();

                        ProductTreeNode aNode = nodeDic.rootNode;
                        tnNodeResponse.ID = aNode.ID;
                        tnNodeResponse.Name = aNode.Name;
                        tnNodeResponse.HasChild = string.Format("{0}", aNode.HasChild);
                        tnNodeResponse.NodeType = aNode.NodeType;
                        // NodeType 1 nodes get no icon, the same rule
                        // ComposeProductTreeRootNodeList applies.
                        if (tnNodeResponse.NodeType != 1)
                        {
                            tnNodeResponse.Icon = s_strIconRootPath + aNode.IconPath;
                        }
                        // Only "no access" (-1) is passed through. Any other IsSelected value,
                        // including 1 or 2 left by QuerySelectedNodesByGUIDs, is sent as "0".
                        if (aNode.IsSelected == -1)
                        {
                            tnNodeResponse.IsSelected = "-1";
                        }
                        else
                        {
                            tnNodeResponse.IsSelected = "0";
                        }
                        tnChildData.Child.Add(tnNodeResponse);
                    }
                    else
                    {
                        // An unknown GUID leaves Child empty with no error code, so the client
                        // gets an empty layer marked Success.
                        ProductTreeNode parentNode = QueryNodeByGUID(strNodeGUID);
                        if (parentNode != null)
                        {
                            foreach (ProductTreeNode aNode in parentNode.Child)
                            {
                                // A child passes when no types are requested, its type is 0, it is
                                // a NodeType 1 node, or its type is listed. For example, with list
                                // [5], children of types 0, 5 and 7 that are not NodeType 1 give
                                // the first two. A null list throws once there is a child to test,
                                // and the response then carries InternalError.
                                if (productTypeList.Count == 0 || aNode.ProductType == 0
                                    || aNode.NodeType == 1
                                    || productTypeList.Contains(aNode.ProductType))
                                {
                                    ProductTreeNodeResponse tnNodeResponse = aNode.ConvertToResponseNode(s_strIconRootPath);
                                    tnChildData.Child.Add(tnNodeResponse);
                                }

                            }
                        }
                    }
                    tnResponse.Data = tnChildData;
                }
            }
            catch (SqlException sql)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: SQL Exception : {1}", MethodBase.GetCurrentMethod().Name, sql.ToString());
                eError = LogSearchError.SQLDBError;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                eError = LogSearchError.InternalError;
            }

            tnResponse.Meta = ReturnCodeUtility.CreateMeta(eError, m_stringTable, string.Empty);

            strJSON = Newtonsoft.Json.JsonConvert.SerializeObject(tnResponse);
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}] ResponseJSON={1}", MethodBase.GetCurrentMethod().Name, strJSON);
            return strJSON;
        }

        /// <summary>
        /// Returns the visible children of strNodeGUID as JSON after a forced tree rebuild. Unlike
        /// QueryChildNodes there is no product type filter. An empty result, whether from a leaf or
        /// an unknown GUID, is reported as InternalError.
        /// </summary>
        public string QueryProductTreeNode(string strNodeGUID)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            string strJSON = string.Empty;
            LogSearchError eError = LogSearchError.Success;

            ProductTreeChildLayerResponse tnResponse = new ProductTreeChildLayerResponse();
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: ParentNodeGUID={1}", MethodBase.GetCurrentMethod().Name, strNodeGUID);

            try
            {
                tnResponse.Data = new ProductTreeNoteData();
                tnResponse.Data.Child = ComposeProductTreeChildNodeList(strNodeGUID);

                if (tnResponse.Data.Child.Count == 0)
                {
                    eError = LogSearchError.InternalError;
                }
            }
            catch (SqlException sql)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: SQL Exception : {1}", MethodBase.GetCurrentMethod().Name, sql.ToString());
                eError = LogSearchError.SQLDBError;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                eError = LogSearchError.InternalError;
            }

            tnResponse.Meta = ReturnCodeUtility.CreateMeta(eError, m_stringTable, string.Empty);

            strJSON = Newtonsoft.Json.JsonConvert.SerializeObject(tnResponse);
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}] ResponseJSON={1}", MethodBase.GetCurrentMethod().Name, strJSON);
            return strJSON;
        }

        /// <summary>
        /// Returns every product type visible to the user as JSON, with the requested type marked
        /// selected and its managed servers listed.
        /// </summary>
        public string QueryProductType(string strProductType)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            string strJSON = string.Empty;
            LogSearchError eError = LogSearchError.Success;

            ProductTypeResponse tnResponse = new ProductTypeResponse();
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: ProductType={1}", MethodBase.GetCurrentMethod().Name, strProductType);

            try
            {
                tnResponse.Data = new ProductTypeResponseArray();
                // ComposeProductTypeList creates fresh entries each time, so the selection applied
                // next starts from all-unselected.
                tnResponse.Data.ProductType = ComposeProductTypeList();
                // A null strProductType converts to 0, and a non-numeric one throws
                // FormatException, reported as InternalError. Type 0 selects the first type in
                // name order and marks all of its servers, because the selected-node list passed
                // here is empty.
                tnResponse.Data.ProductType = ComposeProductTypeSelectedNode(tnResponse.Data.ProductType, Convert.ToInt32(strProductType), new List<string>());

                if(tnResponse.Data == null)
                {
                    eError = LogSearchError.InternalError;
                }
            }
            catch (SqlException sql)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: SQL Exception : {1}", MethodBase.GetCurrentMethod().Name, sql.ToString());
                eError = LogSearchError.SQLDBError;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                eError = LogSearchError.InternalError;
            }

            tnResponse.Meta = ReturnCodeUtility.CreateMeta(eError, m_stringTable, string.Empty);

            strJSON = Newtonsoft.Json.JsonConvert.SerializeObject(tnResponse);
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}] ResponseJSON={1}", MethodBase.GetCurrentMethod().Name, strJSON);
            return strJSON;
        }

        /// <summary>
        /// Returns the time range choices from the UI_TIME_RANGE value set, with the first one as
        /// the default and today's date as both begin and end. An empty set gives UIMetaFileError.
        /// </summary>
        public string QueryTimeRange()
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            LogSearchError eError = LogSearchError.Success;
            string strJSON = string.Empty;

            TimeRangeResponse tnResponse = new TimeRangeResponse();

            try
            {
                // Empty arguments ask for the default range rather than a saved one.
                tnResponse.Data = ComposeTimeRangeData("", "", "");
                if (tnResponse.Data.TimeRanges.Count == 0)
                {
                    eError = LogSearchError.UIMetaFileError;
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                eError = LogSearchError.InternalError;
            }

            tnResponse.Meta = ReturnCodeUtility.CreateMeta(eError, m_stringTable, string.Empty);

            strJSON = Newtonsoft.Json.JsonConvert.SerializeObject(tnResponse);
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}] ResponseJSON={1}", MethodBase.GetCurrentMethod().Name, strJSON);
            return strJSON;
        }

        /// <summary>
        /// Returns the whole initial filter panel as one JSON response. It holds data views with
        /// their default, the product tree root, default product selections, product types with the
        /// first one selected, the page size and the time ranges.
        /// </summary>
        public string QueryAllLogSearchFilters(int RowsPerPage)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            string strJSON = string.Empty;
            LogSearchError eError = LogSearchError.Success;

            AllFiltersResponse tnResponse = new AllFiltersResponse();

            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: RowsPerPage={1}", MethodBase.GetCurrentMethod().Name, RowsPerPage);

            tnResponse.Data = new AllFilterData();
            bool IsCALLEDOR60DataView = true;
            try
            {
                // An empty view ID means views flagged Default="1" are selected and
                // m_strDefaultDataview is set from them.
                tnResponse.Data.DataViews = ComposeDataViewList("", ref IsCALLEDOR60DataView);

                tnResponse.Data.Product = new AllFilterData_Product();
                tnResponse.Data.Product.SelectedType = "0";
                // This call rebuilds the tree, and GetDefaultSelectedItems below rebuilds it
                // again, so the ACL is queried twice per request.
                tnResponse.Data.Product.ProductTree = ComposeProductTreeRootNodeList();
                m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: ProductRootNodeCount={1}", MethodBase.GetCurrentMethod().Name, tnResponse.Data.Product.ProductTree.TreeRoot.Count);
                tnResponse.Data.Product.ProductTree.SelectedItems = GetDefaultSelectedItems();
                m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: SelectedItemsCount={1}", MethodBase.GetCurrentMethod().Name, tnResponse.Data.Product.ProductTree.SelectedItems.Count);

                tnResponse.Data.Product.ProductType = ComposeProductTypeList();
                m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: ProductTypeCount={1}", MethodBase.GetCurrentMethod().Name, tnResponse.Data.Product.ProductType.Count);
                // Type 0 selects the first type in name order together with all of its servers.
                tnResponse.Data.Product.ProductType = ComposeProductTypeSelectedNode(tnResponse.Data.Product.ProductType, 0, new List<string>());

                // Zero means unset and becomes 10. Negative values pass through unchanged.
                if (RowsPerPage == 0) RowsPerPage = 10;
                tnResponse.Data.RecordsPerPage = string.Format("{0}", RowsPerPage);
                m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: RecordsPerPage={1}", MethodBase.GetCurrentMethod().Name, tnResponse.Data.RecordsPerPage);

                tnResponse.Data.TimeRange = ComposeTimeRangeData("", "", "");
                // Must be read after ComposeDataViewList has run, since that call sets it. It
                // stays empty when no view has Default="1".
                tnResponse.Data.DefaultDataviewID = m_strDefaultDataview;
            }
            catch (SqlException sql)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: SQL Exception : {1}", MethodBase.GetCurrentMethod().Name, sql.ToString());
                eError = LogSearchError.SQLDBError;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                eError = LogSearchError.InternalError;
            }

            tnResponse.Meta = ReturnCodeUtility.CreateMeta(eError, m_stringTable, string.Empty);

            strJSON = Newtonsoft.Json.JsonConvert.SerializeObject(tnResponse);
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}] ResponseJSON={1}", MethodBase.GetCurrentMethod().Name, strJSON);

            return strJSON;
        }

        /// <summary>
        /// Builds the default product selection. Starting from the root, the topmost accessible
        /// node on each path is taken as selected and its subtree is not visited, while
        /// inaccessible nodes are descended. Example: an inaccessible root with accessible child A,
        /// and inaccessible child B whose child C is accessible, yields A and C.
        /// </summary>
        private Dictionary<string, SelectedProductNode> GetDefaultSelectedItems()
        {
            Dictionary<string, SelectedProductNode> selectedItems = new Dictionary<string, SelectedProductNode>();

            ProductTreeNodeDictionary nodeDic = getProductTreeDictionary(true);
            if (nodeDic == null)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Fail to get product tree dictionary! ", MethodBase.GetCurrentMethod().Name);
                return selectedItems;
            }

            ProductTreeNode rootNode = nodeDic.rootNode;
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]--begin.(rootNodeGUID:{1}", MethodBase.GetCurrentMethod().Name, rootNode);


            // Looks the root up again by ID, so the walk starts from the node held in the freshly
            // cached dictionary.
            ProductTreeNode psrentNode = QueryNodeByGUID(rootNode.ID);
            ComposeProductTreeChildToSelectedItems(psrentNode, ref selectedItems);

            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]--End.(selectedItems.Count={1}", MethodBase.GetCurrentMethod().Name, selectedItems.Count);
            return selectedItems;
        }

        /// <summary>
        /// Recursive helper for GetDefaultSelectedItems. Each entry maps a node GUID to its parent
        /// GUID, IsSelected "1" and HasChild. Recursion follows only Child lists, so nodes hidden
        /// by the mask flags are never reached.
        /// </summary>
        private void ComposeProductTreeChildToSelectedItems(ProductTreeNode targetNode, ref Dictionary<string, SelectedProductNode> selectedItems)
        {
            // The dictionary is fetched only to confirm the cache exists; its value is not used
            // further.
            ProductTreeNodeDictionary nodeDic = getProductTreeDictionary(false);
            if (nodeDic == null)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Fail to get product tree dictionary! ", MethodBase.GetCurrentMethod().Name);
                return;
            }

            if (targetNode != null)
            {
                m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]--begin.(targetNodeGUID:{1}", MethodBase.GetCurrentMethod().Name, targetNode.ID);

                // Any value other than -1 counts as accessible, including 1 or 2 written earlier
                // by QuerySelectedNodesByGUIDs.
                if (targetNode.IsSelected != -1)
                {
                    //This is selected node.
                    SelectedProductNode aNode = new SelectedProductNode();
                    aNode.ParentID = targetNode.ParentGuid;
                    aNode.IsSelected = string.Format("{0}", 1);
                    aNode.HasChild = string.Format("{0}", targetNode.HasChild);

                    selectedItems.Add(targetNode.ID, aNode);
                }
                else
                {
                    //This is not selected node. Continue to add child node if exists.
                    if (targetNode.HasChild == 1)
                    {
                        foreach (ProductTreeNode aNode in targetNode.Child)
                        {
                            // Each child is re-read from the dictionary by its GUID before
                            // recursing.
                            ProductTreeNode childNode = QueryNodeByGUID(aNode.ID);
                            ComposeProductTreeChildToSelectedItems(childNode, ref selectedItems);
                        }
                    }
                }
            }
            else
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: targetNode is null! ", MethodBase.GetCurrentMethod().Name);
            }

            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]--end.(targetNodeGUID:{1}", MethodBase.GetCurrentMethod().Name, targetNode.ID);
        }

        /// <summary>
        /// Same walk as ComposeProductTreeChildToSelectedItems, but it collects the node objects
        /// themselves. It overwrites IsSelected with 1 on each node it adds, and these are the
        /// cached session nodes, so later reads see the change.
        /// </summary>
        private void ComposeProductTreeChildToSelectedTreeNodes(ProductTreeNode targetNode, ref List<ProductTreeNode> treeNodes)
        {
            ProductTreeNodeDictionary nodeDic = getProductTreeDictionary(false);
            if (nodeDic == null)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Fail to get product tree dictionary! ", MethodBase.GetCurrentMethod().Name);
                return;
            }

            if (targetNode != null)
            {
                m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]--begin.(targetNodeGUID:{1}", MethodBase.GetCurrentMethod().Name, targetNode.ID);

                if (targetNode.IsSelected != -1)
                {
                    //This is selected node.
                    targetNode.IsSelected = 1;
                    treeNodes.Add(targetNode);
                }
                else if (targetNode.HasChild == 1)
                {

                    //This is not selected node. Continue to add child node if exists.
                    foreach (ProductTreeNode aNode in targetNode.Child)
                    {
                        ProductTreeNode childNode = QueryNodeByGUID(aNode.ID);
                        ComposeProductTreeChildToSelectedTreeNodes(childNode, ref treeNodes);
                    }
                }
            }
            else
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: targetNode is null! ", MethodBase.GetCurrentMethod().Name);
            }

            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]--end.(targetNodeGUID:{1}", MethodBase.GetCurrentMethod().Name, targetNode.ID);
        }

        /// <summary>
        /// Rebuilds the filter panel for a saved filter: views with viewID selected, product tree
        /// and selections, product types, time range and the user's page size. Unlike the JSON
        /// methods it logs and rethrows errors. productType returns the type of the last GUID in
        /// lstProductID when productScopeType is 1, and 0 otherwise.
        /// </summary>
        public AllFilters QueryAllLogSearchFiltersForSavedFilter(CALLEDOR_MembershipUser user, string viewID, TimeRangeValue timeRange,
            int productScopeType, List<string> lstProductID, out int productType)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter [{0}]: userGUID:{1}, viewID:{2}, timeRange:{3}, productScopeType:{4}",
                MethodBase.GetCurrentMethod().Name, user.UserGuid, viewID, timeRange.ID, productScopeType);


            bool IsCALLEDOR60DataView = true;
            AllFilters retFilter = new AllFilters();
            try
            {
                retFilter.DataViews = ComposeDataViewList(viewID, ref IsCALLEDOR60DataView);
                // A viewID not found in the module's tree was appended under the synthetic
                // category, and for such views the advanced filter is hidden.
                if (!IsCALLEDOR60DataView)
                {
                    retFilter.HideAdvancedFilter = "1";
                }
                else
                {
                    retFilter.HideAdvancedFilter = "0";
                }
                retFilter.Product = new AllFilterData_Product();
                retFilter.Product.SelectedType = string.Format("{0}", productScopeType); ;
                // Refreshes the cached tree, so the lookups below use current ACL data.
                retFilter.Product.ProductTree = ComposeProductTreeRootNodeList();
                retFilter.Product.ProductType = ComposeProductTypeList();

                // Assigned inside the try so the out parameter is set on every path that returns;
                // both catch blocks rethrow.
                productType = 0;
                // Only scope type 1 derives the type, and only from the last GUID. For example,
                // GUIDs [X, Y] where Y is a node of product type 5 give productType 5, while an
                // unknown Y gives 0.
                if (lstProductID.Count > 0 && productScopeType == 1)
                {
                    ProductTreeNode aNode = QueryNodeByGUID(lstProductID[lstProductID.Count - 1]);
                    if (aNode != null)
                    {
                        productType = aNode.ProductType;
                    }
                    else
                    {
                        m_log.ErrorFormat("__WebAPILogSearchUtility__[{0}]: Can't query product node by GUID. lstProductID[lstProductID.Count - 1] = {1}",
                            MethodBase.GetCurrentMethod().Name, lstProductID[lstProductID.Count - 1]);

                        productType = 0;
                    }

                    m_log.DebugFormat("__WebAPILogSearchUtility__[{0}]: lstProductID[0] = {1}, productType={2}.",
                        MethodBase.GetCurrentMethod().Name, lstProductID[0], productType);
                }

                // Expands the saved GUIDs into nodes marked 1 (whole subtree) or 2 (partly),
                // computed bottom-up with ancestors included. Those states are passed on to the
                // client.
                List<ProductTreeNode> lstNodes = QuerySelectedNodesByGUIDs(lstProductID);
                if (lstNodes == null)
                {
                    m_log.ErrorFormat("__WebAPILogSearchUtility__[{0}]: Fail to query selected nodes by GUIDs.",
                        MethodBase.GetCurrentMethod().Name);
                }
                else
                {
                    m_log.DebugFormat("__WebAPILogSearchUtility__[{0}]: The size of selected node:{1}.",
                        MethodBase.GetCurrentMethod().Name, lstNodes.Count);
                    foreach (ProductTreeNode aNode in lstNodes)
                    {
                        //This is selected node.
                        SelectedProductNode bNode = new SelectedProductNode();
                        bNode.ParentID = aNode.ParentGuid;
                        bNode.IsSelected = string.Format("{0}", aNode.IsSelected);
                        bNode.HasChild = string.Format("{0}", aNode.HasChild);

                        // Dictionary.Add throws on a repeated node ID, and the catch below logs
                        // that and rethrows.
                        retFilter.Product.ProductTree.SelectedItems.Add(aNode.ID, bNode);
                    }
                }

                // The same GUID list serves as the selected managed-server list, so a server
                // counts as selected when its node GUID was saved.
                retFilter.Product.ProductType = ComposeProductTypeSelectedNode(retFilter.Product.ProductType, productType, lstProductID);
                retFilter.Product.SelectedType = string.Format("{0}", productScopeType);

                // The saved ID and dates replace the default time range. Dates that don't parse
                // fall back to today.
                retFilter.TimeRange = ComposeTimeRangeData(timeRange.ID, timeRange.Begin, timeRange.End);
                retFilter.RecordsPerPage = string.Format("{0}", user.RowsPerPage);
            }
            catch (SqlException sql)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: SQL Exception : {1}", MethodBase.GetCurrentMethod().Name, sql.ToString());
                throw;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                throw;
            }

            return retFilter;
        }
        /// <summary>
        /// Returns the advanced filter definitions for one data view as JSON. An empty list, for
        /// instance when every field is the time-range field or NO_USE, is reported as
        /// UIMetaFileError.
        /// </summary>
        public string QueryAdvancedFilters(string strDataviewID)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            string strJSON = string.Empty;
            LogSearchError eError = LogSearchError.Success;

            AdvancedFiltersResponse tnResponse = new AdvancedFiltersResponse();
            tnResponse.Data = new AdvancedFiltersData();

            try
            {
                tnResponse.Data.DataViewID = strDataviewID;
                tnResponse.Data.AdvancedFilters = ComposeAdvancedFilters(strDataviewID);

                if (tnResponse.Data.AdvancedFilters.Count == 0)
                {
                    eError = LogSearchError.UIMetaFileError;
                }
            }
            catch (SqlException sql)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: SQL Exception : {1}", MethodBase.GetCurrentMethod().Name, sql.ToString());
                eError = LogSearchError.SQLDBError;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                eError = LogSearchError.InternalError;
            }

            tnResponse.Meta = ReturnCodeUtility.CreateMeta(eError, m_stringTable, string.Empty);

            strJSON = Newtonsoft.Json.JsonConvert.SerializeObject(tnResponse);
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}] ResponseJSON={1}", MethodBase.GetCurrentMethod().Name, strJSON);
            return strJSON;
        }


        /// <summary>
        /// Expands node GUIDs into the list of nodes to show as selected: 1 when fully selected, 2
        /// when only partly, with every ancestor up to the root included. Returns null when the
        /// tree can't be loaded. Unknown GUIDs are skipped.
        /// </summary>
        public List<ProductTreeNode> QuerySelectedNodesByGUIDs(List<string> lsGUID)
        {
            ProductTreeNodeDictionary nodeDic = getProductTreeDictionary(false);
            if (nodeDic == null)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Fail to get product tree dictionary.", MethodBase.GetCurrentMethod().Name);
                return null;
            }

            List<ProductTreeNode> resNodes = new List<ProductTreeNode>();
            // For each node, how many of its children count as fully selected. An explicitly
            // selected node starts at its own child count, so it always ends up marked 1.
            Dictionary<string, int> dicNodeSelectedChildCount = new Dictionary<string, int>();
            // Work queue whose keys sort deeper nodes first, which makes the marking below run
            // bottom-up.
            SortedList<string, string> slsNodesRemain = new SortedList<string, string>();

            foreach (string guid in lsGUID)
            {
                if (nodeDic.dicNodes.ContainsKey(guid))
                {
                    ProductTreeNode aNode = nodeDic.dicNodes[guid];
                    // Inaccessible nodes are not queued. Instead their topmost accessible
                    // descendants go straight to the result with IsSelected 1, and those give no
                    // credit to any ancestor.
                    if (aNode.IsSelected != -1)
                    {
                        //"0000" to add selected 
                        string sortKey = string.Format("{0:0000}{1}", (10000 - aNode.nodeIndexPath.Split(new char[] { ',' }).Length),
                            aNode.nodeIndexPath);
                        // The key is 10000 minus the depth, as four digits, followed by the index
                        // path. For example, path 0,2 (depth 2) gives 99980,2 and path 0,2,1 gives
                        // 99970,2,1, so the deeper node sorts first. A GUID listed twice makes Add
                        // throw ArgumentException.
                        slsNodesRemain.Add(sortKey, guid);
                        dicNodeSelectedChildCount.Add(guid, aNode.Child.Count);
                    }
                    else
                    {
                        ProductTreeNode targetNode = QueryNodeByGUID(guid);
                        ComposeProductTreeChildToSelectedTreeNodes(targetNode, ref resNodes);
                    }
                }
            }

            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]  : selectedChildCount.Count = {1} ,slsNodesRemain.Count={2} "
                   , MethodBase.GetCurrentMethod().Name, dicNodeSelectedChildCount.Count, slsNodesRemain.Count);


            // Each pass takes the deepest remaining node, marks it, credits its parent and queues
            // the parent. A parent is one level shallower, so it is handled only after all of its
            // queued descendants.
            while (slsNodesRemain.Count > 0)
            {
                string aNodeGUID = slsNodesRemain.Values[0];
                ProductTreeNode aNode = nodeDic.dicNodes[aNodeGUID];
                int iSelectedChildCount = 0;
                dicNodeSelectedChildCount.TryGetValue(aNodeGUID, out iSelectedChildCount);
                //selected
                if (aNode.Child.Count > iSelectedChildCount || aNode.IsSelected == -1)
                {
                    // Partly selected when some child is not fully selected or the node itself is
                    // inaccessible. For example, a node with three children, two of them marked 1,
                    // gets 2.
                    aNode.IsSelected = 2;
                }
                else
                {
                    // Fully selected: every child counted as full, or the node was listed
                    // explicitly.
                    aNode.IsSelected = 1;
                }

                string parentGUID = aNode.ParentGuid;
                if (!string.IsNullOrEmpty(parentGUID))
                {
                    //increase the selected count of parent node
                    if (1 == aNode.IsSelected)
                    {
                        // Only fully selected children count toward the parent, so a single partly
                        // selected child keeps the parent at 2.
                        int iParentSelectedChildCount = 0;
                        dicNodeSelectedChildCount.TryGetValue(parentGUID, out iParentSelectedChildCount);
                        dicNodeSelectedChildCount[parentGUID] = iParentSelectedChildCount + 1;
                    }

                    // The parent must be in the dictionary, or the indexer throws
                    // KeyNotFoundException.
                    ProductTreeNode node = nodeDic.dicNodes[parentGUID];
                    string sortKey = string.Format("{0:0000}{1}", (10000 - node.nodeIndexPath.Split(new char[] { ',' }).Length), node.nodeIndexPath);
                    string sTmp;
                    // A parent reached from several children is queued only once.
                    if (!slsNodesRemain.TryGetValue(sortKey, out sTmp))
                        slsNodesRemain.Add(sortKey, parentGUID);
                }

                // These are the cached session nodes, so the new IsSelected values persist in the
                // session until the next rebuild.
                resNodes.Add(aNode);
                // Index 0 is still the node just handled, because any parent added above sorts
                // after it.
                slsNodesRemain.RemoveAt(0);
            }

            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: The count of selected node:{1}", MethodBase.GetCurrentMethod().Name, resNodes.Count);
            return resNodes;
        }

        /// <summary>
        /// Returns the cached node for a GUID, or null when the GUID is unknown or the tree can't
        /// be loaded. It builds the tree only when nothing is cached. A null GUID makes TryGetValue
        /// throw ArgumentNullException.
        /// </summary>
        public ProductTreeNode QueryNodeByGUID(string strNodeGUID)
        {
            ProductTreeNodeDictionary nodeDic = getProductTreeDictionary(false);
            if (nodeDic == null)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Fail to get product tree dictionary.", MethodBase.GetCurrentMethod().Name);
                return null;
            }

            ProductTreeNode aNode = null;
            nodeDic.dicNodes.TryGetValue(strNodeGUID, out aNode);

            return aNode;
        }

        /// <summary>
        /// Same lookup converted to the response shape with icon paths under s_strIconRootPath, or
        /// null for an unknown GUID.
        /// </summary>
        public ProductTreeNodeResponse QueryNodeResponseByGUID(string strNodeGUID)
        {
            ProductTreeNode aNode = QueryNodeByGUID(strNodeGUID);
            if (aNode!=null)
            {
                return aNode.ConvertToResponseNode(s_strIconRootPath);
            }
            return null;
        }


        /// <summary>
        /// Returns a node's display path as names joined by backslashes, without the root. For root
        /// R, child A and grandchild B, B gives A\B and A gives A. An unknown GUID or a missing
        /// tree gives an empty string.
        /// </summary>
        public string QueryNodePathByGUID(string strNodeGUID)
        {
            string strPath = string.Empty;
            
            ProductTreeNodeDictionary nodeDic = getProductTreeDictionary(false);
            if (nodeDic == null)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Fail to get product tree dictionary.", MethodBase.GetCurrentMethod().Name);
                return strPath;
            }

            ProductTreeNode aNode = null;
            nodeDic.dicNodes.TryGetValue(strNodeGUID, out aNode);
            

            if (aNode != null)
            {
                strPath = aNode.Name;
                string parentGUID = aNode.ParentGuid;
                // Stops at the root or at a node with no parent, so the root's name is never
                // prefixed.
                while (!string.IsNullOrEmpty(parentGUID) && parentGUID != nodeDic.rootNode.ID)
                {
                    // Hidden nodes remain in dicNodes, so masked ancestors still appear in the
                    // path.
                    ProductTreeNode parentNode = nodeDic.dicNodes[parentGUID];
                    strPath = string.Format("{0}\\{1}", parentNode.Name, strPath);
                    parentGUID = parentNode.ParentGuid;
                }
            }

            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: The node path is {1}. (GUID:{2})", MethodBase.GetCurrentMethod().Name, strPath, strNodeGUID);
            return strPath;
        }

        #region Private Function : Compose Response

        /// <summary>
        /// Reads the module's data view tree from UI metadata into DataViewNode objects. Category
        /// elements with children become unselectable branches, and View elements become leaves.
        /// With an empty selectedViewID, views flagged Default="1" are selected; otherwise the view
        /// with that ID is, and if none matches it is appended separately and IsDataView is set
        /// false.
        /// </summary>
        private List<DataViewNode> ComposeDataViewList(string selectedViewID, ref bool IsDataView)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: SelectedViewID= {1})", MethodBase.GetCurrentMethod().Name, selectedViewID);

            System.Xml.XPath.XPathNodeIterator nodes = null;
            nodes = m_uiMeta.GetSystemViewTreeSourceByName(m_uiModule);

            List<DataViewNode> tnRootDataview = new List<DataViewNode>();
            bool bSelectedViewIDExists = false;
            // Reset here so a value from an earlier call cannot carry into this one.
            m_strDefaultDataview = "";
            if(nodes != null)
            {
                DataViewNode tnChild = new DataViewNode();
                tnChild.Child = new List<DataViewNode>();

                while (nodes.MoveNext())
                {
                    // Steps into the current element. Each Category branch below ends with
                    // MoveToParent, so the sibling loop continues at the right level.
                    nodes.Current.MoveToFirstChild();

                    do
                    {
                        DataViewNode tnDataview = new DataViewNode();

                        // Top-level elements other than a Category with children are skipped
                        // without ending the loop.
                        if (nodes.Current.Name == s_XMLAttribute_Category && nodes.Current.HasChildren)
                        {
                            tnDataview.ID = nodes.Current.GetAttribute(s_XMLAttribute_CategoryID, "");
                            tnDataview.Name = m_translator.GetDataviewDisplayNameById(tnDataview.ID);
                            tnDataview.IsSelected = "-1";
                            tnDataview.EnableProductScope = "0";
                            tnDataview.EnableTimeRange = "0";
                            tnDataview.Child = new List<DataViewNode>();


                            // GetChildDataview leaves the navigator on one of the category's
                            // children, which is why MoveToParent follows.
                            GetChildDataview(ref tnDataview, ref bSelectedViewIDExists, nodes.Current, selectedViewID);

                            if (tnDataview.Child.Count > 0)
                            {
                                tnDataview.HasChild = "1";
                            }
                            else
                            {
                                tnDataview.HasChild = "0";
                            }

                            tnDataview.DefaultSort = "";
                            tnDataview.DefaultASC = "0";

                            tnRootDataview.Add(tnDataview);

                            nodes.Current.MoveToParent();
                        }
                    } while (nodes.Current.MoveToNext());
                }

                // bSelectedViewIDExists is set by GetChildDataview on a match. Without a match the
                // requested view is still shown, selected, in a category of its own, and the
                // caller learns this through IsDataView.
                if (selectedViewID.Length > 0 && !bSelectedViewIDExists)
                {
                    //if it's legacy data view or drill-down datiew, append to the legacy and drill-down category
                    appendLegacyorDrillDownDataView(ref tnRootDataview, selectedViewID);
                    IsDataView = false;
                }
                else
                {
                    IsDataView = true;
                }
            }
            else
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Fail to get dataview list from UIMeta.xml. SelectedViewID= {1})", MethodBase.GetCurrentMethod().Name, selectedViewID);
            }

            return tnRootDataview;
        }

        /// <summary>
        /// Recursively adds the children of a Category element to tnDataview. Sibling processing
        /// stops at the first element that is neither a Category with children nor a View, so an
        /// empty Category ends the list at its level. The navigator is left on a child of the
        /// element it was given.
        /// </summary>
        private void GetChildDataview(ref DataViewNode tnDataview, ref bool bSelectedViewIDExists, XPathNavigator node, string selectedViewID)
        {
            node.MoveToFirstChild();

            do
            {
                DataViewNode tnChild = new DataViewNode();

                if (node.Name == s_XMLAttribute_Category && node.HasChildren)
                {
                    tnChild.ID = node.GetAttribute(s_XMLAttribute_CategoryID, "");
                    tnChild.Name = m_translator.GetDataviewDisplayNameById(tnChild.ID);
                    tnChild.IsSelected = "-1";
                    tnChild.EnableProductScope = "0";
                    tnChild.EnableTimeRange = "0";
                    tnChild.Child = new List<DataViewNode>();

                    GetChildDataview(ref tnChild, ref bSelectedViewIDExists, node, selectedViewID);

                    if (tnChild.Child.Count > 0)
                    {
                        tnChild.HasChild = "1";
                    }
                    else
                    {
                        tnChild.HasChild = "0";
                    }
                    tnChild.DefaultSort = "";
                    tnChild.DefaultASC = "0";

                    node.MoveToParent();
                }
                else if (node.Name == s_XMLAttribute_View)
                {

                    tnChild.ID = node.GetAttribute(s_XMLAttribute_ViewID, "");
                    tnChild.Name = m_translator.GetDataviewDisplayNameById(tnChild.ID);
                    tnChild.EnableProductScope = node.GetAttribute(s_XMLAttribute_ProductScope, "");
                    tnChild.EnableTimeRange = node.GetAttribute(s_XMLAttribute_TimeRange, "");
                    tnChild.HasChild = "0";

                    string strFlag = node.GetAttribute(s_XMLAttribute_Default, "");
                    // With no requested ID, a View with Default="1" is selected. With requested ID
                    // V2, only the View whose ViewID is V2 is selected, whatever its Default flag.
                    // Several matches are all marked, and m_strDefaultDataview keeps the last.
                    if ((selectedViewID.Length == 0 && strFlag == "1" )
                        ||(selectedViewID.Length > 0 && tnChild.ID == selectedViewID))
                    {
                        bSelectedViewIDExists = true;
                        tnChild.IsSelected = "1";
                        m_strDefaultDataview = tnChild.ID;
                    }
                    else
                    {
                        tnChild.IsSelected = "0";
                    }
                    // Each view's sort key and direction come from UI metadata by view ID.
                    tnChild.DefaultSort = m_uiMeta.GetDefaultSortKeyByViewID(tnChild.ID);
                    tnChild.DefaultASC = m_uiMeta.GetDefaultSortASCByViewID(tnChild.ID);
                }
                else
                {
                    return;
                }

                tnDataview.Child.Add(tnChild);

            } while (node.MoveToNext());

            return ;
        }

        /// <summary>
        /// Reports whether any element under the module's categories has a ViewID equal to
        /// selectedViewID, using the same traversal as ComposeDataViewList.
        /// </summary>
        private bool IsCALLEDOR60DataView(string strModuleName, string selectedViewID)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: SelectedViewID= {1})", MethodBase.GetCurrentMethod().Name, selectedViewID);

            System.Xml.XPath.XPathNodeIterator nodes = null;
            nodes = m_uiMeta.GetSystemViewTreeSourceByName(strModuleName);


            bool bExists = false;

            if (nodes != null)
            {
                while (nodes.MoveNext())
                {
                    nodes.Current.MoveToFirstChild();

                    do
                    {
                        if (nodes.Current.Name == s_XMLAttribute_Category && nodes.Current.HasChildren)
                        {
                            IsCALLEDOR60DataviewChild(ref bExists, nodes.Current, selectedViewID);

                            if (bExists)
                            {
                                return true;
                            }
                            nodes.Current.MoveToParent();
                        }
                    } while (nodes.Current.MoveToNext());
                }
            }

            return false;
        }

        /// <summary>
        /// Recursive search helper that sets the flag and returns at the first element whose ViewID
        /// matches. Unlike GetChildDataview, it does not stop at other kinds of elements.
        /// </summary>
        private void IsCALLEDOR60DataviewChild(ref bool bSelectedViewIDExists, XPathNavigator node, string selectedViewID)
        {
            node.MoveToFirstChild();

            do
            {
                DataViewNode tnChild = new DataViewNode();

                if (node.Name == s_XMLAttribute_Category && node.HasChildren)
                {

                    IsCALLEDOR60DataviewChild(ref bSelectedViewIDExists, node, selectedViewID);


                    node.MoveToParent();
                }
                else if (node.GetAttribute(s_XMLAttribute_ViewID, "") == selectedViewID)
                {
                    bSelectedViewIDExists = true;
                    return;
                }


            } while (node.MoveToNext());

            return;
        }

        /// <summary>
        /// Appends a category identified by s_LegacyandDrilldownCategory that holds only the
        /// requested view, selected, with product scope and time range enabled.
        /// </summary>
        private void appendLegacyorDrillDownDataView(ref List<DataViewNode> lstDataView, string selectedViewID)
        {
            string strDispName = m_translator.GetDataviewDisplayNameById(selectedViewID);
            DataViewNode tnLevel1 = new DataViewNode();
            tnLevel1.ID = s_LegacyandDrilldownCategory;
            tnLevel1.Name = m_translator.GetDataviewDisplayNameById(s_LegacyandDrilldownCategory);
            tnLevel1.IsSelected = "-1";
            tnLevel1.EnableProductScope = "0";
            tnLevel1.EnableTimeRange = "0";
            tnLevel1.Child = new List<DataViewNode>();
            tnLevel1.HasChild = "1";
            tnLevel1.DefaultSort = "";
            tnLevel1.DefaultASC = "0";

            DataViewNode tnLevel2 = new DataViewNode();

            tnLevel2.ID = selectedViewID;
            tnLevel2.Name = m_translator.GetDataviewDisplayNameById(selectedViewID);
            tnLevel2.EnableProductScope = "1";
            tnLevel2.EnableTimeRange = "1";
            tnLevel2.HasChild = "0";
            tnLevel2.IsSelected = "1";
            tnLevel2.DefaultSort = m_uiMeta.GetDefaultSortKeyByViewID(selectedViewID);
            tnLevel2.DefaultASC = m_uiMeta.GetDefaultSortASCByViewID(selectedViewID);

            tnLevel1.Child.Add(tnLevel2);

            lstDataView.Add(tnLevel1);
        }

        /// <summary>
        /// Returns the cached product tree for this instance's session key, rebuilding it first
        /// when refresh is true or nothing is cached. Returns null when the build fails or the
        /// session holds another type under that key.
        /// </summary>
        private ProductTreeNodeDictionary getProductTreeDictionary(bool refresh)
        {
            // Needs HttpContext.Current and its Session, so a call outside a request with session
            // state throws NullReferenceException.
            if (HttpContext.Current.Session[m_SESSION_PRODUCTTREE_NODES] == null || refresh)
            {
                m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: Can't get product tree nodes from current session. SessionName={1}", MethodBase.GetCurrentMethod().Name, m_SESSION_PRODUCTTREE_NODES);
                if (!BuildProductTree())
                {
                    m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: Fail to build product tree.", MethodBase.GetCurrentMethod().Name);
                    return null;
                }
            }

            ProductTreeNodeDictionary nodeDic = null;
            if (HttpContext.Current.Session[m_SESSION_PRODUCTTREE_NODES] is ProductTreeNodeDictionary)
            {
                nodeDic = HttpContext.Current.Session[m_SESSION_PRODUCTTREE_NODES] as ProductTreeNodeDictionary;
            }
            else
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: The type of product tree nodes in current session is wrong. SessionName={1}", MethodBase.GetCurrentMethod().Name, m_SESSION_PRODUCTTREE_NODES);
                return null;
            }

            return nodeDic;
        }

        /// <summary>
        /// Returns the cached product type code to display name map, rebuilding the whole tree when
        /// the map is missing. Returns null when the build fails or nothing of the right type is
        /// stored.
        /// </summary>
        private Dictionary<int, string> getProductTypeDictionary()
        {
            if (HttpContext.Current.Session[m_SESSION_PRODUCTTYPE_INFORMATION] == null)
            {
                m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: Can't get product type information from current session. SessionName={1}", MethodBase.GetCurrentMethod().Name, m_SESSION_PRODUCTTYPE_INFORMATION);
                if (!BuildProductTree())
                {
                    m_log.ErrorFormat("__WebAPILogSearchUtility__: {0}: Fail to build product tree.", MethodBase.GetCurrentMethod().Name);
                    return null;
                }
            }

            Dictionary<int, string> dicProductTypeList = null;
            if (HttpContext.Current.Session[m_SESSION_PRODUCTTYPE_INFORMATION] is Dictionary<int, string>)
            {
                dicProductTypeList = HttpContext.Current.Session[m_SESSION_PRODUCTTYPE_INFORMATION] as Dictionary<int, string>;
            }
            else
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: The type of product type dictionary in current session is wrong. SessionName={1}", MethodBase.GetCurrentMethod().Name, m_SESSION_PRODUCTTYPE_INFORMATION);
                return null;
            }

            return dicProductTypeList;
        }

        /// <summary>
        /// Builds the user's product tree in two passes and caches it. The first pass caches the
        /// full tree and collects the GUIDs of accessible nodes. QuerySelectedNodesByGUIDs then
        /// adds their ancestors, and the second pass rebuilds keeping only those nodes, replacing
        /// the session entries. This order is required because the expansion reads the tree cached
        /// by the first pass.
        /// </summary>
        private bool BuildProductTree()
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: Build product tree -- Begin.", MethodBase.GetCurrentMethod().Name);

            List<string> lstProductTreeGUIDs = new List<string>();
            if (!BuildProductTree_Impl(false, ref lstProductTreeGUIDs))//False: To get originial product tree
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Fail to build all product tree", MethodBase.GetCurrentMethod().Name, m_SESSION_PRODUCTTYPE_INFORMATION);
                return false;
            }

            // Example: if only server S under group G under root R is accessible, the first pass
            // collects S, the expansion adds G and R, and the second pass keeps R, G and S only.
            List<ProductTreeNode> lsTemp = QuerySelectedNodesByGUIDs(lstProductTreeGUIDs);
            List<string> lstUserProductTreeGUIDs = new List<string>();
            foreach (ProductTreeNode aNode in lsTemp) lstUserProductTreeGUIDs.Add(aNode.ID);
            // In this pass the GUID list is only read, never appended to.
            if (!BuildProductTree_Impl(true, ref lstUserProductTreeGUIDs))//True: To get product tree that only contnas scope of user
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Fail to build user's product tree", MethodBase.GetCurrentMethod().Name, m_SESSION_PRODUCTTYPE_INFORMATION);
                return false;
            }
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: Build product tree -- End.", MethodBase.GetCurrentMethod().Name);
            return true;
        }

        /// <summary>
        /// Loads the tree rows the user may read from the ACL provider and links them into
        /// ProductTreeNode objects, starting from the row with no parent. With bOnlyKeepUserScope
        /// false it appends each accessible node's GUID to lstUserProductGUIDs; with true it keeps
        /// only rows whose GUID is in that list. Results are stored under the instance's session
        /// keys. Returns false when no root row exists.
        /// </summary>
        private bool BuildProductTree_Impl(bool bOnlyKeepUserScope, ref List<string> lstUserProductGUIDs)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: Build product tree -- Begin.", MethodBase.GetCurrentMethod().Name);

            ACLProvider aclProvider = new ACLProvider(ACLProvider.ACLProviderType.WEB);
            aclProvider.Initial(m_strConn);

            // Columns read below: Guid, DisplayName, ParentGuid, ProductType, NodeType, LeftIndex,
            // RightIndex, IconName and CanAccess.
            DataTable tbProductTree = aclProvider.GetMinProductTreeDetailInfoByUserGuid(m_strUserGUID, ResourcePermission.READ);
            Dictionary<int, List<ProductTypeServerNode>> dicProductTypeServerList = new Dictionary<int, List<ProductTypeServerNode>>();
            Dictionary<int, string> dicProductType = new Dictionary<int, string>();

            string strProductFilterExpression = string.Format("ParentGuid is NULL");
            // Only the first parentless row becomes the root; any other parentless row is not
            // linked into the tree.
            DataRow[] rowsSelected = tbProductTree.Select(strProductFilterExpression);

            ProductTreeNode rootNode = new ProductTreeNode();
            rootNode.Child = new List<ProductTreeNode>();

            ProductTreeNodeDictionary nodeDic = new ProductTreeNodeDictionary();
            nodeDic.rootNode = rootNode;
            nodeDic.dicNodes = new Dictionary<string, ProductTreeNode>();

            if (rowsSelected.Length != 0)
            {
                rootNode.ID = rowsSelected[0]["Guid"].ToString();
                rootNode.Name = rowsSelected[0]["DisplayName"].ToString();
                // The root's ParentGuid column is NULL, which ToString turns into an empty string.
                // QueryNodePathByGUID and QuerySelectedNodesByGUIDs stop climbing at that empty
                // parent.
                rootNode.ParentGuid = rowsSelected[0]["ParentGuid"].ToString();
                // A NULL product type is stored as -1, so it never passes the positive-type test
                // for managed servers.
                if (Convert.IsDBNull(rowsSelected[0]["ProductType"]))
                {
                    rootNode.ProductType = -1;
                }
                else
                {
                    rootNode.ProductType = Convert.ToInt32(rowsSelected[0]["ProductType"]);
                }
                // The root always gets index 0. Its path is its starting path followed by 0, and
                // every descendant path begins with it.
                rootNode.nodeIndex = 0;
                rootNode.nodeIndexPath = string.Format("{0}{1}", rootNode.nodeIndexPath, rootNode.nodeIndex);
                rootNode.NodeType = Convert.ToInt32(rowsSelected[0]["NodeType"]);
                rootNode.LeftIndex = Convert.ToInt64(rowsSelected[0]["LeftIndex"]);
                rootNode.RightIndex = Convert.ToInt64(rowsSelected[0]["RightIndex"]);
                rootNode.IconPath = rowsSelected[0]["IconName"].ToString();
                // CanAccess 0 marks a node -1, shown for structure but not selectable. Any other
                // value marks it 0 and, in the first pass, records its GUID.
                if (Convert.ToInt32(rowsSelected[0]["CanAccess"]) == 0)
                {
                    rootNode.IsSelected = -1;
                }
                else
                {
                    if (!bOnlyKeepUserScope)
                    {
                        lstUserProductGUIDs.Add(rootNode.ID);
                    }
                    rootNode.IsSelected = 0;
                }

                // The root is never filtered by the user scope, so the second pass always has a
                // starting point.
                nodeDic.dicNodes.Add(rootNode.ID, rootNode);

                GetChildProductNodes(ref rootNode, ref tbProductTree, ref dicProductTypeServerList, ref dicProductType,
                    ref nodeDic.dicNodes, bOnlyKeepUserScope, ref lstUserProductGUIDs);

                //store product tree information in current session
                if (!string.IsNullOrEmpty(m_SESSION_PRODUCTTREE_NODES))
                    HttpContext.Current.Session[m_SESSION_PRODUCTTREE_NODES] = nodeDic;

                //store product type information in current session
                if (!string.IsNullOrEmpty(m_SESSION_PRODUCTTYPE_INFORMATION))
                    HttpContext.Current.Session[m_SESSION_PRODUCTTYPE_INFORMATION] = dicProductType;

                //store product type server node list information in current session
                if (!string.IsNullOrEmpty(m_SESSION_PRODUCTTYPE_NODE_INFORMATION))
                    HttpContext.Current.Session[m_SESSION_PRODUCTTYPE_NODE_INFORMATION] = dicProductTypeServerList;
            }
            else
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Can't find root node! .", MethodBase.GetCurrentMethod().Name);
                return false;
            }

            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]: Build product tree--end.", MethodBase.GetCurrentMethod().Name);
            return true;
        }

        /// <summary>
        /// Recursively adds the children of parentNode, found with DataTable.Select on ParentGuid,
        /// and sets HasChild from the visible children. nodeIndex counts only kept rows, so paths
        /// use positions among kept siblings. For example, two kept children under a parent with
        /// path 0 get 0,0 and 0,1.
        /// </summary>
        private void GetChildProductNodes(ref ProductTreeNode parentNode,
                                          ref DataTable tbProductTree,
                                          ref Dictionary<int, List<ProductTypeServerNode>> dicProductTypeServerList,
                                          ref Dictionary<int, string> dicProductType,
                                          ref Dictionary<string, ProductTreeNode> nodes,
                                          bool bOnlyKeepUserScope,
                                          ref List<string> lstUserProductGUIDs)
        {
            DataRow[] rowsChildren;
            string strFilterExpression = string.Format("ParentGuid = '{0}'", parentNode.ID);
            rowsChildren = tbProductTree.Select(strFilterExpression);

            if (rowsChildren.Length != 0)
            {
                int nodeIndex = 0;
                foreach (DataRow row in rowsChildren)
                {
                    // In the second pass, a row outside the collected list is dropped together
                    // with its whole subtree, since its children are never visited.
                    if (!bOnlyKeepUserScope
                        || (bOnlyKeepUserScope && lstUserProductGUIDs.Contains(row["Guid"].ToString())))
                    {
                        ProductTreeNode aNode = new ProductTreeNode();
                        aNode.Child = new List<ProductTreeNode>();

                        aNode.ID = row["Guid"].ToString();
                        aNode.Name = row["DisplayName"].ToString();
                        aNode.ParentGuid = row["ParentGuid"].ToString();


                        if (Convert.IsDBNull(row["ProductType"]))
                        {
                            aNode.ProductType = -1;
                        }
                        else
                        {
                            aNode.ProductType = Convert.ToInt32(row["ProductType"]);
                        }

                        aNode.nodeIndex = nodeIndex;
                        aNode.nodeIndexPath = string.Format("{0},{1}", parentNode.nodeIndexPath, aNode.nodeIndex);
                        aNode.NodeType = Convert.ToInt32(row["NodeType"]);
                        aNode.LeftIndex = Convert.ToInt64(row["LeftIndex"]);
                        aNode.RightIndex = Convert.ToInt64(row["RightIndex"]);
                        aNode.IconPath = row["IconName"].ToString();
                        if (Convert.ToInt32(row["CanAccess"]) == 0)
                        {
                            aNode.IsSelected = -1;
                        }
                        else
                        {
                            if (!bOnlyKeepUserScope)
                            {
                                lstUserProductGUIDs.Add(aNode.ID);
                            }
                            aNode.IsSelected = 0;
                        }

                        //record product type in managed server node
                        if (aNode.ProductType > 0 && aNode.NodeType == (int)ProductConstant.TMNODETYPE.MANAGED_SERVER && aNode.IsSelected >= 0)
                        {
                            // Only accessible managed-server nodes with a positive product type
                            // feed the type maps. The first such node of a type adds its display
                            // name, and each one is appended to that type's server list.
                            if (!dicProductType.ContainsKey(aNode.ProductType))
                            {
                                string strProductCodeDisplay = m_translator.GetProductTypeDisplayNameById(string.Format("{0}", aNode.ProductType));

                                dicProductType.Add(aNode.ProductType, strProductCodeDisplay);
                            }
                            if (!dicProductTypeServerList.ContainsKey(aNode.ProductType))
                            {
                                List<ProductTypeServerNode> nodelist = new List<ProductTypeServerNode>();
                                dicProductTypeServerList.Add(aNode.ProductType, nodelist);
                            }
                            ProductTypeServerNode typeNode = new ProductTypeServerNode();
                            typeNode.ID = aNode.ID;
                            typeNode.Name = aNode.Name;
                            typeNode.ProductType = aNode.ProductType;
                            dicProductTypeServerList[aNode.ProductType].Add(typeNode);
                        }

                        // Children are built before the mask test, so a hidden node's subtree is
                        // still built and registered.
                        GetChildProductNodes(ref aNode, ref tbProductTree, ref dicProductTypeServerList, ref dicProductType,
                            ref nodes, bOnlyKeepUserScope, ref lstUserProductGUIDs);

                        // Hidden nodes stay in the GUID dictionary and the product type maps but
                        // are left out of Child, so they are neither returned nor walked by
                        // Child-based recursion.
                        if (!(isMaskDomain && aNode.NodeType == (int)ProductConstant.TMNODETYPE.NT_DOMAIN) &&
                            !(isMaskWSINodes && aNode.ProductType >= 31000))
                        {
                            parentNode.Child.Add(aNode);
                        }

                        // Dictionary.Add throws ArgumentException if the ACL data holds the same
                        // GUID twice.
                        nodes.Add(aNode.ID, aNode);
                        nodeIndex++;
                    }
                }

                // HasChild counts visible children only, so a node whose children are all masked
                // reports 0.
                if (parentNode.Child.Count > 0)
                {
                    parentNode.HasChild = 1;
                }
                else
                {
                    parentNode.HasChild = 0;
                }
            }
            else
            {
                parentNode.HasChild = 0;
            }
        }

        /// <summary>
        /// Forces a tree rebuild and returns the root with its direct visible children as response
        /// nodes, plus an empty SelectedItems map for callers to fill. When the tree can't be
        /// built, TreeRoot is empty.
        /// </summary>
        private ProductTreeRootLayerData ComposeProductTreeRootNodeList()
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]--begin.", MethodBase.GetCurrentMethod().Name);
           
            ProductTreeRootLayerData rootData = new ProductTreeRootLayerData();
            rootData.TreeRoot = new List<ProductTreeRootLayerNodeResponse>();

            ProductTreeNodeDictionary nodeDic = getProductTreeDictionary(true);
            if (nodeDic == null)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Fail to get product tree dictionary! ", MethodBase.GetCurrentMethod().Name);
                return rootData;
            }

            ProductTreeNode aNode = nodeDic.rootNode;

            ProductTreeRootLayerNodeResponse treeNode = new ProductTreeRootLayerNodeResponse();


            treeNode.ID = aNode.ID;
            treeNode.Name = aNode.Name;
            treeNode.HasChild = string.Format("{0}", aNode.HasChild);
            if (aNode.NodeType != 1)
            {
                treeNode.Icon = s_strIconRootPath + aNode.IconPath;
            }

            // As in QueryChildNodes, only -1 is passed through; every other state is sent as "0".
            if (aNode.IsSelected == -1)
            {
                treeNode.IsSelected = "-1";
            }
            else
            {
                treeNode.IsSelected = "0";
            }

            treeNode.Child = new List<ProductTreeNodeResponse>();
            foreach (ProductTreeNode child in aNode.Child)
            {
                ProductTreeNodeResponse tnNodeResponse = child.ConvertToResponseNode(s_strIconRootPath);
                treeNode.Child.Add(tnNodeResponse);
            }

            rootData.TreeRoot.Add(treeNode);
            rootData.SelectedItems = new Dictionary<string, SelectedProductNode>();

            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]--End.", MethodBase.GetCurrentMethod().Name);
            return rootData;
        }

        /// <summary>
        /// Forces a tree rebuild and converts the visible children of the given node. An unknown
        /// GUID is logged and yields an empty list.
        /// </summary>
        private List<ProductTreeNodeResponse> ComposeProductTreeChildNodeList(string strNodeGUID)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]--begin.(strNodeGUID:{1}", MethodBase.GetCurrentMethod().Name, strNodeGUID);
            List<ProductTreeNodeResponse> tnChildData = new List<ProductTreeNodeResponse>();

            ProductTreeNodeDictionary nodeDic = getProductTreeDictionary(true);
            if (nodeDic == null)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Fail to get product tree dictionary! ", MethodBase.GetCurrentMethod().Name);
                return tnChildData;
            }

            ProductTreeNode rootNode = nodeDic.rootNode;

            ProductTreeNode parentNode = QueryNodeByGUID(strNodeGUID);

            if (parentNode != null)
            {
                // Child lists hold visible nodes only, so masked children are not returned.
                foreach (ProductTreeNode aNode in parentNode.Child)
                {
                    ProductTreeNodeResponse tnNodeResponse = aNode.ConvertToResponseNode(s_strIconRootPath);
                    tnChildData.Add(tnNodeResponse);
                }
            }
            else
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Fail to find tree node:{1}! ", MethodBase.GetCurrentMethod().Name, strNodeGUID);
            }
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]--End.(lstChildNode.Count={1}", MethodBase.GetCurrentMethod().Name, tnChildData.Count);
            return tnChildData;
        }

        /// <summary>
        /// Turns the cached product type map into response entries, each unselected with an empty
        /// "all managed servers" group, sorted by display name. A null map is logged and gives an
        /// empty list.
        /// </summary>
        private List<ProductTypeNodeResponse> ComposeProductTypeList()
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]--begin.", MethodBase.GetCurrentMethod().Name);
            List<ProductTypeNodeResponse> lstProductTypes = new List<ProductTypeNodeResponse>();

            Dictionary<int, string> dicProductType = getProductTypeDictionary();

            if (dicProductType != null)
            {
                foreach (KeyValuePair<int, string> pair in dicProductType)
                {
                    ProductTypeNodeResponse tnProductType = new ProductTypeNodeResponse();

                    tnProductType.ID = pair.Key.ToString();
                    tnProductType.Name = pair.Value;
                    tnProductType.IsSelected = "0";
                    tnProductType.IsSelectedAllManagedServers = "0";
                    tnProductType.ManagedServers = new ProductTypeManagedServer();
                    tnProductType.ManagedServers.ID = s_ID_PRODUCTTYPE_ALL_MANAGEDSERVER;
                    tnProductType.ManagedServers.Name = m_translator.GetFieldDisplayNameById(tnProductType.ManagedServers.ID);
                    tnProductType.ManagedServers.IsSelected = "0";
                    tnProductType.ManagedServers.Child = new List<ProductTypeServerNodeResponse>();

                    lstProductTypes.Add(tnProductType);
                }
            }
            else
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__: [{0}]: Fail to get product type dictionary.", MethodBase.GetCurrentMethod().Name);
            }
            // Because of this name sort, "first" in ComposeProductTypeSelectedNode means the
            // alphabetically first type.
            lstProductTypes.Sort(delegate(ProductTypeNodeResponse x, ProductTypeNodeResponse y)
            {
                return x.Name.CompareTo(y.Name);
            });
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]--END.", MethodBase.GetCurrentMethod().Name);
            return lstProductTypes;
        }

        /// <summary>
        /// Marks one product type selected in lstProductType and fills its managed-server children
        /// from the cached server map, then returns the same list, changed in place. Type 0 picks
        /// the first entry and selects all of its servers. Any other type is matched by ID and
        /// selects only servers whose GUID is in lstSelectedNodes.
        /// </summary>
        private List<ProductTypeNodeResponse> ComposeProductTypeSelectedNode(List<ProductTypeNodeResponse> lstProductType, int iSelectedProductType, List<string> lstSelectedNodes)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: [{0}]--begin.SelectedProductType:{1}", MethodBase.GetCurrentMethod().Name, iSelectedProductType);
            List<ProductTypeNodeResponse> lstRetProductType = lstProductType;
            // Builds the tree only when none is cached. The server map is read from its session
            // key either way and stays null when nothing of the right type is stored there,
            // leaving the server list empty.
            if (HttpContext.Current.Session[m_SESSION_PRODUCTTREE_NODES] == null)
            {
                if (!BuildProductTree())
                {
                    return lstRetProductType;
                }
            }

            Dictionary<int, List<ProductTypeServerNode>> dicProductTypeServerList = null;
            if (HttpContext.Current.Session[m_SESSION_PRODUCTTYPE_NODE_INFORMATION] is Dictionary<int, List<ProductTypeServerNode>>)
            {
                dicProductTypeServerList = HttpContext.Current.Session[m_SESSION_PRODUCTTYPE_NODE_INFORMATION] as Dictionary<int, List<ProductTypeServerNode>>;
            }

            string selectProductType = string.Format("{0}", iSelectedProductType);
            ProductTypeNodeResponse tnProductType = null;
            // For example, with types sorted as [A(7), B(3)], 0 picks A and 3 picks B, while 9
            // matches nothing and the list comes back unchanged.
            if (iSelectedProductType == 0 && lstRetProductType.Count > 0)
            {
                tnProductType = lstRetProductType[0];
            }
            else
            {
                tnProductType = lstRetProductType.Find(delegate(ProductTypeNodeResponse node) { return node.ID == selectProductType; });
            }

            if (tnProductType != null)
            {
                if (tnProductType.ManagedServers == null)
                {
                    tnProductType.ManagedServers = new ProductTypeManagedServer();
                }
                if (tnProductType.ManagedServers.Child == null)
                {
                    tnProductType.ManagedServers.Child = new List<ProductTypeServerNodeResponse>();
                }

                tnProductType.IsSelected = "1";
                bool IsSelectedAllManagedServers = true;
                // The ID is converted through Int16, so an ID above 32767 throws
                // OverflowException. Callers turn that into InternalError or rethrow it.
                if (dicProductTypeServerList != null && dicProductTypeServerList.ContainsKey((int)Convert.ToInt16(tnProductType.ID)))
                {
                    foreach (ProductTypeServerNode node in dicProductTypeServerList[(int)Convert.ToInt16(tnProductType.ID)])
                    {
                        ProductTypeServerNodeResponse typeNode = new ProductTypeServerNodeResponse();
                        typeNode.ID = node.ID;
                        typeNode.Name = node.Name;

                        if (iSelectedProductType == 0)
                        {
                            typeNode.IsSelected = "1";
                        }
                        else if (lstSelectedNodes.Contains(typeNode.ID))
                        {
                            typeNode.IsSelected = "1";
                        }
                        else
                        {
                            typeNode.IsSelected = "0";
                            // A single unlisted server clears the all-servers flag. For example,
                            // servers S1 and S2 with only S1 listed give S1 "1" and S2 "0", and
                            // the type flag stays at its earlier value, which
                            // ComposeProductTypeList sets to "0".
                            IsSelectedAllManagedServers = false;
                        }

                        tnProductType.ManagedServers.Child.Add(typeNode);
                    }
                    // Set only when every server was selected; a type with no server list keeps
                    // its earlier flag.
                    if (IsSelectedAllManagedServers)
                    {
                        tnProductType.IsSelectedAllManagedServers = "1";
                    }
                }

                // The group itself is marked selected for type 0 or when all servers are selected.
                if (iSelectedProductType == 0 || tnProductType.IsSelectedAllManagedServers == "1")
                {
                    tnProductType.ManagedServers.IsSelected = "1";
                }
                // Servers are listed by display name.
                tnProductType.ManagedServers.Child.Sort(delegate(ProductTypeServerNodeResponse x, ProductTypeServerNodeResponse y)
                {
                    return x.Name.CompareTo(y.Name);
                });
            }
            return lstRetProductType;
        }

        /// <summary>
        /// Builds the time range list from the UI_TIME_RANGE value set: each child element's value
        /// attribute is the ID, and the translator supplies the name. A non-empty ID makes the
        /// saved ID and dates the default; otherwise the first list entry is the default, with
        /// today's date for begin and end.
        /// </summary>
        private TimeRangeData ComposeTimeRangeData(string ID, string Begin, string End)
        {
            TimeRangeData trData = new TimeRangeData();
            trData.DefaultTimeRange = new TimeRangeValue();
            trData.TimeRanges = new List<TimeRangeNode>();

            System.Xml.XPath.XPathNodeIterator nodes = null;
            nodes = m_uiMeta.GetValueSetByID("UI_TIME_RANGE");

            List<TimeRangeNode> lsTimeRanges = new List<TimeRangeNode>();

            // A null iterator from m_uiMeta throws NullReferenceException, which the callers
            // catch.
            while (nodes.MoveNext())
            {
                nodes.Current.MoveToFirstChild();

                do
                {
                    TimeRangeNode aNode = new TimeRangeNode();

                    aNode.ID = nodes.Current.GetAttribute("value", "");
                    aNode.Name = m_translator.GetTimeRangeDisplayNameById(aNode.ID);
                    trData.TimeRanges.Add(aNode);
                } while (nodes.Current.MoveToNext());
            }

            if (ID.Length > 0)
            {
                //user date time in selected filter to create new date time strings
                DateTime beginTime;
                // A Begin that TryParse rejects falls back to the current local time, and End
                // below is handled the same way.
                if (!DateTime.TryParse(Begin, out beginTime))
                {
                    beginTime = DateTime.Now;
                }

                DateTime endTime;
                if (!DateTime.TryParse(End, out endTime))
                {
                    endTime = DateTime.Now;
                }

                trData.DefaultTimeRange.ID = ID;
                trData.DefaultTimeRange.Name = m_translator.GetTimeRangeDisplayNameById(ID);
                // In this format "/" is the culture's date separator, so the output follows the
                // current culture.
                trData.DefaultTimeRange.Begin = beginTime.ToString("MM/dd/yyyy");
                trData.DefaultTimeRange.End = endTime.ToString("MM/dd/yyyy");
            }
            else if (trData.TimeRanges.Count > 0)
            {
                //create new date time strings
                trData.DefaultTimeRange.ID = trData.TimeRanges[0].ID;
                trData.DefaultTimeRange.Name = trData.TimeRanges[0].Name;
                trData.DefaultTimeRange.Begin = DateTime.Now.ToString("MM/dd/yyyy");
                trData.DefaultTimeRange.End = DateTime.Now.ToString("MM/dd/yyyy");
            }

            return trData;
        }

        private string GetCMServerURL()
        {
            string strPort = string.Empty;
            SystemConfigurationXmlWrapper xmlWrapper = new SystemConfigurationXmlWrapper();
            xmlWrapper.LoadFromFile(string.Empty);

            string strIP = xmlWrapper.GetValueByParameterName("m_strLoopBackIP");
            string strProtocol = "http";
            string strPort2 = "";
            if (CALLEDOR_MembershipUser.WebSecurityLevel >= 2)
            {
                strProtocol = "https";
                strPort2= xmlWrapper.GetValueByParameterName("m_uiWebServer_Https_Port");
            }
            else
            {
                strPort2 = xmlWrapper.GetValueByParameterName("m_uiWebServer_Port");
            }

            return string.Format("{0}://{1}:{2}/", strProtocol, strIP, strPort2);
        }

        /// <summary>
        /// Lists the filterable fields of a data view for the advanced filter panel. Each field
        /// gets its operators, value set, default values and any range or regex validator, and the
        /// list is sorted by display name.
        /// </summary>
        private List<AdvancedFilter> ComposeAdvancedFilters(string strDataviewID)
        {
            List<AdvancedFilter> lstAFs = new List<AdvancedFilter>();
            FieldSet uiFieldset;

            m_uiMeta.GetLogicFieldSetByViewID(strDataviewID, out uiFieldset);

            //exclude time range field
            string strTimeRangeKey = m_uiMeta.GetTimeRangeKeyByViewID(strDataviewID);

            foreach (Field field in uiFieldset)
            {
                // Skips the view's time-range field and fields whose FilterType is NO_USE.
                if (field.FieldID != strTimeRangeKey
                    && field.FilterType != FieldFilterType.NO_USE)
                {
                    AdvancedFilter aFilter = new AdvancedFilter();

                    aFilter.FieldID = field.FieldID;
                    aFilter.FieldName = m_translator.GetFieldDisplayNameById(aFilter.FieldID);
                    aFilter.FieldType = field.FieldType.ToString();

                    // Fields that have parameter names in the metadata may be chosen only once.
                    if (isNonRepeatableField(field.FieldID, strDataviewID))
                    {
                        aFilter.SelectOnlyOnce = "1";
                    }
                    else
                    {
                        aFilter.SelectOnlyOnce = "0";
                    }

                    aFilter.Operations = GetFilterOperations(ref m_uiMeta, field.OperatorAssID.ToString());

                    if (FieldType.TIME == field.FieldType)
                    {
                        // TIME fields take their choices from UI_TIME_RANGE instead of their own
                        // value set ID.
                        aFilter.ValueSet = GetValueSet(aFilter.FieldID, "UI_TIME_RANGE");
                    }
                    else
                    {
                        aFilter.ValueSet = GetValueSet(aFilter.FieldID, field.ValueSetID.ToString());
                    }
                    //sort by name
                    aFilter.ValueSet.Sort(delegate(FilterValue x, FilterValue y)
                    {   
                        // Puts values with a null name ahead of named ones; two null names compare
                        // equal.
                        if (x.Name == null && y.Name == null)
                        {
                            return 0;
                        }
                        else if (x.Name == null)
                        {
                            return -1;
                        }
                        else if (y.Name == null)
                        {
                            return 1;
                        }
                        else
                        {
                            return x.Name.CompareTo(y.Name);
                        }
                    });

                    // Default holds values separated by ';'. For example, "1;3" gives two
                    // defaults, "1" and "3".
                    string[] strDefaultValues = field.Default.Split(';');
                    aFilter.DefaultValues = new List<string>();

                    foreach (string defaultValue in strDefaultValues)
                    {
                        aFilter.DefaultValues.Add(defaultValue);
                    }

                    // A validator is attached only when its type or pattern is non-empty. Its
                    // error message is looked up through the translator by the stored message ID.
                    if (field.RangeValidatorType != null && field.RangeValidatorType.Length > 0)
                    {
                        FilterRangeValidator rangeValidator = new FilterRangeValidator();
                        rangeValidator.Type = field.RangeValidatorType;
                        rangeValidator.Min = field.RangeValidatorMinValue;
                        rangeValidator.Max = field.RangeValidatorMaxValue;
                        rangeValidator.ErrorMsg = m_translator.GetValidatorMessage(field.RangeErrorMsg);
                        aFilter.RangeValidator = rangeValidator;
                    }

                    if (field.RegExString != null && field.RegExString.Length > 0)
                    {
                        FilterRegExValidator regExValidator = new FilterRegExValidator();
                        regExValidator.RegEx = field.RegExString;
                        regExValidator.ErrorMsg = m_translator.GetValidatorMessage(field.RegExErrorMsg);
                        aFilter.RegExValidator = regExValidator;
                    }

                    lstAFs.Add(aFilter);
                }
            }

            // The final order is by translated field name, independent of the metadata order.
            lstAFs.Sort(delegate(AdvancedFilter x, AdvancedFilter y)
            {
                return x.FieldName.CompareTo(y.FieldName);
            });

            return lstAFs;
        }

        /// <summary>
        /// A field is non-repeatable when the metadata lists any parameter names for it in this
        /// view.
        /// </summary>
        private bool isNonRepeatableField(string fieldID, string viewID)
        {
            List<string> dependingNames = new List<string>();
            m_uiMeta.GetParameterNames(fieldID, viewID, ref dependingNames);

            if (dependingNames.Count != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves an operator association ID into operations with translated names, operand type
        /// and select mode. A dual-operand label is added only when the operator has a non-empty
        /// LabelID. The ref parameter has the same name as the inherited field, so inside this
        /// method m_uiMeta means the argument.
        /// </summary>
        private List<FilterOperation> GetFilterOperations(ref UIMetaQuery m_uiMeta, string strOperatorAssID)
        {
            List<FilterOperation> lstFOPs = new List<FilterOperation>();

            List<OperatorInfo> lstOps;
            m_uiMeta.GetOperatorAssociationsByID(strOperatorAssID, out lstOps);

            foreach (OperatorInfo opInfo in lstOps)
            {
                FilterOperation oneFOP = new FilterOperation();

                oneFOP.OpID = opInfo.OperatorID;
                oneFOP.OpName = m_translator.GetOperatorDisplayNameById(oneFOP.OpID);
                oneFOP.OperandType = opInfo.OperandType.ToString();
                oneFOP.SelectMode = opInfo.SelectMode.ToString();

                if (opInfo.LabelID.Length > 0)
                {
                    oneFOP.DualOperandLabel = m_translator.GetOperatorDisplayNameById(opInfo.LabelID);
                }

                lstFOPs.Add(oneFOP);
            }

            return lstFOPs;
        }

        /// <summary>
        /// Loads a value set by ID and names each value: DYNAMIC_CODE sets are translated by value
        /// ID, and others by field and value.
        /// </summary>
        private List<FilterValue> GetValueSet(string strFieldID, string strValueSetID)
        {
            List<FilterValue> lstFVs = new List<FilterValue>();
            ValueSet uiValueSet;

            m_uiMeta.GetValueSetByID(strValueSetID, out uiValueSet, m_strConn);

            foreach (ValueInfo aVInfo in uiValueSet)
            {
                FilterValue aFV = new FilterValue();
                aFV.ID = aVInfo.Value;

                if (uiValueSet.GenType == ValueSetGeneratedType.DYNAMIC_CODE)
                {
                    aFV.Name = m_translator.GetValueDisplayNameById(aVInfo.ValueID);
                }
                else
                {
                    aFV.Name = m_translator.GetValueDisplayNameByValue(strFieldID, aVInfo.Value);
                }

                // A value with no name gets the Value_Set_NA_Value resource string, so the client
                // never receives an empty label.
                if (string.IsNullOrEmpty(aFV.Name))
                {
                    aFV.Name = global::WebAPILogSearchUtility.NET.Resources.Value_Set_NA_Value;
                }

                lstFVs.Add(aFV);
            }

            return lstFVs;
        }

        #endregion // Compose Response
        
        #region Private Variable
        
        /// <summary>
        /// Prefix added in front of each node's IconPath to form the icon URL sent to the client.
        /// </summary>
        private static readonly string s_strIconRootPath = "/webapp/TreeIcons/Icons/";

        /// <summary>
        /// Element and attribute names read from the data view tree in the UI metadata.
        /// </summary>
        private static readonly string s_XMLAttribute_Category = "Category";
        private static readonly string s_XMLAttribute_CategoryID = "CategoryID";
        private static readonly string s_XMLAttribute_View = "View";
        private static readonly string s_XMLAttribute_ViewID = "ViewID";
        private static readonly string s_XMLAttribute_ProductScope = "ProductScope";
        private static readonly string s_XMLAttribute_TimeRange = "TimeRange";
        
        private static readonly string s_XMLAttribute_Default = "Default";
        /// <summary>
        /// Field ID of the "all managed servers" group under each product type; its display name
        /// comes from the translator.
        /// </summary>
        private static readonly string s_ID_PRODUCTTYPE_ALL_MANAGEDSERVER = "PRDUCTTYPE_ALL_MANAGEDSERVER";
        /// <summary>
        /// ID of the synthetic data view category built by appendLegacyorDrillDownDataView, also
        /// used to look up its display name.
        /// </summary>
        private static readonly string s_LegacyandDrilldownCategory = "LegacyandDrilldownCategory";
        
        /// <summary>
        /// A single static logger shared by all instances of the class.
        /// </summary>
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(LogFilterResource));
        
        #endregion
    }
}
