/*
 * Builds the GeneralMeta block that every log search response carries. The block holds a "1"/"0"
 * result flag, the numeric error code as text, and a message. The message is either the caller's
 * own text or, when that is empty, the text found in the string table under a key derived from the
 * code.
 */
using log4net;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility.DataModels;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility
{
    public class ReturnCodeUtility
    {
        public static GeneralMeta CreateMeta(LogSearchError nErrorCode, StringTableXmlWrapper stringTable, string strErrMsg)
        {
            GeneralMeta meta = new GeneralMeta();

            // Result is "1" (success) for the codes below 11: Success, NoData and
            // ExceedRecordsLimitation. The failures, from 11 up, give "0".
            if ((int)nErrorCode < 11)
            {
                meta.Result = TRUE;
            }
            else
            {
                meta.Result = FALSE;
            }

            // The enum is written as its decimal value. For example, code 11 gives ErrorCode "11"
            // and lookup key "ID_ERRCODE_11".
            meta.ErrorCode = ((int)nErrorCode).ToString();
            // Only an exactly empty string triggers the lookup. A null message falls to the else
            // branch and leaves ErrorMsg null.
            if (strErrMsg == string.Empty)
            {
                string strErrMsgKey = string.Format("ID_ERRCODE_{0}", meta.ErrorCode);
                meta.ErrorMsg = stringTable.GetDisplayNameByID(strErrMsgKey, "SLF_PRODUCT_TVCS", "LogSearchErrMsg");
            }
            else
            {
                meta.ErrorMsg = strErrMsg;
            }

            return meta;
        }

        private static readonly ILog m_log = LogManager.GetLogger(typeof(ReturnCodeUtility));
        /// <summary>
        /// The flags are the strings "1" and "0", not booleans, so clients compare them as text.
        /// </summary>
        private static readonly string TRUE = "1";
        private static readonly string FALSE = "0";
    }
}
