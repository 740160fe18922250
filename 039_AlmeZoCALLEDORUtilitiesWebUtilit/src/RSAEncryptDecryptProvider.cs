/*
 * Decrypts data with the private key PEM file under the configured install directory, passing the
 * full path and the encrypted text to RSAEncryptDecrypt.Decrypt. The install path is read from the
 * system configuration on first use and cached per instance, as in DigitalSignatureDataProvider.
 */
using log4net;
using System;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICryptographyUtility
{
    public class RSAEncryptDecryptProvider
    {
        protected static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(RSAEncryptDecryptProvider));

        RSAEncryptDecrypt m_RSAEncryptDecrypt = new RSAEncryptDecrypt();

        private string m_InstallPath = string.Empty;

        const string m_strTMS_InstallPath = Constants.m_strTMS_InstallPath;
        const string m_PrivateKeyPath = Constants.PrivateKeyPath;
        const string m_PublicKeyPath = Constants.PublicKeyPath;

        private string GetInstallPath()
        {
            if (m_InstallPath == string.Empty)
            {
                XmlUtility.SystemConfigurationXmlWrapper systemConfXmlWrapper = new XmlUtility.SystemConfigurationXmlWrapper();
                systemConfXmlWrapper.LoadFromFile("");
                m_InstallPath = systemConfXmlWrapper.GetValueByParameterName(m_strTMS_InstallPath);
            }

            m_log.DebugFormat("RSAEncryptDecryptProvider GetInstallPath={0}", m_InstallPath);

            return m_InstallPath;
        }

        public string DecryptData(string encrytedData)
        {
            // The key path constant starts with a backslash, so plain concatenation forms the full
            // file path.
            String strPath = GetInstallPath() + m_PrivateKeyPath;
            return m_RSAEncryptDecrypt.Decrypt(strPath, encrytedData);
        }
    }
}
