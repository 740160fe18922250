/*
 * Incoming request to set a schedule's status; both members are required, and status must be 0 or
 * 1.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Type;
namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskSetScanSchedulePayloadRequestJson : RequestJson
    {
        [JsonProperty(Required = Required.Always)]
        public Int64 scanScheduleId { get; set; }
        [JsonProperty(Required = Required.Always)]
        public  int status { get; set; }

        /// <summary>
        /// Runs after all members are filled; a status such as 2 or -1 raises BaseApiError with the
        /// invalid-format code.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            if((status > 1) || (status < 0))
            {
                string errDesc = "Illegal status in request payload.";
                throw new BaseApiError(CMEFErrorCode.Taskmgr_InvalidReqFormatError, errDesc);
            }
        }
    }
}
