namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum LicenseManagemebtRrrorCode
    {
        /// <summary>
        /// Zero means success; all other values are failures.
        /// </summary>
        PR_SUCCESS = 0,
        PR_INVALID_FORMAT = 1,
        PR_AC_EXPIRED = 2,
        PR_UNKNOWN_ERROR = 3,
        // The names 014 (LicenseManagementModule) gives the same results.
        ID_SUCCESS = PR_SUCCESS, ID_INVALID_AC = PR_INVALID_FORMAT, ID_FAIL = PR_UNKNOWN_ERROR,
        // The names 101 (ProductLicenseUtility) gives.
        SUCCESS = PR_SUCCESS, FAIL_UNKNOWN = PR_UNKNOWN_ERROR
    }
}
