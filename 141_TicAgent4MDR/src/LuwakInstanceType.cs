/*
 * Defines instance types; TMCM, valued 0, is the only member.
 */
namespace TicAgent4MDR
{
    public enum LuwakInstanceType
    {
        TMCM = 0
    }
}
