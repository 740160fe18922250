// Written from its callers (OSCEServerWrapper): the OSCE server's main.sub version, and the OSCE computer columns.
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class OSCEVersion
    {
        public int Main { get; }
        public int Sub { get; }

        public OSCEVersion() { }
        public OSCEVersion(int main, int sub) { Main = main; Sub = sub; }

        public int CompareTo(int main, int sub) { return Main != main ? Main.CompareTo(main) : Sub.CompareTo(sub); }
        public int CompareTo(OSCEVersion other) { return CompareTo(other.Main, other.Sub); }
    }

    /// <summary>
    /// Written from its callers (OSCEServerWrapper, OSCEServerDataWrapper) like DSMComputerDBField:
    /// the columns of tb_ADComputerOfOSCE as that code's comment lists them.
    /// </summary>
    public static class OSCEComputerDBField
    {
        public enum SCAN_TYPE { TRADITIONAL_SCAN_MODE = 0 }

        public static string FIELD_GUID = "OUGUID";
        public static string FIELD_ENGINE = "ENGINE";
        public static string FIELD_PATTERN = "PATTERN";
        public static string FIELD_PATTERNLUT = "PATTERNLUT";
        public static string FIELD_PROGRAMVERSION = "PROGRAMVERSION";
        public static string FIELD_VDI = "VDI";
        public static string FIELD_SETTINGID = "SETTINGID";
    }
}
