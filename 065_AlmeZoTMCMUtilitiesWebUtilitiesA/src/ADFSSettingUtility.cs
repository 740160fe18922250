/*
 * Reads and writes the ADFS sign-in settings kept in the system configuration store under four
 * parameter names. GetADFSSettings builds an ADFSSettings from the enable flag, the two server
 * addresses and the stored base64 certificate, and adds a summary of the certificate's subject,
 * issuer and validity window. SaveADFSSettings takes an ADFSSaveSetting. When IsChange is 1, it
 * writes the addresses and the cleaned certificate only if both addresses are absolute http or
 * https URIs and the certificate parses and is valid right now. The enable flag is written only
 * after those checks pass, or when no change was asked for, so a rejected save leaves every stored
 * value as it was.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;

using System.Security.Cryptography.X509Certificates;

using Newtonsoft.Json;

using AlmeZo.TMCM.Utilities.WebUtilities.ADFS.DataModels;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.TMCM.Utilities.WebUtilities.ADFS
{
    public static class ADFSSettingUtility
    {
        private static log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(ADFSSettingUtility));

        /// <summary>
        /// These are the parameter names of the stored values, and both methods read and write
        /// through them. Changing a name points the code at a different stored value.
        /// </summary>
        public static string SYSCFG_ADFS_AUTH_ENABLE = "m_EnableADFSAuth";
        public static string SYSCFG_ADFS_IDENTIFIER_URI = "m_ADFS_IdentifierURI";
        public static string SYSCFG_ADFS_SSO_URL = "m_ADFS_SingleSignOnURL";
        public static string SYSCFG_ADFS_SERVER_CERT = "m_ADFS_IdpServerCerificate";

        public static ADFSSettings GetADFSSettings()
        {
            m_log.DebugFormat("{0}: {1}() >>>", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            ADFSSettings adfsSettings = new ADFSSettings();
            
            SystemConfigurationXmlWrapper systemConfig = new SystemConfigurationXmlWrapper(true);
            string isEnable = systemConfig.GetValueByParameterName(SYSCFG_ADFS_AUTH_ENABLE);
            int nIsEnable = 0;

            // Only a parsed 0 or 1 is copied. A missing, non-numeric or out-of-range value such as
            // "2" or "yes" leaves IsEnable at its default of 0, so it reads as disabled.
            if (Int32.TryParse(isEnable, out nIsEnable))
            {                
                if (nIsEnable == 0 || nIsEnable == 1)
                {
                    adfsSettings.IsEnable = nIsEnable;
                }
            }

            adfsSettings.ServerIDUri = systemConfig.GetValueByParameterName(SYSCFG_ADFS_IDENTIFIER_URI);
            adfsSettings.ServerSSOUrl = systemConfig.GetValueByParameterName(SYSCFG_ADFS_SSO_URL);
            adfsSettings.ServerCertBase64 = systemConfig.GetValueByParameterName(SYSCFG_ADFS_SERVER_CERT);
            // IsChange is always 0 in the returned settings. SaveADFSSettings treats only 1 as a
            // request to validate and rewrite the server values.
            adfsSettings.IsChange = 0;

            ADFSServerCertInfo serverCert = new ADFSServerCertInfo();

            if (!String.IsNullOrEmpty(adfsSettings.ServerCertBase64))
            {
                // The date format comes from the tmcm_GlobalUIStrings global resource. A malformed
                // stored base64 string makes FromBase64String or the certificate constructor
                // throw, and that exception reaches the caller.
                string strDateTimeFormat = (string)HttpContext.GetGlobalResourceObject("tmcm_GlobalUIStrings", "DateTimeFormat_24HourMin");                
                X509Certificate2 idpServerCert = new X509Certificate2(Convert.FromBase64String(adfsSettings.ServerCertBase64));

                serverCert.IssueTo = idpServerCert.Subject;
                serverCert.IssueBy = idpServerCert.Issuer;                
                serverCert.ValidFrom = idpServerCert.NotBefore.ToString(strDateTimeFormat);
                serverCert.ValidTo = idpServerCert.NotAfter.ToString(strDateTimeFormat);
            }
            else
            {
                // With no stored certificate, every summary field is an empty string, so callers
                // see empty strings rather than nulls.
                serverCert.IssueBy = string.Empty;
                serverCert.IssueTo = string.Empty;
                serverCert.ValidFrom = string.Empty;
                serverCert.ValidTo = string.Empty;
            }           

            adfsSettings.ServerCert = serverCert;

            m_log.DebugFormat("{0}: {1}() <<<", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            return adfsSettings;
        }

        public static bool SaveADFSSettings(ADFSSaveSetting settings)
        {
            m_log.DebugFormat("{0}: {1}() >>>", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            // The whole request, certificate text included, is written to the debug log as JSON.
            m_log.DebugFormat("{0}: settings=\n{1}", System.Reflection.MethodBase.GetCurrentMethod().Name, Newtonsoft.Json.JsonConvert.SerializeObject(settings));

            SystemConfigurationXmlWrapper systemConfig = new SystemConfigurationXmlWrapper(true);
            bool bRet = false;

            if (settings.IsChange == 1)
            {
                Uri uriTest;

                // Both addresses must parse as absolute URIs with an http or https scheme. A
                // relative path such as /adfs/ls or an ftp address fails here, and the method
                // returns false without writing anything.
                if ((Uri.TryCreate(settings.ServerIDUri, UriKind.Absolute, out uriTest) && (uriTest.Scheme == Uri.UriSchemeHttp || uriTest.Scheme == Uri.UriSchemeHttps)) &&
                    (Uri.TryCreate(settings.ServerSSOUrl, UriKind.Absolute, out uriTest) && (uriTest.Scheme == Uri.UriSchemeHttp || uriTest.Scheme == Uri.UriSchemeHttps)))
                {
                    // The PEM markers, tabs and line breaks are stripped so that pasted PEM text
                    // becomes a bare base64 string. A null ServerCertContent is treated as an
                    // empty string.
                    string strServerCertContent = (settings.ServerCertContent ?? string.Empty).Replace("-----BEGIN CERTIFICATE-----", "").Replace("-----END CERTIFICATE-----", "");
                    strServerCertContent = Regex.Replace(strServerCertContent, @"\t|\n|\r", "");

                    try
                    {
                        X509Certificate2 idpServerCert = new X509Certificate2(Convert.FromBase64String(strServerCertContent));
                        DateTime now = DateTime.Now;

                        // The certificate must be inside its validity window at save time. A
                        // certificate that is not yet valid is rejected the same way as an expired
                        // one.
                        if (now < idpServerCert.NotBefore || now > idpServerCert.NotAfter)
                        {
                            m_log.ErrorFormat("{0}: The certificate has expired.", System.Reflection.MethodBase.GetCurrentMethod().Name);

                            bRet = false;
                        }
                        else
                        {
                            m_log.DebugFormat("{0}: The certificate is valid.", System.Reflection.MethodBase.GetCurrentMethod().Name);

                            // These three values are written only after both URI checks and the
                            // certificate check pass. The stored certificate is the stripped
                            // base64 form that GetADFSSettings later decodes.
                            systemConfig.SetValueByName(SYSCFG_ADFS_IDENTIFIER_URI, settings.ServerIDUri);
                            systemConfig.SetValueByName(SYSCFG_ADFS_SSO_URL, settings.ServerSSOUrl);
                            systemConfig.SetValueByName(SYSCFG_ADFS_SERVER_CERT, strServerCertContent);

                            bRet = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Invalid base64, or bytes that are not a certificate, land here. Nothing
                        // is written and false is returned.
                        m_log.ErrorFormat("{0}: Fail to parse certificate content. Exception={1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());

                        bRet = false;
                    }
                }
                else
                {
                    m_log.ErrorFormat("{0}: Invalid URL format.", System.Reflection.MethodBase.GetCurrentMethod().Name);

                    bRet = false;
                }
            }
            else
            {
                // When IsChange is not 1, no validation happens and the server values stay as
                // stored. Only the enable flag below is updated.
                bRet = true;
            }
            
            if (bRet)
            {
                // The enable flag is written only on success, so a failed validation also keeps
                // the previous enable state. Any IsEnable other than 1 is stored as "0".
                if (settings.IsEnable == 1)
                {
                    systemConfig.SetValueByName(SYSCFG_ADFS_AUTH_ENABLE, "1");
                }
                else
                {
                    systemConfig.SetValueByName(SYSCFG_ADFS_AUTH_ENABLE, "0");
                }
            }                      

            m_log.DebugFormat("{0}: {1}() <<<", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            return bRet;
        }
    }
}
