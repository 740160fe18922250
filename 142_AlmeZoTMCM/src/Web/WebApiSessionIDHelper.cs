// Written from its callers (142 TMCMServerService; also 061, 101, 139): attaches the console's Web API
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
    }
}
