/*
 * Scan file kinds; -1, 0 and 99 sit outside the 2-to-7 run, where 4, 5 and 7 come last.
 */
namespace Core.Common.CommonDefinition.Type
{
    public enum ScanFileType
    {
        UNKNOWN = -1,
        ALL = 0,
        YARA = 2,
        IOC = 3,
        DISKSCAN_IOC = 6,
        IOC_QUICKINV = 99,
        // Names the Core parts (130-135) use
        JSON = 4, STIX_11 = 5, V2_IOC = 7,

    }
}
