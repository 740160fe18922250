/*
 * Top-level field names of a base response: Code, Meta and Data carry the result, with message,
 * error-server, time zone and undefined-property fields beside them. Where a name also appears in
 * ResponseId, the text is the same, so either struct reads the same field.
 */
namespace Core.Common.CommonDefinition.Response
{
    public struct BaseResponseField
    {
        public const string Code = "Code";
        public const string CodeType = "CodeType";
        public const string Meta = "Meta";
        public const string Data = "Data";
        public const string Message = "Message";
        public const string DevMessage = "DevMessage";
        public const string MoreInfo = "MoreInfo";
        public const string TimeZone = "TimeZone";

        public const string ErrorServerName = "ErrorServerName";
        public const string ErrorServers = "ErrorServers";
        public const string HasDataSource = "HasDataSource";
        public const string UndefinedProperties = "UndefinedProperties";
    }
}
