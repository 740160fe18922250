/*
 * Signs and verifies hex-encoded digests with RSA keys loaded from PEM files under a configured
 * install directory, answering in JSON. Sign and Verify each decode the request JSON into an input
 * object, convert its hex fields to bytes, call SignHash or VerifySignedHash, and serialize a
 * response whose Meta comes from ReturnCodeFormatter.CreateMeta. An Int32 error code is passed
 * through the helpers by ref: 0 is success, 7 a request that failed to decode, -200 or -201 a
 * cryptographic failure, and 2 any other exception. The install path is read once per instance and
 * cached in a field.
 */
using log4net;
using System;
using Newtonsoft.Json;
using System.Linq;
using System.Security.Cryptography;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICryptographyUtility
{
    #region Structure Definition
    /// <summary>
    /// Request for Sign; originalData is the hex text of the digest to sign.
    /// </summary>
    public class DigitalSignatureSignInput
    {
        // This field has been declared as public for serialization and deserialization to work.
        public string originalData = String.Empty;
    }

    public class DigitalSignatureVerifyInput
    {
        // This field has been declared as public for serialization and deserialization to work.
        public string originalData = String.Empty;

        // This field has been declared as public for serialization and deserialization to work.
        public string signedData = String.Empty;
    }

    /// <summary>
    /// Data and Meta are created up front so the serialized JSON has both objects even when signing
    /// stops early.
    /// </summary>
    public class DigitalSignatureSignResponse
    {
        // This field has been declared as public for serialization and deserialization to work.
        public SignResult Data;
        public AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.DataModels.GeneralMeta Meta;

        public DigitalSignatureSignResponse()
        {
            Data = new SignResult();
            Meta = new AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.DataModels.GeneralMeta();
        }
    }

    public class SignResult
    {
        /// <summary>
        /// Lowercase hex of the signature, or null when no signature was produced.
        /// </summary>
        public String SignedData { get; set; }
    }

    public class DigitalSignatureVerifyResponse
    {
        // This field has been declared as public for serialization and deserialization to work.
        public VerifyResult Data;
        public AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.DataModels.GeneralMeta Meta;

        public DigitalSignatureVerifyResponse()
        {
            Data = new VerifyResult();
            Meta = new AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.DataModels.GeneralMeta();
        }
    }

    public class VerifyResult
    {
        /// <summary>
        /// "1" when the signature matches, "0" otherwise, including when verification hit a
        /// cryptographic error.
        /// </summary>
        public String AreEqual { get; set; }
    }
    #endregion Structure Definition

    public class DigitalSignatureDataProvider
    {
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(DigitalSignatureDataProvider));

        /// <summary>
        /// Cached install directory; empty means it has not been read yet (see GetInstallPath).
        /// </summary>
        private string m_InstallPath = string.Empty;

        /// <summary>
        /// Takes JSON such as {"originalData":"0aff..."} and returns JSON with Data.SignedData and
        /// Meta. Meta is built in the finally block so it reflects whatever errorcode the earlier
        /// steps left.
        /// </summary>
        public string Sign(string request)
        {
            string strJson = string.Empty;
            DigitalSignatureSignInput signInputParam = new DigitalSignatureSignInput();
            DigitalSignatureSignResponse signResult = new DigitalSignatureSignResponse();
            Int32 errorcode = 0;
            try
            {
                // Verify input paramter
                verifyDigitalSignatureSignInput(request, ref signInputParam, ref errorcode);

                // Errorcode 7 from parsing skips signing, and Meta then reports failure.
                if (errorcode == 0)
                {
                    // Convert string type Byte array
                    Byte[] orignalHashData = StringToByteArray(signInputParam.originalData);

                    // Sign
                    Byte[] result = SignHash(orignalHashData, ref errorcode);
                    // SignHash returns null both on a cryptographic error (errorcode -200) and
                    // when no provider was loaded (errorcode still 0); in both cases SignedData
                    // stays null.
                    if (errorcode == 0 && result != null)
                    {
                        signResult.Data.SignedData = HexStringFromBytes(result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception is recorded as 2, logged and rethrown; the finally block
                // still builds the JSON, but the exception, not strJson, reaches the caller.
                errorcode = 2;
                m_log.Error(ex.ToString());
                throw;
            }
            finally
            {
                signResult.Meta  = ReturnCodeFormatter.CreateMeta(errorcode);
                strJson = JsonConvert.SerializeObject(signResult);
            }

            return strJson;
        }

        /// <summary>
        /// Takes JSON with originalData and signedData as hex and returns JSON whose Data.AreEqual
        /// is "1" or "0", plus Meta.
        /// </summary>
        public string Verify(string request)
        {
            string strJson = string.Empty;
            DigitalSignatureVerifyInput verifyInputParam = new DigitalSignatureVerifyInput();
            DigitalSignatureVerifyResponse verifyResult = new DigitalSignatureVerifyResponse(); ;
            Int32 errorcode = 0;

            try
            {
                // Verify input paramter
                verifyDigitalSignatureVerifyInput(request, ref verifyInputParam, ref errorcode);

                if (errorcode == 0)
                {
                    // Convert string type Byte array                    
                    Byte[] orignalHashData = StringToByteArray(verifyInputParam.originalData);
                    // Absent keys leave both fields as empty strings, which convert to empty byte
                    // arrays rather than failing here.
                    Byte[] signedHashValue = StringToByteArray(verifyInputParam.signedData);

                    // Verify
                    Boolean bEqual = VerifySignedHash(orignalHashData, signedHashValue, ref errorcode);
                    if (bEqual)
                    {
                        verifyResult.Data.AreEqual = "1";
                    }
                    else
                    {
                        verifyResult.Data.AreEqual = "0"; ;
                    }
                }
            }
            catch (Exception ex)
            {
                errorcode = 2;
                m_log.Error(ex.ToString());
                throw;
            }
            finally
            {
                verifyResult.Meta = ReturnCodeFormatter.CreateMeta(errorcode);
                strJson = JsonConvert.SerializeObject(verifyResult);
            }

            return strJson;
        }

        /// <summary>
        /// Signs bytes that are already a digest: RSA.SignHash does not hash its input but signs it
        /// as a SHA1 hash identified by OID. Returns null with errorcode untouched when the PEM
        /// provider is null, or null with -200 on CryptographicException; other exceptions
        /// propagate.
        /// </summary>
        public Byte[] SignHash(Byte[] originalHashData, ref Int32 errorcode)
        {
            try
            {
                m_log.DebugFormat("SignHash Enter", new object[0]);
                // Same relative path as Constants.PrivateKeyPath.
                string strPath = GetInstallPath() + "\\Certificate\\SSO_PKI_PrivateKey.pem";

                // The using block disposes the provider once signing returns.
                using (RSACryptoServiceProvider RSA = PemKeyUtility.GetRSAProviderFromPemFile(strPath))
                {
                    m_log.DebugFormat("SignHash Leave", new object[0]);

                    if (RSA == null)
                    {
                        return null;
                    }
                    return RSA.SignHash(originalHashData, getHashAlgorithmIdentifierOID());                    
                }
            }
            catch (CryptographicException e)
            {
                errorcode = (Int32)ErrorCodeInDigitalSignature.SignError;
                m_log.Error(e.ToString());
                return null;
            }
            
        }

        /// <summary>
        /// Checks SignedData against DataToVerify, treated as a SHA1 digest, with the public key.
        /// Returns false on a null provider (errorcode unchanged) or on CryptographicException
        /// (errorcode -201).
        /// </summary>
        public Boolean VerifySignedHash(Byte[] DataToVerify, Byte[] SignedData, ref Int32 errorcode)
        {
            try
            {
                string strPath = GetInstallPath() + "\\WebUI\\download\\SSO_PKI_PublicKey.pem";
                m_log.DebugFormat("VerifySignedHash Enter", new object[0]);

                using (RSACryptoServiceProvider RSA = PemKeyUtility.GetRSAProviderFromPemFile(strPath))
                {
                    if (RSA == null)
                    {
                        return false;
                    }
                    Boolean bEqual = RSA.VerifyHash(DataToVerify, getHashAlgorithmIdentifierOID(), SignedData);
                    RSA.Clear();

                    m_log.DebugFormat("VerifySignedHash Leave", new object[0]);

                    return bEqual;
                }
            }
            catch (CryptographicException e)
            {
                errorcode = (Int32)ErrorCodeInDigitalSignature.VerifyError;
                m_log.Error(e.ToString());
                return false;
            }
        }
        
        #region private function
    
        /// <summary>
        /// Reads m_strTMS_InstallPath from the system configuration on first use and reuses it
        /// afterwards; if the configured value is empty, the configuration is read again on each
        /// call.
        /// </summary>
        private string GetInstallPath()
        {
            if (m_InstallPath == string.Empty)
            {
                AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper systemConfXmlWrapper = new AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility.SystemConfigurationXmlWrapper();
                systemConfXmlWrapper.LoadFromFile("");
                m_InstallPath = systemConfXmlWrapper.GetValueByParameterName("m_strTMS_InstallPath");
            }

            m_log.DebugFormat("JUG GetInstallPath={0}", m_InstallPath);

            return m_InstallPath;
        }

        /// <summary>
        /// Decodes the request into a Hashtable and copies originalData; an absent key or a null
        /// decode sets originalData to null. A decode or cast failure sets errorcode 7 instead of
        /// throwing.
        /// </summary>
        private void verifyDigitalSignatureSignInput(string input, ref DigitalSignatureSignInput param, ref Int32 errorcode)
        {
            try
            {
                System.Collections.Hashtable jsonSession = (System.Collections.Hashtable)AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.JSON.JsonDecode(input);

                if (jsonSession != null && jsonSession.ContainsKey(Constants.originalData))
                {
                    param.originalData = (String)jsonSession[Constants.originalData];
                    m_log.DebugFormat("__DigitalSignatureDataProvider__: originalData = {0}", param.originalData);
                }
                else
                {
                    param.originalData = null;
                }
            }
            catch (Exception ex)
            {
                errorcode = 7;
                m_log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Unlike the sign variant, a null decode or an absent key leaves the field at its empty
        /// default.
        /// </summary>
        private void verifyDigitalSignatureVerifyInput(string input, ref DigitalSignatureVerifyInput param, ref Int32 errorcode)
        {
            try
            {
                System.Collections.Hashtable jsonSession = (System.Collections.Hashtable)AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.JSON.JsonDecode(input);
                if (jsonSession == null)
                {
                    return;
                }
                if (jsonSession.ContainsKey(Constants.originalData))
                {
                    param.originalData = (String)jsonSession[Constants.originalData];
                    m_log.DebugFormat("__DigitalSignatureDataProvider__: originalData = {0}", param.originalData);
                }
                if (jsonSession.ContainsKey(Constants.signedData))
                {
                    param.signedData = (String)jsonSession[Constants.signedData];
                    m_log.DebugFormat("__DigitalSignatureDataProvider__: signedData = {0}", param.signedData);
                }
            }
            catch (Exception ex)
            {
                errorcode = 7;
                m_log.Error(ex.ToString());
            }
        }

        private RSAParameters createPrivateKey()
        {            
            return new RSAParameters();
        }

        /// <summary>
        /// Maps "SHA1" to its OID string, which SignHash and VerifyHash use to tag the digest
        /// inside the signature.
        /// </summary>
        private String getHashAlgorithmIdentifierOID()
        {
            return CryptoConfig.MapNameToOID(HashAlgorithmIdentifier.SHA1);
        }

        /// <summary>
        /// Parses pairs of hex digits: "0aff" takes indices 0 and 2, giving {0x0A, 0xFF}. Upper and
        /// lower case are both accepted; an odd length makes the last Substring throw, and null
        /// throws on Length.
        /// </summary>
        private Byte[] StringToByteArray(String hex)
        {

            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();

        }

        /// <summary>
        /// Inverse of StringToByteArray: each byte becomes two lowercase digits, so {0x0A, 0xFF}
        /// gives "0aff" and a 128-byte signature gives 256 characters.
        /// </summary>
        private String HexStringFromBytes(Byte[] bytes)
        {
            var sb = new System.Text.StringBuilder(256); 
            foreach (byte b in bytes) 
            { 
                string hex = b.ToString("x2"); 
                sb.Append(hex);
            } 
            return sb.ToString();
            
        }
        #endregion
    }
}
