/*
 * One submitted run of a report, covering the report's identity, enterprise, parameters, schedule
 * index, recipients, timestamps, status, error text, file length and category.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class VelnenorSubmittedReport
    {
        public int ReportIndex;
        public int ReportTag;
        public int ReportVersion;
        public String ReportName;
        public String ReportDescription;
        public int SubmittedReportIndex;
        public int EnterpriseIndex;
        public String ReportParameters;
        public int ScheduledIndex;
        public String RecipientEmails;
        /// <summary>
        /// All four timestamps are plain strings, so any parsing or format is left to the code that
        /// reads or writes them.
        /// </summary>
        public String LastRunDateTime;
        public String StartedTimestamp;
        public String FinishedTimestamp;
        public String SubmittedTimestamp;
        public int Status;
        public String ErrorStatus;
        /// <summary>
        /// Stored as an int, so values above Int32.MaxValue cannot be held.
        /// </summary>
        public int FileLength;
        public int Category;
    }
}
