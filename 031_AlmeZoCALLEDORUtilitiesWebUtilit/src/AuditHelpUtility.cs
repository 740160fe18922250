using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
	public class AuditHelpUtility
	{
		private const string INSTALL_PATH = "m_strTMS_InstallPath";
		private const string WEB_CONFIGURE_PATH = @"WebUI\WebApp\Web.Config";

		private static string m_InstallPath = string.Empty;
		private static string m_LoggerLocation = string.Empty;

		///<summary>
		///This function will return the path of service installation.
		///</summary>
		///<returns> the path of service installation.</returns>
		public static string GetInstallPath()
		{
			// An empty string marks "not yet loaded", so if the configuration yields an empty
			// value the lookup is repeated on every call. The check and assignment are not locked,
			// so concurrent first calls may each load the file.
			if (m_InstallPath == string.Empty)
			{

				SystemConfigurationXmlWrapper xmlWrapper = new SystemConfigurationXmlWrapper();
				xmlWrapper.LoadFromFile("");
				m_InstallPath = xmlWrapper.GetValueByParameterName(INSTALL_PATH);
			}

			return m_InstallPath;
		}

		///<summary>
		///This function will return the path of logger location.
		///</summary>
		///<returns> the path of logger location.</returns>
		public static string GetLoggerLocation()
		{

			if (m_LoggerLocation == string.Empty)
			{
				// Plain concatenation with no separator, so the install path must already end in a
				// backslash for this to name a file under it.
				m_LoggerLocation = GetInstallPath() + WEB_CONFIGURE_PATH;
			}

			return m_LoggerLocation;
		}
	}
}
