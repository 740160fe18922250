namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum ResourceACLType
    {
        /// <summary>
        /// Explicit values starting at 1, so 0 is not a valid type.
        /// </summary>
        ReportInstance = 1,
        AdHocQueryCustomProfile = 2,
        ReportCustomProfile = 3
    }
}
