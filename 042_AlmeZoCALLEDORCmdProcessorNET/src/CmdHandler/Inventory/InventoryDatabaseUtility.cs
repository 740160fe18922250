/*
 * Wraps the inventory advanced-search database calls. QuertyInventoryAdvSearchSetting reads a
 * stored search setting for a user and filter, either a JSON text or a SQL statement plus a cache
 * SQL statement. DoInventoryAdvSearch passes SQL and cache statements and the filter lists to a
 * stored procedure that fills result tables whose names the caller gives. UpdateJobStatus writes a
 * final status into a job row. Each call builds its own SqlConnection from the stored connection
 * string and disposes it before returning, so instances share nothing else. Errors are handled in
 * three ways: the setting query logs them and returns empty, the search logs and rethrows, and the
 * status update only logs.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using log4net;
using System.Xml;

namespace AlmeZo.CALLEDOR.CmdProcessor.NET.CmdHandler.Inventory
{
    public class InventoryDatabaseUtility
    {
        /// <summary>
        /// One static log4net logger shared by all instances; methods log entry at debug level and
        /// exceptions at error level.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(typeof(InventoryDatabaseUtility));
        /// <summary>
        /// Placed first in every log line from this class, so its entries can be filtered together.
        /// </summary>
        private static readonly string m_Mod = "[cmdInventory]";

        /// <summary>
        /// Only the connection string is kept; no open connection outlives a method call.
        /// </summary>
        private string m_strConn;

        public InventoryDatabaseUtility(string strConnectionString)
        {
            this.m_strConn = strConnectionString;
        }

        private enum EnumItemType
        {
            Tag,
            Filter
        }

        /// <summary>
        /// Reads one search setting through sp_Inventory_QueryAdvSearchSetting. When strQueryType
        /// is exactly "json", the first row's JSONStmt is returned and strSQLCacheStmt is set
        /// empty. For any other value, the row's SQLStmt is returned and its CacheSQLStmt goes into
        /// strSQLCacheStmt. A non-success return code, no rows, or an exception all yield an empty
        /// string.
        /// </summary>
        public string QuertyInventoryAdvSearchSetting(
            string strFilterID,
            string strQueryType,
            string strUserGuid,
            ref string strSQLCacheStmt)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}",
                m_Mod, this.GetType().Name, MethodInfo.GetCurrentMethod().Name);

            string strQuerySQLorJSON = "";

            // A single-pass loop: the catch blocks break out of it to reach the leave log and the
            // return, and the break after the using blocks ends the normal path.
            while (true)
            {
                // Use using block for correct dispose of object
                using (SqlConnection oDBConnection = new SqlConnection(this.m_strConn))
                {
                    using (SqlCommand oDBCmd = new SqlCommand("sp_Inventory_QueryAdvSearchSetting", oDBConnection))
                    {
                        try
                        {
                            oDBCmd.CommandType = CommandType.StoredProcedure;

                            // Sizes cap what is sent: 36 characters fits a GUID in hyphenated text
                            // form, and the filter ID and query type go as varchar(16).
                            oDBCmd.Parameters.Add("@strUserGUID", SqlDbType.Char, 36).Value = strUserGuid;
                            oDBCmd.Parameters.Add("@strFilterID", SqlDbType.VarChar, 16).Value = strFilterID;
                            oDBCmd.Parameters.Add("@strQueryType", SqlDbType.VarChar, 16).Value = strQueryType;

                            oDBCmd.CommandTimeout = 30;
                            // The procedure's RETURN code arrives through this parameter. It is
                            // read only after Fill has run the command.
                            SqlParameter oParamReturn = oDBCmd.Parameters.Add("@result", SqlDbType.Int);
                            oParamReturn.Value = 0;
                            oParamReturn.Direction = ParameterDirection.ReturnValue;

                            // Opening the connection first means Fill leaves it open; the using
                            // block closes and disposes it afterwards.
                            oDBConnection.Open();

                            DataTable dt = new DataTable();
                            SqlDataAdapter da = new SqlDataAdapter(oDBCmd);
                            da.Fill(dt);

                            // The code is compared below with InventoryGenericError.Success (0).
                            // Any other code, for example 7, leaves both outputs empty.
                            int nResult = (int)oParamReturn.Value;
                            // Both outputs are cleared only after the call returns. If it throws
                            // earlier, the ref argument keeps the value the caller passed in.
                            strQuerySQLorJSON = string.Empty;
                            strSQLCacheStmt = string.Empty;

                            if (nResult == (int)InventoryGenericError.Success)
                            {
                                // Success with no rows is not treated as an error: it is logged at
                                // debug level and both outputs stay empty.
                                if (dt == null || dt.Rows.Count == 0)
                                {
                                    m_log.DebugFormat("{0}: No record.", m_Mod);
                                }
                                else
                                {
                                    // The match is case-sensitive, so "JSON" takes the SQL branch.
                                    // Only the first row is read, even if more come back.
                                    if (strQueryType.Equals("json"))
                                    {
                                        strQuerySQLorJSON = dt.Rows[0]["JSONStmt"].ToString();
                                    }
                                    else
                                    {
                                        strQuerySQLorJSON = dt.Rows[0]["SQLStmt"].ToString();
                                        // Only this branch sets the cache statement; in the json
                                        // case it stays empty.
                                        strSQLCacheStmt = dt.Rows[0]["CacheSQLStmt"].ToString();
                                    }
                                    m_log.DebugFormat("{0}: {1}: SQL stmt = {2}",
                                         m_Mod, MethodInfo.GetCurrentMethod().Name, strQuerySQLorJSON);
                                    m_log.DebugFormat("{0}: {1}: Cache SQL stmt = {2}",
                                        m_Mod, MethodInfo.GetCurrentMethod().Name, strSQLCacheStmt);
                                }
                            }
                        }
                        catch (SqlException sqlEx)
                        {
                            m_log.ErrorFormat("{0}: {1}: SQL Exception from sp_Inventory_QueryAdvSearchSetting: {2}",
                                m_Mod, MethodInfo.GetCurrentMethod().Name, sqlEx.Message);
                            // Errors end the method with an empty result instead of propagating.
                            // Callers see the same value as for a missing setting, and only the
                            // log tells the two apart.
                            break;
                        }
                        catch (Exception ex)
                        {
                            m_log.ErrorFormat("{0}: {1}: Exception: {2}",
                                m_Mod, MethodInfo.GetCurrentMethod().Name, ex.Message);
                            break;
                        }
                    }
                }

                break;
            }

            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}",
                m_Mod, this.GetType().Name, MethodInfo.GetCurrentMethod().Name);
            return strQuerySQLorJSON;
        }

        /// <summary>
        /// Runs the advanced search inside the database, which writes its results to the scope and
        /// count tables named by the caller. The returned string is always empty; failures are
        /// logged and rethrown, so the caller marks the job as failed.
        /// </summary>
        public string DoInventoryAdvSearch(
            string strUserGuid,
            string strJobID,
            string strResourceType,
            string strSQLStmt,
            string strSQLCacheStmt,
            string strLabelID,
            string strThreatTypeList,
            string strCETypeList,
            string strThreatNameXml,
            string strActionStatusList,
            string strComplianceList,
            string strADSiteList,
            int nDayRange,
            string strResultTbName_Scope,
            string strResultTbName_Count)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}",
                m_Mod, this.GetType().Name, MethodInfo.GetCurrentMethod().Name);

            string returnXML = "";

            // A single-pass loop like the one above. Here exceptions are rethrown, so only the
            // normal path reaches the break at its end and the leave log.
            while (true)
            {
                // Use using block for correct dispose of object
                using (SqlConnection oDBConnection = new SqlConnection(this.m_strConn))
                {
                    using (SqlCommand oDBCmd = new SqlCommand("sp_CmdInventory_DoAdvSearch", oDBConnection))
                    {
                        try
                        {
                            oDBCmd.CommandType = CommandType.StoredProcedure;

                            // Both IDs go as char(36), the length of a hyphenated GUID string.
                            oDBCmd.Parameters.Add("@UserGUID", SqlDbType.Char, 36).Value = strUserGuid;
                            oDBCmd.Parameters.Add("@JobID", SqlDbType.Char, 36).Value = strJobID;
                            oDBCmd.Parameters.Add("@ResourceType", SqlDbType.VarChar, 64).Value = strResourceType;
                            // Size -1 maps to nvarchar(max), so the SQL statements, threat-name
                            // XML and AD site list have no fixed length limit.
                            oDBCmd.Parameters.Add("@strQuerySQL", SqlDbType.NVarChar, -1).Value = strSQLStmt;
                            oDBCmd.Parameters.Add("@strCacheSQLList", SqlDbType.NVarChar, -1).Value = strSQLCacheStmt;
                            // The label, threat-type and action-status lists are declared as
                            // varchar(256) and the CE type list as varchar(1024); SqlClient
                            // transmits at most the declared size.
                            oDBCmd.Parameters.Add("@LabelID", SqlDbType.VarChar, 256).Value = strLabelID;
                            oDBCmd.Parameters.Add("@ThreatTypeList", SqlDbType.VarChar, 256).Value = strThreatTypeList;
                            oDBCmd.Parameters.Add("@CETypeList", SqlDbType.VarChar, 1024).Value = strCETypeList;
                            oDBCmd.Parameters.Add("@ThreatNameXml", SqlDbType.NVarChar, -1).Value = strThreatNameXml;
                            oDBCmd.Parameters.Add("@ActionStatusList", SqlDbType.VarChar, 256).Value = strActionStatusList;
                            // A null or empty compliance list is sent as SQL NULL rather than as
                            // an empty xml value.
                            oDBCmd.Parameters.Add("@ComplianceListInXml", SqlDbType.Xml).Value = string.IsNullOrEmpty(strComplianceList)
                                                                                                ? (object)DBNull.Value : strComplianceList;
                            oDBCmd.Parameters.Add("@ADSiteIDList", SqlDbType.NVarChar, -1).Value = strADSiteList;
                            oDBCmd.Parameters.Add("@DayRange", SqlDbType.Int).Value = nDayRange;
                            oDBCmd.Parameters.Add("@ResultTbName_Scope", SqlDbType.VarChar, 128).Value = strResultTbName_Scope;
                            oDBCmd.Parameters.Add("@ResultTbName_Count", SqlDbType.VarChar, 128).Value = strResultTbName_Count;

                            // 3600 seconds is one hour, against 30 seconds for the other two calls
                            // in this class, because this call runs the search itself.
                            oDBCmd.CommandTimeout = 3600;

                            oDBConnection.Open();
                            DataTable dt = new DataTable();
                            // The affected-row count that ExecuteNonQuery returns is discarded.
                            oDBCmd.ExecuteNonQuery(); 
                        }
                        catch (SqlException sqlEx)
                        {
                            m_log.ErrorFormat("{0}: {1}: SQL Exception from sp_CmdInventory_DoAdvSearch: {2}",
                                m_Mod, MethodInfo.GetCurrentMethod().Name, sqlEx.Message);
                            // A bare throw keeps the original exception and its stack trace after
                            // logging.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            m_log.ErrorFormat("{0}: {1}: Exception: {2}",
                                m_Mod, MethodInfo.GetCurrentMethod().Name, ex.Message);
                            throw;
                        }
                    }
                }

                break;
            }

            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}",
                m_Mod, this.GetType().Name, MethodInfo.GetCurrentMethod().Name);
            return returnXML;
        }

        /// <summary>
        /// Sets Status to the given text, Progress to 100 and LastAccessTme to the database's
        /// local-time function on the tb_CmdJobList row with this JobID. Exceptions are only
        /// logged, so a failed update does not stop the caller. A JobID that matches no row changes
        /// nothing and raises no error.
        /// </summary>
        public void UpdateJobStatus(string strJobID, string status)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}",
               m_Mod, this.GetType().Name, MethodInfo.GetCurrentMethod().Name);
            using (SqlConnection oDBConnection = new SqlConnection(m_strConn))
            {
                // Status and JobID go in as parameters, not spliced into the text, so any string
                // value is sent as data.
                using (SqlCommand oDBCmd = new SqlCommand("UPDATE tb_CmdJobList SET LastAccessTme = dbo.fn_GetCALLEDORLocalTime(), [Progress] = 100, [Status] =@Status WHERE JobID = @JobID", oDBConnection))
                {
                    try
                    {
                        oDBConnection.Open();
                        // SqlParameter(name, value) infers the SQL type from the value, so a
                        // string is sent as nvarchar.
                        oDBCmd.Parameters.Add(new SqlParameter("@Status", status));
                        oDBCmd.Parameters.Add(new SqlParameter("@JobID", strJobID));
                        oDBCmd.CommandTimeout = 30;
                        oDBCmd.ExecuteNonQuery();
                    }
                    catch (SqlException sqlEx)
                    {
                        m_log.ErrorFormat("{0}: {1}: SQL Exception from UpdateJobStatus: {2}",
                            m_Mod, MethodInfo.GetCurrentMethod().Name, sqlEx.Message);
                    }
                    catch (Exception ex)
                    {
                        m_log.ErrorFormat("{0}: {1}: Exception: {2}",
                            m_Mod, MethodInfo.GetCurrentMethod().Name, ex.Message);
                    }
                }
            }
        }
    }
}
