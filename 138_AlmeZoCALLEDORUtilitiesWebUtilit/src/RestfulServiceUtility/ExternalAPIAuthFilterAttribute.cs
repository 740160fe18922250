/*
 * Authenticates API callers that send a Bearer Authorization header. RestfulServiceAuthentication
 * verifies the request and yields the validated token, which becomes a super-user
 * CalledorPrincipal marked as coming from the API. A failed check sets a 401 that carries the
 * verifier's own error code. ChallengeAsync adds a Bearer challenge to any 401, and a request
 * without a usable Bearer header passes through unauthenticated.
 */
using System;
using System.Net;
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

using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    public class ExternalAPIAuthFilterAttribute : Attribute, IAuthenticationFilter
    {      
        public async Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            RestfulServiceAuthentication oRestfulSA = new RestfulServiceAuthentication();
            string strValidToken = string.Empty;

            //Check authentication scheme.
            if (context.Request.Headers.Authorization == null
                || string.IsNullOrEmpty(context.Request.Headers.Authorization.Scheme)
                ||string.IsNullOrEmpty(context.Request.Headers.Authorization.Parameter)
                ||context.Request.Headers.Authorization.Scheme!= "Bearer")
                return;

            /* For Token check */
            if (oRestfulSA.VerifyPassed(HttpContext.Current, ref strValidToken))
            {
                CALLEDOR_MembershipUser superUser = RestfulServiceAuthentication.GetSuperUserInfo(strValidToken);
                // Marking the user as API makes RestfulPermissionAuthority refuse routes whose
                // scope is Backend.
                superUser.From = UserFrom.API;
                CalledorPrincipal principal = new CalledorPrincipal(superUser);
                Thread.CurrentPrincipal = principal;
                context.Principal = principal;
            }
            else
            {
                m_log.ErrorFormat("AuthenticateAsync: Invalid token. Access denied.");
                RestfulResponseHelperService service = new RestfulResponseHelperService();
                // The body uses the error code the verifier recorded, not a fixed
                // not-authenticated code.
                service.CreateMeta(new RestfulInnerExceptionService(oRestfulSA.ErrorCode, ""));


                context.ErrorResult = new AuthenticationFailureResult("Invalid credential", service.Response, context.Request);
            }
        }

        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            string strHost = context.Request.RequestUri.DnsSafeHost;

            AuthenticationHeaderValue authenticatinHeader = new AuthenticationHeaderValue("Bearer");

            context.Result = new AddChallengeOnUnauthorizedResult(authenticatinHeader, context.Result);
            return Task.FromResult(0);
        }

        public bool AllowMultiple
        {
            get { return false; }
        }

        readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
