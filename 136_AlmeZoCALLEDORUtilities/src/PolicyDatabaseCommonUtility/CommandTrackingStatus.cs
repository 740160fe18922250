/*
 * Maps product error codes onto string status codes grouped in three ranges: success 100–399, in
 * progress 400–699 and failure 700–999. Each range has Min and Max bounds so a caller can classify
 * a code.
 */
using System;

namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility
{
    public static class CommandTrackingStatus
    {
        #region CTS baseline
        public static String CTS_Success_Min = "100";
        public static String CTS_Success = "110";
        public static String CTS_Not_Supported = "120";
        public static String CTS_Skip = "130";
        public static String CTS_Success_Max = "399";
        public static String CTS_In_Progress_Min = "400";
        public static String CTS_Submit = "410";
        public static String CTS_Tracking = "420";
        public static String CTS_Acceped = "430";
        public static String CTS_In_Progress_Max = "699";
        public static String CTS_Failure_Min = "700";
        public static String CTS_Time_Out = "710";
        public static String CTS_Cancelled = "720";
        public static String CTS_Not_Available = "730";
        public static String CTS_Failure = "990";
        public static String CTS_Failure_Max = "999";
        #endregion

        /// <summary>
        /// Only "0" and "423" are translated. "0" becomes "110" (CTS_Success) and "423" becomes
        /// "710" (CTS_Time_Out). Any other input, including null, is returned unchanged, so it may
        /// fall outside every range.
        /// </summary>
        public static String TranslateIntoCTSErrorCode(String productErrCode)
        {
            if (productErrCode == "0")
            {
                return CTS_Success;
            }
            else if (productErrCode == "423")
            {
                return CTS_Time_Out;
            }
            return productErrCode;
        }

    }
}
