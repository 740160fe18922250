/*
 * Runs a chain of job steps whenever its schedule notifies it. The constructor subscribes OnNotify
 * to the schedule. OnNotify calls Run, and Run invokes the step keyed by StartStepID; that step
 * passes control along the chain and returns the chain's final result. The schedule-control
 * methods set or clear a stopped flag, and Run checks that flag first.
 */
using log4net;
using System;
using AlmeZo.CALLEDOR.Utilities;

namespace AlmeZo.CALLEDOR.JobEngine
{
    /// <summary>
    /// Represents a job to be run
    /// </summary>
    public class CALLEDORJob : ITMCMJob, IObserver
    {
        #region Constructors and Destructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="jobSteps">Step Collection</param>
        /// <param name="schedule">Schedule for when the job is to be run</param>
        public CALLEDORJob(CALLEDORJobStepCollection jobSteps, CALLEDORSchedule schedule)
        {
            this.m_jobSteps = jobSteps;
            this.m_schedule = schedule;
            // Every notification from this schedule now reaches OnNotify; m_stopped starts out
            // false.
            this.m_schedule.NotifyObserverHandler += new NotifyObserverHandler(OnNotify);
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the Job Steps
        /// </summary>
        public CALLEDORJobStepCollection CALLEDORJobCollection
        {
            get { return this.m_jobSteps; }
        }

        /// <summary>
        /// Gets/sets the identifier of the step the job starts with.
        /// </summary>
        public int StartStepID
        {
            get { return this.m_startID; }
            set { this.m_startID = value; }
        }

        /// <summary>
        /// Gets/sets the name of the job.
        /// </summary>
        public string Name
        {
            get { return this.m_name; }
            set { this.m_name = value; }
        }

        /// <summary>
        /// Gets the schedule instance
        /// </summary>
        public CALLEDORSchedule Schedule
        {
            get { return m_schedule; }
        }

        #endregion

        #region Schedule control

        public void ScheduleRun()
        {
            // Clearing the flag first lets the schedule's notifications pass the check in Run;
            // Recycled is reset before Start too.
            this.m_stopped = false;
            m_schedule.Recycled = false;
            m_schedule.Start();

            WriteLogWithFormat(LogLevel.INFO, "Scheduled job {0} started.", this.m_name);
        }

        public void ScheduleRunAtOnce()
        {
            this.m_stopped = false;
            m_schedule.Recycled = false;
            m_schedule.StartAtOnce();
            WriteLogWithFormat(LogLevel.INFO, "Scheduled job {0} started.", this.m_name);
        }

        public void ScheduleStop()
        {
            // Setting the flag before Kill makes Run skip any notification that still arrives.
            this.m_stopped = true;
            m_schedule.Kill();

            WriteLogWithFormat(LogLevel.INFO, "Scheduled job {0} killed.", this.m_name);
        }
        #endregion

        #region IObserver Members

        /// <summary>
        /// Keeps exceptions from Run away from the schedule that raised the event; a false result
        /// is logged as WARN and an exception as ERROR.
        /// </summary>
        public void OnNotify(object sender)
        {
            try
            {
                if (this.Run() == true)
                {
                    WriteLogWithFormat(LogLevel.INFO, "Scheduled job {0} is run successfully.", this.m_name);
                }
                else
                {
                    WriteLogWithFormat(LogLevel.WARN, "Scheduled job {0} is run unsuccessfully.", this.m_name);
                }
            }
            catch (Exception ex)
            {
                WriteLogWithFormat(LogLevel.ERROR, "Exception {0} running scheduled job: " + this.m_name, ex);
            }
        }

        #endregion

        #region ITMCMJobCommand Members

        public bool Run()
        {
            // A stopped job reports true without running any step, so OnNotify then also logs the
            // run as successful.
            if (this.m_stopped)
            {
                WriteLogWithFormat(LogLevel.INFO, "Scheduled job {0} is stopped. Skip invoking.", this.m_name);
                return true;
            }

            CALLEDORJobStep jobStep;
            int startID = this.m_startID;
            if (this.m_jobSteps.TryGetValue(startID, out jobStep))
            {
                // Only the start step is called here; the rest of the chain runs inside this call
                // through the steps' OnSuccess and OnFailure delegates, with null as the state.
                return jobStep.Invoke(null);
            }

            // A start ID with no matching step, e.g. start 5 when the steps are 1 and 2, makes
            // every run return false.
            WriteLogWithFormat(LogLevel.ERROR, "Unable to get step({0}) in scheduled job {1}. Check ScheduleJobSetting.xml",this.m_startID, this.m_name);
            return false;
        }
        #endregion

        #region Private members
        enum LogLevel
        {
            DEBUG,
            INFO,
            WARN,
            ERROR,
            FATAL
        };

        /// <summary>
        /// For the job picked by ShouldLogAsError, any non-ERROR message is logged at ERROR after
        /// an extra line naming its intended level, so one INFO message becomes two ERROR lines.
        /// </summary>
        void WriteLogWithFormat(LogLevel useLogLevel, string format, params object[] args)
        {
            if (useLogLevel != JobEngine.CALLEDORJob.LogLevel.ERROR && ShouldLogAsError())
            {
                Logger.Instance.ErrorFormat("The following log is meant to be logged as {0}, but switched to ERROR to force logging.", useLogLevel.ToString());
                useLogLevel = LogLevel.ERROR;
            }

            switch (useLogLevel)
            {
                case LogLevel.DEBUG: Logger.Instance.DebugFormat(format, args); break;
                case LogLevel.INFO: Logger.Instance.InfoFormat(format, args); break;
                case LogLevel.WARN: Logger.Instance.WarnFormat(format, args); break;
                case LogLevel.ERROR: Logger.Instance.ErrorFormat(format, args); break;
                case LogLevel.FATAL: Logger.Instance.FatalFormat(format, args); break;
            }
        }

        bool ShouldLogAsError()
        {
            // Case-insensitive match on the full job name.
            if (0 == string.Compare(this.m_name, "Daily Check Rebuild Or ReOrganize Important Indeces Which May Require Long Time", true))
                return true;

            return false;
        }
        #endregion
        #region Fields
        CALLEDORJobStepCollection m_jobSteps;
        int m_startID;
        string m_name = "(anonymous)";
        CALLEDORSchedule m_schedule;
        bool m_stopped = false;
        #endregion

    }
}
