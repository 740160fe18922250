/*
 * Seven lowercase control names, implicitly numbered 0 to 6 in declared order.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIEventNotificationSettingsUtility
{
    public enum EventNotificationSettingsComponentType
    {
        checkbox,
        textbox,
        select,
        textlist,
        textarea,
        radiobutton,
        tooltip,
    }
}
