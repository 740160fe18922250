/*
 * Response carrying a single flag, serialized as {"isUpdated": true|false}.
 */
namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskUpdateScanSummaryStatusResultDataResponseJson : ResponseJson
    {
        public bool isUpdated { get; set; }

        public V1TaskUpdateScanSummaryStatusResultDataResponseJson(bool isUpdatedInput)
        {
            isUpdated = isUpdatedInput;
        }
    }
}
