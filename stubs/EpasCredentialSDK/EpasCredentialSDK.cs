// Stands in for AlmeZo.EPAS.CredentialSDK, the vendor SDK (not on NuGet) that 010's EpasSdkAuthorizationWrapper
// uses to sign the bearer JWT of the EPAS notices service. The SDK's built-in key is not here: P2I_JWTKey is
// empty, so the token is a plain HS256 JWT {"sub": document ID, "exp"} signed with an empty key.
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace AlmeZo.EPAS.CredentialSDK
{
    public class AuthenticationConfiguration
    {
        public string P2I_JWTKey { get; set; } = string.Empty;
    }

    public class EpasUtility
    {
        public AuthenticationConfiguration AuthenticationConfiguration { get; } = new AuthenticationConfiguration();
    }

    public class SigningCredential
    {
        public byte[] Key { get; set; }
    }

    public class EpasRESTfulUtility : EpasUtility
    {
        public SigningCredential GenJWTSigningCredential(string key, string salt)
        {
            return new SigningCredential { Key = Encoding.UTF8.GetBytes(key ?? string.Empty) };
        }
    }

    public static class JwtUtil
    {
        public static string GenerateToken(string documentID, long exp, SigningCredential credential)
        {
            Func<byte[], string> b64 = b => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            string head = b64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "."
                + b64(Encoding.UTF8.GetBytes(new JObject { ["sub"] = documentID, ["exp"] = exp }.ToString(Newtonsoft.Json.Formatting.None)));
            using (HMACSHA256 hmac = new HMACSHA256(credential.Key))
                return head + "." + b64(hmac.ComputeHash(Encoding.ASCII.GetBytes(head)));
        }
    }
}
