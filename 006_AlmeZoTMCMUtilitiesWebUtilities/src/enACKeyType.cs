namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum enACKeyType
    {
        /// <summary>
        /// Trial is 0 and full is 1.
        /// </summary>
        AC_TRIAL = 0,
        AC_FULL = 1,
        // The names 014 (ACInfo, TMCMACInfo) gives: no key type yet, and the same two types.
        NONE = -1, TrialVersion = AC_TRIAL, FullVersion = AC_FULL,
        // The names 033 (LicenseResource) gives.
        Unknown = NONE, Trial = AC_TRIAL, Full = AC_FULL
    }
}
