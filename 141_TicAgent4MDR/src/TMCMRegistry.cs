/*
 * Reads and writes values under the TVCS key in HKLM. GetValue joins a sub-key onto that root
 * path. On a missing value or any exception, it returns the caller's default and logs warnings.
 * PrepareBackGroundSessionKey stores a fresh GUID string as BackgroundSession.
 */
using System;
using Microsoft.Win32;
using log4net;

using System.Runtime.InteropServices;

namespace TicAgent4MDR
{
    /// <summary>
    /// Registry access for values under the product's HKLM SOFTWARE\AlmeZo\TVCS key.
    /// </summary>
    static class TMCMRegistry
    {
        private static ILog m_log = LogManager.GetLogger(typeof(TMCMRegistry));
        public static Object GetValue(string subKey, string valueName, Object defaultValue)
        {
            string strDWordPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";
            
            // A null subKey throws here, before the try, so it does not fall back to the default.
            // Otherwise "X" and "\X" both give the path ...\TVCS\X.
            if (subKey.StartsWith("\\"))
                strDWordPath += subKey;
            else
                strDWordPath += "\\" + subKey;

            try
            {
                Object v = Microsoft.Win32.Registry.GetValue(strDWordPath, valueName, defaultValue);
                // Registry.GetValue returns null when the key itself is absent, so that case also
                // yields defaultValue.
                return v == null ? defaultValue : v;
            }
            catch (Exception ex)
            {
                m_log.WarnFormat("Unable to get registry value of key: {0}, value: {1}. Default value is used: {2}",
                    strDWordPath, valueName, defaultValue == null ? "null" : defaultValue);
                m_log.WarnFormat("Reason: {0}", ex);
                return defaultValue;
            }
        }

        public static void PrepareBackGroundSessionKey()
        {
            string valueName = "BackgroundSession";
            var strDWordPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";
            // Each call overwrites the value with a new random GUID, and SetValue creates the key
            // if it is absent.
            var value = System.Guid.NewGuid().ToString();
            Microsoft.Win32.Registry.SetValue(strDWordPath, valueName, value, RegistryValueKind.String);
            return;
        }
    }
}
