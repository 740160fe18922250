/*
 * Runs a polling pass that moves retro-scan tasks between database tables and the endpoint sensor
 * web API. Run starts a pass only when a configured interval has passed since the last pass or a
 * message is waiting on a private MSMQ queue; IsNewRCATaskExist empties that queue. A pass marks
 * timed-out tasks through a stored procedure and groups pending rows by criteria, sending one
 * submit request per group and writing the returned task and scan-summary IDs back. It then polls
 * scan status for ongoing tasks, and for finished tasks it pulls matched file objects,
 * bulk-inserts them into a journal table and updates task results in a transaction. Each of the
 * four steps catches and logs its own exceptions and returns false, so a failed step never stops
 * the steps after it.
 */
using log4net;

using System;
using System.Collections.Generic;
using System.Linq;

using System.Messaging; // for using MessageQueue

using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Transactions;

using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.TMCM.Utilities.WebUtilities;

using Newtonsoft.Json; // for using JsonConvert
using Newtonsoft.Json.Linq; // for using JObject
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.sCloudProcessor.RetroScanTask
{
    /// <summary>
    /// Holds one queue handle and a few tuning constants per instance; the last-pass timestamp is
    /// static, so all instances share it.
    /// </summary>
    class RCAScheduleTask
    {
        private readonly ILog m_log = LogManager.GetLogger(typeof(RCAScheduleTask));

        /// <summary>
        /// Set when the type is first used, so the first forced pass comes a full interval later;
        /// before that, a pass starts only when a queue message is waiting.
        /// </summary>
        private static DateTime m_LastRCATaskSubmitTime = DateTime.Now;

        /// <summary>
        /// Result of GetApiResultType, chosen only by which parts of the submit response are
        /// non-null; TriggerRCATask switches on it to decide what each task records.
        /// </summary>
        enum ApiResultType
        {
            FullySucess,
            FullyFail,
            PartailFail,
            ErrorNoAPIResult,
        }

        enum RCAQueryTasksType
        {
            NotComplete,
            HasFinshScan,
        }

        enum RCAUpdateTaskStatusType
        {
            TaskIDs,
            AllStatus,
        }

        /// <summary>
        /// Opened or created in the constructor and then read only by IsNewRCATaskExist.
        /// </summary>
        private readonly MessageQueue m_RCAMQ = null;

        /// <summary>
        /// Local private queue; the public RCAMQPath property returns this same path.
        /// </summary>
        private const string m_strRCAMQPath = @".\Private$\TMCM_RCA";
        /// <summary>
        /// How long each Receive blocks. An IOTimeout after this wait is how the code detects an
        /// empty queue.
        /// </summary>
        private const int m_iRCARecvTimeoutInSec = 5;

        /// <summary>
        /// The constructor always replaces this initial 60 with the configured value, or with 600
        /// when the setting is missing.
        /// </summary>
        private readonly int m_iRCA_ForceSubmitTask_IntervalInSec = 60; // Once we have a new RCA task that has different timestamp as the old one, the force submit behavior would be triggered.
        /// <summary>
        /// Upper bound on match objects collected before retrieval stops. The list is shared by
        /// every task in one pass, so once it reaches this size, later tasks in that pass send no
        /// requests.
        /// </summary>
        private const int m_iRCA_QueryResultBatchSize = 10000;
        /// <summary>
        /// Largest value the counter of consecutive empty or failed result responses may reach
        /// before retrieval for a task stops.
        /// </summary>
        private const int m_iRCA_WaitForResultRetryTimes = 5;

        /// <summary>
        /// Rows sent to the server per SqlBulkCopy batch. All batches run inside one transaction,
        /// so they commit or roll back together.
        /// </summary>
        private const int m_iRCA_BulkInsertBatchSize = 5000;

        public static string RCAMQPath
        {
            get { return m_strRCAMQPath; }
        }

        /// <summary>
        /// Opens or creates the queue, sets a string formatter, and reads the forced-pass interval
        /// from the system configuration file. Errors from queue or configuration access are not
        /// caught here, so they leave the constructor.
        /// </summary>
        public RCAScheduleTask()
        {
            // 1. If MQ is already created, use it directly. 
            //    MSMQ does not allow creating multiple queues with the same name in the same MSMQ instance
            if (MessageQueue.Exists(m_strRCAMQPath))
            {
                m_RCAMQ = new MessageQueue(m_strRCAMQPath);
            }
            else
            {
                m_RCAMQ = MessageQueue.Create(m_strRCAMQPath);
                // Explicitly exposed the MQ under current account,
                // Otherwise the MSMQ or something will be catched, but we still cannot access the queue by synchronous or asynchronous way.
                m_RCAMQ.SetPermissions("Everyone", MessageQueueAccessRights.DeleteMessage | MessageQueueAccessRights.PeekMessage | MessageQueueAccessRights.WriteMessage | MessageQueueAccessRights.DeleteQueue, AccessControlEntryType.Allow);
            }
            // Declares the body type as string so that Receive(...).Body in IsNewRCATaskExist
            // deserializes to the JSON text that gets parsed.
            m_RCAMQ.Formatter = new XmlMessageFormatter(new Type[] { typeof(string) });

            // read iRCA_ForceSubmitTask_IntervalInSec from system.configuration.xml.
            SystemConfigurationXmlWrapper oSystemConfigurationXmlWrapper = new SystemConfigurationXmlWrapper();
            oSystemConfigurationXmlWrapper.LoadFromFile();
            // A missing or empty setting gives 600 seconds, and "300" gives 300. A non-numeric
            // value makes Convert.ToInt32 throw from the constructor. The setting is looked up
            // twice, once to test it and once to convert it.
            m_iRCA_ForceSubmitTask_IntervalInSec = string.IsNullOrEmpty(oSystemConfigurationXmlWrapper.GetValueByParameterName("m_iES_TaskForceExecuteTimeIntervalInSec")) ? 600 : Convert.ToInt32(oSystemConfigurationXmlWrapper.GetValueByParameterName("m_iES_TaskForceExecuteTimeIntervalInSec"));
        }

        /// <summary>
        /// Returns true when the first receive gets a non-empty body, then keeps receiving until a
        /// timeout, so each call removes every queued message. Messages are only parsed for
        /// logging; the tasks themselves are read from the database later. Any queue error other
        /// than a timeout ends the method with false.
        /// </summary>
        private bool IsNewRCATaskExist()
        {
            bool bResult = false;

            try
            {
                string strRCATaskInfo = string.Empty;
                try
                {
                    // Blocks up to m_iRCARecvTimeoutInSec seconds. On an empty queue this throws
                    // MessageQueueException with IOTimeout, which the catch below turns into "no
                    // message".
                    strRCATaskInfo = m_RCAMQ.Receive(new TimeSpan(0, 0, m_iRCARecvTimeoutInSec)).Body.ToString();
                }
                catch (MessageQueueException exc)
                {
                    if (exc.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                    {
                        strRCATaskInfo = string.Empty;
                    }
                    else
                    {
                        // Other queue errors go to the outer catch, which returns false even if
                        // messages were already received.
                        throw;
                    }
                }

                if (!string.IsNullOrEmpty(strRCATaskInfo))
                {
                    bResult = true;
                }

                // Each loop pass logs one message and receives the next, so every call ends with
                // at least one full timeout wait.
                while (!string.IsNullOrEmpty(strRCATaskInfo))
                {
                    RCATaskInfo taskInfo = null;
                    try
                    {
                        // A body that does not parse only produces a warning; the message has
                        // already been removed from the queue either way.
                        taskInfo = JsonConvert.DeserializeObject<RCATaskInfo>(strRCATaskInfo);
                        m_log.DebugFormat("IsNewRCATaskExist: New RCA task added. Criteria={0}, CriteriaType={1}, ServerID={2}, AgentID={3}, CreationTime={4}", taskInfo.Criteria, taskInfo.CriteriaType, taskInfo.ServerID, taskInfo.AgentID, taskInfo.CreationTime.ToString());
                    }
                    catch (Exception exc)
                    {
                        m_log.WarnFormat("IsNewRCATaskExist: Cannot parse the RCA task info. Message = {0}, Exception={1}", strRCATaskInfo, exc.ToString());
                    }

                    try
                    {
                        strRCATaskInfo = m_RCAMQ.Receive(new TimeSpan(0, 0, m_iRCARecvTimeoutInSec)).Body.ToString();
                    }
                    catch (MessageQueueException exc)
                    {
                        if (exc.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                        {
                            strRCATaskInfo = string.Empty;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("IsNewTaskExist: Exception={0}", exc.ToString());

                // A failure on any receive gives false, even when an earlier receive in this call
                // got a message.
                bResult = false;
            }

            return bResult;

        }

        /// <summary>
        /// Runs sp_RCA_GetNeedSubmitTasks and maps each row to a task that has no TaskID yet.
        /// Exceptions are not caught here; SubmitAllPendingTasks catches them.
        /// </summary>
        private List<RCATaskInfo> QueryNeedSubmitRCATasks()
        {
            var listRCATaskInfo = new List<RCATaskInfo>();
            // The pooled connection is returned when the using block ends, after the adapter has
            // read every row.
            using (IAutoConn dbconn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
            {
                using (var command = new SqlCommand("sp_RCA_GetNeedSubmitTasks", dbconn.SqlConn))
                {
                    command.CommandType = CommandType.StoredProcedure;

                    using (var table = new DataTable())
                    {
                        using (var adapter = new SqlDataAdapter(command))
                        {
                            adapter.Fill(table);

                            if (table.Rows.Count > 0)
                            {
                                foreach (DataRow row in table.Rows)
                                {
                                    // A row with any of ID, AgentID, ServerID, Criteria or
                                    // CriteriaType missing is skipped without a log entry.
                                    // CreateUserID is the only optional column.
                                    if (row["ID"] != null && row["ID"] != DBNull.Value &&
                                        row["AgentID"] != null && row["AgentID"] != DBNull.Value &&
                                        row["ServerID"] != null && row["ServerID"] != DBNull.Value &&
                                        row["Criteria"] != null && row["Criteria"] != DBNull.Value &&
                                        row["CriteriaType"] != null && row["CriteriaType"] != DBNull.Value)
                                    {
                                        var item = new RCATaskInfo();
                                        item.SeqID = Convert.ToInt64(row["ID"]);
                                        item.AgentID = row["AgentID"].ToString();
                                        item.ServerID = row["ServerID"].ToString();
                                        item.Criteria = row["Criteria"].ToString();
                                        item.CriteriaType = Convert.ToInt32(row["CriteriaType"]);
                                        // A null CreateUserID stays null and may reach the API
                                        // call as the creating user.
                                        item.CreateUserID = ((row["CreateUserID"] == null || row["CreateUserID"] == DBNull.Value) ? null : row["CreateUserID"].ToString());
                                        listRCATaskInfo.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return listRCATaskInfo;
        }

        // this function should consider the task was
        // 1. created at different time, i.e. not all the tasks for a same (Criteria, CriteriaType) set have the same timestamp
        // 2. created for a same agent for multiple times, because the task has ability to do "retro-active".
        private bool TriggerRCATask(string strCriteria, int iCriteriaType, ref List<RCATaskInfo> listTaskInfo)
        {
            m_log.DebugFormat("TriggerRCATask: TriggerRCATask(Criteria={0}, CriteriaType={1}) >>>", strCriteria, iCriteriaType);

            bool bResult = true;

            try
            {
                ES_APIResponse apiResponse = null;
                RCASubmitTaskResponse triggerRCATaskResponse = null;

                RCASubmitTaskRequest triggerRCATaskRequest = new RCASubmitTaskRequest();
                RCASubmitTaskRequest.TimeRange timeRange = new RCASubmitTaskRequest.TimeRange();
                RCASubmitTaskRequest.RetroCriteria retroCriteria = new RCASubmitTaskRequest.RetroCriteria();
                RCASubmitTaskRequest.Item item = new RCASubmitTaskRequest.Item();
                EndpointSensorAPIs endpointsensorApi = new EndpointSensorAPIs();

                // Sends a time range of "ANY" and joins criteria with "OR"; with a single item,
                // the operator joins nothing.
                timeRange.rangeType = "ANY";

                retroCriteria.Operator = "OR";

                // A single item: the criteria type id, condition "IS" and the one criteria value
                // of this group.
                item.typeId = iCriteriaType;
                item.condition = "IS";
                item.value = new List<string>() { strCriteria };

                var strTaskDefaultName = "TMCM Auto Generated RCA Task";
                string strLocalizedLanguage = "en_US";
                SystemConfigurationXmlWrapper systemXML = new SystemConfigurationXmlWrapper();
                systemXML.LoadFromFile();
                // Uses the configured language when it is set, otherwise en_US; it selects the
                // localized task name below.
                strLocalizedLanguage = string.IsNullOrEmpty(systemXML.GetValueByParameterName("m_strTMS_Language")) ? strLocalizedLanguage : systemXML.GetValueByParameterName("m_strTMS_Language");
                StringTableXmlWrapper stringTableXml = new StringTableXmlWrapper();
                stringTableXml.LoadFromFile("StringTable.xml");
                if (stringTableXml != null)
                {
                    // Uses the localized string when the lookup returns text, otherwise keeps the
                    // English default name. ClearResource then releases the loaded string table.
                    strTaskDefaultName = string.IsNullOrEmpty(stringTableXml.GetDisplayNameByID("ID_IMPACT_ASSESS_RCA_TASK_NAME", "SLF_PRODUCT_TVCS", "UiString", strLocalizedLanguage)) ? strTaskDefaultName : stringTableXml.GetDisplayNameByID("ID_IMPACT_ASSESS_RCA_TASK_NAME", "SLF_PRODUCT_TVCS", "UiString", strLocalizedLanguage);
                    stringTableXml.ClearResource();
                }

                // The same schedule id, schedule GUID and scanType 0 are sent for every task this
                // class submits.
                triggerRCATaskRequest.scanScheduleId = 1;
                triggerRCATaskRequest.scanScheduleGuid = "00000000-0000-0000-0000-000000000001";
                triggerRCATaskRequest.name = strTaskDefaultName;
                triggerRCATaskRequest.scanType = 0;
                triggerRCATaskRequest.timeRange = timeRange;

                // Maps each ServerID to its distinct agent GUIDs, so an agent requested several
                // times is sent once. For example, tasks (S1,A1), (S1,A1), (S2,A2) give
                // {S1:[guid(A1)], S2:[guid(A2)]}.
                Dictionary<string, List<string>> dictServerAgentMapping = new Dictionary<string, List<string>>();
                for (int i = 0; i < listTaskInfo.Count; i++)
                {
                    RCATaskInfo taskInfo = listTaskInfo[i];
                    if (!dictServerAgentMapping.ContainsKey(taskInfo.ServerID))
                    {
                        dictServerAgentMapping.Add(taskInfo.ServerID, new List<string>());
                    }
                    // Agent IDs are stored in TUID form and converted to GUID form for the
                    // request. ServerID values are sent unchanged as map keys.
                    if (!dictServerAgentMapping[taskInfo.ServerID].Contains(AlmeZo.CALLEDOR.Utilities.WebUtilities.GuidTuidUtil.TUIDConvertToGUID(taskInfo.AgentID)))
                    {
                        dictServerAgentMapping[taskInfo.ServerID].Add(AlmeZo.CALLEDOR.Utilities.WebUtilities.GuidTuidUtil.TUIDConvertToGUID(taskInfo.AgentID));
                    }
                }
                // The server list is the map's keys, in the order each server was first seen.
                triggerRCATaskRequest.serverGuid = dictServerAgentMapping.Keys.ToList();
                triggerRCATaskRequest.agentGuid = dictServerAgentMapping;
                triggerRCATaskRequest.tag = new List<string>();

                triggerRCATaskRequest.retroCriteria = retroCriteria;
                triggerRCATaskRequest.retroCriteria.item = new List<RCASubmitTaskRequest.Item>() { item };

                // Submits on behalf of the creator of the task with the latest CreationTime; the
                // guard gives null for an empty list.
                var strCreatedUserID = listTaskInfo.Count > 0 ? listTaskInfo.OrderByDescending(x => x.CreationTime).First().CreateUserID : null;

                apiResponse = endpointsensorApi.TriggerRCATask(triggerRCATaskRequest, strCreatedUserID);

                // The response shape decides the branch; see GetApiResultType for the null checks
                // that choose each case.
                ApiResultType apiResultType = GetApiResultType(apiResponse);
                switch (apiResultType)
                {
                    case ApiResultType.FullyFail:
                        // Every task in the group gets FullyFail and no TaskID.
                        // UpdateRCATaskStatus still writes these tasks because it accepts
                        // FullyFail rows that have an empty TaskID.
                        for (int i = 0; i < listTaskInfo.Count; i++)
                        {
                            listTaskInfo[i].Status = (int)RCATaskStatusType.FullyFail;
                        }
                        // ErrorServers is non-null in this case. When CodeType is 1 and every
                        // error server reports statusCode -1102, the first warning text is logged;
                        // otherwise the generic one is.
                        if (apiResponse.Data.CodeType == 1 && apiResponse.Data.ErrorServers.Where(x => x.statusCode != -1102).ToList().Count == 0)
                        {
                            m_log.WarnFormat("TriggerRCATask: ApiResultType = {0}, errorDescription = {1}", "FullyFail from response", "License Expired.");
                        }
                        else
                        {
                            m_log.WarnFormat("TriggerRCATask: ApiResultType = {0}, errorDescription = {1}", "FullyFail from response", "ErrorServers info from ies response.");
                        }
                        break;

                    case ApiResultType.PartailFail:
                        // Data.Data must be a JObject; any other type throws InvalidCastException,
                        // which the outer catch turns into false.
                        triggerRCATaskResponse = ((JObject)apiResponse.Data.Data).ToObject<RCASubmitTaskResponse>();

                        for (int i = 0; i < listTaskInfo.Count; i++)
                        {
                            RCATaskInfo taskInfo = listTaskInfo[i];
                            taskInfo.TaskID = triggerRCATaskResponse.taskId;
                            // A partial failure still marks every task in the group FullyFail, but
                            // it keeps the returned task id and summary GUID so the rows can be
                            // traced.
                            taskInfo.Status = (int)RCATaskStatusType.FullyFail;
                            // The first content entry's scanSummaryGuid is given to every task in
                            // the group; an empty content list throws and ends in false.
                            taskInfo.ScanSummaryID = triggerRCATaskResponse.content[0].content.scanSummaryGuid;
                        }

                        if (apiResponse.Data.CodeType == 1 && apiResponse.Data.ErrorServers.Where(x => x.statusCode != -1102).ToList().Count == 0)
                        {
                            m_log.WarnFormat("TriggerRCATask: ApiResultType = {0}, errorDescription = {1}", "PartailFail from response", "License Expired.");
                        }
                        else
                        {
                            m_log.WarnFormat("TriggerRCATask: ApiResultType = {0}, errorDescription = {1}", "PartailFail from response", "ErrorServers info from ies response.");
                        }
                        break;

                    // for success and all treated as success.
                    case ApiResultType.FullySucess:
                        triggerRCATaskResponse = ((JObject)apiResponse.Data.Data).ToObject<RCASubmitTaskResponse>();

                        // record task id and summary id
                        for (int i = 0; i < listTaskInfo.Count; i++)
                        {
                            RCATaskInfo taskInfo = listTaskInfo[i];
                            taskInfo.TaskID = triggerRCATaskResponse.taskId;
                            // Only the IDs are set on success. Status keeps its current value, and
                            // the non-empty TaskID is what makes UpdateRCATaskStatus write the
                            // row.
                            taskInfo.ScanSummaryID = triggerRCATaskResponse.content[0].content.scanSummaryGuid;
                        }
                        m_log.Debug("TriggerRCATask: Send Request Success.");
                        break;

                    default:
                        // Reached for ErrorNoAPIResult. The tasks are left unchanged, so unless a
                        // task is already FullyFail it has no TaskID and is left out of the status
                        // update.
                        m_log.ErrorFormat("TriggerRCATask: ApiResultType = {0}, errorDescription = {1}", "PartailFail from response", "Cannot find response.Data.Data in response JSON.");
                        bResult = false;
                        break;
                }

            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("TriggerRCATask: Exception={0}", exc.ToString());
                bResult = false;
            }

            m_log.DebugFormat("TriggerRCATask: TriggerRCATask(Criteria={0}, CriteriaType={1}) <<<", strCriteria, iCriteriaType);

            return bResult;
        }

        /// <summary>
        /// Serializes the tasks as RCATaskInfo elements under an RCATaskInfos root and passes the
        /// XML to dbo.sp_RCA_UpdateTaskStatus with the chosen option. A null list skips the
        /// database and returns true; an empty list still calls the procedure with an empty root.
        /// Errors are logged and return false.
        /// </summary>
        private bool UpdateRCATaskStatus(List<RCATaskInfo> listTaskInfo, RCAUpdateTaskStatusType UpdateOption = RCAUpdateTaskStatusType.TaskIDs)
        {
            m_log.DebugFormat("UpdateRCATaskStatus: UpdateRCATaskStatus() >>>");
            bool bResult = true;
            XmlDocument xmlTaskInfos = new XmlDocument();
            xmlTaskInfos.LoadXml("<RCATaskInfos></RCATaskInfos>");
            XmlElement root = xmlTaskInfos.DocumentElement;
            try
            {
                if (listTaskInfo != null)
                {
                    foreach (RCATaskInfo item in listTaskInfo)
                    {
                        XmlElement eleTaskInfo = xmlTaskInfos.CreateElement("RCATaskInfo");
                        // Reduces to "TaskID is set, or Status is FullyFail". A task with no
                        // TaskID and status 0 is left out, while one with no TaskID and FullyFail
                        // is written.
                        if (!string.IsNullOrEmpty(item.TaskID) || string.IsNullOrEmpty(item.TaskID) && item.Status == (int)RCATaskStatusType.FullyFail)
                        {
                            eleTaskInfo.SetAttribute("SeqID", item.SeqID.ToString());
                            eleTaskInfo.SetAttribute("TaskID", item.TaskID);
                            eleTaskInfo.SetAttribute("ScanSummaryID", item.ScanSummaryID);
                            // The boolean goes to the database as "1" or "0".
                            eleTaskInfo.SetAttribute("IsAffected", item.IsAffected ? "1" : "0");
                            eleTaskInfo.SetAttribute("Status", item.Status.ToString());
                            eleTaskInfo.SetAttribute("CriteriaType", item.CriteriaType.ToString());
                            root.AppendChild(eleTaskInfo);
                        }
                    }

                    var strTaskInfos = xmlTaskInfos.OuterXml;
                    m_log.DebugFormat("UpdateRCATaskStatus: Task info xml = {0}", strTaskInfos);

                    using (IAutoConn dbconn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
                    {
                        using (var command = new SqlCommand("dbo.sp_RCA_UpdateTaskStatus", dbconn.SqlConn))
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            // The XML is sent as its string form in an Xml-typed parameter.
                            command.Parameters.Add("@TaskInfos", SqlDbType.Xml).Value = strTaskInfos;
                            command.Parameters.Add("@UpdateOption", SqlDbType.Bit).Value = UpdateOption;
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("UpdateRCATaskStatus: Exception={0}", exc.ToString());
                bResult = false;
            }

            m_log.DebugFormat("UpdateRCATaskStatus: UpdateRCATaskStatus() <<<");
            return bResult;
        }

        /// <summary>
        /// Groups pending tasks by criteria and submits one request per group, then writes the
        /// whole list back in one status update. A failed group is logged and skipped, and the
        /// remaining groups are still submitted.
        /// </summary>
        private bool SubmitAllPendingTasks()
        {
            m_log.DebugFormat("SubmitAllPendingRCATasks: SubmitAllPendingRCATasks() >>>");
            bool bResult = true;

            try
            {
                var listRCATaskInfo = QueryNeedSubmitRCATasks();

                // Group key "CriteriaType_Criteria", so tasks for different agents that share
                // criteria go into one request.
                var dictCombopKey2RCATaskInfo = new Dictionary<string, List<RCATaskInfo>>();
                // Holds the first list index for each "AgentID_CriteriaType_Criteria"; it is used
                // to put updated task objects back into listRCATaskInfo.
                var dictUniqueKey2RCATaskInfoIndex = new Dictionary<string, int>();

                for (int i = 0; i < listRCATaskInfo.Count; i++)
                {
                    var item = listRCATaskInfo[i];

                    // For example, type 3 and criteria "a_b" give the group key "3_a_b" and, for
                    // agent X, the index key "X_3_a_b".
                    string key = string.Format("{0}_{1}", item.CriteriaType, item.Criteria);
                    string keyForIndex = string.Format("{0}_{1}_{2}", item.AgentID, item.CriteriaType, item.Criteria);
                    if (!dictCombopKey2RCATaskInfo.ContainsKey(key))
                    {
                        dictCombopKey2RCATaskInfo.Add(key, new List<RCATaskInfo>());
                    }
                    dictCombopKey2RCATaskInfo[key].Add(item);

                    if (!dictUniqueKey2RCATaskInfoIndex.ContainsKey(keyForIndex))
                    {
                        dictUniqueKey2RCATaskInfoIndex.Add(keyForIndex, i);
                    }
                }

                foreach (var item in dictCombopKey2RCATaskInfo)
                {
                    // CriteriaType is an int, so it contains no underscore; splitting at the first
                    // underscore recovers it even when the criteria itself contains underscores,
                    // as in "3_a_b" giving 3 and "a_b".
                    int indexOfUnderLine = item.Key.IndexOf("_");
                    List<RCATaskInfo> taskInfoes = item.Value;
                    int criteriaType = Convert.ToInt32(item.Key.Substring(0, indexOfUnderLine));
                    string criteria = item.Key.Substring(indexOfUnderLine + 1);
                    // The group's task objects are updated in place. The loop below stores them
                    // back at the index recorded for their agent and criteria.
                    if (TriggerRCATask(criteria, criteriaType, ref taskInfoes))
                    {
                        foreach (var taskInfo in taskInfoes)
                        {
                            // Built in the same "AgentID_CriteriaType_Criteria" form as
                            // keyForIndex, so the lookup finds the index recorded in the first
                            // loop.
                            string strEndPointKey = string.Format("{0}_{1}", taskInfo.AgentID, item.Key);
                            if (dictUniqueKey2RCATaskInfoIndex.ContainsKey(strEndPointKey))
                            {
                                // update information.
                                int index = dictUniqueKey2RCATaskInfoIndex[strEndPointKey];
                                listRCATaskInfo[index] = taskInfo;
                            }
                        }
                    }
                    else
                    {
                        m_log.ErrorFormat("SubmitAllPendingRCATasks: Fail to submit RCA task(Criteria={0}, CriteriaType={1}) to iES server", criteria, criteriaType);
                    }
                }

                // Uses the default TaskIDs option. It runs even when some groups failed, so the
                // rows that did get IDs or FullyFail are still saved.
                if (!UpdateRCATaskStatus(listRCATaskInfo))
                {
                    m_log.ErrorFormat("SubmitAllPendingRCATasks: Fail to update RCAtask status into database.");
                }

            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("SubmitAllPendingRCATasks: Exception={0}", exc.ToString());
                bResult = false;
            }

            m_log.DebugFormat("SubmitAllPendingRCATasks: SubmitAllPendingRCATasks() <<<");

            return bResult;
        }

        /// <summary>
        /// Reads tasks that were submitted but are not complete, using the NotComplete option.
        /// Unlike the pending query, a TaskID is required here. Status is not read, so it keeps the
        /// RCATaskInfo default.
        /// </summary>
        private List<RCATaskInfo> QueryOngoingRCATasks()
        {
            m_log.DebugFormat("QueryOngoingRCATasks: QueryOngoingRCATasks() >>>");
            var listRCATaskInfo = new List<RCATaskInfo>();
            using (IAutoConn dbconn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
            {

                using (var command = new SqlCommand("dbo.sp_RCA_GetNeedUpdateTasks", dbconn.SqlConn))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Add("@QueryOption", SqlDbType.Int).Value = RCAQueryTasksType.NotComplete;

                    using (var table = new DataTable())
                    {
                        using (var adapter = new SqlDataAdapter(command))
                        {
                            adapter.Fill(table);

                            if (table != null && table.Rows.Count > 0)
                            {
                                foreach (DataRow row in table.Rows)
                                {
                                    if (row["ID"] != null && row["ID"] != DBNull.Value &&
                                        row["TaskID"] != null && row["TaskID"] != DBNull.Value &&
                                        row["AgentID"] != null && row["AgentID"] != DBNull.Value &&
                                        row["ServerID"] != null && row["ServerID"] != DBNull.Value &&
                                        row["Criteria"] != null && row["Criteria"] != DBNull.Value &&
                                        row["CriteriaType"] != null && row["CriteriaType"] != DBNull.Value)
                                    {
                                        var item = new RCATaskInfo();
                                        item.SeqID = Convert.ToInt64(row["ID"]);
                                        item.TaskID = row["TaskID"].ToString();
                                        item.AgentID = row["AgentID"].ToString();
                                        item.ServerID = row["ServerID"].ToString();
                                        item.Criteria = row["Criteria"].ToString();
                                        item.CriteriaType = Convert.ToInt32(row["CriteriaType"]);
                                        // ScanSummaryID has no null check; a DBNull value becomes
                                        // an empty string through ToString.
                                        item.ScanSummaryID = row["ScanSummaryID"].ToString();
                                        listRCATaskInfo.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            m_log.DebugFormat("QueryOngoingRCATasks: QueryOngoingRCATasks() <<<");
            return listRCATaskInfo;
        }

        /// <summary>
        /// Pages through completed manual scans for the given summary GUIDs, 50 at a time, and
        /// appends one RCATaskInfo per scanned agent to listTaskInfo. listServerID only guards the
        /// call: an empty list sends nothing, and its values are not put in the request. On an
        /// exception, items from earlier pages stay in the list and the method returns false.
        /// </summary>
        private bool QueryRCATaskScanStatus(List<string> listServerID, List<string> listScanSummaryID, ref List<RCATaskInfo> listTaskInfo)
        {
            m_log.DebugFormat("QueryRCATaskScanStatus: QueryRCATaskScanStatus() >>>");
            bool bResult = true;

            try
            {
                RCATaskScanStatusResponse response = null;
                RCATaskScanStatusRequest request = new RCATaskScanStatusRequest();
                RCATaskScanStatusRequest.Pagination oPagination = new RCATaskScanStatusRequest.Pagination();
                EndpointSensorAPIs endpointsensorApi = new EndpointSensorAPIs();
                // -1 means the total is not known yet; it is taken from the first response that
                // reports a total above zero.
                int iTotalCount = -1;

                oPagination.limit = 50;
                oPagination.offset = 0;

                if (listServerID.Count > 0)
                {
                    do
                    {
                        request.pagination = oPagination;

                        request.scanStatus = 1; // completed "0: in progress, 1: completed"
                        request.scanType = new List<int>() { (int)RCATaskScanStatusRequest.ScanType.Manual }; // only query manual scan, in the future maybe add other 
                        // Every page sends the same full summary list; only the offset changes
                        // between requests.
                        request.scanSummaryGuid = listScanSummaryID;
                        response = endpointsensorApi.TriggerQueryRCATaskScanStatus(request);

                        // Assumes at least one content entry; a missing one throws, and the catch
                        // below returns false.
                        foreach (var content in response.content[0].content.scanEntity)
                        {
                            RCATaskInfo item = new RCATaskInfo();
                            // Converts the agent GUID back to TUID form so it matches the AgentID
                            // form stored in the database rows.
                            item.AgentID = AlmeZo.CALLEDOR.Utilities.WebUtilities.GuidTuidUtil.GUIDConvertToTUID(content.agentGuid);
                            item.ScanSummaryID = content.scanSummaryGuid;
                            item.Status = content.status;
                            // A riskCount above zero marks the agent as affected, and only
                            // affected tasks have results retrieved later.
                            if (content.riskCount > 0)
                            {
                                item.IsAffected = true;
                            }
                            else
                            {
                                item.IsAffected = false;
                            }
                            listTaskInfo.Add(item);
                        }

                        // Example: a total of 120 gives offsets 0, 50 and 100, and then 150 ends
                        // the loop after three requests. A total of 0 ends it after the first
                        // request because 50 < 0 is false.
                        if (iTotalCount <= 0)
                        {
                            iTotalCount = response.content[0].content.pagination.total;
                        }
                        oPagination.offset += oPagination.limit;
                    } while (oPagination.offset < iTotalCount);
                }
                else
                {
                    m_log.ErrorFormat("QueryRCATaskScanStatus: no data in input 'listServerID', we will not send the request. ");
                }

            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("QueryRCATaskScanStatus: Exception={0}", exc.ToString());
                bResult = false;
            }
            m_log.DebugFormat("QueryRCATaskScanStatus: QueryRCATaskScanStatus() <<<");
            return bResult;
        }

        /// <summary>
        /// Loads ongoing tasks, asks the API for completed scan results across all their summary
        /// GUIDs, and copies Status and IsAffected onto the matching tasks. It then writes every
        /// ongoing task with the AllStatus option.
        /// </summary>
        private bool QueryTaskResultForProcessingRCATasks()
        {
            m_log.DebugFormat("QueryTaskResultForProcessingRCATasks: QueryTaskResultForProcessingRCATasks() >>>");
            bool bResult = true;

            try
            {
                var listRCATaskInfo = QueryOngoingRCATasks();

                List<string> listServerID = new List<string>();
                List<string> listScanSummaryID = new List<string>();
                // Key "AgentID_ScanSummaryID" maps to the first index of that pair; results for
                // later duplicates are applied only to that first entry.
                Dictionary<string, int> dicConbineKey2Queryindex = new Dictionary<string, int>();

                if (listRCATaskInfo.Count > 0)
                {
                    for (int index = 0; index < listRCATaskInfo.Count; index++)
                    {
                        RCATaskInfo taskInfo = listRCATaskInfo[index];
                        var strConbineKey = string.Format("{0}_{1}", taskInfo.AgentID, taskInfo.ScanSummaryID);
                        m_log.DebugFormat("QueryTaskResultForProcessingRCATasks: strIndexKey={0} index = {1}", strConbineKey, index);

                        // Servers and summary GUIDs are de-duplicated with List.Contains, a linear
                        // search for each task.
                        if (!listServerID.Contains(taskInfo.ServerID))
                        {
                            listServerID.Add(taskInfo.ServerID);
                        }

                        if (!listScanSummaryID.Contains(taskInfo.ScanSummaryID))
                        {
                            listScanSummaryID.Add(taskInfo.ScanSummaryID);
                        }

                        if (!dicConbineKey2Queryindex.ContainsKey(strConbineKey))
                        {
                            dicConbineKey2Queryindex.Add(strConbineKey, index);
                        }
                    }
                    List<RCATaskInfo> listQueryTaskInfo = new List<RCATaskInfo>();

                    if (QueryRCATaskScanStatus(listServerID, listScanSummaryID, ref listQueryTaskInfo))
                    {
                        // sort the data from query.
                        foreach (var queryTaskInfo in listQueryTaskInfo)
                        {
                            m_log.DebugFormat("QueryTaskResultForProcessingRCATasks: task result (AgentID={0}, ScanSummaryID={1}, Status={2}, IsAffect={3})", queryTaskInfo.AgentID, queryTaskInfo.ScanSummaryID, queryTaskInfo.Status, queryTaskInfo.IsAffected);
                            var strConbineKey = string.Format("{0}_{1}", queryTaskInfo.AgentID, queryTaskInfo.ScanSummaryID);
                            m_log.DebugFormat("QueryTaskResultForProcessingRCATasks: strKey={0}", strConbineKey);

                            // Results for agent/summary pairs not in the ongoing list are logged
                            // and ignored.
                            if (dicConbineKey2Queryindex.ContainsKey(strConbineKey))
                            {
                                m_log.DebugFormat("QueryTaskResultForProcessingRCATasks: Found index key '{0}'", strConbineKey);
                                int nindex = dicConbineKey2Queryindex[strConbineKey];
                                var ntaskInfo = listRCATaskInfo[nindex];

                                ntaskInfo.Status = queryTaskInfo.Status;
                                ntaskInfo.IsAffected = queryTaskInfo.IsAffected;
                                // The object is already updated through its reference; this
                                // assignment stores the same object at the same slot.
                                listRCATaskInfo[nindex] = ntaskInfo;
                            }
                        }
                    }
                    else
                    {
                        m_log.ErrorFormat("QueryTaskResultForProcessingRCATasks: Fail to Query RCAtask ScanStatus from iES server");
                    }

                    foreach (var item in listRCATaskInfo)
                    {
                        m_log.DebugFormat("QueryTaskResultForProcessingRCATasks: task (AgentID={0}, ScanSummaryID={1}, Status={2}, IsAffect={3}, TaskID={4}, ServerID={5})", item.AgentID, item.ScanSummaryID, item.Status, item.IsAffected, item.TaskID, item.ServerID);
                    }

                    // Runs even when the status query failed, so every ongoing task is written
                    // with whatever Status and IsAffected it holds.
                    if (!UpdateRCATaskStatus(listRCATaskInfo, RCAUpdateTaskStatusType.AllStatus))
                    {
                        m_log.ErrorFormat("QueryTaskResultForProcessingRCATasks: Fail to update RCAtask Scanstatus into database.");
                    }
                }
                else
                {
                    m_log.DebugFormat("QueryTaskResultForProcessingRCATasks: There is no Ongoing RCA Task that need to query");
                }

            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("QueryTaskResultForProcessingRCATasks: Exception={0}", exc.ToString());
                bResult = false;
            }

            m_log.DebugFormat("QueryTaskResultForProcessingRCATasks: QueryTaskResultForProcessingRCATasks() <<<");

            return bResult;

        }

        /// <summary>
        /// Same procedure as QueryOngoingRCATasks, but with the HasFinshScan option, and it also
        /// requires IsAffected. Status is read without a DBNull check, so a null Status throws, and
        /// the caller's catch ends the result step for this pass.
        /// </summary>
        private List<RCATaskInfo> QueryScanCompleteRCATasks()
        {
            m_log.DebugFormat("QueryScanCompleteRCATasks: QueryScanCompleteRCATasks() >>>");

            var listRCATaskInfo = new List<RCATaskInfo>();
            using (IAutoConn dbconn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
            {
                using (var command = new SqlCommand("dbo.sp_RCA_GetNeedUpdateTasks", dbconn.SqlConn))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Add("@QueryOption", SqlDbType.Int).Value = RCAQueryTasksType.HasFinshScan;

                    using (var table = new DataTable())
                    {
                        using (var adapter = new SqlDataAdapter(command))
                        {
                            adapter.Fill(table);

                            if (table != null && table.Rows.Count > 0)
                            {
                                foreach (DataRow row in table.Rows)
                                {
                                    if (row["ID"] != null && row["ID"] != DBNull.Value &&
                                        row["TaskID"] != null && row["TaskID"] != DBNull.Value &&
                                        row["AgentID"] != null && row["AgentID"] != DBNull.Value &&
                                        row["ServerID"] != null && row["ServerID"] != DBNull.Value &&
                                        row["IsAffected"] != null && row["IsAffected"] != DBNull.Value &&
                                        row["Criteria"] != null && row["Criteria"] != DBNull.Value &&
                                        row["CriteriaType"] != null && row["CriteriaType"] != DBNull.Value)
                                    {
                                        var item = new RCATaskInfo();
                                        item.SeqID = Convert.ToInt64(row["ID"]);
                                        item.TaskID = row["TaskID"].ToString();
                                        item.AgentID = row["AgentID"].ToString();
                                        item.ServerID = row["ServerID"].ToString();
                                        item.IsAffected = Convert.ToBoolean(row["IsAffected"]);
                                        item.Criteria = row["Criteria"].ToString();
                                        item.CriteriaType = Convert.ToInt32(row["CriteriaType"]);
                                        item.ScanSummaryID = row["ScanSummaryID"].ToString();
                                        item.Status = Convert.ToInt32(row["Status"]);
                                        listRCATaskInfo.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            m_log.DebugFormat("QueryScanCompleteRCATasks: QueryScanCompleteRCATasks() <<<");

            return listRCATaskInfo;
        }

        /// <summary>
        /// Fetches matched objects for one finished task and appends them to the shared list.
        /// Nothing is requested for unaffected tasks, which return true. Requests repeat while the
        /// response reports more data, until the shared cap or the retry limit stops them. The same
        /// request object is sent each time.
        /// </summary>
        private bool RetreiveRCATaskResultFromEndpointSensor(ref RCATaskInfo taskInfo, ref List<RCAMatchObject> listMatchObject)
        {
            m_log.DebugFormat("RetreiveRCATaskResultFromEndpointSensor: RetreiveRCATaskResultFromEndpointSensor()>>>");

            bool bResult = true;

            try
            {
                if (taskInfo == null)
                {
                    m_log.ErrorFormat("RetreiveRCATaskResultFromEndpointSensor: the task info object is null.");
                    return false;
                }

                if (listMatchObject == null)
                {
                    // A null list is replaced with a new one, and through ref the caller then
                    // holds it.
                    listMatchObject = new List<RCAMatchObject>();
                }

                EndpointSensorAPIs endpointsensorApi = new EndpointSensorAPIs();
                RCATaskResultRequest request = new RCATaskResultRequest();
                // The request uses the summary GUID as stored and converts both the agent and the
                // server from TUID to GUID form.
                request.scanSummaryGuid = taskInfo.ScanSummaryID;
                request.agentGuid = AlmeZo.CALLEDOR.Utilities.WebUtilities.GuidTuidUtil.TUIDConvertToGUID(taskInfo.AgentID);
                request.serverGuid = new List<string>() { AlmeZo.CALLEDOR.Utilities.WebUtilities.GuidTuidUtil.TUIDConvertToGUID(taskInfo.ServerID) };

                int iRetryTimes = 1;
                // The counter holds consecutive empty or failed responses, and a response with
                // objects resets it to 1. A null response adds one here and one more in the
                // finally block.
                while (taskInfo.IsAffected && listMatchObject.Count < m_iRCA_QueryResultBatchSize && iRetryTimes <= m_iRCA_WaitForResultRetryTimes)
                {
                    RCATaskResultResponse oRCATaskResultResponse = null;
                    try
                    {
                        oRCATaskResultResponse = endpointsensorApi.TriggerQueryRCATaskResult(request);
                        if (oRCATaskResultResponse != null)
                        {
                            // analyze the info.
                            if (oRCATaskResultResponse.content != null && oRCATaskResultResponse.content.Count > 0 &&
                                oRCATaskResultResponse.content[0].content != null && oRCATaskResultResponse.content[0].content.objectProperty != null)
                            {
                                foreach (var objectProperty in oRCATaskResultResponse.content[0].content.objectProperty)
                                {
                                    RCAMatchObject matchObj = new RCAMatchObject();
                                    matchObj.TaskID = taskInfo.TaskID;
                                    matchObj.AgentID = AlmeZo.CALLEDOR.Utilities.WebUtilities.GuidTuidUtil.GUIDConvertToTUID(taskInfo.AgentID);
                                    matchObj.FileFullPath = objectProperty.objectName;
                                    // minTimestamp is seconds since the Unix epoch in UTC; for
                                    // example, 86400 gives 1970-01-02 00:00 UTC.
                                    matchObj.FileCreationUTCTime = DateTime.SpecifyKind(new DateTime(1970, 1, 1), DateTimeKind.Utc).AddSeconds(objectProperty.minTimestamp);
                                    listMatchObject.Add(matchObj);
                                }
                            }
                            else if (oRCATaskResultResponse.hasMore)
                            {
                                // A response with hasMore but no content adds one here and one
                                // more in the finally block, so three such responses in a row take
                                // the counter past 5.
                                ++iRetryTimes;
                            }

                            // Without hasMore the task is done. With hasMore the loop asks again,
                            // still bounded by the cap and the counter.
                            if (!oRCATaskResultResponse.hasMore)
                            {
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            ++iRetryTimes;
                        }
                    }
                    catch (Exception exc)
                    {
                        // A failed request is logged and the loop goes on. If the call itself
                        // threw, the response is null and the finally block counts it as a retry.
                        m_log.ErrorFormat("RetreiveRCATaskResultFromEndpointSensor: Fail to retrieve result from iES. TaskID={0}. Exception={1}", taskInfo.TaskID, exc.ToString());
                    }
                    finally
                    {
                        // judge we need retry once more.
                        if (oRCATaskResultResponse == null || (oRCATaskResultResponse.hasMore && oRCATaskResultResponse.content == null) || (oRCATaskResultResponse.hasMore && oRCATaskResultResponse.content != null && oRCATaskResultResponse.content.Count == 0) || (oRCATaskResultResponse.hasMore && oRCATaskResultResponse.content != null && oRCATaskResultResponse.content.Count > 0 && oRCATaskResultResponse.content[0].content == null) || (oRCATaskResultResponse.hasMore && oRCATaskResultResponse.content != null && oRCATaskResultResponse.content.Count > 0 && oRCATaskResultResponse.content[0].content != null && oRCATaskResultResponse.content[0].content.objectProperty == null) || (oRCATaskResultResponse.hasMore && oRCATaskResultResponse.content != null && oRCATaskResultResponse.content.Count > 0 && oRCATaskResultResponse.content[0].content != null && oRCATaskResultResponse.content[0].content.objectProperty != null && oRCATaskResultResponse.content[0].content.objectProperty.Count == 0))
                        {
                            ++iRetryTimes;
                        }
                        else
                        {
                            iRetryTimes = 1;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("RetreiveRCATaskResultFromEndpointSensor: Exception={0}", exc.ToString());
                bResult = false;
            }

            m_log.DebugFormat("RetreiveRCATaskResultFromEndpointSensor: RetreiveRCATaskResultFromEndpointSensor()<<<");

            return bResult;
        }

        /// <summary>
        /// Copies the match objects into a DataTable whose column names match the journal table,
        /// and bulk-copies them inside one transaction. An empty list opens no connection and
        /// returns true. Errors are logged and give false.
        /// </summary>
        private bool BulkInsertRCATaskResultIntoJournal(List<RCAMatchObject> listMatchObject)
        {
            m_log.DebugFormat("BulkInsertRCATaskResultIntoJournal: BulkInsertRCATaskResultIntoJournal() >>>");

            bool bResult = true;

            try
            {
                using (var table = new DataTable())
                {
                    table.Columns.Add("TaskID", typeof(string));
                    table.Columns.Add("AgentID", typeof(string));
                    table.Columns.Add("FileFullPath", typeof(string));
                    table.Columns.Add("FileCreationUTCTime", typeof(DateTime));

                    foreach (var item in listMatchObject)
                    {
                        var row = table.NewRow();
                        row["TaskID"] = item.TaskID;
                        row["AgentID"] = item.AgentID;
                        row["FileFullPath"] = item.FileFullPath;
                        row["FileCreationUTCTime"] = item.FileCreationUTCTime;
                        table.Rows.Add(row);
                    }

                    if (table.Rows.Count > 0)
                    {
                        using (IAutoConn dbconn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
                        {
                            // The transaction is tied to the bulk copy, so every batch commits
                            // together or none does.
                            using (SqlTransaction transaction = dbconn.SqlConn.BeginTransaction())
                            {
                                // TableLock takes a bulk update lock on the journal table for the
                                // copy. KeepNulls writes nulls as nulls instead of using the
                                // column defaults.
                                using (var bcp = new SqlBulkCopy(dbconn.SqlConn, SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepNulls, transaction))
                                {
                                    try
                                    {
                                        bcp.BatchSize = m_iRCA_BulkInsertBatchSize;
                                        bcp.DestinationTableName = "dbo.tb_RCA_MatchObjectJournal";
                                        foreach (DataColumn item in table.Columns)
                                        {
                                            // Maps each column to a destination column of the same
                                            // name, so the column names must exist in
                                            // dbo.tb_RCA_MatchObjectJournal.
                                            bcp.ColumnMappings.Add(item.ColumnName, item.ColumnName);
                                        }
                                        bcp.WriteToServer(table);
                                        transaction.Commit();
                                    }
                                    catch (SqlException)
                                    {
                                        // Only SqlException triggers an explicit rollback before
                                        // rethrowing. For other exceptions, disposing the
                                        // uncommitted transaction rolls it back.
                                        transaction.Rollback();
                                        throw;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (SqlException exc)
            {
                m_log.ErrorFormat("BulkInsertRCATaskResultIntoJournal: SQL Exception={0}", exc.ToString());
                bResult = false;
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("BulkInsertRCATaskResultIntoJournal: Exception={0}", exc.ToString());
                bResult = false;
            }

            m_log.DebugFormat("BulkInsertRCATaskResultIntoJournal: BulkInsertRCATaskResultIntoJournal() <<<");

            return bResult;

        }

        /// <summary>
        /// Runs dbo.sp_RCA_UpdateTaskResult and then the AllStatus status update inside one
        /// TransactionScope. Complete is called only when the status update reports success;
        /// otherwise disposing the scope aborts the ambient transaction.
        /// </summary>
        private bool UpdateRCATaskStatusAndResult(List<RCATaskInfo> listTaskInfo)
        {
            m_log.DebugFormat("UpdateRCATaskStatusAndResult: UpdateRCATaskStatusAndResult() >>>");

            bool bResult = true;

            try
            {
                using (TransactionScope oTxScope = new TransactionScope())
                {
                    using (IAutoConn dbconn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
                    {
                        using (var command = new SqlCommand("dbo.sp_RCA_UpdateTaskResult", dbconn.SqlConn))
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            // The procedure takes no parameters; it works only on what is already
                            // in the database, including the journal rows inserted just before.
                            command.ExecuteNonQuery();
                        }
                    }

                    // UpdateRCATaskStatus opens its own pooled connection inside the same scope.
                    if (UpdateRCATaskStatus(listTaskInfo, RCAUpdateTaskStatusType.AllStatus))
                    {
                        oTxScope.Complete();
                    }
                }
            }
            catch (SqlException exc)
            {
                m_log.ErrorFormat("UpdateRCATaskStatusAndResult: SQL Exception={0}", exc.ToString());
                bResult = false;
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("UpdateRCATaskStatusAndResult: Exception={0}", exc.ToString());
                bResult = false;
            }

            m_log.DebugFormat("UpdateRCATaskStatusAndResult: UpdateRCATaskStatusAndResult() <<<");

            return bResult;

        }

        /// <summary>
        /// For every finished task, it collects matches into one shared list, bulk-inserts the
        /// list, and only if that succeeds updates task results and statuses. A failed insert skips
        /// the status update, so the tasks stay finished-but-unprocessed for a later pass.
        /// </summary>
        private bool UpdateTaskResultForProcessingRCATasks()
        {
            m_log.DebugFormat("UpdateTaskResultForProcessingRCATasks: UpdateTaskResultForProcessingRCATasks() >>>");

            bool bResult = true;

            try
            {
                List<RCAMatchObject> listMatchObjects = new List<RCAMatchObject>();
                var listRCATaskInfo = QueryScanCompleteRCATasks();
                for (int i = 0; i < listRCATaskInfo.Count; i++)
                {
                    m_log.DebugFormat("UpdateTaskResultForProcessingRCATasks: listTaskInfo[{0}].SeqID:{1}, IsAffected:{2}", i, listRCATaskInfo[i].SeqID, listRCATaskInfo[i].IsAffected);
                    var taskInfo = listRCATaskInfo[i];
                    // A task whose retrieval failed is logged but still goes into the status and
                    // result update along with the others.
                    if (RetreiveRCATaskResultFromEndpointSensor(ref taskInfo, ref listMatchObjects))
                    {
                        listRCATaskInfo[i] = taskInfo;
                    }
                    else
                    {
                        m_log.ErrorFormat("UpdateTaskResultForProcessingRCATasks: Fail to query task result from iES servers. RCATaskID={0}", taskInfo.TaskID);
                    }
                }

                if (BulkInsertRCATaskResultIntoJournal(listMatchObjects))
                {
                    if (!UpdateRCATaskStatusAndResult(listRCATaskInfo))
                    {
                        m_log.ErrorFormat("QueryAndUpdateTaskResultForProcessingRCATasks: Fail to update RCAtask status and result into database.");
                        bResult = false;
                    }
                }
                else
                {
                    bResult = false;
                    m_log.ErrorFormat("QueryAndUpdateTaskResultForProcessingRCATasks: Fail to bulk insert RCAtask result into journal table.");
                }
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("UpdateTaskResultForProcessingRCATasks: Exception={0}", exc.ToString());
                bResult = false;
            }

            m_log.DebugFormat("UpdateTaskResultForProcessingRCATasks: UpdateTaskResultForProcessingRCATasks() <<<");

            return bResult;
        }

        /// <summary>
        /// Calls the parameterless timeout procedure; the database chooses which tasks time out.
        /// </summary>
        private bool CheckAndUpdateTaskTimeout()
        {
            m_log.DebugFormat("CheckAndUpdateTaskTimeout: CheckAndUpdateTaskTimeout() >>>");

            bool bResult = true;

            try
            {
                using (IAutoConn dbconn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
                {
                    using (var command = new SqlCommand("dbo.sp_RCA_SyncTimeoutTasks", dbconn.SqlConn))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("CheckAndUpdateTaskTimeout: Exception={0}", exc.ToString());
                bResult = false;
            }

            m_log.DebugFormat("CheckAndUpdateTaskTimeout: CheckAndUpdateTaskTimeout() <<<");

            return bResult;
        }

        /// <summary>
        /// A null response or Data gives ErrorNoAPIResult. ErrorServers and Data.Data both set give
        /// PartailFail, and only ErrorServers set gives FullyFail. Every other case gives
        /// FullySucess, even when Data.Data is null.
        /// </summary>
        private ApiResultType GetApiResultType(ES_APIResponse apiResponse)
        {
            if (apiResponse != null && apiResponse.Data != null)
            {
                if (apiResponse.Data.ErrorServers != null && apiResponse.Data.Data != null)
                {
                    return ApiResultType.PartailFail;
                }
                else if (apiResponse.Data.ErrorServers != null)
                {
                    return ApiResultType.FullyFail;
                }
                return ApiResultType.FullySucess;
            }

            return ApiResultType.ErrorNoAPIResult;
        }

        /// <summary>
        /// Entry point for one scheduling tick. When a pass runs, it calls the four steps in a
        /// fixed order: timeouts, submission, status polling and result collection. A failed step
        /// is logged and the next one still runs.
        /// </summary>
        public bool Run()
        {
            bool bResult = true;

            try
            {
                // Short-circuits: once the interval has elapsed, the queue is not read, and its
                // messages stay for a later call. Otherwise IsNewRCATaskExist empties the queue
                // and waits one timeout. For example, with 600 s configured and the last pass 200
                // s ago, a pass runs only if a message was waiting.
                if ((DateTime.Now.Subtract(m_LastRCATaskSubmitTime).TotalSeconds >= m_iRCA_ForceSubmitTask_IntervalInSec) || IsNewRCATaskExist())
                {
                    if (!CheckAndUpdateTaskTimeout())
                    {
                        m_log.ErrorFormat("RCAScheduleTask.Run: Fail to check and update timeout tasks.");
                    }

                    if (!SubmitAllPendingTasks())
                    {
                        m_log.ErrorFormat("RCAScheduleTask.Run: Fail to submit tasks to OSCE-iES servers.");
                    }

                    if (!QueryTaskResultForProcessingRCATasks())
                    {
                        m_log.ErrorFormat("RCAScheduleTask.Run: Fail to query task result of processing tasks from OSCE-iES servers.");
                    }

                    if (!UpdateTaskResultForProcessingRCATasks())
                    {
                        m_log.ErrorFormat("RCAScheduleTask.Run: Fail to update task result of processing tasks from OSCE-iES servers.");
                    }

                    // Set after every pass, even one whose steps failed. The field is static, so
                    // this pushes back the next forced pass for all instances.
                    m_LastRCATaskSubmitTime = DateTime.Now;
                }
            }
            catch (Exception exc)
            {
                m_log.ErrorFormat("RCAScheduleTask.Run: Exception={0}", exc.ToString());
                bResult = false;
            }

            return bResult;
        }
    }
}
