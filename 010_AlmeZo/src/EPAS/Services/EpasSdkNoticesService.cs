/*
 * Fetches the upgrade notices for one configured document from an HTTPS REST endpoint and returns
 * the raw response body. GetNotices reloads all settings from ConfigWrapper into m_Settings and
 * builds the URI from the FQDN and document ID. A retry loop then derives a token expiry from a
 * crontab, gets a bearer token from EpasSdkAuthorizationWrapper and calls SendRequest. Only
 * WebException is retried; other failures are logged and rethrown. Missing settings or exhausted
 * retries yield an empty string.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Text;
using System.Collections.Generic;

using AlmeZo.EPAS.Business;
using AlmeZo.ExternalSdkUtility.NET.Business;
using log4net;
using NCrontab;

namespace AlmeZo.EPAS.Services
{
    public class EpasSdkNoticesService : ExternalSdkUtility.NET.Services.IExternalSdkNoticesService
    {
        #region DataMember
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(EpasSdkNoticesService));
        private EpasSdkAuthorizationWrapper m_AuthorizationWrapper = new EpasSdkAuthorizationWrapper();
        /// <summary>
        /// Replaced wholesale at the start of every GetNotices call; until then it is empty, and
        /// any GetSettingValues call throws KeyNotFoundException.
        /// </summary>
        private Dictionary<ConfigWrapper.EPASRESTfulSettings, string> m_Settings = new Dictionary<ConfigWrapper.EPASRESTfulSettings, string>();
        #endregion

        #region private method
        private string GetSettingValues(ConfigWrapper.EPASRESTfulSettings settingName)
        {
            // The indexer throws if the key was never added; the ?? only turns a stored null into
            // an empty string, so callers can test the result with IsNullOrEmpty.
            return m_Settings[settingName] ?? string.Empty;
        }

        /// <summary>
        /// Performs one GET and reads the whole body as UTF-8; it does no retrying itself, so a
        /// WebException from GetResponse propagates to the loop in GetNotices.
        /// </summary>
        private string SendRequest(Uri issuer, WebHeaderCollection webHeaders, int timeoutSeconds)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter function, EPAS RESTful service's URI={2}.", this.GetType().Name, MethodBase.GetCurrentMethod().Name, issuer.AbsoluteUri);
            string responseString = string.Empty;
            HttpWebRequest serviceRequest = (HttpWebRequest)WebRequest.Create(issuer);
            serviceRequest.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(m_AuthorizationWrapper.ValidateServerCertificate);
            serviceRequest.Method = "GET";
            serviceRequest.ContentType = "application/json;charset=utf-8";
            // Timeout is in milliseconds, so the default 10 seconds becomes 10000.
            serviceRequest.Timeout = timeoutSeconds * 1000;
            // Assigning the collection replaces any headers already on the request with the
            // caller's, which carry the Authorization bearer token.
            serviceRequest.Headers = webHeaders;
            m_Logger.DebugFormat("__{0}__: {1}: Send HTTP GET request with EPAS RESTful service.", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            using (WebResponse webResponse = serviceRequest.GetResponse())
            {
                using (StreamReader responseStreamReader = new StreamReader(webResponse.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    responseString = responseStreamReader.ReadToEnd();
                }
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave function, responseString={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, responseString);
            return responseString;
        }
        #endregion

        #region public method
        public string GetNotices()
        {
            //GET https://{0}/sets/{1}/upgrades, content type=application/json
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            string messageString = string.Empty;
            // Defaults used when the timeout or retry setting is empty.
            int timeoutSeconds = 10;
            int maxRetry = 1;

            try
            {
                m_Settings = new ConfigWrapper().GetEPASRESTfulSettings();
                if (!string.IsNullOrEmpty(GetSettingValues(ConfigWrapper.EPASRESTfulSettings.m_EPASRESTfulFQDN))
                    && !string.IsNullOrEmpty(GetSettingValues(ConfigWrapper.EPASRESTfulSettings.m_EPASRESTfulDocumentID)))
                {
                    Uri issuer = new Uri(string.Format("https://{0}/sets/{1}/upgrades", GetSettingValues(ConfigWrapper.EPASRESTfulSettings.m_EPASRESTfulFQDN), GetSettingValues(ConfigWrapper.EPASRESTfulSettings.m_EPASRESTfulDocumentID)));
                    m_Logger.DebugFormat("__{0}__: {1}: RESTful URI={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, issuer.AbsoluteUri);
                    if (!string.IsNullOrEmpty(GetSettingValues(ConfigWrapper.EPASRESTfulSettings.m_EPASRESTfulClientTimeoutSeconds)))
                    {
                        // A non-numeric value makes int.Parse throw FormatException, which skips
                        // the retry loop and reaches the outer catch to be logged and rethrown.
                        timeoutSeconds = int.Parse(GetSettingValues(ConfigWrapper.EPASRESTfulSettings.m_EPASRESTfulClientTimeoutSeconds));
                    }
                    if (!string.IsNullOrEmpty(GetSettingValues(ConfigWrapper.EPASRESTfulSettings.m_EPASRESTfulClientMaxRetry)))
                    {
                        maxRetry = int.Parse(GetSettingValues(ConfigWrapper.EPASRESTfulSettings.m_EPASRESTfulClientMaxRetry));
                    }
                    // Runs maxRetry + 1 attempts: with maxRetry 1 the counter goes 1, then 0, and
                    // the loop stops at -1; maxRetry 0 gives one attempt, and a negative value
                    // gives none and returns an empty string.
                    while (maxRetry > -1)
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: The remaining retry count={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, maxRetry.ToString());
                        try
                        {
                            WebHeaderCollection webHeaders = new WebHeaderCollection();
                            DateTime utcNow = DateTime.UtcNow;
                            CrontabSchedule cron = CrontabSchedule.Parse(GetSettingValues(ConfigWrapper.EPASRESTfulSettings.m_EPASRESTfulExpCrontab));
                            DateTime expiredTime = cron.GetNextOccurrence(utcNow);
                            m_Logger.DebugFormat("__{0}__: {1}: UtcNow={2}, Cron={3}, expiredTime={4}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, utcNow.ToString(), GetSettingValues(ConfigWrapper.EPASRESTfulSettings.m_EPASRESTfulExpCrontab), expiredTime.ToString());
                            string documentID = GetSettingValues(ConfigWrapper.EPASRESTfulSettings.m_EPASRESTfulDocumentID);
                            m_Logger.DebugFormat("__{0}__: {1}: Try to get notices with document ID={2} by EPAS RESTful service.", this.GetType().Name, MethodBase.GetCurrentMethod().Name, documentID);
                            webHeaders.Add(HttpRequestHeader.Authorization, string.Format("Bearer {0}",
                                               m_AuthorizationWrapper.GetJwtToken(documentID, expiredTime)));
                            messageString = SendRequest(issuer, webHeaders, timeoutSeconds);
                            // Leaves the loop on the first successful response.
                            break;
                        }
                        catch (WebException webEx)
                        {
                            m_Logger.ErrorFormat("__{0}__: {1}: WebException={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, webEx.ToString());
                            // Only web failures consume a retry; if every attempt fails,
                            // messageString stays empty and no exception is raised.
                            maxRetry--;
                        }
                    }
                }
                else
                {
                    // Reached when the FQDN or document ID is empty; the method then returns an
                    // empty string rather than throwing.
                    m_Logger.ErrorFormat("__{0}__: {1}: Do nothing becasue EPAS RESTful seetings do not be declared. FQDN={2}, Document ID={3}.", this.GetType().Name, MethodBase.GetCurrentMethod().Name, GetSettingValues(ConfigWrapper.EPASRESTfulSettings.m_EPASRESTfulFQDN), GetSettingValues(ConfigWrapper.EPASRESTfulSettings.m_EPASRESTfulDocumentID));
                }
            }
            catch (Exception exception)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Leave Function, Exception={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exception.ToString());
                // Rethrows with the original stack after logging, so callers see every failure not
                // handled by the retry loop.
                throw;
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return messageString;
        }

        #endregion

    }
}
