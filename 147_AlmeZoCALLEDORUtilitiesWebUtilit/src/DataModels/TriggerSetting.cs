/*
 * Base flags plus a full path and a parameter, both plain strings.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIEventNotificationSettingsUtility.DataModels
{
    public class TriggerSetting : BasicNotifySetting
    {
        public string FullPath { get; set; }
        public string Parameter { get; set; }
    }
}
