/*
 * Carries the guid of a process termination summary whose per-agent results are requested; Payload
 * is given serialization order 4.
 */
using Core.Common.CommonDefinition.Error;

using Newtonsoft.Json;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskShowProcessTerminationAgentResultPayloadRequestJson : RequestJson
    {
        [JsonProperty(Order=4)]
        public RequestPayload Payload { get; set; }

        public class RequestPayload
        {
            public string processTerminationSummaryGuid { get; set; }
        }
    }
}
