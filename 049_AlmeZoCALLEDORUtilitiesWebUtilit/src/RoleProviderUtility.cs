/*
 * Reads the install path from the system configuration XML once, caches it in a static field, and
 * builds and caches the Web.Config path from it.
 */
using System.Web;
using System.Web.Configuration;
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.RoleManager
{
    public class RoleProviderUtility
    {
        private const string INSTALL_PATH = "m_strTMS_InstallPath";
        private const string WEB_CONFIGURE_PATH = @"WebUI\WebApp\Web.Config";
        private static string m_InstallPath = string.Empty;
        private static string m_LoggerLocation = string.Empty;
        public static string GetInstallPath()
        {
            // An empty lookup result leaves the cache empty, so the XML is read again on the next
            // call.
            if (m_InstallPath == string.Empty)
            {
                XmlUtility.SystemConfigurationXmlWrapper XmlWrapper = new XmlUtility.SystemConfigurationXmlWrapper();
                XmlWrapper.LoadFromFile("");
                m_InstallPath = XmlWrapper.GetValueByParameterName(INSTALL_PATH);
            }

            return m_InstallPath;
        }

        public static string GetLoggerLocation()
        {
            if (m_LoggerLocation == string.Empty)
            {
                // Plain concatenation adds no separator, so the install path must end in a
                // backslash: C:\App\ gives C:\App\WebUI\WebApp\Web.Config.
                m_LoggerLocation = GetInstallPath() + WEB_CONFIGURE_PATH;
            }
            return m_LoggerLocation;
        }
    }
}
