/*
 * Authenticates Web API requests from a session cookie by looking up a membership user that
 * application state holds under the cookie's value. AuthenticateAsync needs the cookie, a current
 * ASP.NET session and that state entry, in that order. If all are present, it builds a
 * CalledorPrincipal from the entry. If any is missing, it logs an error and returns without a
 * principal, so the request stays unauthenticated. ChallengeAsync wraps the outgoing result with a
 * CALLEDOR_Web challenge.
 */
using log4net;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Security;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    /// <summary>
    /// Web session auth filter to handle session id
    /// </summary>
    public class WebSessionAuthFilterAttribute : Attribute, IAuthenticationFilter
    {
        readonly ILog m_log = LogManager.GetLogger(typeof(WebSessionAuthFilterAttribute));

        /// <summary>
        /// Authenticate async 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            // FirstOrDefault yields null when no Cookie header carries this name, which the next
            // check handles.
            var cookie = context.Request.Headers.GetCookies("ASP_NET_SessionId").FirstOrDefault();

            if (null == cookie || cookie["ASP_NET_SessionId"].Value == null)
            {
                m_log.ErrorFormat(@"AuthenticateAsync: Cookie is not existed.");
                // No error result is set here; leaving context.Principal unset lets later
                // authorization reject the request.
                return;
            }

            if (null == HttpContext.Current.Session)
            {
                m_log.ErrorFormat(@"AuthenticateAsync: Session is not existed.");
                return;
            }

            HttpApplicationState oState = HttpContext.Current.ApplicationInstance.Application;
            // Application state is shared by all users, so the cookie value alone selects whose
            // membership entry is used.
            if (null == oState[cookie["ASP_NET_SessionId"].Value])
            {
                m_log.ErrorFormat(@"AuthenticateAsync: User info is not exists.");
                return;
            }

            // Throws InvalidCastException if the entry under this key is not a
            // CALLEDOR_MembershipUser.
            var principal = new CalledorPrincipal((CALLEDOR_MembershipUser)oState[cookie["ASP_NET_SessionId"].Value]);

            // Both are set so that code reading Thread.CurrentPrincipal and the Web API pipeline
            // see the same user.
            Thread.CurrentPrincipal = principal;

            context.Principal = principal;
        }

        /// <summary>
        /// Challenge async
        /// </summary>
        /// <param name="context"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            String host = context.Request.RequestUri.DnsSafeHost;

            var challenge = new AuthenticationHeaderValue("CALLEDOR_Web");
            // The previous result is passed in, so the wrapper builds on it rather than discarding
            // it.
            context.Result = new AddChallengeOnUnauthorizedResult(challenge, context.Result);

            // No asynchronous work is done, so an already completed task is returned.
            return Task.FromResult(0);
        }

        /// <summary>
        /// Allow multiple is false, only get is allowed.
        /// </summary>
        public bool AllowMultiple { get { return false; } }
    }
}
