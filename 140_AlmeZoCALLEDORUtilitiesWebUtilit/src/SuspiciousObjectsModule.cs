/*
 * Reads and writes settings, blacklist and whitelist data in a SQL Server database, mostly through
 * stored procedures, and turns query results into XML strings. Each method that touches the
 * database opens its own SqlConnection from the connection string a constructor stored, so
 * instances hold no open connection between calls. The public blacklist and whitelist readers
 * first check a configuration flag through IsAllowTMProductToQueryBlackList; when it is false they
 * skip the query and return a bare XML envelope. Settings writes go to an XML configuration
 * wrapper first and reach the database only if that stage returned true. Error handling differs by
 * method: some log and rethrow, others log and return an empty, null or default result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.Web;
using System.Diagnostics;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.SuspiciousObjectsModule
{
    /// <summary>
    /// Instances keep only the connection string, so separate calls share no database state and can
    /// run in any order once constructed.
    /// </summary>
    public class SuspiciousObjectsModule
    {
        private static readonly ILog m_log = LogManager.GetLogger(typeof(SuspiciousObjectsModule));
        private static TippingPointInfo staticInfotemp = new TippingPointInfo();        

        /// <summary>
        /// Set only by the parameterless constructor; the overload taking a connection string
        /// leaves it null.
        /// </summary>
        private AlmeZo.CALLEDOR.Utilities.Web.WebConnectionStrings m_objWebConnectionString = null;
        /// <summary>
        /// Connection string used by every database method here; each call builds a fresh
        /// SqlConnection from it.
        /// </summary>
        private string strDBConnection = string.Empty;

        private const string CONF_NAME_API_KEY = "m_apiKey";
        /// <summary>
        /// Both ordinals are 0 because the API key and the source GUID are each read from the first
        /// column of their procedure's result.
        /// </summary>
        private const int COL_IDX_API_KEY = 0;
        private const int COL_IDX_SOURCE_GUID = 0;
        /// <summary>
        /// Names of stored procedures run with CommandType.StoredProcedure; several other procedure
        /// names are written inline in the methods that call them.
        /// </summary>
        internal struct SPs
        {
            internal static readonly string sp_SetSuspiciousObjectDistribution = "sp_SetSuspiciousObjectDistribution";
            internal static readonly string sp_GetSuspiciousObjectDistribution = "sp_GetSuspiciousObjectDistribution";
            internal static readonly string sp_GetHubControlManagerSetting = "sp_GetHubControlManagerSetting";
            internal static readonly string sp_Update_SystemConfiguration = "sp_Update_SystemConfiguration";
            internal static readonly string sp_QuerySystemConfiguration = "sp_QuerySystemConfiguration";
            internal static readonly string sp_QuerySystemInfo = "sp_QuerySystemInfo";
        }
        /// <summary>
        /// Parameter names shared by the configuration read (sp_QuerySystemConfiguration) and the
        /// configuration update (sp_Update_SystemConfiguration).
        /// </summary>
        internal struct SPInputKeys
        {
            internal static readonly string Name = "@Name";
            internal static readonly string Value = "@Value";
        }
        /// <summary>
        /// Configuration key whose value IsAllowTMProductToQueryBlackList converts to a bool to
        /// decide whether blacklist and whitelist queries return records.
        /// </summary>
        internal struct SettingKeys
        {
            internal static readonly string m_chkReputationListDeployment = "m_chkReputationListDeployment";
        }

        #region typedef for WS functionability 
        /// <summary>
        /// Column ordinals for the row from sp_GetSuspiciousObjectDistribution.
        /// ParseTippingPointInfoFromReader casts each member to int, so the member order must match
        /// the procedure's column order exactly: DefaultServerName is 0, Password is 3,
        /// LastUpdateTime is 6 and TagNameCategory is 15. Inserting or reordering a member shifts
        /// every ordinal after it.
        /// </summary>
        private enum enTippingPointSettings
        {
            DefaultServerName,
            ServerAddress,
            Username,
            Password,
            IsEnable,
            RiskRating,
            LastUpdateTime,
            IsSuccess,
            IsEnableTagRiskRating,
            TagNameRiskRating,
            IsEnableTagProductName,
            TagNameProductName,
            IsEnableTagPublisher,
            TagNamePublisher,
            IsEnableTagCategory,
            TagNameCategory

        }
        #endregion
        /// <summary>
        /// Resolves the connection string once, at construction, from the WebConnectionStrings
        /// entry named db_CMConnectionString.
        /// </summary>
        public SuspiciousObjectsModule()
        {
            m_objWebConnectionString = new AlmeZo.CALLEDOR.Utilities.Web.WebConnectionStrings("db_CMConnectionString");
            strDBConnection = m_objWebConnectionString.GetConnectionString();
        }

        /// <summary>
        /// Stores the given string as is; nothing is opened or checked until a method runs.
        /// </summary>
        public SuspiciousObjectsModule(string strConnectionString)
        {
            strDBConnection = strConnectionString;
        }

        #region Managed Product Settings
        /// <summary>
        /// Returns the first column of the first row that sp_QuerySystemConfiguration yields for
        /// key, or an empty string when no row comes back. Any exception is logged together with
        /// the key and rethrown to the caller.
        /// </summary>
        public string GetAlmeZoManagedProductSettings(string key)
        {
            string val = string.Empty;
            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand(SuspiciousObjectsModule.SPs.sp_QuerySystemConfiguration, conn))
                {
                    try
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(SuspiciousObjectsModule.SPInputKeys.Name, SqlDbType.NVarChar, 256).Value = key;

                        conn.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // GetString throws if the value is NULL, which reaches the catch
                                // and is rethrown; break stops after the first row, so later rows
                                // are ignored.
                                val = reader.GetString(0);

                                break;
                            }
                        }
                    }
                    catch (System.Exception exp)
                    {
                        m_log.ErrorFormat("GetAlmeZoManagedProductSettings: Exception: {0}, key={1}", exp.Message, key);

                        throw exp;
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Reads one row from sp_GetHubControlManagerSetting into a new CalledorSoDist and returns
        /// it. Any exception, including a failed role parse, is logged and rethrown.
        /// </summary>
        public CalledorSoDist GetHubControlManagerSettings()
        {
            CalledorSoDist info = new CalledorSoDist();

            m_log.Debug("GetHubControlManagerSettings");

            try
            {
                using (SqlConnection conn = new SqlConnection(strDBConnection))
                {
                    using (SqlCommand cmd = new SqlCommand(SuspiciousObjectsModule.SPs.sp_GetHubControlManagerSetting, conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        conn.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // Only the first row is used; with no row the object keeps whatever
                            // its own constructor set.
                            if (reader.Read())
                            {
                                // The role text is lowercased and parsed case-insensitively, so
                                // "Edge" becomes EnumHubControlManagerRole.edge; text that names
                                // no member makes Enum.Parse throw, and that exception is rethrown
                                // below.
                                info.CurrentRole = (EnumHubControlManagerRole)Enum.Parse(typeof(EnumHubControlManagerRole), reader["role"].ToString().ToLower(), true);
                                info.HubSyncPeriod = reader["period"].ToString();

                                // URL and API key are read only for the edge role. For other roles
                                // they keep the defaults set by CalledorSoDist.
                                if (info.CurrentRole == EnumHubControlManagerRole.edge)
                                {
                                    info.HubServerURL = reader["url"].ToString();
                                    info.HubAPIkey = reader["api"].ToString();
                                }
                                // Only the exact text "1" turns the proxy on; NULL, "0" or any
                                // other value leaves UseProxy false.
                                if (reader["useProxy"] != DBNull.Value && reader["useProxy"].ToString() == "1")
                                {
                                    info.UseProxy = true;
                                }
                                else
                                {
                                    info.UseProxy = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception exp)
            {
                m_log.ErrorFormat("GetHubControlManagerSettings: Exception: {0}", exp.Message);

                throw exp;
            }

            return info;
        }

        /// <summary>
        /// Writes the settings to the XML configuration first and, only if that returns true, to
        /// the database. Both helpers rethrow on error, so a failure reaches the caller as an
        /// exception; a true result means both stages ran for every key.
        /// </summary>
        public bool SetHubControlManagerSettings(Dictionary<string, string> settingsDic)
        {
            m_log.DebugFormat("Enter SetHubControlManagerSettings >>>>");

            bool isSuccess = false;

            // Set data to XML
            isSuccess = SetAlmeZoManagedProductSettingsToXML(settingsDic);

            if (isSuccess)
            {
                // Set data to DB
                isSuccess = SetAlmeZoManagedProductSettingsToDB(settingsDic);
            }

            m_log.DebugFormat("Leave SetHubControlManagerSettings({0}) <<<", isSuccess);
            return isSuccess;
        }

        /// <summary>
        /// Same two-stage write as SetHubControlManagerSettings: the XML configuration, then one
        /// sp_Update_SystemConfiguration call per key.
        /// </summary>
        public bool SetAlmeZoManagedProductSettings(Dictionary<string, string> settingsDic)
        {
            m_log.Debug("Enter SetAlmeZoManagedProductSettings >>>");

            bool isSuccess = false;

            // Set data to XML
            isSuccess = SetAlmeZoManagedProductSettingsToXML(settingsDic);

            if (isSuccess)
            {
                // Set data to DB
                isSuccess = SetAlmeZoManagedProductSettingsToDB(settingsDic);
            }

            m_log.DebugFormat("Leave SetAlmeZoManagedProductSettings({0}) <<<", isSuccess);
            return isSuccess;
        }
        #endregion

        #region TippingPointSettings
        /// <summary>
        /// Sends every field of info to sp_SetSuspiciousObjectDistribution and returns true only
        /// when the procedure's RETURN value is 1. Any exception is logged and gives false; nothing
        /// is rethrown.
        /// </summary>
        public bool SetTippingPointSettings(TippingPointInfo info)
        {
            m_log.Debug("SetTippingPointSettings");

            bool bResult = false;

            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                SqlCommand cmd = new SqlCommand(SuspiciousObjectsModule.SPs.sp_SetSuspiciousObjectDistribution, conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@bEnableSendToHP", SqlDbType.SmallInt).Value = info.BEnableSendToHP;
                cmd.Parameters.Add("@bEnableTagRiskRating", SqlDbType.SmallInt).Value = info.BEnableTagRiskRating;
                cmd.Parameters.Add("@bEnableTagProductName", SqlDbType.SmallInt).Value = info.BEnableTagProductName;
                cmd.Parameters.Add("@bEnableTagPublisher", SqlDbType.SmallInt).Value = info.BEnableTagPublisher;
                cmd.Parameters.Add("@bEnableTagCategory", SqlDbType.SmallInt).Value = info.BEnableTagCategory;
                cmd.Parameters.Add("@strServerName", SqlDbType.VarChar, 512).Value = info.StrServerName;
                cmd.Parameters.Add("@strUserName", SqlDbType.VarChar, 256).Value = info.StrUserName;
                cmd.Parameters.Add("@strPassword", SqlDbType.VarChar, 256).Value = info.StrPassword;
                cmd.Parameters.Add("@strTagProductName", SqlDbType.VarChar, 256).Value = info.StrTagProductName;
                cmd.Parameters.Add("@strTagRiskRating", SqlDbType.VarChar, 256).Value = info.StrTagRiskRating;
                cmd.Parameters.Add("@strTagPublisher", SqlDbType.VarChar, 256).Value = info.StrTagPublisher;
                cmd.Parameters.Add("@strTagCategory", SqlDbType.VarChar, 256).Value = info.StrTagCategory;
                cmd.Parameters.Add("@nriskrating", SqlDbType.SmallInt).Value = info.Nriskrating;

                // The procedure's RETURN value comes back through this ReturnValue parameter; the
                // initial 0 is replaced when ExecuteNonQuery completes.
                SqlParameter retVal;
                retVal = cmd.Parameters.Add("@result", SqlDbType.Int);
                retVal.Value = 0;
                retVal.Direction = ParameterDirection.ReturnValue;

                try
                {
                    conn.Open();

                    cmd.ExecuteNonQuery();
                    // A RETURN value of 0 or any number other than 1 leaves bResult false.
                    if (1 == (int)retVal.Value)
                        bResult = true;
                }
                catch (System.Exception e)
                {
                    m_log.Error(
                        String.Format(
                            "Exception : Can't set the TippingPointSettings : {0} information.",
                            "MockString"),
                        e);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Builds a TippingPointInfo from the first row of sp_GetSuspiciousObjectDistribution. An
        /// empty result marks it reset with NIsSuccess -1, the same marker
        /// ParseTippingPointInfoFromReader uses for a NULL IsSuccess column. On an exception the
        /// error is logged and the object is returned as filled so far.
        /// </summary>
        public TippingPointInfo GetTippingPointSettings()
        {
            m_log.Debug("GetTippingPointSettings");

            TippingPointInfo info = new TippingPointInfo();
            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand(SuspiciousObjectsModule.SPs.sp_GetSuspiciousObjectDistribution, conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    try
                    {
                        conn.Open();

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                // HasRows guarantees this Read returns true; only that first row
                                // is parsed.
                                reader.Read();
                                ParseTippingPointInfoFromReader(reader, ref info);
                            }
                            else
                            {
                                info.BIsReset = true;
                                info.NIsSuccess = -1;
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        m_log.Error(
                            String.Format(
                                "Exception : Can't get the TippingPointSettings : {0} information.",
                                "MockString"),
                            e);
                    }
                }
            }
            return info;
        }

        public string GetTippingPointSettings_Sample()
        {
            string val = string.Empty;
            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand("sp_MockStoredProcedure", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    try
                    {
                        conn.Open();

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                            }
                        }
                    }
                    catch (SqlException sqle)
                    {
                        m_log.Error(
                            String.Format(
                                "SQL Exception : Can't get the TippingPointSettings : {0} information.",
                                "MockString"),
                            sqle);
                    }
                }
            } //end of conn

            return val;
        }
        #endregion


        /// <summary>
        /// Looks up the configuration value named by CONF_NAME_API_KEY. If several rows come back
        /// the last one wins; with no row, or after a caught SqlException, the result is null. The
        /// log records only whether a key was found, never its value.
        /// </summary>
        public string GetRestApiKey()
        {
            string apikey = null;

            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand(SuspiciousObjectsModule.SPs.sp_QuerySystemConfiguration, conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 256).Value = CONF_NAME_API_KEY;

                    try
                    {
                        m_log.DebugFormat("[GetRestApiKey] SQL Command: {0}", cmd.CommandText);

                        conn.Open();

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // A NULL value makes GetString throw an exception that is not a
                                // SqlException, so it escapes the catch below and reaches the
                                // caller.
                                apikey = reader.GetString(COL_IDX_API_KEY);
                            }
                        }
                    }
                    catch (SqlException sqle)
                    {
                        m_log.Error("SQL Exception", sqle);
                    }
                }
            }

            m_log.DebugFormat("apiKey: {0}", string.IsNullOrEmpty(apikey) ? "<empty>" : "<set>");
            return apikey;
        }

        /// <summary>
        /// Returns the GUID in the first column of the last row from sp_QuerySystemInfo. With no
        /// row, or after a caught SqlException, the default-constructed SqlGuid is returned. The
        /// blacklist and whitelist readers call this to fill SourceUUID, each call opening its own
        /// connection.
        /// </summary>
        public System.Data.SqlTypes.SqlGuid GetSourceUuid()
        {
            System.Data.SqlTypes.SqlGuid sourceUuid = new System.Data.SqlTypes.SqlGuid();

            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand(SuspiciousObjectsModule.SPs.sp_QuerySystemInfo, conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    try
                    {
                        m_log.DebugFormat("[GetSourceUuid] SQL Command: {0}", cmd.CommandText);

                        conn.Open();

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                sourceUuid = reader.GetSqlGuid(COL_IDX_SOURCE_GUID);
                            }
                        }
                    }
                    catch (SqlException sqle)
                    {
                        m_log.Error("SQL Exception", sqle);
                    }
                }
            }

            return sourceUuid;
        }

#region Rest API "/suspicious/objects/updates" related
        /// <summary>
        /// Reads the current identity value of tb_BlacklistRestJournal into lMaxID and returns true
        /// when id is at or below it. With the identity at 120, id 120 is valid and id 121 is not.
        /// A NULL identity sets lMaxID to 0, so then only ids of 0 or below pass. After a caught
        /// exception lMaxID keeps the caller's value and the comparison still runs with it.
        /// </summary>
        public bool isIdValid(long id, ref long lMaxID)
        {
            bool result = false;
            string strQuery = @"SELECT IDENT_CURRENT('tb_BlacklistRestJournal')";

            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand(strQuery, conn))
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Connection = conn;
                    cmd.CommandText = strQuery;

                    try
                    {
                        m_log.DebugFormat("[isIdValid] SQL Command: {0}", cmd.CommandText);
                        conn.Open();

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (!Convert.IsDBNull(reader.GetValue(0)))
                                {
                                    // IDENT_CURRENT returns numeric(38,0), which the reader
                                    // exposes as decimal; reading it as decimal and then casting
                                    // is why this is not GetInt64.
                                    lMaxID = (long)reader.GetDecimal(0);
                                }
                                else
                                {
                                    lMaxID = 0;
                                }
                            }
                        }
                    }
                    catch (SqlException sqle)
                    {
                        m_log.Error("SQL Exception", sqle);
                    }
                    catch (InvalidCastException e)
                    {
                        m_log.Error("InvalidCastException", e);
                    }
                }
            }

            // This comparison runs even when the query failed, using whatever lMaxID holds at this
            // point.
            if (id <= lMaxID)
            {
                result = true;
            }

            m_log.InfoFormat("result = {0}", result);

            return result;
        }

        /// <summary>
        /// Returns true when a row of tb_BlacklistRESTRegisterProductList has EntityID equal to
        /// strProductGuid. The value is bound as a parameter, and WITH(NOLOCK) reads without shared
        /// locks, so uncommitted rows can count. Errors are logged and leave result at its value so
        /// far.
        /// </summary>
        public bool isProductExist(string strProductGuid)
        {
            bool result = false;
            string strQuery = @"SELECT ID FROM tb_BlacklistRESTRegisterProductList WITH(NOLOCK) WHERE EntityID=@strProductGuid";

            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand(strQuery, conn))
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Connection = conn;
                    cmd.CommandText = strQuery;
                    // VarChar is given no size, so the provider takes the size from the value's
                    // length.
                    cmd.Parameters.Add("@strProductGuid", SqlDbType.VarChar).Value = strProductGuid;

                    try
                    {
                        m_log.DebugFormat("[isProductExist] SQL Command: {0}", cmd.CommandText);
                        conn.Open();

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // GetInt64 requires ID to be a bigint; another type throws
                                // InvalidCastException, which is caught below. Any row that reads
                                // successfully sets result to true.
                                if (Convert.IsDBNull(reader.GetInt64(0)))
                                {
                                    result = false;
                                }
                                else
                                {
                                    result = true;
                                }
                            }
                        }
                    }
                    catch (SqlException sqle)
                    {
                        m_log.Error("SQL Exception", sqle);
                    }
                    catch (InvalidCastException e)
                    {
                        m_log.Error("InvalidCastException", e);
                    }
                }
            }

            m_log.InfoFormat("result = {0}", result);

            return result;
        }

        /// <summary>
        /// Returns the SYS_SOExceptionChangeKey value from sp_GetSOExceptionListChangeKey as text,
        /// or "0" when it is NULL. Any exception is logged and leaves an empty string; an empty
        /// result set also lands there, because GetValue fails after Read returns false. The NULL
        /// test uses ordinal 0 while the value is read by name, so that column is expected to come
        /// first.
        /// </summary>
        public string GetWhitelistVersion()
        {
            m_log.DebugFormat("==> GetWhitelistVersion");
            string strResult = string.Empty;
            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand(@"sp_GetSOExceptionListChangeKey", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Connection = conn;

                    try
                    {
                        conn.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            reader.Read();
                            if (!Convert.IsDBNull(reader.GetValue(0)))
                            {
                                strResult = reader["SYS_SOExceptionChangeKey"].ToString();
                            }
                            else
                            {
                                strResult = "0";
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        m_log.ErrorFormat("{0}\n{1}", ex.Message, ex.StackTrace);
                    }
                }
            }

            m_log.DebugFormat("<== GetWhitelistVersion");
            return strResult;
        }

        /// <summary>
        /// Returns one batch of exception-list rows starting at lngLastQueryId, as XML from
        /// BuildWhitelistXml_SAX. When the deployment flag is off it returns only the empty
        /// envelope. A SqlException is logged and leaves an empty string; other exceptions,
        /// including those rethrown by BuildWhitelistXml_SAX, reach the caller.
        /// </summary>
        public string GetWhitelists(string strClientUUID, long lngLastQueryId)
        {
	        m_log.DebugFormat("GetWhitelists: strClientUUID={0}, lngLastQueryId={1}", strClientUUID, lngLastQueryId);
            string xmlBlacklist = string.Empty;
            
            if (!this.IsAllowTMProductToQueryBlackList())
            {
                // With the flag off the reply is the envelope from BuildBlacklistXmlString:
                // MoreReport 0, the source UUID, and no REPORTS element.
                xmlBlacklist = this.BuildBlacklistXmlString(string.Empty, false, GetSourceUuid().ToString());
            }
            else
            {
                System.Data.DataTable dataTable = null;

                // Rows requested per call as @BatchSize; MoreReport is not worked out from this
                // size but from the last row's ID and the @Result output.
                Int32 iWhitelistBatchSize = 500;

                const string storedProcName = @"sp_GetSOExceptionList_ForWhitelistDist";

                using (SqlConnection conn = new SqlConnection(strDBConnection))
                {
                    using (SqlCommand cmd = new SqlCommand(storedProcName, conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@StartIndex", SqlDbType.Int).Value = lngLastQueryId;
                        cmd.Parameters.Add("@BatchSize", SqlDbType.Int).Value = iWhitelistBatchSize;

                        // Output values arrive only after the result set has been read in full,
                        // which Fill does, so this value is read after Fill and passed on as the
                        // total to compare with the last row's ID.
                        SqlParameter lTotalWhitelistCountInDbByThisStartIndex = cmd.Parameters.Add("@Result", SqlDbType.Int);
                        lTotalWhitelistCountInDbByThisStartIndex.Value = 0;
                        lTotalWhitelistCountInDbByThisStartIndex.Direction = ParameterDirection.Output;

                        try
                        {
                            m_log.DebugFormat("[GetWhitelists] SQL Command: {0}", cmd.CommandText);

                            conn.Open();

                            // The table is disposed at the end of this block, after the XML string
                            // has been built from it.
                            using (dataTable = new DataTable())
                            {
                                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                                {
                                    adapter.Fill(dataTable);
                                    // GetSourceUuid opens a second connection while this one is
                                    // still open.
                                    xmlBlacklist = this.BuildWhitelistXml_SAX(dataTable, Convert.ToInt32(lTotalWhitelistCountInDbByThisStartIndex.Value), GetSourceUuid().ToString());
                                }
                            }
                        }
                        catch (SqlException sqle)
                        {
                            m_log.Error("SQLException", sqle);
                        }
                    }
                }
            }

            // The full XML is written to the debug log, so log size grows with the batch.
            if (!string.IsNullOrEmpty(xmlBlacklist))
            {
                m_log.DebugFormat("[GetBlacklistFullInfo] str_xmlWhitelist: {0}", xmlBlacklist);
            }
            else
            {
                m_log.Debug("[GetBlacklistFullInfo] str_xmlWhitelist is null");
            }

            return xmlBlacklist;
        }

        /// <summary>
        /// Same flow as GetBlacklist but calls sp_Restful_GetBlacklistWithFullInfo.
        /// ClientUUID.ToLower runs before the try, so a null ClientUUID throws
        /// NullReferenceException to the caller.
        /// </summary>
        public string GetBlacklistFullInfo(string ClientUUID, long lastQueryId)
        {
            m_log.DebugFormat("GetBlacklistFullInfo: lastQueryId={0}", lastQueryId);
            string xmlBlacklist = string.Empty;
            
            if (!this.IsAllowTMProductToQueryBlackList())
            {
                xmlBlacklist = this.BuildBlacklistXmlString(string.Empty, false, GetSourceUuid().ToString());
            }
            else
            {
                System.Data.DataTable dataTable = null;

                const string storedProcName = @"sp_Restful_GetBlacklistWithFullInfo";

                using (SqlConnection conn = new SqlConnection(strDBConnection))
                {
                    using (SqlCommand cmd = new SqlCommand(storedProcName, conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@nLastQueryId", SqlDbType.BigInt).Value = lastQueryId;
                        // Lowercasing keeps the client key consistent with RegisterProduct,
                        // UnregisterProduct and GetBlacklist, which all bind the UUID lowercased
                        // as Char(36).
                        cmd.Parameters.Add("@sClientUuid", SqlDbType.Char, 36).Value = ClientUUID.ToLower();

                        SqlParameter count = cmd.Parameters.Add("@nRecordCount", SqlDbType.Int);
                        count.Value = 0;
                        count.Direction = ParameterDirection.Output;

                        // @nMoreReport is a bit output that becomes the MoreReport element: 1
                        // gives "1". If the procedure leaves it NULL, Convert.ToBoolean throws
                        // InvalidCastException, which is not caught here.
                        SqlParameter moreReport = cmd.Parameters.Add("@nMoreReport", SqlDbType.Bit);
                        moreReport.Value = 0;
                        moreReport.Direction = ParameterDirection.Output;

                        try
                        {
                            m_log.DebugFormat("[GetBlacklistFullInfo] SQL Command: {0}", cmd.CommandText);

                            conn.Open();

                            using (dataTable = new DataTable())
                            {
                                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                                {
                                    adapter.Fill(dataTable);
                                    xmlBlacklist = this.BuildBlacklistXml_SAX(dataTable, Convert.ToBoolean(moreReport.Value), GetSourceUuid().ToString());
                                }
                            }
                        }
                        catch (SqlException sqle)
                        {
                            m_log.Error("SQLException", sqle);
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(xmlBlacklist))
            {
                m_log.DebugFormat("[GetBlacklistFullInfo] xmlBlacklist: {0}", xmlBlacklist);
            }
            else
            {
                m_log.Debug("[GetBlacklistFullInfo] xmlBlacklist is null");
            }

            return xmlBlacklist;
        }

        public string GetBlacklist(string ClientUUID, long lastQueryId)
        {
            string xmlBlacklist = string.Empty;
            
            if (!this.IsAllowTMProductToQueryBlackList())
            {
                xmlBlacklist = this.BuildBlacklistXmlString(string.Empty, false, GetSourceUuid().ToString());
            }
            else
            {
                Stopwatch sw = Stopwatch.StartNew();
                System.Data.DataTable dataTable = null;

                const string storedProcName = @"sp_Restful_GetBlacklist";

                using (SqlConnection conn = new SqlConnection(strDBConnection))
                {
                    using (SqlCommand cmd = new SqlCommand(storedProcName, conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@nLastQueryId", SqlDbType.BigInt).Value = lastQueryId;
                        cmd.Parameters.Add("@sClientUuid", SqlDbType.Char, 36).Value = ClientUUID.ToLower();

                        SqlParameter count = cmd.Parameters.Add("@nRecordCount", SqlDbType.Int);
                        count.Value = 0;
                        count.Direction = ParameterDirection.Output;

                        SqlParameter moreReport = cmd.Parameters.Add("@nMoreReport", SqlDbType.Bit);
                        moreReport.Value = 0;
                        moreReport.Direction = ParameterDirection.Output;

                        try
                        {
                            m_log.DebugFormat("[GetBlacklist] SQL Command: {0}", cmd.CommandText);

                            conn.Open();

                            using (dataTable = new DataTable())
                            {
                                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                                {
                                    adapter.Fill(dataTable);
                                    xmlBlacklist = this.BuildBlacklistXml_SAX(dataTable, Convert.ToBoolean(moreReport.Value), GetSourceUuid().ToString());
                                }
                            }
                        }
                        catch (SqlException sqle)
                        {
                            m_log.Error("SQLException", sqle);
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(xmlBlacklist))
            {
                m_log.DebugFormat("xmlBlacklist: {0}", xmlBlacklist);
            }
            else
            {
                m_log.Debug("xmlBlacklist is null");
            }

            return xmlBlacklist;
        }

        /// <summary>
        /// Registers a client through sp_Restful_RegisterProduct, storing the UUID lowercased so
        /// later lowercased lookups match. A SqlException is only logged, so the caller gets no
        /// signal that registration failed; a null clientUuid throws before the try.
        /// </summary>
        public void RegisterProduct(string clientUuid, string productName, string hostName, string sourceId)
        {
            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand(@"sp_Restful_RegisterProduct", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@sClientUuid", SqlDbType.Char, 36).Value = clientUuid.ToLower();
                    cmd.Parameters.Add("@sProductName", SqlDbType.NChar, 256).Value = productName;
                    cmd.Parameters.Add("@sHostName", SqlDbType.NChar, 256).Value = hostName;
                    cmd.Parameters.Add("@sSourceId", SqlDbType.VarChar, 16).Value = sourceId;

                    try
                    {
                        m_log.DebugFormat("[RegisterProduct] SQL Command: {0}", cmd.CommandText);
                        conn.Open();
                        cmd.ExecuteNonQuery();
                    }
                    catch (SqlException sqle)
                    {
                        m_log.Error("SQLException", sqle);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the registration for the lowercased UUID through sp_Restful_UnregisterProduct; a
        /// SqlException is only logged.
        /// </summary>
        public void UnregisterProduct(string clientUuid)
        {
            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand(@"sp_Restful_UnregisterProduct", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@sClientUuid", SqlDbType.Char, 36).Value = clientUuid.ToLower();

                    try
                    {
                        m_log.DebugFormat("[UnregisterProduct] SQL Command: {0}", cmd.CommandText);
                        conn.Open();
                        cmd.ExecuteNonQuery();
                    }
                    catch (SqlException sqle)
                    {
                        m_log.Error("SQLException", sqle);
                    }
                }
            }
        }

        /* SAX Style: List<Dictionary<string, string>> */
        private string BuildBlacklistXml_SAXByListDic(List<Dictionary<string, string>> records, bool bmoreReport, string sourceUuid)
        {
            // Writes each dictionary as a REPORT element whose children are named by its keys, in
            // the dictionary's enumeration order, then clears that dictionary, so the caller's
            // records are empty afterwards. Any exception is rethrown.
            string xmlStr = string.Empty;

            try
            {
                // The XML is written to memory and read back as a string; Flush must run before
                // the stream is rewound, or buffered output would be missing from the result.
                MemoryStream wrt_memoryStr = new MemoryStream();
                using (XmlTextWriter writer = new XmlTextWriter(wrt_memoryStr, Encoding.UTF8))
                {
                	writer.WriteStartDocument();
                	writer.WriteStartElement("Return");
                	writer.WriteAttributeString("version", "1.3");
                	writer.WriteElementString("MoreReport", bmoreReport ? "1" : "0");
                	writer.WriteElementString("SourceUUID", sourceUuid);
                	writer.WriteStartElement("REPORTS");

                    for (int i = 0; i < records.Count; i++)
                    {
                		writer.WriteStartElement("REPORT");
                        Dictionary<string, string> dic = records[i];
                        foreach (string ky in dic.Keys)
                        {
                            string val = dic[ky];
                			writer.WriteElementString(ky, val);
                        }
                		writer.WriteEndElement();
                        dic.Clear();
                	}

                	writer.WriteEndElement();
                	writer.WriteEndElement();
                	writer.WriteEndDocument();
                	writer.Flush();

                	// The reader detects the byte order mark, so the UTF-8 preamble the writer put
                	// at the start of the stream is consumed and not returned in the string.
                	using (StreamReader rdr_memoryStr = new StreamReader(wrt_memoryStr, Encoding.UTF8, true))
                    {
                		// Writing left the position at the end; rewinding to 0 before ReadToEnd is
                		// what makes the whole document readable.
                		wrt_memoryStr.Seek(0, SeekOrigin.Begin);
                		xmlStr = rdr_memoryStr.ReadToEnd();
                	}
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return xmlStr;
        }

        /* SAX Style */
        private string BuildWhitelistXml_SAX(System.Data.DataTable dtRecords, int iTotalWhitelistCountInDb, string strSourceUuid)
        {
            // Builds the same envelope as BuildBlacklistXml_SAX but works out MoreReport itself:
            // it is 1 only when the given total is greater than the last row's ID. Rows ending at
            // ID 500 with a total of 1200 give 1; a last ID of 1200 gives 0. An empty table or a
            // non-integer ID leaves it 0.
            string strResult = string.Empty;
            bool bmoreReport = false;
            try
            {
                //To know if have more records by comparing the last record id is less than the total records.
                if (dtRecords.Rows.Count > 0)
                {
                    DataRow rowLastRecord = dtRecords.Rows[dtRecords.Rows.Count - 1];
                    int intLastId= 0;
                    // Indexing "ID" throws if the table has no such column; the catch below logs
                    // and rethrows it.
                    if (int.TryParse(rowLastRecord["ID"].ToString(), out intLastId))
                    {
                        bmoreReport = iTotalWhitelistCountInDb > intLastId ? true : false;
                    }
                }
                MemoryStream wrt_memoryStr = new MemoryStream();
                using (XmlTextWriter writer = new XmlTextWriter(wrt_memoryStr, Encoding.UTF8))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Return");
                    writer.WriteAttributeString("version", "1.3");
                    writer.WriteElementString("MoreReport", bmoreReport ? "1" : "0");
                    writer.WriteElementString("SourceUUID", strSourceUuid);
                    writer.WriteStartElement("REPORTS");

                    for (int i = 0; i < dtRecords.Rows.Count; i++)
                    {
                        writer.WriteStartElement("REPORT");
                        for (int j = 0; j < dtRecords.Columns.Count; j++)
                        {
                            string columnName = dtRecords.Columns[j].ColumnName;
                            object val = dtRecords.Rows[i][j];
                            // NULL columns are left out rather than written as empty elements, so
                            // a REPORT can have fewer children than the table has columns.
                            if (val != DBNull.Value)
                            {
                                // Values pass through ToString, so dates and decimals take the
                                // current thread culture's format.
                                writer.WriteElementString(columnName, val.ToString());
                            }
                        }
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();

                    using (StreamReader rdr_memoryStr = new StreamReader(wrt_memoryStr, Encoding.UTF8, true))
                    {
                        wrt_memoryStr.Seek(0, SeekOrigin.Begin);
                        strResult = rdr_memoryStr.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building is logged and rethrown; GetWhitelists catches only
                // SqlException, so other failures reach its caller.
                m_log.Error("SQLException", ex);
                throw ex;
            }

            return strResult;
        }

        /* SAX Style */
        private string BuildBlacklistXml_SAX(System.Data.DataTable records, bool bmoreReport, string sourceUuid)
        {
            // Streams records into a Return element with a version attribute, MoreReport,
            // SourceUUID and a REPORTS list holding one REPORT per row. Each non-NULL column
            // becomes a child named after the column: a row with A = 7 and B = NULL yields
            // <REPORT><A>7</A></REPORT>. Failures are logged and rethrown.
            string xmlStr = string.Empty;

            try
            {
                MemoryStream wrt_memoryStr = new MemoryStream();
                using (XmlTextWriter writer = new XmlTextWriter(wrt_memoryStr, Encoding.UTF8))
                {
                	writer.WriteStartDocument();
                	writer.WriteStartElement("Return");
                	writer.WriteAttributeString("version", "1.3");
                	writer.WriteElementString("MoreReport", bmoreReport ? "1" : "0");
                	writer.WriteElementString("SourceUUID", sourceUuid);
                	writer.WriteStartElement("REPORTS");

                    for (int i = 0; i < records.Rows.Count; i++)
                    {
                		writer.WriteStartElement("REPORT");
                        for (int j = 0; j < records.Columns.Count; j++)
                        {
                            string columnName = records.Columns[j].ColumnName;
                            object val = records.Rows[i][j];
                            if (val != DBNull.Value)
                            {
                                writer.WriteElementString(columnName, val.ToString());
                            }
                        }
                		writer.WriteEndElement();
                	}

                	writer.WriteEndElement();
                	writer.WriteEndElement();
                	writer.WriteEndDocument();
                	writer.Flush();

                	using (StreamReader rdr_memoryStr = new StreamReader(wrt_memoryStr, Encoding.UTF8, true))
                    {
                		wrt_memoryStr.Seek(0, SeekOrigin.Begin);
                		xmlStr = rdr_memoryStr.ReadToEnd();
                	}
                }
            }
            catch (Exception ex)
            {
                m_log.Error("SQLException", ex);
                throw ex;
            }

            return xmlStr;
        }

        /* The ORIGINAL XML Style: Find strictly following XML Schema. But we do not have memory efficiency. */
        private string BuildBlacklistXml_OriXML(System.Data.DataTable records, bool bmoreReport, string sourceUuid)
        {
            // Builds the same envelope with an XmlDocument held fully in memory. Unlike the
            // streaming builders, it writes every column and turns NULL into an empty element, and
            // OuterXml carries no byte order mark. With XmlResolver set to null, no external
            // resources are resolved.
            var result = new XmlDocument();
            result.XmlResolver = null;
            var root = result.DocumentElement;
            XmlDeclaration xmldecl = result.CreateXmlDeclaration("1.0", "UTF-8", null);
            result.AppendChild(xmldecl);

            XmlElement eRoot = result.CreateElement("Return");
            XmlAttribute version = result.CreateAttribute("version");
            version.InnerText = "1.3";
            eRoot.Attributes.Append(version);
            result.AppendChild(eRoot);

            XmlElement eMore = result.CreateElement("MoreReport");
            eMore.InnerText = bmoreReport ? "1" : "0";
            eRoot.AppendChild(eMore);

            XmlElement eUuid = result.CreateElement("SourceUUID");
            eUuid.InnerText = sourceUuid;
            eRoot.AppendChild(eUuid);

            // REPORTS is filled first and appended last, which still places it after MoreReport
            // and SourceUUID, the same order the streaming builders write.
            XmlElement eReports = result.CreateElement("REPORTS");

            for (int i = 0; i < records.Rows.Count; i++)
            {
                XmlElement eReport = result.CreateElement("REPORT");

                for (int j = 0; j < records.Columns.Count; j++)
                {
                    XmlElement eNewTag = result.CreateElement(records.Columns[j].ColumnName);
                    eNewTag.InnerText = records.Rows[i][j].ToString();
                    eReport.AppendChild(eNewTag);
                }

                eReports.AppendChild(eReport);
            }

            eRoot.AppendChild(eReports);

            return result.OuterXml;
        }

        /// <summary>
        /// Builds the envelope by plain string concatenation with no escaping, so sourceUuid and
        /// content go in verbatim and content must already be well-formed XML. The callers here
        /// pass empty content and false, which gives MoreReport 0 and no REPORTS element.
        /// </summary>
        private string BuildBlacklistXmlString(string content, bool bmoreReport, string sourceUuid)
        {
            StringBuilder sb = new StringBuilder(4096);
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sb.Append("<Return version=\"1.3\">");
            sb.Append("<MoreReport>");
            sb.Append(bmoreReport ? "1" : "0");
            sb.Append("</MoreReport>");
            sb.Append("<SourceUUID>");
            sb.Append(sourceUuid);
            sb.Append("</SourceUUID>");
            if (!string.IsNullOrEmpty(content))
                sb.Append(content);
            sb.AppendLine("</Return>");
            return sb.ToString();
        }

        /// <summary>
        /// Drains the reader into a list with one dictionary per row, keyed by column name; a null
        /// reader gives an empty list. NULL columns hold DBNull.Value, and if two columns share a
        /// name only the later value is kept.
        /// </summary>
        private List<Dictionary<string, object>> SqlDataReader2Dictionary(SqlDataReader reader)
        {
            List <Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            if (reader != null)
            {
                while (reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.GetValue(i);
                    }
                    result.Add(row);
                }
            }
            return result;
        }

        /// <summary>
        /// Runs sp_QueryBlacklistJournalByBatch with the watermark, batch size and risk level and
        /// returns its rows as dictionaries. After a caught SqlException the result is null rather
        /// than an empty list.
        /// </summary>
        public List<Dictionary<string, object>> GetBlacklistRestJournal(long watermark, int batchSize, int riskLevel)
        {
            const string strStoreProcedureName1 = @"sp_QueryBlacklistJournalByBatch";
            List<Dictionary<string, object>> reader = null;

            m_log.DebugFormat("[Tipping Point]exec sp_QueryBlacklistJournalByBatch {0}, {1}, {2}", watermark, batchSize, riskLevel);
            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand(strStoreProcedureName1, conn))
                {
                    // Open runs before the try, so a failure to connect throws to the caller
                    // instead of returning null.
                    conn.Open();

                    cmd.CommandType = CommandType.StoredProcedure;
                    try
                    {
                        // AddWithValue takes the SQL type from the CLR value: long becomes bigint
                        // and int becomes int.
                        cmd.Parameters.AddWithValue("@Watermark", watermark);
                        cmd.Parameters.AddWithValue("@BatchSize", batchSize);
                        cmd.Parameters.AddWithValue("@RiskLevel", riskLevel);
                        using (SqlDataReader read = cmd.ExecuteReader())
                        {
                            reader = SqlDataReader2Dictionary(read);
                        }
                    }                       
                    catch (SqlException sqle)
                    {
                        m_log.Error("SQLException", sqle);
                    }                   
                }
            }
            return reader;
        }
        /// <summary>
        /// Stores the outcome of a run for the setting ID through
        /// sp_UpdateTippingPointRelatedStatus. Open runs outside the try, so a connection failure
        /// throws; a SqlException during execution is only logged.
        /// </summary>
        public void UpdateTippingPointSettingStatus(long ID, long watermark, DateTime? lastUpdateTime, bool Success)
        {
            const string strStoreProcedureName2 = @"sp_UpdateTippingPointRelatedStatus";

            m_log.DebugFormat("[Tipping Point]exec sp_UpdateTippingPointRelatedStatus {0}, {1}, {2}, {3}", ID, watermark, lastUpdateTime, Success);
            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand(strStoreProcedureName2, conn))
                {
                    conn.Open();

                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    try
                    {
                        cmd.Parameters.AddWithValue("@ID", ID);
                        cmd.Parameters.AddWithValue("@Watermark", watermark);
                        if (lastUpdateTime == null)
                        {
                            cmd.Parameters.AddWithValue("@LastUpdateTime", null);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@LastUpdateTime", lastUpdateTime);
                        }
                        cmd.Parameters.AddWithValue("@IsSuccess", Success);
                        cmd.ExecuteNonQuery();
                    }
                    catch (SqlException sqle)
                    {
                        m_log.Error("SQLException", sqle);
                    }
                }
            }
        }
        /// <summary>
        /// Maps each row of sp_QueryEnabledTippingPointTag from AppendColumn to TagName. Open runs
        /// outside the try, so a connection failure reaches the caller.
        /// </summary>
        public Dictionary<string, string> GetEnabledTippingPointTag(long ID)
        {
            const string strStoreProcedureName3 = @"sp_QueryEnabledTippingPointTag";
            Dictionary<string, string> result = new Dictionary<string, string>();

            m_log.DebugFormat("[Tipping Point]exec sp_QueryEnabledTippingPointTag {0}", ID);
            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand(strStoreProcedureName3, conn))
                {
                    conn.Open();

                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    try
                    {
                        cmd.Parameters.AddWithValue("@ID", ID);
                        using (SqlDataReader read = cmd.ExecuteReader())
                        {
                            while (read.Read())
                            {
                                // Dictionary.Add throws ArgumentException on a repeated
                                // AppendColumn; that is not a SqlException, so it propagates to
                                // the caller.
                                result.Add(read["AppendColumn"].ToString(), read["TagName"].ToString());//ex:RiskLevel,Risk  
                            }
                        }    
                    }
                    catch (SqlException sqle)
                    {
                        m_log.Error("SQLException", sqle);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns every row of sp_QueryAllEnabledTippingPointSetting as dictionaries, or null
        /// after a caught SqlException; a failure in Open, which runs outside the try, throws to
        /// the caller.
        /// </summary>
        public List<Dictionary<string, object>> GetAllEnabledTippingPointSetting()
        {
            const string strStoreProcedureName4 = @"sp_QueryAllEnabledTippingPointSetting";
            m_log.DebugFormat("[Tipping Point]exec sp_QueryAllEnabledTippingPointSetting");
            List<Dictionary<string, object>> reader = null;

            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand(strStoreProcedureName4, conn))
                {
                    conn.Open();

                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    try
                    {
                        using (SqlDataReader read = cmd.ExecuteReader())
                        {
                            reader = SqlDataReader2Dictionary(read);
                        }  
                    }
                    catch (SqlException sqle)
                    {
                        m_log.Error("SQLException", sqle);
                    }
                }
            }
            return reader;
        }

        /// <summary>
        /// Copies the current row into info by the fixed ordinals of enTippingPointSettings. Flag
        /// columns are read with GetInt16, so they must be non-NULL smallint, and only 1 counts as
        /// true. String columns go through GetString, which throws on NULL and ends
        /// GetTippingPointSettings in its catch.
        /// </summary>
        private void ParseTippingPointInfoFromReader(SqlDataReader reader, ref TippingPointInfo info)
        {
            //add value one by one
            string sValue = string.Empty;
            Int16 nValue = -1;

            sValue = reader.GetString((int)enTippingPointSettings.DefaultServerName);

            sValue = string.Empty;  //reserved for early used
            info.StrServerName = reader.GetString((int)enTippingPointSettings.ServerAddress);
            info.StrUserName = reader.GetString((int)enTippingPointSettings.Username);
            info.StrPassword = reader.GetString((int)enTippingPointSettings.Password);

            nValue = reader.GetInt16((int)enTippingPointSettings.IsEnable);
            if (1 == nValue)
                info.BEnableSendToHP = true;
            else
                info.BEnableSendToHP = false;  //others means false , ex : 0 & null...

            // GetInt16 needs RiskRating to be a non-NULL smallint; the number is stored without a
            // range check.
            info.Nriskrating = reader.GetInt16((int)enTippingPointSettings.RiskRating);

            // A non-NULL LastUpdateTime sets DT_LastUpdateTime and clears BIsReset; NULL marks the
            // settings as reset and leaves DT_LastUpdateTime untouched.
            if (DBNull.Value != reader.GetValue((int)enTippingPointSettings.LastUpdateTime))
            {
                DateTime? blah = new DateTime?();
                blah = reader.GetDateTime((int)enTippingPointSettings.LastUpdateTime);
                info.DT_LastUpdateTime = blah;
                info.BIsReset = false;
            }
            else
            {
                info.BIsReset = true;
            }

            // NIsSuccess is three-valued: 1 for a stored 1, 0 for any other number, and -1 for
            // NULL.
            if (DBNull.Value != reader.GetValue((int)enTippingPointSettings.IsSuccess))
            {
                nValue = reader.GetInt16((int)enTippingPointSettings.IsSuccess);
                if (1 == nValue)
                    info.NIsSuccess = 1;
                else
                    info.NIsSuccess = 0;
            }
            else
            {
                info.NIsSuccess = -1;   //means null value
            }

            nValue = reader.GetInt16((int)enTippingPointSettings.IsEnableTagRiskRating);
            if (1 == nValue)
                info.BEnableTagRiskRating = true;
            else
                info.BEnableTagRiskRating = false;
                       
            info.StrTagRiskRating = reader.GetString((int)enTippingPointSettings.TagNameRiskRating);

            nValue = reader.GetInt16((int)enTippingPointSettings.IsEnableTagProductName);
            if (1 == nValue)
                info.BEnableTagProductName = true;
            else
                info.BEnableTagProductName = false;
            info.StrTagProductName = reader.GetString((int)enTippingPointSettings.TagNameProductName);


            nValue = reader.GetInt16((int)enTippingPointSettings.IsEnableTagPublisher);
            if (1 == nValue)
                info.BEnableTagPublisher = true;
            else
                info.BEnableTagPublisher = false;
            info.StrTagPublisher = reader.GetString((int)enTippingPointSettings.TagNamePublisher);

            nValue = reader.GetInt16((int)enTippingPointSettings.IsEnableTagCategory);
            if (1 == nValue)
                info.BEnableTagCategory = true;
            else
                info.BEnableTagCategory = false;
            info.StrTagCategory = reader.GetString((int)enTippingPointSettings.TagNameCategory);
        }        

        /// <summary>
        /// Runs sp_Update_SystemConfiguration once per key on one open connection. There is no
        /// transaction, so if a later key fails the earlier updates stay written; the exception is
        /// logged and rethrown. An empty dictionary runs nothing and returns true.
        /// </summary>
        private bool SetAlmeZoManagedProductSettingsToDB(Dictionary<string, string> settingsDic)
        {
            m_log.Debug("Enter SetAlmeZoManagedProductSettingsToDB >>>");

            bool isSuccess = false;

            // Execute sp
            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand(SuspiciousObjectsModule.SPs.sp_Update_SystemConfiguration, conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    try
                    {
                        conn.Open();

                        foreach (string key in settingsDic.Keys)
                        {
                            // The command is reused across keys, so its parameters are reset to
                            // make each call carry only the current @Name and @Value.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SuspiciousObjectsModule.SPInputKeys.Name, SqlDbType.NVarChar, 256).Value = key;
                            // A null value makes ToString throw NullReferenceException, which the
                            // catch logs and rethrows after any earlier keys were already written.
                            cmd.Parameters.Add(SuspiciousObjectsModule.SPInputKeys.Value, SqlDbType.NVarChar).Value = settingsDic[key].ToString();

                            cmd.ExecuteNonQuery();
                        }

                        isSuccess = true;
                    }
                    catch (System.Exception exp)
                    {
                        m_log.ErrorFormat("SetAlmeZoManagedProductSettingsToXML: Exception: {0}", exp.Message);

                        throw exp;
                    }
                }
            }

            m_log.Debug("Leave SetAlmeZoManagedProductSettingsToDB <<<");
            return isSuccess;
        }

        /// <summary>
        /// Loads the system configuration wrapper with an empty path, then sets each key through
        /// SetValueByName. The load runs outside the try, so a load failure propagates without this
        /// method's error log. Any SetValueByName failure is logged and rethrown; otherwise the
        /// result is true.
        /// </summary>
        private bool SetAlmeZoManagedProductSettingsToXML(Dictionary<string, string> settingsDic)
        {
            m_log.Debug("Enter SetAlmeZoManagedProductSettingsToXML >>>");

            bool isSuccess = false;

            AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper systemCfg = new XmlUtility.SystemConfigurationXmlWrapper();

            ((AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.XmlWrapper)systemCfg).LoadFromFile("");
            try
            {
                foreach (string key in settingsDic.Keys)
                {
                    systemCfg.SetValueByName(key, settingsDic[key]);
                }
                isSuccess = true;
            }
            catch (System.Exception exp)
            {
                m_log.ErrorFormat("SetAlmeZoManagedProductSettingsToXML: Exception: {0}", exp.Message);

                throw exp;
            }

            m_log.Debug("Leave SetAlmeZoManagedProductSettingsToXML <<<");
            return isSuccess;
        }

        /// <summary>
        /// Decides whether the blacklist and whitelist readers run their queries, from the
        /// m_chkReputationListDeployment configuration value.
        /// </summary>
        private bool IsAllowTMProductToQueryBlackList()
        {
            m_log.Debug("Enter IsAllowTMProductToQueryBlackList >>>");
            bool isAllowToQuery = false;

            // Convert.ToBoolean parses "True" or "False" in any letter case; an empty string from
            // a missing row, or "1" or "0", throws FormatException, which the blacklist and
            // whitelist readers do not catch.
            isAllowToQuery = Convert.ToBoolean(GetAlmeZoManagedProductSettings(SuspiciousObjectsModule.SettingKeys.m_chkReputationListDeployment));
            
            m_log.DebugFormat("Leave IsAllowTMProductToQueryBlackList return {0} <<<", isAllowToQuery);

            return isAllowToQuery;
        }

        /// <summary>
        /// Returns true when a row of tb_BlacklistRESTRegisterProductList has SourceID equal to
        /// scourceID, read without shared locks. Errors are logged and leave result at its value so
        /// far: false if the first row failed, true if a row was already read.
        /// </summary>
        public bool IsStillHaveProduct(string scourceID)
        {
            bool result = false;
            string strQuery = @"SELECT ID FROM tb_BlacklistRESTRegisterProductList WITH(NOLOCK) WHERE SourceID=@strScourceID";

            using (SqlConnection conn = new SqlConnection(strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand(strQuery, conn))
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Connection = conn;
                    cmd.CommandText = strQuery;
                    cmd.Parameters.Add("@strScourceID", SqlDbType.VarChar).Value = scourceID;

                    try
                    {
                        m_log.DebugFormat("[isProductExist] SQL Command: {0}", cmd.CommandText);
                        conn.Open();

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // GetInt64 requires ID to be a bigint; another type throws
                                // InvalidCastException, which is caught below. Any row that reads
                                // successfully sets result to true.
                                if (Convert.IsDBNull(reader.GetInt64(0)))
                                {
                                    result = false;
                                }
                                else
                                {
                                    result = true;
                                }  
                            }
                        }
                    }
                    catch (SqlException sqle)
                    {
                        m_log.Error("SQL Exception", sqle);
                    }
                    catch (InvalidCastException e)
                    {
                        m_log.Error("InvalidCastException", e);
                    }
                }
            }

            m_log.InfoFormat("result = {0}", result);

            return result;
        }
        #endregion
    }
}
