/*
 * Before each action runs, copies the route's controller name, action name and HTTP verb onto the
 * controller instance and logs them. This lets the controller read them while it handles the
 * request.
 */
using log4net;
using System.Reflection;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    public class RestfulActionFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // Direct cast: any controller using this filter must derive from
            // CalledorBaseApiController or this throws InvalidCastException.
            CalledorBaseApiController calledorApiController = (CalledorBaseApiController)actionContext.ControllerContext.Controller;

            calledorApiController.ControllerName = actionContext.ControllerContext.ControllerDescriptor.ControllerName;
            calledorApiController.ActionName = actionContext.ActionDescriptor.ActionName;
            // Method holds the verb text, for example "GET" or "POST".
            calledorApiController.Method = actionContext.Request.Method.Method;

            m_log.DebugFormat("OnActionExecuting: Controller={0}, Action={1}, Method={2}",
                calledorApiController.ControllerName, calledorApiController.ActionName, calledorApiController.Method);

            actionContext.ControllerContext.Controller = calledorApiController;
        }

        readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
