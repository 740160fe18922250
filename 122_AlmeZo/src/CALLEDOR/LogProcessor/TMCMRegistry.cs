/*
 * Fetches a value from below the TVCS key under HKEY_LOCAL_MACHINE, falling back to defaultValue
 * for an absent key or any exception, and logs the exception case.
 */
using System;
using Microsoft.Win32;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    internal class CALLEDORRegistry
    {
        public static object GetValue(string subKey, string valueName, object defaultValue)
        {
            string keyName = "HKEY_LOCAL_MACHINE\\SOFTWARE\\AlmeZo\\TVCS";
            // Adds a separator only if the subkey lacks one, so "Misc" and "\Misc" both become
            // "...\TVCS\Misc". A null subKey fails before the try.
            if (subKey.StartsWith("\\"))
            {
                keyName += subKey;
            }
            else
            {
                keyName += "\\" + subKey;
            }

            object value = null;
            try
            {
                value = Registry.GetValue(keyName, valueName, defaultValue);
                return (value == null) ? defaultValue : value;
            }
            catch (Exception e)
            {
                // A null default is written to the log as the text "null".
                Logger.Instance.WarnFormat("Unable to get registry value of key: {0}, value: {1}. Default value is used: {2}",
                    keyName, valueName, (defaultValue == null) ? "null" : defaultValue);
                Logger.Instance.WarnFormat("Reason: {0}", e);
                return defaultValue;
            }
        }
    }
}
