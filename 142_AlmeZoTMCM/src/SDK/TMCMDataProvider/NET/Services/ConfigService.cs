/*
 * Looks up a system configuration value. It translates the SDK's SystemConfigurationProperty into
 * the utility layer's enum through a fixed dictionary, then asks the utility Config class for that
 * setting. The value is written to the debug log with the password property masked. Any failure,
 * including a property absent from the mapping, is logged and rethrown to the caller.
 */
using System;
using System.Collections.Generic;

using log4net;
using System.Reflection;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using TMCMAPIUtility = AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using System.Web.Configuration;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    /// <summary>
    /// Provides an interface to get system configuration value.
    /// </summary>
    public static class ConfigService
    {
        /// <summary>
        /// Logger to log every action
        /// </summary>
        private static readonly ILog m_Logger = log4net.LogManager.GetLogger(typeof(ConfigService));

        /// <summary>
        /// Only these five properties can be queried. Any other SystemConfigurationProperty value
        /// makes the dictionary lookup throw KeyNotFoundException, which the catch below logs and
        /// rethrows. The two enums are paired here by name, not by numeric value.
        /// </summary>
        private static Dictionary<SystemConfigurationProperty, TMCMAPIUtility.NET.Shared.SystemConfigurationProperty> m_MappingDictionary
            = new Dictionary<SystemConfigurationProperty, TMCMAPIUtility.NET.Shared.SystemConfigurationProperty>()
            {
                { SystemConfigurationProperty.MaxSMTPReportKBSize, TMCMAPIUtility.NET.Shared.SystemConfigurationProperty.MaxSMTPReportKBSize },
                { SystemConfigurationProperty.IGServer, TMCMAPIUtility.NET.Shared.SystemConfigurationProperty.IGServer },
                { SystemConfigurationProperty.IGAccount, TMCMAPIUtility.NET.Shared.SystemConfigurationProperty.IGAccount },
                { SystemConfigurationProperty.IGPassword, TMCMAPIUtility.NET.Shared.SystemConfigurationProperty.IGPassword },
                { SystemConfigurationProperty.ThreatConnection, TMCMAPIUtility.NET.Shared.SystemConfigurationProperty.ThreatConnection },
            };

        /// <summary>
        /// Gets system configuration setting
        /// </summary>
        /// <param name="propertyName">the configuration property</param>
        /// <returns>the value of specific property</returns>
        public static string GetSystemConfigurationSetting(SystemConfigurationProperty propertyName)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter function: Query the setting with '{2}'", typeof(ConfigService).Name, MethodInfo.GetCurrentMethod().Name, propertyName.ToString());
            string strRet = string.Empty;
            try
            {
                strRet = TMCMAPIUtility.NET.Bussiness.Config.GetSystemConfigurationSetting(m_MappingDictionary[propertyName]);
                // Only IGPassword is masked with asterisks; every other value, including
                // IGAccount, goes to the debug log exactly as returned.
                m_Logger.DebugFormat("__{0}__: {1}: Get the value '{2}' with the property '{3}'",
                        typeof(ConfigService).Name, MethodInfo.GetCurrentMethod().Name,
                        propertyName == SystemConfigurationProperty.IGPassword ? "******" : strRet,
                        m_MappingDictionary[propertyName].ToString());
            }
            catch (Exception e)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", typeof(ConfigService).Name, MethodInfo.GetCurrentMethod().Name, e.ToString());
                throw;
            }

            return strRet;
        }
    }
}
