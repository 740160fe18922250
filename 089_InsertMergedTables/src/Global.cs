/*
 * Reads installation settings as strings from one fixed registry key under HKEY_LOCAL_MACHINE. A
 * missing value yields the empty default. A missing key makes Registry.GetValue return null, so
 * the ToString call throws NullReferenceException.
 */
using Microsoft.Win32;

namespace InsertMergedTables
{
    public static class Global
    {
        public static string GetTmcmHomeDirectory()
        {
            return Registry.GetValue(REGISTRY_KEY_PATH, "HomeDirectory", string.Empty).ToString();
        }

        public static string GetTmcmLanguage()
        {
            return Registry.GetValue(REGISTRY_KEY_PATH, "Language", string.Empty).ToString();
        }

        public static string GetTmcmServerInstance()
        {
            return Registry.GetValue(REGISTRY_KEY_PATH, "SQLServer", string.Empty).ToString();
        }

        public static string GetTmcmDatabaseName()
        {
            return Registry.GetValue(REGISTRY_KEY_PATH, "DBName", string.Empty).ToString();
        }

        public static string GetSQLWinAccount()
        {
            return Registry.GetValue(REGISTRY_KEY_PATH, "SQLWinAccount", string.Empty).ToString();
        }

        private const string REGISTRY_KEY_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";
    }
}
