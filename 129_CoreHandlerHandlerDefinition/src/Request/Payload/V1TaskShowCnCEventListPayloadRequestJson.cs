/*
 * Carries dataRange and criteria as plain strings for the event-list request; nothing here
 * validates them.
 */
using Newtonsoft.Json;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskShowCnCEventListPayloadRequestJson : RequestJson
    {
        public class RequestPayload
        {
            public string dataRange { get; set; }
            public string criteria { get; set; }
        }

        public RequestPayload Payload { get; set; }
    }
}
