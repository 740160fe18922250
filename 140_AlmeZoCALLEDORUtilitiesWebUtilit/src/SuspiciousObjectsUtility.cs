/*
 * Lazily reads an install path from the system configuration XML, derives a Web.Config path from
 * it, and caches both values in static fields. InitLog4net configures log4net from that file,
 * which on first use triggers GetLoggerLocation and then GetInstallPath.
 */
using System;
using System.IO;

using log4net;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;


namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.SuspiciousObjectsModule
{
    internal class SuspiciousObjectsUtility
    {
        #region Constants Init
        private static string m_InstallPath = String.Empty;

       
        #endregion

        #region COMMON Methods

        #region Key Fun

        private const string INSTALL_PATH = "m_strTMS_InstallPath";

        public static string GetInstallPath()
        {
            // An empty cache means not yet loaded, so the XML is read again on every call for as
            // long as the stored value stays empty.
            if (m_InstallPath == String.Empty)
            {

                SystemConfigurationXmlWrapper xmlWrapper = new SystemConfigurationXmlWrapper();
                xmlWrapper.LoadFromFile("");
                m_InstallPath = xmlWrapper.GetValueByParameterName(INSTALL_PATH);

            }

            return m_InstallPath;
        }


        private static string m_LoggerLocation = String.Empty;

        private const string WEB_CONFIGURE_PATH = "WebUI\\WebApp\\Web.Config";
        public static string GetLoggerLocation()
        {
            if (m_LoggerLocation == String.Empty)
            {
                // This joins the two strings with no separator, so the install path must end with
                // a backslash; for example, "C:\App\" gives "C:\App\WebUI\WebApp\Web.Config".
                m_LoggerLocation = GetInstallPath() + WEB_CONFIGURE_PATH;
            }
            return m_LoggerLocation;
        }
        #endregion
        #region log4net
        /// <summary>
        /// set initial to be called when new thread start first time.
        /// </summary>
        public static void InitLog4net()
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo(GetLoggerLocation()));
        }

        #endregion

        #endregion

    }
}
