/*
 * Static handlers for scheduled commands each take the schedule's DataRow, a connection string and
 * a schedule ID, and run one or more sync calls between entry and exit debug logs. Exceptions
 * thrown by those calls are caught and logged, so the caller sees a normal return. Most handlers
 * ignore the row. CommandServerStatusHandler reads the Parameters column to choose a cloud or a
 * WSI path, and two handlers pass the ScheduleName column on as a job name. Except in
 * CommandsCloudProcessorCommand, the exit log sits inside the try and is skipped when a call
 * fails.
 */
using System;
using System.Data;
using Reflection = System.Reflection;
using log4net;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper;
using AlmeZo.CALLEDOR.Utilities.GenericScheduleTask;


namespace AlmeZo.CALLEDOR.sCloudProcessor.CommandServerStatus
{
    public class CommandServerStatus
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CommandServerStatus));
        /// <summary>
        /// Runs three sync steps in a fixed order inside one try: the abnormal-status check, the
        /// detail-status sync, then the IIS keep-alive setting sync. An exception in any step skips
        /// the steps after it.
        /// </summary>
        public static void CommandsCloudProcessorCommand(DataRow dataRow, String strConnectionString, string scheID)
        {
            Logger.DebugFormat("{0}:--> CommandsCloudProcessorCommand ScheID({1}) Command : {2} ",
                Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.SYNCHRONOUS_COMMAND).ToString()
            );

            try
            {
                GenericScheduleTask.WSICheckAllServerStatusAbnormal(strConnectionString);
                GenericScheduleTask.SyncServerDetailStatusScheduleJob(strConnectionString);
                // A fresh IISKeepAliveScheduleTask is built on each call, so this method keeps no
                // keep-alive state between runs.
                AlmeZo.CALLEDOR.sCloudProcessor.InternalTask.IISKeepAliveScheduleTask iISKeepAliveScheduleTask = new AlmeZo.CALLEDOR.sCloudProcessor.InternalTask.IISKeepAliveScheduleTask();
                iISKeepAliveScheduleTask.SyncIISKeepAliveSetting(strConnectionString);
            }
            catch (Exception exp)
            {
                Logger.ErrorFormat("__{0}__ CommandsCloudProcessorCommand: Exception {1}", Reflection.MethodBase.GetCurrentMethod().Name, exp.Message);
            }

            // Lies outside the try, so the exit line is written even after a logged exception.
            Logger.DebugFormat("{0}:<-- CommandsCloudProcessorCommand ScheID({1})  Command : {2}  ", 
                Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.SYNCHRONOUS_COMMAND).ToString());

            return;
        }

        /// <summary>
        /// Picks the path by an exact, case-sensitive comparison of the row's Parameters text with
        /// the name of ProdoctServerType.Cloud. For example, "Cloud" runs the SCO sync, while
        /// "cloud", an empty value or a DBNull value, which gives an empty string, runs the WSI
        /// sync.
        /// </summary>
        public static void CommandServerStatusHandler(DataRow dataRow, String strConnectionString, string scheID)
        {
            // The Parameters column is read before any try, so a row without that column throws to
            // the caller instead of being logged.
            if (dataRow["Parameters"].ToString() == ProdoctServerType.Cloud.ToString())
            {
                try
                {
                    Logger.DebugFormat("{0}:--> CommandServerStatusHandler ScheID({1}) Prodcut Saas command : {2}",
                        Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.WIDGET_COMMAND).ToString()
                        );

                    SCOService.SyncSCOProductServerStatus(strConnectionString);

                    Logger.DebugFormat("{0}:<-- CommandServerStatusHandler ScheID({1}) Prodcut Saas command : {2}",
                        Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.WIDGET_COMMAND).ToString()
                    );
                }
                catch (Exception exp)
                {
                    Logger.ErrorFormat("__{0}__ CommandServerStatusHandler: Exception {1}", Reflection.MethodBase.GetCurrentMethod().Name, exp.Message);
                }
            }
            else
            {
                // ScheduleName is read outside the try and is passed as the job name. A missing
                // column throws to the caller rather than being logged.
                string jobName = dataRow["ScheduleName"].ToString();
                try
                {
                    Logger.DebugFormat("{0}:--> CommandServerStatusHandler ScheID({1}) Prodcut WSI command : {2}",
                        Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.WIDGET_COMMAND).ToString()
                        );

                    TaskWSICommand.SynWSIServerStatus(strConnectionString, jobName);

                    Logger.DebugFormat("{0}:<-- CommandServerStatusHandler ScheID({1}) Prodcut WSI command : {2}",
                        Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.WIDGET_COMMAND).ToString()
                    );
                }
                catch (Exception exp)
                {
                    Logger.ErrorFormat("__{0}__ CommandServerStatusHandler: Exception {1}", Reflection.MethodBase.GetCurrentMethod().Name, exp.Message);
                }
            }
        }

        /// <summary>
        /// Passes the row's ScheduleName to the detail-status sync. It follows the same pattern as
        /// the WSI branch of CommandServerStatusHandler.
        /// </summary>
        public static void CommandDetailServerStatusHandler(DataRow dataRow, String strConnectionString, string scheID)
        {
            // Read before the try, so a missing column escapes the catch below.
            string jobName = dataRow["ScheduleName"].ToString();
            try
            {
                Logger.DebugFormat("{0}:--> CommandDetailServerStatusHandler ScheID({1}) Prodcut WSI command : {2}",
                    Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.SYNC_SERVER_DETAIL_STATUS).ToString()
                    );

                TaskWSICommand.SyncDetailServerStatus(strConnectionString, jobName);

                Logger.DebugFormat("{0}:<-- CommandDetailServerStatusHandler ScheID({1}) Prodcut WSI command : {2}",
                    Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.SYNC_SERVER_DETAIL_STATUS).ToString()
                );
            }
            catch (Exception exp)
            {
                Logger.ErrorFormat("__{0}__ CommandDetailServerStatusHandler: Exception {1}", Reflection.MethodBase.GetCurrentMethod().Name, exp.Message);
            }
        }

        /// <summary>
        /// Syncs the SO exception list using only the connection string. The row and the schedule
        /// ID serve only for logging, or not at all.
        /// </summary>
        public static void CommandSOExceptionListHandler(DataRow dataRow, String strConnectionString, string scheID)
        {
            try
            {
                Logger.DebugFormat("{0}:--> CommandSOExceptionListHandler ScheID({1}) Prodcut WSI command : {2}",
                    Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.SYNChRONOUS_SO_EXCEPTION_LIST).ToString()
                    );

                TaskWSICommand.SyncSOExceptionList(strConnectionString);

                Logger.DebugFormat("{0}:<-- CommandSOExceptionListHandler ScheID({1}) Prodcut WSI command : {2}",
                    Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.SYNChRONOUS_SO_EXCEPTION_LIST).ToString()
                );
            }
            catch (Exception exp)
            {
                Logger.ErrorFormat("__{0}__ CommandSOExceptionListHandler: Exception {1}", Reflection.MethodBase.GetCurrentMethod().Name, exp.Message);
            }
        }

        /// <summary>
        /// Syncs DDES tasks through the same log, call and catch pattern; dataRow is unused.
        /// </summary>
        public static void CommandDDESTaskHandler(DataRow dataRow, String strConnectionString, string scheID)
        {
            try
            {
                Logger.DebugFormat("{0}:--> CommandDDESTaskHandler ScheID({1}) Prodcut WSI command : {2}",
                    Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.SEND_TASK_TO_DDES).ToString()
                    );

                TaskWSICommand.SyncDDESTask(strConnectionString);

                Logger.DebugFormat("{0}:<-- CommandDDESTaskHandler ScheID({1}) Prodcut WSI command : {2}",
                    Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.SEND_TASK_TO_DDES).ToString()
                );
            }
            catch (Exception exp)
            {
                Logger.ErrorFormat("__{0}__ CommandDDESTaskHandler: Exception {1}", Reflection.MethodBase.GetCurrentMethod().Name, exp.Message);
            }
        }

        /// <summary>
        /// Makes two calls in order inside one try.
        /// </summary>
        public static void CommandSOVASourceTaskHandler(DataRow dataRow, String strConnectionString, string scheID)
        {
            try
            {
                Logger.DebugFormat("{0}:--> CommandSOVASourceTaskHandler ScheID({1}) Prodcut WSI command : {2}",
                    Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.SEND_TASK_APS_AV_SOURCE).ToString()
                    );

                // The DD cloud server status is synced before the VA source deployment, so a
                // failure in the status sync means no deployment is attempted.
                var ddCloudService = new AlmeZo.CALLEDOR.Utilities.DDCloud.DDCloudService(strConnectionString);
                ddCloudService.SyncDDCloudServerStatus();

                // The returned string is used only in the exit debug message.
                String result = TaskWSICommand.SODeployVASourceTask(strConnectionString);

                Logger.DebugFormat("{0}:<-- CommandSOVASourceTaskHandler ScheID({1}) Prodcut WSI command : {2}, Result : {3}",
                    Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.SEND_TASK_APS_AV_SOURCE).ToString(), result
                );
            }
            catch (Exception exp)
            {
                Logger.ErrorFormat("__{0}__ CommandSOVASourceTaskHandler: Exception {1}", Reflection.MethodBase.GetCurrentMethod().Name, exp.Message);
            }
        }

        public static void CommandSOSubscriptionTaskHandler(DataRow dataRow, String strConnectionString, string scheID)
        {
            try
            {
                Logger.DebugFormat("{0}:--> CommandSOSubscriptionTaskHandler ScheID({1}) Prodcut WSI command : {2}",
                    Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.SYNCHRONOUS_SO_APS_SUBSCRIPTION).ToString()
                    );

                // The result string is only logged on exit and is not returned to the caller.
                String result = TaskWSICommand.SOSubscriptionTask(strConnectionString);

                Logger.DebugFormat("{0}:<-- CommandSOSubscriptionTaskHandlerr ScheID({1}) Prodcut WSI command : {2}, Result : {3}",
                    Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.SYNCHRONOUS_SO_APS_SUBSCRIPTION).ToString(), result
                );
            }
            catch (Exception exp)
            {
                // Logs exp.ToString(), stack trace included, where most handlers in this class log
                // only exp.Message.
                Logger.ErrorFormat("__{0}__ CommandSOSubscriptionTaskHandler: Exception {1}", Reflection.MethodBase.GetCurrentMethod().Name, exp.ToString());
            }
        }
    }
}
