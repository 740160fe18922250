// CydaNia.Cryptography: written from its callers (VELNENORClient, PhpInterface.GenericRequests.cs). AES-GCM comes from
// BouncyCastle (net48 has no AesGcm class); the rest is the framework's cryptography.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace CydaNia.Cryptography
{
    public enum AES_KEY_SIZE { Aes_128 = 128, Aes_192 = 192, Aes_256 = 256 }

    public class AesKey
    {
        public byte[] Key { get; set; }
        public AesKey(byte[] key) { Key = key; }
    }

    public static class AES
    {
        /// <summary>A random key of the given size and a random 16-byte IV (the GCM nonce).</summary>
        public class AesGcmKey : AesKey
        {
            public byte[] IV { get; set; }
            public AesGcmKey(AES_KEY_SIZE size) : base(Cryptography.Random((int)size / 8)) { IV = Cryptography.Random(16); }
            public AesGcmKey(byte[] key, byte[] iv) : base(key) { IV = iv; }
        }
    }

    /// <summary>Per-thread set-up of the FIPS crypto module; the managed ciphers here need none.</summary>
    public static class TMFIPS
    {
        public static void SetupThread() { }
    }

    public static class Cryptography
    {
        public static byte[] Random(int count)
        {
            var bytes = new byte[count];
            using (var rng = new RNGCryptoServiceProvider()) rng.GetBytes(bytes);
            return bytes;
        }

        public static void Sha256(byte[] input, byte[] destination)
        {
            using (var sha = SHA256.Create()) Array.Copy(sha.ComputeHash(input), destination, 32);
        }

        /// <summary>AES (ECB, PKCS7 padding) under the key alone: the key carries no IV.</summary>
        public static byte[] AesEncryptPadded(byte[] input, AesKey key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key.Key; aes.Mode = CipherMode.ECB; aes.Padding = PaddingMode.PKCS7;
                using (var enc = aes.CreateEncryptor()) return enc.TransformFinalBlock(input, 0, input.Length);
            }
        }

        /// <summary>AES-GCM with the key's IV as nonce: "Output" is the cipher text, "Tag" the 16-byte tag.</summary>
        public static Dictionary<string, byte[]> AesGcmEncrypt(AES.AesGcmKey key, byte[] input)
        {
            var all = Gcm(true, key, input);
            var output = new byte[all.Length - 16];
            var tag = new byte[16];
            Array.Copy(all, output, output.Length);
            Array.Copy(all, output.Length, tag, 0, 16);
            return new Dictionary<string, byte[]> { { "Output", output }, { "Tag", tag } };
        }

        /// <summary>Checks the tag and gives the plain text; a wrong key or tag throws CryptographicException.</summary>
        public static byte[] AesGcmDecrypt(AES.AesGcmKey key, byte[] input, byte[] tag)
        {
            var all = new byte[input.Length + tag.Length];
            Array.Copy(input, all, input.Length);
            Array.Copy(tag, 0, all, input.Length, tag.Length);
            try { return Gcm(false, key, all); }
            catch (InvalidCipherTextException e) { throw new CryptographicException(e.Message, e); }
        }

        private static byte[] Gcm(bool encrypt, AES.AesGcmKey key, byte[] input)
        {
            var gcm = new GcmBlockCipher(new AesEngine());
            gcm.Init(encrypt, new AeadParameters(new KeyParameter(key.Key), 128, key.IV));
            var output = new byte[gcm.GetOutputSize(input.Length)];
            int n = gcm.ProcessBytes(input, 0, input.Length, output, 0);
            gcm.DoFinal(output, n);
            return output;
        }
    }
}
