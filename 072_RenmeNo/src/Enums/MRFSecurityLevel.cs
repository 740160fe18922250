/*
 * Security levels numbered from 1, so the default value 0 names no member.
 */
namespace RenmeNo.Enums
{
    public enum MRFSecurityLevel
    {
        Low = 1,
        Medium = 2,
        High = 3
    }
}
