// Written from their callers (EventNotificationSettingsRestfulParam here, 144's HideNotificationMethods):
// an event of the notification settings and the detail kept in its App_Data\EventNotification JSON file.
namespace AlmeZo.Framework.FunctionEvent
{
    /// <summary>The event a request names (no member of it is read by the code).</summary>
    public class Event
    {
    }
}

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIEventNotificationSettingsUtility.DataModels
{
    public class EventDetail
    {
        public RecipientSettings NotifySettings { get; set; }
    }
}
