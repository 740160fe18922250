/*
 * Three scopes: internal only 0, external only 1, both 2.
 */
namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum RESTFUL_AVAILABLE_SCOPE
    {
        InternalOnly = 0,
        ExternalOnly = 1,
        All = 2
    }
}
