/*
 * Turns an Int32 error code into the GeneralMeta block of a JSON response: zero gives Result "1"
 * and "Success", any other value "0" and "Failed", and the code itself is kept as a string.
 */
using log4net;
using System;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICryptographyUtility
{
    public class ReturnCodeFormatter
    {
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(ReturnCodeFormatter));

        static readonly string TRUE = "1";
        static readonly string FALSE = "0";

        public static AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.DataModels.GeneralMeta CreateMeta(Int32 nErrorCode)
        {
            AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.DataModels.GeneralMeta generalMeta = new AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.DataModels.GeneralMeta();

            // For example, CreateMeta(-201) gives Result "0", ErrorMsg "Failed" and ErrorCode
            // "-201".
            if (nErrorCode == 0)
            {
                generalMeta.Result = TRUE;
                generalMeta.ErrorMsg = "Success";
            }
            else
            {
                generalMeta.Result = FALSE;
                generalMeta.ErrorMsg = "Failed";
            }

            generalMeta.ErrorCode = nErrorCode.ToString();

            return generalMeta;
            
        }
    }
}
