/*
 * Runs stored schedule tasks by ID, with a process-wide semaphore capping how many Run calls
 * proceed at once, the cap read from system configuration when the class is first used. Run reads
 * the task row, skips tasks the Enable column marks as not runnable, and marks enabled ones
 * IN_PROGRESS while they run. It first offers the row to the command handler; if that declines, it
 * runs a global policy resort or hands the table to the proxy sender. The finally block resets the
 * status to NORMAL and releases the semaphore. Run_CMD_SO_VASource sends one fixed command through
 * the same command handler.
 */
using System;
using System.Threading;
using System.Reflection;
using log4net;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper;
using AlmeZo.CALLEDOR.Utilities.GenericScheduleTask;

namespace AlmeZo.CALLEDOR.sCloudProcessor
{
    public class ScheduleJobIssuer
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ScheduleJobIssuer));
        /// <summary>
        /// Shared by every instance; its count is the number of Run calls that may be past WaitOne
        /// at the same moment.
        /// </summary>
        private static Semaphore GeneracScheduleTaskLock;

        private const String SYSCONFIG_m_scloudtaskthread = "m_scloudtaskthreadlimit";
        private const int DEFAULT_m_scloudtaskthreadlimit = 15;
        private static int m_generatic_thread_limit;

        /// <summary>
        /// Runs once per process before the first use of the class, so the limit is fixed for the
        /// life of the process.
        /// </summary>
        static ScheduleJobIssuer()
        {
            try
            {
                SystemConfigurationXmlWrapper sysCfg = new SystemConfigurationXmlWrapper();
                sysCfg.LoadFromFile("");
                // A missing value, a non-numeric string or a parse overflow throws and falls
                // through to the default of 15.
                m_generatic_thread_limit = Int32.Parse(sysCfg.GetValueByParameterName(SYSCONFIG_m_scloudtaskthread));
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                m_generatic_thread_limit = DEFAULT_m_scloudtaskthreadlimit;
            }
            Logger.DebugFormat("{0}: m_generatic_thread_limit ({1})",
                                MethodBase.GetCurrentMethod().Name,
                                m_generatic_thread_limit.ToString());

            // Initial and maximum counts are equal, so all slots start free; the configured limit
            // must be at least 1 for the Semaphore constructor to accept it.
            GeneracScheduleTaskLock = new Semaphore(m_generatic_thread_limit, m_generatic_thread_limit);
        }

        /// <summary>
        /// Does not go through the semaphore or change any task status; it only forwards one
        /// command.
        /// </summary>
        public bool Run_CMD_SO_VASource()
        {
            bool result = false;
            Logger.DebugFormat("{0} start >>", MethodBase.GetCurrentMethod().Name);

            try
            {
                // Builds a one-column, one-row table so the command handler receives a DataRow
                // whose Target field holds the command name.
                System.Data.DataTable table = new System.Data.DataTable();
                System.Data.DataColumn col = new System.Data.DataColumn();
                col.DataType = Type.GetType("System.String");
                col.ColumnName = "Target";
                table.Columns.Add(col);
                System.Data.DataRow row = table.NewRow();
                row["Target"] = "cmd_so_vasource";
                table.Rows.Add(row);
                CommandTask.CommandTask.CommandHandlerTask(table.Rows[0], ConnectionPoolSingleton.Instance().ConnPool.EffectiveConnectionString, "CMD_SO_VASource");
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Blocks while the semaphore has no free slot. The EnableStatus argument appears only in
        /// the debug log; the decision uses the Enable value read from the database.
        /// </summary>
        public bool Run(TmConnectionPool connPool, String scheID, String EnableStatus)
        {
            Logger.DebugFormat("{0}: ScheID({1})",
                                MethodBase.GetCurrentMethod().Name,
                                scheID);
            String EnableStatus_from_DB = String.Empty;
            try
            {
                GeneracScheduleTaskLock.WaitOne();
                System.Data.DataTable dataTable = GenericScheduleTask.GetScheduleTaskByID(connPool.EffectiveConnectionString, scheID);
                if (dataTable.Rows.Count > 0)
                {
                    System.Data.DataRow row = dataTable.Rows[0];
                    String schedule_name = row["ScheduleName"].ToString();
                    EnableStatus_from_DB = row["Enable"].ToString();
                    // Only an enabled task is marked IN_PROGRESS, which is why the finally block
                    // applies the same test before resetting it to NORMAL.
                    if (GenericScheduleTask.IsEnableScheduleTask(EnableStatus_from_DB))
                    {
                        int iret = GenericScheduleTask.WSISetScheduleTaskStatus(connPool.EffectiveConnectionString,
                                                                                scheID,
                                                                                (short)GenericScheduleTask.TASK_STATUS.IN_PROGRESS);
                        Logger.DebugFormat("{0}: ScheID({1}) SET TASK In Progress count -->: {2}",
                                            MethodBase.GetCurrentMethod().Name,
                                            scheID, 
                                            iret.ToString());
                    }
                    else
                    {
                        Logger.DebugFormat("{0}: ScheID({1}) EnableStatus _ From DB({2}) TASK_Runnig 4 , TASK_DISABLE 0 , do nothing (origional task_status {3})",
                            MethodBase.GetCurrentMethod().Name, 
                            scheID, 
                            EnableStatus_from_DB, 
                            EnableStatus);
                        // The finally block still runs here, releasing the semaphore; the status
                        // is left as it is because the stored value is not enabled.
                        return true;
                    }
                    // The command handler gets first claim on the row; only when it returns false
                    // does the schedule name decide between the resort path and the proxy path.
                    if (CommandTask.CommandTask.CommandHandlerTask(row, connPool.EffectiveConnectionString, scheID))
                    {
                        Logger.DebugFormat("{0}: ScheID({1}) CommandHandlerTask done",
                                        MethodBase.GetCurrentMethod().Name,
                                        scheID);
                    }
                    else if (schedule_name.IndexOf("GlobalPolicyResorterScheduleName") != -1)
                    {
                        // For a global resort task the Parameters column holds the policy type.
                        string sPolicyType = row["Parameters"].ToString();
                        Logger.DebugFormat("{0}: Trigger gSort for PolicyType({1})",
                                            MethodBase.GetCurrentMethod().Name,
                                            sPolicyType);
                        // Sorting is triggered with the global status before RunGlobal runs for
                        // the same policy type.
                        PolicySorting.TriggerSorting(connPool.EffectiveConnectionString, sPolicyType, (short)PolicyResorter.RESORTING_STATUS.RESORTING_STATUS_GLOBAL, String.Empty);
                        PolicyResorter.RunGlobal(connPool, string.Empty, sPolicyType);
                    }
                    else
                    {
                        Logger.DebugFormat("{0}: Trigger CommonProxyTask scheID ({1})",
                                            MethodBase.GetCurrentMethod().Name,
                                            scheID);
                        // Receives the whole table rather than the single row used by the other
                        // paths.
                        CommonSender.CommonProxyTask.ProxyTask(connPool.EffectiveConnectionString, dataTable, scheID);
                    }
                }
                else
                {
                    Logger.DebugFormat("{0}: ScheID({1}) not exists.", MethodBase.GetCurrentMethod().Name, scheID);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            finally
            {
                // Uses the value read from the database, so a task that was marked IN_PROGRESS
                // above is always set back to NORMAL, even after an exception.
                if (GenericScheduleTask.IsEnableScheduleTask(EnableStatus_from_DB))
                {
                    int iret = GenericScheduleTask.WSISetScheduleTaskStatus(connPool.EffectiveConnectionString,
                                                                            scheID,
                                                                            (short)GenericScheduleTask.TASK_STATUS.NORMAL);
                    Logger.DebugFormat("{0}: ScheID({1}) SET TASK to Normal <-- : {2}",
                                        MethodBase.GetCurrentMethod().Name,
                                        scheID, 
                                        iret.ToString());
                }
                // Pairs with WaitOne so that a failed task does not permanently take a slot.
                GeneracScheduleTaskLock.Release();
            }
            return true;
        }
    }
}
