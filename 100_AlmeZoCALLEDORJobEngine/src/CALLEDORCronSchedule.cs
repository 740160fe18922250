/*
 * Schedule that fires at the next time matching a cron expression, parsed with NCrontab; it
 * replaces the base class's daily-time logic in innerStart.
 */
using System;
using NCrontab;

namespace AlmeZo.CALLEDOR.JobEngine
{
    public class CALLEDORCronSchedule : CALLEDORSchedule
    {
        private readonly string m_cronExp;

        public CALLEDORCronSchedule(string cronExp) : base(TimeSpan.Zero)
        {
            m_cronExp = cronExp;
        }

        protected override bool innerStart()
        {
            if (m_cronExp == null)
            {
                return false;
            }

            var nextTime = DateTime.Now;
            var targetTime = CrontabSchedule.Parse(m_cronExp).GetNextOccurrence(nextTime);
            var nIntervalMs = (targetTime - nextTime).TotalMilliseconds;
            m_IntervalExccedIntMax = false;

            // Timer intervals cannot exceed Int32.MaxValue ms (about 24.8 days). For a later
            // target the timer waits that long, the flag makes that elapse skip notification, and
            // the restart recomputes from the new current time.
            if (nIntervalMs >= Int32.MaxValue)
            {
                m_IntervalExccedIntMax = true;
                Logger.Instance.DebugFormat("[IntervalExceedIntMax] now:{0}, targetTime:{1}, nIntervalMs={2}", nextTime, targetTime, nIntervalMs);
                nIntervalMs = Int32.MaxValue;
            }

            m_sysTimer.Interval = nIntervalMs;
            m_sysTimer.Start();
            return true;
        }
    }
}
