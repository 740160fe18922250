/*
 * On or off state of a scan schedule; 0, the default, means disabled.
 */
namespace Core.Common.CommonDefinition.Status
{
    public enum ScanScheduleStatus
    {
        DISABLE = 0,
        ENABLE = 1,
    }
}
