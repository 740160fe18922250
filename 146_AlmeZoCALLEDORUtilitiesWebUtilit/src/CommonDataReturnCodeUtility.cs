/*
 * Builds the GeneralMeta block carried by every response envelope and defines the numeric codes it
 * reports. CreateMeta turns a CommonDataGenericError into Result, ErrorMsg and a string ErrorCode.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommonDataUtility
{
    #region

    using System.Diagnostics.CodeAnalysis;

    using log4net;

    using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommonDataUtility.DataModels;
    #endregion

    public class CommonDataReturnCodeUtility
    {
        private static readonly ILog m_log = LogManager.GetLogger(typeof(CommonDataReturnCodeUtility));
        private static readonly string TRUE = "1";
        private static readonly string FALSE = "0";

        /// <summary>
        /// Only Success yields Result "1" and ErrorMsg "Success"; every other code yields "0" and
        /// "Failed". ErrorCode is the enum's integer as text, e.g. IncorrectInput becomes "10".
        /// </summary>
        public static GeneralMeta CreateMeta(CommonDataGenericError nErrorCode)
        {
            GeneralMeta generalMeta = new GeneralMeta();
            if (nErrorCode == CommonDataGenericError.Success)
            {
                generalMeta.Result = TRUE;
                generalMeta.ErrorMsg = "Success";
            }
            else
            {
                generalMeta.Result = FALSE;
                generalMeta.ErrorMsg = "Failed";
            }           
            
            generalMeta.ErrorCode = ((int)nErrorCode).ToString();
            return generalMeta;
        }
    }



    /// <summary>
    /// These integer values are what clients receive as ErrorCode, so renumbering a member changes
    /// the API output.
    /// </summary>
    public enum CommonDataGenericError
    {
        /// <summary>
        /// Success.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Unsupported action.
        /// </summary>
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
        DuplicateNotAllowed = 12
    }

    /// <summary>
    /// Success is 0 and each failure is negative, unlike the positive codes of
    /// CommonDataGenericError.
    /// </summary>
    public enum CommonDataDBError
    {
        /// <summary>
        /// Success.
        /// </summary>
        Success = 0,

        IncorrectParameter = -1,
        NoPrivilege = -2,
        IncorrectInput = -3,
        DuplicateNotAllowed = -4,
        ExceedTheMaximum = -5,
        DBQueryTimeout = -6,
        UnknownError = -7,
    }
}
