/*
 * Defines two sets of numeric codes, negative ones for database results and non-negative ones for
 * responses. It also turns a ContactGroupsGenericError into the GeneralMeta that every response
 * carries. Only Success yields Result "1"; any other code yields "0" with the message "Failed".
 */
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIContactGroupsUtility.DataModels;
using log4net;


namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIContactGroupsUtility
{
    /// <summary>
    /// Zero means success and negative values mean failures, kept apart from the positive generic
    /// codes below.
    /// </summary>
    public enum ContactGroupsDBError
    {
        Success = 0,
        IncorrectParameter = -1,
        NoPrivilege = -2,
        IncorrectInput = -3,
        DuplicateNotAllowed = -4,
        ExceedTheMaximum = -5,
        DBQueryTimeout = -6,
        UnknownError = -7
    };

    public enum ContactGroupsGenericError
    {
        Success = 0,
        UnSupportAction = 1,
        UnknownError = 2,
        DBError = 3,
        DBException = 4,
        SystemInternalException = 5,
        IncorrectParameter = 6,
        DataNotFound = 7,
        SessionTimeout = 8,
        NoPrivilege = 9,
        IncorrectInput = 10,
        ExceedTheMaximum = 11,
        DuplicateNotAllowed = 12,
    }

    /// <summary>
    /// General return code function
    /// </summary>
    public class ContactGroupsReturnCodeUtility
    {
        private static readonly ILog m_log = LogManager.GetLogger(typeof(ContactGroupsReturnCodeUtility));
        private static readonly string TRUE = "1";
        private static readonly string FALSE = "0";

        /// <summary>
        /// ErrorCode holds the enum's integer as text. For example, DataNotFound gives Result "0",
        /// ErrorMsg "Failed" and ErrorCode "7".
        /// </summary>
        public static GeneralMeta CreateMeta(ContactGroupsGenericError nErrorCode)
        {
            GeneralMeta meta = new GeneralMeta();

            if ((int)nErrorCode == (int)ContactGroupsGenericError.Success)
            {
                meta.Result = TRUE;
                meta.ErrorMsg = "Success";
            }
            else
            {
                meta.Result = FALSE;
                meta.ErrorMsg = "Failed";
            }

            meta.ErrorCode = ((int)nErrorCode).ToString();

            return meta;
        }
    }
}
