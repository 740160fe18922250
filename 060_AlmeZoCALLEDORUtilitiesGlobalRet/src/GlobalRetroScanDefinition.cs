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
    // Written from its callers (060, 112, 122, 144): the MD5 of a string's UTF-8 bytes as hex;
    // (035, 144) the AES-256 form of the stored password, keyed from the database as 072's SqlRepository keys it
    // (the root tb_TreeNode GUID without hyphens: 32 characters of key, its first 16 the IV).
    public static class CALLEDORHashAlgorithm
    {
        public static AESData GetAESKey(string connStr)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(connStr)) { conn.Open(); return GetAESKey(conn); }
        }

        public static AESData GetAESKey(System.Data.SqlClient.SqlConnection conn)
        {
            using (var cmd = new System.Data.SqlClient.SqlCommand("SELECT GUID FROM tb_TreeNode WITH(NOLOCK) WHERE ParentGUID IS NULL", conn))
            {
                string guid = System.Convert.ToString(cmd.ExecuteScalar()).Replace("-", "");
                return new AESData { AESKey = guid, AESIv = guid.Substring(0, System.Math.Min(16, guid.Length)) };
            }
        }

        public static string EncryptAES256(string text, string key, string iv)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Key = System.Text.Encoding.UTF8.GetBytes(key);
                aes.IV = System.Text.Encoding.UTF8.GetBytes(iv);
                byte[] data = System.Text.Encoding.UTF8.GetBytes(text);
                return System.Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string GetMD5Hash(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return System.BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }
    }

    public class AESData
    {
        public string AESKey { get; set; }
        public string AESIv { get; set; }
    }
}
