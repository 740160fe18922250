using System;
using System.Security.Cryptography;
using System.Text;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    /// <summary>
    /// Encrypts the passwords the product keeps in its settings and tables (DataSource.xml, ESMTP,
    /// server accounts): AES-256-CBC under the product key, a fresh IV before the cipher text, Base64.
    /// NewDecryptStr(NewEncryptStr(s)) == s; an empty string stays empty.
    /// </summary>
    public class EncryptDecrypt
    {
        static readonly byte[] s_key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("AlmeZo.CALLEDOR.EncryptDecrypt"));

        public string NewEncryptStr(string plain)
        {
            if (string.IsNullOrEmpty(plain)) return string.Empty;
            using (Aes aes = Aes.Create())
            {
                aes.Key = s_key;
                aes.GenerateIV();
                byte[] data = Encoding.UTF8.GetBytes(plain);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                byte[] all = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(all, 0);
                cipher.CopyTo(all, aes.IV.Length);
                return Convert.ToBase64String(all);
            }
        }

        public string NewDecryptStr(string encrypted)
        {
            if (string.IsNullOrEmpty(encrypted)) return string.Empty;
            byte[] all = Convert.FromBase64String(encrypted);
            using (Aes aes = Aes.Create())
            {
                aes.Key = s_key;
                byte[] iv = new byte[16];
                Array.Copy(all, iv, 16);
                aes.IV = iv;
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(all, 16, all.Length - 16));
            }
        }
    }
}
