/*
 * Field names of a task request: the root-level names are PascalCase, and the Payload_ names are
 * camel-case fields found inside the Payload object. They are bare names, not paths. Putting one
 * under Payload gives the matching JsonPropertyPath text; for example, Payload with
 * Payload_ServerGuid gives Payload.serverGuid.
 */
namespace Core.Common.CommonDefinition.Request
{
    public struct RequestId
    {
        // Global ID
        public const string ContentId = "ContentId";

        // root level
        public const string IsStreaming = "IsStreaming";
        public const string IsSync = "IsSync";
        public const string Payload = "Payload";
        /// <summary>
        /// This is a root-level PascalCase field, separate from Payload_ScanSummaryGuid, which sits
        /// inside Payload.
        /// </summary>
        public const string ScanSummaryGuid = "ScanSummaryGuid";
        public const string TaskId = "TaskId";
        public const string TaskType = "TaskType";
        public const string TaskCreator = "TaskCreator";
        public const string TopN = "TopN";
        /// <summary>
        /// The constant is named URL but its text is Url, and only the text has to match the JSON.
        /// </summary>
        public const string URL = "Url";
        /// <summary>
        /// From here on, Payload_ appears only in the constant names; the strings have no Payload
        /// prefix and are looked up inside the payload object.
        /// </summary>
        public const string Payload_AgentGuid = "agentGuid";
        public const string Payload_ActionType = "actionType";
        public const string Payload_DeleteScanInfo = "deleteScanInfo";
        public const string Payload_File = "file";
        public const string Payload_FileContent = "fileContent";
        public const string Payload_FileName = "fileName";
        public const string Payload_FileGuid = "fileGuid";
        public const string Payload_FileNeedDecoded = "fileNeedDecoded";
        public const string Payload_Filter = "filter";
        public const string Payload_HttpApiMethod = "httpApiMethod";

        public const string Payload_IsRbac = "isRbac";
        public const string Payload_IsNoRbac = "isNoRbac";
        public const string Payload_IsDisable = "isDisable";
        public const string Payload_IsSelectAll = "isSelectAll";
        public const string Payload_IsFirstQuery = "isFirstQuery";
        public const string Payload_UnaccessibleAgentGuid = "unaccessibleAgentGuid";
        public const string Payload_DisableAgentGuid = "disableAgentGuid";
        public const string Payload_Limit = "limit";
        /// <summary>
        /// Use the constant by its name as it stands; its text is metadataAgentQueryGuid, the same
        /// last segment as JsonPropertyPath.PayloadMetaDataAgentQueryGuid.
        /// </summary>
        public const string Payload_MetaDataAgentQeuryGuid = "metadataAgentQueryGuid";
        public const string Payload_MetaHashId = "metaHashId";
        public const string Payload_Offset = "offset";
        /// <summary>
        /// The pagination object holds limit and offset as children, as
        /// JsonPropertyPath.PayloadPaginationLimit and PayloadPaginationOffset show.
        /// </summary>
        public const string Payload_Pagination = "pagination";
        public const string Payload_ScanGuid = "scanGuid";
        public const string Payload_ScanQuery = "scanQuery";
        public const string Payload_ScanStatus = "scanStatus";
        public const string Payload_ScanStatusInfo = "scanStatusInfo";
        public const string Payload_ScanSummaryStatus = "scanSummaryStatus";
        public const string Payload_ScanSummaryStatusInfo = "scanSummaryStatusInfo";
        public const string Payload_ScanSummaryGuid = "scanSummaryGuid";
        public const string Payload_ScanScheduleId = "scanScheduleId";
        public const string Payload_ScanScheduleIds = "scanScheduleIds";
        public const string Payload_ScheduleGuid = "scheduleGuid";
        public const string Payload_ServerGuid = "serverGuid";
        public const string Payload_TargetValue = "targetValue";
        public const string Payload_TypeValue = "typeValue";
    }
}
