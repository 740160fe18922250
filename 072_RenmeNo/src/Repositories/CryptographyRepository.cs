/*
 * Encrypts a password hash string with AES in CBC mode and PKCS7 padding and returns the
 * ciphertext as Base64. The key and IV arrive as strings and are turned into bytes by UTF-8, so
 * their encoded lengths decide whether AES accepts them.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Security.Policy;
using System.ServiceProcess;
using System.IO.Compression;
using RenmeNo.Commons;
using RenmeNo.Enums;
using RenmeNo.Extension;
using RenmeNo.Modules;
using Microsoft.Web.Administration;
using RenmeNo.Interfaces;
using RenmeNo.Attributes;

namespace RenmeNo.Repositories
{
    public class CryptographyRepository : BaseLib, ICryptography
    {
        public CryptographyRepository(Action<LogLevelEx, string> Log) : base(Log) { }

        [Secure("AESKey")]
        [Secure("AESIv")]
        string ICryptography.SuperUserPwdEncryptBy(string AESKey, string AESIv, string SuperUserPwdMD5)
        {
            byte[] encrypt = Encoding.UTF8.GetBytes(SuperUserPwdMD5);
            string encryptvalue = string.Empty;
            using (RijndaelManaged AES = new RijndaelManaged())
            {
                // Key bytes are the UTF-8 encoding of the string, so a 32-character ASCII key
                // gives a 256-bit key; a length other than 16, 24 or 32 bytes makes this setter
                // throw.
                AES.Key = Encoding.UTF8.GetBytes(AESKey);
                AES.IV = Encoding.UTF8.GetBytes(AESIv);
                AES.Mode = CipherMode.CBC;
                AES.Padding = PaddingMode.PKCS7;
                // One call pads and encrypts the whole input; a 32-character string gives 48
                // cipher bytes, because PKCS7 adds a full 16-byte block, which is 64 Base64
                // characters.
                encryptvalue = Convert.ToBase64String(AES.CreateEncryptor().TransformFinalBlock(encrypt, 0, encrypt.Length));
            }
            return encryptvalue;
        }
    }
}
