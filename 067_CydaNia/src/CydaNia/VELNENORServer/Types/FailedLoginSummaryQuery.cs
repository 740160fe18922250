/*
 * Query inputs: a time range held as strings, message IDs, a starting record and a maximum record
 * count.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class FailedLoginSummaryQuery
    {
        public String StartTimeStamp;
        public String EndTimeStamp;
        public String[] MessageIDs;
        public Int32 StartRecord;
        public Int32 MaxRecord;
    }
}
