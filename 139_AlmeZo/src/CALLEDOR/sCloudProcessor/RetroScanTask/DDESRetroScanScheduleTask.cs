/*
 * Reads queued DDES retro-scan rows from the database, folds them into one JSON scan request, and
 * submits that request as a single DDES scan task. PutTasksIntoInventoryQueue runs
 * sp_Dwell_AddRetroScanTask on its own. AddDDESRetroScanTaskInBatch reads up to m_max_scancriteria
 * queued rows through GetDDESQueuedRetroScanTasks and has GenerateRetroScanRequestJSON build the
 * request body and a comma-separated list of distinct threat MD5s. It passes both to
 * sp_DDES_AddScanTask and calls DeleteProcessedTasksInQueue only when that procedure reports a
 * non-negative code. The configuration wrapper is loaded in the static constructor and reused by
 * the JSON builder. Both public methods log exceptions and swallow them, so callers get no failure
 * signal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

using log4net;

using Newtonsoft.Json.Linq;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;


namespace AlmeZo.CALLEDOR.sCloudProcessor.RetroScanTask
{
    /// <summary>
    /// Holds only static members; its shared state is the configuration wrapper and the two limits
    /// below.
    /// </summary>
    class DDESRetroScanScheduleTask
    {
        /// <summary>
        /// Integer codes stored in the CriteriaType column. Only file_path, file_content, ip_string
        /// and dns_query become request groups; rows with any other code, including url and
        /// unknown, fall into the switch's default branch and are dropped.
        /// </summary>
        private enum InventoryRetroScanType
        {
            unknown = 0,
            file_path = 1,
            file_content = 2,
            ip_string = 3,
            url = 4,           // Not support yet.
            dns_query = 5
        }
        /// <summary>
        /// Command timeout in seconds for the add-task, submit and delete procedures; 600 s is ten
        /// minutes.
        /// </summary>
        private static int m_TimeoutInSec = 600;
        /// <summary>
        /// Shared by the static constructor and GenerateRetroScanRequestJSON, so the file is
        /// normally loaded once and then reused.
        /// </summary>
        private static SystemConfigurationXmlWrapper m_sSysCfg = null;
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(DDESRetroScanScheduleTask));
        private static int m_max_scancriteria = 128;

        static DDESRetroScanScheduleTask()
        {
            // Runs once before the type is first used, so the limit set below stays fixed for the
            // life of the process.
            if (m_sSysCfg == null)
            {
                m_sSysCfg = new SystemConfigurationXmlWrapper();
                m_sSysCfg.LoadFromFile("");
            }

            int maxScanCriteria;
            // TryParse leaves the default in place when the parameter is missing or not an
            // integer, e.g. "abc" keeps 128 while "256" raises the limit to 256.
            if (m_sSysCfg != null && Int32.TryParse(m_sSysCfg.GetValueByParameterName("m_maxDDES_ScanCriteriaTotalCount"), out maxScanCriteria))
            {
                m_max_scancriteria = maxScanCriteria;
            }
        }

        /// <summary>
        /// Runs the procedure with no parameters under the 600-second timeout; failures are only
        /// logged, so the caller cannot tell whether it ran.
        /// </summary>
        public static void PutTasksIntoInventoryQueue(string connectionStr)
        {
            string errorMsg = string.Empty;

            try
            {
                using (SqlConnection conn = new SqlConnection(connectionStr))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("sp_Dwell_AddRetroScanTask", conn)
                    {
                        CommandType = CommandType.StoredProcedure,
                        CommandTimeout = m_TimeoutInSec
                    };
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SqlException e)
            {
                m_logger.ErrorFormat("PutTasksIntoInventoryQueue - SQL Exception: {0} ", e.ToString());
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("PutTasksIntoInventoryQueue - Exception: {0} ", e.ToString());
            }
        }

        /// <summary>
        /// One batch cycle: read the queue, build the request, submit it, then clear the queue. It
        /// returns early, without further database work, when the read yields no rows or the
        /// builder hands back an empty request.
        /// </summary>
        public static void AddDDESRetroScanTaskInBatch(string connectionStr)
        {
            m_logger.DebugFormat("__{0}__: AddDDESRetroScanTaskInBatch : Enter AddDDESRetroScanTaskInBatch >>>", MethodBase.GetCurrentMethod().Name);
            string errorMsg = string.Empty;
            DataTable dtDDES_tasks = new DataTable();
            string retroScanRequestJson = string.Empty;
            string triggerSource = string.Empty;

            try
            {
                // The reader logs its exceptions and rethrows them, and they end up in this
                // method's catch blocks.
                dtDDES_tasks = GetDDESQueuedRetroScanTasks(connectionStr, m_max_scancriteria);
                if (dtDDES_tasks.Rows.Count <= 0)
                {
                    m_logger.InfoFormat("__AddDDESRetroScanTaskInBatch__: No queued DDES tasks. Skip job this time");
                    m_logger.DebugFormat("__{0}__: AddDDESRetroScanTaskInBatch : Leave AddDDESRetroScanTaskInBatch <<<", MethodBase.GetCurrentMethod().Name);
                    return;
                }

                /***
                 *  Generate request
                 ***/
                GenerateRetroScanRequestJSON(connectionStr, dtDDES_tasks, ref retroScanRequestJson, ref triggerSource);
                // An empty string is how the builder reports that it caught an exception, e.g. a
                // non-numeric CriteriaType or a missing timeout setting.
                if (string.IsNullOrEmpty(retroScanRequestJson))
                {
                    m_logger.DebugFormat("__{0}__: AddDDESRetroScanTaskInBatch : Leave AddDDESRetroScanTaskInBatch <<<", MethodBase.GetCurrentMethod().Name);
                    return;
                }

                /**
                 *  Insert task to DDES module
                 ***/
                bool bCreateTaskSuccess = false;
                using (SqlConnection conn = new SqlConnection(connectionStr))
                {
                    conn.Open();
                    m_logger.DebugFormat("__AddDDESRetroScanTaskInBatch__: Ready to run 'sp_DDES_AddScanTask'.");
                    m_logger.DebugFormat("__AddDDESRetroScanTaskInBatch__: Request JSON={0}, TriggerSource={1}", retroScanRequestJson, triggerSource);

                    SqlCommand cmd = new SqlCommand("sp_DDES_AddScanTask", conn)
                    {
                        CommandType = CommandType.StoredProcedure,
                        CommandTimeout = m_TimeoutInSec
                    };
                    // Creator, task and IOC identifiers go in as SQL NULL, so the batch is
                    // described only by the JSON and the trigger source.
                    cmd.Parameters.Add("@CreatorGUID", SqlDbType.Char, 36).Value = DBNull.Value;
                    cmd.Parameters.Add("@TaskGUID", SqlDbType.Char, 36).Value = DBNull.Value;
                    cmd.Parameters.Add("@IOC_GUID", SqlDbType.Char, 36).Value = DBNull.Value;
                    // A size of -1 maps to NVARCHAR(MAX), so neither the JSON nor the comma-joined
                    // MD5 list is cut to a fixed length.
                    cmd.Parameters.Add("@Parameters_JSON", SqlDbType.NVarChar, -1).Value = retroScanRequestJson;
                    // Local server time, not UTC.
                    cmd.Parameters.Add("@InvestigateTime", SqlDbType.DateTime).Value = DateTime.Now;
                    // The whole batch is submitted as one JSON request, so one task is counted.
                    cmd.Parameters.Add("@AddedTaskCnt", SqlDbType.Int).Value = 1;
                    cmd.Parameters.Add("@TriggerSource", SqlDbType.NVarChar, -1).Value = triggerSource;
                    // The procedure reports its outcome through this output parameter, and a
                    // negative value means no task was created.
                    SqlParameter param4 = cmd.Parameters.Add("@ReturnCode", SqlDbType.Int);
                    param4.Value = 0;
                    param4.Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();

                    // The value is read after execution; if the procedure left it as DBNull,
                    // ToString yields an empty string, Parse throws, and the general catch logs
                    // it.
                    if (Int32.Parse(param4.Value.ToString()) < 0)
                    {
                        bCreateTaskSuccess = false;
                        // -10 is logged at debug level as a capacity refusal and any other
                        // negative code is logged as an error. In both cases no delete is issued.
                        if (Int32.Parse(param4.Value.ToString()) == -10)
                        {
                            m_logger.DebugFormat("__AddDDESRetroScanTaskInBatch__: Too many ongoing scan tasks, try again later.");
                        }
                        else
                        {
                            m_logger.ErrorFormat("__AddDDESRetroScanTaskInBatch__: Unknown error occurs in sp_DDES_AddScanTask, ReturnCode: {0}", param4.Value.ToString());
                        }
                    }		// [END] Insert task to DDES module
                    else
                    {
                        bCreateTaskSuccess = true;
                    }
                }

                /**
                 *  Delete all processed tasks 
                 *  Delete ALL queued tasks (even if there are some tasks excceed max_scancriteria.)
                 ***/
                if (bCreateTaskSuccess)
                {
                    // A negative value covers both the procedure's own @Result and the -1 the
                    // helper returns when it catches an exception.
                    if (DeleteProcessedTasksInQueue(connectionStr) < 0)
                    {
                        m_logger.ErrorFormat("__AddDDESRetroScanTaskInBatch__: Some errors occur in function 'DeleteProcessedTasksInQueue'.");
                    }
                }
            }
            catch (SqlException e)
            {
                m_logger.ErrorFormat("__{0}__: AddDDESRetroScanTaskInBatch : SQL Error occurs: {1} ", MethodBase.GetCurrentMethod().Name, e.Message);
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("__{0}__: AddDDESRetroScanTaskInBatch : Error : {1} ", MethodBase.GetCurrentMethod().Name, e.Message);
            }

            m_logger.DebugFormat("__{0}__: AddDDESRetroScanTaskInBatch : Leave AddDDESRetroScanTaskInBatch <<<", MethodBase.GetCurrentMethod().Name);
        }


        private static int DeleteProcessedTasksInQueue(String strConn)
        {
            int result = 0;

            using (SqlConnection conn = new SqlConnection(strConn))
            {
                try
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("sp_Inventory_DDES_DeleteProcessedTasks", conn);
                    cmd.CommandTimeout = m_TimeoutInSec;
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlParameter param1 = cmd.Parameters.Add("@Result", SqlDbType.Int);
                    param1.Direction = ParameterDirection.Output;
                    param1.Value = 0;

                    cmd.ExecuteNonQuery();
                    result = Int32.Parse(param1.Value.ToString());
                }
                catch (SqlException e)
                {
                    m_logger.ErrorFormat("__DeleteProcessedTasksInQueue__: SQL Exception: {0}", e.Message);
                    result = -1;
                }
                catch (Exception e)
                {
                    m_logger.ErrorFormat("__DeleteProcessedTasksInQueue__: Error: {0}", e.Message);
                    result = -1;
                }
            }

            return result;
        }


        /// <summary>
        /// Writes the request body into requestJSON and appends the distinct ThreatContent_MD5
        /// values to threatList, separated by commas; the caller passes both in as empty strings.
        /// On any exception requestJSON is reset to empty, while threatList keeps whatever was
        /// appended before the failure.
        /// </summary>
        private static void GenerateRetroScanRequestJSON(string strConn, DataTable dtTaskList, ref string requestJSON, ref string threatList)
        {
            m_logger.DebugFormat("__{0}__: GenerateRetroScanRequestJSON : Enter GenerateRetroScanRequestJSON >>>", MethodBase.GetCurrentMethod().Name);

            JObject jsonRoot = new JObject();
            JArray jaryRetroTaskCriteria = new JArray();
            List<string> threatContentList = new List<string>();
            DataTable dtCriteriaList = new DataTable();
            // Reloads the configuration only if the static constructor left it null.
            if (m_sSysCfg == null)
            {
                m_sSysCfg = new SystemConfigurationXmlWrapper();
                m_sSysCfg.LoadFromFile("");
            }

            // Use DataTable to store unique criteria.
            dtCriteriaList.Columns.Add("ScanCriteria");
            // Columns added by name alone are string columns, so CriteriaType is kept as text here
            // and parsed again in the switch further down.
            dtCriteriaList.Columns.Add("CriteriaType");

            try
            {
                /***
                 *  Initialize general parameters
                 ***/
                jsonRoot.Add("timeRange", "any");
                jsonRoot.Add("specificEndpoints", new JArray());
                // If m_maxDDES_ScanTaskExecTimeInSec is absent or non-numeric, Parse throws and
                // the whole request comes back empty.
                jsonRoot.Add("timeout", Int32.Parse(m_sSysCfg.GetValueByParameterName("m_maxDDES_ScanTaskExecTimeInSec")));

                /***
                 *  Generate criteria set and threat content set 
                 **/
                for (int i = 0; i < dtTaskList.Rows.Count; i++)
                {
                    m_logger.DebugFormat("__GenerateRetroScanRequestJSON__: ScanCriteria={0}, CriteriaType={1}",
                        dtTaskList.Rows[i]["ScanCriteria"].ToString(),
                        dtTaskList.Rows[i]["CriteriaType"].ToString());

                    // Generate non-duplicate criteria set.
                    string strFilter = string.Format("ScanCriteria = '{0}' AND CriteriaType = {1}", dtTaskList.Rows[i]["ScanCriteria"].ToString().Replace("'", "''"), Int32.Parse(dtTaskList.Rows[i]["CriteriaType"].ToString()));
                    // The filter doubles single quotes, so a criterion a'b appears as 'a''b'
                    // inside the expression; a non-numeric CriteriaType makes Int32.Parse throw
                    // first. Select ignores case because the table's CaseSensitive defaults to
                    // false, so "ABC" and "abc" of the same type count as one pair, and only the
                    // first row of each pair is kept.
                    if (dtCriteriaList.Select(strFilter).Length == 0)
                    {
                        DataRow dr = dtCriteriaList.NewRow();
                        dr["ScanCriteria"] = dtTaskList.Rows[i]["ScanCriteria"].ToString();
                        dr["CriteriaType"] = dtTaskList.Rows[i]["CriteriaType"].ToString();
                        dtCriteriaList.Rows.Add(dr);
                    }
                    else
                    {
                        m_logger.DebugFormat("____: Find duplicate criteria, '{0}'(Type={1}). Ignore this one.", dtTaskList.Rows[i]["ScanCriteria"].ToString(), dtTaskList.Rows[i]["CriteriaType"].ToString());
                    }

                    // Generate non-duplicate threat content set.
                    if (!threatContentList.Contains(dtTaskList.Rows[i]["ThreatContent_MD5"].ToString()))
                    {
                        // List.Contains compares ordinally, so two MD5 strings that differ only in
                        // letter case are both kept.
                        threatContentList.Add(dtTaskList.Rows[i]["ThreatContent_MD5"].ToString());
                    }
                    else
                    {
                        m_logger.DebugFormat("____: Find duplicate Threat Content in list, '{0}'. Ignore it.", dtTaskList.Rows[i]["ThreatContent_MD5"].ToString());
                    }
                }
                // Generate threat content list
                for (int i = 0; i < threatContentList.Count; i++)
                {
                    // Joins the values in first-seen order, e.g. rows with MD5s a, b, a give
                    // "a,b"; any text already in threatList would be kept in front.
                    if (string.IsNullOrEmpty(threatList))
                    {
                        threatList = threatContentList[i];
                    }
                    else
                    {
                        threatList += ("," + threatContentList[i]);
                    }
                }

                /***
                 *  Generate JSON6 request
                 ***/
                JObject typeObj1 = new JObject();
                JObject typeObj2 = new JObject();
                JObject typeObj3 = new JObject();
                JObject typeObj5 = new JObject();
                JArray valueArr1 = new JArray();
                JArray valueArr2 = new JArray();
                JArray valueArr3 = new JArray();
                JArray valueArr5 = new JArray();

                typeObj1.Add("type", "file_path");
                typeObj2.Add("type", "file_content");
                typeObj3.Add("type", "ip_string");
                typeObj5.Add("type", "dns_query");

                for (int i = 0; i < dtCriteriaList.Rows.Count; i++)
                {
                    // A code outside the named values, such as 7, still casts without error and
                    // lands in default.
                    switch ((InventoryRetroScanType)Int32.Parse(dtCriteriaList.Rows[i]["CriteriaType"].ToString()))
                    {
                        case InventoryRetroScanType.file_path:
                            valueArr1.Add(dtCriteriaList.Rows[i]["ScanCriteria"].ToString());
                            break;
                        case InventoryRetroScanType.file_content:
                            valueArr2.Add(dtCriteriaList.Rows[i]["ScanCriteria"].ToString());
                            break;
                        case InventoryRetroScanType.ip_string:
                            valueArr3.Add(dtCriteriaList.Rows[i]["ScanCriteria"].ToString());
                            break;
                        case InventoryRetroScanType.dns_query:
                            valueArr5.Add(dtCriteriaList.Rows[i]["ScanCriteria"].ToString());
                            break;
                        default:
                            break;
                    }
                }

                // Groups are added in the fixed order file_path, file_content, ip_string,
                // dns_query, and each one only when it has at least one value.
                if (valueArr1.Count > 0)
                {
                    typeObj1.Add("values", valueArr1);
                    jaryRetroTaskCriteria.Add(typeObj1);
                }
                if (valueArr2.Count > 0)
                {
                    typeObj2.Add("values", valueArr2);
                    jaryRetroTaskCriteria.Add(typeObj2);
                }
                if (valueArr3.Count > 0)
                {
                    typeObj3.Add("values", valueArr3);
                    jaryRetroTaskCriteria.Add(typeObj3);
                }
                if (valueArr5.Count > 0)
                {
                    typeObj5.Add("values", valueArr5);
                    jaryRetroTaskCriteria.Add(typeObj5);
                }

                // If no row had a supported type, this array is empty and a non-empty request is
                // still returned, so the caller still submits it.
                jsonRoot.Add("retroTaskCriteria", jaryRetroTaskCriteria);

                requestJSON = jsonRoot.ToString();
                m_logger.InfoFormat("__GenerateRetroScanRequestJSON__: request JSON = {0}", requestJSON);
            }
            catch (Exception e)
            {
                requestJSON = string.Empty;
                m_logger.ErrorFormat("__GenerateRetroScanRequestJSON__: Error: {0}", e.Message);
            }
            m_logger.DebugFormat("__{0}__: GenerateRetroScanRequestJSON : Leave GenerateRetroScanRequestJSON <<<", MethodBase.GetCurrentMethod().Name);
        }
        /// <summary>
        /// Fills a table with up to maxCount queued rows from sp_Inventory_DDES_GetQueuedTask; the
        /// builder reads its ScanCriteria, CriteriaType and ThreatContent_MD5 columns. Unlike the
        /// other helpers, it logs errors and then rethrows them.
        /// </summary>
        private static DataTable GetDDESQueuedRetroScanTasks(string strConn, int maxCount)
        {
            DataTable dtResult = new DataTable(); ;

            using (SqlConnection conn = new SqlConnection(strConn))
            {
                try
                {
                    SqlCommand cmd = new SqlCommand("sp_Inventory_DDES_GetQueuedTask", conn)
                    {
                        CommandType = CommandType.StoredProcedure
                    };
                    conn.Open();
                    SqlDataAdapter ad = new SqlDataAdapter(cmd);
                    // Adding the parameter after the adapter is created still works, because the
                    // adapter holds this same command object and Fill runs afterwards.
                    cmd.Parameters.Add("@MaxSize", SqlDbType.Int).Value = maxCount;
                    ad.Fill(dtResult);
                }
                catch (SqlException e)
                {
                    m_logger.ErrorFormat("{0}: SQL Exception: {1}", MethodBase.GetCurrentMethod().Name, e.Message);
                    throw e;
                }
                catch (Exception e)
                {
                    m_logger.ErrorFormat("{0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, e.Message);
                    throw e;
                }
            }

            return dtResult;
        }
    }
}
