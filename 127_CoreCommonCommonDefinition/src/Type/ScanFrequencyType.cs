/*
 * Scan frequencies that reuse RepeatType's numbers: monthly 2, daily 3, weekly 6.
 */
namespace Core.Common.CommonDefinition.Type
{
    public enum ScanFrequencyType
    {
        MONTHLY = 2,
        DAILY = 3,
        WEEKLY = 6
    }
}
