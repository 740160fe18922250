/*
 * Builds an outgoing synchronous request asking for the status of a batch of scan summaries by
 * guid.
 */
using System.Collections.Generic;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Status;
using Core.Common.CommonDefinition.Type;
using Newtonsoft.Json;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskShowScanSummaryStatusForBatchUpdatePayloadRequestJson : RequestJson
    {
        [JsonProperty(Order = 4)]
        public RequestPayload Payload { get; set; }
        /// <summary>
        /// Presets the route, the SdkSync task type and the synchronous flag; the caller's list
        /// reference is assigned as is, replacing the empty default list.
        /// </summary>
        public V1TaskShowScanSummaryStatusForBatchUpdatePayloadRequestJson(List<string> scanSummaryGuidList)
        {
            Url = "V1/Task/ShowScanSummaryStatusForBatchUpdate";
            TaskType = (int)Core.Common.CommonDefinition.Status.TaskType.SdkSync;
            IsSync = true;
            Payload = new RequestPayload();
            Payload.scanSummaryGuid = scanSummaryGuidList;
        }
        public class RequestPayload
        {
            public List<string> scanSummaryGuid { get; set; } = new List<string>();
        }
    }
}
