// The web start of CategoryRouting.ApiEntry (the host handler is not in the code; written like 133's CoreApiHandler):
// the signed-in console user from the session ("TMCMRestfulServiceUser") or, without one, by the web API session
// cookie; the routing's response is written as JSON.
using System.Web;
using System.Web.SessionState;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Web.Utilities;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Newtonsoft.Json;

namespace AlmeZo.TMCM.SDK.OSCE_iAC
{
    public class IacApiHandler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            var user = context.Session["TMCMRestfulServiceUser"] as TMCM_UserInfo;
            if (user == null)
            {
                CALLEDOR_MembershipUser member = null;
                var cookie = context.Request.Cookies[WebApiSessionIDHelper.CookieName];
                if (cookie == null || !new WebApiSessionIDHelper().IsValidSessionID(cookie.Value, ref member, context))
                {
                    context.Response.StatusCode = 401;
                    return;
                }
                context.Session["TMCMRestfulServiceUser"] = user = new TMCMUserInfoService().GetTMCMUserByGuid(member.UserGuid);
            }
            TMCMRestfulResponseHelperService response;
            using (var routing = new CategoryRouting(user))
                routing.ApiEntry(out response, context);
            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(response.Response));
        }
    }
}
