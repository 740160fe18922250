/*
 * Four permissions with distinct power-of-two values, so they combine as bits.
 */
namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum ResourceACLPermissionType
    {
        Read = 1,
        Wrire = 2,
        Edit = 4,
        Delete = 8
    }
}
