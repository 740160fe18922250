/*
 * Carries, without a nested payload, the scan schedule id whose running scan summaries are listed.
 */
using Core.Common.CommonDefinition.Error;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskShowRunningScanSummaryListByScanScheduleIdPayloadRequestJson : RequestJson
    {
        public long scanScheduleId { get; set; }
    }
}
