/*
 * Wraps the OSCE_iAC stored procedures that the scheduler uses to read and write server records,
 * pending session numbers, sending content, policy settings and policy rules. Every public method
 * builds a name-to-value parameter dictionary and passes it to the private ExecuteSQL with the
 * 30-second timeout. The method then either maps the returned DataTable rows into models or runs a
 * non-query. ExecuteSQL turns any exception into IacErrorCode.SQL_EXCEPTION and leaves an empty
 * table, so a failed query yields empty outputs together with that error code instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using AlmeZo.TMCM.SDK.OSCE_iAC.Error;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Scheduler
{
    /// <summary>
    /// Data access object for the scheduler; SendingController and SendingWorker each construct
    /// their own instance.
    /// </summary>
    class SchedulerDao
    {
        const int SQL_TIMEOUT = 30;//unit second
        private readonly ILog log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);
        private SqlUtility sqlUtility;
        const int POLICY_CREATE = 2;//e_ACTION_TYPE::TYPE_POLICY_CREATE = 2

        public SchedulerDao()
        {
            sqlUtility = new SqlUtility();
        }

        /// <summary>
        /// execute SQL procedure
        /// </summary>
        /// <param name="storedProcedure">procedure name</param>
        /// <param name="parameters">procedure parameter list</param>
        /// <param name="timeout">SQL parameter</param>
        /// <param name="isReturnTable">SQL parameter</param>
        /// <returns></returns>
        private IacErrorCode ExecuteSQL(out DataTable dbResult, string storedProcedure, Dictionary<string, object> parameters, int timeout, bool isReturnTable)
        {
            // Starts as SUCCESS and changes only in a catch, so callers see SUCCESS exactly when
            // SqlUtility returned without throwing.
            IacErrorCode errorCode = IacErrorCode.SUCCESS;
            // Created before the try so the out parameter is always assigned; when the query
            // throws, or when isReturnTable is false, callers iterate this empty table and get
            // zero rows.
            dbResult = new DataTable();

            try
            {
                // isReturnTable chooses between reading a result set and running a non-query;
                // every call in this class passes true as SqlUtility's last argument.
                if (isReturnTable)
                {
                    dbResult = sqlUtility.GetDataTable(storedProcedure, parameters, timeout, true);
                }
                else
                {
                    sqlUtility.ExecuteNonQuerySqlCommand(storedProcedure, parameters, timeout, true);
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // SqlException and every other exception map to the same code; only the log
                // wording differs.
                errorCode = IacErrorCode.SQL_EXCEPTION;
                // GetCurrentMethod here names ExecuteSQL itself, so the stored procedure name in
                // the message is what identifies the calling operation.
                log.ErrorFormat("iAC => __{0}__: {1}: stored procedure={2}; SQL Exception={3}", GetType().Name, MethodInfo.GetCurrentMethod().Name, storedProcedure, ex.ToString());
            }
            catch (Exception ex)
            {
                errorCode = IacErrorCode.SQL_EXCEPTION;
                log.ErrorFormat("iAC => __{0}__: {1}: stored procedure={2}; Exception: {3}", GetType().Name, MethodInfo.GetCurrentMethod().Name, storedProcedure, ex.ToString());
            }

            return errorCode;
        }

        /// <summary>
        /// Query data session number list
        /// </summary>
        /// <param name="sessionNumbers">output: session number list</param>
        /// <param name="inputSessionNumber">input: session number</param>
        /// <returns>error code</returns>
        public IacErrorCode QuerySessionNumbers(out Queue<int> sessionNumbers, int inputSessionNumber)
        {
            IacErrorCode errorCode = IacErrorCode.SUCCESS;
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // Convert.ToString on a literal returns it unchanged and Convert.ToInt32 on an int
            // changes nothing, so this adds the key "@InputSessionNumber" with the given number;
            // the same pattern repeats through the class.
            parameters.Add(Convert.ToString("@InputSessionNumber"), Convert.ToInt32(inputSessionNumber));

            DataTable dbResult;
            // The error code is logged but does not skip the loop below; on failure the table is
            // empty, so the queue comes back empty alongside SQL_EXCEPTION.
            errorCode = ExecuteSQL(out dbResult, Convert.ToString("OSCE_iAC.sp_QuerySessionNumbers"), parameters, SQL_TIMEOUT, true);
            log.Debug(string.Format("statusCode:{0}", errorCode));

            // The queue keeps the row order returned by the procedure; SendingWorker dequeues from
            // the front and, after each successful send, stores that number as the server's
            // targetSession.
            sessionNumbers = new Queue<int>();
            foreach (DataRow singlerow in dbResult.Rows)
            {
                // Rows are read outside ExecuteSQL's try, so an exception from Field or Convert
                // here reaches the caller rather than becoming an error code.
                sessionNumbers.Enqueue(Convert.ToInt32(singlerow.Field<Int32>(Convert.ToString("SessionNumber"))));
            }
            log.Debug(string.Format("Exit function statusCode:{0}", errorCode));
            return errorCode;
        }

        /// <summary>
        /// query sending server list
        /// </summary>
        /// <param name="serverList">output: server list</param>
        /// <returns>error code</returns>
        public IacErrorCode QuerySendingServerList(out List<ServerModel> serverList)
        {
            IacErrorCode errorCode = IacErrorCode.SUCCESS;
            // Assigned up front so the caller always receives a list, empty when the query failed
            // or returned no rows.
            serverList = new List<ServerModel>();

            DataTable dbResult;
            errorCode = ExecuteSQL(out dbResult, Convert.ToString("OSCE_iAC.sp_QuerySendingServerList"), null, SQL_TIMEOUT, true);
            log.Debug(string.Format("statusCode:{0}", errorCode));

            foreach (DataRow singlerow in dbResult.Rows)
            {
                ServerModel singleServer = new ServerModel();
                // Each row becomes one ServerModel; SendingWorker posts to the serverInfo string
                // as a URL, and targetSession and failCounter are the values UpdateServerInfo
                // writes back.
                singleServer.serverId = Convert.ToInt32(singlerow.Field<Int32>(Convert.ToString("ServerId")));
                singleServer.serverGuid = Convert.ToString(singlerow.Field<String>(Convert.ToString("ServerGuid")));
                singleServer.serverInfo = Convert.ToString(singlerow.Field<String>(Convert.ToString("ServerInfo")));
                singleServer.targetSession = Convert.ToInt32(singlerow.Field<Int32>(Convert.ToString("TargetSession")));
                singleServer.failCounter = Convert.ToInt32(singlerow.Field<Int32>(Convert.ToString("FailCounter")));

                serverList.Add(singleServer);
            }

            log.DebugFormat("iAC => __{0}__: {1}: Exit function", GetType().Name, MethodInfo.GetCurrentMethod().Name);
            return errorCode;
        }

        /// <summary>
        /// query one data content by session number
        /// </summary>
        /// <param name="dataContent">output: data content</param>
        /// <param name="sessionNumber">input: session number</param>
        /// <returns></returns>
        public IacErrorCode QueryOneDataContent(out DataContentModel dataContent, int sessionNumber)
        {
            IacErrorCode errorCode = IacErrorCode.SUCCESS;
            // Created before the query so the out value is never null; if no row comes back, its
            // fields keep the new object's values, and SendingWorker treats a sessionNumber of 0
            // as no content.
            dataContent = new DataContentModel();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(Convert.ToString("@InputSessionNumber"), Convert.ToInt32(sessionNumber));

            DataTable dbResult;
            errorCode = ExecuteSQL(out dbResult, Convert.ToString("OSCE_iAC.sp_QuerySendingContent"), parameters, SQL_TIMEOUT, true);
            log.Debug(string.Format("statusCode:{0}", errorCode));

            // Each row overwrites the same model, so with several rows the last one wins and with
            // none nothing is copied.
            foreach (DataRow singlerow in dbResult.Rows)
            {
                dataContent.sessionNumber = Convert.ToInt32(singlerow.Field<Int32>(Convert.ToString("SessionNumber")));
                dataContent.actionType = Convert.ToInt32(singlerow.Field<Int32>(Convert.ToString("ActionType")));
                dataContent.dataGuid = Convert.ToString(singlerow.Field<String>(Convert.ToString("DataGuid"))).ToUpper();//save in DB is ToUpper
                dataContent.dataContent = Convert.ToString(singlerow.Field<String>(Convert.ToString("DataContent")));
                dataContent.createdTime = Convert.ToDateTime(singlerow.Field<DateTime>(Convert.ToString("CreatedTime")));

            }           

            log.DebugFormat("iAC => __{0}__: {1}: Exit function", GetType().Name, MethodInfo.GetCurrentMethod().Name);
            return errorCode;
        }

        /// <summary>
        /// Update server information to isolation service db.
        /// </summary>
        /// <param name="serverInfo">input: Parameters: Server object, Server ID, server info, target session and task status</param>
        /// <returns></returns>
        public IacErrorCode UpdateServerInfo(ServerModel serverInfo)
        {
            IacErrorCode errorCode = IacErrorCode.SUCCESS;

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            // The update is keyed by serverId and serverGuid is not sent, so only the serverInfo
            // string, targetSession and failCounter are passed for change.
            parameters.Add(Convert.ToString("@ServerId"), serverInfo.serverId);
            parameters.Add(Convert.ToString("@ServerInfo"), serverInfo.serverInfo);
            parameters.Add(Convert.ToString("@TargetSession"), serverInfo.targetSession);
            parameters.Add(Convert.ToString("@FailCounter"), serverInfo.failCounter);

            DataTable dbResult;
            // Non-query call: dbResult stays an empty table and only the error code matters.
            errorCode = ExecuteSQL(out dbResult, Convert.ToString("OSCE_iAC.sp_UpdateServerInfo"), parameters, SQL_TIMEOUT, false);
            log.Debug(string.Format("statusCode:{0}", errorCode));
                        
            log.DebugFormat("iAC => __{0}__: {1}: Exit function", GetType().Name, MethodInfo.GetCurrentMethod().Name);
            return errorCode;
        }


        /// <summary>
        /// Query server id list from db 
        /// </summary>
        /// <param name="serverIdList">Output: Pair(ServerId,ServerGuid) list</param>
        /// <returns></returns>
        public IacErrorCode QueryServerIdList(out List<KeyValuePair<int, String>> serverIdList)
        {
            IacErrorCode errorCode = IacErrorCode.SUCCESS;
            DataTable dbResult;
            errorCode = ExecuteSQL(out dbResult, Convert.ToString("OSCE_iAC.sp_QueryServerIdList"), null, SQL_TIMEOUT, true);
            log.Debug(string.Format("statusCode:{0}", errorCode));

            // Pairs are (ServerId, ServerGuid) in row order; the list is empty on failure or when
            // no rows exist.
            serverIdList = new List<KeyValuePair<int, string>>();
            foreach (DataRow singlerow in dbResult.Rows)
            {
                serverIdList.Add(new KeyValuePair<int, string>(Convert.ToInt32(singlerow.Field<Int32>(Convert.ToString("ServerId"))), Convert.ToString(singlerow.Field<String>(Convert.ToString("ServerGuid")))));
            }

            return errorCode;
        }


        /// <summary>
        /// Records a policy-create entry through sp_InsertContentHistory: the action type is the
        /// constant 2, the policy GUID goes in as the data GUID and the task GUID as the data
        /// content.
        /// </summary>
        public IacErrorCode InsertPolicyFlag(string policyGuid, string policyTaskGuid)
        {
            IacErrorCode errorCode = IacErrorCode.SUCCESS;
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add(Convert.ToString("@ActionType"), Convert.ToInt32(POLICY_CREATE));
            parameters.Add(Convert.ToString("@DataGuid"), policyGuid);
            parameters.Add(Convert.ToString("@DataContent"), policyTaskGuid);

            DataTable dbResult;
            errorCode = ExecuteSQL(out dbResult, Convert.ToString("OSCE_iAC.sp_InsertContentHistory"), parameters, SQL_TIMEOUT, false);
            log.Debug(string.Format("statusCode:{0}", errorCode));

            return errorCode;
        }

        /// <summary>
        /// Inserts servers one at a time in list order and stops at the first failure, returning
        /// its code; nothing here undoes earlier inserts. For three servers where the second fails,
        /// the first stays inserted, the third is never tried, and SQL_EXCEPTION is returned. An
        /// empty list returns SUCCESS without any database call.
        /// </summary>
        public IacErrorCode InsertServerList(List<ServerModel> serverList)
        {
            IacErrorCode errorCode = IacErrorCode.SUCCESS;
            foreach (ServerModel singleServer in serverList)
            {
                errorCode = InsertServerInfo(singleServer);
                log.Debug(string.Format("statusCode:{0}", errorCode));
                if (errorCode != IacErrorCode.SUCCESS)
                {
                    log.Error(string.Format("Insert server to table failed. server guid:{0}", singleServer.serverGuid));
                    break;
                }
            }
            return errorCode;
        }

        /// <summary>
        /// Unlike UpdateServerInfo, this sends the serverGuid and no serverId.
        /// </summary>
        private IacErrorCode InsertServerInfo(ServerModel serverInfo)
        {
            IacErrorCode errorCode = IacErrorCode.SUCCESS;

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add(Convert.ToString("@ServerGuid"), serverInfo.serverGuid);
            parameters.Add(Convert.ToString("@ServerInfo"), serverInfo.serverInfo);
            parameters.Add(Convert.ToString("@TargetSession"), serverInfo.targetSession);
            parameters.Add(Convert.ToString("@FailCounter"), serverInfo.failCounter);

            DataTable dbResult;
            errorCode = ExecuteSQL(out dbResult, Convert.ToString("OSCE_iAC.sp_InsertServerInfo"), parameters, SQL_TIMEOUT, false);
            log.Debug(string.Format("statusCode:{0}", errorCode));

            return errorCode;
        }

        /// <summary>
        /// Removes the server record with the given id through a non-query; since only the error
        /// code comes back, this code cannot tell whether a row matched.
        /// </summary>
        public IacErrorCode DeleteServerInfo(int serverId)
        {
            IacErrorCode errorCode = IacErrorCode.SUCCESS;
            DataTable dbResult;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(Convert.ToString("@ServerId"), serverId);

            errorCode = ExecuteSQL(out dbResult, Convert.ToString("OSCE_iAC.sp_DeleteServerInfo"), parameters, SQL_TIMEOUT, false);
            log.Debug(string.Format("statusCode:{0}", errorCode));

            return errorCode;
        }

        /// <summary>
        /// Looks up a policy by its task GUID and returns the policy GUID and settings text from
        /// the first row only; both outputs stay empty strings when the query fails or finds
        /// nothing.
        /// </summary>
        public IacErrorCode QueryPolicySettings(out string policyGuid, out string policySettings, string taskGuid)
        {
            IacErrorCode errorCode = IacErrorCode.SUCCESS;
            policyGuid = "";
            policySettings = "";

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(Convert.ToString("@PolicyTaskID"), taskGuid);

            DataTable dbResult;
            errorCode = ExecuteSQL(out dbResult, Convert.ToString("OSCE_iAC.sp_QueryPolicySettings"), parameters, SQL_TIMEOUT, true);
            log.Debug(string.Format("statusCode:{0}", errorCode));
            foreach (DataRow singlerow in dbResult.Rows)
            {
                // PolicyID is read as a Guid and converted with its default format, giving
                // lower-case hex with hyphens, unlike the upper-cased DataGuid in
                // QueryOneDataContent.
                policyGuid = Convert.ToString(singlerow.Field<Guid>(Convert.ToString("PolicyID")));
                policySettings = Convert.ToString(singlerow.Field<String>(Convert.ToString("Settings")));
                break;//only need first row
            }

            log.DebugFormat("iAC => __{0}__: {1}: Exit function", GetType().Name, MethodInfo.GetCurrentMethod().Name);
            return errorCode;
        }

        /// <summary>
        /// The rule list is passed as one string parameter; this method does no splitting or
        /// checking of it.
        /// </summary>
        public IacErrorCode InsertPolicyRule(string policyGuid, string ruleListString)
        {
            IacErrorCode errorCode = IacErrorCode.SUCCESS;

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add(Convert.ToString("@PolicyGuid"), policyGuid);
            parameters.Add(Convert.ToString("@RuleGuidList"), ruleListString);

            DataTable dbResult;
            errorCode = ExecuteSQL(out dbResult, Convert.ToString("OSCE_iAC.sp_InsertPolicyRule"), parameters, SQL_TIMEOUT, false);
            log.Debug(string.Format("statusCode:{0}", errorCode));

            return errorCode;
        }
    }
}
