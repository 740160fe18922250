namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum ResourceACLType
    {
        /// <summary>
        /// Explicit values starting at 1, so 0 is not a valid type.
        /// </summary>
        ReportInstance = 1,
        AdHocQueryCustomProfile = 2,
        ReportCustomProfile = 3,
        // Public (002 imports a document for everyone) and Report (109 stores report queries): named by their callers.
        Public = 4,
        Report = 5
    }
}
