// Written from its callers (CategoryRouting's rule import uploads): an uploaded rule file is AES-encrypted
// and Base64-encoded. The product's key is not in the code, so no file can be decrypted here: the answer
// is null, which the callers report as CONTENT_INVALID_RULE_IMPORT_FILE_DECRYPY_FAIL.
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule.Validators
{
    public static class AESEncryptionValidator
    {
        public static string DecryptAESBase64(string encrypted)
        {
            return null;
        }
    }
}
