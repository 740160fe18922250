using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility
{
    /// <summary>
    /// The setting of a syslog event or event group
    /// </summary>
    public class SyslogEventInfo
    {
        /// <summary>
        /// The group ID of the event
        /// </summary>
        [Required(ErrorMessage = "GroupId is required")]
        public SyslogGroupId? GroupId { get; set; }

        /// <summary>
        /// The sub group ID of the event
        /// </summary>
        [Required(ErrorMessage = "SubGroupId is required")]
        public SyslogSubGroupId? SubGroupId { get; set; }

        /// <summary>
        /// The event ID. It is null for a group.
        /// </summary>
        public string EventId { get; set; }

        /// <summary>
        /// The flag shows the event is enabled or not.
        /// </summary>
        [Required(ErrorMessage = "Enable is required")]
        public bool? Enable { get; set; }

        /// <summary>
        /// The log formats supported by the event
        /// </summary>
        public List<SyslogFormat> SupportLogFormat { get; set; }

#region "Constructor"
        /// <summary>
        /// This is constructor of SyslogEventInfo.
        /// </summary>
        public SyslogEventInfo()
        {
            // GroupId, SubGroupId and Enable start null so that a value missing from the request
            // fails its Required check.
            GroupId = null;
            SubGroupId = null;
            // A null EventId is what marks this entry as a group; the service sorts entries into
            // GroupList or EventList by this alone.
            EventId = null;
            Enable = null;
            // Starts as an empty list so code can add formats without a null check.
            SupportLogFormat = new List<SyslogFormat>();
        }
#endregion
    }
}
