namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    /// <summary>Written from its callers in the build: 076 GarsaLor only creates one (the code that used it
    /// is not in this project). 039's RSAEncryptDecryptProvider calls Decrypt(keyFile, data); that member
    /// comes in with 039.</summary>
    public class RSAEncryptDecrypt
    {
    }
}
