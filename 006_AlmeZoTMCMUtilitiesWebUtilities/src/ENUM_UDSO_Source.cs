/*
 * Six sources numbered 1 to 6; a default zero matches no member.
 */
namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum ENUM_UDSO_Source
    {
        API = 1,
        WEB = 2,
        STIX = 3,
        OPENIOC = 4,
        HUB = 5,
        NODE = 6
    }
}
