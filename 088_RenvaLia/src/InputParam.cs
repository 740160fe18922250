/*
 * Top-level JSON argument shape: a required mode name and a required settings object, kept untyped
 * until the mode is known.
 */
using Newtonsoft.Json;

namespace RenvaLia
{
    public class InputParam
    {
        [JsonProperty(PropertyName = "mode", Required = Required.Always)]
        public string Mode { get; set; }

        [JsonProperty(PropertyName = "settings", Required = Required.Always)]
        public object Settings { get; set; }
    }
}
