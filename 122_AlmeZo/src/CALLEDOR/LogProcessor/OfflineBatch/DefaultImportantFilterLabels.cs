/*
 * Maintains the default "Important" inventory filters and their labels as one step of an AD sync
 * run. ScheduleDataSync is the entry point. It writes start and end entries to
 * tb_AD_UserSyncJournal around the work. First it rewrites the default filters returned by
 * sp_Inventory_GetDefaultFilters from the current Domain Admins groups and Domain Controllers OUs;
 * then, when that AD data exists, it creates the user and endpoint filters missing by their
 * localized names; finally it records the outcome in tb_ADServiceSetting and rebuilds the indexes
 * of the active tb_AD tables. All database access goes through the static connection pool, so
 * SetConnectionPool has to run before any instance call. Each filter is stored as a JSON criteria
 * string, whose inner object is kept as text, together with a SQL statement that returns distinct
 * GUIDs.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    /// <summary>
    /// Holds no per-instance state; every method uses the static pool and logger, so separate
    /// instances act on the same database.
    /// </summary>
    class DefaultImportantFilterLabels
    {
        private static log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(DefaultImportantFilterLabels));
        /// <summary>
        /// Shared by every instance and every method below; it stays null until SetConnectionPool
        /// runs.
        /// </summary>
        private static TmConnectionPool m_dbConnPool;
        /// <summary>
        /// Static, so one call sets the pool for all instances; a later call replaces it for every
        /// instance, including ones already in use.
        /// </summary>
        public static void SetConnectionPool(TmConnectionPool connPool)
		{
            m_dbConnPool = connPool;
            m_log.Info("DefaultImportantFilterLabels: Set connection pool.");
		}

        /// <summary>
        /// Returns true only when both journal writes succeed, no exception escapes and the index
        /// rebuild completes. A false result from either filter step only logs a warning and the
        /// run still counts as successful.
        /// </summary>
        public bool ScheduleDataSync()
        {
            bool bRet = false;

            m_log.InfoFormat("[DefaultImportantFilterLabels]: Enter ScheduleDataSync()");

            try
            {
                // Start marker (iMsgType 0, status 17). If it cannot be written, nothing else
                // runs: the failure path calls the tracking procedure, sets FailType 1 and returns
                // false.
                if (!WriteToADSyncJournal(0))
                {
                    UpdateCmdTrackingAndADSetting(false);
                    return false;
                }

                // Existing defaults are rewritten before new ones are inserted, so filters created
                // later in this same run never pass through the update step.
                if (!updateDefaultFilterLabels())
                {
                    m_log.WarnFormat("ScheduleDataSync: Fail to update original default filters");
                }

                // insertMissingFilterLabels returns false only when an existence check fails; its
                // other errors are rethrown and land in the catch below.
                if (!insertMissingFilterLabels())
                {
                    m_log.WarnFormat("ScheduleDataSync: Fail to add missing default filters");
                }

                // End marker; besides the journal row, it also sets m_AdUserSyncState to -99.
                if (!WriteToADSyncJournal(1))
                {
                    UpdateCmdTrackingAndADSetting(false);
                    return false;
                }

                // Success path: FailType 0 is stored and the command-tracking procedure is not
                // called.
                UpdateCmdTrackingAndADSetting();

                // ReBuildIndex rethrows its errors, so a rebuild failure reaches the catch after
                // success has already been recorded. The catch then adds a second end marker with
                // status -17, sets FailType back to 1 and the method returns false.
                ReBuildIndex();
                bRet = true;
            }
            catch (Exception _exception)
            {
                // With isSuccess false the status is -17; because iMsgType is 1, this also sets
                // m_AdUserSyncState just as a normal end does.
                WriteToADSyncJournal(1, false);
                UpdateCmdTrackingAndADSetting(false);
                m_log.ErrorFormat("[DefaultImportantFilterLabels] Exception occur, ex: {0}", _exception.ToString());
            }

            return bRet;
        }

        /// <summary>
        /// Creates each of the two default filters only when no filter with its localized name
        /// exists and the matching AD list is non-empty, then labels each created filter
        /// "Important". Returns false when an existence check fails and true otherwise. Any other
        /// exception is rethrown after the string table is released.
        /// </summary>
        private bool insertMissingFilterLabels()
        {
            m_log.DebugFormat("insertMissingFilterLabels: insertMissingFilterLabels() >>>");

            SystemConfigurationXmlWrapper systemConfiguration = new SystemConfigurationXmlWrapper(true);
            // The TMS language setting chooses which localized string table is loaded, so the
            // filter names looked up below, and the existence checks made on them, follow that
            // language.
            string strTmsLanguage = systemConfiguration.GetValueByParameterName("m_strTMS_Language");

            // The configuration wrapper is released as soon as the language is read; only the
            // string table stays open until the finally block.
            systemConfiguration.ClearResource();
            StringTableXmlWrapper stringTableXml = new StringTableXmlWrapper(strTmsLanguage);

            try
            {
                stringTableXml.LoadFromFile("StringTable.xml");
                string strDefaultUserFilter = stringTableXml.GetDisplayNameByID("User_Default_Important", "SLF_PRODUCT_TVCS", "UserCentralCriteriaInfo");
                string strDefaultEndpointFilter = stringTableXml.GetDisplayNameByID("Endpoint_Default_Important", "SLF_PRODUCT_TVCS", "UserCentralCriteriaInfo");

                bool bIsUserFilterExist = false;
                bool bIsEndpointFilterExist = false;

                // Every filter and label created here is owned by the local system account's GUID.
                Account account_obj = new Account(Config.ConnectionString);
                string localSyetemGUID = account_obj.GetLocalSystemAccount().Guid;

                // IsFilterExist matches on Name alone, so a filter of any owner or resource type
                // with this name counts as present and blocks creation.
                if (!IsFilterExist(strDefaultUserFilter, ref bIsUserFilterExist))
                {
                    m_log.ErrorFormat("Failed to check if default filter '{0}' is existed.", strDefaultUserFilter);
                    return false;
                }

                if (!IsFilterExist(strDefaultEndpointFilter, ref bIsEndpointFilterExist))
                {
                    m_log.ErrorFormat("Failed to check if default filter '{0}' is existed.", strDefaultEndpointFilter);
                    return false;
                }

                // A failed group lookup returns an empty list. A database error there therefore
                // means no filter is created, and no error is reported.
                if (!bIsUserFilterExist)
                {
                    ArrayList adGroupDomainAdmin = GetAllADGroupDomainAdmins();
                    if (adGroupDomainAdmin.Count > 0)
                    {
                        string strAdvSearchName = strDefaultUserFilter;

                        string strResourceType = "UserResource";
                        // Example with groups g1 and g2: SELECT DISTINCT GUID FROM (SELECT
                        // UserGuid AS GUID FROM v_AD_GroupMember WITH(NOLOCK) WHERE
                        // ((v_AD_GroupMember.GroupGuid = 'g1') OR (v_AD_GroupMember.GroupGuid =
                        // 'g2'))) AS SearchTemp. The count check above guarantees at least one
                        // condition, so the WHERE clause is never empty.
                        string strSQLStmt = "SELECT DISTINCT GUID FROM (SELECT UserGuid AS GUID FROM v_AD_GroupMember WITH(NOLOCK) WHERE (";
                        JArray adGroupDomainAdminNameArray = new JArray();

                        for (int i = 0; i < adGroupDomainAdmin.Count; i++)
                        {
                            if (i > 0)
                            {
                                strSQLStmt += " OR ";
                            }
                            // Doubling single quotes keeps a value such as a'b inside the string
                            // literal as a''b.
                            strSQLStmt += "(v_AD_GroupMember.GroupGuid = '" + adGroupDomainAdmin[i].ToString().Replace("'", "''") + "')";

                            // Each group becomes a one-element array, giving [["g1"],["g2"]];
                            // updateDefaultFilterLabels flattens this shape back into a plain
                            // list.
                            JArray item= new JArray();
                            item.Add(adGroupDomainAdmin[i].ToString()); //id or guid
                            adGroupDomainAdminNameArray.Add(item);
                        }
                        strSQLStmt += ")) AS SearchTemp";

                        JObject advU_ADGroup = new JObject();
                        advU_ADGroup["AdvU_ADGroup"] = adGroupDomainAdminNameArray;
                        JObject advSearcResource = new JObject();
                        // The inner object is stored as its text rather than as a nested object,
                        // so the saved JSON looks like
                        // {"AdvSearchResource":"{\"AdvU_ADGroup\":[[\"g1\"]]}"} and readers must
                        // parse it twice.
                        advSearcResource.Add("AdvSearchResource",advU_ADGroup.ToString());
                        string strJSONStmt = advSearcResource.ToString();
                        m_log.InfoFormat("UserResource strCriteriasJSON {0}, strCriteriasSQL {1}", strJSONStmt, strSQLStmt);

                        string strAdvSearchID = "";
                        // The ref argument receives the procedure's @strNewID output, which the
                        // next line uses as the label's ItemID. This call order is what ties the
                        // label to the filter just created.
                        InsertIntoInventoryAdvanceSearch(1, localSyetemGUID, strAdvSearchName, strResourceType, strJSONStmt, strSQLStmt, null, ref strAdvSearchID);
                        InserIntoInventoryLabel("Important", "Important", strAdvSearchID, 1, strResourceType, localSyetemGUID);
                    }
                }

                if (!bIsEndpointFilterExist)
                {
                    ArrayList adOUDomainControllers = GetAllADOUDomainControllers();
                    if (adOUDomainControllers.Count > 0)
                    {
                        //create new default filter                            
                        string strAdvSearchName = strDefaultEndpointFilter;

                        string strResourceType = "EndpointResource";

                        JObject advE_ADLocation = new JObject();
                        // Example with domains d1 and d2: SELECT DISTINCT GUID FROM (SELECT GUID
                        // AS GUID FROM fn_Inventory_SearchEndpointByAD('d1', 'Domain Controllers')
                        // UNION SELECT GUID AS GUID FROM fn_Inventory_SearchEndpointByAD('d2',
                        // 'Domain Controllers')) AS SearchTemp.
                        string strSQLStmt = "SELECT DISTINCT GUID FROM (";
                        JArray adOUDomainControllerArray = new JArray();
                        for (int i = 0; i < adOUDomainControllers.Count; i++)
                        {
                            if (i > 0)
                            {
                                strSQLStmt += " UNION ";
                            }
                            strSQLStmt += "SELECT GUID AS GUID FROM fn_Inventory_SearchEndpointByAD('" + adOUDomainControllers[i].ToString().Replace("'", "''") + "', 'Domain Controllers')";
                            // Each entry pairs the domain with the fixed OU name, e.g.
                            // [["d1","Domain Controllers"],["d2","Domain Controllers"]], matching
                            // the arguments passed to the function above.
                            JArray item = new JArray();
                            item.Add(adOUDomainControllers[i].ToString());
                            item.Add("Domain Controllers");
                            adOUDomainControllerArray.Add(item);
                        }
                        strSQLStmt += ") AS SearchTemp";
                        
                        advE_ADLocation["AdvE_ADLocation"] = adOUDomainControllerArray;
                        
                        JObject advSearcResource = new JObject();
                        advSearcResource.Add("AdvSearchResource", advE_ADLocation.ToString());
                        string strJSONStmt = advSearcResource.ToString();

                        m_log.InfoFormat("EndpointResource strCriteriasJSON {0}, strCriteriasSQL {1}", strJSONStmt, strSQLStmt);
                        string strAdvSearchID = "";
                        InsertIntoInventoryAdvanceSearch(1, localSyetemGUID, strAdvSearchName, strResourceType, strJSONStmt, strSQLStmt, null, ref strAdvSearchID);
                        InserIntoInventoryLabel("Important", "Important", strAdvSearchID, 1, strResourceType, localSyetemGUID);
                    }
                }
            }
            catch (Exception _exception)
            {
                // Rethrown so that ScheduleDataSync's catch records the failure; the finally block
                // still releases the string table first.
                throw _exception;
            }
            finally
            {
                if (stringTableXml != null)
                {
                    stringTableXml.ClearResource();
                }
            }

            m_log.DebugFormat("insertMissingFilterLabels: insertMissingFilterLabels() <<<");

            return true;
        }

        /// <summary>
        /// Rewrites the criteria of each default filter returned by GetUnchangedDefaultFilters.
        /// User filters are rebuilt from the current Domain Admins groups and endpoint filters from
        /// the current Domain Controllers OUs. Rows of other resource types, or whose AD list is
        /// empty, are left untouched. Returns false only when the filter list cannot be read.
        /// </summary>
        private bool updateDefaultFilterLabels()
        {
            m_log.DebugFormat("updateDefaultFilterLabels: updateDefaultFilterLabels() >>>");

            AdvSearchListData data = new AdvSearchListData();

            if (!GetUnchangedDefaultFilters(ref data))
            {
                m_log.ErrorFormat("Failed to get or cannot find TMCM system default customer filters.");
                return false;
            }

            if (data.lists.Count > 0)
            {
                for (int i = 0; i < data.lists.Count; i++)
                {
                    m_log.InfoFormat("Processing {0}: adv_search_id {1}, user_guid {2}, resource_type {3}", i, data.lists[i].adv_search_id, data.lists[i].user_guid, data.lists[i].resource_type);

                    // Both AD lists are read again for every row, each through its own pooled
                    // connection, so each filter reflects the database at the moment it is
                    // processed.
                    ArrayList adOUDomainControllers = GetAllADOUDomainControllers();
                    ArrayList adGroupDomainAdmin = GetAllADGroupDomainAdmins();

                    // The resource type is compared case-sensitively, so only the exact strings
                    // UserResource and EndpointResource are handled.
                    if (data.lists[i].resource_type.Equals("UserResource") && adGroupDomainAdmin.Count > 0)
                    {
                        m_log.InfoFormat("Begin UserResource processing");

                        JObject AdvUser = new JObject();

                        string strUserGuid = data.lists[i].user_guid;
                        string strAdvSearchId = data.lists[i].adv_search_id;
                        AdvUser["ResourceType"] = "UserResource";

                        // Built the same way as in insertMissingFilterLabels, so an updated filter
                        // ends up with the same SQL and JSON shape as a newly created one.
                        string strSQLStmt = "SELECT DISTINCT GUID FROM (SELECT UserGuid AS GUID FROM v_AD_GroupMember WITH(NOLOCK) WHERE (";
                        JArray adGroupDomainAdminGuidOrIDArray = new JArray();
                        JArray adGroupDomainAdminNameArray = new JArray();

                        for (int j = 0; j < adGroupDomainAdmin.Count; j++)
                        {
                            if (j > 0)
                            {
                                strSQLStmt += " OR ";
                            }
                            strSQLStmt += "(v_AD_GroupMember.GroupGuid = '" + adGroupDomainAdmin[j].ToString().Replace("'", "''") + "')";
                            // Flat list of the current group IDs, used after the update to adjust
                            // AD group processing; the nested array beside it goes into the JSON.
                            adGroupDomainAdminGuidOrIDArray.Add(adGroupDomainAdmin[j].ToString());
                            
                            JArray item = new JArray();
                            item.Add(adGroupDomainAdmin[j].ToString()); //id or guid
                            adGroupDomainAdminNameArray.Add(item);                            
                        }
                        strSQLStmt += ")) AS SearchTemp";

                        JObject advU_ADGroup = new JObject();
                        advU_ADGroup["AdvU_ADGroup"] = adGroupDomainAdminNameArray;
                        AdvUser["AdvSearchResource"] = advU_ADGroup;

                        JObject advSearcResource = new JObject();
                        // Casting back and calling ToString stores the inner object as text, which
                        // gives the same nested-string JSON shape as a new filter.
                        advSearcResource.Add("AdvSearchResource", ((JObject)(AdvUser["AdvSearchResource"])).ToString());
                        string strJSONStmt = advSearcResource.ToString();

                        m_log.InfoFormat("strCriteriasJSON {0}, strCriteriasSQL {1}", strJSONStmt, strSQLStmt);

                        // An empty new name with non-empty JSON makes UpdateInventoryAdvanceSearch
                        // send @bOnlyUpdateName = false, so the full criteria update is taken
                        // rather than a rename.
                        string strNewName =  "";

                        string strCacheSQLStmt = "";
                        string strAdvSearchName = "";
                        int triggerBy = 1;

                        UpdateInventoryAdvanceSearch(triggerBy, strUserGuid, strAdvSearchId, strNewName, strJSONStmt, strSQLStmt, strCacheSQLStmt, ref strAdvSearchName);

                        JArray qobjQueryJarrayUnionAdGroup= new JArray();
                        // Reads the group IDs saved before this update from json_stmt, which was
                        // fetched earlier and still holds the old criteria. The text is parsed
                        // twice because AdvSearchResource holds JSON as a string:
                        // {"AdvSearchResource":"{\"AdvU_ADGroup\":[[\"g1\"],[\"g2\"]]}"} yields g1
                        // and g2. A stored value without these keys throws, and the run ends in
                        // ScheduleDataSync's catch.
                        foreach (var val in (JArray)JsonConvert.DeserializeObject<JObject>(JsonConvert.DeserializeObject<JObject>(data.lists[i].json_stmt)["AdvSearchResource"].ToString())["AdvU_ADGroup"])
                        {
                            foreach (JValue item in ((JArray)val))
                            {
                                qobjQueryJarrayUnionAdGroup.Add(item);
                            }
                        }
                        m_log.InfoFormat("arrGUID {0}, arrDelGUID {1}", adGroupDomainAdminGuidOrIDArray.ToString(), qobjQueryJarrayUnionAdGroup.ToString());
                        // Old IDs are passed as the list to decrease and current IDs as the list
                        // to add, and the add runs first. With old [g1] and current [g1, g2], g1
                        // and g2 are added and then g1 is decreased. Whatever this returns, the
                        // loop goes on to the next row.
                        dealwithEditTheADGroup(qobjQueryJarrayUnionAdGroup, adGroupDomainAdminGuidOrIDArray);

                        m_log.InfoFormat("End UserResource processing");
                    }
                    else if (data.lists[i].resource_type.Equals("EndpointResource") && adOUDomainControllers.Count > 0)
                    {
                        m_log.InfoFormat("Begin EndpointResource processing");

                        JObject AdvEndpoint = new JObject();

                        // user_guid comes from the row's Creator column, so this is the filter
                        // owner's GUID, passed on as @strUserGUID.
                        string strEndpointGuid = data.lists[i].user_guid;
                        string strAdvSearchId = data.lists[i].adv_search_id;
                        AdvEndpoint["ResourceType"] = "EndpointResource";

                        // Same UNION form as in insertMissingFilterLabels; this branch makes no AD
                        // group adjustment after its update.
                        string strSQLStmt = "SELECT DISTINCT GUID FROM (";
                        JArray adOUDomainControllerGuidOrIDArray = new JArray();

                        for (int j = 0; j < adOUDomainControllers.Count; j++)
                        {
                            if (j > 0)
                            {
                                strSQLStmt += " UNION ";
                            }
                            strSQLStmt += "SELECT GUID AS GUID FROM fn_Inventory_SearchEndpointByAD('" + adOUDomainControllers[j].ToString().Replace("'", "''") + "', 'Domain Controllers')";
                            JArray item = new JArray();
                            item.Add(adOUDomainControllers[j].ToString());
                            item.Add("Domain Controllers");                            
                            adOUDomainControllerGuidOrIDArray.Add(item);
                        }
                        strSQLStmt += ") AS SearchTemp";
                        
                        JObject advE_ADLocation = new JObject();
                        advE_ADLocation["AdvE_ADLocation"] = adOUDomainControllerGuidOrIDArray;
                        AdvEndpoint["AdvSearchResource"] = advE_ADLocation;

                        JObject advSearcResource = new JObject();
                        advSearcResource.Add("AdvSearchResource", ((JObject)(AdvEndpoint["AdvSearchResource"])).ToString());
                        string strJSONStmt = advSearcResource.ToString();

                        m_log.InfoFormat("strCriteriasJSON {0}, strCriteriasSQL {1}", strJSONStmt, strSQLStmt);

                        string strNewName = "";

                        string strCacheSQLStmt = "";
                        string strAdvSearchName = "";
                        int triggerBy = 1;
                        UpdateInventoryAdvanceSearch(triggerBy, strEndpointGuid, strAdvSearchId, strNewName, strJSONStmt, strSQLStmt, strCacheSQLStmt, ref strAdvSearchName);

                        m_log.InfoFormat("End EndpointResource processing");
                    }
                }
            }
            else
            {
                m_log.DebugFormat("updateDefaultFilterLabels: There is no existed default filters.");
            }

            m_log.DebugFormat("updateDefaultFilterLabels: updateDefaultFilterLabels() <<<");
            return true;
        }

        /// <summary>
        /// Returns the first column of each row from sp_Inventory_GetADOUDomainControllers as
        /// strings. A SqlException is logged and the rows read so far are returned, often none, so
        /// callers cannot tell a failure from an empty result. A NULL value makes GetString throw
        /// an exception that this catch does not handle.
        /// </summary>
        private ArrayList GetAllADOUDomainControllers()
        {
            ArrayList adOUDomainControllers = new ArrayList();

            try
            {
                using (IAutoConn conn = m_dbConnPool.GetConnection())
                using (SqlCommand sqlCmd = new SqlCommand("sp_Inventory_GetADOUDomainControllers", conn.SqlConn))
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    SqlDataReader sqlDataReader = sqlCmd.ExecuteReader();

                    while (sqlDataReader.Read())
                    {
                        string adOUDomainController = sqlDataReader.GetString(0);
                        adOUDomainControllers.Add(adOUDomainController);
                    }
                }
            }
            catch (SqlException _exception)
            {
                m_log.Error("GetAllADDomains: SQL Exception : Can't get all AD domains information. ", _exception);
            }

            return adOUDomainControllers;
        }

        /// <summary>
        /// Same pattern as GetAllADOUDomainControllers for sp_Inventory_GetADGroupDomainAdmins: a
        /// SqlException yields whatever was read before it, usually an empty list.
        /// </summary>
        private ArrayList GetAllADGroupDomainAdmins()
        {
            ArrayList adGroupDomainAdmins = new ArrayList();

            try
            {
                using (IAutoConn conn = m_dbConnPool.GetConnection())
                using (SqlCommand sqlCmd = new SqlCommand("sp_Inventory_GetADGroupDomainAdmins", conn.SqlConn))
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    SqlDataReader sqlDataReader = sqlCmd.ExecuteReader();

                    while (sqlDataReader.Read())
                    {
                        string adGroupDomainAdmin = sqlDataReader.GetString(0);
                        adGroupDomainAdmins.Add(adGroupDomainAdmin);
                    }
                }
            }
            catch (SqlException _exception)
            {
                m_log.Error("GetAllADGroupAdministrators: SQL Exception : Can't get all AD domains information. ", _exception);
            }

            return adGroupDomainAdmins;
        }

        /// <summary>
        /// The return value reports only whether the query ran. The answer comes back in bIsExist,
        /// which is left unchanged when a SqlException occurs. The match is on the exact Name under
        /// the database collation, with no owner or resource-type condition.
        /// </summary>
        private bool IsFilterExist(string filterName, ref bool bIsExist)
        {
            bool bRet = true;

            try
            {
                string strSQL = "SELECT AdvSearchID FROM tb_Inventory_AdvSearchList WITH(NOLOCK) WHERE Name=@FilterName";

                using (IAutoConn conn = m_dbConnPool.GetConnection())
                using (SqlCommand sqlCmd = new SqlCommand(strSQL, conn.SqlConn))
                {
                    sqlCmd.CommandType = CommandType.Text;
                    // A size of -1 declares NVARCHAR(MAX), so names of any length are sent whole.
                    sqlCmd.Parameters.Add("@FilterName", SqlDbType.NVarChar, -1).Value = filterName;

                    using (SqlDataReader sqlDataReader = sqlCmd.ExecuteReader())
                    {
                        if (sqlDataReader.HasRows)
                            bIsExist = true;
                        else
                            bIsExist = false;
                    }
                }
            }
            catch (SqlException _exception)
            {
                bRet = false;

                m_log.Error("IsFilterExist: SQL Exception : Can't get all AD guid from tb_Account . ", _exception);
            }

            return bRet;
        }

        /// <summary>
        /// Lists the GUIDs of accounts with Type 1 and Category 3 or 5 that own no row flagged
        /// IsSystemDefaultFilter = 1. The LEFT JOIN keeps every account, and B.Creator IS NULL
        /// keeps only those without a match. data is replaced first, so on a SqlException the
        /// caller gets false plus the rows read before the error.
        /// </summary>
        private bool GetMissingADaccount(ref List<string> data)
        {
            data = new List<string>();
            bool bRet = true;

            try
            {
                string strSQL = @"SELECT DISTINCT A.Guid FROM tb_Account as A 
									LEFT JOIN tb_Inventory_AdvSearchList as B on A.Guid= B.Creator AND B.IsSystemDefaultFilter = 1 
									WHERE A.Type = 1 and A.Category in(3,5) and B.Creator is NULL ;";

                using (IAutoConn conn = m_dbConnPool.GetConnection())
                using (SqlCommand sqlCmd = new SqlCommand(strSQL, conn.SqlConn))
                {
                    sqlCmd.CommandType = CommandType.Text;

                    using (SqlDataReader sqlDataReader = sqlCmd.ExecuteReader())
                    {
                        while (sqlDataReader.Read())
                        {
                            data.Add(sqlDataReader.GetString(0));
                        }
                    }
                }
            }
            catch (SqlException _exception)
            {
                bRet = false;

                m_log.Error("GetMissingADaccount: SQL Exception : Can't get all AD guid from tb_Account . ", _exception);
            }

            return bRet;
        }

        /// <summary>
        /// Loads the rows of sp_Inventory_GetDefaultFilters into data.lists and replaces the list
        /// only after every row is mapped. Any exception, including a missing column, is logged and
        /// returns false with data.lists not reassigned. NULL columns become empty strings through
        /// DBNull's ToString.
        /// </summary>
        private bool GetUnchangedDefaultFilters(ref AdvSearchListData data)
        {
            bool bRet = true;

            try
            {
                using (IAutoConn conn = m_dbConnPool.GetConnection())
                using (SqlCommand sqlCmd = new SqlCommand("sp_Inventory_GetDefaultFilters", conn.SqlConn))
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;

                    DataTable sqlDataTable = new DataTable();

                    SqlDataAdapter DataAdapter = new SqlDataAdapter(sqlCmd);
                    // The adapter reads the whole result into the DataTable before any row is
                    // mapped.
                    DataAdapter.Fill(sqlDataTable);

                    List<AdvSearchList> adv_search_lists_temp = new List<AdvSearchList>();

                    foreach (DataRow dr in sqlDataTable.Rows)
                    {
                        AdvSearchList adv_search_temp = new AdvSearchList();
                        adv_search_temp.adv_search_id = dr["AdvSearchID"].ToString();
                        adv_search_temp.name = dr["Name"].ToString();
                        adv_search_temp.resource_type = dr["ResourceType"].ToString();
                        adv_search_temp.user_guid = dr["Creator"].ToString();
                        adv_search_temp.json_stmt = dr["JSONStmt"].ToString();

                        adv_search_lists_temp.Add(adv_search_temp);

                        m_log.InfoFormat("GetUnchangedDefaultFilters: items of tb_Inventory_AdvSearchList: AdvSearchID={0}, ResourceType={1}, Creator={2}, JSONStmt={3}",
                                            adv_search_temp.adv_search_id,
                                            adv_search_temp.resource_type,
                                            adv_search_temp.user_guid,
                                            adv_search_temp.json_stmt);
                    }

                    data.lists = adv_search_lists_temp;
                }
            }
            catch (Exception _exception)
            {
                m_log.ErrorFormat("GetUnchangedDefaultFilters: _exception {0} ", _exception.ToString());
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Null arrays count as empty. Adds run first, and a failed add returns false before any
        /// decrease. Otherwise the result is that of the decrease, or of the add when there is
        /// nothing to decrease. With both lists empty nothing runs and false is returned. For
        /// string JValues, ToString gives the plain text without JSON quotes.
        /// </summary>
        private bool dealwithEditTheADGroup(JArray jArrayDel, JArray jArrayAdd)
        {
            ADSyncProcessorUtility adSyncProcessor = new ADSyncProcessorUtility(m_dbConnPool);
            bool result = false;

            List<string> strAddList = new List<string>();
            if (jArrayAdd != null)
            {
                int iAddCount=jArrayAdd.Count;
                for (int i = 0; i < iAddCount; ++i)
                {
                    strAddList.Add(jArrayAdd[i].ToString());
                }
            }
            if (strAddList.Count > 0)
            {
                result = adSyncProcessor.CheckAddManyADGroupsProcess(strAddList);
                if (result == false)
                    return result;
            }

            List<string> strDelList = new List<string>();
            if (jArrayDel != null)
            {
                int iDelCount = jArrayDel.Count;
                for (int i = 0; i < iDelCount; ++i)
                {
                    strDelList.Add(jArrayDel[i].ToString());
                }
            }
            if (strDelList.Count > 0)
            {
                result = adSyncProcessor.CheckDecreaseManyADGroupsProcess(strDelList);
            }
            return result;
        }

        public int UpdateInventoryAdvanceSearch(int iTriggerBy, string strUserGuid, string strFilterID, string strNewName, string strCriteriasJSON, string strCriteriasSQL, string strCacheSQLStmt, ref string strAdvSearchName)
        {
            int iRet = -1;

            try
            {
                using (IAutoConn conn = m_dbConnPool.GetConnection())
                using (SqlCommand sqlCmd = new SqlCommand("sp_Inventory_UpdateAdvSearchFilter", conn.SqlConn))
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;

                    sqlCmd.Parameters.Add("@triggerBy", SqlDbType.Int).Value = iTriggerBy;
                    sqlCmd.Parameters.Add("@strUserGUID", SqlDbType.Char, 36).Value = strUserGuid;
                    sqlCmd.Parameters.Add("@strFilterID", SqlDbType.VarChar, 16).Value = strFilterID;
                    sqlCmd.Parameters.Add("@strNewAdvName", SqlDbType.NVarChar, 256).Value = strNewName;
                    sqlCmd.Parameters.Add("@strJSONStmt", SqlDbType.NVarChar).Value = strCriteriasJSON;
                    sqlCmd.Parameters.Add("@strSQLStmt", SqlDbType.NVarChar).Value = strCriteriasSQL;
                    // A null or empty cache SQL is sent as an empty string, so this parameter
                    // always carries a string.
                    sqlCmd.Parameters.Add("@strCacheSQLStmt", SqlDbType.NVarChar).Value = (string.IsNullOrEmpty(strCacheSQLStmt) ? "" : strCacheSQLStmt);

                    // Choosing the mode: non-empty JSON means a full criteria update
                    // (@bOnlyUpdateName false), even if a new name is also given. Empty JSON with
                    // a name means a rename only. When both are empty, the method returns -1
                    // before the procedure runs.
                    if (!string.IsNullOrEmpty(strCriteriasJSON))
                    {
                        sqlCmd.Parameters.Add("@bOnlyUpdateName", SqlDbType.Bit).Value = false;
                    }
                    else if (!string.IsNullOrEmpty(strNewName))
                    {
                        sqlCmd.Parameters.Add("@bOnlyUpdateName", SqlDbType.Bit).Value = true;
                    }
                    else
                    {
                        m_log.ErrorFormat("Incorrect input, abort");
                        return iRet;
                    }


                    sqlCmd.CommandTimeout = 30; // in seconds

                    // @strName is read back after execution and handed to the caller through
                    // strAdvSearchName.
                    SqlParameter name = new SqlParameter("@strName", SqlDbType.NVarChar, 256);
                    name.Value = "Deafult_Name";
                    name.Direction = ParameterDirection.Output;
                    sqlCmd.Parameters.Add(name);

                    SqlParameter result = sqlCmd.Parameters.Add("@result", SqlDbType.Int);
                    result.Value = 0;
                    // ReturnValue direction captures the procedure's RETURN code, which becomes
                    // this method's result.
                    result.Direction = ParameterDirection.ReturnValue;

                    sqlCmd.ExecuteNonQuery();

                    strAdvSearchName = name.Value.ToString();

                    iRet = (int)result.Value;

                    m_log.InfoFormat("SQL result: {0}", iRet);
                }
            }
            catch (SqlException _exception)
            {
                m_log.ErrorFormat("UpdateInventoryAdvanceSearch, SQL Exception from UpdateInventoryAdvanceSearch: {0}", _exception.Message);
            }
            catch (Exception _exception)
            {
                m_log.ErrorFormat("UpdateInventoryAdvanceSearch, Exception: {0}", _exception.Message);
            }

            return iRet;
        }

        private int InsertIntoInventoryAdvanceSearch(int iTriggerBy, string strUserGuid, string strName, string strResourceType, string strCriteriasJSON, string strCriteriasSQL, string strCacheSQLStmt, ref string strAdvSearchName)
        {
            int iRet = -1;

            try
            {
                using (IAutoConn conn = m_dbConnPool.GetConnection())
                using (SqlCommand sqlCmd = new SqlCommand("sp_Inventory_AddAdvSearchFilter", conn.SqlConn))
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;

                    sqlCmd.Parameters.Add("@triggerBy", SqlDbType.Int).Value = iTriggerBy;
                    sqlCmd.Parameters.Add("@strUserGUID", SqlDbType.Char, 36).Value = strUserGuid;
                    sqlCmd.Parameters.Add("@strName", SqlDbType.NVarChar, 256).Value = strName;
                    sqlCmd.Parameters.Add("@strResourceType", SqlDbType.NVarChar, 64).Value = strResourceType;
                    sqlCmd.Parameters.Add("@strJSONStmt", SqlDbType.NVarChar).Value = strCriteriasJSON;
                    sqlCmd.Parameters.Add("@strSQLStmt", SqlDbType.NVarChar).Value = strCriteriasSQL;
                    sqlCmd.Parameters.Add("@strCacheSQLStmt", SqlDbType.NVarChar).Value = (String.IsNullOrEmpty(strCacheSQLStmt) ? "" : strCacheSQLStmt);

                    sqlCmd.CommandTimeout = 30; // in seconds

                    SqlParameter id = new SqlParameter("@strNewID", SqlDbType.NVarChar, 16);
                    id.Value = "Deafult_ID";
                    id.Direction = ParameterDirection.Output;
                    sqlCmd.Parameters.Add(id);

                    SqlParameter result = sqlCmd.Parameters.Add("@result", SqlDbType.Int);
                    result.Value = 0;
                    result.Direction = ParameterDirection.ReturnValue;

                    sqlCmd.ExecuteNonQuery();

                    strAdvSearchName = id.Value.ToString();

                    iRet = (int)result.Value;

                    m_log.InfoFormat("SQL result: {0}", iRet);
                }
            }
            catch (SqlException _exception)
            {
                m_log.ErrorFormat("InsertIntoInventoryAdvanceSearch, SQL Exception from InsertIntoInventoryAdvanceSearch: {0}", _exception.Message);
            }
            catch (Exception _exception)
            {
                m_log.ErrorFormat("InsertIntoInventoryAdvanceSearch, Exception: {0}", _exception.Message);
            }

            return iRet;
        }

        /// <summary>
        /// Adds one row to tb_Inventory_LabelList, stamped with the database's local time and an
        /// empty LabelAddedBy. Only SqlException is caught and logged, so a constraint violation
        /// such as a duplicate does not stop the run, while other exceptions reach the caller.
        /// </summary>
        private void InserIntoInventoryLabel(String labelID, String labelName, String itemID, int itemType, String resourceType, String userGuid)
        {
            try
            {
                using (IAutoConn conn = m_dbConnPool.GetConnection())
                using (SqlCommand sqlCmd = new SqlCommand(@"INSERT INTO tb_Inventory_LabelList ( 
									 [LabelID], [LabelName], [ItemID], [ItemType], [ResourceType], [UserGuid], [LastModifyTime], [LabelAddedBy]) 
									VALUES (@labelID, @labelName, @itemID, @itemType, @resourceType, @userGuid, dbo.fn_GetTMCMLocalTime(), ''); ", conn.SqlConn))
                {
                    sqlCmd.CommandType = CommandType.Text;
                    sqlCmd.Parameters.Add("@labelID", SqlDbType.Char, 64).Value = labelID;
                    sqlCmd.Parameters.Add("@labelName", SqlDbType.NVarChar, 366).Value = labelName;
                    // Char(16), the same width as the @strNewID output that the filter insert
                    // returns.
                    sqlCmd.Parameters.Add("@itemID", SqlDbType.Char, 16).Value = itemID;
                    sqlCmd.Parameters.Add("@itemType", SqlDbType.BigInt).Value = itemType;
                    sqlCmd.Parameters.Add("@resourceType", SqlDbType.NVarChar, 64).Value = resourceType;
                    sqlCmd.Parameters.Add("@userGuid", SqlDbType.Char, 36).Value = userGuid;

                    sqlCmd.ExecuteNonQuery();
                }
            }
            catch (SqlException _exception) 
            {
                m_log.Error("InserIntoInventoryLabel: SQL Exception : Can't insert into Label list . ", _exception);
            }
        }

        /// <summary>
        /// iMsgType 0 writes the start marker and any other value writes the end marker, but only
        /// exactly 1 also updates m_AdUserSyncState; 2 would write an end row without that update.
        /// Status is 17 on success and -17 otherwise. Returns false on any exception. The two
        /// statements use separate connections and no transaction, so the journal row can be
        /// written even when the state update fails.
        /// </summary>
        private bool WriteToADSyncJournal(int iMsgType, bool isSuccess = true)
        {
            m_log.Info("DefaultImportantFilterLabels: Write into journal");
            try
            {
                int curStatus = isSuccess ? 17 : -17;
                using (IAutoConn conn = m_dbConnPool.GetConnection())
                {
                    string strSQL = string.Empty;
                    if (iMsgType == 0)
                    {
                        // The VALUES list maps by position, so it depends on the column order of
                        // tb_AD_UserSyncJournal.
                        strSQL = "INSERT INTO tb_AD_UserSyncJournal VALUES (dbo.fn_GetTMCMLocalTime(), @status, '>> Sync default important custom filters and labels')";
                    }
                    else
                    {
                        strSQL = "INSERT INTO tb_AD_UserSyncJournal VALUES (dbo.fn_GetTMCMLocalTime(), @status, '<< Sync default important custom filters and labels')";
                    }
                    using (SqlCommand cmd = new SqlCommand(strSQL, conn.SqlConn))
                    {
                        cmd.Parameters.Add(new SqlParameter("@status", curStatus));
                        cmd.ExecuteNonQuery();
                    }
                }

                if (iMsgType == 1)
                {
                    using (IAutoConn conn = m_dbConnPool.GetConnection())
                    using (SqlCommand sqlCmd = new SqlCommand("UPDATE tb_SystemConfiguration SET Value = @STATUS WHERE Name='m_AdUserSyncState'", conn.SqlConn))
                    {
                        sqlCmd.CommandType = CommandType.Text;
                        sqlCmd.Parameters.Add(new SqlParameter("@STATUS", (object)(-99)));
                        sqlCmd.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch (Exception EX)
            {
                m_log.Error("DefaultImportantFilterLabels: Write into journal failed !!\n" + EX.ToString());
                return false;
            }
        }

        /// <summary>
        /// On failure it first runs sp_AD_UpdateCommandTracking with no parameters. In every case
        /// it then stamps the ServerType '1' row of tb_ADServiceSetting with FailType and the
        /// database's local time. Both commands share one connection and run in that order. Errors
        /// are logged and swallowed, so callers cannot learn whether it worked.
        /// </summary>
        private void UpdateCmdTrackingAndADSetting(bool isSuccess = true)
        {
            m_log.Info("DefaultImportantFilterLabels: Update command tracking");
            try
            {
                using (IAutoConn conn = m_dbConnPool.GetConnection())
                {
                    // delete command_id record
                    if (!isSuccess)
                    {
                        using (SqlCommand cmd = new SqlCommand("sp_AD_UpdateCommandTracking", conn.SqlConn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // update settings of native directory service in tb_ADServiceSetting
                    string upsql = "UPDATE tb_ADServiceSetting SET FailType = @failType, LastUpdateTime = dbo.fn_GetTMCMLocalTime() WHERE ServerType = '1'";
                    using (SqlCommand sqlCmd = new SqlCommand(upsql, conn.SqlConn))
                    {
                        sqlCmd.CommandType = CommandType.Text;
                        sqlCmd.Parameters.Add(new SqlParameter("@failType", isSuccess ? 0 : 1)); // 0 refers to "Last synced at" while 1 "Last tried to sync at" in GUI
                        sqlCmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception EX)
            {
                m_log.Error("DefaultImportantFilterLabels: Update command tracking !!\n" + EX.ToString());
            }
        }

        /// <summary>
        /// Collects one ALTER INDEX ALL ... REBUILD statement per matching table, then runs them
        /// one at a time on the same connection. The reader is closed before the loop because a
        /// connection cannot run a second command while a reader is open, unless multiple active
        /// result sets are enabled.
        /// </summary>
        private void ReBuildIndex()
        {
            try
            {
                using (IAutoConn conn = m_dbConnPool.GetConnection())
                {
                    // Selects the tb_AD tables except tb_AD_UserSyncJournal and those whose name
                    // ends with the letter of the set not in use. When m_TableInUse is 'A' the
                    // pattern is '%_B', so tb_AD_X_B is skipped and tb_AD_X_A is rebuilt; any
                    // other value gives '%_A'.
                    string strSQL = @"SELECT 'ALTER INDEX ALL ON [' + info.TABLE_SCHEMA + '].[' + info.TABLE_NAME + '] REBUILD ' 
						FROM INFORMATION_SCHEMA.TABLES as info with(nolock)
						WHERE TABLE_NAME LIKE 'tb_AD%' AND TABLE_NAME NOT LIKE '%_'+(SELECT TOP 1 CASE VALUE 
												 WHEN 'A' THEN 'B'
												 ELSE 'A' END 
						FROM tb_SystemConfiguration WHERE Name = 'm_TableInUse') 
                            AND info.TABLE_NAME <> 'tb_AD_UserSyncJournal' ";

                    List<string> sqlAlterStamts = new List<string>();

                    using (SqlCommand sqlcmd = new SqlCommand(strSQL, conn.SqlConn))
                    {
                        sqlcmd.CommandTimeout = 30;

                        using (SqlDataReader reader = sqlcmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                sqlAlterStamts.Add(reader[0].ToString());
                            }
                        }
                    }

                    foreach (string alterIndisql in sqlAlterStamts)
                    {
                        using (SqlCommand sqlcmd2 = new SqlCommand(alterIndisql, conn.SqlConn))
                        {
                            //set a large 5 minutes timeout value for possible incremental synchronization complete at the same time
                            sqlcmd2.CommandTimeout = 300;
                            sqlcmd2.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.Error(ex.Message);
                // Rethrown so that ScheduleDataSync records the run as failed, even though its
                // success state was already written.
                throw;
            }
        }
    }
}
