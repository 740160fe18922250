/*
 * Paging echoed in a response: the offset and limit that were used, plus a total count.
 */
using Newtonsoft.Json;
using System;

namespace Core.Common.CommonDefinition.Response
{
    public class Pagination
    {
        [JsonProperty(Order = 1)]
        public Int32 offset { get; set; }

        [JsonProperty(Order = 2)]
        public Int32 limit { get; set; }

        [JsonProperty(Order = 3)]
        public Int32 total { get; set; }
    }
}
