/*
 * Timer-driven subject that calls its subscribed observers each time its schedule comes due. Start
 * first asks innerStart for a schedule, which the base class uses for a daily specific time and
 * subclasses override, and falls back to a fixed interval. Each Elapsed stops the timer, notifies,
 * and calls Start again unless Recycled is set, so every run is re-armed from the current time
 * rather than repeating a fixed period. Kill sets Recycled and stops the timer, which ends the
 * cycle.
 */
using System;
using System.Timers;
using NCrontab;

namespace AlmeZo.CALLEDOR.JobEngine
{
    public class CALLEDORSchedule : ISubject, ITimer, IDisposable
    {
        #region Protected fields

        protected TimeSpan m_interval;
        protected int[] m_specificTime;
        /// <summary>
        /// Set by the cron subclass when its wait was capped; a capped elapse then re-arms without
        /// notifying.
        /// </summary>
        protected bool m_IntervalExccedIntMax;

        #endregion // Protected fields

        #region Private fields

        private object m_lock = new object();
        private NotifyObserverHandler m_notifyObserver;
        private bool m_recycled;
        protected System.Timers.Timer m_sysTimer = new System.Timers.Timer();

        #endregion // Private fields

        #region Constructors

        /// <summary>
        /// specificTime must be H:m:s. Fewer than three parts or non-numeric parts throw, and
        /// building objSpecTime makes out-of-range values such as hour 25 throw here.
        /// </summary>
        public CALLEDORSchedule(TimeSpan interval, string specificTime)
            : this(interval)
        {
            String[] tmpTimeToken = specificTime.Split(':');
            int nHour = int.Parse(tmpTimeToken[0]);
            int nMin = int.Parse(tmpTimeToken[1]);
            int nSec = int.Parse(tmpTimeToken[2]);
            DateTime objTime = DateTime.Now;
            DateTime objSpecTime = new DateTime(objTime.Year, objTime.Month, objTime.Day, nHour, nMin, nSec);

            m_specificTime = new int[] { nHour, nMin, nSec };
        }

        public CALLEDORSchedule(TimeSpan interval)
        {
            m_sysTimer.Elapsed += new ElapsedEventHandler(SysTimer_Elapsed);
            m_interval = interval;
        }

        #endregion //Constructors

        #region Public functions

        public bool Recycled
        {
            get { return m_recycled; }
            set { m_recycled = value; }
        }

        public TimeSpan Interval
        {
            get { return m_interval; }
        }

        public void Dispose()
        {
            m_sysTimer.Dispose();
        }

        public event NotifyObserverHandler NotifyObserverHandler
        {
            add { lock (m_lock) { m_notifyObserver += value; } }	// thread safe
            remove { lock (m_lock) { m_notifyObserver -= value; } }	// thread safe
        }

        /// <summary>
        /// Handlers run synchronously on the caller's thread, which for timer elapses is a
        /// thread-pool thread.
        /// </summary>
        public void NotifyObserver(object sender)
        {
            if (m_notifyObserver != null)
            {
                m_notifyObserver(sender);
            }
        }

        protected virtual bool innerStart()
        {
            if (m_specificTime != null)
            {
                //on-time run every day
                DateTime objTime = DateTime.Now;
                DateTime objSpecTime = new DateTime(objTime.Year, objTime.Month, objTime.Day, m_specificTime[0], m_specificTime[1], m_specificTime[2]);
                // Example with time 08:00:00, a 6-hour interval and now 10:30:00: 9000 s have
                // passed and 9000 % 21600 = 9000, so the target is 10:30 + 6 h - 2.5 h = 14:00; a
                // 24-hour interval gives 08:00 the next day.
                if (objTime > objSpecTime)
                {
                    /* if m_specificTime = 08:00
                     * and objSpecTime is 07:00 2012/03/21
                     * targetTime 2012 / 03 /22 07:00
                     */
                    objSpecTime = objTime + m_interval -
                                  (new TimeSpan(0, 0,
                                                Convert.ToInt32(
                                                                    (objTime - objSpecTime).TotalSeconds %
                                                                    m_interval.TotalSeconds)));
                }
                // Before the daily time, the wait simply runs until today's time.
                m_sysTimer.Interval = (objSpecTime - objTime).TotalMilliseconds;
                m_sysTimer.Start();
                return true;
            }

            return false;
        }

        public void Start()
        {
            if (innerStart() == false)
            {
                //normal run
                m_sysTimer.Interval = m_interval.TotalMilliseconds;
                m_sysTimer.Start();
            }
        }

        /// <summary>
        /// Same as Start, except that schedules without a specific time first fire after 5 seconds
        /// instead of a full interval.
        /// </summary>
        public void StartAtOnce()
        {
            if (innerStart() == false)
            {
                //query on demand
                m_sysTimer.Interval = new TimeSpan(0, 0, 5).TotalMilliseconds;
                m_sysTimer.Start();
            }
        }

        public void Stop()
        {
            m_sysTimer.Stop();
        }

        public void Kill()
        {
            this.Recycled = true;
            this.Stop();
        }

        /// <summary>
        /// Bypasses innerStart for the next firing only. Later restarts from Elapsed go through
        /// Start, where a specific time still takes precedence and the new interval only sets its
        /// spacing.
        /// </summary>
        public void Restart(TimeSpan interval)
        {
            m_interval = interval;
            m_sysTimer.Interval = m_interval.TotalMilliseconds;
            m_sysTimer.Start();
        }
        #endregion // Public functions

        #region Events
        private void SysTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first keeps the auto-resetting timer from raising another Elapsed while
            // observers run.
            m_sysTimer.Stop();
            if (!m_IntervalExccedIntMax)
            {
                NotifyObserver(sender);
            }

            if (!this.Recycled)
            {
                this.Start();
            }
        }
        #endregion
    }
}
