/*
 * Converts a GeneralError value into the GeneralMeta block that each license response carries.
 */
using log4net;
using log4net.Layout;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.TMCM.Utilities.WebUtilities.WebAPILicenseUtility.DataModels;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.TMCM.Utilities.WebUtilities.WebAPILicenseUtility
{
    public class LicenseReturnCodeUtility
    {
        private static readonly ILog m_log = LogManager.GetLogger(typeof(LicenseReturnCodeUtility));
        private static readonly string TRUE = "1";
        private static readonly string FALSE = "0";

        /// <summary>
        /// Success maps to Result "1" and ErrorMsg "Success", and every other value maps to "0" and
        /// "Error". In both cases ErrorCode is the enum's integer value as decimal text, so only
        /// ErrorCode tells different errors apart.
        /// </summary>
        public static LicenseDataModels.GeneralMeta CreateMeta(GeneralError nErrorCode)
        {
            var Result = new LicenseDataModels.GeneralMeta();
            if (nErrorCode == GeneralError.Success)
            {
                Result.Result = TRUE;
                Result.ErrorMsg = "Success";
            }
            else
            {
                Result.Result = FALSE;
                Result.ErrorMsg = "Error";
            }
            Result.ErrorCode = ((int)nErrorCode).ToString();

            return Result;
        }
    }
}
