/*
 * Attribute that tags any code element with an AuthType value, which defaults to AuthType.none
 * when none is given.
 */
using System;
using System.Linq;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    [AttributeUsage(AttributeTargets.All)]
    public class MethodAuthAttribute : Attribute
    {
        public MethodAuthAttribute(AuthType mAuth = AuthType.none)
        {
            AuthType = mAuth;
        }
        public AuthType AuthType { get; set; }
    }
}
