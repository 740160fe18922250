/*
 * Request for cached page-notification result data; the optional pageId is left out of the JSON
 * while null.
 */
using Newtonsoft.Json;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskShowCachedPageNotificationResultDataPayloadRequestJson : RequestJson
    {
        public class RequestPayload
        {
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public int? pageId { get; set; }
        }

        public RequestPayload Payload { get; set; }
    }
}
