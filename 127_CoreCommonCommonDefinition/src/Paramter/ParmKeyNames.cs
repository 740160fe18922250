namespace Core.Common.CommonDefinition.Paramter
{
    // The names 130-135 give the ParmDictionary keys of ParmId, and the few constants they read beside them (written from their callers).
    public class KeyName : ParmId { }
    public class ParmCommon : ParmId
    {
        public const string Url = URL;
        public const string CaEventNotifyContentDataRange = "CaEventNotifyContentDataRange";
        public const string CaEventNotifyContentCriteria = "CaEventNotifyContentCriteria";
    }
    public static class CommonInfo
    {
        public class ParmDictionaryKey : ParmId { public const string APIRequest = Request; }
        public static class CmeSrvLogInstanceName { public const string OSCE_iES = "OSCE_iES"; }
        public static class ScanLogQuery
        {
            public static class JsonPath { public const string ScanCountList = "Data.content[0].content.scanCountList"; }
            public static class Element { public const string ScanSummaryGuid = "scanSummaryGuid"; public const string Count = "count"; }
        }
    }
    public static class ConstItem
    {
        public const string V1_HTTP_PARM_KEY_REQUEST = ParmId.Request, V1_HTTP_PARM_KEY_RESPONSE = ParmId.Response, V1_HTTP_PARM_KEY_USER_INFO = ParmId.UserInfo,
            V1_HTTP_PARM_KEY_URL = ParmId.URL, V1_HTTP_PARM_KEY_PROTOCOL = "Protocol", V1_HTTP_PARM_KEY_PORT = "Port",
            PARM_KEY_SERVERS = ParmId.Servers, PARM_KEY_SERVERGUID = ParmId.ServerGuid, PARM_KEY_SCHEDULE_ID = "ScheduleId", PARM_KEY_PAGEID = ParmId.PageId,
            PARM_KEY_IS_SELECT_ALL = ParmId.IsSelectAll, PARM_KEY_MAX_KEYWORD_COUNT = "KeywordMaxCount", PARM_KEY_METADATAAGENTQUERYGUID = ParmId.MetaDataAgentQueryGuid,
            PARM_KEY_IS_FIRSTQUERY = ParmId.IsFirstQuery, PARM_KEY_HAS_FILTER = ParmId.HasFilter, PARM_KEY_FILTER_TYPE = ParmId.FilterType, PARM_KEY_FILTER_VALUE = ParmId.FilterValue,
            PATH_HTTP_REQUEST_PAYLOAD = "Payload", PATH_HTTP_REQUEST_PAYLOAD_PAGINATION = "Payload.pagination", PATH_HTTP_REQUEST_PAYLOAD_SCANSCHEDULEDIDS = "Payload.scanScheduleIds",
            REQ_BODY_KEY_ACTION_TYPE = "actionType", REQ_BODY_KEY_SERVER_GUID = "serverGuid";
    }
}
