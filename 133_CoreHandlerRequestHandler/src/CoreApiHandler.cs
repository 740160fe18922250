// The web start of RequestHandler.ApiEntry (the host handler is not in the code): the signed-in
// user is the console user the session holds under "TMCMRestfulServiceUser" (where the SDK services read it); a session
// without one signs in by the web API session cookie (WebApiSessionIDHelper, as the web app's filters take it) and keeps
// that account's console user (TMCMUserInfoService). The RequestHandler's response is written as JSON.
using System.Web;
using System.Web.SessionState;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Web.Utilities;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Newtonsoft.Json;

namespace Core.Handler.RequestHandler
{
    public class CoreApiHandler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            var user = SignedInUser(context);
            if (user == null)
                return;
            TMCMRestfulResponseHelperService response = null;
            new RequestHandler(user).ApiEntry(context, ref response);
            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(response.Response));
        }

        /// <summary>The session's console user, or the web API session cookie's; null (401 answered) without either.</summary>
        public static TMCM_UserInfo SignedInUser(HttpContext context)
        {
            var user = context.Session["TMCMRestfulServiceUser"] as TMCM_UserInfo;
            if (user == null)
            {
                CALLEDOR_MembershipUser member = null;
                var cookie = context.Request.Cookies[WebApiSessionIDHelper.CookieName];
                if (cookie == null || !new WebApiSessionIDHelper().IsValidSessionID(cookie.Value, ref member, context))
                {
                    context.Response.StatusCode = 401;
                    return null;
                }
                context.Session["TMCMRestfulServiceUser"] = user = new TMCMUserInfoService().GetTMCMUserByGuid(member.UserGuid);
            }
            return user;
        }
    }
}
