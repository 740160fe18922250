/*
 * Reads and writes values under one fixed HKEY_LOCAL_MACHINE base key: GetValue joins a subkey
 * onto that base and falls back to the caller's default when the read yields nothing or throws,
 * and PrepareBackGroundSessionKey stores a newly generated GUID string there.
 */
using System;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace AlmeZo.CALLEDOR.CMEFScheduler.NET
{
    internal static class CALLEDORRegistry
    {
        public static object GetValue(string subKey, string valueName, object defaultValue)
        {
            var baseKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";

            // A leading backslash serves as the separator, so "\Package\X" and "Package\X" both
            // resolve to the base path plus \Package\X.
            if (subKey.StartsWith(@"\"))
            {
                baseKey += subKey;
            }
            else
            {
                baseKey = baseKey + @"\" + subKey;
            }

            try
            {
                var value = Microsoft.Win32.Registry.GetValue(baseKey, valueName, defaultValue);
                // Registry.GetValue returns null when the key itself is missing, so that case also
                // yields the default.
                return value == null ? defaultValue : value;
            }
            catch (Exception e)
            {
                Logger.Instance.WarnFormat("Unable to get registry value of key: {0}, value: {1}. Default value is used: {2}", baseKey, valueName, defaultValue == null ? "null" : defaultValue);
                Logger.Instance.WarnFormat("Reason: {0}", e);
                return defaultValue;
            }
        }

        public static void PrepareBackGroundSessionKey()
        {
            string customPropName = "BackgroundSession";
            var baseKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";
            string guid = System.Guid.NewGuid().ToString();
            Microsoft.Win32.Registry.SetValue(baseKey, customPropName, guid, RegistryValueKind.String);
        }
    }
}
