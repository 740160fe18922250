/*
 * Dotted paths into request and response JSON: a dot steps into a child property and [n] picks one
 * array element. Response paths start at Code, Meta, Data or ErrorServers at the root, request
 * paths start at Payload, and the content. paths start one level below the root. Some constants
 * hold a bare name with no dot, so those are read wherever the lookup starts.
 */
namespace Core.Common.CommonDefinition.Json
{
    /// <summary>
    /// A struct with only const members has no state, so an instance carries nothing; the constants
    /// are used through the type name.
    /// </summary>
    public struct JsonPropertyPath
    {
        // standard data
        public const string Code = "Code";

        // after data format change
        public const string DataContent = "Data.content";
        /// <summary>
        /// [0] picks only the first element of the content array, and every Data.content path below
        /// does the same, so later elements are not reached through these constants.
        /// </summary>
        public const string DataContent0Content = "Data.content[0].content";
        public const string DataContent0ContentAgentGuid = "Data.content[0].content.agentGuid";
        public const string DataContent0ContentAgentEntity = "Data.content[0].content.agentEntity";

        public const string DataContent0ContentUnaccessibleAgentGuid =
            "Data.content[0].content.unaccessibleAgentGuid";

        public const string DataContent0ContentDisableAgentGuid = "Data.content[0].content.disableAgentGuid";
        public const string DataContent0ContentKeywords = "Data.content[0].content.keywords";

        public const string DataContent0ContentProcessTerminationInfoCount =
            "Data.content[0].content.processTerminationInfoCount";

        public const string DataContent0ContentProcessTerminationSummaryGuid =
            "Data.content[0].content.processTerminationSummaryGuid";

        public const string DataContent0ContentScanCountList = "Data.content[0].content.scanCountList";
        public const string DataContent0ContentScanEntity = "Data.content[0].content.scanEntity";

        public const string DataContent0ContentScanScheduleAlteredEntity =
            "Data.content[0].content.scanScheduleAlteredEntity";

        public const string DataContent0ContentScanSummaryEntity = "Data.content[0].content.scanSummaryEntity";

        /// <summary>
        /// This path goes one level deeper than DataContent0ContentScanSummaryEntity, into that
        /// entity's scanGuid field.
        /// </summary>
        public const string DataContent0ContentScanSummaryEntityScanGuid =
            "Data.content[0].content.scanSummaryEntity.scanGuid";
        
        public const string DataContent0ContentScanSummaryEntityScanContent =
            "Data.content[0].content.scanSummaryEntity.scanContent";

        /// <summary>
        /// The path ends in scanSummaryEntityStatusList, directly under content, beside
        /// scanSummaryEntity rather than inside it, whatever the constant's name suggests.
        /// </summary>
        public const string DataContent0ContentScanSummaryEntityStatusList =
            "Data.content[0].content.scanSummaryEntityStatusList";

        public const string DataContent0ContentTargetValue = "Data.content[0].content.targetValue";

        /// <summary>
        /// This path reads agentCount from the first element only, so targetValue must be an array
        /// here, whereas DataContent0ContentTargetValue returns the whole value.
        /// </summary>
        public const string DataContent0ContentTargetValue0AgentCount =
            "Data.content[0].content.targetValue[0].agentCount";

        public const string DataContent0ContentTerminationAgentEntity =
            "Data.content[0].content.terminationAgentEntity";

        public const string DataContent0Message = "Data.content[0].message";
        public const string DataContent0StatusCode = "Data.content[0].statusCode";
        public const string DataCurrentProgress = "Data.currentProgress";

        /// <summary>
        /// The Data.Data paths read these three fields under a Data object nested inside Data;
        /// DataFileContentBase64, DataFilteredContent and DataFlatternContent read the same fields
        /// directly under Data.
        /// </summary>
        public const string DataDataFileContentBase64 = "Data.Data.FileContentBase64";
        public const string DataDataFilteredContent = "Data.Data.FilteredContent";
        public const string DataDataFlatternContent = "Data.Data.FlatternContent";

        /// <summary>
        /// The text here is errorcode, all lower case, while ResponseId.errorCode is camel case, so
        /// a case-sensitive lookup matches only the exact spelling.
        /// </summary>
        public const string DataErrorCode = "Data.errorcode";
        public const string DataFileContentBase64 = "Data.FileContentBase64";
        public const string DataFilteredContent = "Data.FilteredContent";
        public const string DataFlatternContent = "Data.FlatternContent";
        public const string DataHasMore = "Data.hasMore";
        public const string DataLastContentId = "Data.lastContentId";
        public const string DataServerGuid = "Data.serverGuid";
        public const string DataServerName = "Data.serverName";
        public const string DataSuccessTargetList = "Data.successTargetList";
        public const string DataTotalProgress = "Data.totalProgress";
        
        // standard data
        public const string DataFailedTargetList = "Data.failedTargetList";
        public const string DataHasError = "Data.hasError";

        /// <summary>
        /// ErrorServers has no dot, so it is read from the root of the document, beside Data and
        /// Meta.
        /// </summary>
        public const string ErrorServers = "ErrorServers";


