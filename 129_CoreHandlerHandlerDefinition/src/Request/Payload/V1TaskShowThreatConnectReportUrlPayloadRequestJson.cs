/*
 * Request for a report URL; queryString is left out of the JSON while null, and apiVersion is
 * always written.
 */
using Newtonsoft.Json;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskShowThreatConnectReportUrlPayloadRequestJson : RequestJson
    {
        public class RequestPayload
        {
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string queryString { get; set; }
            public string apiVersion { get; set; }
        }

        public RequestPayload Payload { get; set; }
    }
}
