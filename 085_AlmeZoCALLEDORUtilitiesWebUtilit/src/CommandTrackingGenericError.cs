using System;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommandTrackingUtility
{
    /// <summary>
    /// The Enum values represent all possible generic errors that could return while calling command tracking APIs
    /// </summary>
    public enum CommandTrackingGenericError
    {
        /// <summary>
        /// Only Success is zero; any other value means the tracking call failed.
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
        /// <summary>
        /// Values are fixed integers, so new errors must take new numbers rather than reuse these.
        /// </summary>
        ExceedTheMaximum = 11
    }
}
