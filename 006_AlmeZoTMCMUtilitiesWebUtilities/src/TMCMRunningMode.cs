/*
 * Two running modes; OnPremise 0 is the default, and SaaS takes 1 implicitly.
 */
namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum TMCMRunningMode
    {
        OnPremise = 0,
        SaaS
    }
}
