/*
 * Shared names for the cryptography utility: JSON keys read from requests, the configuration
 * parameter and relative paths for the PEM key files, "1"/"0" result strings, negative
 * cryptographic error codes and the hash name used for signing.
 */
using System;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICryptographyUtility
{
    #region Structure Defnition
    public struct Constants
    {
        // Digital Signature
        public const String originalData = "originalData";
        public const String signedData = "signedData";

        // For File Path
        public const string m_strTMS_InstallPath = "m_strTMS_InstallPath";
        /// <summary>
        /// Appended directly to the configured install path, so each begins with a backslash.
        /// </summary>
        public const string PrivateKeyPath = "\\Certificate\\SSO_PKI_PrivateKey.pem";
        public const string PublicKeyPath = "\\WebUI\\download\\SSO_PKI_PublicKey.pem";

        // For Return code
        public const string nTrue = "1";
        public const string nFalse = "0";        
    }
    #endregion Structure Defnition

    #region Enum Definition
    /// <summary>
    /// Digital signature error code
    /// </summary>
    public enum ErrorCodeInDigitalSignature
    {
        SignError = -200, 
        VerifyError = -201
    }
  
    #endregion Enum Definition

    public struct HashAlgorithmIdentifier
    {
        public const String SHA1 = "SHA1";
    }
}
