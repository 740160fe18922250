using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RenmeNo.Enums
{
    /// <summary>
    /// 结果状态
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ResultState
    {
        /// <summary>
        /// StringEnumConverter writes these to JSON as "Fail" and "Success", not as 0 and 1.
        /// </summary>
        Fail = 0,
        Success = 1,
        /// <summary>The name ExecCommandRepository gives Success.</summary>
        Pass = Success
    }
}
