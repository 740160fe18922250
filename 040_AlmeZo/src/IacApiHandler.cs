// The web start of CategoryRouting.ApiEntry (the host handler is not in the code; written like 133's CoreApiHandler):
// the signed-in console user as CoreApiHandler finds it; the routing's response is written as JSON.
using System.Web;
using System.Web.SessionState;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using Newtonsoft.Json;

namespace AlmeZo.TMCM.SDK.OSCE_iAC
{
    public class IacApiHandler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            var user = Core.Handler.RequestHandler.CoreApiHandler.SignedInUser(context);
            if (user == null)
                return;
            TMCMRestfulResponseHelperService response;
            using (var routing = new CategoryRouting(user))
                routing.ApiEntry(out response, context);
            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(response.Response));
        }
    }
}
