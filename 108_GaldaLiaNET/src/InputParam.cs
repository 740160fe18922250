using Newtonsoft.Json;

namespace GaldaLia.NET
{
    /// <summary>
    /// All four properties are Required.Always, so deserialization throws when any one is absent or
    /// null, and CheckParameters turns that into a parameter error.
    /// </summary>
    public class InputParam
    {
        /// <summary>
        /// DB server name (and port)
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string dbserver { get; set; }
        /// <summary>
        /// DB Name
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string dbname { get; set; }
        /// <summary>
        /// DB Account (CALLEDORDataSer)
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string dbaccount { get; set; }
        /// <summary>
        /// DB password for dbaccount
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string dbpassword { get; set; }
    }

}
