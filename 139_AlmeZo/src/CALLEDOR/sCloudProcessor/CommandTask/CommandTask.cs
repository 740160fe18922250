/*
 * Runs one scheduled command row by reading its "Target" column, parsing it as a PROXYCOMMAND and
 * calling the matching handler in CommandServerStatus, CommandInternalTask or the IIS keep-alive
 * task. On the first call in the process, CommandHandlerTask reads the force-run interval from the
 * system configuration and opens or creates a local private message queue. Both are kept in static
 * fields and shared with IsNewVASourceNotifyExist. UPDATEVASOURCE is throttled: its handler runs
 * on the first call, once the interval has elapsed, or when draining the queue finds at least one
 * notification. The result is true for every recognized command, including a skipped
 * UPDATEVASOURCE, and false for names that cannot be parsed or are not handled.
 */
#define _INNODE_VA_SCOUT
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Web;
using System.Messaging;

using log4net;

using AlmeZo.CALLEDOR.sCloudProcessor.CommandServerStatus;
using AlmeZo.CALLEDOR.sCloudProcessor.CommandInternalTask;

using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Web.Utilities;

using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.sCloudProcessor.CommandTask
{
    /// <summary>
    /// Has only static members, so the queue, interval and last-call time are shared by every
    /// caller in the process.
    /// </summary>
    internal class CommandTask
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CommandTask));
        #region CommandHandlerSwitcher
        /// <summary>
        /// Applies to each Receive call, so a drain always waits this long after the last message
        /// before it stops.
        /// </summary>
        const int m_MQRecvTimeoutInSec = 5;
        /// <summary>
        /// The ".\Private$\" prefix names a private queue on the local machine.
        /// </summary>
        const string strNeedUpdateVASourceMQPath = @".\Private$\CALLEDOR_NeedUpdateVASource";
        /// <summary>
        /// Null means not yet initialized; that same check also triggers the configuration read.
        /// </summary>
        private static MessageQueue m_CmdSOVASource_MQ = null;

        //by default, we will force execute cmd_so_vasource task every 10 minutes before we receive the configurable one.
        private static int m_ForceSubmitTaskFor_cmd_so_vasource_IntervalInSec = 600;
        /// <summary>
        /// MinValue marks "never run", which guarantees the first UPDATEVASOURCE call runs its
        /// handler.
        /// </summary>
        private static DateTime m_LastCallTimeFor_cmd_so_vasource = DateTime.MinValue;

        /// <summary>
        /// The handlers are called outside any try block, so their exceptions reach the caller of
        /// this method.
        /// </summary>
        public static bool CommandHandlerTask(DataRow dataRow, string strConnectionString, string scheID)
        {
            bool isCommandHandled = false;

            string strCmd = dataRow["Target"].ToString();

            PROXYCOMMAND cmd;
            // If anything throws before the queue field is assigned, the field stays null and the
            // next call retries the whole setup.
            if (m_CmdSOVASource_MQ == null)
            {
                //try to read m_cmd_so_vasource_TaskForceExecuteTimeIntervalInSec in sysconfig, and create mq object.
                SystemConfigurationXmlWrapper sysconfigXml = new SystemConfigurationXmlWrapper();
                sysconfigXml.LoadFromFile();
                // A missing or empty value falls back to 600 seconds, and "300" gives five
                // minutes; a non-numeric value makes Convert.ToInt32 throw out of this method.
                m_ForceSubmitTaskFor_cmd_so_vasource_IntervalInSec = String.IsNullOrEmpty(sysconfigXml.GetValueByParameterName("m_cmd_so_vasource_TaskForceExecuteTimeIntervalInSec")) ? 600 : Convert.ToInt32(sysconfigXml.GetValueByParameterName("m_cmd_so_vasource_TaskForceExecuteTimeIntervalInSec"));

                //try to create MQ
                if (MessageQueue.Exists(strNeedUpdateVASourceMQPath))
                {
                    m_CmdSOVASource_MQ = new MessageQueue(strNeedUpdateVASourceMQPath);
                }
                else
                {
                    // Permissions are set only on a queue created here; a queue that already
                    // exists keeps its own permissions.
                    m_CmdSOVASource_MQ = MessageQueue.Create(strNeedUpdateVASourceMQPath);
                    m_CmdSOVASource_MQ.SetPermissions("Everyone", MessageQueueAccessRights.DeleteMessage | MessageQueueAccessRights.PeekMessage | MessageQueueAccessRights.WriteMessage | MessageQueueAccessRights.DeleteQueue, AccessControlEntryType.Allow);
                }
                // Bodies are deserialized as strings, which IsNewVASourceNotifyExist needs so that
                // Body.ToString() returns the sent text.
                m_CmdSOVASource_MQ.Formatter = new XmlMessageFormatter(new Type[] { typeof(string) });

                Logger.DebugFormat("{0}: Initialize m_CmdSOVASource_MQ, and get m_ForceSubmitTaskFor_cmd_so_vasource_IntervalInSec({1}) from sysconfig. ", MethodBase.GetCurrentMethod().Name, m_ForceSubmitTaskFor_cmd_so_vasource_IntervalInSec);
            }
            try
            {
                // Enum.Parse is case-sensitive here, so "getserverstatus" fails; a numeric string
                // such as "99" parses even when no member has that value and then reaches the
                // default case.
                cmd = (PROXYCOMMAND)System.Enum.Parse(typeof(PROXYCOMMAND), strCmd);
            }
            catch (ArgumentException)
            {
                Logger.ErrorFormat(" Unsupport Command : {0}", strCmd);
                return false;
            }
            switch (cmd)
            {
                case PROXYCOMMAND.GETSERVERSTATUS:
                    isCommandHandled = true;
                    Logger.DebugFormat("{0}: ScheID({1}) CommandHandlerTask : {2}", MethodBase.GetCurrentMethod().Name, scheID, PROXYCOMMAND.GETSERVERSTATUS.ToString());
                    CommandServerStatus.CommandServerStatus.CommandServerStatusHandler(dataRow, strConnectionString, scheID);
                    break;
                case PROXYCOMMAND.UPDATECLOUDPROCESSORCOMMAND:
                    isCommandHandled = true;
                    Logger.DebugFormat("{0}: ScheID({1}) CommandHandlerTask : {2}", MethodBase.GetCurrentMethod().Name, scheID, PROXYCOMMAND.UPDATECLOUDPROCESSORCOMMAND.ToString());
                    CommandServerStatus.CommandServerStatus.CommandsCloudProcessorCommand(dataRow, strConnectionString, scheID);
                    break;
                case PROXYCOMMAND.GETDETAILSERVERSTATUS:
                    isCommandHandled = true;
                    Logger.DebugFormat("{0}: ScheID({1}) CommandHandlerTask : {2}", MethodBase.GetCurrentMethod().Name, scheID, PROXYCOMMAND.GETDETAILSERVERSTATUS.ToString());
                    CommandServerStatus.CommandServerStatus.CommandDetailServerStatusHandler(dataRow, strConnectionString, scheID);
                    break;
                case PROXYCOMMAND.GETSOEXCEPTIONLIST:
                    isCommandHandled = true;
                    Logger.DebugFormat("{0}: ScheID({1}) CommandHandlerTask : {2}", MethodBase.GetCurrentMethod().Name, scheID, PROXYCOMMAND.GETSOEXCEPTIONLIST.ToString());
                    CommandServerStatus.CommandServerStatus.CommandSOExceptionListHandler(dataRow, strConnectionString, scheID);
                    break;
                case PROXYCOMMAND.DDESTASK:
                    Logger.DebugFormat("{0}: ScheID({1}) CommandHandlerTask : {2}", MethodBase.GetCurrentMethod().Name, scheID, PROXYCOMMAND.DDESTASK.ToString());
                    CommandServerStatus.CommandServerStatus.CommandDDESTaskHandler(dataRow, strConnectionString, scheID);
                    isCommandHandled = true;
                    break;
                case PROXYCOMMAND.SUBSCRIPTIONTASK:
                    Logger.DebugFormat("{0}: ScheID({1}) CommandHandlerTask : {2}", MethodBase.GetCurrentMethod().Name, scheID, PROXYCOMMAND.SUBSCRIPTIONTASK.ToString());
                    CommandServerStatus.CommandServerStatus.CommandSOSubscriptionTaskHandler(dataRow, strConnectionString, scheID);
                    isCommandHandled = true;
                    break;
                case PROXYCOMMAND.UPDATEVASOURCE:
                    {
                        //send the task only in the following conditions:
                        //   first time or in past m_ForceSubmitTaskFor_cmd_so_vasource secs, or there is notify in MQ.
                        bool isNeedUpdateFilescanHeurGeneralVaSource = IsNewVASourceNotifyExist();
                        // Example with a 600-second interval and a last run at 10:00:00: at
                        // 10:09:59 only 599 seconds have passed, so the handler runs only if a
                        // notification was found; at 10:10:00 it runs. The queue has already been
                        // drained above in either case.
                        if (((m_LastCallTimeFor_cmd_so_vasource == DateTime.MinValue) || (DateTime.Now.Subtract(m_LastCallTimeFor_cmd_so_vasource).TotalSeconds >= m_ForceSubmitTaskFor_cmd_so_vasource_IntervalInSec)) || isNeedUpdateFilescanHeurGeneralVaSource)
                        {
                            Logger.DebugFormat("{0}: ScheID({1}) CommandHandlerTask : {2}, m_LastCallTimeFor_cmd_so_vasource: {3}, IsNewVASourceNotifyExist:{4}", MethodBase.GetCurrentMethod().Name, scheID, PROXYCOMMAND.UPDATEVASOURCE.ToString(), m_LastCallTimeFor_cmd_so_vasource, isNeedUpdateFilescanHeurGeneralVaSource);
                            CommandServerStatus.CommandServerStatus.CommandSOVASourceTaskHandler(dataRow, strConnectionString, scheID);
                            // Set only after the handler returns; if the handler throws, the
                            // timestamp stays old and the next call tries again.
                            m_LastCallTimeFor_cmd_so_vasource = DateTime.Now;
                        }
                        // Reported as handled even when the throttle skipped the handler.
                        isCommandHandled = true;
                        break;
                    }
                case PROXYCOMMAND.DWELLTIMERETROSCAN:
                    Logger.DebugFormat("{0}: ScheID({1}) CommandHandlerTask : {2}", MethodBase.GetCurrentMethod().Name, scheID, PROXYCOMMAND.DWELLTIMERETROSCAN.ToString());
                    CommandInternalTask.CommandInternalTask.DwellTimeRetroScanTaskHandler(dataRow, strConnectionString, scheID);
                    isCommandHandled = true;
                    break;
                case PROXYCOMMAND.INVENTORYDDESRETROSCAN:
                    Logger.DebugFormat("{0}: ScheID({1}) CommandHandlerTask : {2}", MethodBase.GetCurrentMethod().Name, scheID, PROXYCOMMAND.INVENTORYDDESRETROSCAN.ToString());
                    CommandInternalTask.CommandInternalTask.InventroyDDESRetroScanTaskHandler(dataRow, strConnectionString, scheID);
                    isCommandHandled = true;
                    break;
                case PROXYCOMMAND.PING_IISKEEPALIVE:
                    Logger.DebugFormat("{0}: ScheID({1}) CommandHandlerTask : {2}", MethodBase.GetCurrentMethod().Name, scheID, PROXYCOMMAND.PING_IISKEEPALIVE.ToString());
                    InternalTask.IISKeepAliveScheduleTask iisKeepAliveSche = new InternalTask.IISKeepAliveScheduleTask();
                    iisKeepAliveSche.KeepAlive();
                    isCommandHandled = true;
                    break;
                // Reached by numeric values with no matching case and by enum members without a
                // branch; the method then returns false.
                default:
                    Logger.ErrorFormat(" Unsupport Command : {0}", strCmd);
                    break;
            }
            return isCommandHandled;
        }

        //if there’s new VA source notification queueing in the MQ, it means there’s new VA source is ready.
        private static bool IsNewVASourceNotifyExist()
        {
            // Empties the queue and returns true only when the first message received has a
            // non-empty body.
            bool isNewVASourceNotifyExist = false;

            try
            {
                //periodcally check if MQ contains new entries to trigger FILESCAN_HEUR_GENERAL VA source update
                //while mm updates VA sources, it may cause change of message sequence in MQ, so, we have to receive all messages to keep FILESCAN_HEUR_GENERAL_VA_SOURCE update task  
                string strTempMessage = String.Empty;
                
                //A receive timeout raises MessageQueueException with MessageQueueErrorCode.IOTimeout,
                //so catch this exception and set the message to an empty string.
                try
                {
                    // Blocks for up to m_MQRecvTimeoutInSec seconds when the queue is empty.
                    strTempMessage = m_CmdSOVASource_MQ.Receive(new TimeSpan(0, 0, m_MQRecvTimeoutInSec)).Body.ToString() ;
                }
                catch (MessageQueueException mqEx)
                {
                    if (mqEx.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                    {
                        strTempMessage = string.Empty;
                    }
                    else
                    {
                        // Any other queue error goes to the outer catch, which returns false;
                        // messages received before the error have already been removed from the
                        // queue.
                        throw;
                    }
                }
                
                //if the queue is not empty and the received command is not empty, it means there's notification exist. 
                if (String.IsNullOrEmpty(strTempMessage) == false)
                    isNewVASourceNotifyExist = true;

                // The loop stops at the first timeout or at a message with an empty body; in the
                // second case the remaining messages stay queued until the next call.
                while (!(String.IsNullOrEmpty(strTempMessage)))
                {
                    Logger.DebugFormat("IsNewVASourceNotifyExist: Got Cmd_SO_VASource Notify by action={0}.", strTempMessage);
                    //get next message 
                    try
                    {
                        strTempMessage = m_CmdSOVASource_MQ.Receive(new TimeSpan(0, 0, m_MQRecvTimeoutInSec)).Body.ToString();
                    }
                    catch (MessageQueueException mqEx)
                    {
                        if (mqEx.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                        {
                            strTempMessage = string.Empty;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.ErrorFormat("IsNewVASourceNotifyExist: Exception={0}", e.ToString());
                isNewVASourceNotifyExist = false;
            }

            return isNewVASourceNotifyExist;
        }
        #endregion
    }
}
