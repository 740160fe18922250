/*
 * Two static handlers each run one retro-scan step against the database named by the connection
 * string. Any exception from that step is written to the log and not rethrown. Both take a
 * schedule row and a schedule ID that the retro-scan calls themselves never receive.
 */
using System;
using System.Data;
using Reflection = System.Reflection;
using log4net;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility;

namespace AlmeZo.CALLEDOR.sCloudProcessor.CommandInternalTask
{
    public class CommandInternalTask
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CommandInternalTask));
        /// <summary>
        /// Uses only the connection string to move retro-scan tasks into the inventory queue;
        /// dataRow and scheID are not read.
        /// </summary>
        public static void DwellTimeRetroScanTaskHandler(DataRow dataRow, String strConnectionString, string scheID)
        {
            try
            {
                RetroScanTask.DDESRetroScanScheduleTask.PutTasksIntoInventoryQueue(strConnectionString);
            }
            catch (Exception exp)
            {
                // Logs the full exception text with its stack trace, where the inventory handler
                // below logs only the message.
                Logger.ErrorFormat("DwellTimeWidget_RetroScanTaskHandler: Exception {0}", exp.ToString());
            }
        }

        /// <summary>
        /// Adds retro-scan tasks in batch, with entry and exit debug logs tagged with the schedule
        /// ID.
        /// </summary>
        public static void InventroyDDESRetroScanTaskHandler(DataRow dataRow, String strConnectionString, string scheID)
        {
            try
            {
                Logger.DebugFormat("{0}:--> CommandInventroyRetroScanTaskHandler ScheID({1}) CALLEDOR Internal command : {2}",
                    Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.SEND_TASK_TO_DDES).ToString()
                    );

                RetroScanTask.DDESRetroScanScheduleTask.AddDDESRetroScanTaskInBatch(strConnectionString);

                // Runs only when the batch call returns normally, so a missing exit line marks a
                // failed run.
                Logger.DebugFormat("{0}:<-- CommandInventroyRetroScanTaskHandler ScheID({1}) CALLEDOR Internal command : {2}",
                    Reflection.MethodBase.GetCurrentMethod().Name, scheID, (PROXYCOMMAND.SEND_TASK_TO_DDES).ToString()
                );
            }
            catch (Exception exp)
            {
                Logger.ErrorFormat("__{0}__ CommandInventroyRetroScanTaskHandler: Exception {1}", Reflection.MethodBase.GetCurrentMethod().Name, exp.Message);
            }
        }
    }
}
