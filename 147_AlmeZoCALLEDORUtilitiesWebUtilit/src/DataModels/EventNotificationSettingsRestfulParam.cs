/*
 * Pairs a category string with an Event object; both are plain settable properties.
 */
using AlmeZo.Framework.FunctionEvent;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIEventNotificationSettingsUtility.DataModels
{
    public class EventNotificationSettingsRestfulParam
    {
        public string Category { get; set; }
        public Event Event { get; set; }
    }
}
