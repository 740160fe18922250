namespace Core.Common.CommonDefinition.Type
{
    /// <summary>
    /// Says what a delete request removes: a whole schedule, one scan summary, or one agent's entry
    /// in a summary.
    /// </summary>
    public enum DeleteScanActionType
    {
        Schedule = 1,
        ScanSummary = 2,
        ScanSummaryAgent = 3,
    }
}
