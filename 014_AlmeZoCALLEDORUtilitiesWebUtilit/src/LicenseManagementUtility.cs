/*
 * Finds the install path once and caches it in a static field, and builds the logger location from
 * it. GetLoggerLocation calls GetInstallPath, so both values come from the same configuration
 * lookup.
 */
using System;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule
{
    public class LicenseManagementUtility
    {
        /// <summary>
        /// The parameter name looked up in the system configuration XML, not a path itself.
        /// </summary>
        private const string INSTALL_PATH = "m_strTMS_InstallPath";
        private const string WEB_CONFIGURE_PATH = "WebUI\\WebApp\\Web.Config";

        private static string m_InstallPath = string.Empty;
        private static string m_LoggerLocation = string.Empty;

        public static string GetInstallPath()
        {
            // An empty cache triggers a reload, so if the lookup returns an empty string, every
            // call reads the file again.
            if (m_InstallPath == String.Empty)
            {
                // The wrapper is loaded with an empty file name and then asked for the value
                // stored under INSTALL_PATH.
                XmlUtility.SystemConfigurationXmlWrapper xml = new XmlUtility.SystemConfigurationXmlWrapper();
                ((XmlUtility.XmlWrapper)xml).LoadFromFile("");

                m_InstallPath = xml.GetValueByParameterName(INSTALL_PATH);
            }
            return m_InstallPath;
        }

        public static string GetLoggerLocation()
        {
            if (m_LoggerLocation == string.Empty)
            {
                // Plain concatenation with no separator added: an install path of C:\App\ gives
                // C:\App\WebUI\WebApp\Web.Config, so the install path has to end with a backslash.
                m_LoggerLocation = LicenseManagementUtility.GetInstallPath() + WEB_CONFIGURE_PATH;
            }

            return m_LoggerLocation;
        }

    }
}
