// Written from its callers (ADEDetectionUtil, 129 mail sweeping, 132 scan schedules): Unix-time
// conversions; a time zone is an offset in minutes from UTC.
using System;
using System.Globalization;
using Core.Common.CommonDefinition.Error;
using Core.Utility.BaseUtil.SqlDao;
using Core.Utility.CommandUtil.Util.Interface;

namespace Core.Utility.CommandUtil.Util
{
    public class DatetimeUtil : IDatetimeUtil
    {
        private static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public long Datetime2UtcTimestamp(int year, int month, int day, int hour, int min, int seconds, int timezone)
        {
            return Datetime2UtcTimestamp(year, month, day, hour, min, seconds) - timezone * 60L;
        }

        public long Datetime2UtcTimestamp(int year, int month, int day, int hour, int min, int seconds)
        {
            return (long)(new DateTime(year, month, day, hour, min, seconds, DateTimeKind.Utc) - s_epoch).TotalSeconds;
        }

        public DateTime UtcTimestamp2Datetime(long timeStamp)
        {
            return s_epoch.AddSeconds(timeStamp);
        }

        public int GetDBTimestamp()
        {
            using (DatetimeDao dao = new DatetimeDao())
            {
                CMEFErrorCode err = dao.GetDBTimestamp(out int timestamp);
                if (CMEFErrorResult.IsFailed(err))
                {
                    throw new BaseApiError(err, "Failed to get the DB timestamp");
                }
                return timestamp;
            }
        }

        public long IsoStringToTimestamp(string iso)
        {
            DateTime time = DateTime.Parse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            return (long)(time - s_epoch).TotalSeconds;
        }

        /// <summary>The time as written by the agent, with its zone: "yyyy-MM-dd HH:mm:ss UTC+hh:mm".</summary>
        public string GetDatatimeStringFromTimeAndTimeZone(DateTime time, int timeZone)
        {
            TimeSpan offset = TimeSpan.FromMinutes(timeZone);
            return string.Format("{0:yyyy-MM-dd HH:mm:ss} UTC{1}{2:hh\\:mm}", time, offset < TimeSpan.Zero ? "-" : "+", offset);
        }
    }
}
