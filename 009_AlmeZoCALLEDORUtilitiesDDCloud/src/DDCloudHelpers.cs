// Written from their callers (DDCloudService, DDCloudHttpClient; 121 calls the same under TMCMMachineInfo):
// the console's system ID from tb_SystemInfo, and a value under HKLM\SOFTWARE\AlmeZo\TVCS\<subKey>.
using System.Data.SqlClient;
using Microsoft.Win32;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    public static class CALLEDORMachineInfo
    {
        public static string GetSystemIDGuid(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand("SELECT TOP 1 SYS_SystemID FROM tb_SystemInfo", conn))
            {
                conn.Open();
                return cmd.ExecuteScalar() as string;
            }
        }
    }

    public class WindowsRegistry
    {
        public object GetValue(string subKey, string valueName, object defaultValue)
        {
            string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS" + (subKey == @"\" ? "" : @"\" + subKey.TrimStart('\\'));
            return Registry.GetValue(key, valueName, defaultValue) ?? defaultValue;
        }
    }
}
