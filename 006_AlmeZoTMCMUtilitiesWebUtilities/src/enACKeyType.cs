namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum enACKeyType
    {
        /// <summary>
        /// Trial is 0 and full is 1.
        /// </summary>
        AC_TRIAL = 0,
        AC_FULL = 1
    }
}
