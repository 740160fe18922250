namespace Core.Common.CommonDefinition.Error
{
    public class CMEFErrorResult
    {
        /// <summary>
        /// To test whether error code is succeed or not
        /// </summary>
        /// <param name="error"></param>
        /// <returns>true: success, false: error</returns>
        public static bool IsSucceed(CMEFErrorCode error)
        {
            if (error == CMEFErrorCode.CMEF_S_SUCCESS) return true;
            return false;
        }

        /// <summary>
        /// To test whether error code is succeed or not
        /// </summary>
        /// <param name="error"></param>
        /// <returns>true: error, false: success</returns>
        public static bool IsFailed(CMEFErrorCode error)
        {
            return !IsSucceed(error);
        }

        /// <summary>
        /// To test whether error code is no result or not
        /// </summary>
        /// <param name="error"></param>
        /// <returns>true: No result, false: other status</returns>
        public static bool IsNoResult(CMEFErrorCode error)
        {
            if (error == CMEFErrorCode.CMEF_E_SQL_NO_RESULT) return true;
            return false;
        }
    }

    /// <summary>Written from its callers (125 NotificationDao): CMEFErrorResult.IsSucceed as an extension.</summary>
    public static class CMEFErrorCodeExtensions
    {
        public static bool IsSucceed(this CMEFErrorCode error)
        {
            return CMEFErrorResult.IsSucceed(error);
        }
    }
}
