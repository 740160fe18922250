namespace Core.Utility.CommandUtil.Util.Interface
{
    using System;

    public interface IDatetimeUtil
    {
        /// <summary>
        /// The timezone argument is applied to the given local fields; the overload without it
        /// takes no offset.
        /// </summary>
        long Datetime2UtcTimestamp(int year, int month, int day, int hour, int min, int seconds, int timezone);

        long Datetime2UtcTimestamp(int year, int month, int day, int hour, int min, int seconds);

        /// <summary>
        /// Convert utc timestamp from senconds to datetime
        /// </summary>
        /// <param name="timeStamp">timestamp</param>
        /// <returns>Datetime</returns>
        DateTime UtcTimestamp2Datetime(long timeStamp);

        /// <summary>
        /// Get datetime info from database
        /// </summary>
        /// <returns>timestamp</returns>
        int GetDBTimestamp();

        /// <summary>
        /// Parses an ISO date string into a timestamp.
        /// </summary>
        long IsoStringToTimestamp(string iso);
    }
}
