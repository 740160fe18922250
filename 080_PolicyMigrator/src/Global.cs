/*
 * Holds the registry key, relative web-console paths and kernel32 INI declarations shared by the
 * other classes. GetCalledorHomeDirectory reads HomeDirectory under that key; an absent value
 * gives an empty string, while an absent key makes GetValue return null so ToString throws.
 */
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Text;

namespace PolicyMigrator
{
    public static class Global
    {
        public const string REGISTRY_KEY_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";

        public const string WF_DATABASE_PATH = @"\WebUI\WebApp\widget\repository\db\sqlite\tmwf.db";

        public const string WF_WIDGET_POOL_PATH = @"\WebUI\WebApp\widget\repository\widgetPool";

        public const string WF_WIDGET_POOL_CONFIG = @"\WebUI\WebApp\widget\repository\widgetPool\config.php";

        [DllImport("kernel32")]
        public static extern bool WritePrivateProfileString(string section, string key, string value, string filePath);

        [DllImport("kernel32")]
        public static extern uint GetPrivateProfileString(string section, string key, string defValue, StringBuilder retValue, int size, string filePath);

        public static string GetCalledorHomeDirectory()
        {
            return Registry.GetValue(REGISTRY_KEY_PATH, "HomeDirectory", string.Empty).ToString();
        }
    }
}
