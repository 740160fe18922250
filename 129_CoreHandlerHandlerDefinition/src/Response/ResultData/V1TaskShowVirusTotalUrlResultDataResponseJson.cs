/*
 * Response carrying a single report URL string, serialized under vtReportUrl.
 */
namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowVirusTotalUrlResultDataResponseJson : ResponseJson
    {
        public string vtReportUrl { get; set; }
        public V1TaskShowVirusTotalUrlResultDataResponseJson(string vtReportUrlInput)
        {
            vtReportUrl = vtReportUrlInput;
        }
    }
}
