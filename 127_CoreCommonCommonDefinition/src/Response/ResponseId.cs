/*
 * Names of response fields, both PascalCase root-level ones and camel-case ones found deeper in
 * the data, plus ResponseType, which lists four kinds of response.
 */
namespace Core.Common.CommonDefinition.Response
{
    public struct ResponseId
    {
        public const string Code = "Code";
        public const string CodeType = "CodeType";
        public const string Data = "Data";
        public const string ErrorServerName = "ErrorServerName";
        public const string ErrorServers = "ErrorServers";
        public const string Message = "Message";
        public const string Meta = "Meta";
        public const string ResponseCode = "ResponseCode";
        public const string UndefinedProperties = "UndefinedProperties";
        public const string agentEntity = "agentEntity";
        public const string agentEntityCnt = "agentEntityCnt";
        /// <summary>
        /// codeType and CodeType differ only in case, and a case-sensitive read treats them as
        /// separate fields.
        /// </summary>
        public const string codeType = "codeType";
        public const string content = "content";
        public const string creator = "creator";
        public const string currentProgress = "currentProgress";
        /// <summary>
        /// The text is errorCode, camel case, while JsonPropertyPath.DataErrorCode ends in
        /// errorcode, so the two do not match each other case-sensitively.
        /// </summary>
        public const string errorCode = "errorCode";
        public const string errorMessage = "errorMessage";
        public const string hasMore = "hasMore";
        public const string httpCode = "httpCode";
        public const string limit = "limit";
        public const string message = "message";
        public const string metadataAgentQueryGuid = "metadataAgentQueryGuid";
        public const string offset = "offset";
        public const string pagination = "pagination";
        public const string resultData = "resultData";
        public const string scanSummaryEntity = "scanSummaryEntity";
        public const string serverGuid = "serverGuid";
        public const string serverName = "serverName";
        public const string statusCode = "statusCode";
        public const string terminationAgentEntity = "terminationAgentEntity";
        public const string total = "total";
        public const string totalProgress = "totalProgress";
        public const string taskType = "taskType";
    }

    /// <summary>
    /// NONE is 0, the default value of an unset ResponseType; IES, CM and HTTP_CODE follow as 1, 2
    /// and 3.
    /// </summary>
    public enum ResponseType
    {
        NONE,
        IES,
        CM,
        HTTP_CODE
    }
}
