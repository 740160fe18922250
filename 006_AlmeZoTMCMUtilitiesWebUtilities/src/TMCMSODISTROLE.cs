/*
 * Roles None 0, Hub 1, Node 2; None is the default.
 */
namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum TMCMSODISTROLE
    {
        None = 0,
        Hub = 1,
        Node = 2
    }
}
