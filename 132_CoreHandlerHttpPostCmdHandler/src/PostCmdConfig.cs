/*
 * Shape of a JSON configuration listing APIs by name, each with an ordered list of handler names;
 * Order fixes the serialized property order.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Core.Handler.HttpPostCmdHandler
{
    public class PostCmdConfig
    {
        [JsonProperty(Order = 1)]
        public List<PostCmdHandler> apis;
    }

    public class PostCmdHandler
    {
        [JsonProperty(Order = 1)]
        public string name;
        [JsonProperty(Order = 2)]
        public List<string> handlers;
    }
}
