// Written from its callers (142 TMCMServerService; also 014, 061, 101, 139): attaches the console's Web API
// session to a request made to the console's own web server.
using System;
using System.Net;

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
            webReq.CookieContainer.Add(new Uri(protocol + "://" + host + ":" + port + "/"), new Cookie(CookieName, Guid.NewGuid().ToString("N")));
        }

        // Written from their callers (014 WebServiceClient, 061, 139 CommonProxyTask): a new session ID, and the
        // request-validation cookie (the given item, else a new one) beside the session cookie.
        public string GetNewWebApiSessionID() => Guid.NewGuid().ToString("N");

        public void AttachWGFValidationItem(string item, string protocol, string host, string port, ref HttpWebRequest webReq)
        {
            if (webReq.CookieContainer == null)
                webReq.CookieContainer = new CookieContainer();
            webReq.CookieContainer.Add(new Uri(protocol + "://" + host + ":" + port + "/"), new Cookie("WGFValidation", item ?? Guid.NewGuid().ToString("N")));
        }
    }
}
