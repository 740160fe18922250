/*
 * Wraps a ready-made JObject under Data, so its contents serialize unchanged as nested JSON.
 */
using Newtonsoft.Json.Linq;

namespace Core.Handler.HandlerDefinition.Response.ResultData
{
    public class V1TaskShowCnCEventListResultDataResponseJson : ResponseJson
    {
        public JObject Data { get; set; }

        public V1TaskShowCnCEventListResultDataResponseJson(JObject data)
        {
            Data = data;
        }
    }
}
