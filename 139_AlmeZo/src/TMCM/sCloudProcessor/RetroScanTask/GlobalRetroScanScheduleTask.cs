/*
 * Runs the two scheduled global retro-scan steps against the database whose connection string
 * Program sets once at startup. SyncUserInfoAndAddGlobalScanRequest checks for registered DDI
 * servers, creates the user and syncs the aggregated GUID when needed, and then adds a scan
 * request. RetrieveGlobalScanReport fetches the reports. Each call builds its own
 * GlobalRetroScanController from the shared static string, and a controller result of 0 counts as
 * success.
 */
using System;
using System.Data;
using log4net;

using AlmeZo.CALLEDOR.Utilities.GlobalRetroScanController;


namespace AlmeZo.TMCM.sCloudProcessor.RetroScanTask
{
    public class GlobalRetroScanScheduleTask
    {
        /// <summary>
        /// Shared by every instance and null until SetConnectionString runs, so it must be set
        /// before either step is called.
        /// </summary>
        static string m_strConntion;
        private static readonly ILog m_log = LogManager.GetLogger(typeof(GlobalRetroScanScheduleTask));
        /// <summary>
        /// Set when the type is first initialized and used below as the start of the one-day resync
        /// window.
        /// </summary>
        private static DateTime m_lastSyncDate = DateTime.Now;

        public static void SetConnectionString(string strConnString)
        {
            m_strConntion = strConnString;
            m_log.Info("GlobalRetroScanScheduleTask: Set connection string.");
        }

        /// <summary>
        /// Returns true when there is nothing to do (no DDI registered) or when every step
        /// succeeds, and false at the first failing step, so later steps are skipped. The user must
        /// exist and the aggregated GUID must be synced before the request is added.
        /// </summary>
        public bool SyncUserInfoAndAddGlobalScanRequest()
        {
            m_log.Debug("GlobalRetroScanScheduleTask.SyncUserInfoAndAddGlobalScanRequest() >>>");
            GlobalRetroScanController controller = new GlobalRetroScanController(m_strConntion);

            if (!controller.IsDDIRegistered())
            {
                m_log.Debug("Not any DDI servers have been registered to TMCM.");
                return true;
            }

            // On first use it creates the user and then syncs the GUID at once; a failure in
            // either step ends the call.
            if (!controller.IsUserIDCreated())
            {
                if (controller.CreateUserInfo() == 0)
                {
                    m_log.Info("Creating global retro scan user successfully.");
                    if (controller.SyncAggregatedGUID() == 0)
                    {
                        m_log.Info("Sync global retro scan aggregated GUID successfully.");
                    }
                    else
                    {
                        m_log.Error("Failure to sync global retro scan aggregated GUID.");
                        return false;
                    }
                }
                else
                {
                    m_log.Error("Failure to create global retro scan user.");
                    return false;
                }
            }

            // If the job to get global retro scan criteria is running at that moment, 
            // waiting for the criteria result.
            // Cuz we need to sync the aggrgated GUID before running the function 
            // 'AddGlobalRetroScanRequest'.
            DataTable dtWaitingCriteriaJob = controller.GetGlobalRetroScanTask(1);
            // A resync runs when the controller returns any task for argument 1, when more than
            // 86400 seconds (one day) have passed since m_lastSyncDate, or when a server is
            // reported as unaggregated. For example, 25 hours after m_lastSyncDate was set, the
            // second condition alone triggers it.
            if (dtWaitingCriteriaJob.Rows.Count > 0 || DateTime.Now.Subtract(m_lastSyncDate).TotalSeconds > 86400 || controller.IsAnyUnaggregatedServer())
            {
                if (controller.SyncAggregatedGUID() == 0)
                {
                    m_log.Info("Sync global retro scan aggregated GUID successfully.");
                }
                else
                {
                    // It could occur when any failure occurs for getting aggregated GUID from certiticiation server.
                    m_log.Error("Failure to sync global retro scan aggregated GUID.");
                    return false;
                }
            }

            if (controller.AddGlobalRetroScanRequest() == 0)
            {
                m_log.Info("Add global retro scan request successfully.");
            }
            else
            {
                m_log.Error("Failure to add global retro scan request.");
                return false;
            }
            m_log.Debug("GlobalRetroScanScheduleTask.SyncUserInfoAndAddGlobalScanRequest() <<<");
            return true;
        }

        /// <summary>
        /// Always returns true; a non-zero result from the controller is only logged.
        /// </summary>
        public bool RetrieveGlobalScanReport()
        {
            m_log.Debug("GlobalRetroScanScheduleTask.RetrieveGlobalScanReport() >>>");

            GlobalRetroScanController controller = new GlobalRetroScanController(m_strConntion);

            if (controller.RetrieveAllGlobalRetroScanReport() == 0)
            {
                m_log.Info("Retrieve global retro scan reports successfully.");
            }
            else
            {
                m_log.Error("Failure to Retrieve global retro scan reports.");
            }

            m_log.Debug("GlobalRetroScanScheduleTask.RetrieveGlobalScanReport() <<<");
            return true;
        }
    }
}
