/*
 * Serializes the object's runtime type, so public members of a subclass appear in the JSON.
 */
using Newtonsoft.Json;

namespace CommandUtil.Json
{
    public class MyJson
    {
        public string Serialize2String()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
