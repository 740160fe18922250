/*
 * Runs the two command-tracking stored procedures and turns their rows into the response objects
 * that CommandTrackingResource serializes to JSON. The first instance built loads a connection
 * string into static fields, and every later instance and call reuses it.
 * QueryCommandTrackingTable returns one page of issued commands, with paging totals computed from
 * an output parameter. QueryCommandItemTrackingTable returns the per-receiver items of one
 * command, plus a summary of the parent command taken from the first row. Both methods report
 * success through their bool return and hand back data through a ref parameter that is replaced
 * only on success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Web;
using System.Web.UI;

using log4net;

using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommandTrackingUtility.DataModels;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommandTrackingUtility
{
    /// <summary>
    /// Instances are cheap to create, because the database state they depend on lives in static
    /// fields shared by every instance.
    /// </summary>
    public class CommandTrackingDatabaseUtility
    {
        #region Private variables
        private static readonly ILog m_log = LogManager.GetLogger(typeof(CommandTrackingResource));
        /// <summary>
        /// Static, so the lookup in the constructor runs only while this is still null or empty;
        /// once set, it is shared by all instances in the process.
        /// </summary>
        private static string m_strConn;
        private static WebConnectionStrings m_webConnStr = null;
        /// <summary>
        /// Command timeout in seconds, applied to both stored procedure calls.
        /// </summary>
        private const int SQL_TIMEOUT = 30;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandTrackingDatabaseUtility()
        {
            // The first construction resolves the named connection string; later constructions see
            // a non-empty value and skip the lookup entirely.
            if (String.IsNullOrEmpty(m_strConn))
            {
                m_webConnStr = new WebConnectionStrings("db_CMConnectionString");
                m_strConn = m_webConnStr.GetConnectionString();
            }
        }

        /// <summary>
        /// QueryCommandTrackingTable
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool QueryCommandTrackingTable(ref IssuedCommandListData data, DateTime timeStart, DateTime timeEnd, int iMessageID, string strUser, int iStatus, string strOrderBy, string strOrderDirection, int iPageNum, int iPageSize)
        {
            m_log.DebugFormat("__WebAPICommandTrackingUtility__: >>>> Enter {0}", MethodBase.GetCurrentMethod().Name);

            // Format string applied to every trigger and update time produced below, read from the
            // global UI resources so the API output matches the UI's 24-hour display.
            string strDateTimeStyle = (string)HttpContext.GetGlobalResourceObject("calledor_GlobalUIStrings", "DateTimeFormat_24Hour");
            
            // The using stack disposes the table, adapter, command and connection in reverse
            // order, whether the method returns true, returns false or throws.
            using (SqlConnection conn = new SqlConnection(m_strConn))
            using (SqlCommand dbCommand = new SqlCommand("sp_CommandTracking_QueryCommandTracking", conn))
            using (SqlDataAdapter da = new SqlDataAdapter(dbCommand))
            using (DataTable dt = new DataTable())
            {
                try
                {
                    #region add sql parameter

                    // Every parameter below must match the stored procedure's parameter names; the
                    // procedure applies the filtering, sorting and row window.
                    dbCommand.CommandType = CommandType.StoredProcedure;
                    dbCommand.CommandTimeout = SQL_TIMEOUT;

                    dbCommand.Parameters.Add("@StartTime", SqlDbType.DateTime).Value = timeStart;
                    dbCommand.Parameters.Add("@EndTime", SqlDbType.DateTime).Value = timeEnd;
                    dbCommand.Parameters.Add("@MessageID", SqlDbType.Int).Value = iMessageID;
                    dbCommand.Parameters.Add("@UserName", SqlDbType.NVarChar, 64).Value = strUser;
                    dbCommand.Parameters.Add("@Status", SqlDbType.Int).Value = iStatus;
                    dbCommand.Parameters.Add("@OrderBy", SqlDbType.NVarChar, 64).Value = strOrderBy;
                    // Receives the literal ASC or DESC chosen by the caller.
                    dbCommand.Parameters.Add("@OrderDirection", SqlDbType.VarChar, 10).Value = strOrderDirection;
                    // Row window for the requested page: page 3 with 20 per page gives StartRow 40
                    // and EndRow 60. Both values must be positive; the caller reaches this method
                    // only after checking that both are above zero.
                    dbCommand.Parameters.Add("@StartRow", SqlDbType.Int).Value = (iPageNum - 1) * iPageSize;
                    dbCommand.Parameters.Add("@EndRow", SqlDbType.Int).Value = iPageNum * iPageSize;
                    // Total number of matching rows, independent of the page window, returned by
                    // the procedure as an output parameter; its value can be read only after Fill
                    // has consumed the result set.
                    SqlParameter outputIdParam = new SqlParameter("@TotalRecords", SqlDbType.Int);
                    outputIdParam.Value = 0;
                    outputIdParam.Direction = ParameterDirection.Output;
                    dbCommand.Parameters.Add(outputIdParam);
                    #endregion

                    // Because the connection is opened explicitly, Fill leaves it open as it found
                    // it, and the using block closes it.
                    conn.Open();

                    da.Fill(dt);

                    // Parse issued command list 
                    List<CommandInfo> lstCommands = new List<CommandInfo>();               
                    // Builds one CommandInfo per returned row, in the order the procedure sorted
                    // them; every column is copied as a string, so numeric and ID columns reach
                    // JSON as text.
                    foreach (DataRow item in dt.Rows)
                    {
                        CommandInfo commandInfo = new CommandInfo();
                        commandInfo.id = item["CT_ID"].ToString();
                        commandInfo.mother_id = item["CT_MotherID"].ToString();
                        commandInfo.target_group = item["CT_TargetGroup"].ToString();
                        commandInfo.receiver_id = item["CT_ReceiverID"].ToString();
                        commandInfo.user_access_id = item["UserAccessID"].ToString();
                        commandInfo.message_id = item["CTMessageDisplayName"].ToString();
                        // Times are converted through their string form and reformatted with the
                        // UI format. A DBNull column becomes an empty string, Convert.ToDateTime
                        // throws, and the general catch turns the whole call into false.
                        DateTime dtCTTimeTrigger = Convert.ToDateTime(item["TriggerTime"].ToString());
                        commandInfo.trigger_time = dtCTTimeTrigger.ToString(strDateTimeStyle);

                        DateTime dtCTTimeUpdate = Convert.ToDateTime(item["UpdateTime"].ToString());
                        commandInfo.update_time = dtCTTimeUpdate.ToString(strDateTimeStyle);

                        commandInfo.total_command_items = item["CT_TotalCommandItems"].ToString();
                        commandInfo.total_success = item["CT_TotalSuccess"].ToString();
                        commandInfo.error_description = item["CT_ErrorDescription"].ToString();
                        commandInfo.location = item["CT_Location"].ToString();
                        commandInfo.parameters = item["CT_Parameters"].ToString();
                        commandInfo.command_data = item["CT_CommandData"].ToString();
                        commandInfo.total_failure = item["CT_TotalFailure"].ToString();

                        lstCommands.Add(commandInfo);
                    }

                    IssuedCommandListData issuedcommands = new IssuedCommandListData();
                    issuedcommands.commands = lstCommands;

                    // Parse page info                   
                    int iTotalRecords = int.Parse(outputIdParam.Value.ToString());
                    int iTotalPage = 0;
                    // Ceiling division. With 45 records and 20 per page, 45 % 20 = 5, so the page
                    // count is 1 + 2 = 3; 40 records gives exactly 2; 0 records takes the else
                    // branch and yields 0 pages.
                    if( (iTotalRecords > 0) && ( iTotalRecords % iPageSize > 0 ) )  // remainder is not zero
                    {
                        iTotalPage = 1 + iTotalRecords / iPageSize;
                    }
                    else
                    {
                        iTotalPage = iTotalRecords / iPageSize;
                    }

                    
                    PageInfo pageInfo = new PageInfo();
                    pageInfo.total_records = iTotalRecords.ToString();
                    // Echoes the requested page even when it lies beyond total_page; such a
                    // request simply returns an empty commands list.
                    pageInfo.current_page = iPageNum.ToString();
                    pageInfo.total_page = iTotalPage.ToString();  

                    // Combime Page & Issued Command
                    issuedcommands.pages = pageInfo;
                    // data is assigned only here, after every row has parsed, so on any failure
                    // the caller's object is left as it was.
                    data = issuedcommands;
                }
                catch (SqlException ex)
                {
                    // SQL failures and all other exceptions are logged and reported as false; the
                    // caller maps false to a DBError response.
                    m_log.ErrorFormat("__WebAPICommandTrackingUtility__: UpdateTbProductSelected: SQL Exception: {0}", ex.ToString());
                    return false;
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("__WebAPICommandTrackingUtility__: UpdateTbProductSelected: Exception: {0}\n{1}", ex.ToString(), ex.StackTrace);
                    return false;
                }
            }
    
            m_log.DebugFormat("__WebAPICommandTrackingUtility__: <<<< Leave {0}", MethodBase.GetCurrentMethod().Name);
            // This is reached only when the query completed; a caught exception returns false
            // from the catch blocks above.
            return true;
        }

        /// <summary>
        /// Query from Issued Command Table
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool QueryCommandItemTrackingTable(ref CommandDetailInfoListData data, string strCommandID, int iStatus)
        {
            m_log.DebugFormat("__WebAPICommandTrackingUtility__: >>>> Enter {0}", MethodBase.GetCurrentMethod().Name);

            // Created on every call, but used only for rows whose item status requires a live
            // download-progress query.
            CALLEDORUpdatesIPC ipc = new CALLEDORUpdatesIPC();
            string strDateTimeStyle = (string)HttpContext.GetGlobalResourceObject("calledor_GlobalUIStrings", "DateTimeFormat_24Hour");
            
            using (SqlConnection conn = new SqlConnection(m_strConn))
            using (SqlCommand dbCommand = new SqlCommand("sp_CommandTracking_QueryCommandItemTracking", conn))
            using (SqlDataAdapter da = new SqlDataAdapter(dbCommand))
            using (DataTable dt = new DataTable())
            {
                try
                {
                    #region add sql parameter

                    dbCommand.CommandType = CommandType.StoredProcedure;
                    dbCommand.CommandTimeout = SQL_TIMEOUT;

                    // Sent as fixed-length 36-character text, so the command ID must match the
                    // stored value in that form.
                    dbCommand.Parameters.Add("@CommandID", SqlDbType.Char, 36).Value = strCommandID;
                    dbCommand.Parameters.Add("@Status", SqlDbType.Int).Value = iStatus;

                    #endregion

                    conn.Open();
                    da.Fill(dt);

                    OverallCommand overall = new OverallCommand();
                    // Stays false until the first row has filled the parent-command summary, so
                    // only the first row's parent columns are read and later rows' copies are
                    // ignored.
                    bool bFirstInLoop = false;
                    List<CommandDetailInfo> infos = new List<CommandDetailInfo>();
                    foreach (DataRow item in dt.Rows)
                    {
                        // Parse command detail 
                        CommandDetailInfo info = new CommandDetailInfo();                        
                        string strDisplayName = item["DisplayName"].ToString();
                        string strTargetGroup = item["CT_TargetGroup"].ToString();

                        // Target groups other than the two handled here leave display_name unset,
                        // so it serializes as null.
                        if (strTargetGroup.Equals("1"))// By Domain/Group
                        {
                            info.display_name = strDisplayName;
                        }
                        else if (strTargetGroup.Equals("2")) //By Agtnet
                        {
                            // Uses the host name of the machine running this code rather than any
                            // column from the row.
                            info.display_name = System.Net.Dns.GetHostName();
                        }

                        info.id = item["CIT_ID"].ToString();
                        info.receiver_id = item["CIT_ReceiverID"].ToString();
                        info.command_id = item["CIT_CommandID"].ToString();
                        info.message_id = item["CIT_MessageID"].ToString();

                        DateTime dtCTTimeTrigger = Convert.ToDateTime(item["TriggerTime"].ToString());
                        info.trigger_time = dtCTTimeTrigger.ToString(strDateTimeStyle);
                        DateTime dtCTTimeUpdate = Convert.ToDateTime(item["UpdateTime"].ToString());
                        info.update_time = dtCTTimeUpdate.ToString(strDateTimeStyle);

                        // Status text from the row, possibly extended below with a download
                        // percentage.
                        string strStatus = item["Status"].ToString();
                        // When the item's numeric status is 420, a progress value is requested for
                        // the command ID and appended: a progress of 35 turns the status into the
                        // row text followed by ":35%". If the request leaves i unchanged, the
                        // suffix reads ":0%".
                        if (item["CIT_Status"].ToString().Equals("420"))
                        {
                            int i = 0;
                            ipc.DownloadProgressQueryRequest(info.command_id, ref i);
                            strStatus = strStatus + ":" + i.ToString() + "%";
                        }
                        info.status = strStatus;

                        info.error_description = item["CIT_ErrorDescription"].ToString();
                        info.location = item["CIT_Location"].ToString();
                        info.parameters = item["CIT_Parameters"].ToString();
                        
                        infos.Add(info);

                        //Parse mother command detail 
                        if (bFirstInLoop == false)
                        {
                            // The parent summary's times go through the same string round trip and
                            // UI formatting as the item times.
                            overall.user_access_id = item["UserAccessID"].ToString();

                            DateTime dtTriggerTime = Convert.ToDateTime(item["CT_TriggerTime"].ToString());
                            overall.trigger_time = dtTriggerTime.ToString(strDateTimeStyle);
                            DateTime dtUpdateTime = Convert.ToDateTime(item["CT_UpdateTime"].ToString());
                            overall.update_time = dtUpdateTime.ToString(strDateTimeStyle);

                            overall.total_command_items = item["CT_TotalCommandItems"].ToString();
                            overall.total_success = item["CT_TotalSuccess"].ToString();
                            overall.parameters = item["CT_Parameters"].ToString();
                            overall.total_failure = item["CT_TotalFailure"].ToString();

                            bFirstInLoop = true;
                        }
                    }

                    // combine detail item into the list
                    CommandDetailInfoListData commandListData = new CommandDetailInfoListData();
                    // With no rows, issuedcommands is an empty list and commands is an
                    // OverallCommand with none of its fields set.
                    commandListData.issuedcommands = infos;

                    // combine mother command 
                    commandListData.commands = overall;

                    // As in the summary query, data changes only after every row has parsed.
                    data = commandListData;
                }
                catch (SqlException ex)
                {
                    // Any exception, including a time column that fails to convert, ends the call
                    // with false and leaves data untouched.
                    m_log.ErrorFormat("__WebAPICommandTrackingUtility__: UpdateTbProductSelected: SQL Exception: {0}", ex.ToString());
                    return false;
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("__WebAPICommandTrackingUtility__: UpdateTbProductSelected: Exception: {0}\n{1}", ex.ToString(), ex.StackTrace);
                    return false;
                }
            }
            m_log.DebugFormat("__WebAPICommandTrackingUtility__: <<<< Leave {0}", MethodBase.GetCurrentMethod().Name);
            // As above, true is returned only when the query completed.
            return true;
        }
    }
}
