/*
 * Runs a polling cycle that submits pending investigation tasks from the database to a remote
 * sensor API. It then pulls their match results back page by page, writes them to a journal table
 * and creates follow-up RCA tasks. Run is the only public method: it proceeds when the forced
 * interval has elapsed or when the local message queue held at least one message, then syncs
 * timeouts, submits pending tasks and retrieves results, in that order. Task state lives in
 * database rows read through stored procedures and travels between methods as QuickInvTaskInfo
 * objects passed by ref. Their TaskID, HasMore and LastContentID changes are then saved by
 * UpdateTaskStatus. Result rows are bulk-copied in their own transaction before the status update
 * and RCA creation, which share one TransactionScope.
 */
using log4net;
using log4net.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Messaging;
using System.Reflection;
using System.Threading.Tasks;
using System.Transactions;
using System.Xml;
using AlmeZo.CALLEDOR;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.sCloudProcessor.RetroScanTask
{
    /// <summary>
    /// Quick Investigation Schedule Task
    /// </summary>
    class QuickInvScheduleTask
    {
        /// <summary>
        /// One logger per type; every method writes its entry, exit and error traces here, and most
        /// failures are only logged, with the method returning false.
        /// </summary>
        private readonly ILog m_log = LogManager.GetLogger(typeof(QuickInvScheduleTask));

        /// <summary>
        /// Wake-up queue read by IsNewTaskExist. Message bodies are parsed only for logging; the
        /// tasks themselves are always read from the database by QueryNeedSubmitTasks.
        /// </summary>
        private readonly MessageQueue m_QuickInvMQ = null;
        /// <summary>
        /// Queue shared with RCAScheduleTask through its RCAMQPath; AddRCATasks sends one JSON
        /// message per RCA task, but only after that task's batch has been inserted into the
        /// database.
        /// </summary>
        private readonly MessageQueue m_RCA_MQ = null;
        
        #region constant
        /// <summary>
        /// Local private MSMQ queue path, opened or created in the constructor.
        /// </summary>
        private const string m_strQuickInvMQPath = ".\\Private$\\CALLEDOR_QuickInv";
        /// <summary>
        /// Each Receive blocks up to this many seconds. The drain loop stops only when a receive
        /// times out, so a call that ends that way always spends one full timeout, even if the
        /// queue is empty from the start.
        /// </summary>
        private const int m_iQuickInvRecvTimeoutInSec = 5;
        /// <summary>
        /// Page size passed to QueryQuickInvTaskResult as the number of results to return per
        /// request.
        /// </summary>
        private const int m_iQuickInv_RetrieiveResultBatchSize = 1000; //if fine-tuned to smaller, the result json packets will be smaller. 
        /// <summary>
        /// Soft cap on match objects gathered in one Run cycle, checked before each new page and
        /// each new task. A page is never split, so a list at 9,500 that receives a 1,000-entry
        /// page ends at 10,500 or more, because one entry can carry several agentServerMeta items.
        /// </summary>
        private const int m_iQuickInv_QueryResultBatchSize = 10000; //Larger size (e.g. 10000) to force sending request until get all results.   
        /// <summary>
        /// Limit on the retry counter within one task's page loop. The counter starts at 1, is
        /// reset to 1 after a productive page and grows on empty or failed pages, so this bounds
        /// consecutive unproductive attempts, not total requests.
        /// </summary>
        private const int m_iQuickInv_WaitForResultRetryTimes = 5;
        /// <summary>
        /// Rows SqlBulkCopy sends per batch; all batches still run inside the single SqlTransaction
        /// opened in BulkInsertTaskResultIntoJournal.
        /// </summary>
        private const int m_iQuickInv_BulkInsertBatchSize = 5000;

        /// <summary>
        /// Seconds between forced cycles. It is readonly but overwritten in the constructor from
        /// configuration, so 600 is only the fallback.
        /// </summary>
        private readonly int m_iQuickInv_ForceSubmitTask_IntervalInSec = 600;
        /// <summary>
        /// Static, so all instances share one timestamp. It is set when the type initializes, so
        /// the first forced cycle in a process comes only after a full interval from then, unless a
        /// queue message triggers one earlier.
        /// </summary>
        private static DateTime m_LastTaskSubmitTime = DateTime.Now;
        #endregion constant

        /// <summary>
        /// Constructor
        /// </summary>
        public QuickInvScheduleTask()
        {
            // Opens the queue if it exists. Otherwise it creates it and grants delete, peek and
            // write rights to the "Everyone" group, so other processes can post wake-up messages.
            if (MessageQueue.Exists(m_strQuickInvMQPath))
                m_QuickInvMQ = new MessageQueue(m_strQuickInvMQPath);
            else
            {
                m_QuickInvMQ = MessageQueue.Create(m_strQuickInvMQPath);
                m_QuickInvMQ.SetPermissions("Everyone", MessageQueueAccessRights.DeleteMessage | MessageQueueAccessRights.PeekMessage | MessageQueueAccessRights.WriteMessage, AccessControlEntryType.Allow);
            }
            // The formatter expects XML-serialized string bodies, so Body.ToString() in
            // IsNewTaskExist yields the posted JSON text.
            m_QuickInvMQ.Formatter = new XmlMessageFormatter(new Type[] { typeof(String) });


            // Same open-or-create pattern for the RCA queue, so whichever side starts first
            // creates it with the same permissions.
            if (MessageQueue.Exists(RCAScheduleTask.RCAMQPath))
            {
                m_RCA_MQ = new MessageQueue(RCAScheduleTask.RCAMQPath);
            }
            else
            {
                m_RCA_MQ = MessageQueue.Create(RCAScheduleTask.RCAMQPath);
                m_RCA_MQ.SetPermissions("Everyone", MessageQueueAccessRights.DeleteMessage | MessageQueueAccessRights.PeekMessage | MessageQueueAccessRights.WriteMessage, AccessControlEntryType.Allow);
            }
            // RCA messages are JSON strings wrapped by the same string-typed XML formatter.
            m_RCA_MQ.Formatter = new XmlMessageFormatter(new Type[] { typeof(String) });

            //get schedule task iteration interval from system configuration
            SystemConfigurationXmlWrapper systemSetting = new SystemConfigurationXmlWrapper();
            systemSetting.LoadFromFile("");
            // A missing or empty parameter falls back to 600 seconds. A non-numeric value makes
            // Convert.ToInt32 throw out of the constructor, so the task object is never built.
            m_iQuickInv_ForceSubmitTask_IntervalInSec = string.IsNullOrEmpty(systemSetting.GetValueByParameterName("m_iES_TaskForceExecuteTimeIntervalInSec")) ? 600 : Convert.ToInt32(systemSetting.GetValueByParameterName("m_iES_TaskForceExecuteTimeIntervalInSec"));
        }
        #region submit task

        /// <summary>
        /// Check MQ is there any QuickInvestigation task. 
        /// </summary>
        /// <returns></returns>
        private bool IsNewTaskExist()
        {
            // Returns true when at least one message was present. It drains the whole queue in the
            // same call, so a burst of messages causes one cycle rather than one cycle per
            // message.
            bool bRetVal = false;
            try
            {
                //Query the MessageQueue to see is there any new task. 
                string strMsg = string.Empty;

                try
                {
                    // An empty queue surfaces as an IOTimeout MessageQueueException, which maps to
                    // an empty string. Any other queue error is rethrown to the outer catch.
                    strMsg = m_QuickInvMQ.Receive(new TimeSpan(0, 0, m_iQuickInvRecvTimeoutInSec)).Body.ToString();
                }
                catch (MessageQueueException ex)
                {
                    if (ex.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                        strMsg = string.Empty;
                    else
                        throw;
                }

                //if there is new quick inv task, the result is true. 
                if (string.IsNullOrEmpty(strMsg) == false)
                    bRetVal = true;

                //receive all tasks if have.
                while (string.IsNullOrEmpty(strMsg) == false)
                {
                    //parse the received task message. 
                    QuickInvTaskInfo taskInfo = null;
                    try
                    {
                        // The deserialized object is used only for the debug log. A malformed
                        // body, or one that deserializes to null, lands in the catch as a warning,
                        // but the message still counts as a wake-up because bRetVal is already
                        // true.
                        taskInfo = JsonConvert.DeserializeObject<QuickInvTaskInfo>(strMsg);

                        m_log.DebugFormat("IsNewTaskExist: New task added. Criteria={0}, CriteriaType={1}, CreationTime={2}",
                                taskInfo.Criteria, taskInfo.CriteriaType, taskInfo.CreationTime.ToString());
                    }
                    catch (Exception exJsonDeserialize)
                    {
                        m_log.WarnFormat("IsNewTaskExist: Cannot parse the QuickInv task info. Message = {0}, Exception={1}",
                            strMsg, exJsonDeserialize.ToString());
                    }

                    try
                    {
                        // Keeps receiving until a receive times out; each message received here is
                        // removed from the queue.
                        strMsg = m_QuickInvMQ.Receive(new TimeSpan(0, 0, m_iQuickInvRecvTimeoutInSec)).Body.ToString();
                    }
                    catch (MessageQueueException ex)
                    {
                        if (ex.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                            strMsg = string.Empty;
                        else
                            throw;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any unexpected error returns false even if messages were already received. Run
                // then proceeds only if the forced interval had elapsed.
                m_log.ErrorFormat("IsNewTaskExist: Exception={0}", ex.ToString());
                bRetVal = false;
            }
            return bRetVal;
        }

        /// <summary>
        /// Query for tasks which need processed in database. 
        /// 1. If the previous process is interrupt by the service restart, the tasks will also be retrieved. 
        /// 2. If there is pending tasks which are not submitted to iES successfully in previous loop, it will try in following loop. 
        /// </summary>
        /// <returns></returns>
        private List<QuickInvTaskInfo> QueryNeedSubmitTasks()
        {
            // Builds the list of tasks still to be sent to the API. There is no try block here, so
            // a database error propagates to SubmitAllPendingTasks, whose catch skips the whole
            // submission step for this cycle.
            var listTaskInfo = new List<QuickInvTaskInfo>();
            // The pooled connection is disposed by the using block when the rows have been read.
            using (IAutoConn autoConn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
            {
                using (SqlCommand command = new SqlCommand("sp_QuickInv_GetNeedSubmitTasks", autoConn.SqlConn))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    using (DataTable dt = new DataTable())
                    {
                        using (var da = new SqlDataAdapter(command))
                        {
                            da.Fill(dt);
                            if (dt.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dt.Rows)
                                {
                                    // Rows missing ID, Criteria, CriteriaType or IsManual are
                                    // skipped silently and are not submitted this cycle.
                                    if (dr["ID"] != null && dr["ID"] != DBNull.Value &&
                                        dr["Criteria"] != null && dr["Criteria"] != DBNull.Value &&
                                        dr["CriteriaType"] != null && dr["CriteriaType"] != DBNull.Value &&
                                        dr["IsManual"] != null && dr["IsManual"] != DBNull.Value)
                                    {
                                        QuickInvTaskInfo taskInfo = new QuickInvTaskInfo();
                                        taskInfo.SeqID = Convert.ToInt64(dr["ID"]);
                                        taskInfo.Criteria = dr["Criteria"].ToString();
                                        taskInfo.CriteriaType = Convert.ToInt32(dr["CriteriaType"]);
                                        taskInfo.IsManual = Convert.ToBoolean(dr["IsManual"]);
                                        // CT_ID and CIT_ID may stay null. UpdateCommandTracking
                                        // then does nothing, since it requires both.
                                        taskInfo.CT_ID = (dr["CT_ID"] == null || dr["CT_ID"] == DBNull.Value) ? null : dr["CT_ID"].ToString();
                                        taskInfo.CIT_ID = (dr["CIT_ID"] == null || dr["CIT_ID"] == DBNull.Value) ? null : dr["CIT_ID"].ToString();
                                        // HasMore and CriteriaSource are not checked for DBNull.
                                        // Convert throws InvalidCastException on DBNull, which
                                        // abandons the whole list rather than only that row.
                                        taskInfo.HasMore = Convert.ToBoolean(dr["HasMore"]);
                                        taskInfo.CriteriaSource = Convert.ToInt32(dr["CriteriaSource"]);
                                        taskInfo.CreateUserID = (dr["CreateUserID"] == null || dr["CreateUserID"] == DBNull.Value) ? null : dr["CreateUserID"].ToString();
                                        listTaskInfo.Add(taskInfo);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return listTaskInfo;
        }

        /// <summary>
        /// Derived by GetApiResultType only from which parts of the API response are present;
        /// numeric values are not inspected.
        /// </summary>
        private enum ApiResultType
        {
            FullySucess = 0,
            FullyFail = 1,
            PartailFail = 2,
            ErrorNoAPIResult = 3
        }

        /// <summary>
        /// Call API to trigger a new quick investigation task. 
        /// </summary>
        /// <param name="taskInfo"></param>
        /// <returns></returns>
        private bool TriggerQuickInvestigationTask(ref QuickInvTaskInfo taskInfo)
        {
            // Sends one task to the API, records the outcome in command tracking and writes the
            // returned task id and paging state into taskInfo for UpdateTaskStatus to save.
            m_log.DebugFormat("TriggerQuickInvestigationTask: TriggerQuickInvestigationTask() >>>");

            // Stays true for FullySucess, PartailFail and FullyFail. Only a missing API result or
            // an exception returns false, and only on true does SubmitAllPendingTasks store the
            // updated object back into its list.
            bool bRetVal = true;
            string strStringTableName = "InventoryRetroScanString";
            string errorDescription = string.Empty;

            try
            {
                //call API to trigger a quick inv task. 
                ES_APIResponse apiResponse = null;
                QuickInvSubmitTaskResponse submitTaskResponse = null;
                QuickInvSubmitTaskRequest submitTaskRequest = new QuickInvSubmitTaskRequest();
                QuickInvSubmitTaskRequest.CriteriaArray.CriteriaObject criteriaObject = new QuickInvSubmitTaskRequest.CriteriaArray.CriteriaObject();
                EndpointSensorAPIs api = new EndpointSensorAPIs();

                // A single criterion that matches the stored Criteria value exactly ("IS") for the
                // stored CriteriaType.
                criteriaObject.typeId = taskInfo.CriteriaType;
                criteriaObject.condition = "IS";
                criteriaObject.value = new List<string> { taskInfo.Criteria };

                //Fill in the QuickInvSubmitTaskRequest
                submitTaskRequest.criteriaSource = taskInfo.CriteriaSource;
                // The single criterion is wrapped in an AND group, and the CriteriaSource read
                // from the database is passed through.
                submitTaskRequest.criteria = new QuickInvSubmitTaskRequest.CriteriaArray();
                submitTaskRequest.criteria.Operator = "AND";
                submitTaskRequest.criteria.item = new List<QuickInvSubmitTaskRequest.CriteriaArray.CriteriaObject> { criteriaObject };

                //trigger a task and get the response
                apiResponse = api.TriggerQuickInvTask(submitTaskRequest, taskInfo.CreateUserID);

                //get the triggered task's ID, and update the task info which will be saved into database
                ApiResultType resultType = GetApiResultType(apiResponse);

                // HasMore decides whether results are ever retrieved: only FullySucess sets it
                // true, so failed or partial tasks are closed by UpdateTaskStatus instead of being
                // polled.
                switch (resultType)
                {
                    case ApiResultType.FullyFail:
                        //all tasks failed, and put error message to event log and save data to db. 
                        taskInfo.HasMore = false;
                        // HasMore false with no TaskID still passes UpdateTaskStatus's filter, so
                        // a fully failed task is written back and closed rather than retried.
                        taskInfo.LastContentID = string.Empty;

                        // CodeType 1 is treated as a client-side error, for which statusCode
                        // values are inspected to choose the message. Any other CodeType uses the
                        // generic failure string.
                        if ((int)apiResponse.Data.CodeType == 1)    // Client error case：1
                        {
                            // Keeps error servers whose statusCode is not -1102. If none remain,
                            // every server reported -1102 and the license-expired string is
                            // chosen; for example codes [-1102, -1102] choose it, while [-1102, 5]
                            // choose the init-failed string.
                            var ErrorServerWithWrongLicense = from x in apiResponse.Data.ErrorServers.ToList()
                                                              where x.statusCode != -1102
                                                              select x;

                            if (ErrorServerWithWrongLicense.ToList().Count == 0)
                            {
                                // all target iES was down license
                                errorDescription = getStringFromStringTable("DDESServerLicenseExpired", strStringTableName);
                            }
                            else
                            {
                                // all target iES was down something (cannot connect or permission denined, or etc..) not license
                                errorDescription = getStringFromStringTable("DDESRS_InitRetroScanFailed", strStringTableName);
                            }
                        }
                        else
                        {
                            // Server error case ：2
                            errorDescription = getStringFromStringTable("DDESRS_InitRetroScanFailed", strStringTableName);
                        }

                        m_log.ErrorFormat("TriggerQuickInvestigationTask: ApiResultType = {0}, errorDescription = {1}", "FullyFail from response", errorDescription);
                        // Marks the tracking item Error with the chosen text. This is skipped
                        // inside UpdateCommandTracking when the task has no CT_ID or CIT_ID.
                        UpdateCommandTracking(taskInfo, CommandItemTrackingStatus.Error, errorDescription);
                        break;

                    // Both ErrorServers and Data are present. The task id is kept, but HasMore is
                    // set false, so no results are fetched for it and tracking shows Error.
                    case ApiResultType.PartailFail:
                        //parse response, we can get ErrorServers and taskID. 
                        submitTaskResponse = JObject.FromObject(apiResponse.Data.Data).ToObject<QuickInvSubmitTaskResponse>();

                        //update the task info accordingly
                        taskInfo.TaskID = submitTaskResponse.taskId;
                        // Setting HasMore false here means the task is saved as finished even
                        // though some servers accepted it.
                        taskInfo.HasMore = false;
                        taskInfo.LastContentID = string.Empty;

                        // one of target iES is properly tasked, another iES is down by license expired or some reason..
                        // but check if the license is expired...
                        if ((int)apiResponse.Data.CodeType == 1)
                        {
                            // Same -1102 rule as the fully failed case: only when every error
                            // server reports -1102 is the license-expired text used.
                            var errorServer = from x in apiResponse.Data.ErrorServers.ToList()
                                              where x.statusCode != -1102
                                              select x;

                            if (errorServer.ToList().Count == 0)
                            {
                                errorDescription = getStringFromStringTable("DDESServerLicenseExpired", strStringTableName);
                            }
                            else
                            {
                                errorDescription = getStringFromStringTable("DDESRS_InitRetroScanFailed", strStringTableName);
                            }
                        }
                        else
                        {
                            errorDescription = getStringFromStringTable("DDESRS_InitRetroScanFailed", strStringTableName);
                        }
                        m_log.ErrorFormat("TriggerQuickInvestigationTask: ApiResultType = {0}, errorDescription = {1}", "PartailFail from response", errorDescription);
                        UpdateCommandTracking(taskInfo, CommandItemTrackingStatus.Error, errorDescription);
                        break;

                    // No ErrorServers were returned, so the response payload is converted to read
                    // the new task id.
                    case ApiResultType.FullySucess:
                        //successfully, parse response to get response data. 
                        submitTaskResponse = JObject.FromObject(apiResponse.Data.Data).ToObject<QuickInvSubmitTaskResponse>();

                        //update the task info accordingly
                        taskInfo.TaskID = submitTaskResponse.taskId;
                        // HasMore true with an empty LastContentID makes the first result query
                        // start from the beginning once UpdateTaskStatus has saved this state.
                        taskInfo.HasMore = true;
                        taskInfo.LastContentID = string.Empty;

                        //save task info into database.
                        errorDescription = getStringFromStringTable("DDESRS_InitRetroScanSuccessfully", strStringTableName);

                        m_log.Debug("TriggerQuickInvestigationTask: Send Request Success.");

                        // Tracking moves to Running rather than a final state; nothing in this
                        // class sets it to a final state after retrieval.
                        UpdateCommandTracking(taskInfo, CommandItemTrackingStatus.Running, errorDescription);
                        break;

                    // A null response or a null Data ends up here. taskInfo fields are left as
                    // loaded, and the false result stops SubmitAllPendingTasks from storing the
                    // object back.
                    case ApiResultType.ErrorNoAPIResult:
                    default:
                        errorDescription = getStringFromStringTable("DDESRS_InitRetroScanFailed", strStringTableName);
                        m_log.ErrorFormat("TriggerQuickInvestigationTask:  Cannot find apiResponse.Data in response JSON.");
                        UpdateCommandTracking(taskInfo, CommandItemTrackingStatus.Error, errorDescription);

                        bRetVal = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                // A thrown lookup in getStringFromStringTable or a failed payload conversion lands
                // here. Fields assigned before the throw keep their new values.
                m_log.ErrorFormat("TriggerQuickInvestigationTask: Exception={0}", ex.ToString());
                bRetVal = false;
            }

            m_log.DebugFormat("TriggerQuickInvestigationTask: TriggerQuickInvestigationTask() <<<");

            return bRetVal;
        }

        /// <summary>
        /// Update task status, including task ID, LastContentID and HasMore. 
        /// </summary>
        /// <param name="listTaskInfo"></param>
        /// <returns></returns>
        private bool UpdateTaskStatus(List<QuickInvTaskInfo> listTaskInfo, bool bFirestTime = false)
        {
            // Serializes the tasks as <TaskInfos><TaskInfo SeqID TaskID HasMore
            // LastContentID/>...</TaskInfos> and passes the whole set to one stored procedure
            // call.
            bool bRetVal = true;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<TaskInfos></TaskInfos>");
            XmlElement xmlRootElem = xmlDoc.DocumentElement;

            try
            {
                // A null list skips the database call and still returns true.
                if (listTaskInfo != null)
                {
                    foreach (var taskInfo in listTaskInfo)
                    {
                        // An element is created for every task but appended only if the filter
                        // below passes. {TaskID "abc"} and {TaskID "", HasMore false} are written,
                        // while {TaskID "", HasMore true}, a task never accepted by the API, is
                        // left out so it stays pending.
                        XmlElement xmlElem = xmlDoc.CreateElement("TaskInfo");
                        if (string.IsNullOrEmpty(taskInfo.TaskID) == false ||
                            (string.IsNullOrEmpty(taskInfo.TaskID) && taskInfo.HasMore == false))
                        {
                            xmlElem.SetAttribute("SeqID", taskInfo.SeqID.ToString());
                            xmlElem.SetAttribute("TaskID", taskInfo.TaskID);
                            // HasMore is sent as "1" or "0" so the XML value fits a bit column.
                            xmlElem.SetAttribute("HasMore", taskInfo.HasMore ? "1" : "0");
                            xmlElem.SetAttribute("LastContentID", taskInfo.LastContentID);
                            xmlRootElem.AppendChild(xmlElem);
                        }
                    }

                    string strTaskInXml = xmlDoc.OuterXml;

                    // The procedure is called even when no element passed the filter, with just an
                    // empty root element.
                    using (IAutoConn autoConn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
                    {
                        using (SqlCommand command = new SqlCommand("dbo.sp_QuickInv_UpdateTaskStatus", autoConn.SqlConn))
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.Parameters.Add("@TaskInfos", SqlDbType.Xml).Value = strTaskInXml;
                            // SubmitAllPendingTasks passes true; UpdateTaskStatusAndResult uses
                            // the default false. What the procedure does with it is outside this
                            // class.
                            command.Parameters.Add("@IsFirstTime", SqlDbType.Bit).Value = bFirestTime;
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as false. Inside UpdateTaskStatusAndResult that
                // false stops scope.Complete, so the RCA inserts are also not committed.
                m_log.ErrorFormat("UpdateTaskStatus: Exception={0}", ex.ToString());
                bRetVal = false;
            }

            return bRetVal;
        }

        /// <summary>
        /// Submit tasks.
        /// </summary>
        /// <returns></returns>
        private bool SubmitAllPendingTasks()
        {
            m_log.DebugFormat("SubmitAllPendingTasks: SubmitAllPendingTasks() >>>");

            // Result reflects only unexpected exceptions; individual submit failures and a failed
            // status save are logged but leave it true.
            bool bRetVal = true;
            try
            {
                var listTaskInfo = QueryNeedSubmitTasks();
                // Sorts manual tasks first: for x manual and y not, 1.CompareTo(0) is 1 and the
                // negation gives -1, so x sorts ahead. List.Sort is not stable, so order among
                // tasks with equal IsManual is not kept.
                listTaskInfo.Sort(delegate (QuickInvTaskInfo x, QuickInvTaskInfo y)
                {
                    return -(Convert.ToInt32(x.IsManual).CompareTo(Convert.ToInt32(y.IsManual)));
                });

                // Tasks are submitted one at a time, and a failure of one does not stop the rest.
                for (int i = 0; i < listTaskInfo.Count; i++)
                {
                    var taskInfo = listTaskInfo[i];
                    if (TriggerQuickInvestigationTask(ref taskInfo) == true)
                        listTaskInfo[i] = taskInfo;
                    else
                        m_log.ErrorFormat("SubmitAllPendingTasks: Fail to submit task(Criteria={0}, CriteriaType={1}, IsManual={2}) to iES server",
                            taskInfo.Criteria, taskInfo.CriteriaType, taskInfo.IsManual);
                }

                // The full list is saved, including tasks whose submission returned false.
                // UpdateTaskStatus's filter decides which entries actually reach the database.
                bool bFirestTime = true;
                if (UpdateTaskStatus(listTaskInfo, bFirestTime) == false)
                    m_log.ErrorFormat("SubmitAllPendingTasks: Fail to update task status into database.");
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("SubmitAllPendingTasks: Exception={0}", ex.ToString());
                bRetVal = false;
            }

            m_log.DebugFormat("SubmitAllPendingTasks: SubmitAllPendingTasks() <<<");

            return bRetVal;
        }
        #endregion submit task

        #region query task result and report to central server

        /// <summary>
        /// Get tasks that are in status of processing. 
        /// 1. When the service is restarted or exception, the main loop will be broken after some critical operation done, so the task status can be recoveried correctly. 
        /// 2. This task list contain running tasks and done tasks. 
        /// </summary>
        /// <returns></returns>
        private List<QuickInvTaskInfo> QueryOngoingTasks()
        {
            m_log.DebugFormat("QueryOngoingTasks: QueryOngoingTasks() >>>");
            // Loads tasks whose results still need fetching or whose status needs updating. As
            // with QueryNeedSubmitTasks there is no try here, so errors surface in the caller's
            // catch.
            var listTaskInfo = new List<QuickInvTaskInfo>();
            using (IAutoConn autoConn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
            {
                using (SqlCommand command = new SqlCommand("dbo.sp_QuickInv_GetNeedUpdateTasks", autoConn.SqlConn))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    using (DataTable dt = new DataTable())
                    {
                        using (var da = new SqlDataAdapter(command))
                        {
                            da.Fill(dt);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dt.Rows)
                                {
                                    // The object is created before the null check and simply
                                    // dropped when a required column is null.
                                    QuickInvTaskInfo taskInfo = new QuickInvTaskInfo();
                                    // Filter DBNull or null value...
                                    if (dr["ID"] != null && dr["ID"] != DBNull.Value &&
                                        dr["TaskID"] != null && dr["TaskID"] != DBNull.Value &&
                                        dr["HasMore"] != null && dr["HasMore"] != DBNull.Value &&
                                        dr["LastContentID"] != null && dr["LastContentID"] != DBNull.Value &&
                                        dr["IsManual"] != null && dr["IsManual"] != DBNull.Value)
                                    {
                                        taskInfo.SeqID = Convert.ToInt64(dr["ID"]);
                                        taskInfo.TaskID = dr["TaskID"].ToString();
                                        taskInfo.HasMore = Convert.ToBoolean(dr["HasMore"]);
                                        taskInfo.LastContentID = dr["LastContentID"].ToString();
                                        taskInfo.IsManual = Convert.ToBoolean(dr["IsManual"]);
                                        // CreateUserID is copied onto each match object so journal
                                        // rows keep the requesting user.
                                        taskInfo.CreateUserID = (dr["CreateUserID"] == null || dr["CreateUserID"] == DBNull.Value) ? null : dr["CreateUserID"].ToString();
                                        listTaskInfo.Add(taskInfo);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            m_log.DebugFormat("QueryOngoingTasks: QueryOngoingTasks() <<<");
            return listTaskInfo;
        }

        /// <summary>
        /// Query result from iES server.  
        /// This MUST not persist any data so it can prevent data leak to central server. 
        /// 1. If this gets result fail no retry, because this does a while retry with workable API. 
        /// 2. Retry will query result from scanned result from last task instead of beginning, so this will not return duplicated result. 
        /// </summary>
        /// <param name="taskInfo"></param>
        /// <param name="listMatchObject"></param>
        /// <returns></returns>
        private bool RetreiveTaskResultFromEndpointSensor(ref QuickInvTaskInfo taskInfo, ref List<QuickInvMatchObjectInfo> listMatchObject)
        {
            m_log.DebugFormat("RetreiveTaskResultFromEndpointSensor: RetreiveTaskResultFromEndpointSensor()>>>");

            // Returns true unless taskInfo is null or an error escapes the page loop. Hitting the
            // retry limit still returns true, and the task keeps HasMore true and its cursor for
            // the next cycle.
            bool bRetVal = true;
            try
            {
                if (taskInfo == null)
                {
                    m_log.ErrorFormat("RetreiveTaskResultFromEndpointSensor: the task info object is null.");
                    return false;
                }

                // A null list is replaced, and because the parameter is by ref the caller sees the
                // new list.
                if (listMatchObject == null)
                    listMatchObject = new List<QuickInvMatchObjectInfo>();

                EndpointSensorAPIs api = new EndpointSensorAPIs();

                // The counter starts at 1, and the loop runs while it is at most 5.
                int retryServerNo = 1;
                // The match-object cap applies to the list shared across all tasks in the cycle. A
                // task that reaches 10,000 ends its own loop, and the caller also stops starting
                // further tasks.
                while (taskInfo.HasMore && listMatchObject.Count < m_iQuickInv_QueryResultBatchSize && retryServerNo <= m_iQuickInv_WaitForResultRetryTimes)
                {
                    QuickInvQueryTaskResultResponse getResultResponse = null;
                    // Remembers the list size before this page so a failure partway through can
                    // remove just this page's entries.
                    int iCountBeforePage = listMatchObject.Count;
                    try
                    {
                        //I will expect the api response will indicate the hasMore, lastContentID, and the total count. 
                        ////I will need to execute the Query repeatedly until finish.  
                        //limit the batch size to 1000 results, and if the total count is > number, should be fail and let another try. 

                        //no result for this try, retry some times. 
                        getResultResponse = api.QueryQuickInvTaskResult(taskInfo.TaskID, taskInfo.LastContentID, m_iQuickInv_RetrieiveResultBatchSize);
                        // A null response is counted twice, here and again in finally, so the
                        // counter goes 1 to 3 to 5 to 7 and the loop stops after three null
                        // responses in a row.
                        if (getResultResponse != null)
                        {
                            if (getResultResponse.content != null && getResultResponse.content.Count > 0)
                            {
                                //got result, response only contains the AgentList/res/content, and
                                foreach (var objectContent in getResultResponse.content)
                                {
                                    // Content entries without agentServerMeta contribute nothing
                                    // but do not stop the page.
                                    if (objectContent.content != null && objectContent.content.agentServerMeta != null)
                                    {
                                        foreach (var agentServerMeta in objectContent.content.agentServerMeta)
                                        {
                                            QuickInvMatchObjectInfo matchObjectInfo = new QuickInvMatchObjectInfo();
                                            // Agent and server GUIDs are converted with
                                            // GuidTuidUtil before storage.
                                            matchObjectInfo.AgentID = GuidTuidUtil.GUIDConvertToTUID(agentServerMeta.agentGuid);
                                            matchObjectInfo.ServerID = GuidTuidUtil.GUIDConvertToTUID(agentServerMeta.serverGuid);
                                            matchObjectInfo.TaskID = taskInfo.TaskID;
                                            // Only the first serverMeta entry of each agent is
                                            // read. An empty serverMeta throws, which the catch
                                            // treats as a failed page and rolls back.
                                            matchObjectInfo.MetaValue = agentServerMeta.serverMeta[0].metaValue;
                                            matchObjectInfo.MetaCategory = agentServerMeta.serverMeta[0].metaCategory;
                                            // firstSeen is taken as seconds since the Unix epoch
                                            // in UTC; for example 86400 yields exactly one day
                                            // after the epoch start.
                                            matchObjectInfo.FirstSeenUTCTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(agentServerMeta.serverMeta[0].firstSeen);
                                            matchObjectInfo.CreateUserID = taskInfo.CreateUserID;
                                            listMatchObject.Add(matchObjectInfo);
                                        }
                                    }
                                }
                            }
                            // The cursor advances only after the whole page has been parsed, so a
                            // failure partway leaves HasMore and LastContentID unchanged and the
                            // same page is requested again. In finally, the page counts as
                            // unproductive when hasMore is true but the first content entry has no
                            // agentServerMeta; otherwise the counter resets to 1.
                            taskInfo.HasMore = getResultResponse.hasMore;
                            taskInfo.LastContentID = getResultResponse.lastContentId;
                        }
                        else
                        {
                            // A null response leaves the cursor unchanged, so the next attempt
                            // requests the same page.
                            retryServerNo = retryServerNo + 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        m_log.ErrorFormat("RetreiveTaskResultFromEndpointSensor: Fail to retrieve result from iES. TaskID={0}. Exception={1}",
                            taskInfo.TaskID, ex.ToString());
                        // Removes this page's partial entries so the repeated request does not add
                        // duplicates to the list.
                        listMatchObject.RemoveRange(iCountBeforePage, listMatchObject.Count - iCountBeforePage);
                        // Clearing the response makes the finally block count this attempt as
                        // unproductive.
                        getResultResponse = null;
                    }
                    finally
                    {
                        //if fail, or the response is empty, increase retry no. 
                        //1. If fail, the taskInfo don't update.
                        //2. If result in null or below,  (hasMore and (Data.content == null or Data.content.agentServerMeta == null)) , the tasks info will get update with empty string.
                        //This is to prevent that the device is not really have meta object, but triggering the device to submit a file list. 
                        if (getResultResponse == null || (getResultResponse.hasMore == true && (getResultResponse.content == null || getResultResponse.content.Count == 0 || getResultResponse.content[0].content == null || getResultResponse.content[0].content.agentServerMeta == null || getResultResponse.content[0].content.agentServerMeta.Count == 0)))
                            retryServerNo = retryServerNo + 1;
                        else
                            retryServerNo = 1;
                    }

                }
            }
            catch (Exception ex)
            {
                // Catches only errors outside the per-page try, such as failing to construct the
                // API client.
                m_log.ErrorFormat("RetreiveTaskResultFromEndpointSensor: Exception={0}", ex.ToString());
                bRetVal = false;
            }

            m_log.DebugFormat("RetreiveTaskResultFromEndpointSensor: RetreiveTaskResultFromEndpointSensor()<<<");
            return bRetVal;
        }

        /// <summary>
        /// Update the task status and result. 
        /// 1. If the UpdateTaskStatus not executed done before the service longer interrupt on this method, the retried tasks will return same result. 
        /// 2. If the retried tasks will always return same result, then there is non-need to do additional prevention for duplication. 
        /// </summary>
        /// <param name="listTaskInfo"></param>
        /// <returns></returns>
        private bool UpdateTaskStatusAndResult(List<QuickInvTaskInfo> listTaskInfo)
        {
            m_log.DebugFormat("UpdateTaskStatusAndResult: UpdateTaskStatusAndResult() >>>");

            // Journal rows have already been committed by BulkInsertTaskResultIntoJournal before
            // this runs; this method saves task cursors and creates RCA tasks.
            bool bRetVal = true;
            try
            {
                // scope.Complete is called only when both UpdateTaskStatus and AddRCATasks return
                // true. Otherwise disposing the scope rolls back the transaction instead of
                // committing it.
                using (TransactionScope scope = new TransactionScope())
                {
                    List<RCATaskInfo> listRCATasksToCreate = new List<RCATaskInfo>();
                    //Query rca task info
                    using (IAutoConn autoConn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
                    {
                        // Called with no parameters; its result set lists the RCA tasks to create
                        // from results already in the journal.
                        using (SqlCommand command = new SqlCommand("dbo.sp_QuickInv_UpdateTaskResult", autoConn.SqlConn))
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            using (DataTable dt = new DataTable())
                            {
                                using (var da = new SqlDataAdapter(command))
                                {
                                    da.Fill(dt);
                                    if (dt.Rows.Count > 0)
                                    {
                                        foreach (DataRow dr in dt.Rows)
                                        {
                                            // Rows missing AgentID, Criteria, CriteriaType or
                                            // SLF_Key are skipped; CreateUserID alone may be null.
                                            if (dr["AgentID"] != null && dr["AgentID"] != DBNull.Value &&
                                                dr["Criteria"] != null && dr["Criteria"] != DBNull.Value &&
                                                dr["CriteriaType"] != null && dr["CriteriaType"] != DBNull.Value &&
                                                dr["SLF_Key"] != null && dr["SLF_Key"] != DBNull.Value)
                                            {
                                                RCATaskInfo rcaTaskInfo = new RCATaskInfo();
                                                rcaTaskInfo.AgentID = dr["AgentID"].ToString();
                                                rcaTaskInfo.Criteria = dr["Criteria"].ToString();
                                                rcaTaskInfo.CriteriaType = Convert.ToInt32(dr["CriteriaType"]);
                                                rcaTaskInfo.SLF_Key = dr["SLF_Key"].ToString();
                                                rcaTaskInfo.CreateUserID = (dr["CreateUserID"] == null || dr["CreateUserID"] == DBNull.Value) ? null : dr["CreateUserID"].ToString();
                                                listRCATasksToCreate.Add(rcaTaskInfo);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //mark the task to ending, and save the result into journal and mark the result server. 
                    if (UpdateTaskStatus(listTaskInfo) == true)
                    {
                        //add rca task
                        if (AddRCATasks(listRCATasksToCreate) == true)
                            scope.Complete();
                    }
                }
            }
            catch (SqlException ex)
            {
                // SQL and other errors are logged separately, but both give false, and the scope
                // is disposed without Complete.
                m_log.ErrorFormat("UpdateTaskStatusAndResult: SQL Exception={0}", ex.ToString());
                bRetVal = false;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("UpdateTaskStatusAndResult: Exception={0}", ex.ToString());
                bRetVal = false;
            }

            m_log.DebugFormat("UpdateTaskStatusAndResult: UpdateTaskStatusAndResult() <<<");

            return bRetVal;
        }

        /// <summary>
        /// Add tasks to RCA tasks. 
        /// </summary>
        /// <param name="listRCATaskInfo"></param>
        /// <returns></returns>
        private bool AddRCATasks(List<RCATaskInfo> listRCATaskInfo)
        {
            m_log.DebugFormat("AddRCATasks: AddRCATasks() >>>");
            // An empty list does nothing and returns true, so the caller completes the scope even
            // when there are no RCA tasks.
            bool bRetVal = true;
            try
            {
                if (listRCATaskInfo.Count > 0)
                {
                    // Serializes the RCA tasks as <TaskInfos><TaskInfo AgentID Criteria
                    // CriteriaType SLF_Key CreateUserID/>...</TaskInfos> for one procedure call.
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml("<TaskInfos></TaskInfos>");
                    XmlElement xmlRootElem = xmlDoc.DocumentElement;
                    foreach (var taskInfo in listRCATaskInfo)
                    {
                        XmlElement xmlElem = xmlDoc.CreateElement("TaskInfo");
                        xmlElem.SetAttribute("AgentID", taskInfo.AgentID);
                        xmlElem.SetAttribute("Criteria", taskInfo.Criteria);
                        xmlElem.SetAttribute("CriteriaType", taskInfo.CriteriaType.ToString());
                        xmlElem.SetAttribute("SLF_Key", taskInfo.SLF_Key);
                        xmlElem.SetAttribute("CreateUserID", taskInfo.CreateUserID);
                        xmlRootElem.AppendChild(xmlElem);
                    }
                    string strTaskInXml = xmlDoc.OuterXml;

                    // Tasks in to DB
                    using (IAutoConn autoConn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
                    {
                        // Inserts all tasks in one call before any queue message is sent, so
                        // messages are sent only for a batch that was inserted.
                        using (SqlCommand command = new SqlCommand("dbo.sp_RCA_AddTask", autoConn.SqlConn))
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.Parameters.Add("@TaskInfosInXml", SqlDbType.Xml).Value = strTaskInXml;
                            command.ExecuteNonQuery();
                        }
                    }

                    // Sends one JSON message per task. If a Send throws partway, earlier messages
                    // stay sent, and the false result keeps the surrounding scope from completing.
                    foreach (var taskInfo in listRCATaskInfo)
                    {
                        m_RCA_MQ.Send(JsonConvert.SerializeObject(taskInfo));
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("AddRCATasks: Exception={0}", ex.ToString());
                bRetVal = false;
            }
            m_log.DebugFormat("AddRCATasks: AddRCATasks() <<<");
            return bRetVal;
        }

        /// <summary>
        /// Bulk insert task result into journal. 
        /// </summary>
        /// <param name="listMatchObject"></param>
        /// <returns></returns>
        private bool BulkInsertTaskResultIntoJournal(List<QuickInvMatchObjectInfo> listMatchObject)
        {
            m_log.DebugFormat("BulkInsertTaskResultIntoJournal: BulkInsertTaskResultIntoJournal() >>>");

            // Returns true for an empty list without opening a connection, so
            // QueryAndUpdateTaskResultForProcessingTasks still goes on to the status update.
            bool bRetVal = true;
            try
            {
                // Column names here must match the destination table's columns, because the
                // mappings below are made by name.
                using (DataTable dtMatchObjectInfo = new DataTable())
                {
                    dtMatchObjectInfo.Columns.Add("TaskID", typeof(String));
                    dtMatchObjectInfo.Columns.Add("AgentID", typeof(String));
                    dtMatchObjectInfo.Columns.Add("MetaValue", typeof(String));
                    // MetaCategory is typed int so SqlBulkCopy sends it as a number rather than
                    // text.
                    dtMatchObjectInfo.Columns.Add("MetaCategory", typeof(int));
                    dtMatchObjectInfo.Columns.Add("FirstSeenUTCTime", typeof(DateTime));
                    dtMatchObjectInfo.Columns.Add("CreateUserID", typeof(String));
                    foreach (var matchObject in listMatchObject)
                    {
                        DataRow dr = dtMatchObjectInfo.NewRow();
                        dr["TaskID"] = matchObject.TaskID;
                        dr["AgentID"] = matchObject.AgentID;
                        dr["MetaValue"] = matchObject.MetaValue;
                        dr["MetaCategory"] = matchObject.MetaCategory;
                        dr["FirstSeenUTCTime"] = matchObject.FirstSeenUTCTime;
                        dr["CreateUserID"] = matchObject.CreateUserID;
                        dtMatchObjectInfo.Rows.Add(dr);
                    }

                    // Save to tb_QuickInv_MatchObjectInfoJournal
                    if (dtMatchObjectInfo.Rows.Count > 0)
                    {
                        using (IAutoConn autoConn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
                        {
                            // This SqlTransaction is separate from the TransactionScope in
                            // UpdateTaskStatusAndResult, so journal rows are committed even if the
                            // later status update rolls back.
                            using (SqlTransaction transaction = autoConn.SqlConn.BeginTransaction())
                            {
                                // TableLock takes a table lock for the copy; KeepNulls stores null
                                // values as nulls instead of applying column defaults.
                                using (SqlBulkCopy sbc = new SqlBulkCopy(autoConn.SqlConn, SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepNulls, transaction))
                                {
                                    try
                                    {
                                        sbc.BatchSize = m_iQuickInv_BulkInsertBatchSize;
                                        sbc.DestinationTableName = "dbo.tb_QuickInv_MatchObjectInfoJournal";
                                        // Maps each column to the destination column of the same
                                        // name.
                                        foreach (DataColumn col in dtMatchObjectInfo.Columns)
                                        {
                                            sbc.ColumnMappings.Add(col.ColumnName, col.ColumnName);
                                        }
                                        sbc.WriteToServer(dtMatchObjectInfo);
                                        transaction.Commit();
                                    }
                                    catch (SqlException)
                                    {
                                        // Rolls back on SqlException and rethrows to the outer
                                        // catch. Other exceptions leave rollback to disposal of
                                        // the uncommitted transaction.
                                        transaction.Rollback();
                                        throw;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                m_log.ErrorFormat("BulkInsertTaskResultIntoJournal: SQL Exception={0}", ex.ToString());
                bRetVal = false;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("BulkInsertTaskResultIntoJournal: Exception={0}", ex.ToString());
                bRetVal = false;
            }

            m_log.DebugFormat("BulkInsertTaskResultIntoJournal: BulkInsertTaskResultIntoJournal() <<<");

            return bRetVal;
        }

        /// <summary>
        /// Get result for processing tasks. 
        /// </summary>
        /// <returns></returns>
        private bool QueryAndUpdateTaskResultForProcessingTasks()
        {
            m_log.DebugFormat("QueryAndUpdateTaskResultForProcessingTasks: QueryAndUpdateTaskResultForProcessingTasks() >>>");

            // Fetches result pages for ongoing tasks, journals them, then saves cursors and
            // creates RCA tasks. The order keeps cursors from advancing past results that were not
            // stored.
            bool bRetVal = true;
            try
            {
                // Errors from the query go to the catch below, skipping retrieval for this cycle.
                var listTaskInfo = QueryOngoingTasks();
                // Same manual-first ordering as submission, so manual tasks use the shared
                // 10,000-object budget first.
                listTaskInfo.Sort(delegate (QuickInvTaskInfo x, QuickInvTaskInfo y)
                {
                    return -(Convert.ToInt32(x.IsManual).CompareTo(Convert.ToInt32(y.IsManual)));
                });

                // One accumulator for all tasks in the cycle. Once it reaches the cap, remaining
                // tasks are not queried and keep their saved cursors for a later cycle.
                var listMatchedObjects = new List<QuickInvMatchObjectInfo>();
                for (int i = 0; i < listTaskInfo.Count && listMatchedObjects.Count < m_iQuickInv_QueryResultBatchSize; i++)
                {
                    var taskInfo = listTaskInfo[i];
                    // Only on success is the object with its advanced cursor stored back into the
                    // list that UpdateTaskStatus saves.
                    if (RetreiveTaskResultFromEndpointSensor(ref taskInfo, ref listMatchedObjects) == true)
                        listTaskInfo[i] = taskInfo;
                    else
                        m_log.ErrorFormat("QueryTaskResultForProcessingTasks: Fail to query task result from iES servers. TaskID={0}",
                            taskInfo.TaskID);
                }

                //mark the task to ending, and save the result into journal and mark the result server. 
                if (BulkInsertTaskResultIntoJournal(listMatchedObjects) == true)
                {
                    // Runs only after the journal insert succeeded, so saved cursors never move
                    // past results that were not inserted.
                    if (UpdateTaskStatusAndResult(listTaskInfo) == false)
                    {
                        m_log.ErrorFormat("QueryAndUpdateTaskResultForProcessingTasks: Fail to update task status and result into database.");
                        bRetVal = false;
                    }
                }
                else
                {
                    // With the insert failed, no cursor is saved, so the same pages are requested
                    // again in a later cycle.
                    bRetVal = false;
                    m_log.ErrorFormat("QueryAndUpdateTaskResultForProcessingTasks: Fail to bulk insert task result into journal table.");
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("QueryAndUpdateTaskResultForProcessingTasks: Exception={0}", ex.ToString());
                bRetVal = false;
            }

            m_log.DebugFormat("QueryAndUpdateTaskResultForProcessingTasks: QueryAndUpdateTaskResultForProcessingTasks() <<<");
            return bRetVal;
        }
        #endregion query task result and report to central server

        #region other method, including revert task, iES3.0 refactorying...
        /// <summary>
        /// Method to revert the tasks to need scan status if CALLEDOR operation timeout.
        /// </summary>
        /// <returns></returns>
        private bool CheckAndUpdateTaskTimeout()
        {
            m_log.DebugFormat("CheckAndUpdateTaskTimeout: CheckAndUpdateTaskTimeout() >>>");

            // Calls a procedure with no parameters to handle timed-out tasks. Failure is logged,
            // and Run continues with submission.
            bool bRetVal = true;
            try
            {
                using (IAutoConn autoConn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
                {
                    using (SqlCommand command = new SqlCommand("dbo.sp_QuickInv_SyncTimeoutTasks", autoConn.SqlConn))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("CheckAndUpdateTaskTimeout: Exception={0}", ex.ToString());
                bRetVal = false;
            }

            m_log.DebugFormat("CheckAndUpdateTaskTimeout: CheckAndUpdateTaskTimeout() <<<");
            return bRetVal;
        }

        /// <summary>
        /// get ApiResultType by JSON object from API response
        /// </summary>
        /// <param name="apiResponse"></param>
        /// <returns></returns>
        private ApiResultType GetApiResultType(ES_APIResponse apiResponse)
        {
            // A null response or null Data gives ErrorNoAPIResult, so
            // TriggerQuickInvestigationTask returns false.
            if (apiResponse != null && apiResponse.Data != null)
            {
                // ErrorServers plus Data means partial failure; ErrorServers alone means full
                // failure; otherwise success, even when Data.Data is null.
                if (apiResponse.Data.ErrorServers != null && apiResponse.Data.Data != null)
                    return ApiResultType.PartailFail;
                if (apiResponse.Data.ErrorServers != null)
                    return ApiResultType.FullyFail;
                else
                    return ApiResultType.FullySucess;
            }
            else
            {
                return ApiResultType.ErrorNoAPIResult;
            }
        }

        /// <summary>
        /// Updates one item of a command tracking record. Every exception is logged and swallowed,
        /// so tracking problems never change a task's outcome.
        /// </summary>
        private void UpdateCommandTracking(QuickInvTaskInfo taskInfo, CommandItemTrackingStatus ctStatus, string errorDescription = null)
        {
            try
            {
                string connectionString = Config.ConnectionString;
                string CT_ID = taskInfo.CT_ID;
                string CIT_ID = taskInfo.CIT_ID;

                m_log.DebugFormat("{0}: Update Command Tracking Status to {1} with CT_ID: {2}, CIT_ID: {3},  for tb_QuickInv_Task ID:{4}",
                    MethodBase.GetCurrentMethod().Name, (int)ctStatus, CT_ID, CIT_ID, taskInfo.TaskID);

                // Both ids are required; tasks without them have no tracking item to update.
                if (taskInfo.CT_ID != null && taskInfo.CIT_ID != null)
                {
                    CommandTracking ct = new CommandTracking(connectionString);
                    // Loads the whole tracking record, changes one item, then writes the whole
                    // record back.
                    var ctInfo = ct.GetCommandTrackingByCommandTrackingID(CT_ID);
                    // If no item matches CIT_ID, FirstOrDefault returns null, the assignment
                    // throws NullReferenceException, and the catch below logs it.
                    ctInfo.Items.FirstOrDefault(x => x.ItemID.Equals(CIT_ID)).Status = ctStatus;
                    if (errorDescription != null)
                    {
                        ctInfo.Items.FirstOrDefault(x => x.ItemID.Equals(CIT_ID)).ErrorDescription = errorDescription;
                    }
                    ct.UpdateCommandTracking(ctInfo);
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: Update Command Tracking Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
        }

        private string getStringFromStringTable(string stringID, string strTableName)
        {
            // Looks up a localized message by id, using the language from system configuration.
            // The "US" initial value is overwritten by the configured value.
            string strRetVal = string.Empty;
            StringTableXmlWrapper stableConfig = null;
            try
            {
                //String table config file
                string strWebDefaultLanguageID = "US";
                SystemConfigurationXmlWrapper systemSetting = new SystemConfigurationXmlWrapper(true);
                strWebDefaultLanguageID = systemSetting.GetValueByParameterName("m_strTMS_Language");

                stableConfig = new StringTableXmlWrapper(strWebDefaultLanguageID);
                stableConfig.LoadFromFile("StringTable.xml");
                // A missing string returns null, which is turned into an empty string with a
                // warning, so callers always get a non-null value.
                strRetVal = stableConfig.GetDisplayNameByID(stringID, "SLF_PRODUCT_TVCS", strTableName);

                if (strRetVal == null)
                {
                    Logger.Instance.WarnFormat("Cannot get the string {0} in table {1} in {2}", stringID, strTableName, "StringTable.xml");
                    strRetVal = string.Empty;
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("getStringFromStringTable: Exception={0}", ex.ToString());
                // Rethrows after logging, so TriggerQuickInvestigationTask's catch makes the
                // submission return false.
                throw;
            }
            finally
            {
                // Releases the string table's resources whether the lookup succeeded or threw.
                if (stableConfig != null)
                {
                    stableConfig.ClearResource();
                    stableConfig = null;
                }
            }
            return strRetVal;
        }
        #endregion other method, including revert task, iES3.0 refactorying...

        #region public methods

        /// <summary>
        /// Implement the QuickInvScheduleTask should do, the Run method is the entry point when running QuickInvScheduleTask Task. 
        /// Tasks:
        /// 1. Execute task if MQ receiving any message. 
        /// 2. Execute task when the forced submit interval has passed since the last execution. 
        /// 3. Update tasks to end of querying result if data retrieving done. 
        /// </summary>
        /// <returns></returns>
        public bool Run()
        {
            // If the interval has elapsed, the || short-circuits and IsNewTaskExist is not called,
            // so the queue is not drained or waited on this time. Otherwise each call waits at
            // least one receive timeout.
            bool bRetVal = true;
            // The timestamp is reset only after a cycle runs, so a run of queue-triggered cycles
            // also delays the next forced one.
            try
            {
                //if message or forced interval passed, enter run function body. 
                if (DateTime.Now.Subtract(m_LastTaskSubmitTime).TotalSeconds >= m_iQuickInv_ForceSubmitTask_IntervalInSec || IsNewTaskExist())
                {
                    //check if there is tasks that timeout
                    if (CheckAndUpdateTaskTimeout() == false)
                        m_log.ErrorFormat("QuickInvScheduleTask.Run: Fail to check and update timeout tasks.");

                    //task submit
                    if (SubmitAllPendingTasks() == false)
                    {
                        // A submission failure does not stop retrieval; tasks saved earlier can
                        // still have their results fetched in the same cycle.
                        m_log.ErrorFormat("QuickInvScheduleTask.Run: Fail to submit tasks to OSCE-iES servers.");
                    }

                    //task retrieving
                    //Check and update tasks that progress is done. 
                    if (QueryAndUpdateTaskResultForProcessingTasks() == false)
                        m_log.ErrorFormat("QuickInvScheduleTask.Run: Fail to query task result of processing tasks from OSCE-iES servers.");

                    //update last execution time
                    m_LastTaskSubmitTime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                // Reached only by errors outside the step methods, which catch their own
                // exceptions; the timestamp is then not updated, so the next call forces a cycle
                // again.
                m_log.ErrorFormat("QuickInvScheduleTask.Run: Exception={0}", ex.ToString());
                bRetVal = false;
            }
            return bRetVal;
        }
        #endregion public methods
    }
}
