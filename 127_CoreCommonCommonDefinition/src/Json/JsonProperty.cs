/*
 * Bare JSON property names with no dots, so each is read at the level where a lookup starts;
 * Payload is capitalised but the others are camel case.
 */
namespace Core.Common.CommonDefinition.Json
{
    public struct JsonProperty
    {
        public const string Count = "count";

        public const string Payload = "Payload";

        public const string ScanGuid = "scanGuid";
        public const string ScanSummaryGuid = "scanSummaryGuid";
        public const string ServerGuid = "serverGuid";
    }
}
