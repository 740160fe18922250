// Written from its callers (142 TMCMServerService; also 014, 061, 101, 139; 138 BackendSessionAuthFilterAttribute):
// a back-end process attaches the console's Web API session to a request made to the console's own web
// server; the web app's filter checks it. The session ID is a time stamp encrypted with EncryptDecrypt
// (048), so only a holder of the product's key makes one; a valid one signs the caller in as the super user.
using System;
using System.Net;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility;

namespace AlmeZo.CALLEDOR.Web.Utilities
{
    public class WebApiSessionIDHelper
    {
        public const string CookieName = "CALLEDORWebApiSession";

        /// <summary>Adds a new session ID cookie for protocol://host:port to the request.</summary>
        public void AttachWebApiSessionID(string protocol, string host, string port, ref HttpWebRequest webReq)
        {
            if (webReq.CookieContainer == null)
                webReq.CookieContainer = new CookieContainer();
            webReq.CookieContainer.Add(new Uri(protocol + "://" + host + ":" + port + "/"), new Cookie(CookieName, GetNewWebApiSessionID()));
        }

        // Written from their callers (014 WebServiceClient, 061, 139 CommonProxyTask): a new session ID, and the
        // request-validation cookie (the given item, else a new one) beside the session cookie.
        public string GetNewWebApiSessionID()
        {
            // Base64url: a cookie value keeps no '+', '/' or '='.
            return new EncryptDecrypt().NewEncryptStr(CookieName + "|" + DateTime.UtcNow.Ticks).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>True when the ID decrypts to a session ID of GetNewWebApiSessionID; user becomes the super user.</summary>
        public bool IsValidSessionID(string sessionID, ref CALLEDOR_MembershipUser user, object context)
        {
            string plain;
            string b64 = sessionID.Replace('-', '+').Replace('_', '/');
            try { plain = new EncryptDecrypt().NewDecryptStr(b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=')); }
            catch (Exception) { return false; }
            long ticks;
            if (plain == null || !plain.StartsWith(CookieName + "|") || !long.TryParse(plain.Substring(CookieName.Length + 1), out ticks))
                return false;
            user = RestfulServiceAuthentication.GetSuperUserInfo(null);
            return user != null;
        }

        public void AttachWGFValidationItem(string item, string protocol, string host, string port, ref HttpWebRequest webReq)
        {
            if (webReq.CookieContainer == null)
                webReq.CookieContainer = new CookieContainer();
            webReq.CookieContainer.Add(new Uri(protocol + "://" + host + ":" + port + "/"), new Cookie("WGFValidation", item ?? Guid.NewGuid().ToString("N")));
        }
    }
}
