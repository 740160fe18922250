/*
 * Reads named settings through a SystemConfigurationXmlWrapper. GetInstallPath uses that lookup
 * with a fixed key to return the installation path.
 */
using log4net;
using System;
using System.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.WebServiceProvider.NET.Service
{
    /// <summary>
    /// ConfigService.cs
    /// </summary>
	public class ConfigService
	{
        #region Variables

        private readonly ILog m_Logger = log4net.LogManager.GetLogger(typeof(ConfigService));                  //log4net Logger
        
		#endregion
        #region Public Method

        /// <summary>
        /// Gets the system configuration setting.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>value with the setting key</returns>
		public string GetSystemConfigurationSetting(string key)
		{
			string retValue = string.Empty;

            // A new wrapper, constructed with the argument true, is made on every call, so
            // repeated lookups share no wrapper instance.
            SystemConfigurationXmlWrapper systemConfigurationXmlWrapper = new SystemConfigurationXmlWrapper(true);

			try 
			{
				retValue = systemConfigurationXmlWrapper.GetValueByParameterName(key);
			}
			catch(Exception )
			{
				// The catch only rethrows, so lookup exceptions reach the caller unchanged and are
				// not logged here; GetInstallPath is the caller that logs them.
				throw;
			}

			return retValue;
		}        

        /// <summary>
        /// Get Installation Path
        /// </summary>
        /// <returns>install path</returns>
        public string GetInstallPath()
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            string installPath = string.Empty;

            // Whatever the lookup returns for the key, including an empty string, is logged and
            // returned as is, with no check that the path exists.
            try
            {
                //Get Intallation Path
                installPath = GetSystemConfigurationSetting("m_strTMS_InstallPath");
                m_Logger.DebugFormat("__{0}__: {1}: installPath = {2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, installPath); 
            }
            catch (Exception exc)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc.ToString());
                // Lookup errors are logged here with the full exception text, then rethrown with
                // their original stack trace.
                throw;
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return installPath;
        }

        #endregion
	}
}
