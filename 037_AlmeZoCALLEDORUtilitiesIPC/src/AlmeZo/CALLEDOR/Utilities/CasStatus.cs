namespace AlmeZo.CALLEDOR.Utilities
{
    /// <summary>
    /// CAS status
    /// </summary>
    public enum CasStatus
    {
        /// <summary>
        /// The values are explicit. Renumbering changes any integer stored or compared elsewhere.
        /// </summary>
        NO_CASCADING = 0,
        CASCADING_CHILD = 1,
        CASCADING_PARENT = 2
    }
}
