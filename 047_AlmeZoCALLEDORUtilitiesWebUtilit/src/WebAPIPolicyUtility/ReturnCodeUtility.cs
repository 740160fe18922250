/*
 * Turns a GeneralError into a GeneralMeta result block: Success gives Result "1" and "Success",
 * every other code gives Result "0" and "Failed", and ErrorCode carries the enum's integer value
 * as a decimal string.
 */
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIPolicyUtility
{
    public static class ReturnCodeUtility
    {
        private static readonly string TRUE = "1";
        private static readonly string FALSE = "0";

        public static GeneralMeta CreateMeta(GeneralError nErrorCode)
        {
            GeneralMeta meta = new GeneralMeta();

            if (nErrorCode == GeneralError.Success)
            {
                meta.Result = TRUE;
                meta.ErrorMsg = "Success";
            }
            else
            {
                meta.Result = FALSE;
                meta.ErrorMsg = "Failed";
            }

            meta.ErrorCode = ((int)(nErrorCode)).ToString();

            return meta;
        }
    }
}
