// Declared nowhere in the product's code: written from its caller (DigitalSignatureDataProvider). An RSA provider
// holding the key of a PEM file (private key or key pair: signs; public key: verifies), read through BouncyCastle;
// null when the file is not there.
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICryptographyUtility
{
    public static class PemKeyUtility
    {
        public static RSACryptoServiceProvider GetRSAProviderFromPemFile(string path)
        {
            if (!File.Exists(path))
                return null;
            object pem;
            using (StreamReader reader = File.OpenText(path))
                pem = new PemReader(reader).ReadObject();
            RSAParameters p = pem is AsymmetricCipherKeyPair pair ? DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)pair.Private)
                : pem is RsaPrivateCrtKeyParameters priv ? DotNetUtilities.ToRSAParameters(priv)
                : DotNetUtilities.ToRSAParameters((RsaKeyParameters)pem);
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(p);
            return rsa;
        }
    }
}
