/*
 * Reads the five REST client settings from system configuration and packs them into a dictionary
 * keyed by EPASRESTfulSettings. GetEPASRESTfulSettings opens one SystemConfigurationXmlWrapper,
 * passes it to each per-setting getter, then calls ClearResource once all reads are done. Each
 * getter looks up a parameter named after its enum member and falls back to its own default only
 * when the lookup throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AlmeZo.TMCM.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using log4net;

namespace AlmeZo.ExternalSdkUtility.NET.Business
{
    public class ConfigWrapper
    {

        #region Constructor

        public ConfigWrapper() { }

        #endregion

        #region Data member
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(ConfigWrapper));

        /// <summary>
        /// Member names double as configuration parameter names through ToString, so renaming a
        /// member changes which parameter is read.
        /// </summary>
        public enum EPASRESTfulSettings
        {
            m_EPASRESTfulFQDN,
            m_EPASRESTfulDocumentID,
            m_EPASRESTfulExpCrontab,
            m_EPASRESTfulClientTimeoutSeconds,
            m_EPASRESTfulClientMaxRetry
        }

        #endregion

        #region Method

        /// <summary>
        /// Returns an empty string if the lookup throws; an empty value makes GetNotices log an
        /// error and skip the request.
        /// </summary>
        public string GetEPASRESTfulServiceUri(SystemConfigurationXmlWrapper configWrapper)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            // Only an exception keeps this default; any value the lookup returns, including an
            // empty string, replaces it. All five getters follow this pattern.
            string serverUri = string.Empty;
            try
            {
                serverUri = configWrapper.GetValueByParameterName(EPASRESTfulSettings.m_EPASRESTfulFQDN.ToString());
            }
            catch (Exception exception)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Use the default value because the exception occured, Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function, serverUri={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, serverUri);
            return serverUri;
        }

        /// <summary>
        /// Same pattern with an empty default; GetNotices uses this value in the URI path and
        /// passes it to GetJwtToken.
        /// </summary>
        public string GetEPASRESTfulDocumentID(SystemConfigurationXmlWrapper configWrapper)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            string docuemntID = string.Empty;
            try
            {
                docuemntID = configWrapper.GetValueByParameterName(EPASRESTfulSettings.m_EPASRESTfulDocumentID.ToString());
            }
            catch (Exception exception)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Use the default value because the exception occured, Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
            }


            m_Logger.DebugFormat("__{0}__: {1}: Leave Function, docuemntID={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, docuemntID);
            return docuemntID;
        }

        public string GetEPASRESTfulJWTExpCrontab(SystemConfigurationXmlWrapper configWrapper)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            // The default schedule fires every tenth minute, so a token built from it expires at
            // the next multiple of ten minutes past the hour.
            string serverUri = "*/10 * * * *";
            try
            {
                serverUri = configWrapper.GetValueByParameterName(EPASRESTfulSettings.m_EPASRESTfulExpCrontab.ToString());
            }
            catch (Exception exception)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Use the default value because the exception occured, Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function, serverUri={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, serverUri);
            return serverUri;
        }

        public string GetEPASRESTfulClientTimeout(SystemConfigurationXmlWrapper configWrapper)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            // Kept as a string; GetNotices parses it with int.Parse and multiplies it by 1000 for
            // the request timeout.
            string timeout = "10";
            try
            {
                timeout = configWrapper.GetValueByParameterName(EPASRESTfulSettings.m_EPASRESTfulClientTimeoutSeconds.ToString());
            }
            catch (Exception exception)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Use the default value because the exception occured, Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function, serverUri={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, timeout);
            return timeout;
        }

        public string GetEPASRESTfulClientMaxRetry(SystemConfigurationXmlWrapper configWrapper)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            // The default of 1 means two attempts in GetNotices, since its loop runs while the
            // counter is above -1.
            string maxRetry = "1";
            try
            {
                maxRetry = configWrapper.GetValueByParameterName(EPASRESTfulSettings.m_EPASRESTfulClientMaxRetry.ToString());
            }
            catch (Exception exception)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Use the default value because the exception occured, Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function, serverUri={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, maxRetry);
            return maxRetry;
        }

        /// <summary>
        /// Adds all five keys to a fresh dictionary, so the indexer in
        /// EpasSdkNoticesService.GetSettingValues always finds them after this call.
        /// </summary>
        public Dictionary<EPASRESTfulSettings, string> GetEPASRESTfulSettings()
        {
            Dictionary<EPASRESTfulSettings, string> settings = new Dictionary<EPASRESTfulSettings, string>();
            SystemConfigurationXmlWrapper configWrapper = new SystemConfigurationXmlWrapper(true);

            settings.Add(EPASRESTfulSettings.m_EPASRESTfulFQDN, GetEPASRESTfulServiceUri(configWrapper));
            settings.Add(EPASRESTfulSettings.m_EPASRESTfulDocumentID, GetEPASRESTfulDocumentID(configWrapper));
            settings.Add(EPASRESTfulSettings.m_EPASRESTfulExpCrontab, GetEPASRESTfulJWTExpCrontab(configWrapper));
            settings.Add(EPASRESTfulSettings.m_EPASRESTfulClientTimeoutSeconds, GetEPASRESTfulClientTimeout(configWrapper));
            settings.Add(EPASRESTfulSettings.m_EPASRESTfulClientMaxRetry, GetEPASRESTfulClientMaxRetry(configWrapper));

            // Called after the last read because every getter shares this one wrapper.
            configWrapper.ClearResource();
            return settings;
        }

        #endregion

    }
}
