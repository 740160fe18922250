/*
 * Reports a server's content position: the last content id, whether more remains, and progress
 * counters, all set through one constructor.
 */
using Newtonsoft.Json;

namespace Core.Common.CommonDefinition.Response
{
    public class ContentIdEntity
    {
        [JsonProperty(Order = 1)]
        public string serverGuid { get; set; }

        [JsonProperty(Order = 2)]
        public int lastContentId { get; set; }

        [JsonProperty(Order = 3)]
        public bool hasMore { get; set; }

        [JsonProperty(Order = 4)]
        public int totalProgress { get; set; }

        [JsonProperty(Order = 5)]
        public int currentProgress { get; set; }

        /// <summary>
        /// The serverTuid argument fills serverGuid. Both progress counts default to 0, so a caller
        /// can pass only the guid, the id and the hasMore flag.
        /// </summary>
        public ContentIdEntity(string serverTuid, int lastContentId, bool hasMore, int totalProgress = 0, int currentProgress = 0)
        {
            this.serverGuid = serverTuid;
            this.lastContentId = lastContentId;
            this.hasMore = hasMore;
            this.totalProgress = totalProgress;
            this.currentProgress = currentProgress;
        }
    }
}
