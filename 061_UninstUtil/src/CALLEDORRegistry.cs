/*
 * Reads and writes values under one fixed HKLM base key. GetValue joins a relative subkey onto
 * that base and returns the caller's default when the key or value is missing or the read throws.
 * PrepareBackGroundSessionKey stores a fresh GUID string there.
 */
using Microsoft.Win32;
using System;

namespace UninstUtil
{
    internal static class CALLEDORRegistry
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(CALLEDORRegistry));

        /// <summary>
        /// subKey gets exactly one separating backslash, so @"\Package\X" and "Package\X" both give
        /// base + @"\Package\X". A null subKey throws from StartsWith before the try is reached.
        /// </summary>
        public static object GetValue(string subKey, string valueName, object defaultValue)
        {
            string path = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\DALVADEX";

            if (subKey.StartsWith(@"\"))
            {
                path += subKey;
            }
            else
            {
                path = path + @"\" + subKey;
            }

            try
            {
                object value = Registry.GetValue(path, valueName, defaultValue);

                // Registry.GetValue returns null when the key itself does not exist, so that case
                // also yields defaultValue.
                return value == null ? defaultValue : value;
            }
            catch (Exception e)
            {
                Logger.WarnFormat("Unable to get registry value of key: {0}, value: {1}. Default value is used: {2}", path, valueName, (defaultValue == null ? "null" : defaultValue));
                Logger.WarnFormat("Reason: {0}", e);
                return defaultValue;
            }
        }

        public static void PrepareBackGroundSessionKey()
        {
            string keyName = "BackgroundSession";
            string hKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\DALVADEX";
            string val = Guid.NewGuid().ToString();
            // Registry.SetValue creates the key if it is absent and overwrites any earlier value,
            // so each call replaces the stored GUID.
            Registry.SetValue(hKey, keyName, val, RegistryValueKind.String);
        }
    }
}
