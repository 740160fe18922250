// The web start of CategoryRouting.ApiEntry (the host handler is not in the code; written like 133's CoreApiHandler):
// the signed-in console user as CoreApiHandler finds it; the routing's response is written as JSON. With "?file=1" the
// request goes to ApiFileEntry and a file answer (a download) is written as an attachment under its file name.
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
            object response = null;
            string fileName = null;
            using (var routing = new CategoryRouting(user))
            {
                TMCMRestfulResponseHelperService api = null;
                if (context.Request.QueryString["file"] != null) routing.ApiFileEntry(context, out response, out fileName);
                else routing.ApiEntry(out api, context);
                response = api?.Response ?? (response as TMCMRestfulResponseHelperService)?.Response ?? response;
            }
            if (response is string)
            {
                context.Response.ContentType = "application/octet-stream";
                context.Response.AddHeader("Content-Disposition", "attachment; filename=" + fileName);
                context.Response.Write(response);
                return;
            }
            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(response));
        }
    }
}
