/*
 * Origins API 1, WEB 2, SYSTEM 4: distinct bits, none of them zero.
 */
namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum UserFrom
    {
        API = 1,
        WEB = 2,
        SYSTEM = 4
    }
}
