/*
 * Turns a count of milliseconds since 1970-01-01 UTC into a DateTime.
 */
using System;


namespace AlmeZo.CALLEDOR.iVP.CommonUtil
{
    public class DateTimeUtil
    {
        public static DateTime ToDateTime(long l)
        {
            // A millisecond is 10000 ticks, so 1000 gives 00:00:01. The result's Kind is
            // Unspecified, not Utc.
            DateTime date = new System.DateTime(new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).Ticks + l * 10000);
            return date;
        }
    }
}
