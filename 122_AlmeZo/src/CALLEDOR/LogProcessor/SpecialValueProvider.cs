using System;


namespace AlmeZo.CALLEDOR.LogProcessor
{
    /// <summary>
    /// Class for providing special value support in XML file.
    /// The integration of "SpecialValueProvider:GetValue" with "ValueCommand"
    /// provide a flexible gurnteer to extend this solution.
    /// </summary>
    internal class SpecialValueProvider
    {
        /// <summary>
        /// Names that do not start with "$" are returned as literal values. An unknown "$" name
        /// throws NotSupportedException, and a null name fails at StartsWith.
        /// </summary>
        public static object GetValue(string name, ICommandArgs args)
        {
            if (!name.StartsWith("$"))
            {
                return name;
            }

            switch (name)
            {
                // Local _log.logReceivedTime
                case "$LocalTime":
                    return DateTime.Now;

                // UTC _log.logReceivedTime
                case "$UTCTime":
                    return DateTime.Now.ToUniversalTime();

                // _log.logTimeZone 
                case "$LocalTimeZoneInMin":
                    // Negated offset, in minutes: UTC+8 gives -480 and UTC-5 gives 300. The result
                    // is a double.
                    return System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes * -1;
                // _log.logDaylightSaving
                case "$LocalDaylightSavingMin":
                    // Daylight shift of the current year's rule, for example 60 for a one-hour
                    // shift.
                    return System.TimeZone.CurrentTimeZone.GetDaylightChanges(DateTime.Now.Year).Delta.TotalMinutes;

                case "$NewTUID":
                    return Tuid.NewTUID().ToString();

                case "$NewSequentialTUIDForString":
                    return Tuid.NewSequentialTUIDForString().ToString();

                // sequential guid generation
                case "$NewSequentialGUIDForString":
                    // "D" format is 32 hex digits in hyphen-separated groups, without braces.
                    return SequentialGUIDGenerator.NewSequentialGUIDForString().ToString("D");
                case "$NewSequentialGUIDForUniqueIdentifier":
                    return SequentialGUIDGenerator.NewSequentialGUIDForUniqueIdentifier().ToString("D");

                case "$NewGUID":
                    return Guid.NewGuid().ToString("D");

                // Local _log.logReceivedTime
                case "$ArrivedTimeLocal":
                    return GetMsgArrivedTime(args);

                // UTC _log.logReceivedTime
                case "$ArrivedTimeUTC":
                    return GetMsgArrivedTime(args).ToUniversalTime();

                case "$CMGUID":
                    return CALLEDORInfo.GUID.ToString();
                default:
                    throw new NotSupportedException("Special value '" + name + "' is not supported.");
            }
        }

        /// <summary>
        /// Returns the arrived time of the message, or the current time if unavailable.
        /// </summary>
        private static DateTime GetMsgArrivedTime(ICommandArgs args)
        {
            // Any failure reading the arrival time falls back to local now. This covers a null
            // args, a null message, or a property that was not received.
            try
            {
                return args.MQMessage.ArrivedTime;
            }
            catch
            {
                return DateTime.Now;
            }
        }
    } // end class
}
