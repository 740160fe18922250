/*
 * Runs a single-threaded job loop: the thread that calls Standby blocks until a job or shutdown
 * signal arrives. HereComesTheJob only signals while the worker is waiting, and Stop can interrupt
 * a running job because each task polls IsJobStopped. DoJob runs each enabled task in list order,
 * saves the time of the last success in the INI settings, writes one command-tracking record,
 * resets every task to Waiting and calls the job-done callback. Terminal marks every task for
 * shutdown and ends the loop. The task list object is shared with whoever created the worker.
 */
using System;
using System.Diagnostics;
using System.Threading;

using LogForwarder;
using LogForwarder.Schedule;
using LogForwarder.Config;

using log4net;

using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;




namespace LogForwarder.Task
{
    internal class SimpleWorker
    {
        /// <summary>
        /// Stores the caller's list object, not a copy, so items the caller adds later are run by
        /// the next job.
        /// </summary>
        private TaskList<TaskItem> _taskList = null;

        /// <summary>
        /// Auto-reset events release a single wait and then clear themselves, so each Set is
        /// consumed once.
        /// </summary>
        private AutoResetEvent _doJobEvent = null;
        private AutoResetEvent _stopEvent = null;
        /// <summary>
        /// Manual-reset, so once Terminal sets it, it stays signaled.
        /// </summary>
        private ManualResetEvent _shutdownEvent = null;

        private uint uTriggerTimes = 0;
        /// <summary>
        /// Pending only while the loop is blocked in WaitAny and Triggering otherwise;
        /// HereComesTheJob reads it from the caller's thread.
        /// </summary>
        private SchedulerStatus _status;
        private bool bShutdown = false;

        public SimpleWorker(ref TaskList<TaskItem> taskList)
        {
            _doJobEvent = new AutoResetEvent(false);
            _stopEvent = new AutoResetEvent(false);
            _shutdownEvent = new ManualResetEvent(false);

            _taskList = taskList;
        }

        ~SimpleWorker()
        {
            _jobDone = null;
        }

        public delegate void JobDoneCall();
        private JobDoneCall _jobDone = null;
        /// <summary>
        /// DoJob calls this callback without a null check, so it must be set before the first job
        /// runs.
        /// </summary>
        public void SetJobDoneEvent(JobDoneCall call)
        {
            _jobDone = call;
        }

        // init the worker
        public void Standby()
        {
            // Blocks the calling thread until Terminal has been called and the loop has handled
            // it.
            StateWaitingForJob();
        }

        // get triggering event
        public void HereComesTheJob()
        {
            // A trigger that arrives while a job or shutdown is in progress is dropped, not
            // queued.
            if (SchedulerStatus.Pending != _status)
            {
                _log.Debug("worker is not under pending status, ignore this triggering command.");
                return;
            }

            _log.Debug("worker received a job.");
            _doJobEvent.Set();
        }

        public void Stop()
        {
            _log.Debug("worker action = stop.");
            // If no job is polling, the signal stays set, and the first IsJobStopped call of a
            // later job returns true.
            _stopEvent.Set();
        }

        public void Terminal()
        {
            _log.Debug("worker action = terminal.");
            // if trigger is doing, stop it.
            for (int i = 0; i < _taskList.GetCount(); i++)
            {
                TaskItem task = _taskList[i];
                task.Shutdown = true;
            }

            // Wakes the loop even when it is idle; a running job only finishes once its tasks
            // return.
            _shutdownEvent.Set();
        }


        private void StateWaitingForJob()
        {
            // WaitAny reports the lowest signaled index, so a pending job is run before a shutdown
            // that was signaled at the same time.
            WaitHandle[] _events = new WaitHandle[2];
            _events[0] = _doJobEvent;
            _events[1] = _shutdownEvent;

            while (!bShutdown)
            {
                _status = SchedulerStatus.Pending;
                _log.Debug("worker status = waiting.");

                int index = WaitHandle.WaitAny(_events);

                // Set before the switch so a trigger arriving during the job or during shutdown is
                // ignored.
                _status = SchedulerStatus.Triggering;

                switch (index)
                {
                    case 0: // job event
                        DoJob();
                        break;
                    case 1: // shutdown
                        StateShutdown();
                        break;
                    default:
                        break;
                }
            }
        }

