/*
 * Word-suggestion request holding prefixText, keywordMaxCount and criteriaType, passed through
 * without checks here.
 */
using Newtonsoft.Json;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskShowQuickScanWordSuggestionPayloadRequestJson : RequestJson
    {
        public class RequestPayload
        {
            public string prefixText { get; set; }
            public int keywordMaxCount { get; set; }
            public int criteriaType { get; set; }
        }

        public RequestPayload Payload { get; set; }
    }
}
