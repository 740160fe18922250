using System.ComponentModel.DataAnnotations;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility
{
    /// <summary>
    /// The schedule time at which syslog messages are forwarded.
    /// </summary>
    public class ScheduleFrequency
    {
        /// <summary>
        /// Hour of the schedule
        /// </summary>
        [Required(ErrorMessage = "Hour is required")]
        public int? Hour { get; set; }

        /// <summary>
        /// Minute of the schedule
        /// </summary>
        [Required(ErrorMessage = "Minute is required")]
        public int? Minute { get; set; }

#region "Constructor"
        /// <summary>
        /// This is constructor of ScheduleFrequency.
        /// </summary>
        public ScheduleFrequency()
        {
            // Both start null so that a request leaving out Hour or Minute fails its Required
            // check instead of quietly scheduling at zero.
            Hour = null;
            Minute = null;
        }
#endregion
    }
}
