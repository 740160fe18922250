/*
 * Where a time falls against a period: -1 before, 0 within, 1 after.
 */
namespace Core.Common.CommonDefinition.Status
{
    public enum TimePeriodStatus
    {
        BEFORE = -1,
        IN_BETWEEN = 0,
        AFTER = 1,
    }
}
