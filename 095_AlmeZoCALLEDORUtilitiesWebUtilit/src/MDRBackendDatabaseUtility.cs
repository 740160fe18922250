/*
 * Reads and writes the MDR task, command, inquiry and settings records kept in a SQL Server
 * database, turning stored-procedure result rows into the data-model objects used by the web API
 * layer. Every query method opens its own connection from one shared static connection string,
 * fills a DataTable and maps each row by column name. It reports the outcome as a GeneralError and
 * hands back the built object through a ref parameter, which is assigned only on success. The two
 * approval methods write an audit record after the database work, whether that work succeeded or
 * failed. GetSetting builds on RetriveMDRSetting, then adds the sender id and the available
 * contact groups and users.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using log4net;
using Newtonsoft.Json;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIMDRBackendUtility.DataModels;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIContactGroupsUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIMDRBackendUtility
{
    /// <summary>
    /// Holds no per-call state except the date format, so one instance can serve any number of
    /// calls. Each public method opens and disposes its own SqlConnection rather than sharing one.
    /// </summary>
    public class MDRBackendDatabaseUtility
    {
        static private readonly ILog m_log = LogManager.GetLogger(typeof(MDRBackendDatabaseUtility));

        /// <summary>
        /// Static, so the named connection string is resolved once, when the type is first used,
        /// and then shared by every instance and every call.
        /// </summary>
        static WebConnectionStrings m_webConnStr = new WebConnectionStrings("db_CMConnectionString");
        static string m_strConn = m_webConnStr.GetConnectionString();

        /// <summary>
        /// Read from the global UI resources each time an instance is constructed. Every
        /// CreateTime, LastUpdateTime and similar column is rendered as a string with this format
        /// before it is returned.
        /// </summary>
        private readonly string strDateTimeFormat = (string)System.Web.HttpContext.GetGlobalResourceObject("calledor_GlobalUIStrings", "DateTimeFormat_24Hour");

        /// <summary>
        /// Applied as CommandTimeout to each command in this class, except the sender-id read in
        /// GetSetting, which keeps the SqlCommand default.
        /// </summary>
        private const int SQL_TIMEOUT = 30;   //; unit in second

        /// <summary>
        /// Prefix that SaveSetting adds in front of each recipient group name before storing it.
        /// RetriveMDRSetting and GetSetting strip it out again, so callers only ever see bare group
        /// names.
        /// </summary>
        static string GROUPMARK = "(G)";

        public MDRBackendDatabaseUtility()
        {
        }

        public GeneralError QueryPendingTaskInfoList(ref MDR_PendingTaskInfoListRoot data, int page, int pageSize)
        {
            m_log.DebugFormat("__MDRBackendDatabaseUtility__: >>>> Enter {0}", MethodBase.GetCurrentMethod().Name);

            GeneralError retError;
            try
            {
                using (SqlConnection connection = new SqlConnection(m_strConn))
                {
                    using (SqlCommand command = new SqlCommand("sp_MDR_QueryPendingTaskList", connection))
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter(command))
                        {
                            using (DataTable ds = new DataTable())
                            {
                                command.CommandType = CommandType.StoredProcedure;
                                command.CommandTimeout = SQL_TIMEOUT;
                                command.Parameters.Add("@Page", SqlDbType.Int).Value = page;
                                command.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                                // Output parameter for the total number of tasks across all pages.
                                // Its value is only read after Fill has consumed the whole result
                                // set, which is when SQL Server delivers output values.
                                SqlParameter sqlParam = new SqlParameter("@TotalRecords", SqlDbType.Int);
                                sqlParam.Value = 0;
                                sqlParam.Direction = ParameterDirection.Output;
                                command.Parameters.Add(sqlParam);
                                connection.Open();
                                // Fill executes the procedure and loads every returned row. Any
                                // conversion below that throws, such as a non-numeric WARNING_CNT,
                                // abandons the whole page and ends in the generic Exception
                                // branch.
                                da.Fill(ds);
                                List<MDR_PendingTaskInfo> pendingTaskInfoList = new List<MDR_PendingTaskInfo>();
                                foreach (DataRow row in ds.Rows)
                                {
                                    MDR_PendingTaskInfo pendingTaskInfo = new MDR_PendingTaskInfo();
                                    pendingTaskInfo.warningCounts = Convert.ToInt32(row["WARNING_CNT"].ToString());
                                    pendingTaskInfo.taskId = row["TaskID"].ToString();
                                    pendingTaskInfo.description = row["Description"].ToString();
                                    pendingTaskInfo.taskType = row["TaskType"].ToString();
                                    // The TargetType column is stored as isExpandable. A value of
                                    // 0 marks a task with no expandable target list, so its
                                    // warning count is forced to 0 whatever WARNING_CNT held.
                                    pendingTaskInfo.isExpandable = Convert.ToInt16(row["TargetType"].ToString());
                                    if (pendingTaskInfo.isExpandable == 0)
                                    {
                                      //; There will be no warnings in this case 
                                      pendingTaskInfo.warningCounts = 0;
                                    }
                                    // ExtraInfo holds a JSON array of strings. An empty or NULL
                                    // column gives an empty list instead of null, so callers can
                                    // iterate the list without a check.
                                    pendingTaskInfo.fileCollection = string.IsNullOrEmpty(row["ExtraInfo"].ToString()) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(row["ExtraInfo"].ToString());
                                    pendingTaskInfo.createTime = Convert.ToDateTime(row["CreateTime"]).ToString(strDateTimeFormat);
                                    pendingTaskInfo.expirationTime = Convert.ToDateTime(row["ExpirationTime"]).ToString(strDateTimeFormat);
                                    pendingTaskInfo.pendingCount = Convert.ToInt32(row["PendingCount"].ToString());
                                    pendingTaskInfoList.Add(pendingTaskInfo);
                                }

                                MDR_PendingTaskInfoListRoot pendingTaskInfoListRoot = new MDR_PendingTaskInfoListRoot();
                                pendingTaskInfoListRoot.pendingTaskInfoList = pendingTaskInfoList;
                                // The total comes from the output parameter, not from the number
                                // of rows, so it can be larger than pendingTaskInfoList.Count when
                                // several pages exist.
                                pendingTaskInfoListRoot.totalTaskCount = Int32.Parse(sqlParam.Value.ToString());
                                data = pendingTaskInfoListRoot;

                                retError = GeneralError.m_GE_SUCCESS;
                            }
                        }
                    }
                }
            }
            catch (SqlException sex)
            {
                // SQL errors are reported as a database failure and anything else as an unknown
                // error. Neither is rethrown, so callers must check the returned code.
                retError = GeneralError.m_GE_DATABASE_EXECUTE_FAILED;
                m_log.ErrorFormat("__MDRBackendDatabaseUtility__: sp_MDR_QueryPendingTaskList: SQL Exception: {0}", sex.ToString());
            }
            catch (Exception ex)
            {
                retError = GeneralError.m_GE_UNKNOWN_ERROR;
                m_log.ErrorFormat("__MDRBackendDatabaseUtility__: {0} : Exception: {1}\n{2}", MethodBase.GetCurrentMethod().Name, ex.ToString(), ex.StackTrace);
            }

            m_log.DebugFormat("__MDRBackendDatabaseUtility__: <<<< Leave {0}", MethodBase.GetCurrentMethod().Name);

            return retError;
        }

        /// <summary>
        /// Lists the commands belonging to one task for the given user. Each command's host name
        /// and IP list are built from cached MatchCriteria JSON and then overridden by the
        /// MachineName and EI_IPAddressList columns when those are present. Commands left with no
        /// host, no IP and no TargetID are dropped.
        /// </summary>
        public GeneralError QueryPendingCommandInfoList(ref MDR_PendingCommandInfoListRoot data, string taskId, string userGUID)
        {
            m_log.DebugFormat("__MDRBackendDatabaseUtility__: >>>> Enter {0}", MethodBase.GetCurrentMethod().Name);

            GeneralError retError;
            try
            {
                using (SqlConnection connection = new SqlConnection(m_strConn))
                {
                    using (SqlCommand command = new SqlCommand("sp_MDR_QueryPendingCommandListByTaskId", connection))
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter(command))
                        {
                            using (DataTable ds = new DataTable())
                            {
                                command.CommandType = CommandType.StoredProcedure;
                                command.CommandTimeout = SQL_TIMEOUT;
                                // Both ids are sent as fixed-length Char parameters, so the
                                // procedure receives them padded to whatever length it declares.
                                command.Parameters.Add("@TaskID", SqlDbType.Char).Value = taskId;
                                command.Parameters.Add("@UserGUID", SqlDbType.Char).Value = userGUID;
                                connection.Open();
                                da.Fill(ds);
                                List<MDR_PendingCommandInfo> pendingCommandInfoList = new List<MDR_PendingCommandInfo>();
                                // Per-row flag that marks the current command for exclusion. It is
                                // cleared at the end of every iteration so that one broken row
                                // cannot hide the rows that follow it.
                                bool isBrokenCommand = false;
                                foreach (DataRow row in ds.Rows)
                                {
                                    MDR_PendingCommandInfo pendingCommandInfo = new MDR_PendingCommandInfo();
                                    pendingCommandInfo.commandId = row["CommandID"].ToString();
                                    pendingCommandInfo.taskId = taskId;
                                    pendingCommandInfo.hostName = String.Empty;
                                    pendingCommandInfo.ipAddress = new List<string>();
                                    if (!string.IsNullOrEmpty(row["MatchCriteria"].ToString()))
                                    {
                                        foreach(MatchCriteria item in JsonConvert.DeserializeObject<List<MatchCriteria>>(row["MatchCriteria"].ToString()))
                                        {
                                            // The host name is only set while it is still empty,
                                            // so the first non-empty ori_hostname in the array
                                            // wins and later names are ignored.
                                            if(string.IsNullOrEmpty(pendingCommandInfo.hostName))
                                            {
                                                pendingCommandInfo.hostName = string.IsNullOrEmpty(item.ori_hostname) ? string.Empty : item.ori_hostname;
                                            }
                                            if(!string.IsNullOrEmpty(item.ori_ip))
                                            {
                                                pendingCommandInfo.ipAddress.Add(item.ori_ip);
                                            }
                                        }
                                    }

                                    //; if hostName and ip is empty, it means contains broken agent, skip it.
                                    if (!string.IsNullOrEmpty(row["MachineName"].ToString()))
                                    {
                                      //; CALLEDOR-58262. 
                                      //; MachineName and EI_IPAddressList in MatchCriteria are cached object from Scan. Same AgentGUID may have different machine name, which may bring unexpected behavior on query history task page.
                                      //; Append correct values from tb_EPEventRaw/tb_EPEvent instead of tb_ManagedProduct(MatchCriteria are cached from tb_ManagedProduct)
                                        pendingCommandInfo.hostName = row["MachineName"].ToString();
                                    }

                                    if (!string.IsNullOrEmpty(row["EI_IPAddressList"].ToString()))
                                    {
                                        pendingCommandInfo.ipAddress.Clear();
                                       //; Again, IP List is an object cached from Scan. a same agent has different IPs after modifying network adapters.
                                        pendingCommandInfo.ipAddress = row["EI_IPAddressList"].ToString().Split(',').ToList();
                                    }

                                    //; This is to remove broken agent
                                    if (string.IsNullOrEmpty(pendingCommandInfo.hostName.Trim()) && pendingCommandInfo.ipAddress.Count == 0 && string.IsNullOrEmpty(row["TargetID"].ToString().Trim()))
                                    {
                                        // A row is treated as broken only when all three hold
                                        // after trimming: no host name, no IPs and an empty
                                        // TargetID. The check runs before the "N/A" placeholders
                                        // are filled in, because after that the host name and IP
                                        // list would never be empty.
                                        isBrokenCommand = true;
                                    }

                                    // Only an empty host name gets "N/A". A whitespace-only
                                    // MachineName is kept as it is, even though the broken check
                                    // above counted it as empty through Trim.
                                    if (string.IsNullOrEmpty(pendingCommandInfo.hostName))
                                    {
                                        pendingCommandInfo.hostName = "N/A";
                                    }

                                    if (pendingCommandInfo.ipAddress.Count == 0)
                                    {
                                        pendingCommandInfo.ipAddress.Add("N/A");
                                    }
                                    // Both importance flags are parsed with Convert.ToInt16 from
                                    // the column text. A NULL column gives an empty string, which
                                    // fails to parse and sends the whole call to the generic
                                    // Exception branch.
                                    pendingCommandInfo.isImportantAgent = Convert.ToInt16(row["IsImportantAgent"].ToString());
                                    pendingCommandInfo.user = string.IsNullOrEmpty(row["User"].ToString()) ? "N/A" : row["User"].ToString();
                                    pendingCommandInfo.isImportantUser = Convert.ToInt16(row["IsImportantUser"].ToString());
                                    pendingCommandInfo.agentStatus = row["AgentStatus"].ToString();
                                    // The object is fully populated even for a broken row, but
                                    // only non-broken commands reach the returned list.
                                    if (!isBrokenCommand)
                                    {
                                        pendingCommandInfoList.Add(pendingCommandInfo);
                                    }
                                    isBrokenCommand = false;
                                }

                                MDR_PendingCommandInfoListRoot pendingCommandInfoListRoot = new MDR_PendingCommandInfoListRoot();
                                pendingCommandInfoListRoot.pendingCommandInfoList = pendingCommandInfoList;
                                // No total count is returned here. The list holds every non-broken
                                // row the procedure produced.
                                data = pendingCommandInfoListRoot;

                                retError = GeneralError.m_GE_SUCCESS;
                            }
                        }
                    }
                }
            }
            catch (SqlException sex)
            {
                retError = GeneralError.m_GE_DATABASE_EXECUTE_FAILED;
                m_log.ErrorFormat("__MDRBackendDatabaseUtility__: sp_MDR_QueryPendingCommandListByTaskId: SQL Exception: {0}", sex.ToString());
            }
            catch (Exception ex)
            {
                retError = GeneralError.m_GE_UNKNOWN_ERROR;
                m_log.ErrorFormat("__MDRBackendDatabaseUtility__: {0} : Exception: {1}\n{2}", MethodBase.GetCurrentMethod().Name, ex.ToString(), ex.StackTrace);
            }

            m_log.DebugFormat("__MDRBackendDatabaseUtility__: <<<< Leave {0}", MethodBase.GetCurrentMethod().Name);

            return retError;
        }

        /// <summary>
        /// Applies one approve or exclude action to the selected tasks and the selected commands
        /// inside a single transaction, so a SQL error in either procedure rolls back both. An
        /// audit record is then written in the finally block, so it is written whether or not the
        /// update succeeded.
        /// </summary>
        public GeneralError UpdateTasksAndCommandList(MDR_PendingTaskAndCommandListAction pendingList, string operationName, CALLEDOR_MembershipUser objUser)
        {
            m_log.DebugFormat("__MDRBackendDatabaseUtility__: >>>> Enter {0}", MethodBase.GetCurrentMethod().Name);
            bool operationResult = false;
            GeneralError retError;
            try
            {
                using (SqlConnection connection = new SqlConnection(m_strConn))
                {
                    // The connection must be open before BeginTransaction. Each command below must
                    // also be given the transaction explicitly, or SqlClient refuses to run it on
                    // a connection that has a pending transaction.
                    connection.Open();
                    using (SqlTransaction transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            //  1.update tasks approve status
                            if (pendingList.data.selectedTaskId != null && pendingList.data.selectedTaskId.Count > 0)
                            {
                                using (SqlCommand selectedTaskCommand = new SqlCommand("sp_MDR_UpdateTaskApproveStatusByTaskId", connection))
                                {
                                    m_log.DebugFormat("__MDRBackendDatabaseUtility__: >>>> Execute sp_MDR_UpdateTaskApproveStatusByTaskId : {0}", String.Join(",", pendingList.data.selectedTaskId.ToArray()));
                                    selectedTaskCommand.CommandType = CommandType.StoredProcedure;
                                    selectedTaskCommand.CommandTimeout = SQL_TIMEOUT;
                                    selectedTaskCommand.Transaction = transaction;
                                    selectedTaskCommand.Parameters.Add("@ACTION", SqlDbType.VarChar).Value = pendingList.action.ToUpper();
                                    selectedTaskCommand.Parameters.Add("@OPERATIONNAME", SqlDbType.VarChar).Value = operationName;
                                    // The ids are passed to the procedure as one comma-separated
                                    // string. For example, ids "a" and "b" become "a,b", and the
                                    // procedure is left to split them.
                                    selectedTaskCommand.Parameters.Add("@TASKID_LIST", SqlDbType.VarChar).Value = String.Join(",", pendingList.data.selectedTaskId.ToArray());
                                    selectedTaskCommand.ExecuteNonQuery();
                                }
                                // Set only after a procedure has run without throwing. If both
                                // selections are null or empty, nothing executes, the empty
                                // transaction is committed, the audit records a failed result, and
                                // the method still returns m_GE_SUCCESS.
                                operationResult = true;
                            }

                            //  2.update command approve status
                            if (pendingList.data.selectedCommandId != null && pendingList.data.selectedCommandId.Count > 0)
                            {
                                using (SqlCommand selectedCommand = new SqlCommand("sp_MDR_UpdateCommandApproveStatusByCommandId", connection))
                                {
                                    m_log.DebugFormat("__MDRBackendDatabaseUtility__: >>>> Execute sp_MDR_UpdateCommandApproveStatusByCommandId : {0}", String.Join(",", pendingList.data.selectedCommandId.ToArray()));
                                    selectedCommand.CommandType = CommandType.StoredProcedure;
                                    selectedCommand.CommandTimeout = SQL_TIMEOUT;
                                    selectedCommand.Transaction = transaction;
                                    selectedCommand.Parameters.Add("@ACTION", SqlDbType.VarChar).Value = pendingList.action.ToUpper();
                                    selectedCommand.Parameters.Add("@OPERATIONNAME", SqlDbType.VarChar).Value = operationName;
                                    selectedCommand.Parameters.Add("@COMMANDID_LIST", SqlDbType.VarChar).Value = String.Join(",", pendingList.data.selectedCommandId.ToArray());
                                    selectedCommand.ExecuteNonQuery();
                                }
                                operationResult = true;
                            }

                            // Commit is reached only when every executed procedure succeeded. If a
                            // non-SQL exception occurs instead, the using block disposes the
                            // uncommitted transaction, and disposing an uncommitted SqlTransaction
                            // rolls it back.
                            transaction.Commit();
                        }
                        catch (SqlException sex)
                        {
                            m_log.ErrorFormat("__MDRBackendDatabaseUtility__: sp_MDR_UpdateTaskApproveStatusByTaskId and sp_MDR_UpdateCommandApproveStatusByCommandId: SQL Exception: {0}", sex.ToString());
                            // After rolling back, the SqlException is rethrown so that the outer
                            // handler can turn it into m_GE_DATABASE_EXECUTE_FAILED. The finally
                            // block below still runs first and writes the audit entry.
                            if (transaction != null)
                                transaction.Rollback();

                            throw;
                        }
                        finally
                        {
                            try
                            {
                                // The audit event depends on the upper-cased action: exactly
                                // "APPROVE" selects the approve event and any other value selects
                                // the exclude event. A failure while auditing is logged and
                                // swallowed, so it never changes this method's return code.
                                AuditUtilityModule.AuditUserLog(
                                    m_strConn,
                                    objUser.UserName,
                                    objUser.ADGroupName, //; AUGroup in Audit reports
                                    objUser.UserGuid,
                                    (pendingList.action.ToUpper() == "APPROVE") ? enAuditEventID.AuditEventID_MDR_ApprovePendingTaskAndCommand : enAuditEventID.AuditEventID_MDR_ExcudePendingTaskAndCommand,
                                    operationResult ? enUserOperationResult.OPERATION_RESULT_SUCCESS : enUserOperationResult.OPERATION_RESULT_FAIL
                                    );
                            }
                            catch (Exception ex)
                            {
                              //; continue to the operation, will update the logs if database is not locked.
                                m_log.ErrorFormat("__MDRBackendDatabaseUtility__: sp_MDR_UpdateTaskApproveStatusByTaskId and sp_MDR_UpdateCommandApproveStatusByCommandId : Update AuditUserLog failed: SQL Exception: {0}", ex.ToString());
                            }
                        }
                    }
                }
                // Reached only when the transaction block finished without an exception escaping
                // it.
                retError = GeneralError.m_GE_SUCCESS;
            }
            catch (SqlException sex)
            {
                // SQL errors are mapped to a database failure and anything else to an unknown
                // error. The outer handlers also catch the SqlException that was rethrown after
                // the rollback.
                retError = GeneralError.m_GE_DATABASE_EXECUTE_FAILED;
                m_log.ErrorFormat("__MDRBackendDatabaseUtility__: sp_MDR_UpdateTaskApproveStatusByTaskId and sp_MDR_UpdateCommandApproveStatusByCommandId : SQL Exception: {0}", sex.ToString());
            }
            catch (Exception ex)
            {
                retError = GeneralError.m_GE_UNKNOWN_ERROR;
                m_log.ErrorFormat("__MDRBackendDatabaseUtility__: {0} : Exception: {1}\n{2}", MethodBase.GetCurrentMethod().Name, ex.ToString(), ex.StackTrace);
            }

            m_log.DebugFormat("__MDRBackendDatabaseUtility__: <<<< Leave {0}", MethodBase.GetCurrentMethod().Name);

            return retError;
        }

        /// <summary>
        /// Applies the action to every pending task and command through one procedure call, without
        /// an explicit transaction. The audit entry is written in finally, so it is recorded for
        /// both success and failure.
        /// </summary>
        public GeneralError UpdateAllTasksAndCommandList(string action, CALLEDOR_MembershipUser objUser)
        {
            m_log.DebugFormat("__MDRBackendDatabaseUtility__: >>>> Enter {0}", MethodBase.GetCurrentMethod().Name);
            GeneralError retError;
            bool operationResult = false;
            try
            {
                using (SqlConnection connection = new SqlConnection(m_strConn))
                {
                    using (SqlCommand allTaskCommand = new SqlCommand("sp_MDR_UpdateAllTaskAndCommandApproveStatus", connection))
                    {
                        allTaskCommand.CommandType = CommandType.StoredProcedure;
                        allTaskCommand.CommandTimeout = SQL_TIMEOUT;
                        allTaskCommand.Parameters.Add("@ACTION", SqlDbType.VarChar).Value = action.ToUpper();
                        connection.Open();
                        allTaskCommand.ExecuteNonQuery();
                        // Becomes true only once ExecuteNonQuery returns. The audit entry
                        // therefore reports failure when opening the connection or running the
                        // procedure throws.
                        operationResult = true;
                    }

                }
                retError = GeneralError.m_GE_SUCCESS;
            }
            catch (SqlException sex)
            {
                m_log.ErrorFormat("__MDRBackendDatabaseUtility__: sp_MDR_UpdateAllTaskAndCommandApproveStatus: SQL Exception: {0}", sex.ToString());
                retError = GeneralError.m_GE_DATABASE_EXECUTE_FAILED;
            }
            catch (Exception ex)
            {
                retError = GeneralError.m_GE_UNKNOWN_ERROR;
                m_log.ErrorFormat("__MDRBackendDatabaseUtility__: {0} : Exception: {1}\n{2}", MethodBase.GetCurrentMethod().Name, ex.ToString(), ex.StackTrace);
            }
            finally
            {
                try
                {
                    // Unlike UpdateTasksAndCommandList, an audit failure here overwrites retError
                    // with m_GE_UNKNOWN_ERROR. A database update that succeeded is then reported
                    // to the caller as an unknown error.
                    AuditUtilityModule.AuditUserLog(
                                  m_strConn,
                                  objUser.UserName,
                                  objUser.ADGroupName, //; AUGroup in Audit reports
                                  objUser.UserGuid,
                                  (action.ToUpper() == "APPROVE") ? enAuditEventID.AuditEventID_MDR_ApproveAllPendingTaskAndCommand : enAuditEventID.AuditEventID_MDR_ExcudeAllPendingTaskAndCommand,
                                  operationResult ? enUserOperationResult.OPERATION_RESULT_SUCCESS : enUserOperationResult.OPERATION_RESULT_FAIL
                                  );
                }
                catch (Exception ex)
                {
                    //; continue to the query, will update the logs if database is not locked.
                    retError = GeneralError.m_GE_UNKNOWN_ERROR;
                    m_log.ErrorFormat("__MDRBackendDatabaseUtility__: sp_MDR_UpdateAllTaskAndCommandApproveStatus-Update AuditUserLog failed: SQL Exception: {0}", ex.ToString());
                }
            }

            m_log.DebugFormat("__MDRBackendDatabaseUtility__: <<<< Leave {0}", MethodBase.GetCurrentMethod().Name);

            return retError;
        }

        public GeneralError QueryHistoryTaskInfoList(ref MDR_HistoryTaskInfoListRoot data, int page, int pageSize)
        {
            m_log.DebugFormat("__MDRBackendDatabaseUtility__: >>>> Enter {0}", MethodBase.GetCurrentMethod().Name);

            GeneralError retError;
            try
            {
                using (SqlConnection connection = new SqlConnection(m_strConn))
                {
                    using (SqlCommand command = new SqlCommand("sp_MDR_QueryHistoryTaskList", connection))
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter(command))
                        {
                            using (DataTable ds = new DataTable())
                            {
                                command.CommandType = CommandType.StoredProcedure;
                                command.CommandTimeout = SQL_TIMEOUT;
                                command.Parameters.Add("@Page", SqlDbType.Int).Value = page;
                                command.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                                SqlParameter sqlParam = new SqlParameter("@TotalRecords", SqlDbType.Int);
                                sqlParam.Value = 0;
                                sqlParam.Direction = ParameterDirection.Output;
                                command.Parameters.Add(sqlParam);
                                connection.Open();
                                da.Fill(ds);
                                List<MDR_HistoryTaskInfo> historyTaskInfoList = new List<MDR_HistoryTaskInfo>();
                                foreach (DataRow row in ds.Rows)
                                {
                                    MDR_HistoryTaskInfo historyTaskInfo = new MDR_HistoryTaskInfo();
                                    historyTaskInfo.taskId = row["TaskID"].ToString();
                                    historyTaskInfo.description = row["Description"].ToString();
                                    historyTaskInfo.taskType = row["TaskType"].ToString();
                                    // TargetType is stored as isExpandable, as in the pending
                                    // list, but no warning count is derived from it here.
                                    historyTaskInfo.isExpandable = Convert.ToInt16(row["TargetType"].ToString());
                                    historyTaskInfo.taskStatus = row["Status"].ToString();
                                    historyTaskInfo.createdDateTime = Convert.ToDateTime(row["CreateTime"]).ToString(strDateTimeFormat);
                                    historyTaskInfo.lastUpdatedDateTime = Convert.ToDateTime(row["LastUpdateTime"]).ToString(strDateTimeFormat);
                                    historyTaskInfo.fileCollection = string.IsNullOrEmpty(row["ExtraInfo"].ToString()) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(row["ExtraInfo"].ToString());
                                    // TargetCount is parsed from its text form. A NULL column
                                    // cannot be parsed, so the call fails into the generic
                                    // Exception branch.
                                    historyTaskInfo.targetCount = Convert.ToInt32(row["TargetCount"].ToString());
                                    historyTaskInfoList.Add(historyTaskInfo);
                                }

                                MDR_HistoryTaskInfoListRoot historyTaskInfoListRoot = new MDR_HistoryTaskInfoListRoot();
                                historyTaskInfoListRoot.historyTaskInfoList = historyTaskInfoList;
                                historyTaskInfoListRoot.totalTaskCount = Int32.Parse(sqlParam.Value.ToString());
                                data = historyTaskInfoListRoot;

                                retError = GeneralError.m_GE_SUCCESS;
                            }
                        }
                    }
                }
            }
            catch (SqlException sex)
            {
                retError = GeneralError.m_GE_DATABASE_EXECUTE_FAILED;
                m_log.ErrorFormat("__MDRBackendDatabaseUtility__: sp_MDR_QueryHistoryTaskList : SQL Exception: {0}", sex.ToString());
            }
            catch (Exception ex)
            {
                retError = GeneralError.m_GE_UNKNOWN_ERROR;
                m_log.ErrorFormat("__MDRBackendDatabaseUtility__: {0} : Exception: {1}\n{2}", MethodBase.GetCurrentMethod().Name, ex.ToString(), ex.StackTrace);
            }

            m_log.DebugFormat("__MDRBackendDatabaseUtility__: <<<< Leave {0}", MethodBase.GetCurrentMethod().Name);

            return retError;
        }

        /// <summary>
        /// Returns one sorted page of additional inquiries. The sort column and direction are
        /// passed to the procedure as integers and given no meaning here. The reported total is
        /// reduced by each row on this page that gets dropped.
        /// </summary>
        public GeneralError QueryAdditionInquiryList(ref MDR_AdditionalInqueryInfoListRoot data, int page, int pageSize, int sortingColumn, int sortingDirection)
        {
            m_log.DebugFormat("__MDRBackendDatabaseUtility__: >>>> Enter {0}", MethodBase.GetCurrentMethod().Name);
            GeneralError retError;
            try
            {
                using (SqlConnection connection = new SqlConnection(m_strConn))
                {
                    using (SqlCommand command = new SqlCommand("sp_MDR_QueryAdditionalInquiry", connection))
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter(command))
                        {
                            using (DataTable ds = new DataTable())
                            {
                                command.CommandType = CommandType.StoredProcedure;
                                command.CommandTimeout = SQL_TIMEOUT;
                                command.Parameters.Add("@Page", SqlDbType.Int).Value = page;
                                command.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                                command.Parameters.Add("@SortingColumn", SqlDbType.Int).Value = sortingColumn;
                                command.Parameters.Add("@SortingDirection", SqlDbType.Int).Value = sortingDirection;
                                SqlParameter sqlParam = new SqlParameter("@TotalRecords", SqlDbType.Int);
                                sqlParam.Value = 0;
                                sqlParam.Direction = ParameterDirection.Output;
                                command.Parameters.Add(sqlParam);
                                connection.Open();
                                da.Fill(ds);
                                List<MDR_AdditionalInqueryInfo> additionalInqueryInfoList = new List<MDR_AdditionalInqueryInfo>();
                                MDR_AdditionalInqueryInfo additionalInqueryInfo = null;
                                // Read straight after Fill, so it already holds the procedure's
                                // total before any rows are filtered out.
                                int totalInquiryCount = Int32.Parse(sqlParam.Value.ToString());

                                foreach (DataRow row in ds.Rows)
                                {
                                    additionalInqueryInfo = new MDR_AdditionalInqueryInfo();
                                    additionalInqueryInfo.startTime = Convert.ToDateTime(row["TaskReceivedTime"]).ToString(strDateTimeFormat);
                                    additionalInqueryInfo.rawStatus = row["rawStatus"].ToString();
                                    additionalInqueryInfo.status = row["Status"].ToString();
                                    // LastUpdateTime is converted from its text form. This
                                    // conversion runs even when the value is about to be replaced
                                    // by "N/A", so a NULL column still fails the whole call.
                                    additionalInqueryInfo.endTime = Convert.ToDateTime(row["LastUpdateTime"].ToString()).ToString(strDateTimeFormat);
                                    // A rawStatus of "1" shows no end time; every other status
                                    // keeps the formatted LastUpdateTime.
                                    if (additionalInqueryInfo.rawStatus == "1")
                                    {
                                        additionalInqueryInfo.endTime = "N/A";
                                    }
                                    additionalInqueryInfo.taskType = row["TaskType"].ToString();
                                    additionalInqueryInfo.targetType = row["TargetType"].ToString();
                                    additionalInqueryInfo.rawTargetType = row["RawTargetType"].ToString();
                                    // Only a DBNull MachineNameList gives an empty list. An empty
                                    // string splits into one empty entry, so that row still counts
                                    // as having agents.
                                    additionalInqueryInfo.agents = DBNull.Value.Equals(row["MachineNameList"]) ? new List<string>() : row["MachineNameList"].ToString().Split(',').ToList();
                                    // Rows with rawTargetType "0" are always kept. Any other
                                    // target type is kept only when it names at least one agent.
                                    if (additionalInqueryInfo.rawTargetType == "0")
                                    {
                                        additionalInqueryInfoList.Add(additionalInqueryInfo);
                                    }
                                    else if (additionalInqueryInfo.agents.Count > 0)
                                    {
                                        additionalInqueryInfoList.Add(additionalInqueryInfo);
                                    }
                                    else
                                    {
                                        // Each dropped row lowers the total. For example, a total
                                        // of 25 with two dropped rows on this page is returned as
                                        // 23, while dropped rows on pages that were not fetched
                                        // are not counted.
                                        totalInquiryCount--;
                                    }
                                }
                                
                                MDR_AdditionalInqueryInfoListRoot additionalInqueryInfoListRoot = new MDR_AdditionalInqueryInfoListRoot();
                                additionalInqueryInfoListRoot.additionalInqueryInfoList = additionalInqueryInfoList;
                                additionalInqueryInfoListRoot.totalInquiryCount = totalInquiryCount;
                                data = additionalInqueryInfoListRoot;
                                retError = GeneralError.m_GE_SUCCESS;
                            }
                        }
                    }
                }
            }
            catch (SqlException sex)
            {
                retError = GeneralError.m_GE_DATABASE_EXECUTE_FAILED;
                m_log.ErrorFormat("__MDRBackendDatabaseUtility__: sp_MDR_QueryAdditionalInquiry : SQL Exception: {0}", sex.ToString());
            }
            catch (Exception ex)
            {
                retError = GeneralError.m_GE_UNKNOWN_ERROR;
                m_log.ErrorFormat("__MDRBackendDatabaseUtility__: {0} : Exception: {1}\n{2}", MethodBase.GetCurrentMethod().Name, ex.ToString(), ex.StackTrace);
            }

            m_log.DebugFormat("__MDRBackendDatabaseUtility__: <<<< Leave {0}", MethodBase.GetCurrentMethod().Name);

            return retError;
        }

        /// <summary>
        /// Mirrors QueryPendingCommandInfoList for finished commands. It builds host and IP data
        /// the same way and drops broken rows, then adds each command's status, last-update time,
        /// trigger time and operator. Unlike the pending version, it does not copy taskId into each
        /// item.
        /// </summary>
        public GeneralError QueryHistoryCommandInfoList(ref MDR_HistoryCommandInfoListRoot data, string taskId, string userGUID)
        {
            m_log.DebugFormat("__MDRBackendDatabaseUtility__: >>>> Enter {0}", MethodBase.GetCurrentMethod().Name);

            GeneralError retError;
            try
            {
                using (SqlConnection connection = new SqlConnection(m_strConn))
                {
                    using (SqlCommand command = new SqlCommand("sp_MDR_QueryHistoryCommandListByTaskId", connection))
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter(command))
                        {
                            using (DataTable ds = new DataTable())
                            {
                                command.CommandType = CommandType.StoredProcedure;
                                command.CommandTimeout = SQL_TIMEOUT;
                                command.Parameters.Add("@TaskID", SqlDbType.Char).Value = taskId;
                                command.Parameters.Add("@UserGUID", SqlDbType.Char).Value = userGUID;
                                connection.Open();
                                da.Fill(ds);
                                bool isBrokenCommand = false;
                                List<MDR_HistoryCommandInfo> historyCommandInfoList = new List<MDR_HistoryCommandInfo>();
                                foreach (DataRow row in ds.Rows)
                                {
                                    MDR_HistoryCommandInfo historyCommandInfo = new MDR_HistoryCommandInfo();
                                    historyCommandInfo.commandId = row["CommandID"].ToString();
                                    // Starts empty so that the first non-empty ori_hostname from
                                    // MatchCriteria, or later MachineName, can fill it.
                                    historyCommandInfo.hostName = String.Empty;
                                    historyCommandInfo.ipAddress = new List<string>();
                                    if (!string.IsNullOrEmpty(row["MatchCriteria"].ToString()))
                                    {
                                        foreach (MatchCriteria item in JsonConvert.DeserializeObject<List<MatchCriteria>>(row["MatchCriteria"].ToString()))
                                        {
                                            if (string.IsNullOrEmpty(historyCommandInfo.hostName))
                                            {
                                                historyCommandInfo.hostName = string.IsNullOrEmpty(item.ori_hostname) ? string.Empty : item.ori_hostname;
                                            }
                                            if (!string.IsNullOrEmpty(item.ori_ip))
                                            {
                                                historyCommandInfo.ipAddress.Add(item.ori_ip);
                                            }
                                        }
                                    }

                                    //; if hostName and ip is empty, it means contains broken agent, skip it.
                                    if (!string.IsNullOrEmpty(row["MachineName"].ToString()))
                                    {
                                      //; CALLEDOR-58262. 
                                      //; MachineName and EI_IPAddressList in MatchCriteria are cached object from Scan. Same AgentGUID may have different machine name, which may bring unexpected behavior on query history task page.
                                      //; Append correct values from tb_EPEventRaw/tb_EPEvent instead of tb_ManagedProduct(MatchCriteria are cached from tb_ManagedProduct)
                                        historyCommandInfo.hostName = row["MachineName"].ToString();
                                    }

                                    if (!string.IsNullOrEmpty(row["EI_IPAddressList"].ToString()))
                                    {
                                        historyCommandInfo.ipAddress.Clear();
                                      //; Again, IP List is an object cached from Scan. a same agent has different IPs after modifying network adapters.
                                        historyCommandInfo.ipAddress = row["EI_IPAddressList"].ToString().Split(',').ToList();
                                    }

                                    //; This is to remove broken agent
                                    if (string.IsNullOrEmpty(historyCommandInfo.hostName.Trim()) && historyCommandInfo.ipAddress.Count == 0 && string.IsNullOrEmpty(row["TargetID"].ToString().Trim()))
                                    {
                                        // The same three-way test as the pending list: no trimmed
                                        // host name, no IPs and no TargetID. It runs before the
                                        // "N/A" defaults are applied.
                                        isBrokenCommand = true;
                                    }

                                    if (string.IsNullOrEmpty(historyCommandInfo.hostName))
                                    {
                                        historyCommandInfo.hostName = "N/A";
                                    }

                                    if (historyCommandInfo.ipAddress.Count == 0)
                                    {
                                        historyCommandInfo.ipAddress.Add("N/A");
                                    }
                                    historyCommandInfo.isImportantAgent = Convert.ToInt16(row["IsImportantAgent"].ToString());
                                    historyCommandInfo.user = string.IsNullOrEmpty(row["User"].ToString()) ? "N/A" : row["User"].ToString();
                                    historyCommandInfo.isImportantUser = Convert.ToInt16(row["IsImportantUser"].ToString());
                                    historyCommandInfo.commandStatus = row["Status"].ToString();
                                    // LastUpdateTime must be a convertible date for every row. A
                                    // NULL value fails the whole call.
                                    historyCommandInfo.lastUpdatedDateTime = Convert.ToDateTime(row["LastUpdateTime"]).ToString(strDateTimeFormat);
                                    // An empty OperationTime, such as a command that was never
                                    // triggered, gives an empty string rather than "N/A". Any
                                    // other value is formatted like the other dates.
                                    historyCommandInfo.triggeredDateTimeTime = string.IsNullOrEmpty(row["OperationTime"].ToString()) ? string.Empty : Convert.ToDateTime(row["OperationTime"]).ToString(strDateTimeFormat);
                                    historyCommandInfo.triggeredBy = row["OperatorName"].ToString();
                                    // Broken rows are still built in full but are not returned,
                                    // and the flag is reset for the next row.
                                    if (!isBrokenCommand)
                                    {
                                        historyCommandInfoList.Add(historyCommandInfo);
                                    }
                                    isBrokenCommand = false;
                                }

                                MDR_HistoryCommandInfoListRoot historyCommandInfoListRoot = new MDR_HistoryCommandInfoListRoot();
                                historyCommandInfoListRoot.historyCommandInfoList = historyCommandInfoList;
                                data = historyCommandInfoListRoot;
                                retError = GeneralError.m_GE_SUCCESS;
                            }
                        }
                    }
                }
            }
            catch (SqlException sex)
            {
                retError = GeneralError.m_GE_DATABASE_EXECUTE_FAILED;
                m_log.ErrorFormat("__MDRBackendDatabaseUtility__: sp_MDR_QueryHistoryCommandListByTaskId: SQL Exception: {0}", sex.ToString());
            }
            catch (Exception ex)
            {
                retError = GeneralError.m_GE_UNKNOWN_ERROR;
                m_log.ErrorFormat("__MDRBackendDatabaseUtility__: {0} : Exception: {1}\n{2}", MethodBase.GetCurrentMethod().Name, ex.ToString(), ex.StackTrace);
            }

            m_log.DebugFormat("__MDRBackendDatabaseUtility__: <<<< Leave {0}", MethodBase.GetCurrentMethod().Name);

            return retError;
        }

        /// <summary>
        /// Never returns null and never throws from the query. All fields start at empty or false
        /// defaults, and any database or service-lookup error is logged, leaving those defaults in
        /// place for whatever had not yet been read.
        /// </summary>
        public MDR_Settings RetriveMDRSetting()
        {
            m_log.DebugFormat("__MDRBackendDatabaseUtility__: >>>> Enter {0}", MethodBase.GetCurrentMethod().Name);

            // These defaults are what callers receive when the table is empty or unreachable.
            // ServiceToken and SenderID are never read from tb_MDRSettings, so they always stay
            // empty here.
            MDR_Settings mDR_Settings = new MDR_Settings();
            mDR_Settings.LastDeployCertCTID = string.Empty;
            mDR_Settings.AutoApproval = false;
            mDR_Settings.IsOldAgentExist = false;
            mDR_Settings.Enabled = false;
            mDR_Settings.ServiceToken = string.Empty;
            mDR_Settings.ServerAddress = string.Empty;
            mDR_Settings.SenderID = string.Empty;
            mDR_Settings.RegisterTime = string.Empty;
            mDR_Settings.LastTaskPollingTime = string.Empty;
            mDR_Settings.LastTaskUpdateTime = string.Empty;
            mDR_Settings.Recipients = new MDR_Recipients();
            using (SqlConnection connection = new SqlConnection(m_strConn))
            {
                // A plain read with the NOLOCK hint, so it does not wait on rows locked by a
                // concurrent SaveSetting.
                string cmdString = "SELECT * FROM tb_MDRSettings WITH(NOLOCK)";
                try
                {
                   // Looks for an installed Windows service named TICAgentForCM. Because this runs
                   // inside the try, a failure in the service lookup also skips the settings
                   // query.
                   mDR_Settings.IsOldAgentExist = ServiceController.GetServices().Any(sc => sc.ServiceName.Equals("TICAgentForCM"));

                    using (SqlCommand command = new SqlCommand(cmdString, connection))
                    {
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter(command))
                        {
                            using (DataTable dataTable = new DataTable())
                            {
                                command.CommandType = CommandType.Text;
                                command.CommandTimeout = SQL_TIMEOUT;
                                connection.Open();
                                dataAdapter.Fill(dataTable);

                                // Every row is copied over the same object, so when the table
                                // holds several rows the values of the last row win.
                                if (!dataTable.HasErrors && dataTable.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dataTable.Rows)
                                    {
                                        // A bit column converts to the text "True" or "False", so
                                        // comparing the lower-cased text with "true" maps it to a
                                        // bool. NULL becomes an empty string and therefore false.
                                        if (dr["AutoApproval"].ToString().ToLower() == "true")
                                            mDR_Settings.AutoApproval = true;
                                        else
                                            mDR_Settings.AutoApproval = false;

                                        if (dr["Enabled"].ToString().ToLower() == "true")
                                            mDR_Settings.Enabled = true;
                                        else
                                            mDR_Settings.Enabled = false;
                                        
                                        mDR_Settings.LastDeployCertCTID = dr["LastDeployCertCTID"].ToString();
                                        mDR_Settings.ServerAddress = dr["ServerAddress"].ToString();
                                        mDR_Settings.RegisterTime = dr["RegisterTime"].ToString();
                                        mDR_Settings.LastTaskPollingTime = dr["LastTaskPollingTime"].ToString();
                                        mDR_Settings.LastTaskUpdateTime = dr["LastTaskUpdateTime"].ToString();
                                        // The stored groups look like "(G)A;(G)B;". Trimming
                                        // removes the padding added by the fixed-width NChar
                                        // column, and removing the mark gives "A;B;".
                                        mDR_Settings.Recipients.Recipient_Groups = dr["Recipient_Groups"].ToString().Trim().Replace(GROUPMARK, "");
                                        mDR_Settings.Recipients.Recipient_Users = dr["Recipient_Users"].ToString().Trim();
                                    } // END foreach
                                }// END if 
                            }
                        }// end using (SqlDataAdapter
                    }
                }
                catch (SqlException sex)
                {
                    // Errors are only logged, so the caller cannot tell a failed read from a table
                    // that genuinely holds the default values.
                    m_log.ErrorFormat("__MDRBackendDatabaseUtility__: MDR RetriveMDRSetting: SQL Exception: {0}", sex.ToString());
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("__MDRBackendDatabaseUtility__: MDR RetriveMDRSetting: Exception: {0}\n{1}", ex.ToString(), ex.StackTrace);
                }
            }  //end using ("" new SqlConnection(m_strConn))

            m_log.DebugFormat("__MDRBackendDatabaseUtility__: <<<< Leave {0}", MethodBase.GetCurrentMethod().Name);

            return mDR_Settings;
        }

        /// <summary>
        /// Writes the auto-approval flag and the recipient users and groups into tb_MDRSettings.
        /// Each group name is stored with the GROUPMARK prefix, which the read methods strip out
        /// again.
        /// </summary>
        public GeneralError SaveSetting(MDR_Settings setting)
        {
            m_log.DebugFormat("__MDRBackendDatabaseUtility__: >>>> Enter {0}", MethodBase.GetCurrentMethod().Name);
            GeneralError retError;

            try
            {
                using (SqlConnection connection = new SqlConnection(m_strConn))
                {
                    connection.Open();
                    // The UPDATE has no WHERE clause, so it applies to every row in
                    // tb_MDRSettings. If the table is empty, nothing is written and the method
                    // still returns success.
                    string strSQL = "Update tb_MDRSettings SET AutoApproval=@AutoApproval, Recipient_Users=@Recipient_Users, Recipient_Groups=@Recipient_Groups";

                    using (SqlCommand command = new SqlCommand(strSQL, connection))
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandTimeout = SQL_TIMEOUT;
                        command.Parameters.Add(new SqlParameter("@AutoApproval", System.Data.SqlDbType.Bit)).Value = setting.AutoApproval;
                        if (setting.Recipients != null)
                        {
                            // The NChar(1024) parameters are fixed-width, so stored values are
                            // padded with spaces, which is why RetriveMDRSetting trims them.
                            command.Parameters.Add(new SqlParameter("@Recipient_Users", SqlDbType.NChar, 1024)).Value = setting.Recipients.Recipient_Users;
                            string groupString = setting.Recipients.Recipient_Groups;
                            // Groups arrive separated by ';', and empty entries are dropped. For
                            // example, "A;;B" yields the two targets "A" and "B".
                            string[] targets = groupString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            StringBuilder concat = new StringBuilder();
                            foreach (string target in targets)
                            {
                                // Each target is written as mark, name and ';'. "A" and "B"
                                // therefore become "(G)A;(G)B;". A null Recipient_Groups makes
                                // Split throw, and the catch below reports that as a database
                                // failure.
                                concat.Append(GROUPMARK);
                                concat.Append(target);
                                concat.Append(";");
                            }
                            command.Parameters.Add(new SqlParameter("@Recipient_Groups", SqlDbType.NChar, 1024)).Value = concat.ToString();
                        }
                        else {
                            // Without a Recipients object, both recipient columns are cleared
                            // rather than left unchanged.
                            command.Parameters.Add(new SqlParameter("@Recipient_Users", SqlDbType.NChar, 1024)).Value = "";
                            command.Parameters.Add(new SqlParameter("@Recipient_Groups", SqlDbType.NChar, 1024)).Value = "";
                        }
                        
                        command.ExecuteNonQuery();

                        retError = GeneralError.m_GE_SUCCESS;
                    } //end using
                }//end using
            }
            catch (Exception ex)
            {
                // Every exception, SQL or not, is reported as m_GE_DATABASE_EXECUTE_FAILED, and
                // nothing is rethrown.
                retError = GeneralError.m_GE_DATABASE_EXECUTE_FAILED;
                m_log.ErrorFormat("__MDRBackendDatabaseUtility__: MDR SaveSetting: Exception: {0}\n{1}", ex.ToString(), ex.StackTrace);
            }

            m_log.DebugFormat("__MDRBackendDatabaseUtility__: <<<< Leave {0}", MethodBase.GetCurrentMethod().Name);

            return retError;
        }

        /// <summary>
        /// Returns only the Enabled flag from RetriveMDRSetting. Because that method logs its own
        /// errors and falls back to false, a database failure shows up here as disabled.
        /// </summary>
        public MDR_Enabled GetEnabled()
        {
            m_log.DebugFormat("__MDRBackendDatabaseUtility__: >>>> Enter {0}", MethodBase.GetCurrentMethod().Name);
            MDR_Settings mdrSettings = new MDR_Settings();
            MDR_Enabled mdrEnabled = new MDR_Enabled();

            mdrEnabled.Enabled = false;

            try
            {
                mdrSettings = RetriveMDRSetting();
                mdrEnabled.Enabled = mdrSettings.Enabled;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: Exception: {1}", "Get GetSetting", ex.Message);
            }

            m_log.DebugFormat("__MDRBackendDatabaseUtility__: <<<< Leave {0}", MethodBase.GetCurrentMethod().Name);

            return mdrEnabled;
        }

        /// <summary>
        /// Builds the full settings view. It starts from RetriveMDRSetting, then reads the sender
        /// id from tb_SystemInfo, then fills the available group and user lists from the
        /// contact-group store. A failure in either of the first two steps is logged and the later
        /// steps still run.
        /// </summary>
        public MDR_Settings GetSetting()
        {
            m_log.DebugFormat("__MDRBackendDatabaseUtility__: >>>> Enter {0}", MethodBase.GetCurrentMethod().Name);

            MDR_Settings mdrSettings = new MDR_Settings();

            try
            {
                // The catch around this call only covers exceptions that RetriveMDRSetting lets
                // escape, since that method already handles its own database errors.
                mdrSettings = RetriveMDRSetting();

            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: Exception: {1}", "Get GetSetting", ex.Message);
            }

            using (SqlConnection connection = new SqlConnection(m_strConn))
            {
                // Only the first row's MDR_SenderGUID is used. This command sets no
                // CommandTimeout, so it keeps the SqlCommand default.
                string cmdString = "SELECT MDR_SenderGUID FROM tb_SystemInfo WITH(NOLOCK)";
                using (SqlCommand command = new SqlCommand(cmdString, connection))
                {
                    try
                    {
                        command.CommandType = CommandType.Text;
                        connection.Open();

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // GetString throws on a NULL value. That exception is caught
                                // below, so SenderID keeps the empty value from RetriveMDRSetting.
                                mdrSettings.SenderID = reader.GetString(0);
                            }
                            else
                            {
                                // An empty tb_SystemInfo is turned into an exception only so that
                                // it is logged by the same catch. The sender id simply stays empty
                                // and the method carries on.
                                throw new Exception("GetSetting: 2 Exception: Can't read MDR_SenderGUID from tb_SystemInfo");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        m_log.ErrorFormat("{0}: Exception: {1}", "Get MDR_SenderGUID", ex.Message);
                    }
                }
            }  //end using ("" new SqlConnection(m_strConn))

            // This part is outside any try block, so any exception from listing contact groups or
            // users reaches the caller of GetSetting.
            ContactGroupsDatabaseUtility objContactGroupsDB = new ContactGroupsDatabaseUtility();
            //Call Backend Utility.
            DataTable dt = objContactGroupsDB.DB_ListContactGroups();
            // Available groups and users are filled only when at least one contact group exists.
            // Otherwise both keep whatever RetriveMDRSetting left in them.
            if (dt != null && dt.Rows.Count >= 1)
            {
                List<string> availbleGroups = new List<string>();
                List<string> availbleUsers = new List<string>();
                foreach (DataRow dr in dt.Rows)
                {
                    // The GROUP_ID values are stripped of the group mark so that they match the
                    // bare names held in Recipient_Groups.
                    availbleGroups.Add(dr["GROUP_ID"].ToString().Replace(GROUPMARK, ""));
                }
                // Users are fetched only when at least one group exists, so with no groups no user
                // list is offered either.
                availbleUsers = objContactGroupsDB.GetAvailableUsers();
                // Both lists are joined with ';', the same separator that SaveSetting splits
                // Recipient_Groups on. For example, groups A and B give "A;B".
                mdrSettings.Recipients.Available_Groups = String.Join(";", availbleGroups);
                mdrSettings.Recipients.Available_Users = String.Join(";", availbleUsers);
            }

            m_log.DebugFormat("__MDRBackendDatabaseUtility__: <<<< Leave {0}", MethodBase.GetCurrentMethod().Name);

            return mdrSettings;
        }
    }
}
