/*
 * Converts a GeneralError into the GeneralMeta block that the resource layer puts into each JSON
 * list and update response.
 */
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIMDRBackendUtility.DataModels;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIMDRBackendUtility
{
    public static class ReturnCodeUtility
    {
        private static readonly string TRUE = "1";
        private static readonly string FALSE = "0";
        /// <summary>
        ///     Create meta.
        /// </summary>
        /// <param name="nErrorCode">Error code.</param>
        /// <returns>Return code.</returns>
        public static GeneralMeta CreateMeta(GeneralError nErrorCode)
        {
            var respMeta = new GeneralMeta();
            // Only EverythingWasFine counts as success, giving Result "1" and "Success"; every
            // other code gives "0" and "Failed". ErrorCode always holds the enum's numeric value
            // as a decimal string, so clients can tell failures apart.
            if (nErrorCode == GeneralError.EverythingWasFine)
            {
                respMeta.Result = TRUE;
                respMeta.ErrorMsg = "Success";
            }
            else
            {
                respMeta.Result = FALSE;
                respMeta.ErrorMsg = "Failed";
            }

            respMeta.ErrorCode = ((int)nErrorCode).ToString();

            return respMeta;
        }
    }
}
