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
        PR_UNKNOWN_ERROR = 3
    }
}
