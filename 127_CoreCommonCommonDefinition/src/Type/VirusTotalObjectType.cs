/*
 * Kinds of object to look up on VirusTotal, with NONE as 0; FileSHA2 is an alias of FILE_SHA256,
 * number 2.
 */
namespace Core.Common.CommonDefinition.Type
{
    public enum VirusTotalObjectType
    {
        NONE = 0,
        FILE_SHA1 = 1,
        FILE_SHA256 = 2,
        FILE_MD5 = 3,
        IP = 4,
        DOMAIN = 5,
        URL = 6,
        // Names the Core parts (130-135) use
        FileSHA1 = FILE_SHA1, FileSHA2 = FILE_SHA256, FileMD5 = FILE_MD5, Domain = DOMAIN,

    }
}
