/*
 * Answers web API common-data requests with JSON strings, reading and writing a SQL Server
 * database through a connection string and XML lookup tables held in static fields. The
 * constructor fills those statics, so the database methods depend on an instance having been built
 * during an HTTP request. AD user and group searches run stored procedures, copy the rows into
 * response models and serialize them with Json.NET, together with a meta block built from a
 * CommonDataGenericError code. Version data comes from the database or from registry values.
 * Endpoint agent server lists are filtered to the servers a user may access, and the BIF methods
 * record usage rows and report success as a Boolean.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using Newtonsoft.Json;

using System.Data;
using System.Data.SqlClient;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommonDataUtility.DataModels;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

// For QueryEndpointAgentInstallationInfo()
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommonDataUtility
{
    /// <summary>
    /// Instance methods share static state. The connection string is resolved only while it is
    /// empty, while the string table and ID map are replaced by each new instance.
    /// </summary>
    internal class CommonDataDatabaseUtility
    {
        private static readonly log4net.ILog m_log =
            log4net.LogManager.GetLogger(typeof(CommonDataResource));

        /// <summary>
        /// Command timeout in seconds, applied to every command that sets CommandTimeout.
        /// InsertBIFInventoryInfo does not set it, so its command keeps the provider default.
        /// </summary>
        private const int SQL_TIMEOUT = 30;
        /// <summary>
        /// Shared connection string read from the db_CMConnectionString entry. Each database method
        /// opens its own SqlConnection with it instead of holding one open.
        /// </summary>
        private static String m_strConn;
        private static CALLEDOR.Utilities.Web.WebConnectionStrings m_webConnStr = null;

        /// <summary>
        /// The string table and ID map are loaded from App_Data XML files by the constructor.
        /// QueryEndpointAgentInstallationInfoHelper uses both to turn a numeric product ID into a
        /// display name.
        /// </summary>
        private static StringTableXmlWrapper m_stringTable = null;
        private static IDMappingWrapper m_idMap = null;

        public CommonDataDatabaseUtility()
        {            
            // The lookup runs only while the static field is null or empty, so later instances
            // reuse the string resolved first.
            if (string.IsNullOrEmpty(CommonDataDatabaseUtility.m_strConn))
            {
                CommonDataDatabaseUtility.m_webConnStr = new WebConnectionStrings("db_CMConnectionString");

                m_strConn = CommonDataDatabaseUtility.m_webConnStr.GetConnectionString();
            }

            // Both XML resources are fetched again on every construction and dereference
            // HttpContext.Current, so building an instance outside a web request throws a
            // NullReferenceException. The string table is read with the membership user's code
            // page.
            CommonDataDatabaseUtility.m_stringTable = (CALLEDOR.Utilities.WebUtilities.XmlUtility.StringTableXmlWrapper)XmlResourceManager.GetStringTableResource(HttpContext.Current.Server.MapPath("~/App_Data/StringTable.xml"), CALLEDOR_MembershipUser.CodePage);
            CommonDataDatabaseUtility.m_idMap = (IDMappingWrapper)XmlResourceManager.GetIDMappingResource(HttpContext.Current.Server.MapPath("~/App_Data/IDMapping.xml"));
        }

        //------------------------------------------------------------------------
        //      Private Functions
        //------------------------------------------------------------------------
        private String CommonData_parse_AD_Query_ResultToJSON(System.Data.DataTable dbData)
        {
            // Maps the GUID, Name and Domain columns of each row into a CommonDataResponse, then
            // serializes the list with a meta block. QueryADGroupList and QueryADUserList both use
            // it, so their stored procedures must return those three columns. An empty table
            // yields an empty Data list.
            string strJSON = string.Empty;


            ADQueryRootObject searchData = new ADQueryRootObject();
            searchData.Data = new List<CommonDataResponse>();

            m_log.Info("__WebAPICommonDataUtility__: Enter CommonData_parse_AD_Query_ResultToJSON >>>");
            try
            {
                foreach (DataRow row in dbData.Rows)
                {
                    CommonDataResponse data = new CommonDataResponse();

                    data.GUID = row["GUID"].ToString();
                    string strTemp = row["Name"].ToString();
                    string strDomain = row["Domain"].ToString();

                    data.NAME = strTemp;
                    data.DOMAIN = strDomain;

                    searchData.Data.Add(data);
                }
            }
            catch (Exception ex)
            {
                // A missing column raises an exception inside the loop. It is logged here, and the
                // rows added before the failure stay in Data.
                m_log.ErrorFormat("__WebAPICommonDataUtility__: {0}: Exception = {1}"
                    , MethodBase.GetCurrentMethod().Name
                    , ex.Message);

                searchData.Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.UnknownError);
            }

            searchData.Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.Success);

            string strResult = JsonConvert.SerializeObject(searchData);
            m_log.Info("__RestfulServiceUtility__: Leave CommonData_parse_AD_Query_ResultToJSON <<< ");

            return strResult;
        }

        /// <summary>
        /// Runs sp_AD_QueryUserAndGroupList with the search key and returns each row as a
        /// SearchResult carrying name, domain, object GUID and type. It builds its own model
        /// instead of calling CommonData_parse_AD_Query_ResultToJSON, because these rows also carry
        /// a Type column. Database and other exceptions are logged and rethrown, so the caller gets
        /// no JSON on failure.
        /// </summary>
        public string QueryADUserAndGroupList(String strSearchKey)
        {
            string strResult = string.Empty;
            ListRootObject searchData = new ListRootObject();
            searchData.SearchResult = new List<SearchResult>();

            using (SqlConnection conn = new SqlConnection(m_strConn))
            {
                using (SqlCommand cmd = new SqlCommand("sp_AD_QueryUserAndGroupList", conn))
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                using (DataTable dbData = new DataTable())
                {
                    try
                    {
                        m_log.DebugFormat("__WebAPICommonDataUtility__:Enter QueryADUserAndGroupList, SearchKey:{0}", strSearchKey);

                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@SearchKey", SqlDbType.NVarChar, 256)).Value = strSearchKey;
                        cmd.CommandTimeout = SQL_TIMEOUT;

                        // Opening is explicit here; Fill would otherwise open a closed connection
                        // itself and close it afterwards.
                        conn.Open();

                        adapter.Fill(dbData);
                        // Zero rows still fall through to a Success meta with an empty
                        // SearchResult list.
                        if (dbData == null || dbData.Rows.Count == 0)
                        {
                            m_log.Debug("__WebAPICommonDataUtility__: No Record");
                        }
                        else if (dbData != null && dbData.Rows.Count >= 1)
                        {
                            int iCount = dbData.Rows.Count;

                            foreach (DataRow row in dbData.Rows)
                            {
                                SearchResult data = new SearchResult();
                                data.NAME = row["Name"].ToString();
                                data.DOMAIN = row["Domain"].ToString();
                                data.OBJECTGUID = row["GUID"].ToString();
                                data.TYPE = row["Type"].ToString();

                                searchData.SearchResult.Add(data);
                            }
                        }
                    }
                    catch (SqlException sqlEx)
                    {
                        m_log.ErrorFormat("__WebAPICommonDataUtility__: QueryADUserAndGroupList: SQL Exception from sp_AD_QueryUserAndGroupList:{0}", sqlEx.Message);
                        throw sqlEx;
                    }
                    catch (Exception ex)
                    {
                        m_log.ErrorFormat("__WebAPICommonDataUtility__: QueryADUserAndGroupList: Exception: {0}", ex.Message);
                        throw ex;
                    }
                }
            }

            // This line is reached only when no exception escaped above. Success therefore means
            // the query ran, not that any match was found.
            searchData.Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.Success);
            strResult = JsonConvert.SerializeObject(searchData);

            return strResult;
        }

       public string QueryADGroupList(String strSearchKey, int nMaxCount)
        {
            string strJSON = string.Empty;

            using (SqlConnection conn = new SqlConnection(m_strConn))
            using (SqlCommand cmd = new SqlCommand("sp_AD_QueryGroupList", conn))
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            using (DataTable dbData = new DataTable())
            {
                try
                {
                    m_log.DebugFormat("__WebAPICommonDataUtility__:Enter QueryADGroupList, SearchKey:{0}", strSearchKey);

                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@SearchKey", SqlDbType.NVarChar, 256)).Value = strSearchKey;
                    cmd.Parameters.Add("@RowCount", SqlDbType.Int).Value = nMaxCount;
                    cmd.CommandTimeout = SQL_TIMEOUT;

                    conn.Open();

                    // Fill reads every row the procedure returns into dbData before the table is
                    // parsed below.
                    adapter.Fill(dbData);
                    if (dbData == null || dbData.Rows.Count == 0)
                    {
                        m_log.Debug("__WebAPICommonDataUtility__: No Record");
                    }
                    else if (dbData != null && dbData.Rows.Count >= 1)
                    {
                        int iCount = dbData.Rows.Count;
                    }
                }
                catch (SqlException sqlEx)
                {
                    m_log.ErrorFormat("__WebAPICommonDataUtility__: QueryADGroupList: SQL Exception from sp_AD_QueryGroupList:{0}", sqlEx.Message);
                    throw sqlEx;
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("__WebAPICommonDataUtility__: QueryADGroupList: Exception: {0}", ex.Message);
                    throw ex;
                }

                // Parsing runs inside the using block because dbData is disposed when the block
                // ends. It is skipped whenever an exception was rethrown above.
                strJSON = CommonData_parse_AD_Query_ResultToJSON(dbData);
            }

            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave QueryADGroupList");
            m_log.DebugFormat("__WebAPICommonDataUtility__: Result: {0}", strJSON);

            return strJSON;
        }

        /// <summary>
        /// Runs sp_AD_QueryUserList with the search key and returns the GUID, Name and Domain of
        /// each row as JSON. Errors are logged and rethrown rather than encoded in the meta.
        /// </summary>
        public String QueryADUserList(String strSearchKey)
        {
            string strJSON = string.Empty;

            using (SqlConnection conn = new SqlConnection(m_strConn))
            using (SqlCommand cmd = new SqlCommand("sp_AD_QueryUserList", conn))
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            using (DataTable dbData = new DataTable())
            {
                try
                {
                    m_log.DebugFormat("__WebAPICommonDataUtility__:Enter QueryADUserList, SearchKey:{0}", strSearchKey);

                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@SearchKey", SqlDbType.NVarChar, 256).Value = strSearchKey;
                    cmd.CommandTimeout = SQL_TIMEOUT;

                    conn.Open();

                    // The table is filled on the connection opened just above, and the adapter
                    // leaves that connection open until the using block disposes it.
                    adapter.Fill(dbData);
                    if (dbData == null || dbData.Rows.Count == 0)
                    {
                        m_log.Debug("__WebAPICommonDataUtility__: No Record");
                    }
                    else if (dbData != null && dbData.Rows.Count >= 1)
                    {
                        int iCount = dbData.Rows.Count;
                    }
                }
                catch (SqlException sqlEx)
                {
                    m_log.ErrorFormat("__WebAPICommonDataUtility__: QueryADUserList: SQL Exception from sp_AD_QueryUserList:{0}", sqlEx.Message);
                    throw sqlEx;
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("__WebAPICommonDataUtility__: QueryADUserList: Exception: {0}", ex.Message);
                    throw ex;
                }

                strJSON = CommonData_parse_AD_Query_ResultToJSON(dbData);
            }

            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave QueryADUserList");
            m_log.DebugFormat("__WebAPICommonDataUtility__: Result: {0}", strJSON);

            return strJSON;
        }

        /// <summary>
        /// Reads the first row returned by sp_QueryADServiceStatus into an ADStatus; with no rows
        /// it reports AD as disabled with zero forests. Example: a row with IsEnable 1 and
        /// ADForestsCount 2 yields IsEnable true and ADForestsCount 2 under a Success meta.
        /// </summary>
        public String QueryADServiceStatus()
        {
            m_log.DebugFormat("__WebAPICommonDataUtility__:Enter {0}", MethodBase.GetCurrentMethod().Name);
            String strJson = String.Empty;
            TMCMADStatusRootObject response = new TMCMADStatusRootObject();

            try
            {
                using (SqlConnection conn = new SqlConnection(m_strConn))
                using (SqlCommand cmd = new SqlCommand("dbo.sp_QueryADServiceStatus", conn))
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                using (DataTable dbData = new DataTable())
                {
                    // The connection is opened before the command is configured. Fill uses the
                    // already open connection and leaves it open until the using block closes it.
                    conn.Open();

                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = SQL_TIMEOUT;

                    adapter.Fill(dbData);
                    ADStatus status = new ADStatus();

                    if (dbData.Rows.Count > 0)
                    {
                        // Direct casts require bit and int columns. A NULL value raises an
                        // InvalidCastException, which is logged and rethrown below.
                        status.IsEnable = (bool)dbData.Rows[0]["IsEnable"];
                        status.ADForestsCount = (int)dbData.Rows[0]["ADForestsCount"];
                    }
                    else
                    {
                        status.IsEnable = false;
                        status.ADForestsCount = 0;
                    }

                    response.Data = status;
                    response.Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.Success);
                }
            }
            catch (SqlException sqlEx)
            {
                m_log.ErrorFormat("__WebAPICommonDataUtility__: QueryADServiceStatus: SQL Exception from {0}:{1}", MethodBase.GetCurrentMethod().Name, sqlEx.Message);
                throw sqlEx;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("__WebAPICommonDataUtility__: QueryADServiceStatus: Exception: {0}", ex.Message);
                throw ex;
            }

            // Serialization sits outside the try, so it runs only when no exception was rethrown.
            strJson = JsonConvert.SerializeObject(response); 

            m_log.DebugFormat("__WebAPICommonDataUtility__:Leave {0}", MethodBase.GetCurrentMethod().Name);
            m_log.DebugFormat("__WebAPICommonDataUtility__: Result: {0}", strJson);

            return strJson;
        }

        /// <summary>
        /// Lists distinct user names from v_UserInfo and, as a side effect, adds each listed name
        /// not yet stored to tb_UserAddressBook inside one transaction. Without a
        /// tb_SystemConfiguration row m_EnableSaaSMode = 1 every user is listed. With that row,
        /// names matching tb_Account rows of Type 1 and Category 1 are left out. Returns the names
        /// with Success, or an empty list with DataNotFound.
        /// </summary>
        public String QueryCALLEDORUsers()
        {
            m_log.DebugFormat("__WebAPICommonDataUtility__:Enter {0}", MethodBase.GetCurrentMethod().Name);
            string strJSON = string.Empty;

            int iCount = 0;
            CALLEDORUserListRootObject JSONResult = new CALLEDORUserListRootObject();
            JSONResult.Data = new CALLEDORUserList();
            JSONResult.Data.users = new List<string>();

            using (SqlConnection conn = new SqlConnection(m_strConn))
            using (SqlCommand cmd = new SqlCommand("SELECT DISTINCT UserName FROM v_UserInfo WHERE NOT EXISTS(SELECT * FROM tb_SystemConfiguration WHERE Name='m_EnableSaaSMode' AND Value='1') OR UserName NOT IN (SELECT ID FROM tb_Account WHERE Type=1 AND Category=1)", conn))
            using (DataTable dbData = new DataTable())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = SQL_TIMEOUT;

                // One connection is opened here and kept for both the read and the transaction
                // that follows.
                conn.Open();

                SqlTransaction trans = null;

                try
                {
                    using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                    {
                        // Fill reuses the already open connection and does not close it, so the
                        // transaction below can start on it.
                        adapter.Fill(dbData);
                        if (dbData == null || dbData.Rows.Count == 0)
                        {
                            m_log.Debug("__WebAPICommonDataUtility__: No Record");
                        }
                        else if (dbData != null && dbData.Rows.Count >= 1)
                        {
                            iCount = dbData.Rows.Count;
                        }
                    }
                }
                catch (SqlException sqlEx)
                {
                    m_log.ErrorFormat("__WebAPICommonDataUtility__: QueryCALLEDORUsers: SQL Exception from {0}:{1}", MethodBase.GetCurrentMethod().Name, sqlEx.Message);
                    throw sqlEx;
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("__WebAPICommonDataUtility__: QueryCALLEDORUsers: Exception: {0}", ex.Message);
                    throw ex;
                }

                // The transaction starts only after the read succeeded, so a failed read throws
                // before any transaction exists.
                trans = conn.BeginTransaction("Insert into tb_UserAddressBook");

                try
                {                    
                    // Check-then-insert for each user: COUNT(*) decides whether to insert, so a
                    // name already in tb_UserAddressBook is not added again by this method.
                    // Example: names A and B with only A stored lead to one INSERT, for B.
                    foreach (DataRow row in dbData.Rows)
                    {
                        string strUsername = row["UserName"].ToString();

                        using (SqlCommand cmd2 = new SqlCommand(
                            "SELECT COUNT(*) FROM tb_UserAddressBook WHERE USER_ID = @USERNAME",
                            conn))
                        {
                            cmd2.CommandType = CommandType.Text;
                            cmd2.CommandTimeout = SQL_TIMEOUT;
                            // While a transaction is pending on the connection, every command on
                            // it must be enlisted, otherwise SqlClient throws
                            // InvalidOperationException.
                            cmd2.Transaction = trans;

                            cmd2.Parameters.Add(new SqlParameter("@USERNAME", SqlDbType.NVarChar, 64)).Value = strUsername;

                            // COUNT(*) is returned as int, which makes the direct cast valid.
                            int iDuplUsernameCount = (int)cmd2.ExecuteScalar();

                            if (iDuplUsernameCount == 0)
                                using (SqlCommand cmd3 = new SqlCommand(
                                    "INSERT INTO tb_UserAddressBook (USER_ID) VALUES (@USERNAME);",
                                    conn))
                                {
                                    cmd3.CommandType = CommandType.Text;
                                    cmd3.CommandTimeout = SQL_TIMEOUT;
                                    cmd3.Transaction = trans;

                                    cmd3.Parameters.Add(new SqlParameter("@USERNAME", SqlDbType.NVarChar, 64)).Value = strUsername;

                                    cmd3.Transaction = trans;
                                    cmd3.ExecuteNonQuery();
                                }
                        }
                    }

                }
                catch (SqlException sqlEx)
                {
                    // Any failure rolls back all inserts made by this call, then the exception
                    // propagates and no JSON is returned.
                    trans.Rollback();

                    m_log.ErrorFormat("__WebAPICommonDataUtility__: QueryCALLEDORUsers: SQL Exception from {0}:{1}", MethodBase.GetCurrentMethod().Name, sqlEx.Message);
                    throw sqlEx;
                }
                catch (Exception ex)
                {
                    trans.Rollback();

                    m_log.ErrorFormat("__WebAPICommonDataUtility__: QueryCALLEDORUsers: Exception: {0}", ex.Message);
                    throw ex;
                }

                // Commit also runs when no rows were read; the transaction is then empty.
                trans.Commit();

                // iCount is set only when the read returned rows. It selects between the name list
                // with Success and an empty list with DataNotFound.
                if (iCount >= 1)
                {
                    foreach (DataRow row in dbData.Rows)
                    {
                        // Names are added in the order the query returned them, the same order
                        // used for the address book inserts.
                        JSONResult.Data.users.Add(row["UserName"].ToString());
                    }

                    JSONResult.Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.Success);
                }
                else
                {
                    JSONResult.Meta = CommonDataReturnCodeUtility.CreateMeta(CommonDataGenericError.DataNotFound);
                }
            }

            strJSON = JsonConvert.SerializeObject(JSONResult);

            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave {0}", MethodBase.GetCurrentMethod().Name);
            m_log.DebugFormat("__WebAPICommonDataUtility__: Result: {0}", strJSON);

            return strJSON;
        }

        /// <summary>
        /// Builds version data from values read through WindowsRegistry instead of the database,
        /// passing a default as the third argument of each read. It never touches the database and
        /// always reports Success.
        /// </summary>
        public String QueryCALLEDORVersionEx()
        { 
            m_log.DebugFormat("__WebAPICommonDataUtility__:Enter QueryCALLEDORVersionEx");
            string strJSON = string.Empty;

            CommonDataGenericError iDBResult = CommonDataGenericError.Success;
            
            WindowsRegistry wr = new WindowsRegistry();
            string cmVersion = wr.GetValue(@"\", "Version", "8.0").ToString();
            m_log.DebugFormat("[QueryCALLEDORVersionEx]: CM Version = {0}", cmVersion);
            string cmDisplayVersion = wr.GetValue(@"\", "DisplayVersion", "2019").ToString();
            m_log.DebugFormat("[QueryCALLEDORVersionEx]: CM Display Version = {0}", cmDisplayVersion);
            string buildVersion = wr.GetValue(@"\", "BuildVersion", "2442").ToString();
            m_log.DebugFormat("[QueryCALLEDORVersionEx]: Build Version = {0}", buildVersion);
            string spVersion = wr.GetValue(@"\", "ServicePackVersion", "").ToString();
            m_log.DebugFormat("[QueryCALLEDORVersionEx]: Service Pack Version = {0}", spVersion);
            // Hotfix and SaaS tool values are read from the \HOTFIX\ and \SaaSTool\ sub-paths,
            // while the others come from the root path.
            string hotfixVersion = wr.GetValue(@"\HOTFIX\", "HotfixVersion", "").ToString();
            m_log.DebugFormat("[QueryCALLEDORVersionEx]: Hotfix version = {0}", hotfixVersion);
            string saasToolVersion = wr.GetValue(@"\SaaSTool\", "SaaSToolVersion", "-1").ToString();
            m_log.DebugFormat("[QueryCALLEDORVersionEx]: Current SaaS Tool Version version = {0}", saasToolVersion);

            CALLEDORVersionRootObject JSONResult = new CALLEDORVersionRootObject();
            JSONResult.Data = new CALLEDORVersionData();
            JSONResult.Data.Version = cmDisplayVersion;
            JSONResult.Data.BuildNumber = buildVersion;
            // The service pack is reported as 0 in exactly one case: version 7.0 with service pack
            // 1. Any other pair passes spVersion through. Example: 7.0 with 1 gives 0, 8.0 with 1
            // gives 1.
            JSONResult.Data.ServicePack = ((cmVersion == "7.0") && (spVersion == "1")) ? "0" : spVersion;
            JSONResult.Data.HotFix = hotfixVersion;
            JSONResult.Data.CurrentSaaSToolVersion = saasToolVersion;

            JSONResult.Meta = CommonDataReturnCodeUtility.CreateMeta(iDBResult);

            strJSON = JsonConvert.SerializeObject(JSONResult);

            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave QueryCALLEDORVersionEx");
            m_log.DebugFormat("__WebAPICommonDataUtility__: Result: {0}", strJSON);

            return strJSON;
        }

        /// <summary>
        /// Reads product version and build from tb_SystemInfo. Unlike the other query methods it
        /// does not rethrow: SQL errors become DBError and other errors UnknownError in the meta,
        /// and Data stays null when nothing was read.
        /// </summary>
        public String QueryCALLEDORVersion()
        {
            string strJSON = string.Empty;

            int iCount = 0;
            CommonDataGenericError iDBResult = CommonDataGenericError.Success;

            using (SqlConnection conn = new SqlConnection(m_strConn))
            using (SqlCommand cmd = new SqlCommand("SELECT SYS_ProductVersion,SYS_ProductBuild FROM tb_SystemInfo", conn))
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            using (DataTable dbData = new DataTable())
            {
                try
                {
                    m_log.DebugFormat("__WebAPICommonDataUtility__:Enter QueryCALLEDORVersion");

                    // CommandType is left at its default, Text, which matches this inline SELECT.
                    cmd.CommandTimeout = SQL_TIMEOUT;

                    conn.Open();

                    adapter.Fill(dbData);
                    if (dbData == null || dbData.Rows.Count == 0)
                    {
                        m_log.Debug("__WebAPICommonDataUtility__: No Record");
                        iDBResult = CommonDataGenericError.DataNotFound;
                    }
                    else if (dbData != null && dbData.Rows.Count >= 1)
                    {
                        // iCount stays 0 on error or on an empty result, which keeps the copy step
                        // below from reading dbData.
                        iCount = dbData.Rows.Count;
                    }
                }
                catch (SqlException sqlEx)
                {
                    m_log.ErrorFormat("__WebAPICommonDataUtility__: QueryCALLEDORVersion: SQL Exception from sp_AD_QueryUserList:{0}", sqlEx.ToString());
                    iDBResult = CommonDataGenericError.DBError;
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("__WebAPICommonDataUtility__: QueryCALLEDORVersion: Exception: {0}", ex.ToString());
                    iDBResult = CommonDataGenericError.UnknownError;
                }

                CALLEDORVersionRootObject JSONResult = new CALLEDORVersionRootObject();

                try
                {
                    if (iCount > 0)
                    {
                        JSONResult.Data = new CALLEDORVersionData();

                        // With several rows, each one overwrites the previous values, so the last
                        // row returned is the one reported.
                        foreach (DataRow row in dbData.Rows)
                        {
                            JSONResult.Data.Version = row["SYS_ProductVersion"].ToString();
                            JSONResult.Data.BuildNumber = row["SYS_ProductBuild"].ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("__WebAPICommonDataUtility__: QueryCALLEDORVersion: Exception: {0}", ex.ToString());
                    iDBResult = CommonDataGenericError.UnknownError;
                }

                // The meta reflects the worst outcome recorded in iDBResult by either try block.
                JSONResult.Meta = CommonDataReturnCodeUtility.CreateMeta(iDBResult);

                strJSON = JsonConvert.SerializeObject(JSONResult);
            }

            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave QueryCALLEDORVersion");
            m_log.DebugFormat("__WebAPICommonDataUtility__: Result: {0}", strJSON);

            return strJSON;
        }

        /// <summary>
        /// Adds to oSrvList a ServerInfo for each server of the given product whose ServerID is in
        /// hsSrvGUID. The product name comes from two lookups: the ID map turns the numeric ID into
        /// a product type, and the string table turns that type into a display name. Every server
        /// added in one call shares that name.
        /// </summary>
        private void QueryEndpointAgentInstallationInfoHelper(
            ref List<EndpointAgentInstallRoot.ServerInfo> oSrvList,
            HashSet<String> hsSrvGUID,
            int nProductID)
        {
            string productType = m_idMap.GetNamebyIDFromIDMappingTable(nProductID, "SLF_PRODUCT_TVCS", "ProductType");
            string productName = m_stringTable.GetDisplayNameByID(productType, "SLF_PRODUCT_TVCS", "ProductID");
                        
            DataTable dt = ServerList.GetServersByProductID(
                            m_strConn,
                            nProductID,
                            false);

            // Servers missing from hsSrvGUID are dropped. The match is an exact, case-sensitive
            // comparison of the ServerID text against the stored GUID strings.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (hsSrvGUID.Contains(dt.Rows[i]["ServerID"].ToString()))
                {
                    EndpointAgentInstallRoot.ServerInfo srv = new EndpointAgentInstallRoot.ServerInfo();

                    srv.ServerID = dt.Rows[i]["ServerID"].ToString();
                    srv.DisplayName = dt.Rows[i]["DisplayName"].ToString();
                    // ProductID is stored as the decimal text of the numeric ID passed in.
                    srv.ProductID = nProductID.ToString();
                    srv.ProductName = productName;
                    srv.ProductVersion = dt.Rows[i]["ProductVersion"].ToString();
                    srv.IsSaaS = dt.Rows[i]["IsSaaSMode"].ToString();

                    oSrvList.Add(srv);
                }
            }
        }

        /// <summary>
        /// Returns the distinct GUIDs from fn_ACL_GetAccessibleNodesServerOnly for the user GUID,
        /// with null passed as its first argument. An empty set leads
        /// QueryEndpointAgentInstallationInfo to list no servers.
        /// </summary>
        private HashSet<String> QueryAccessibleNodesServerOnly(String strUserGuid)
        {
            HashSet<String> hsSrvGUID = new HashSet<String>();

            using (SqlConnection conn = new SqlConnection(m_strConn))
            using (SqlCommand cmd = new SqlCommand("", conn))
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            using (DataTable dbRst = new DataTable())
            {
                try
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = SQL_TIMEOUT;

                    cmd.CommandText = "SELECT DISTINCT Guid FROM fn_ACL_GetAccessibleNodesServerOnly(null,@UserGUID)";
                    // The connection is never opened explicitly; Fill opens it for this query and
                    // closes it again.
                    cmd.Parameters.AddWithValue("@UserGUID", strUserGuid);

                    adapter.Fill(dbRst);

                    // Store Server Guid to hsSrvGUID
                    if (dbRst != null && dbRst.Rows.Count >= 1)
                    {
                        for (int i = 0; i <dbRst.Rows.Count; i++)
                        {
                            // The HashSet would ignore repeated GUIDs, although DISTINCT already
                            // removes them in the query.
                            hsSrvGUID.Add(dbRst.Rows[i]["Guid"].ToString());
                        }
                    }
                }
                catch (SqlException sqlEx)
                {
                    m_log.ErrorFormat("__WebAPICommonDataUtility__: {0}: SQL Exception: {1}"
                        , MethodBase.GetCurrentMethod().Name
                        , sqlEx.ToString());
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("__WebAPICommonDataUtility__: {0}: Exception: {1}"
                        , MethodBase.GetCurrentMethod().Name
                        , ex.ToString());
                    throw;
                }
            }

            return hsSrvGUID;
        }

        /// <summary>
        /// Lists, as JSON with a meta code, the servers of two product IDs that the given user may
        /// access.
        /// </summary>
        public String QueryEndpointAgentInstallationInfo(String strUserGuid)
        {
            m_log.DebugFormat("__WebAPICommonDataUtility__: >>>> Enter {0}", MethodBase.GetCurrentMethod().Name);

            CommonDataGenericError ErrorCode = CommonDataGenericError.Success;

            // 1.) Get Server GUID list
            HashSet<String> hsSrvGUID = QueryAccessibleNodesServerOnly(strUserGuid);

            // 2.) Prepare response
            EndpointAgentInstallRoot oSrvInfo = new EndpointAgentInstallRoot();

            // The ACL lookup above sits outside the try, so its exceptions reach the caller.
            // Failures in the helper calls below become UnknownError instead.
            oSrvInfo.Data = new EndpointAgentInstallRoot.SrvList();
            oSrvInfo.Data.ServerList =
                new List<EndpointAgentInstallRoot.ServerInfo>();

            string strRet;
            try
            {
                // Product 15 is collected before product 31001, so its servers come first in
                // ServerList.
                QueryEndpointAgentInstallationInfoHelper(
                    ref oSrvInfo.Data.ServerList,
                    hsSrvGUID,
                    15);

                QueryEndpointAgentInstallationInfoHelper(
                    ref oSrvInfo.Data.ServerList,
                    hsSrvGUID,
                    31001);

            }
            catch (Exception ex)
            {
                // Servers added before the failure stay in the list, so the response can carry
                // partial data together with UnknownError.
                m_log.ErrorFormat("__WebAPICommonDataUtility__: Exception: {0}"
                    , ex.ToString());

                ErrorCode = CommonDataGenericError.UnknownError;
            }

            // The meta is set after the try, so it reflects ErrorCode on both the success and the
            // failure path.
            oSrvInfo.Meta = CommonDataReturnCodeUtility.CreateMeta(ErrorCode); 
            strRet = JsonConvert.SerializeObject(oSrvInfo);

            m_log.DebugFormat("__WebAPICommonDataUtility__: Result: {0}", strRet);
            m_log.DebugFormat("__WebAPICommonDataUtility__: <<<< Leave {0}", MethodBase.GetCurrentMethod().Name);

            return strRet;
        }
 
        /// <summary>
        /// Inserts one usage row into tb_BIFInventory and returns true on success or false on a
        /// SqlException. Exceptions of any other type are not caught and reach the caller.
        /// </summary>
        public Boolean InsertBIFInventoryInfo(String strViewName, String strResourceType, Boolean bIsDrillDown, String strUserGuid)
        {
            m_log.DebugFormat("InsertBIFInventoryInfo: InsertBIFInventoryInfo() >>>");

            Boolean bResult = false;

            String strSQL = @"INSERT INTO dbo.tb_BIFInventory(ViewName, ResourceType, IsDrillDown, UserGuid, EventTime) VALUES (@ViewName, @ResourceType, @IsDrillDown, @UserGuid, @EventTime)";

            try
            {
                using (SqlConnection conn = new SqlConnection(m_strConn))
                using (SqlCommand cmd = new SqlCommand(strSQL, conn))
                {
                    conn.Open();
                    cmd.CommandType = CommandType.Text;

                    cmd.Parameters.Add("@ViewName", SqlDbType.NVarChar, 20).Value = strViewName;
                    // A null or empty resource type is stored as SQL NULL rather than as an empty
                    // string.
                    cmd.Parameters.Add("@ResourceType", SqlDbType.NVarChar, 20).Value = (!String.IsNullOrEmpty(strResourceType)) ? strResourceType : (object)DBNull.Value;
                    cmd.Parameters.Add("@IsDrillDown", SqlDbType.Bit).Value = bIsDrillDown;
                    // UserGuid is sent as Char(36), the length of a GUID in its hyphenated text
                    // form.
                    cmd.Parameters.Add("@UserGuid", SqlDbType.Char, 36).Value = strUserGuid;
                    // DateTime.Now stamps the row with the server's local time, not UTC.
                    cmd.Parameters.Add("@EventTime", SqlDbType.DateTime).Value = DateTime.Now;

                    cmd.ExecuteNonQuery();
                }
                bResult = true;
            }
            catch (SqlException sqlEx)
            {

                m_log.ErrorFormat("InsertBIFInventoryInfo: Exception = {0}",
                    sqlEx.ToString());

                bResult = false;
            }

            m_log.DebugFormat("InsertBIFInventoryInfo: InsertBIFInventoryInfo() <<<");

            return bResult;
        }

        /// <summary>
        /// Records one MenuByUser entry for the menu ID through
        /// CALLEDORBifHelper.BatchUpdateBIFInfo. Only a SqlException is turned into false; other
        /// exceptions propagate.
        /// </summary>
        public Boolean InsertBIFMenuInfo(
            int iMenuID,
            String strUserGuid)
        {
            m_log.DebugFormat("InsertBIFMenuInfo: InsertBIFMenuInfo() >>>");
            Boolean bResult = false;
            try
            {
                /*****************************************************************
                 *  Update tb_BIFInventory
                 *****************************************************************/
                List<Tuple<String, String, String, String>> updateList =
                    new List<Tuple<String, String, String, String>>();

                // The tuple holds, in order: the entry type, the menu ID as text, a null third
                // value and the user GUID.
                updateList.Add(Tuple.Create("MenuByUser", iMenuID.ToString(), (String)null, strUserGuid));
                // The connection string is passed instead of an open connection.
                CALLEDORBifHelper.BatchUpdateBIFInfo(
                    m_strConn,
                    updateList);

                bResult = true;
            }
            catch (SqlException sqlEx)
            {
                m_log.ErrorFormat("InsertBIFMenuInfo: Exception = {0}",
                    sqlEx.ToString());

                bResult = false;
            }

            m_log.DebugFormat("InsertBIFMenuInfo: InsertBIFMenuInfo() <<<");

            return bResult;
        }


        /// <summary>
        /// Queues one WidgetByUser entry per widget name and sends them all in a single
        /// BatchUpdateBIFInfo call. An empty list still makes the call with no entries. A null list
        /// throws NullReferenceException, which is not caught here.
        /// </summary>
        public Boolean InsertBIFWidgetInfo(
            List<String> widgetNameList,
            String strUserGuid)
        {
            m_log.DebugFormat("InsertBIFWidgetInfo: InsertBIFWidgetInfo() >>>");

            Boolean bResult = false;

            try
            {
                /*****************************************************************
                 *  Update tb_BIFInventory
                 *****************************************************************/
                List<Tuple<String, String, String, String>> updateList = 
                    new List<Tuple<String, String, String, String>>();

                // Each name becomes its own tuple, with the same null third value and user GUID as
                // the menu entries.
                foreach (String name in widgetNameList)
                {
                    updateList.Add(Tuple.Create("WidgetByUser", name, (String)null, strUserGuid));
                }

                
                CALLEDORBifHelper.BatchUpdateBIFInfo(
                    m_strConn,
                    updateList);

                bResult = true;
            }
            catch (SqlException sqlEx)
            {
                m_log.ErrorFormat("InsertBIFWidgetInfo: Exception = {0}",
                    sqlEx.ToString());

                bResult = false;
            }

            m_log.DebugFormat("InsertBIFWidgetInfo: InsertBIFWidgetInfo() <<<");
            return bResult;
        }
    }
}
