/*
 * Turns a GenericError into the Meta block that every GeneralResponse carries: Result "1" with
 * "Success" for Success, "0" with "Failed" for any other value, and the numeric code as a string.
 */
using System;
using log4net;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIDebugPageUtility.DataModels;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIDebugPageUtility
{
    /// <summary>
    /// Values count up from 0 in declaration order, so SystemInternalException is 5; reordering or
    /// inserting members changes the codes that clients receive.
    /// </summary>
    public enum GenericError
    {
        Success = 0,
        UnSupportAction,
        UnknownError,
        DBError,
        DBException,
        SystemInternalException,
        IncorrectParameter,
        DataNotFound,
        SessionTimeout,
        NoPrivilege,
        IncorrectInput,
        ExceedTheMaximum,
        DuplicateNotAllowed
    }

    public class ReturnCodeUtility
    {
        static ILog m_log = LogManager.GetLogger(typeof(ReturnCodeUtility));

        private static readonly String TRUE = "1";
        private static readonly String FALSE = "0";

        //Return Code definition
        public static GeneralMeta CreateMeta(GenericError nErrorCode)
        {
            GeneralMeta meta = new GeneralMeta();

            if (nErrorCode == GenericError.Success)
            {
                meta.Result = ReturnCodeUtility.TRUE;
                meta.ErrorMsg = "Success";
            }
            else
            {
                meta.Result = ReturnCodeUtility.FALSE;
                meta.ErrorMsg = "Failed";
            }

            // For example, SystemInternalException gives ErrorCode "5".
            meta.ErrorCode = ((int)nErrorCode).ToString();

            return meta;
        }
    }
}
