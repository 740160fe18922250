namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum PRState
    {
        /// <summary>
        /// -1 is used for an unknown state; 0 means the license has not expired.
        /// </summary>
        PR_UNKNOWN = -1,
        PR_NON_EXPIRED = 0,
        PR_GRACE = 1,
        PR_EXPIRED = 2,
        PR_NONACTIVATED = 3,
        PR_INVALID_AC = 4,
        // The names 014 (LicenseManagementModule, ACInfo) gives the same states.
        NONE = PR_UNKNOWN, INVALID = PR_INVALID_AC, LF_ACTIVATED = PR_NON_EXPIRED, LF_IN_GRACE = PR_GRACE,
        LF_EXPIRED = PR_EXPIRED, LF_NOT_ACTIVATED = PR_NONACTIVATED,
        // The names 033 (LicenseResource) gives: grace is its Standard state.
        Unknown = PR_UNKNOWN, Activated = PR_NON_EXPIRED, Standard = PR_GRACE, Expired = PR_EXPIRED, NonActivated = PR_NONACTIVATED,
        // The names 101 (ProductLicenseUtility) gives.
        PR_Activated = PR_NON_EXPIRED, PR_Expired = PR_EXPIRED, PR_Not_Activated = PR_NONACTIVATED, PR_Fail_to_query_status = PR_UNKNOWN
    }
}
