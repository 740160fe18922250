/*
 * One scheduled run's fields: interval, day and time parts as unchecked ints, times as strings.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class KPISchedule
    {
        public int ScheduledIndex;
        public int EnterpriseIndex;
        public int WidgetId;
        public int IntervalType;
        /// <summary>
        /// Inside this class the name DayOfWeek means this int field, not System.DayOfWeek.
        /// </summary>
        public int DayOfWeek;
        public int DayOfMonth;
        public int Hour;
        public int Minute;
        public int Status;
        public string LastDoneTime;
        public string NextExecutionTime;
        public string ModTimestamp;
    }
}
