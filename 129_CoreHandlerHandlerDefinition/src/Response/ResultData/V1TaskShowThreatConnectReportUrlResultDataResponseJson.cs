/*
 * Response carrying a single report URL string, serialized under tcReportUrl.
 */
namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowThreatConnectReportUrlResultDataResponseJson : ResponseJson
    {
        public string tcReportUrl { get; set; }
        public V1TaskShowThreatConnectReportUrlResultDataResponseJson(string tcReportUrlInput)
        {
            tcReportUrl = tcReportUrlInput;
        }
    }
}
