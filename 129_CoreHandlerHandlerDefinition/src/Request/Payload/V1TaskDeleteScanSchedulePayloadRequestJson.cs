/*
 * Incoming delete-schedule request; scanScheduleIds must be present in the JSON or deserialization
 * fails.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Core.Common.CommonDefinition.Type;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskDeleteScanSchedulePayloadRequestJson : RequestJson
    {
        [JsonProperty(Required = Required.Always)]
        public List<long> scanScheduleIds { get; set; }
    }
}
