/*
 * Holds a scan schedule id and rejects the request right after deserialization when the id is 0,
 * which is also the value when the field is missing; negative ids pass.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Status;
using Core.Common.CommonDefinition.Type;
using System.Runtime.Serialization;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskShowScanSchedulePayloadRequestJson : RequestJson
    {
        public long scanScheduleId { get; set; }

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            if (scanScheduleId == 0)
            {
                string error_message = "Illegal scanScheduleId in request payload.";
                throw new BaseApiError(CMEFErrorCode.InvalidInputPayload, error_message);
            }
        }
    }
}
