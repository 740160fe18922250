/*
 * Sets up scheduled commands for contacting the local sCloud web service. Loading the class
 * installs a certificate validation callback for the whole process and builds a web service
 * invoker for a loopback HTTPS address. CreateKeepAliveScheduleTask first deletes several existing
 * schedule tasks by name, then creates five recurring tasks tied to this server's system GUID.
 * These are keepalive, registration, mark-registered, mark-unregistered and DDES-config commands,
 * each with its own interval. The DDES interval is read from configuration and has a lower bound.
 * Any exception stops the remaining steps and is only logged, so deletions and creations already
 * done stay in place.
 */
using System;
using log4net;
using AlmeZo.CALLEDOR.Utilities.GenericScheduleTask;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility;

namespace AlmeZo.CALLEDOR.sCloudProcessor
{
    public class sCloudServiceToucher
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(sCloudServiceToucher));
        private static SystemConfigurationXmlWrapper m_sSysCfg = null;
        private static WebServiceInvoker sCloudService;

        /// <summary>
        /// Accepts a certificate without errors; otherwise it accepts only when the sender is an
        /// HttpWebRequest aimed at a loopback address. Examples: a localhost request with a name
        /// mismatch passes, the same error from a remote host fails.
        /// </summary>
        public static bool TrustAllCertificatesCallback(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
            {
                return true;
            }
            HttpWebRequest request = sender as HttpWebRequest;
            return request != null && request.RequestUri != null && request.RequestUri.IsLoopback;
        }

        static sCloudServiceToucher()
        {
            // ServicePointManager is global, so this callback applies to certificate checks for
            // every HTTPS request made through that stack in the process, not only to this class's
            // calls.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(TrustAllCertificatesCallback);
            try
            {
                // If the Uri or invoker construction throws, the error is logged and the field
                // stays null.
                sCloudService = new WebServiceInvoker(new Uri("https://localhost/WebApp/sCloudService.asmx"));
            }
            catch (Exception ex)
            {
                sCloudServiceToucher.Logger.Error(ex.Message);
            }
        }

        #region KEEPALIVE
        /// <summary>
        /// Expects a connection string for the schedule task database and a readable system info
        /// record; it reports failure only through the log.
        /// </summary>
        public static void CreateKeepAliveScheduleTask(String connStr)
        {
            try
            {
                // Configuration is loaded on the first call and cached in the static field for
                // later calls.
                if (m_sSysCfg == null)
                {
                    m_sSysCfg = new SystemConfigurationXmlWrapper();
                    m_sSysCfg.LoadFromFile("");
                }

                // Deleting by name before creating prevents duplicate keepalive, registered and
                // mark-registered tasks when this method is called more than once.
                GenericScheduleTask.DeleteScheduleTaskByName(connStr, PROXYCOMMAND.CMD_KEEPALIVE.ToString());
                GenericScheduleTask.DeleteScheduleTaskByName(connStr, PROXYCOMMAND.CMD_REGISTERED.ToString());
                GenericScheduleTask.DeleteScheduleTaskByName(connStr, PROXYCOMMAND.CMD_MARKASREGISTERED.ToString());

                SystemInfo si = ServerCommonUtility.GetSystemInfo(connStr);
                // Also removes any task named after this server's GUID, the same GUID every task
                // below is created with.
                GenericScheduleTask.DeleteScheduleTaskByName(connStr, si.Guid.ToString());

                // The keepalive task is created for the core server type with an interval value of
                // 60, ten times more often than the 600 of the next three tasks.
                GenericScheduleTask.CreateScheduleTaskInternal(connStr,
                                                         si.Guid.ToString(),
                                                         ProdoctServerType.PRODUCT_SERVER_CORE.ToString(),
                                                         PROXYCOMMAND.CMD_KEEPALIVE.ToString(),
                                                         (Int16)GenericScheduleTask.SCHEDULE_TYPE.RECURRENCE,
                                                         60,
                                                         PROXYCOMMAND.CMD_KEEPALIVE.ToString(),
                                                         (Int16)GenericScheduleTask.TASK_STATUS.NORMAL);
                sCloudServiceToucher.Logger.InfoFormat("sCloudService KeepAlive Started: ({0})", PROXYCOMMAND.CMD_KEEPALIVE.ToString());

                // The registered and mark-registered tasks are created for the CM server type; the
                // other three use the core type.
                GenericScheduleTask.CreateScheduleTaskInternal(connStr,
                                                         si.Guid.ToString(),
                                                         ProdoctServerType.PRODUCT_SERVER_CM.ToString(),
                                                         PROXYCOMMAND.CMD_REGISTERED.ToString(),
                                                         (Int16)GenericScheduleTask.SCHEDULE_TYPE.RECURRENCE,
                                                         600,
                                                         PROXYCOMMAND.CMD_REGISTERED.ToString(),
                                                         (Int16)GenericScheduleTask.TASK_STATUS.NORMAL);
                sCloudServiceToucher.Logger.InfoFormat("sCloudService KeepAlive Started: ({0})", PROXYCOMMAND.CMD_REGISTERED.ToString());

                GenericScheduleTask.CreateScheduleTaskInternal(connStr,
                                                         si.Guid.ToString(),
                                                         ProdoctServerType.PRODUCT_SERVER_CM.ToString(),
                                                         PROXYCOMMAND.CMD_MARKASREGISTERED.ToString(),
                                                         (Int16)GenericScheduleTask.SCHEDULE_TYPE.RECURRENCE,
                                                         600,
                                                         PROXYCOMMAND.CMD_MARKASREGISTERED.ToString(),
                                                         (Int16)GenericScheduleTask.TASK_STATUS.NORMAL);
                sCloudServiceToucher.Logger.InfoFormat("sCloudService KeepAlive Started: ({0})", PROXYCOMMAND.CMD_MARKASREGISTERED.ToString());

                GenericScheduleTask.CreateScheduleTaskInternal(connStr,
                                                        si.Guid.ToString(),
                                                        ProdoctServerType.PRODUCT_SERVER_CORE.ToString(),
                                                        PROXYCOMMAND.CMD_MARKASUNREGISTERED.ToString(),
                                                        (Int16)GenericScheduleTask.SCHEDULE_TYPE.RECURRENCE,
                                                        600,
                                                        PROXYCOMMAND.CMD_MARKASUNREGISTERED.ToString(),
                                                        (Int16)GenericScheduleTask.TASK_STATUS.NORMAL);
                sCloudServiceToucher.Logger.InfoFormat("sCloudService KeepAlive Started: ({0})", PROXYCOMMAND.CMD_MARKASUNREGISTERED.ToString());

                // 7200 is the default when the configuration has no usable value.
                Int32 iDDESInterval_sec = 7200;
                if (m_sSysCfg != null)
                {
                    // TryParse sets the out value to 0 on failure, so the default has to be
                    // assigned again, e.g. "abc" gives 7200 rather than 0.
                    if (!Int32.TryParse(m_sSysCfg.GetValueByParameterName("m_dwellTime_DDESTaskPeriod"),
                       out iDDESInterval_sec))
                    {
                        iDDESInterval_sec = 7200;
                    }
                }

                // Lower bound: any parsed value up to and including 600 becomes 600, e.g. "300"
                // gives 600, while "9000" stays 9000.
                if (iDDESInterval_sec <= 600)
                {
                    iDDESInterval_sec = 600;
                }

                // Uses the bounded configuration interval instead of a fixed value like the other
                // four tasks.
                GenericScheduleTask.CreateScheduleTaskInternal(connStr,
                                                        si.Guid.ToString(),
                                                        ProdoctServerType.PRODUCT_SERVER_CORE.ToString(),
                                                        PROXYCOMMAND.CMD_SENDDDESCONFIG.ToString(),
                                                        (Int16)GenericScheduleTask.SCHEDULE_TYPE.RECURRENCE,
                                                        iDDESInterval_sec,
                                                        PROXYCOMMAND.CMD_SENDDDESCONFIG.ToString(),
                                                        (Int16)GenericScheduleTask.TASK_STATUS.NORMAL);
                sCloudServiceToucher.Logger.InfoFormat("sCloudService KeepAlive Started: ({0})", PROXYCOMMAND.CMD_SENDDDESCONFIG.ToString());

            }
            catch (Exception ex)
            {
                // Only the message is logged.
                sCloudServiceToucher.Logger.Error(ex.Message);
            }
        }
        #endregion
    }

}
