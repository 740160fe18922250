/*
 * Reads product settings as strings from HKEY_LOCAL_MACHINE under the product's registry key. The
 * base key is chosen from the process architecture. Every named getter goes through the protected
 * GetRegistryValue, which trims the result and turns a missing key or value into an empty string.
 */
namespace LogForwarder.Config
{
    using System;
    using Microsoft.Win32;

    public class CMConfiguration
    {
        private static string AlmeZo_Home_Registry
        {
            get
            {
                // An x86 process uses the plain path, which Windows redirects to the 32-bit view;
                // other processes name the Wow6432Node path directly, so on 64-bit Windows both
                // read the 32-bit registry view.
                if (Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") == "x86")
                    return @"SOFTWARE\AlmeZo";
                else
                    return @"SOFTWARE\Wow6432Node\AlmeZo";
            }
        }

        public static string CM_Home_Registry
        {
            get { return AlmeZo_Home_Registry + @"\TVCS"; }
        }

        public static string GetRegistryValue(string strHomeDirectory, string key)
        {
            string strValue = string.Empty;
            RegistryKey objRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strHomeDirectory);
            if (objRegKey != null)
            {
                // Returns null when the value name is absent, and a value stored with a non-string
                // type makes this cast throw.
                strValue = (string)objRegKey.GetValue(key);
                objRegKey.Close();
            }

            return strValue;
        }

        protected static string GetRegistryValue(string key)
        {
            // A missing value name is treated as an empty string, as when the key is
            // missing.
            return (GetRegistryValue(CM_Home_Registry, key) ?? string.Empty).Trim();
        }

        public static string GetCMVersion()
        {
            return GetRegistryValue("MenuVersion");
        }

        public static string GetCMServicePackVersion()
        {
            return GetRegistryValue("ServicePackVersion");
        }

        public static bool IsCMServer()
        {
            // True only when MenuVersion exists and is not blank after trimming.
            return GetCMVersion() != string.Empty;
        }

        public static string GetCMLanguage()
        {
            return GetRegistryValue("Language");
        }

        public static string GetCMHomePath()
        {
            return GetRegistryValue("HomeDirectory");
        }

        public static string GetCMWebAddress()
        {
            return GetRegistryValue("WebAddress");
        }
    }
}
