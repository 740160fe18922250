/*
 * Serves the directory organizational unit tree used for policy targeting, answers selection
 * queries over it, and deletes policy mappings. QueryADOUTree returns a JSON envelope from
 * RestfulResponseHelperService: with no parameter it groups top-level nodes by root domain under a
 * synthetic "Active Directory" root, and with no directory data it falls back to a tip node read
 * from CriteriaDefinition.xml and StringTable.xml under the install path; with a parameter it
 * returns one node and its direct children. The query methods each open and dispose their own
 * PolicyDatabaseUtility, while DeletePolicyResourceMapping uses the one created in the
 * constructor. Errors become error metadata in QueryADOUTree but are logged and rethrown by the
 * selection helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Xml.Linq;
using log4net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIPolicyUtility
{
    /// <summary>
    /// Builds the policy-targeting views of the directory organizational unit tree and deletes
    /// policy-to-resource mappings. Disposal releases the shared PolicyDatabaseUtility used for
    /// mapping deletes.
    /// </summary>
    public class PolicyDataProvider : IDisposable
    {
        #region private members declaration
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(PolicyDataProvider));
        private bool m_disposed = false;
        /// <summary>
        /// Created once per provider and used only by DeletePolicyResourceMapping; the query
        /// methods open their own instances inside using blocks instead.
        /// </summary>
        private readonly PolicyDatabaseUtility m_PolicyDBUtil;
        /// <summary>
        /// Serves both as the criteria file's resource id and as the key under which database query
        /// results hold their node array.
        /// </summary>
        private readonly string m_ADResourceParameterKey = "ADResource";
        /// <summary>
        /// Holds the same text as m_ADResourceParameterKey, so the synthetic root's Guid equals
        /// that key name.
        /// </summary>
        private readonly string m_AbstractRootGuid = "ADResource";
        private readonly string m_AbstractRootName = "Active Directory";
        /// <summary>
        /// The criteria and string table file names are joined to the install path from system
        /// configuration, not to the process working directory.
        /// </summary>
        private readonly string m_CriteriaFileName = "CriteriaDefinition.xml";
        private readonly string m_StringTableFilenNme = "StringTable.xml";
        /// <summary>
        /// Category and table passed to the string table lookup that produces the tip node's
        /// display name.
        /// </summary>
        private readonly string m_StringTableCategoryName = "SLF_PRODUCT_TVCS";
        private readonly string m_L10NTableName = "UserCentralCriteriaInfo";

        #endregion private members declaration
        #region constructor
        public PolicyDataProvider()
        {
            m_PolicyDBUtil = new PolicyDatabaseUtility();
        }
        #endregion constructor

        #region private helpers
        /// <summary>
        /// Get Product Install path.
        /// </summary>
        /// <returns></returns>
        private string GetInstallPath()
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            var installPath = string.Empty;
            // The path is read from the system configuration XML on each call; building one tip
            // node calls this three times, twice in GetADOUTipNode and once in GetL10NString.
            SystemConfigurationXmlWrapper xmlHelper = new SystemConfigurationXmlWrapper(true);
            installPath = xmlHelper.GetValueByParameterName("m_strTMS_InstallPath");
            m_Logger.DebugFormat("__{0}__: {1}: installPath = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, installPath);
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return installPath;
        }
        /// <summary>
        /// Construct Default AD OU Tip Tree Node's Information.
        /// </summary>
        /// <returns></returns>
        private ADReousrceTipNode GetADOUTipNode()
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            var tipNode = new ADReousrceTipNode();
            m_Logger.DebugFormat("__{0}__: {1}: CriteriaFile Path = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, Path.Combine(GetInstallPath(), m_CriteriaFileName));
            // XDocument.Load in the first from clause runs once when the query is built, but the
            // filter on id "ADResource" and the selection of its "node" children are deferred and
            // run again for the logging loop and again for FirstOrDefault.
            var datas = from definition in XDocument.Load(Path.Combine(GetInstallPath(), m_CriteriaFileName)).Root.Element("FilterResource").Elements("resource")
                        where (string)definition.Attribute("id") == m_ADResourceParameterKey
                        from rule in definition.Elements("node")
                        select rule;

            foreach (var item in datas)
            {
                m_Logger.DebugFormat("__{0}__: {1}: {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, item.ToString());
            }

            // Only the first matching node is used; any further matching nodes in the file are
            // only logged above.
            var data = datas.FirstOrDefault();
            // The strid attribute is looked up in the string table, so the tip node's Name is a
            // display string, or the raw strid when the table cannot be loaded.
            tipNode.Name = GetL10NString(data.Attribute("strid").Value,
                                         m_StringTableCategoryName,
                                         m_L10NTableName);
            m_Logger.DebugFormat("__{0}__: {1}: Tip Node's NAME = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, tipNode.Name);
            tipNode.Guid = data.Attribute("id").Value;
            m_Logger.DebugFormat("__{0}__: {1}: Tip Node's GUID = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, tipNode.Guid);
            tipNode.Hyperlink = data.Attribute("hyperlink").Value;
            m_Logger.DebugFormat("__{0}__: {1}: Tip Node's HYPERLINK = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, tipNode.Hyperlink);
            // QueryADOUTree derives the synthetic root's Traversal from this value, giving 1 + 1 =
            // 2 when the tip node is the only child.
            tipNode.Traversal = 1;
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return tipNode;
        }
        /// <summary>
        /// Get Criteria's Display String.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="productName"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private string GetL10NString(string id, string productName, string tableName)
        {
            string stringTablePath = Path.Combine(GetInstallPath(), m_StringTableFilenNme);
            StringTableXmlWrapper stringTableXmlHelper = null;
            try
            {
                m_Logger.DebugFormat("__{0}__: {1}: Parse String Table", GetType().Name, MethodBase.GetCurrentMethod().Name);
                // A failure to load the string table is logged and swallowed here, leaving the
                // helper null rather than failing the caller.
                stringTableXmlHelper = (StringTableXmlWrapper)XmlResourceManager.GetStringTableResource(stringTablePath, CALLEDOR_MembershipUser.CodePage);
            }
            catch (Exception exception)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
            }
            // Falls back to the id itself, so an unreadable string table makes the tip node show
            // its strid instead of aborting the tree query.
            string l10NString = id;

            if (stringTableXmlHelper != null)
            {
                l10NString = stringTableXmlHelper.GetDisplayNameByID(id, productName, tableName);
            }
            return l10NString;
        }
        #endregion private helpers

        /// <summary>
        /// Function to query AD OU Tree.
        /// </summary>
        /// <param name="param"></param>
        public string QueryADOUTree(string param)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            m_Logger.DebugFormat("__{0}__: {1}: param = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, param);
            // Collects either data or error metadata; errors raised inside the try are turned into
            // metadata, and the method then returns the Response serialized as JSON.
            var serHelper = new RestfulResponseHelperService(null, null);
            var abstractRootNode = new ADReousrceNode();
            var childNodes = new List<ADReousrceNode>();
            JObject queryResult = null;
            // A dedicated PolicyDatabaseUtility for this query, disposed when the using block
            // ends, separate from the provider's shared instance.
            using (PolicyDatabaseUtility dbConn = new PolicyDatabaseUtility())
            {
                try
                {
                    // Null or empty param asks for the top level; any other value must be
                    // CriteriaParam JSON whose Criteria.ADResource names the parent node to
                    // expand.
                    if (string.IsNullOrEmpty(param))
                    {
                        queryResult = dbConn.QueryADOUChildren(null);
                        if (queryResult != null)
                        {
                            m_Logger.DebugFormat("__{0}__: {1}: adResource is not null", GetType().Name, MethodBase.GetCurrentMethod().Name);
                            m_Logger.DebugFormat("__{0}__: {1}: adResource = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, queryResult.ToString());
                            // The nodes come from the array stored under the "ADResource" key of
                            // the query result.
                            var tmpNodes = JsonConvert.DeserializeObject<List<ADReousrceNode>>(queryResult[m_ADResourceParameterKey].ToString());
                            // Groups nodes by Rootdomain so each root domain becomes one synthetic
                            // parent, e.g. nodes with Rootdomain A, A and B yield two children, A
                            // holding two nodes and B holding one.
                            var temproots = new Dictionary<string, List<ADReousrceNode>>();
                            foreach (var tmpNode in tmpNodes)
                            {
                                List<ADReousrceNode> tmpNodeList;
                                // The first node of each domain creates its list and registers it;
                                // later nodes of that domain append to the same list.
                                if (!temproots.TryGetValue(tmpNode.Rootdomain, out tmpNodeList))
                                {
                                    tmpNodeList = new List<ADReousrceNode>();
                                    temproots.Add(tmpNode.Rootdomain, tmpNodeList);
                                }
                                tmpNodeList.Add(tmpNode);
                            }
                            foreach (var tmpRoot in temproots.Keys)
                            {
                                // The synthetic domain node uses the domain string as both its
                                // Name and its Guid.
                                var child = new ADReousrceNode();
                                child.Name = tmpRoot;
                                child.Guid = tmpRoot;
                                child.Child = temproots[tmpRoot].ToArray();
                                childNodes.Add(child);
                            }
                        }
                        else
                        {
                            m_Logger.DebugFormat("__{0}__: {1}: adResource is null", GetType().Name, MethodBase.GetCurrentMethod().Name);
                            // With no directory data the only child is the tip node built from the
                            // criteria and string table files.
                            childNodes.Add(GetADOUTipNode());
                        }

                        abstractRootNode.Name = m_AbstractRootName;
                        abstractRootNode.Guid = m_AbstractRootGuid;
                        // The root's Traversal is one more than its first child's, e.g. 2 when the
                        // tip node with Traversal 1 is the only child; in the grouped case it
                        // follows whatever Traversal the synthetic domain nodes carry.
                        abstractRootNode.Traversal = childNodes[0].Traversal + 1;
                        abstractRootNode.Child = childNodes.ToArray();
                        serHelper.CreateData(abstractRootNode);
                    }
                    else
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Parse Restful Parameter", GetType().Name, MethodBase.GetCurrentMethod().Name);
                        // A param that is not valid CriteriaParam JSON, or that has no Criteria,
                        // throws here or on the next line and is reported through the general
                        // catch as an internal error.
                        var restfulInputParam = JsonConvert.DeserializeObject<CriteriaParam>(param);
                        m_Logger.DebugFormat("__{0}__: {1}: AD OU Parent GUID = {2}", 
                                                           GetType().Name, 
                                                           MethodBase.GetCurrentMethod().Name, 
                                                           restfulInputParam.Criteria.ADResource);
                        // Children are fetched before the node itself; if this returns null the
                        // child list stays the empty list created above.
                        queryResult = dbConn.QueryADOUChildren(restfulInputParam.Criteria.ADResource);
                        if (queryResult != null)
                        {
                            m_Logger.DebugFormat("__{0}__: {1}: adResource is not null", 
                                                               GetType().Name, MethodBase.GetCurrentMethod().Name);
                            m_Logger.DebugFormat("__{0}__: {1}: adResource = {2}", 
                                                               GetType().Name, 
                                                               MethodBase.GetCurrentMethod().Name, 
                                                               queryResult.ToString());
                            childNodes = JsonConvert.DeserializeObject<List<ADReousrceNode>>(
                                queryResult[m_ADResourceParameterKey].ToString());
                        }

                        // Looks up the requested node so it can head the returned subtree; only
                        // element [0] of its result array is used.
                        queryResult = dbConn.QueryADOUNode(restfulInputParam.Criteria.ADResource);
                        // Resets to a blank node so that a null lookup still yields a root that
                        // carries the children fetched above.
                        abstractRootNode = new ADReousrceNode();
                        if (queryResult != null)
                        {
                            abstractRootNode = JsonConvert.DeserializeObject<
                                ADReousrceNode>(queryResult[m_ADResourceParameterKey][0].ToString());
                        }
                        abstractRootNode.Child = childNodes.ToArray();
                        serHelper.CreateData(abstractRootNode);
                    }
                    m_Logger.DebugFormat("__{0}__: {1}: Query AD OU Tree Successfully.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                }
                catch (SqlException exception)
                {
                    // SQL failures map to the OU tree query error code with "DB Error"; any other
                    // exception falls to the next catch and maps to InnerError with "Internal
                    // Error".
                    m_Logger.ErrorFormat("__{0}__: {1}: SQL Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                    serHelper.CreateMeta(new RestfulSQLExceptionService(SQLError.WCUARD_ERR_QUERY_OU_TREE,
                                                                        "DB Error"));
                }
                catch (Exception exception)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                    serHelper.CreateMeta(new RestfulInnerExceptionService(GeneralError.InnerError, "Internal Error"));
                }
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return JsonConvert.SerializeObject(serHelper.Response);
        }

        /// <summary>
        /// Query selected AD OU Tree Nodes' Count
        /// </summary>
        /// <param name="guidList"></param>
        /// <returns></returns>
        public int GetADOUSelectedTotalCount(string guidList)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            m_Logger.DebugFormat("__{0}__: {1}: guidList = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, guidList);
            var nodesCount = 0;
            // Opens its own PolicyDatabaseUtility, disposed by the using block; guidList is passed
            // to the database layer unparsed and the count comes entirely from it.
            using (PolicyDatabaseUtility dbConn = new PolicyDatabaseUtility())
            {
                try
                {
                    nodesCount = dbConn.GetADOUSelectedTotalCount(guidList);
                    m_Logger.DebugFormat("__{0}__: {1}: Query AD OU Tree Successfully.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                }
                catch (SqlException exception)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: SQL Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                    // throw; rethrows with the original stack trace, so the caller sees the
                    // database or other exception after it is logged; nothing is turned into
                    // metadata here, unlike QueryADOUTree.
                    throw;
                }
                catch (Exception exception)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                    throw;
                }
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return nodesCount;
        }

        /// <summary>
        /// Query selected AD OU Tree Nodes' Parents List
        /// </summary>
        /// <param name="guidList"></param>
        /// <returns></returns>
        public string GetADOUSelectedParentList(string guidList)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            m_Logger.DebugFormat("__{0}__: {1}: guidList = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, guidList);
            var parentsList = string.Empty;
            // Same pattern as the count query: guidList is passed through, failures are logged and
            // rethrown, and the empty string above is replaced by the database result on success.
            using (PolicyDatabaseUtility dbConn = new PolicyDatabaseUtility())
            {
                try
                {
                    parentsList = dbConn.GetADOUSelectedParentList(guidList);
                    m_Logger.DebugFormat("__{0}__: {1}: Query AD OU Tree Successfully.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                }
                catch (SqlException exception)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: SQL Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                    throw;
                }
                catch (Exception exception)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                    throw;
                }
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return parentsList;
        }

        /// <summary>
        /// Refine selected AD OU Tree Nodes' GUID List
        /// </summary>
        /// <param name="guidList"></param>
        /// <returns></returns>
        public string RefineADOUGuidList(string guidList)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            m_Logger.DebugFormat("__{0}__: {1}: guidList = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, guidList);
            var refinedGuidList = string.Empty;
            // Returns the database layer's refined form of guidList; RefineSelectedADOUInfo calls
            // the same query and wraps the result.
            using (PolicyDatabaseUtility dbConn = new PolicyDatabaseUtility())
            {
                try
                {
                    refinedGuidList = dbConn.RefineADOUGuidList(guidList);
                    m_Logger.DebugFormat("__{0}__: {1}: Query AD OU Tree Successfully.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                }
                catch (SqlException exception)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: SQL Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                    throw;
                }
                catch (Exception exception)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                    throw;
                }
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return refinedGuidList;
        }

        public ADResource RefineSelectedADOUInfo(string guidList)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            m_Logger.DebugFormat("__{0}__: {1}: guidList = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, guidList);
            // Stores the refined GUID list as Folder; every other ADResource member is left as the
            // constructor set it.
            var selectedADOU = new ADResource();
            using (PolicyDatabaseUtility dbConn = new PolicyDatabaseUtility())
            {
                try
                {
                    selectedADOU.Folder = dbConn.RefineADOUGuidList(guidList);
                    m_Logger.DebugFormat("__{0}__: {1}: Query AD OU Tree for SelectedOuGuidList Successfully.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                    m_Logger.DebugFormat("__{0}__: {1}: SelectedOuGuidList = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, selectedADOU.Folder);
                }
                catch (SqlException exception)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: SQL Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                    throw;
                }
                catch (Exception exception)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                    throw;
                }
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return selectedADOU;
        }

        public ADResourceMisc RefineSelectedADOUInfoMisc(string guidList)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            m_Logger.DebugFormat("__{0}__: {1}: guidList = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, guidList);
            var selectedADOU = new ADResourceMisc();

            // Both queries share one connection and run in order, count then parents; if the count
            // query throws, the parents query is skipped and the exception propagates after
            // logging.
            using (PolicyDatabaseUtility dbConn = new PolicyDatabaseUtility())
            {
                try
                {
                    selectedADOU.Count = dbConn.GetADOUSelectedTotalCount(guidList);
                    m_Logger.DebugFormat("__{0}__: {1}: Query AD OU Tree for SelectedNodesCount Successfully.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                    m_Logger.DebugFormat("__{0}__: {1}: SelectedNodesCount = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, selectedADOU.Count.ToString());

                    selectedADOU.Parents = dbConn.GetADOUSelectedParentList(guidList);
                    m_Logger.DebugFormat("__{0}__: {1}: Query AD OU Tree for Parents Successfully.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                    m_Logger.DebugFormat("__{0}__: {1}: Parents = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, selectedADOU.Parents);
                }
                catch (SqlException exception)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: SQL Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                    throw;
                }
                catch (Exception exception)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                    throw;
                }
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return selectedADOU;
        }

        #region Dispose Implementation.
        public void Dispose()
        {
            // SuppressFinalize after a full dispose stops the finalizer from running
            // Dispose(false) later.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the shared PolicyDatabaseUtility; the flag makes repeated calls harmless.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes second and later calls return at once, so the shared utility is
            // disposed at most once.
            if (m_disposed)
            {
                return;
            }
            // Only a call from Dispose() releases the shared utility; from the finalizer the
            // managed object is left alone, because it may already have been finalized.
            if (disposing && m_PolicyDBUtil != null)
            {
                m_PolicyDBUtil.Dispose();
            }
            m_disposed = true;
        }
        #endregion Dispose Implementation.

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        ~PolicyDataProvider() 
        {
            // Runs Dispose(false), which skips the shared utility and only sets the disposed flag.
            Dispose(false);
        }

        /// <summary>
        /// Validates the product id, then deletes mappings through the shared m_PolicyDBUtil and
        /// returns a serialized GeneralMetaRoot; call it before disposing the provider, since
        /// Dispose releases that utility.
        /// </summary>
        public string DeletePolicyResourceMapping(Policy_PolicyResourceMapping policyresourcemapping,CALLEDOR_MembershipUser objUser)
        {
            {
                m_Logger.DebugFormat("__WebAPIPolicyUtility__: >>>> Enter {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);

                GeneralMetaRoot generalMetaRoot = new GeneralMetaRoot();
                //check whether mappingdetail.productid is valaid
                float num;
                // productId must parse as a float, e.g. "15" or "1.5" passes, while "abc", empty
                // or null yields WCUARD_ERR_PARM_INVALID without touching the database.
                if (!float.TryParse(policyresourcemapping.mappingDetail.productId, out num))
                {
                    m_Logger.DebugFormat("__WebAPIPolicyUtility__: {0}, Wrong product Id {1}", MethodBase.GetCurrentMethod().Name, policyresourcemapping.mappingDetail.productId);
                    GeneralError errorMsg = GeneralError.WCUARD_ERR_PARM_INVALID;
                    generalMetaRoot.meta = ReturnCodeUtility.CreateMeta(errorMsg);
                }
                else
                {
                    // The log joins resourcesIdList with commas, e.g. ids 3 and 7 are written as
                    // "3,7".
                    m_Logger.DebugFormat("__WebAPIPolicyUtility__: {0}, productId : {1}, resourceId : {2}", MethodBase.GetCurrentMethod().Name, policyresourcemapping.mappingDetail.productId, string.Join(",", policyresourcemapping.mappingDetail.resourcesIdList.ToArray()));

                    // The returned GeneralError, success or failure, becomes metadata through
                    // ReturnCodeUtility; exceptions thrown by the delete are not caught here and
                    // reach the caller.
                    GeneralError errorResult = m_PolicyDBUtil.DeletePolicyWcuResourceMappingByResourceId(policyresourcemapping, objUser);
                    generalMetaRoot.meta = ReturnCodeUtility.CreateMeta(errorResult);

                }
                //return response
                string result = Newtonsoft.Json.JsonConvert.SerializeObject(generalMetaRoot);
                m_Logger.DebugFormat("__WebAPIPolicyUtility__: >>>> Leave {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);
                return result;
            }

        }

    }
}
