/*
 * Supplies the key strings for three settings, one each for STIX, OpenIOC and YARA, through static
 * read-only properties so callers share a single spelling of each key.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIIOCsUtility
{
    /// <summary>
    /// Each field is reachable only through a get accessor, so no caller can change a key through
    /// this class.
    /// </summary>
    public static class SystemconfigDictionary
    {
        private static string m_STIXSingleFileSizeMaxSetting = "m_maxSTIX_SingleFileSizeKB";
        public static string STIXSingleFileSizeMaxSettin
        {
            get
            {
                return m_STIXSingleFileSizeMaxSetting;
            }
        }

        private static string m_OpenIOCSingleFileSizeMaxSetting = "m_maxOpenIOC_SingleFileSizeKB";
        public static string OpenIOCSingleFileSizeMaxSetting
        {
            get
            {
                return m_OpenIOCSingleFileSizeMaxSetting;
            }
        }

        private static string m_YARASingleFileSizeMaxSetting = "m_maxYARA_SingleFileSizeKB";
        public static string YARASingleFileSizeMaxSetting
        {
            get
            {
                return m_YARASingleFileSizeMaxSetting;
            }
        }
    }
}
