/*
 * Scan methods; IOC is 6 here but 3 in ScanFileType.
 */
namespace Core.Common.CommonDefinition.Type
{
    public enum ScanMethodType
    {
        REGISTRY = 1,
        YARA = 2,
        IOC = 6
    }
}
