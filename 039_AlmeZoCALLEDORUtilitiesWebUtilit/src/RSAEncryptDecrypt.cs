// Declared nowhere in the product's code: written from its callers (039 RSAEncryptDecryptProvider, 076).
// Decrypts Base64 data (RSA, PKCS#1 v1.5) with the private key of a PEM file, read through BouncyCastle.
using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.OpenSsl;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPICryptographyUtility
{
    public class RSAEncryptDecrypt
    {
        public string Decrypt(string privateKeyPemPath, string encryptedBase64)
        {
            object pem;
            using (StreamReader reader = File.OpenText(privateKeyPemPath))
                pem = new PemReader(reader).ReadObject();
            AsymmetricKeyParameter key = pem is AsymmetricCipherKeyPair pair ? pair.Private : (AsymmetricKeyParameter)pem;
            Pkcs1Encoding rsa = new Pkcs1Encoding(new RsaEngine());
            rsa.Init(false, key);
            byte[] data = Convert.FromBase64String(encryptedBase64);
            return Encoding.UTF8.GetString(rsa.ProcessBlock(data, 0, data.Length));
        }
    }
}
