/*
 * Status codes with explicit values 0 to 11, with Success as 0.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIEventNotificationSettingsUtility
{
    public enum EventNotificationSettingsGenericError
    {
        /// <summary>
        /// Explicit numbers keep each code's value fixed even if members are reordered or inserted.
        /// </summary>
        Success = 0,
        UnSupportAction = 1,
        UnknownError = 2,
        XMLError = 3,
        DBError = 4,
        DBException = 5,
        SystemInternalException = 6,
        IncorrectParameter = 7,
        DataNotFound = 8,
        SessionTimeout = 9,
        NoPrivilege = 10,
        ExceedTheMaximum = 11, //maximum setting number exceeded
    }
}
