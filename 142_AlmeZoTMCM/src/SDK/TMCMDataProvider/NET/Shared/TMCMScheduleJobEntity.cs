namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    /// <summary>
    /// Describes a scheduled call: the package and the command it runs, plus a cron expression that
    /// sets when it runs.
    /// </summary>
    public class TMCMScheduleJobEntity
    {
        /// <summary>
        /// This is the schedule job description.
        /// </summary>
        public string JobDescription { get; set; }

        /// <summary>
        /// This is represent the user to register this job.
        /// </summary>
        public string CreatorGUID { get; set; }

        /// <summary>
        /// This is the .NET data provider package name to execute.
        /// </summary>
        public string DllName { get; set; }

        /// <summary>
        /// This is the .NET data provider API command to execute.
        /// </summary>
        public string CommandText { get; set; }

        /// <summary>
        /// Cron Expressions
        /// </summary>
        public string CronExpression { get; set; }
    }
}
