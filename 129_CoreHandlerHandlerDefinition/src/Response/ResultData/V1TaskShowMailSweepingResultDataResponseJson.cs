/*
 * Wraps a ready-made JObject under Data, so it serializes unchanged as nested JSON.
 */
using Newtonsoft.Json.Linq;

namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowMailSweepingResultDataResponseJson : ResponseJson
    {
        public JObject Data { get; set; }
        public V1TaskShowMailSweepingResultDataResponseJson(JObject data)
        {
            this.Data = data;
        }
    }
}
