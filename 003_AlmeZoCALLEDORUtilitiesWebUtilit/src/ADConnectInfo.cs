/*
 * Holds a server, a user name and a password; Json.NET serialization leaves out the password.
 */
using Newtonsoft.Json;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class ADConnectInfo
    {

        public string Server { get; set; }
        public string User { get; set; }
        [JsonIgnore]
        public string Password { get; set; }
    }
}
