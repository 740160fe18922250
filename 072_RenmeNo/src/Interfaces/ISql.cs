/*
 * Contract that encrypts the super user's password hash and drops a named database.
 */
using RenmeNo.Modules;

namespace RenmeNo.Interfaces
{
    public interface ISql
    {
        AdapterBase SuperUserPwdEncrypt(string SuperUserPwdMD5, string TRENDEncryptKey);
        Adapter DropDataBase(string dataBaseName);
    }
}
