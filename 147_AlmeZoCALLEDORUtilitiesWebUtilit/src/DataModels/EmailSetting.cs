/*
 * Email channel setting: the base flags plus subject and message template strings.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIEventNotificationSettingsUtility.DataModels
{
    public class EmailSetting: BasicNotifySetting
    {
        public string SubjectTemplate { get; set; }
        public string MessageTemplate { get; set; }
    }
}
