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
        PR_INVALID_AC = 4
    }
}