        /// <summary>
        /// A case-sensitive lookup treats message and Message as different fields, so each spelling
        /// has its own constant.
        /// </summary>
        public const string message = "message";
        public const string Message = "Message";
        /// <summary>
        /// Error code, error message and result are read from the Meta object, not from Data.
        /// </summary>
        public const string MetaErrorCode = "Meta.ErrorCode";
        public const string MetaErrorMsg = "Meta.ErrorMsg";
        public const string MetaResult = "Meta.Result";
        public const string Result = "Result";
        /// <summary>
        /// From here to statusCode the names are single camel-case properties, not paths, so they
        /// match only at the level the lookup starts from.
        /// </summary>
        public const string fileContentCriteria = "fileContentCriteria";
        public const string criteriaId = "criteriaId";
        public const string criteriaName = "criteriaName";
        public const string criteriaContent = "criteriaContent";
        public const string creator = "creator";
        public const string scanCriteria = "scanCriteria";
        public const string scanType = "scanType";
        public const string scanCriteriaEntity = "scanCriteriaEntity";
        public const string scanGuid = "scanGuid";
        public const string scanContent = "scanContent";
        public const string scanSummaryId = "scanSummaryId";
        public const string scanSummaryGuid = "scanSummaryGuid";
        public const string statusCode = "statusCode";

        // standard data  
        // List API
        public const string DataContent_ContentAgentServerMeta = "content.agentServerMeta";

        public const string DataContent_ContentScanEntity = "content.scanEntity";
        public const string DataContent_ContentScanSummaryEntityList = "content.scanSummaryEntityList";

        // Misc
        public const string DataContent_Notification = "content.notification";

        /// <summary>
        /// Its text is the same as statusCode above, so both constants read the same field.
        /// </summary>
        public const string DataContent_StatusCode = "statusCode";

        public const string ContentId = "ContentId";
        /// <summary>
        /// Its text is the same as JsonProperty.Payload, so both constants name the same root
        /// request object.
        /// </summary>
        public const string Payload = "Payload";
        /// <summary>
        /// This path passes through a second Payload nested under asynRequest, so casEnabled sits
        /// two Payload levels down; every segment must match in spelling and case.
        /// </summary>
        public const string PayloadAsynRequestPayloadCasEnabled = "Payload.asynRequest.Payload.casEnabled";
        public const string PayloadAsynRequestUrl = "Payload.asynRequest.Url";
        public const string PayloadActionType = "Payload.actionType";
        public const string PayloadAgentGuid = "Payload.agentGuid";

        // criteria
        public const string PayloadCriteria = "Payload.criteria";
        /// <summary>
        /// criteria and criteriaKvp are separate fields under Payload, each read through its own
        /// constant.
        /// </summary>
        public const string PayloadCriteriaKvp = "Payload.criteriaKvp";
        public const string PayloadDataParmSuspiciousObjectName = "Payload.Data.param.SuspiciousObjectName";
        public const string PayloadDeleteScanInfo = "Payload.deleteScanInfo";
        /// <summary>
        /// file[0] and filter[0] read only the first entry of those arrays.
        /// </summary>
        public const string PayloadFile0FileName = "Payload.file[0].fileName";
        public const string PayloadFilter0Type = "Payload.filter[0].type";
        public const string PayloadFilter0Value = "Payload.filter[0].value";
        public const string PayloadFileType = "Payload.fileType";
        public const string PayloadHttpApiMethod = "Payload.httpApiMethod";

        public const string PayloadIsRbac = "Payload.isRbac";
        public const string PayloadIsNoRbac = "Payload.isNoRbac";
        public const string PayloadIsDisable = "Payload.isDisable";
        public const string PayloadDisableAgentGuid = "Payload.disableAgentGuid";
        public const string PayloadUnaccessibleAgentGuid = "Payload.unaccessibleAgentGuid";
        /// <summary>
        /// The text is metadataAgentQueryGuid with a lower-case d, which is what has to match in
        /// the JSON.
        /// </summary>
        public const string PayloadMetaDataAgentQueryGuid = "Payload.metadataAgentQueryGuid";
        public const string PayloadMetaHashId = "Payload.metaHashId";
        public const string PayloadName = "Payload.name";
        /// <summary>
        /// limit and offset sit in a pagination object under Payload, the same nesting that
        /// RequestId.Payload_Pagination, Payload_Limit and Payload_Offset spell out as single
        /// names.
        /// </summary>
        public const string PayloadPaginationLimit = "Payload.pagination.limit";
        public const string PayloadPaginationOffset = "Payload.pagination.offset";
        public const string PayloadScanStatus = "Payload.scanStatus";
        public const string PayloadScanScheduleGuid = "Payload.scanScheduleGuid";
        public const string PayloadScanSummaryStatus = "Payload.scanSummaryStatus";
        public const string PayloadScanSummaryStatusInfo = "Payload.scanSummaryStatusInfo";
        public const string PayloadScanSummaryGuid = "Payload.scanSummaryGuid";
        public const string PayloadScanType = "Payload.scanType";
        public const string PayloadStatus = "Payload.status";
        public const string PayloadScheduleCriteria = "Payload.scheduleCriteria";
        public const string PayloadServerGuid = "Payload.serverGuid";
        public const string PayloadSuspiciousObjectName = "Payload.suspiciousObjectName";
        public const string PayloadTargetType = "Payload.targetType";
        public const string PayloadTargetValue = "Payload.targetValue";
        public const string PayloadTaskType = "Payload.taskType";
        public const string PayloadTerminationInfoList = "Payload.terminationInfoList";
        /// <summary>
        /// userTimezone is camel case here, while BaseResponseField.TimeZone names a PascalCase
        /// response field.
        /// </summary>
        public const string PayloadUserTimezone = "Payload.userTimezone";
    }
}
