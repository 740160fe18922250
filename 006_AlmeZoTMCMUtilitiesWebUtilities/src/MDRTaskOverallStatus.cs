/*
 * Three overall states, init 0, ongoing 1, complete 2; init is the default.
 */
namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum MDRTaskOverallStatus
    {
        init,
        ongoing,
        complete
    }
}
