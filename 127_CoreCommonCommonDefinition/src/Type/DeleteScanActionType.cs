/*
 * What a scan delete removes, numbered 1 to 3; the upper-case names are aliases with the same
 * numbers.
 */
namespace Core.Common.CommonDefinition.Type
{
    public enum DeleteScanActionType
    {
        Schedule = 1,
        ScanSummary = 2,
        ScanSummaryAgent = 3,
        // Names the Core parts (130-135) use
        SCAN_SCHEDULE = Schedule, SCAN_SUMMARY = ScanSummary, SCAN_SUMMARY_AGENT = ScanSummaryAgent,

    }
}
