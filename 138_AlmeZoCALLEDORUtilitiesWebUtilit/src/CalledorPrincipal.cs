/*
 * Wraps a CALLEDOR_MembershipUser as an IPrincipal that the authentication filters put on the
 * thread and request context. The identity is built from the user's name, and role checks read the
 * user's role list.
 */
using System;
using System.Security.Principal;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    public class CalledorPrincipal : ICalledorPrincipal
    {
        public IIdentity Identity { get; private set; }

        public bool IsInRole(string role)
        {
            return UserInfo.RoleNames.Contains(role);
        }

        public CalledorPrincipal(CALLEDOR_MembershipUser user)
        {
            UserInfo = user;
            // Identity is built once, so later replacing UserInfo changes IsInRole results but not
            // the identity name.
            Identity = new GenericIdentity(UserInfo.UserName);
        }

        public CALLEDOR_MembershipUser UserInfo { get; set; }
    }
}
