/*
 * Zero-based positions 0 to 4 for five parts of a login token.
 */
namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum LoginTokenIndex
    {
        UserGuid = 0,
        LoginTime = 1,
        EqUserFlag = 2,
        Protocol = 3,
        CodePage = 4
    }
}
