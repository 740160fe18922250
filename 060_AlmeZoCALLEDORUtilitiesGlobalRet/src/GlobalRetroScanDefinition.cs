// Written from their callers (GlobalRetroScanController): the HTTP codes the retro-scan service answers with,
// the task states of tb_GlobalRetroScanTask.ProgressState (the values of enGlobalRetroScanProgressState) and
// the result codes a failed request or report is stored with (report ones as enGlobalRetroScanReportResultCode;
// request ones apart from the agent's return codes, which go in the same column).
namespace AlmeZo.CALLEDOR.Utilities.GlobalRetroScanController
{
    public static class RESULT_CODE
    {
        public const uint HTTP_CODE_200 = 200, HTTP_CODE_201 = 201;
        public const int FAILED_CANCEL = 2, FAILED_ERROR = 3;
        public const int FAILED_JSON_INVALID = 1001, FAILED_OUT_OF_QUOTA = 1002, FAILED_SNS_NETWORK_FAULT = 1003;
    }

    public enum ProgressState { IN_QUEUE = 1, IN_PROGRESS = 2 }
}

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    // Written from its callers (060, 112, 122, 144): the MD5 of a string's UTF-8 bytes as hex.
    public static class CALLEDORHashAlgorithm
    {
        public static string GetMD5Hash(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return System.BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }
    }
}