        private void StateShutdown()
        {
            _log.Debug("worker status = shutdown.");

            // The loop exits at its next condition check instead of waiting again.
            bShutdown = true;
        }
        private static readonly ILog _log = LogManager.GetLogger(typeof(SimpleWorker));
        private void DoJob()
        {
            // Cleared when any enabled task fails or lacks its script; group and unknown types
            // leave it true.
            bool bSuccess = true;
            _log.DebugFormat("worker action = doing. task count = {0}", _taskList.GetCount());
            var dtStart = DateTime.Now;
            // MinValue marks that no task succeeded, which skips the INI write below.
            DateTime dtMaxCollectedTime = DateTime.MinValue;
            for (int i = 0; i < _taskList.GetCount(); i++)
            {
                TaskItem task = _taskList[i];
                if (task.Enabled)
                {
                    _log.InfoFormat("doing event: name = {0}, id = {1}, type = {2}.", task.EventInfo.SectionName, task.EventId, task.EventInfo.InfoType);
                    switch (task.EventInfo.InfoType)
                    {
                        case (int)EventType.EVENT_SecurityLog:
                            // When the script file is missing, the task is marked Failed without
                            // running.
                            if (!LogForwarder.Utilities.Utilities.CheckFileExist(task.Script_file))
                            {
                                _log.ErrorFormat("script fule doesn't exist, file = {0}.", task.Script_file);
                                task.Status = TaskStatus.Failed;
                                bSuccess = false;
                            }
                            else
                            {
                                // IsJobStopped is passed so the task can poll for a Stop request
                                // while it runs.
                                if (task.Do(this.IsJobStopped))
                                {
                                    // Holds the clock time after the most recent success, not a
                                    // time taken from the collected logs.
                                    dtMaxCollectedTime = DateTime.UtcNow;
                                    _log.Info("Successfully finish the task for event " + task.EventInfo.SectionName + ".");
                                }
                                else
                                {
                                    task.Status = TaskStatus.Failed;
                                    bSuccess = false;
                                    _log.Error("Failed to finish the task for event " + task.EventInfo.SectionName + ".");
                                }
                            }
                            break;
                        case (int)EventType.EVENT_CUSTOM:
                        case (int)EventType.EVENT_VIRUS:
                        case (int)EventType.EVENT_NETWORKVIRUS:
                        case (int)EventType.EVENT_SYSTEM:
                        case (int)EventType.EVENT_LICENSE:
                            if (!LogForwarder.Utilities.Utilities.CheckFileExist(task.Script_file))
                            {
                                _log.ErrorFormat("script file doesn't exist, file = {0}.", task.Script_file);
                                task.Status = TaskStatus.Failed;
                                bSuccess = false;
                            }
                            else
                            {
                                if (task.Do(this.IsJobStopped))
                                {
                                    dtMaxCollectedTime = DateTime.UtcNow;
                                    _log.Info("Successfully finish the task for event " + task.EventInfo.SectionName + ".");
                                }
                                else
                                {
                                    task.Status = TaskStatus.Failed;
                                    bSuccess = false;
                                    _log.Error("Failed to finish the task for event " + task.EventInfo.SectionName + ".");
                                }
                            }
                            break;
                        case (int)EventType.EVENT_GROUP:
                            _log.Debug("It is Group " + task.EventInfo.SectionName + ". No need to forward logs for a group.");
                            break;
                        default:
                            _log.ErrorFormat("unknown Event type = {0}.", task.EventInfo.InfoType);
                            break;
                    }
                }

                // Checked for every task, even disabled ones; a Stopped task skips the remaining
                // tasks but still lets the save, tracking and reset steps run.
                if (task.Status == TaskStatus.Stopped)
                    break;
            }

            #region Store LastSuccessTime
            if (DateTime.MinValue != dtMaxCollectedTime)
            {
                // Whole seconds since the Unix epoch, truncated by the int cast; a time one day
                // and 30.7 seconds after the epoch stores "86430".
                String storedUTCTime = String.Format("{0}", (int)dtMaxCollectedTime.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
                ConfigINI iniSetting = new ConfigINI();
                iniSetting.SetValue("scheduler", "LastSuccessTime", storedUTCTime);
            }
            #endregion

            // Start and end are local times, used only in the tracking text.
            var dtEnd = DateTime.Now;

            #region update to TMCS Command Tracking
            // Errors in this block are only logged, so the reset and callback below still run.
            try
            {
                StringTableXmlWrapper stringXmlWrapper = null;
                SystemConfigurationXmlWrapper systemConfigXmlWrapper = new SystemConfigurationXmlWrapper();
                systemConfigXmlWrapper.LoadFromFile("");
                string strXMLPath = systemConfigXmlWrapper.GetValueByParameterName("m_strTMS_InstallPath") + "WebUI\\WebApp\\App_Data\\";
                string strLanguage = systemConfigXmlWrapper.GetValueByParameterName("m_strTMS_Language");
                stringXmlWrapper = (StringTableXmlWrapper)XmlResourceManager.GetStringTableResource(strXMLPath + "StringTable.xml", strLanguage);
                // The first task's connection string is used; with an empty list this throws, the
                // exception is logged, and no record is written.
                String connectStr = _taskList[0].DbInfo.Conn_Str;


                CommandTrackingEntity commandTracking = new CommandTrackingEntity();
                commandTracking.MessageID = 11017;
                commandTracking.UserAccessID = string.Empty;

                // The status code depends only on the overall success flag and is converted to the
                // tracking enum.
                var statusCode = bSuccess ? "110" : "990";
                CommandItemTrackingEntity commandItemTime = new CommandItemTrackingEntity();
                commandItemTime.MessageID = 11017;
                commandItemTime.ReceiverID = CALLEDORMachineInfo.GetSystemIDGuid(connectStr);
                commandItemTime.Status = ((CommandItemTrackingStatus)Convert.ToInt32(statusCode));
                commandItemTime.Parameters = string.Empty;
                // Builds the localized success or failure text, a newline, then the start label
                // and time and the end label and time, formatted by string concatenation.
                commandItemTime.ErrorDescription = stringXmlWrapper.GetDisplayNameByID(bSuccess ? "LOGFORWARDER_SEND_LOG_Success" : "LOGFORWARDER_SEND_LOG_Failure", "SLF_PRODUCT_TVCS", "LOGFORWARD_COMMAND_TRACKING") + "\n"
                    + stringXmlWrapper.GetDisplayNameByID("LOGFORWARDER_STARTTIME", "SLF_PRODUCT_TVCS", "LOGFORWARD_COMMAND_TRACKING_UIString") + dtStart + stringXmlWrapper.GetDisplayNameByID("LOGFORWARDER_ENDTIME", "SLF_PRODUCT_TVCS", "LOGFORWARD_COMMAND_TRACKING_UIString") + dtEnd;
                // Add    
                commandTracking.Items.Add(commandItemTime);
                CommandTracking ct = new CommandTracking(connectStr);
                ct.CreateNewCommandTracking(commandTracking);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("{0}: Update Command Tracking Exception: {1}" , System.Reflection.MethodBase.GetCurrentMethod().Name , ex.ToString());
            }
            #endregion

            // Every task is reset, including Failed and Stopped ones, so the next job starts from
            // a clean state.
            for (int i = 0; i < _taskList.GetCount(); i++)
            {
                _taskList[i].Status = TaskStatus.Waiting;
            }

            // reset worker job done, set the state to waiting for job.
            _jobDone();
        }

        public bool IsJobStopped()
        {
            _log.Debug("Check stop Event");
            // Waits up to 10 ms, so each poll adds that delay when no stop is pending; a true
            // result consumes the auto-reset signal.
            if (_stopEvent.WaitOne(10, false))
                return true;
            return false;
        }

    }
}
