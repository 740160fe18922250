namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    /// <summary>
    /// GUID to TUID form, written from its callers (CALLEDORDeployNowIPC; declared in no part): the same
    /// regrouping as 136's ServerCommonUtility.GUIDConvertToTUID (32 hex digits as 12-8-4-4-4).
    /// </summary>
    public static class GuidTuidUtil
    {
        public static string GUIDConvertToTUID(string strGUID)
        {
            string s = strGUID.Replace("-", "");
            if (strGUID.IndexOf('-') != 8)
                return strGUID;
            return s.Substring(0, 12) + "-" + s.Substring(12, 8) + "-" + s.Substring(20, 4) + "-" + s.Substring(24, 4) + "-" + s.Substring(28, 4);
        }

        /// <summary>The reverse: a TUID (12-8-4-4-4) back to GUID form (8-4-4-4-12); other input comes back as it is.</summary>
        public static string TUIDConvertToGUID(string strTUID)
        {
            string s = strTUID.Replace("-", "");
            if (strTUID.IndexOf('-') != 12)
                return strTUID;
            return s.Substring(0, 8) + "-" + s.Substring(8, 4) + "-" + s.Substring(12, 4) + "-" + s.Substring(16, 4) + "-" + s.Substring(20, 12);
        }
    }
}
