/*
 * Authenticates Web API requests from the session cookie. WebApiSessionIDHelper checks the
 * encrypted value, and a valid session becomes a CalledorPrincipal on both the thread and the
 * request context, where RestfulAuthorizationFilterAttribute later reads it. An invalid value sets
 * a 401 AuthenticationFailureResult. ChallengeAsync wraps whatever result follows, so any 401
 * carries a CALLEDOR_Backend challenge. A request without the cookie is neither signed in nor
 * rejected by this filter.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using log4net;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Web.Utilities;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    /// <summary>
    /// Signs callers in from the CALLEDORWebApiSession cookie.
    /// </summary>
    public class BackendSessionAuthFilterAttribute : Attribute, IAuthenticationFilter
    {
        public async Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken) {

            HttpRequestMessage request = context.Request;

            // Only the first Cookie header that holds this cookie name is read.
            CookieHeaderValue cookie = request.Headers.GetCookies("CALLEDORWebApiSession").FirstOrDefault();

            string strEncryptedToken = null;

            if (cookie != null && cookie["CALLEDORWebApiSession"] != null)
            {
                strEncryptedToken = cookie["CALLEDORWebApiSession"].Value;

                WebApiSessionIDHelper webApiSessionIDHelper = new WebApiSessionIDHelper();
                CALLEDOR_MembershipUser objUser = null;
                // objUser is filled through the ref argument and is used only when this returns
                // true, where it supplies the principal's name and roles.
                if (webApiSessionIDHelper.IsValidSessionID(
                    strEncryptedToken,
                    ref objUser,
                    null))
                {
                    CalledorPrincipal principal = new CalledorPrincipal(objUser);

                    // Both are set because RestfulAuthorizationFilterAttribute checks
                    // Thread.CurrentPrincipal first and uses HttpContext.User only as a fallback.
                    Thread.CurrentPrincipal = principal;
                    context.Principal = principal;
                }
                else
                {
                    m_log.ErrorFormat("AuthenticateAsync: Invalid backend session ID. Access denied.");
                    RestfulResponseHelperService service = new RestfulResponseHelperService();
                    service.CreateMeta(new RestfulInnerExceptionService(GeneralError.RESTFUL_ERROR_USER_NOT_AUTHENTICATED, ""));


                    // Setting ErrorResult stops the pipeline before authorization and the action
                    // run, and the body carries the not-authenticated error code.
                    context.ErrorResult = new AuthenticationFailureResult("Invalid credential", service.Response, request);
                }
            }
        }

        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            string strHost = context.Request.RequestUri.DnsSafeHost;

            AuthenticationHeaderValue authenticatinHeader = new AuthenticationHeaderValue("CALLEDOR_Backend");

            // context.Result is wrapped, not replaced, so the response is kept and only gains the
            // header when it is a 401.
            context.Result = new AddChallengeOnUnauthorizedResult(authenticatinHeader, context.Result);
            return Task.FromResult(0);
        }

        /// <summary>
        /// Returning false means at most one instance of this filter applies to an action.
        /// </summary>
        public bool AllowMultiple
        {
            get { return false; }
        }

        readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }    
}
