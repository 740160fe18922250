/*
 * Authorizes each request after authentication. It finds the CalledorPrincipal set by the
 * authentication filters, answers unauthenticated callers with 403, then asks
 * RestfulPermissionAuthority whether the user may call this controller, action and verb. A refusal
 * writes its status code and JSON body straight onto actionContext.Response.
 * HandleUnauthorizedRequest is overridden as empty so the base AuthorizeAttribute does not replace
 * that response with its own 401.
 */
using System;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using log4net;
using Newtonsoft.Json;
using System.Net.Http;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    public class RestfulAuthorizationFilterAttribute : AuthorizeAttribute
    {
        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            m_log.DebugFormat("IsAuthorized: Controller Name={0}, Action Name={1}, Method={2}",
                actionContext.ControllerContext.ControllerDescriptor.ControllerName,
                actionContext.ActionDescriptor.ActionName,
                actionContext.Request.Method.Method);

            CalledorPrincipal principal = Thread.CurrentPrincipal as CalledorPrincipal;
            // Falls back to HttpContext.User when the thread principal is not a CalledorPrincipal.
            if (principal == null && HttpContext.Current != null)
            {
                principal = HttpContext.Current.User as CalledorPrincipal;
            }

            // GenericIdentity counts as authenticated only when its name is non-empty, so a
            // principal built from a user with an empty user name is refused here as well.
            if (principal == null || !principal.Identity.IsAuthenticated)
            {
                m_log.ErrorFormat("IsAuthorized: The request is not authenticated.");
                RestfulResponseHelperService service = new RestfulResponseHelperService();
                service.CreateMeta(new RestfulInnerExceptionService(GeneralError.RESTFUL_ERROR_USER_NOT_AUTHENTICATED, ""));


                // The status is 403, not 401, so AddChallengeOnUnauthorizedResult adds no
                // challenge to this response.
                actionContext.Response = new HttpResponseMessage(HttpStatusCode.Forbidden)
                {
                    Content = new StringContent(JsonConvert.SerializeObject(service))
                };
                return false;
            }

            RestfulPermissionAuthority objAuth = new RestfulPermissionAuthority();
            HttpStatusCode httpStatusCode = HttpStatusCode.OK;
            GeneralError errorCode = GeneralError.RESTFUL_SUCCESS;

            // true is passed as the auth-valid flag and the user name as the app name. The user's
            // From value decides which route scopes are allowed.
            if (!objAuth.IsAuthorized(
                    actionContext.ControllerContext.ControllerDescriptor.ControllerName,
                    actionContext.ActionDescriptor.ActionName, 
                    actionContext.Request.Method.Method,
                    principal.UserInfo,
                    principal.UserInfo.From,
                    true,
                    principal.UserInfo.UserName,
                    ref httpStatusCode, 
                    ref errorCode
                    )
                )
            {
                m_log.ErrorFormat("IsAuthorized: The request is not authorized. HTTP status code={0}, error code = {1}", httpStatusCode.ToString(), errorCode.ToString());
                RestfulResponseHelperService service = new RestfulResponseHelperService();
                service.CreateMeta(new RestfulInnerExceptionService(errorCode, ""));


                // The status comes from the authority: 403 for a scope or menu refusal, 405 for an
                // unsupported method, or 500 when the check itself threw.
                actionContext.Response = new HttpResponseMessage(httpStatusCode)
                {
                    Content = new StringContent(JsonConvert.SerializeObject(service.Response))
                };
                return false;
            }
            m_log.DebugFormat("IsAuthorized: UserName={0}, UserGuid={1}, ADGroupName={2}, IsReadOnly={3}", principal.UserInfo.UserName, principal.UserInfo.UserGuid, principal.UserInfo.ADGroupName, principal.UserInfo.IsReadOnly.ToString());
            return true;
        }

        protected override void HandleUnauthorizedRequest(HttpActionContext actionContext)
        {
        }
        readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
