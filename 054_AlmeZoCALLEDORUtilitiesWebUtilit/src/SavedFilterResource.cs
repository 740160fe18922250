/*
 * Handles a user's saved log search filters: listing them, saving by name, loading and running
 * one, and deleting, sharing or unsharing one. Each public method takes a string input (a user
 * GUID or a JSON request) and returns a JSON string. Failures are logged and turned into a
 * LogSearchError code inside a GeneralMeta built by ReturnCodeUtility.CreateMeta, so the methods
 * report errors in their output rather than throwing them. Saving relies on the ACL lookups in
 * getSavedFilterGUIDWithACL and isResourceAccessible to choose between updating and inserting.
 * Delete, share and unshare first look up the filter name, then act, then write an audit entry.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Web.Security;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.Logger;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility.DataModels;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility
{
    /// <summary>
    /// Uses m_connStrReader and m_stringTable from LogSearchCommon for every database call and
    /// every status message.
    /// </summary>
    public class SavedFilterResource : LogSearchCommon
    {
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(SavedFilterResource));

        public SavedFilterResource()
        {
            // Base setup runs in the constructor, so it has already happened before any public
            // method can be called.
            this.Initializer();
        }

        /// <summary>
        /// Asks the stored procedure how many grants match and returns true only for a count above
        /// zero. A SqlException is logged and leaves the result false, so a database error reads as
        /// no access.
        /// </summary>
        private bool isResourceAccessible(string user_guid, string res_guid, ResourceACLPermissionType permission)
        {
            bool ret = false;

            using (SqlConnection conn = new SqlConnection(m_connStrReader.GetConnectionString()))
            {
                using (SqlCommand cmd = new SqlCommand("sp_ACL_IsResourceAccessible", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@AccountGuid", SqlDbType.NVarChar, 36).Value = user_guid;
                    cmd.Parameters.Add("@ResourceGuid", SqlDbType.NVarChar, 36).Value = res_guid;
                    // "D" formats the enum as its underlying number in decimal, which the Int
                    // parameter then carries.
                    cmd.Parameters.Add("@Permission", SqlDbType.Int).Value = permission.ToString("D");

                    try
                    {
                        conn.Open();
                        //SuccessCount
                        int iCount = (int)cmd.ExecuteScalar();

                        if (iCount > 0)
                        {
                            ret = true;
                        }

                        m_log.Info(string.Format(" Result count : {0}", iCount.ToString()));
                    }
                    catch (SqlException e)
                    {
                        m_log.ErrorFormat("SQL Exception : guid= {0} , {1}", res_guid, e.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Fills a table from the stored procedure and maps every row into one list, choosing the
        /// entry type by the Sharable column. On an exception the meta holds SQLDBError or
        /// InternalError, and the list keeps any rows added before the failure.
        /// </summary>
        public string GetALLAdHocQueryProfiles(string connStr, string UserGUID, int SQL_TIMEOUT = 30)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}, userGUID={2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, UserGUID);

            SavedFiltersResponse response = new SavedFiltersResponse();
            SavedFiltersData data = new SavedFiltersData();
            GeneralMeta meta = null;
            data.SavedFilter = new List<SavedFilter>();
            
            LogSearchError errCode = LogSearchError.Success;

            using (SqlConnection conn = new SqlConnection(connStr))
            {
                try
                {
                    using (DataTable dtResult = new DataTable())
                    {
                        using (SqlCommand cmd = new SqlCommand("sp_LogSearch_ACL_GetAllAdHocQueryProfile", conn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.CommandTimeout = SQL_TIMEOUT;
                            cmd.Parameters.Add("@UserGuid", SqlDbType.Char, 36).Value = UserGUID;
                            conn.Open();
                            // Fill runs on the connection opened above, which stays open until the
                            // using block ends.
                            SqlDataAdapter da = new SqlDataAdapter(cmd);
                            da.Fill(dtResult);
                        }

                        m_log.DebugFormat("__WebAPILogSearchUtility__{0}: The count of saved filters is {1}.", System.Reflection.MethodBase.GetCurrentMethod().Name, dtResult.Rows.Count);
                        foreach (DataRow r in dtResult.Rows)
                        {
                            // Trim lets a padded value such as "-1 " still match. Rows marked "-1"
                            // become plain SavedFilter entries with no Shared value. All other
                            // rows become MyQueryFilter entries that keep the raw Sharable text,
                            // and both kinds share the same list.
                            if (r["Sharable"].ToString().Trim() == "-1")
                            {
                                SavedFilter filter = new SavedFilter();
                                filter.FilterID = r["FilterID"].ToString();
                                filter.FilterName = r["FilterName"].ToString();
                                filter.FilterType = r["FilterType"].ToString();
                                filter.CreatorName = r["CreatorName"].ToString();
                                data.SavedFilter.Add(filter);
                            }
                            else
                            {
                                MyQueryFilter filter = new MyQueryFilter();
                                filter.FilterID = r["FilterID"].ToString();
                                filter.FilterName = r["FilterName"].ToString();
                                filter.FilterType = r["FilterType"].ToString();
                                filter.Shared = r["Sharable"].ToString();
                                filter.CreatorName = r["CreatorName"].ToString();
                                data.SavedFilter.Add(filter);
                            }
                        }
                    }
                }
                catch (SqlException exp)
                {
                    m_log.ErrorFormat("__WebAPILogSearchUtility__: GetALLAdHocQueryProfiles: SQL Exception: {0}", exp.ToString());
                    errCode = LogSearchError.SQLDBError;
                }
                catch (Exception exp)
                {
                    m_log.ErrorFormat("__WebAPILogSearchUtility__: GetALLAdHocQueryProfiles: Exception: {0}\n{1}", exp.ToString(), exp.StackTrace);
                    errCode = LogSearchError.InternalError;
                }
            }
            // The meta is built after the connection scope closes, so it reflects whichever catch
            // ran, or Success if neither did.
            meta = ReturnCodeUtility.CreateMeta(errCode, this.m_stringTable, string.Empty);
            response.Data = data;
            response.Meta = meta;

            return Newtonsoft.Json.JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// The parameter is the user GUID itself, not JSON. It is passed straight through with a
        /// fixed 30-second command timeout.
        /// </summary>
        public string LoadAllAvaliableFilters(string strParm)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            var UserGUID = strParm;
            var result = this.GetALLAdHocQueryProfiles(m_connStrReader.GetConnectionString(), UserGUID, 30);

            m_log.DebugFormat("__WebAPILogSearchUtility__: <<<< Leave {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return result;
        }

        /// <summary>
        /// Saves a filter by name: when the user already has write access to a filter of that name
        /// it is updated in place, otherwise a new one is inserted. A failure returns
        /// InternalError in the meta.
        /// </summary>
        public string SaveFilterSetting(string strParm, CALLEDOR_MembershipUser m_user)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            var strResult = string.Empty;
            var ecCode = LogSearchError.Success;
            var response = new SaveSavedFilterResponse();
            response.Data = new SaveSavedFilterData();

            try
            {
                // Malformed JSON, or input that yields null, throws here and ends in the
                // InternalError path below.
                var strVptr = (Search_Request) Newtonsoft.Json.JsonConvert.DeserializeObject(strParm, typeof (Search_Request));

                QueryDocWrapper doc = null;
                var logSearch = new SearchLogResource(m_user);
                // If the name exists, update the existing query doc instead of insert a new one
                if(!String.IsNullOrEmpty(strVptr.FilterName))
                {
                    // When a name is given, any GUID sent by the client is replaced by the GUID of
                    // a same-named filter the user may write. If none exists the GUID becomes an
                    // empty string. Without a name, a client-supplied GUID is kept as sent.
                    strVptr.SavedFilterGUID =
                        getSavedFilterGUIDWithACL(m_user.UserGuid, strVptr.FilterName, ResourceACLPermissionType.Write);
                    m_log.DebugFormat("__WebAPILogSearchUtility__: getSavedFilterGUIDWithACL : {0}", strVptr.SavedFilterGUID);
                }

                // Must run after the lookup, because the document is composed from strVptr, which
                // now holds the resolved GUID.
                doc = logSearch.ComposeQueryDocument(m_user.UserGuid, strVptr);
                response.Data.FilterName = doc.Name;
                
                // If the name exists, update the existing query doc instead of insert a new one
                if (strVptr.SavedFilterGUID != null && strVptr.SavedFilterGUID.Length > 0)
                {
                    //Check if user has the write permission to the filter
                    if (isResourceAccessible(m_user.UserGuid, strVptr.SavedFilterGUID, ResourceACLPermissionType.Write) == true)
                    {
                        //Update the existing filter to DB.
                        logSearch.serializeDocumentToDB("update", doc);
                        // An update keeps the document's existing GUID as the returned ID, while
                        // an insert returns whatever ID serializeDocumentToDB produces.
                        response.Data.FilterID = doc.Guid;
                    }
                    else
                    {
                        //Insert the new query doc (since the user doesn't has the write permission to the filter)
                        response.Data.FilterID = logSearch.serializeDocumentToDB("insert", doc);
                    }
                }
                else
                {
                    //Insert the new query doc 
                    response.Data.FilterID = logSearch.serializeDocumentToDB("insert", doc);
                }
            }
            catch (Exception exp)
            {
                // Returns early with the failure meta, logged at debug level. FilterName may
                // already be set while FilterID stays null, and the leave trace is not written.
                ecCode = LogSearchError.InternalError;
                m_log.DebugFormat("__WebAPILogSearchUtility__:{0},Save filter setting failed. {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, exp.ToString());
                
                response.Meta = ReturnCodeUtility.CreateMeta(ecCode, m_stringTable, string.Empty);
                return Newtonsoft.Json.JsonConvert.SerializeObject(response);
            }
            response.Meta = ReturnCodeUtility.CreateMeta(ecCode, m_stringTable, string.Empty);
            var strResponse = Newtonsoft.Json.JsonConvert.SerializeObject(response);

            m_log.DebugFormat("__WebAPILogSearchUtility__: <<<< Leave {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return strResponse;
        }

        // Return Resource with ACL checked
        private string getSavedFilterGUIDWithACL(string user_guid, string filter_name, ResourceACLPermissionType permission)
        {
            string result = string.Empty;

            using (SqlConnection conn = new SqlConnection(m_connStrReader.GetConnectionString()))
            {
                using (SqlCommand cmd = new SqlCommand(@"SELECT CV.CV_ID,R.Type FROM tb_CustomViews CV 
                                    INNER JOIN tb_ResourceACL R ON CV.CV_ID = R.ResourceGuid 
                                    WHERE ((R.Permission & @Permission) = @Permission) 
                                    AND  CV.CV_Name =@CV_Name 
                                    AND (R.AccountGuid IN (SELECT AccountGuid FROM tb_AccountRelation WHERE UserGuid = @AccountGuid) 
                                    OR AccountGuid = @AccountGuid)", conn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add("@AccountGuid", SqlDbType.NVarChar, 36).Value = user_guid;
                    // The parameter size is 64, so a longer name is cut to 64 characters before it
                    // is compared.
                    cmd.Parameters.Add("@CV_Name", SqlDbType.NVarChar, 64).Value = filter_name;
                    cmd.Parameters.Add("@Permission", SqlDbType.Int).Value = permission.ToString("D");

                    try
                    {
                        conn.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // Only the first row is read. The query has no ORDER BY, so when
                            // several rows match, which ID is returned is not fixed.
                            if (reader.Read())
                            {
                                result = reader["CV_ID"].ToString();
                            }
                        }
                    }
                    catch (SqlException e)
                    {
                        // A SqlException is logged and the empty string is returned, which
                        // SaveFilterSetting treats as no existing filter and inserts.
                        m_log.ErrorFormat("SQL Exception : filter_name= {0} , {1}", filter_name, e.Message);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Parses a FilterID, loads that saved query document for the user, and rebuilds the filter
        /// panel and search request from it. It then runs the query and adds the composed result
        /// table. Any exception yields an InternalError meta, with Data holding whatever was set
        /// before the failure.
        /// </summary>
        public string LoadFilterSetting(string strParm, CALLEDOR_MembershipUser m_user)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            var strResult = string.Empty;
            var ecCode = LogSearchError.Success;
            var exceedRecordsLimitation = false;
            var status = string.Empty;
            var logData = new LoadFilterOutputRoot();
            logData.Data = new LoadFilterOutputData();
            var logSearch = new SearchLogResource();
            try
            {
                var doc = new QueryDocWrapper();
                m_log.DebugFormat("__WebAPILogSearchUtility__: LoadUntranslatedSavedQueryDoc__ param {0}", strParm);
                var savedFilters = (SimpleInput)Newtonsoft.Json.JsonConvert.DeserializeObject(strParm, typeof(SimpleInput));
                doc = AdHocQuery.AdHocQuery.LoadUntranslatedSavedQueryDoc(m_user.UserGuid, savedFilters.FilterID, m_connStrReader);
                m_log.DebugFormat("__WebAPILogSearchUtility__[{0}.{1}]: Load saved query doc by ID. (UserGUID={2} , FilterID={3}, Name={4})", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, m_user.UserGuid, doc == null ? string.Empty : doc.Guid, doc == null ? string.Empty : doc.Name);
                var queryUtility = new LogQueryUtility(m_user);
                AllFilters filters;
                Search_Request filter;
                queryUtility.GenAllFiltersAndRequestFromDoc(doc, out filters, out filter);
                // Copies the hide flag from the filter set onto the request so that the returned
                // LogFilter carries it too.
                filter.HideAdvancedFilter = filters.HideAdvancedFilter;
                logData.Data.Filters = filters;
                logData.Data.LogFilter = filter;
                var resultTable = queryUtility.GenerateResultTable(doc);
                // A null result table only logs an error. DataTable stays unset and the meta still
                // reports Success, because ecCode is not changed here.
                if (null != resultTable)
                {
                    logData.Data.DataTable = queryUtility.ComposeLogSearchDataTable(filter, resultTable);
                    m_log.DebugFormat("__WebAPILogSearchUtility__:{0},queryUtility.ComposeLogSearchDataTable",
                        System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
                else
                {
                    m_log.ErrorFormat("__WebAPILogSearchUtility__:{0}, Log query result provider is null", System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
            catch (Exception exp)
            {
                m_log.ErrorFormat("__WebAPILogSearchUtility__:{0}, Load filter setting failed. {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, exp.ToString());
                ecCode = LogSearchError.InternalError;
            }

            if (exceedRecordsLimitation)
            {
                logData.Meta = ReturnCodeUtility.CreateMeta(LogSearchError.ExceedRecordsLimitation, m_stringTable, status);
            }
            else
            {
                logData.Meta = ReturnCodeUtility.CreateMeta(ecCode, m_stringTable, string.Empty);
            }

            var strResponse = Newtonsoft.Json.JsonConvert.SerializeObject(logData);
            m_log.DebugFormat("__WebAPILogSearchUtility__: <<<< Leave {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return strResponse;
        }

        /// <summary>
        /// Deletes a saved filter by ID and writes an audit entry with the outcome. The response is
        /// only the serialized meta, with no Data wrapper.
        /// </summary>
        public string DeleteFilterSetting(string strParm, CALLEDOR_MembershipUser m_user)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            var strResult = string.Empty;
            var ecCode = LogSearchError.Success;
            var input = (SimpleInput)Newtonsoft.Json.JsonConvert.DeserializeObject(strParm, typeof(SimpleInput));
            try
            {
                var bRet = false;
                // The name lookup also checks that the filter exists. A null name skips the delete
                // and is replaced by an empty string, which is used both for the audit entry and
                // to detect a bad ID.
                var queryName = AdHocQuery.AdHocQuery.GetQueryNameByID(input.FilterID, m_connStrReader);
                m_log.DebugFormat("__WebAPILogSearchUtility__: strParm:{0}", strParm);
                m_log.DebugFormat("__WebAPILogSearchUtility__: profileName:{0}", queryName);
                if (null != queryName)
                {
                    bRet = AdHocQuery.AdHocQuery.DeleteSavedQueryDoc(m_user.UserGuid, input.FilterID, ResourceACLType.ResourceType_Log, m_connStrReader);
                }
                else
                {
                    queryName = string.Empty;
                }
                
                // Outcome mapping: name found and delete succeeded gives Success; name found but
                // delete failed gives InternalError; no name gives IncorrectParameter. The audit
                // entry records the outcome in every case that reaches it.
                var result = enUserOperationResult.Success;
                if (!bRet)
                {
                    result = enUserOperationResult.Failure;
                    ecCode = LogSearchError.InternalError;

                    // checking Incorrect Parameter
                    if (queryName == string.Empty)
                    {
                        ecCode = LogSearchError.IncorrectParameter;
                    }
                }

                // audit log
                AuditUtilityModule.AuditUserLog(m_connStrReader.GetConnectionString(), m_user.UserName, m_user.ADGroupName, m_user.UserGuid, enAuditEventID.AuditLog_SavedFilter_Delete, result, new string[] { queryName });

            }
            catch (Exception exp)
            {
                ecCode = LogSearchError.InternalError;
                m_log.ErrorFormat("__WebAPILogSearchUtility__:{0}, Failed to delete filter setting. {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, exp.ToString());
            }

            // The meta alone is serialized as the whole response.
            var strResultResponse = Newtonsoft.Json.JsonConvert.SerializeObject(ReturnCodeUtility.CreateMeta(ecCode, m_stringTable, string.Empty));
            m_log.DebugFormat("__WebAPILogSearchUtility__: <<<< Leave {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return strResultResponse;
        }

        /// <summary>
        /// Shares a saved filter by ID using the same name-check, outcome mapping and audit flow as
        /// DeleteFilterSetting, recorded as a share event.
        /// </summary>
        public string ShareFilterSetting(string strParm, CALLEDOR_MembershipUser m_user)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            var strResult = string.Empty;
            var ecCode = LogSearchError.Success;
            var input = (SimpleInput)Newtonsoft.Json.JsonConvert.DeserializeObject(strParm, typeof(SimpleInput));
            try
            {
                var bRet = false;
                var queryName = AdHocQuery.AdHocQuery.GetQueryNameByID(input.FilterID, m_connStrReader);
                if (null != queryName)
                {
                    // Runs only when the ID resolved to a name; otherwise bRet stays false and the
                    // result maps to IncorrectParameter.
                    bRet = AdHocQuery.AdHocQuery.ShareSavedQueryByGuid(m_user.UserGuid, input.FilterID, ResourceACLType.ResourceType_Log, m_connStrReader);
                }
                else
                {
                    queryName = string.Empty;
                }
                var result = enUserOperationResult.Success;
                if (!bRet)
                {
                    result = enUserOperationResult.Failure;
                    ecCode = LogSearchError.InternalError;

                    // checking Incorrect Parameter
                    if (queryName == string.Empty)
                    {
                        ecCode = LogSearchError.IncorrectParameter;
                    }
                }
                // audit log
                AuditUtilityModule.AuditUserLog(m_connStrReader.GetConnectionString(), m_user.UserName, m_user.ADGroupName, m_user.UserGuid, enAuditEventID.AuditLog_SavedFilter_Share, result, new string[] { queryName });
            }
            catch (Exception exp)
            {
                ecCode = LogSearchError.InternalError;
                m_log.ErrorFormat("__WebAPILogSearchUtility__:{0}, Failed to share filter setting. {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, exp.ToString());
            }

            var strResultResponse = Newtonsoft.Json.JsonConvert.SerializeObject(ReturnCodeUtility.CreateMeta(ecCode, m_stringTable, string.Empty));
            m_log.DebugFormat("__WebAPILogSearchUtility__: <<<< Leave {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return strResultResponse;
        }

        /// <summary>
        /// Unshares a saved filter by ID using the same name-check, outcome mapping and audit flow
        /// as DeleteFilterSetting, recorded as an unshare event.
        /// </summary>
        public string UnshareFilterSetting(string strParm, CALLEDOR_MembershipUser m_user)
        {
            m_log.DebugFormat("__WebAPILogSearchUtility__: >>>> Enter {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            var strResult = string.Empty;
            var ecCode = LogSearchError.Success;

            var input = (SimpleInput)Newtonsoft.Json.JsonConvert.DeserializeObject(strParm, typeof(SimpleInput));
            try
            {
                var bRet = false;
                var queryName = AdHocQuery.AdHocQuery.GetQueryNameByID(input.FilterID, m_connStrReader);
                if (null != queryName)
                {
                    bRet = AdHocQuery.AdHocQuery.UnShareSavedQueryByGuid(m_user.UserGuid, input.FilterID,
                        ResourceACLType.ResourceType_Log, m_connStrReader);
                }
                else
                {
                    queryName = string.Empty;
                }
                // Success is recorded only when the name was found and UnShareSavedQueryByGuid
                // returned true. Any other path is audited as Failure.
                var result = enUserOperationResult.Success;
                if (!bRet)
                {
                    result = enUserOperationResult.Failure;
                    ecCode = LogSearchError.InternalError;

                    // checking Incorrect Parameter
                    if (queryName == string.Empty)
                    {
                        ecCode = LogSearchError.IncorrectParameter;
                    }
                }
                // audit log
                AuditUtilityModule.AuditUserLog(m_connStrReader.GetConnectionString(), m_user.UserName,
                    m_user.ADGroupName, m_user.UserGuid, enAuditEventID.AuditLog_SavedFilter_Unshare, result,
                    new string[] {queryName});
            }
            catch (Exception exp)
            {
                ecCode = LogSearchError.InternalError;
                m_log.ErrorFormat("__WebAPILogSearchUtility__:{0}, Failed to unshare filter setting. {1}",
                    System.Reflection.MethodBase.GetCurrentMethod().Name, exp.ToString());
            }

            // As in the other operations, the reply is only the serialized meta.
            var strResultResponse =
                Newtonsoft.Json.JsonConvert.SerializeObject(ReturnCodeUtility.CreateMeta(ecCode, m_stringTable, string.Empty));
            m_log.DebugFormat("__WebAPILogSearchUtility__: <<<< Leave {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return strResultResponse;
        }
    }
}
