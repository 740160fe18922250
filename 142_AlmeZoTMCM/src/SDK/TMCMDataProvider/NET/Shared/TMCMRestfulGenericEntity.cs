/*
 * Json.NET mapping for a generic response: a Meta block with result and error fields, plus an
 * untyped Data payload.
 */
using Newtonsoft.Json;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    public class TMCMRestfulGenericMetaEntity
    {
        [JsonProperty(PropertyName = "result")]
        public int Result { get; set; }

        [JsonProperty(PropertyName = "errorCode")]
        public int ErrorCode { get; set; }

        [JsonProperty(PropertyName = "errorMessgae")]
        public string ErrorMsg { get; set; }
    }

    public class TMCMRestfulGenericResponseEntity
    {
        /// <summary>
        /// Data is typed object, so Json.NET gives nested objects or arrays as JSON tokens for the
        /// caller to convert.
        /// </summary>
        [JsonProperty(PropertyName = "Data")]
        public object Data { get; set; }

        [JsonProperty(PropertyName = "Meta")]
        public TMCMRestfulGenericMetaEntity Meta { get; set; }
    }
}
