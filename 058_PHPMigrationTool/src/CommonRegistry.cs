/*
 * Reads installation settings from the local machine registry. It gets the IIS major version from
 * the W3SVC Parameters key, and the TMCM install directory and web site ID from a vendor key whose
 * path depends on the machine architecture. getOSArchitecture chooses between the plain and
 * Wow6432Node forms of that key, and every lookup goes through the one HKEY_LOCAL_MACHINE handle
 * held in hklm.
 */
using System;
using System.Security;
using Microsoft.Win32;
using System.Security.Permissions;

namespace PHPMigrationTool
{
    //This is the class to manage all registry key operations.
    public class CommonRegistry
    {
        // TMTM Registry
        private String TMCM_Key = @"SOFTWARE\AlmeZo\TVCS";
        /// <summary>
        /// Used instead of TMCM_Key when getOSArchitecture reports x64; whichever key is used must
        /// hold the HomeDirectory and WebSite values.
        /// </summary>
        private String TMCM_Key64 = @"SOFTWARE\Wow6432Node\AlmeZo\TVCS";
        private String IIS_Para = @"SYSTEM\CurrentControlSet\Services\W3SVC\Parameters";
        private String TMCM_Value_InstallPath = @"HomeDirectory";
        private String TMCM_Value_WebSiteID = @"WebSite";
        private String ENV_ProcessorArcitecture = "PROCESSOR_ARCHITECTURE";
        private string X86_StringPattern = "x86";
        private String IIS_MajorVersion = @"MajorVersion";

        private enum ProcessorArchitecture
        {
            x86 = 0,
            x64
        };

        Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;

        public CommonRegistry()
        {
        }

        /// <summary>
        /// Gets information of IIS.
        /// </summary>
        /// <param name="m_IISVersion">return IIS version</param>
        /// <param name="m_IISUser">return IIS user name</param>
        /// <returns></returns>
        public int GetTmcmIISInfo(ref int m_IISVersion, ref string m_IISUser)
        {
            // Opened read-only; a null result ends the method with -500 and leaves both ref
            // arguments as the caller passed them.
            Microsoft.Win32.RegistryKey hkCmTvcsKey = hklm.OpenSubKey(IIS_Para);
            if (null != hkCmTvcsKey)
            {
                Console.WriteLine("Get registry key from {0}", IIS_Para);
                // The value is read through ToString and then int.Parse, so a stored 10 becomes
                // "10" and then 10.
                m_IISVersion = int.Parse(hkCmTvcsKey.GetValue(IIS_MajorVersion).ToString());
                // Version 7 or later maps to IIS_IUSRS, exactly 6 to IIS_WPG, and anything lower
                // to ASPNET; for example, version 10 gives IIS_IUSRS.
                if (m_IISVersion >= 7)
                {
                    m_IISUser = "IIS_IUSRS";
                }
                else if (m_IISVersion >= 6)
                {
                    m_IISUser = "IIS_WPG";
                }
                else
                {
                    m_IISUser = "ASPNET";
                }
                return 0;
            }
            else
            {
                Console.WriteLine("Cannot find IIS registry key 'SYSTEM\\CurrentControlSet\\Services\\W3SVC\\Parameters'.");
                return -500;
            }
        }
        
        /// <summary>
        /// Gets web side id from TMCM registry.
        /// </summary>
        /// <returns></returns>
        public string GetTmcmWebSiteID()
        {
            // The key path is chosen on each call, and the plain path is used only when the
            // machine reports x86 or reports nothing.
            string tmcm_key = (getOSArchitecture() == ProcessorArchitecture.x86 ? TMCM_Key : TMCM_Key64);
            Microsoft.Win32.RegistryKey hkCmTvcsKey = hklm.OpenSubKey(tmcm_key);
            return hkCmTvcsKey.GetValue(TMCM_Value_WebSiteID).ToString();
        }
        /// <summary>
        /// Gets "HomeDirectory" from TMCM registry.
        /// </summary>
        /// <returns></returns>
        public string GetTmcmInstallPath()
        {
            string tmcm_key = (getOSArchitecture() == ProcessorArchitecture.x86 ? TMCM_Key : TMCM_Key64);
            Microsoft.Win32.RegistryKey hkCmTvcsKey = hklm.OpenSubKey(tmcm_key);
            return hkCmTvcsKey.GetValue(TMCM_Value_InstallPath).ToString();
        }

        /// <summary>
        /// Gets platform.
        /// </summary>
        /// <returns></returns>
        private ProcessorArchitecture getOSArchitecture()
        {
            // The Machine target reads the machine-wide setting rather than the current process's
            // own environment block.
            string isOS64 = System.Environment.GetEnvironmentVariable(ENV_ProcessorArcitecture, EnvironmentVariableTarget.Machine);
            // Only the first three characters are compared, ignoring case: "AMD64" gives x64,
            // "x86" gives x86, and a missing or empty value falls through to x86.
            if (!string.IsNullOrEmpty(isOS64) && string.Compare(isOS64, 0, X86_StringPattern, 0, 3, true) != 0)
            {
                return ProcessorArchitecture.x64;
            }

            return ProcessorArchitecture.x86;
        }
    }
}
