/*
 * Declares a principal that adds the logged-in membership user, readable and settable, on top of
 * IPrincipal's identity and role checks.
 */
using System;
using System.Security.Principal;
using System.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    interface ICalledorPrincipal : IPrincipal
    {
        /// <summary>
        /// Login user Object in Membership
        /// </summary>
        CALLEDOR_MembershipUser UserInfo
        {
            get;
            set;
        }
    }
}
