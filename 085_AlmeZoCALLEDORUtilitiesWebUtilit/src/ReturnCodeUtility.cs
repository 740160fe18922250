/*
 * Builds the Meta block attached to every command-tracking response from a single error enum
 * value, so callers never set Result, ErrorCode or ErrorMsg themselves.
 */
using log4net;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommandTrackingUtility.DataModels;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICommandTrackingUtility
{
    public class ReturnCodeUtility
    {
        private static readonly ILog m_log = LogManager.GetLogger(typeof(ReturnCodeUtility));

        static private readonly string TRUE = "1";
        static private readonly string FALSE = "0";

        /// <summary>
        /// Only Success yields Result "1" and "Success"; every other value gives "0" and "Failed".
        /// ErrorCode always holds the enum's integer value, including for Success.
        /// </summary>
        public static GeneralMeta CreateMeta(CommandTrackingGenericError nErrorCode)
        {
            // Result
            GeneralMeta meta = new GeneralMeta();
            if (nErrorCode == CommandTrackingGenericError.Success)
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
