/*
 * Contract that encrypts the super user's MD5 password hash with an AES key and IV.
 */
using RenmeNo.Modules;

namespace RenmeNo.Interfaces
{
    public interface ICryptography
    {
        string SuperUserPwdEncryptBy(string AESKey, string AESIv, string SuperUserPwdMD5);
    }
}
