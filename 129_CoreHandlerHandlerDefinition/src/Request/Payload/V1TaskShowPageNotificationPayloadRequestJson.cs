/*
 * Page-notification query whose constructor presets the route, task type 4 and synchronous mode.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class V1TaskShowPageNotificationPayloadRequestJson : RequestJson
    {
        public class RequestPayload
        {
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public List<string> serverGuid { get; set; }
        }

        public RequestPayload Payload { get; set; }

        /// <summary>
        /// Creates an empty payload so callers can set serverGuid without a null check; serverGuid
        /// stays out of the JSON while null.
        /// </summary>
        public V1TaskShowPageNotificationPayloadRequestJson() : base()
        {
            this.Url = "V1/Task/ShowPageNotification";
            this.TaskType = 4;
            this.IsSync = true;

            this.Payload = new RequestPayload();
        }
    }
}
