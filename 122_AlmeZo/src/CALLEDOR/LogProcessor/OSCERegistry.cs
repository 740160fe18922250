/*
 * Reads one value below the OfficeScan key under HKEY_LOCAL_MACHINE and returns defaultValue when
 * the key is missing or the read throws; a thrown read is logged as a warning first.
 */
using System;
using Microsoft.Win32;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    internal class OSCERegistry
    {
        public static object GetValue(string subKey, string valueName, object defaultValue)
        {
            string keyName = "HKEY_LOCAL_MACHINE\\SOFTWARE\\AlmeZo\\OfficeScan";
            // "Misc" and "\Misc" both give "...\OfficeScan\Misc". A null subKey throws here,
            // outside the try.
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
                // Registry.GetValue returns null when the key itself is absent, so that case is
                // mapped to the default.
                return (value == null) ? defaultValue : value;
            }
            catch (Exception e)
            {
                Logger.Instance.WarnFormat("Unable to get registry value of key: {0}, value: {1}. Default value is used: {2}",
                    keyName, valueName, (defaultValue == null) ? "null" : defaultValue);
                Logger.Instance.WarnFormat("Reason: {0}", e);
                return defaultValue;
            }
        }
    }
}
