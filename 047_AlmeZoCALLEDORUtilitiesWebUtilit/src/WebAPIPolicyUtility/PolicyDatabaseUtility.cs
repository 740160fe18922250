/*
 * Gives a policy web API access to Active Directory OU data and policy resource mappings stored in
 * SQL Server. The constructor opens the base class's connection. The OU lookups either hand
 * ConnectionString to an ADTreeUtility, or add one parameter and run a table-valued function
 * through ExecuteSqlReaderWithObject, keeping only the first row mapped onto a small row class.
 * Empty count and list results are swapped for values from the NullAdResourceMisc or
 * NullADResource model classes. The delete method opens its own SqlConnection, runs a stored
 * procedure, writes an audit entry once the connection is open, and turns exceptions into
 * GeneralError codes; the JSON and row models follow the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIMemberShipProvider;
using MembershipProvider = AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIMemberShipProvider.ActiveDirectoryWebProvider;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility;
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIPolicyUtility
{
    /// <summary>
    /// Inherits ConnectionString, OpenConnection, AddSqlParameter, ExecuteSqlReaderWithObject and
    /// Dispose from RestfulDatabaseUtility; because the constructor opens a connection, an instance
    /// should be disposed, or the finalizer at the end passes false to Dispose.
    /// </summary>
    public class PolicyDatabaseUtility : RestfulDatabaseUtility
    {
        private readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof(PolicyDatabaseUtility)); // Just a logger for PolicyDatabaseUtility
        /// <summary>
        /// Applied only as CommandTimeout on the stored-procedure call in the delete method; the
        /// table-valued function queries do not receive it.
        /// </summary>
        private const int SQL_TIMEOUT = 30; // in second

        /// <summary>
        /// Constructor
        /// </summary>
        public PolicyDatabaseUtility()
            : base()
        {
            // The catch only rethrows, so a failure in OpenConnection escapes the constructor and
            // the caller gets no instance.
            try
            {
                OpenConnection();
            }
            catch (Exception)
            {

                throw;
            }
        }
        #region Public

        #region OUList

        /// <summary>
        /// Query adou node by guid
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public Newtonsoft.Json.Linq.JObject QueryADOUNode(string guid)
        {
            m_logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            // The tree helper is built on each call from the connection string, not from the
            // connection the constructor opened.
            AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.ADTreeUtility objActiveDirectoryUtility = new AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.ADTreeUtility(
              ConnectionString);
            Newtonsoft.Json.Linq.JObject queryResult = null;
            try
            {
                queryResult = objActiveDirectoryUtility.FindADNode(guid);
            }
            catch (Exception)
            {

                // Rethrows without logging, unlike the SQL-based methods, which log the exception
                // first.
                throw;
            }
            //reult count
            if (queryResult != null)
            {
                m_logger.DebugFormat("__{0}__: {1}: AD Query result = {2}: ", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, queryResult.ToString());
            }
            else
            {
                m_logger.DebugFormat("__{0}__: {1}: No Query result ", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            m_logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return queryResult;

        }
        /// <summary>
        /// Query adou childs guid
        /// </summary>
        /// <param name="parentGuid"></param>
        /// <returns></returns>
        public Newtonsoft.Json.Linq.JObject QueryADOUChildren(string parentGuid = null)
        {
            m_logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            Newtonsoft.Json.Linq.JObject queryResult = null;
            AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.ADTreeUtility objActiveDirectoryUtility = new AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.ADTreeUtility(
                ConnectionString);
            try
            {
                // parentGuid defaults to null and is passed on unchanged, so FindChildOUs decides
                // what a null parent selects.
                queryResult = objActiveDirectoryUtility.FindChildOUs(parentGuid);
            }
            catch (Exception)
            {

                throw;
            }
            //reult count
            if (queryResult != null)
            {
                m_logger.DebugFormat("__{0}__: {1}: AD Query result = {2}: ", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, queryResult.ToString());
            }
            else
            {
                m_logger.DebugFormat("__{0}__: {1}: No Query result ", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            m_logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return queryResult;

        }
        /// <summary>
        /// Get selected ou member count
        /// </summary>
        /// <param name="guidList"></param>
        /// <returns></returns>
        public int GetADOUSelectedTotalCount(string guidList)
        {
            m_logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            // Zero doubles as the "no result" marker checked after the query.
            int totalCount = 0;
            // Sums the Traversal column over every row the function returns for the list,
            // producing one row whose alias matches the TotalTraversal property of the row class.
            string cmdText = @"SELECT SUM(Traversal) AS TotalTraversal FROM dbo.fn_AD_GetOUTravsersalByGuid(@OUGuidList)";
            try
            {
                // The whole GUID list travels as a single NVarChar value and the SQL function
                // splits it; the parameter must be added before ExecuteSqlReaderWithObject runs
                // the text that refers to @OUGuidList.
                this.AddSqlParameter("OUGuidList", System.Data.SqlDbType.NVarChar, guidList);
                List<fn_AD_GetOUTravsersalByGuid> objSelectedTotalCount = this.ExecuteSqlReaderWithObject<fn_AD_GetOUTravsersalByGuid>(
                    cmdText, System.Data.CommandType.Text, true);
                m_logger.DebugFormat("__{0}__: {1}: Query fn_AD_GetOUParentListStringByOUGuidListString's result = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, objSelectedTotalCount.FirstOrDefault().TotalTraversal);
                // Only the first row is read; the SUM query yields one row.
                totalCount = objSelectedTotalCount.FirstOrDefault().TotalTraversal;
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("__{0}__: {1}: Exception = {2} ", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                throw;
            }
            //reult count
            if (totalCount != 0)
            {
                m_logger.DebugFormat("__{0}__: {1}: AD Query result = {2} ", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, totalCount.ToString());
            }
            else
            {
                m_logger.DebugFormat("__{0}__: {1}: No Query result ", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                // NullAdResourceMisc never sets Count, so it keeps the 0 from ADResourceMisc; a
                // sum of 0 reaches this branch and still returns 0, with only the log line
                // differing.
                NullAdResourceMisc objNullMisc = new NullAdResourceMisc();
                totalCount = objNullMisc.Count;
            }
            m_logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return totalCount;
        }
        /// <summary>
        /// Get selected ou list
        /// </summary>
        /// <param name="guidList"></param>
        /// <returns></returns>
        public string GetADOUSelectedParentList(string guidList)
        {
            m_logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            string totalParentList = string.Empty;
            // The function returns the parent GUIDs as one string in a GUID column, so a single
            // row carries the whole list.
            string cmdText = @"SELECT GUID FROM dbo.fn_AD_GetOUParentListStringByOUGuidListString(@OUGuidList)";
            try
            {
                this.AddSqlParameter("OUGuidList", System.Data.SqlDbType.NVarChar, guidList);
                List<fn_AD_GetOUParentListStringByOUGuidListString> objSelectedParentList = this.ExecuteSqlReaderWithObject<fn_AD_GetOUParentListStringByOUGuidListString>(
                    cmdText, System.Data.CommandType.Text, true);
                m_logger.DebugFormat("__{0}__: {1}: Query fn_AD_GetOUParentListStringByOUGuidListString's result = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, objSelectedParentList.FirstOrDefault().GUID);
                totalParentList = objSelectedParentList.FirstOrDefault().GUID;
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("__{0}__: {1}: Exception = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                throw;
            }
            //reult count
            if (!string.IsNullOrEmpty(totalParentList))
            {
                m_logger.DebugFormat("__{0}__: {1}: AD Query result = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, totalParentList);
            }
            else
            {
                m_logger.DebugFormat("__{0}__: {1}: No Query result ", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                NullAdResourceMisc objNullMisc = new NullAdResourceMisc();
                // The fallback is the fixed GUID string set in the NullAdResourceMisc constructor.
                totalParentList = objNullMisc.Parents;
            }
            m_logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return totalParentList;
        }
        /// <summary>
        /// Refine the ou guid list
        /// </summary>
        /// <param name="guidList"></param>
        /// <returns></returns>
        public string RefineADOUGuidList(string guidList)
        {
            m_logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            string refineOUGuidList = string.Empty;
            // Same shape as the parent-list query: one NVarChar list in, the first row's GUID
            // string out.
            string cmdText = @"SELECT GUID FROM dbo.fn_AD_RefineOuGuidList(@OUGuidList)";
            try
            {
                this.AddSqlParameter("OUGuidList", System.Data.SqlDbType.NVarChar, guidList);
                List<fn_AD_RefineOuGuidList> objRefineOUList = this.ExecuteSqlReaderWithObject<fn_AD_RefineOuGuidList>(
                    cmdText, System.Data.CommandType.Text, true);
                m_logger.DebugFormat("__{0}__: {1}: Query fn_AD_RefineOuGuidList's result = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, objRefineOUList.FirstOrDefault().GUID);
                refineOUGuidList = objRefineOUList.FirstOrDefault().GUID;
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("__{0}__: {1}: Exception = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
                throw;
            }
            //reult count
            if (!string.IsNullOrEmpty(refineOUGuidList))
            {
                m_logger.DebugFormat("__{0}__: {1}: AD Query result = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, refineOUGuidList);
            }
            else
            {
                m_logger.DebugFormat("__{0}__: {1}: No Query result ", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                NullADResource objNullADResource = new NullADResource();
                // Falls back to the Folder value fixed by NullADResource, the same GUID string
                // that GetADOUSelectedParentList uses, but taken from a different model class.
                refineOUGuidList = objNullADResource.Folder;
            }
            m_logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return refineOUGuidList;
        }
        #endregion

        /// <summary>
        /// Delete the mapping of resources from one policy
        /// </summary>
        /// <returns></returns>
        public GeneralError DeletePolicyWcuResourceMappingByResourceId(Policy_PolicyResourceMapping policyresourcemapping, Confirguration.Membership.CALLEDOR_MembershipUser objUser)
        {
            // These log lines use a fixed class name instead of GetType, so a subclass would still
            // log as PolicyDatabaseUtility.
            m_logger.DebugFormat("__PolicyDatabaseUtility__: >>>> Enter {0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
            // Stays false unless the procedure returns without throwing; the finally block uses it
            // to record SUCCESS or FAIL in the audit log.
            bool isDelete = false;
            GeneralError result;
            try
            {
                // A separate connection scoped to this call; the using block closes it on every
                // path, including the rethrow below.
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    // Joins the ids with commas, e.g. ["a","b","c"] becomes "a,b,c". A null
                    // mappingDetail or resourcesIdList throws here, before the audit block is
                    // reached, and the outer catch turns it into ERROR_FAIL.
                    string resourceIdList_str = string.Join(",", policyresourcemapping.mappingDetail.resourcesIdList.ToArray());
                    conn.Open();
                    try
                    {
                        int intRecordCount = 0;
                        ///Execute query
                        using (var cmd = new SqlCommand("sp_Policy_DeletePolicyWcuResourceMappingByResourceIdList", conn))
                        {
                            m_logger.DebugFormat("__PolicyDatabaseUtility__: >>>> Execute sp_Policy_DeletePolicyWcuResourceMappingByResourceIdList : {0}", resourceIdList_str);
                            cmd.CommandType = System.Data.CommandType.StoredProcedure;
                            cmd.CommandTimeout = SQL_TIMEOUT;
                            // Both values are sent as VarChar, so the product id and the comma
                            // list are passed as plain strings.
                            cmd.Parameters.Add("@PRODUCTID", System.Data.SqlDbType.VarChar).Value = policyresourcemapping.mappingDetail.productId;
                            cmd.Parameters.Add("@RESOURCEID_LIST", System.Data.SqlDbType.VarChar).Value = resourceIdList_str;
                            var outputVal = cmd.Parameters.Add("@result", System.Data.SqlDbType.Int);
                            outputVal.Value = 0;
                            // ReturnValue direction makes @result receive the procedure's RETURN
                            // value rather than a result set, and the 0 assigned above is
                            // overwritten once the command runs.
                            outputVal.Direction = System.Data.ParameterDirection.ReturnValue;
                            cmd.ExecuteNonQuery();
                            // Read only after ExecuteNonQuery and used only in the log line below
                            // as the deleted count; it does not affect the returned code.
                            intRecordCount = (int)outputVal.Value;
                        }
                        m_logger.DebugFormat("__PolicyDatabaseUtility__: sp_Policy_DeletePolicyWcuResourceMappingByResourceIdList: Delete {0} records", intRecordCount.ToString());
                        isDelete = true;
                    }
                    catch (SqlException ex)
                    {
                        m_logger.ErrorFormat("__PolicyDatabaseUtility__: sp_Policy_DeletePolicyWcuResourceMappingByResourceIdList: {0}", ex.ToString());
                        // After logging, the rethrow runs the finally block, which records FAIL,
                        // and then reaches the outer SqlException catch, which returns
                        // ERROR_INTERNAL_ERROR. Other exceptions from the inner try skip this
                        // catch but still go through the finally block and end up as ERROR_FAIL.
                        throw;
                    }
                    finally
                    {
                        // Audit failures, including a null objUser, are logged and swallowed.
                        // Otherwise an exception thrown here would replace the one already in
                        // flight or turn a successful delete into an error code.
                        try
                        {
                            // The audit entry records the joined resource id string and the
                            // product id as its arguments.
                            AuditUtilityModule.AuditUserLog(ConnectionString, objUser.UserName, objUser.ADGroupName, objUser.UserGuid, enAuditEventID.Policy_DeleteResource, isDelete ? enUserOperationResult.SUCCESS : enUserOperationResult.FAIL, new string[] { resourceIdList_str, policyresourcemapping.mappingDetail.productId });
                        }
                        catch (Exception ex)
                        {
                            m_logger.ErrorFormat("__PolicyDatabaseUtility__: Insert AuditUserLog failed: {0}", ex.ToString());
                        }
                    }
                    // Reached only when nothing threw, so success is reported even if the
                    // procedure returned 0 deleted records.
                    result = GeneralError.ERROR_SUCCESS;
                }
            }
            catch (SqlException ex)
            {
                // SQL errors, whether from opening the connection or from the procedure, map to
                // ERROR_INTERNAL_ERROR.
                result = GeneralError.ERROR_INTERNAL_ERROR;
                m_logger.ErrorFormat("__PolicyDatabaseUtility__: sp_Policy_DeletePolicyWcuResourceMappingByResourceIdList : SQL Exception: {0}", ex.ToString());
            }
            catch (Exception ex)
            {
                // Any other failure, such as null mapping data or an invalid cast of the return
                // value, maps to ERROR_FAIL.
                result = GeneralError.ERROR_FAIL;
                m_logger.ErrorFormat("__PolicyDatabaseUtility__: {0} : Exception: {1}\n{2}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString(), ex.StackTrace);
            }
            m_logger.DebugFormat("__PolicyDatabaseUtility__: <<<< Leave {0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
            // Callers receive a GeneralError code and no exception for failures inside the try
            // blocks.
            return result;
        }

        #endregion
        ~PolicyDatabaseUtility()
        {
            // Passes false, the finalizer path of the dispose pattern, to the base Dispose.
            Dispose(false);
        }
    }   //end of class PolicyDatabaseUtility
}//end of namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIPolicyUtility

#region Model
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIPolicyUtility
{
    /// <summary>
    /// Has no JSON attributes, so the Criteria property serializes under its own name and wraps an
    /// ADResourceParam.
    /// </summary>
    public class CriteriaParam 
    {
        public ADResourceParam Criteria { get; set; }

        public CriteriaParam()
        {
        }
    }
    public class ADResourceParam
    {
        /// <summary>
        /// the name of the ad host
        /// </summary>
        public string ADResource { get; set; }
        public ADResourceParam()
        {

        }
    }
    /// <summary>
    /// A tree node for AD resources serialized with upper-case keys; Child nests further nodes of
    /// the same type.
    /// </summary>
    public class ADReousrceNode
    {
        /// <summary>
        /// the name of the ad resource 
        /// for example test_1
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "NAME")]
        public string Name { get; set; }
        /// <summary>
        /// the guid of the ad 
        /// for example E9CBF0CE-BEC7-4221-801B-F3A22503D8FD
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "GUID")]
        public string Guid { get; set; }
        /// <summary>
        /// the toatal user in the subtree of the ad instance
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "TRAVERSAL")]
        public int Traversal { get; set; }
        /// <summary>
        /// it contains all the child nodes of this ad instance
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "CHILD")]
        public ADReousrceNode[] Child { get; set; }
        /// <summary>
        /// the root node of the ad for whom the api is invoked
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "ROOTDOMAIN")]
        public string Rootdomain { get; set; }

        /// <summary>
        /// Sets defaults so a new node serializes with empty NAME and GUID, TRAVERSAL 0 and CHILD
        /// as an empty array; Rootdomain is left null.
        /// </summary>
        public ADReousrceNode()
        {
            Name = string.Empty;
            Guid = string.Empty;
            Traversal = 0;
            Child = new List<ADReousrceNode>().ToArray();

        }
    }
    /// <summary>
    /// Adds HYPERLINK to the node's JSON, defaulting to an empty string.
    /// </summary>
    public class ADReousrceTipNode : ADReousrceNode
    {
        /// <summary>
        /// the hyperlink with the ou resource node
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "HYPERLINK")]
        public string Hyperlink { get; set; }
        public ADReousrceTipNode()
        {
            Hyperlink = string.Empty;
        }
    }
    /// <summary>
    /// Serializes Folder under the lower-case key "folder", and the constructor keeps it non-null.
    /// </summary>
    [Newtonsoft.Json.JsonObjectAttribute(Title = "ADResource")]
    public class ADResource
    {
        /// <summary>
        /// the ouguid of the select ad host n
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "folder")]
        public string Folder { get; set; }
        public ADResource()
        {
            Folder = string.Empty;
        }
    }
    /// <summary>
    /// Differs from ADResource only in its Folder value; RefineADOUGuidList returns that value when
    /// the function yields nothing.
    /// </summary>
    [Newtonsoft.Json.JsonObjectAttribute(Title = "ADResource")]
    public class NullADResource : ADResource
    {
        public NullADResource()
        {
            Folder = ("00000000-0000-0000-0000-000000000000");
        }
    }
    /// <summary>
    /// The JSON keys "halfChecked" and "counts" differ from the property names Parents and Count,
    /// so clients must use the attribute names.
    /// </summary>
    [Newtonsoft.Json.JsonObjectAttribute(Title = "ADResourceMisc")]
    public class ADResourceMisc
    {
        /// <summary>
        /// All the id of the ou who has been already selected.
        /// it is a complement for the folder. in combined with the folder, then backend can response the correct response
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "halfChecked")]
        public string Parents { get; set; }
        /// <summary>
        /// the user count of  the user subtree of the user who
        /// is selected now
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "counts")]
        public int Count { get; set; }
        public ADResourceMisc()
        {
            Parents = string.Empty;
            Count = 0;
        }
    }
    /// <summary>
    /// Overrides only Parents; Count keeps the base default of 0, which GetADOUSelectedTotalCount
    /// relies on in its fallback branch.
    /// </summary>
    [Newtonsoft.Json.JsonObjectAttribute(Title = "ADResourceMisc")]
    public class NullAdResourceMisc : ADResourceMisc
    {
        public NullAdResourceMisc()
        {
            Parents = ("00000000-0000-0000-0000-000000000000");
        }
    }
    /// <summary>
    /// Row class for fn_AD_RefineOuGuidList; its GUID property must match the column name selected
    /// in RefineADOUGuidList.
    /// </summary>
    public class fn_AD_RefineOuGuidList
    {
        public string GUID { get; set; }
        public fn_AD_RefineOuGuidList()
        {
            GUID = string.Empty;
        }
    }
    /// <summary>
    /// Row class whose GUID property matches the column selected from
    /// fn_AD_GetOUParentListStringByOUGuidListString.
    /// </summary>
    public class fn_AD_GetOUParentListStringByOUGuidListString
    {
        public string GUID { get; set; }
        public fn_AD_GetOUParentListStringByOUGuidListString()
        {
            GUID = string.Empty;
        }
    }
    /// <summary>
    /// Row class whose TotalTraversal property matches the alias given to SUM(Traversal) in
    /// GetADOUSelectedTotalCount.
    /// </summary>
    public class fn_AD_GetOUTravsersalByGuid
    {
        public int TotalTraversal { get; set; }
        public fn_AD_GetOUTravsersalByGuid()
        {
            TotalTraversal = 0;
        }
    }

    /// <summary>
    /// Binds a body of the form {"Data":{"ProductId":...,"ResourcesId":[...]}}; the constructors
    /// leave mappingDetail and resourcesIdList null when those keys are absent, and the delete
    /// method dereferences both.
    /// </summary>
    public class Policy_PolicyResourceMapping
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "Data")]
        public Policy_PolicyResourceMappingDetail mappingDetail { get; set; }
        public Policy_PolicyResourceMapping()
        {
        }
    }
    public class Policy_PolicyResourceMappingDetail
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "ProductId")]
        public string productId { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "ResourcesId")]
        public List<string> resourcesIdList { get; set; }
        public Policy_PolicyResourceMappingDetail()
        {
        }
    }
    /// <summary>
    /// Plain string fields with no JSON attributes, so they serialize as Result, ErrorCode and
    /// ErrorMsg.
    /// </summary>
    public class GeneralMeta
    {
        public string Result { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
        public GeneralMeta()
        {
        }
    }
    /// <summary>
    /// Wraps a GeneralMeta under the JSON key "Meta".
    /// </summary>
    public class GeneralMetaRoot
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "Meta")]
        public GeneralMeta meta { get; set; }
        public GeneralMetaRoot()
        {
        }
    }
}
#endregion
