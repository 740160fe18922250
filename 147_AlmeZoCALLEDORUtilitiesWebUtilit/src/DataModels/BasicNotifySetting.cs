/*
 * Two on/off flags, inherited by the email, NTEvent and trigger settings.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIEventNotificationSettingsUtility.DataModels
{
    public class BasicNotifySetting
    {
        public bool Enabled { get; set; }
        public bool Hide { get; set; }
    }
}
