/*
 * Base envelope for task requests: a task type defaulting to V1, a sync flag, a URL and a raw JSON
 * payload. It serializes in the declared property order.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Handler.HandlerDefinition.Request
{
    public class RequestJson
    {
        [JsonProperty(Order = 1, NullValueHandling = NullValueHandling.Ignore)]
        public int TaskType { get; set; } = (int)Common.CommonDefinition.Type.TaskType.V1;

        [JsonProperty(Order = 2, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsSync { get; set; }

        [JsonProperty(Order = 3, NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get; set; }

        [JsonProperty(Order = 4, NullValueHandling = NullValueHandling.Ignore)]
        public JObject Payload { get; set; }


        /// <summary>
        /// Serializes with default `JsonConvert` settings using the runtime type, so properties
        /// declared by derived request classes are included.
        /// </summary>
        public string Serialize2String()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
