/*
 * Fires at a fixed time of day once every days_ days: today's time if it is still ahead, otherwise
 * that time days_ days later.
 */
using System;

namespace AlmeZo.CALLEDOR.JobEngine
{
    public class CALLEDORSpecificSchedule : CALLEDORSchedule
    {
        private int days_;

        /// <summary>
        /// The interval passed to the base is about minus days days, and this class's innerStart
        /// never reads it. The base constructor parses specificTime, so m_specificTime is always
        /// set here.
        /// </summary>
        public CALLEDORSpecificSchedule(string specificTime, int days) : base(DateTime.Now - DateTime.Now.AddDays(days), specificTime)
        {
            days_ = days;
        }

        protected override bool innerStart()
        {
            if (m_specificTime != null)
            {
                //on-time run
                DateTime objTime = DateTime.Now;
                DateTime objSpecTime = new DateTime(objTime.Year, objTime.Month, objTime.Day, m_specificTime[0], m_specificTime[1], m_specificTime[2]);
                // Each Elapsed calls Start at the firing moment, so the count restarts then: with
                // days 5, a run at 8/20 07:00 schedules 8/25 07:00.
                if (objTime >= objSpecTime)
                {
                    /* example
                     *      - today time 8/15 18:00:00
                     *      - old target time 8/15 07:00:00
                     *      - days 5
                     *      -> new target time 8/20 07:00:00
                     */
                    objSpecTime = objSpecTime.AddDays(days_);
                }

                m_sysTimer.Interval = (objSpecTime - objTime).TotalMilliseconds;
                m_sysTimer.Start();
                return true;
            }

            return false;
        }
    }
}
