/*
 * Base flags plus a single message template, with no subject.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIEventNotificationSettingsUtility.DataModels
{
    public class NTEventSetting : BasicNotifySetting
    {
        public string MessageTemplate { get; set; }
    }
}
