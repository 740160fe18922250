/*
 * Builds the GeneralMeta outcome block that TwoFactorAuthResource attaches to its JSON responses.
 * It maps a TwoFactorAuthGenericError value to a text result flag, the numeric code as text and a
 * message.
 */
using log4net;
using Newtonsoft.Json;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPITwoFactorAuthUtility.DataModels;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPITwoFactorAuthUtility
{
    public class ReturnCodeUtility
    {
        private static readonly ILog m_log = LogManager.GetLogger(typeof(ReturnCodeUtility));
        private static readonly string TRUE = "1";
        private static readonly string FALSE = "0";

        /// <summary>
        /// Success gives Result "1" and ErrorMsg "Success". Any other value gives Result "0" and
        /// the fixed text "Failed", so callers can tell failures apart only by ErrorCode.
        /// </summary>
        public static GeneralMeta CreateMeta(TwoFactorAuthGenericError nErrorCode)
        {
            GeneralMeta objMeta = new GeneralMeta();
            if (nErrorCode == TwoFactorAuthGenericError.Success)
            {
                objMeta.Result = TRUE;
                objMeta.ErrorMsg = TwoFactorAuthGenericError.Success.ToString();
            }
            else
            {
                objMeta.Result = FALSE;
                objMeta.ErrorMsg = "Failed";
            }

            // The code is the enum's integer as text: DataNotFound becomes "7" and Success becomes
            // "0". Result "1" and ErrorCode "0" therefore both mean success.
            objMeta.ErrorCode = ((int)nErrorCode).ToString();
            return objMeta;
        }
    }
}
