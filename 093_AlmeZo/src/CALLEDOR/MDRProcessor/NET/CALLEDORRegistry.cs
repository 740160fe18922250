/*
 * Reads values under a fixed HKEY_LOCAL_MACHINE software key, returning the caller's default when
 * a value is missing or unreadable, and writes a new random GUID string as its BackgroundSession
 * value.
 */
namespace AlmeZo.CALLEDOR.MDRProcessor.NET
{
    using System;

    internal static class CALLEDORRegistry
    {
        public static object GetValue(string subKey, string valueName, object defaultValue)
        {
            string domain = "HKEY_LOCAL_MACHINE\\SOFTWARE\\AlmeZo\\TVCS";
            // Both "\X" and "X" resolve to the same path ending in TVCS\X.
            if (subKey.StartsWith("\\"))
            {
                domain += subKey;
            }
            else
            {
                domain = domain + "\\" + subKey;
            }

            try
            {
                object value = Microsoft.Win32.Registry.GetValue(domain, valueName, defaultValue);
                // Registry.GetValue gives null when the key itself is absent, so that case also
                // yields the default.
                return value == null ? defaultValue : value;
            }
            catch (Exception ex)
            {
                // Read failures are logged as warnings and never rethrown.
                Logger.Instance.WarnFormat("Unable to get registry value of key: {0}, value: {1}. Default value is used: {2}", domain, valueName, defaultValue == null ? "null" : defaultValue);
                Logger.Instance.WarnFormat("Reason: {0}", ex);
                return defaultValue;
            }
        }

        /// <summary>
        /// Write BackgroundSession registry key.
        /// </summary>
        public static void PrepareBackGroundSessionKey()
        {
            string registryValueName = "BackgroundSession";
            string registryValuePath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\AlmeZo\\TVCS";
            // Each call overwrites the previous value with a new GUID.
            string value = Guid.NewGuid().ToString();
            Microsoft.Win32.Registry.SetValue(registryValuePath, registryValueName, value, Microsoft.Win32.RegistryValueKind.String);
        }
    }
}
