/*
 * Carries a query string and an integer object type for a report-URL lookup; a JSON null query
 * string is skipped, and an absent object type reads as 0.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Type;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskShowVirusTotalReportUrlByQueryStringPayloadRequestJson : RequestJson
    {
        public class RequestPayload
        {
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string queryString { get; set; }
            public int queryObjectType { get; set; }
        }

        public RequestPayload Payload { get; set; }
    }
}
