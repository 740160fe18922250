/*
 * How a VirusTotal lookup is made, by API or by search; NONE is 0, the default, and the camel-case
 * names are aliases.
 */
namespace Core.Common.CommonDefinition.Type
{
    public enum VirusTotalQueryMethod
    {
        NONE = 0,
        VIRUSTOTAL_API = 1,
        VIRUSTOTAL_SEARCH = 2,
        // Names the Core parts (130-135) use
        VirusTotalAPI = VIRUSTOTAL_API, VirusTotalSearch = VIRUSTOTAL_SEARCH,

    }
}
