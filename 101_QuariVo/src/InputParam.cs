/*
 * Maps JSON input whose required "ac_keys" array fills ACList.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuariVo
{
    public class InputParam
    {
        [JsonProperty(PropertyName = "ac_keys", Required = Required.Always)]
        public List<string> ACList;
    }
}
