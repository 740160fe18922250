/*
 * Manages one remote syslog server certificate file, RemoteServer.cer, kept in a LogForwarder
 * folder under the install path. The folder is read once from the system configuration XML and
 * cached in a static field shared by all instances, unless a test path was set first.
 * ReadCertificateInfo parses the file into subject, issuer and validity text. WriteCertificateFile
 * checks incoming PEM or Base64 text with ParameterValidator, then decodes it and overwrites the
 * file.
 */
using log4net;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness
{
    public class SyslogServerCertificateUtility
    {
        #region private member
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(SyslogServerCertificateUtility));
        /// <summary>
        /// Static and shared by every instance: the first lookup fills it and later instances reuse
        /// it; while it is null, the next path request reads the configuration.
        /// </summary>
        private static String CertWrokingFolder = null;

        #endregion

        #region for UT
        /// <summary>
        /// Setting a path before any lookup skips the configuration XML; setting null makes the
        /// next call look the folder up again.
        /// </summary>
        public static void SetCertificateFolderPath(String folderPath)
        {
            CertWrokingFolder = folderPath;
        }

        private String GetCertificateFolderPath()
        {
            if (CertWrokingFolder == null)
            {
                SystemConfigurationXmlWrapper xmlWrapper = new SystemConfigurationXmlWrapper(true);
                xmlWrapper.LoadFromFile(String.Empty);
                // The install path comes from this parameter of the loaded system configuration,
                // and the fixed relative folder is appended to it.
                String TMSInstallPath = xmlWrapper.GetValueByParameterName("m_strTMS_InstallPath");
                CertWrokingFolder = Path.Combine(TMSInstallPath, @"WebUI\WebApp\App_Data\LogForwarder\");
            }
            return CertWrokingFolder;
        }
        #endregion

        public String GetCertificateFullPath()
        {
            return Path.Combine(GetCertificateFolderPath(), "RemoteServer.cer");
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be parsed as a certificate. The validity
        /// dates are turned into text with DateTime.ToString, so their format follows the current
        /// culture.
        /// </summary>
        public CertificateInfo ReadCertificateInfo()
        {
            String fullPath = GetCertificateFullPath();
            try
            {
                X509Certificate2 cert = new X509Certificate2(fullPath);
                return new CertificateInfo()
                {
                    IssueTo = cert.Subject,
                    IssueBy = cert.Issuer,
                    ValidFrom = cert.NotBefore.ToString(),
                    ValidTo = cert.NotAfter.ToString(),
                };
            }
            catch (Exception ex)
            {
                //No need to throw exception
                m_Logger.InfoFormat("__{0}__: {1}: Unable to read syslog server cert file {2}. Exception: {3}", 
                    this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, fullPath, ex.Message);
                return null;
            }
        }

        private Boolean IsValidCerttificate(String certContentBace64Str)
        {
            // Uses the full ParameterValidator rules (labels, length, Base64, X.509), so only
            // content that would parse is ever written.
            Boolean isValid = ParameterValidator.ValidateCertificateContentString(certContentBace64Str);

            if (!isValid)
            {
                //Log error
                m_Logger.Error(
                    "__" + this.GetType().Name + "__: " + System.Reflection.MethodInfo.GetCurrentMethod().Name 
                    + ": The certificate content string is invalid.");
            }

            return isValid;
        }

        /// <summary>
        /// Returns false and leaves the file unchanged for null, empty or invalid content, or for a
        /// write error. It returns true only after the decoded bytes are written.
        /// </summary>
        public Boolean WriteCertificateFile(String certContentBace64Str)
        {
            if (String.IsNullOrEmpty(certContentBace64Str))
            {
                m_Logger.InfoFormat("__{0}__: {1}: No need to update certifcate file because input certificate content is null",
                                    this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                return false;
            }

            Boolean result = true;
            try
            {
                if (!IsValidCerttificate(certContentBace64Str))
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Unable to write cert file because the certificate content is invalide.", 
                        this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    result = false;
                }
                else
                {
                    String fullPath = Path.Combine(GetCertificateFolderPath(), "RemoteServer.cer");
                    // Only the PEM labels are removed here; line breaks left in are whitespace
                    // that Convert.FromBase64String skips.
                    String certBase64Str = certContentBace64Str.Replace("-----BEGIN CERTIFICATE-----", "").Replace("-----END CERTIFICATE-----", "");
                    byte[] certArrayOfBytes = Convert.FromBase64String(certBase64Str);
                    // WriteAllBytes replaces any existing certificate file; an IO error is caught
                    // below and reported as false.
                    File.WriteAllBytes(fullPath, certArrayOfBytes);
                    m_Logger.DebugFormat("__{0}__: {1}: Syslog server cert file [{2}] is updated.",
                        this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, fullPath);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Failed to save certificate content. Exception: {2}", this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message);
                result = false;
            }
            return result;
        }

    }
}
