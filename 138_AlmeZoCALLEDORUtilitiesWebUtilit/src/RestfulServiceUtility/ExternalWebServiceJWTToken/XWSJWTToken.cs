// Declared nowhere in the product's code: written from its caller RestfulServiceAuthentication.VerifyJWTHeader
// (138). The bearer token of an external web service (XWS) consumer: a JWT (HS256) whose payload names the
// consumer's application ("appid") and may carry "exp" (Unix seconds); it is signed with the consumer's API
// key, held with its name and enable flag in tb_XWSConsumer of the console database.
using System;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data;
using Newtonsoft.Json.Linq;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.ExternalWebServiceJWTToken
{
    public enum XWSJWTVerificationResult
    {
        VERIFY_PASSED = 0,
        JWT_VERIFY_ERROR_MISSING_HEADER,
        JWT_VERIFY_ERROR_BAD_TOKEN,
        JWT_VERIFY_ERROR_UNRECOGNIZED_APP,
        JWT_VERIFY_ERROR_NOT_ENABLE,
        JWT_VERIFY_ERROR_AUDIENCE_NOT_MATCH,
        JWT_VERIFY_ERROR_EXPIRED_TOKEN,
        JWT_VERIFY_ERROR_INVALID_IP,
        JWT_VERIFY_ERROR_UNKNOWN,
    }

    public static class XWSJWTTokenFactory
    {
        /// <summary>Passes a token of three Base64url parts whose header names HS256.</summary>
        public static XWSJWTVerificationResult VerifyAndGetEmptyToken(string token, out XWSJWTToken xwsToken)
        {
            xwsToken = null;
            string[] parts = token.Split('.');
            if (parts.Length != 3)
                return XWSJWTVerificationResult.JWT_VERIFY_ERROR_BAD_TOKEN;
            JObject header = JObject.Parse(Encoding.UTF8.GetString(XWSJWTToken.FromBase64Url(parts[0])));
            if ((string)header["alg"] != "HS256")
                return XWSJWTVerificationResult.JWT_VERIFY_ERROR_BAD_TOKEN;
            xwsToken = new XWSJWTToken();
            return XWSJWTVerificationResult.VERIFY_PASSED;
        }
    }

    public class XWSJWTToken
    {
        private string m_appID, m_appName;

        public string GetApplicationID() { return m_appID; }
        public string GetApplicationName() { return m_appName; }

        public XWSJWTVerificationResult VerifyAndLoadJWTTokenFromTokenString(HttpRequest request, string token)
        {
            string[] parts = token.Split('.');
            JObject payload = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
            string appID = (string)payload["appid"];
            if (string.IsNullOrEmpty(appID))
                return XWSJWTVerificationResult.JWT_VERIFY_ERROR_UNRECOGNIZED_APP;

            string appName, apiKey;
            bool enabled;
            using (SqlConnection conn = new SqlConnection(ConfigUtility.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("SELECT AppName, APIKey, IsEnable FROM tb_XWSConsumer WITH(NOLOCK) WHERE AppID = @AppID", conn))
            {
                cmd.Parameters.AddWithValue("@AppID", appID);
                conn.Open();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        return XWSJWTVerificationResult.JWT_VERIFY_ERROR_UNRECOGNIZED_APP;
                    appName = reader["AppName"].ToString();
                    apiKey = reader["APIKey"].ToString();
                    enabled = Convert.ToBoolean(reader["IsEnable"]);
                }
            }
            if (!enabled)
                return XWSJWTVerificationResult.JWT_VERIFY_ERROR_NOT_ENABLE;

            byte[] signature;
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(apiKey)))
                signature = hmac.ComputeHash(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]));
            if (Convert.ToBase64String(signature) != Convert.ToBase64String(FromBase64Url(parts[2])))
                return XWSJWTVerificationResult.JWT_VERIFY_ERROR_BAD_TOKEN;
            if (payload["exp"] != null && DateTimeOffset.FromUnixTimeSeconds((long)payload["exp"]) < DateTimeOffset.UtcNow)
                return XWSJWTVerificationResult.JWT_VERIFY_ERROR_EXPIRED_TOKEN;

            m_appID = appID;
            m_appName = appName;
            return XWSJWTVerificationResult.VERIFY_PASSED;
        }

        internal static byte[] FromBase64Url(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }
    }
}
