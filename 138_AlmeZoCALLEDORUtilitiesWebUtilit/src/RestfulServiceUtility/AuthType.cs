/*
 * Defines an authentication type enumeration whose only member is none.
 */
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    public enum AuthType
    {
        none,
    }
}
