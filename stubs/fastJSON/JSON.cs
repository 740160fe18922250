// Stands in for fastJSON's JSON class (fastJSON is not served on NuGet; the product ships only its
// DatasetSchema and JSONParameters files): Instance.ToJSON / ToObject<T>, done with Newtonsoft.Json.
using Newtonsoft.Json;

namespace fastJSON
{
    public sealed class JSON
    {
        public static readonly JSON Instance = new JSON();

        public string ToJSON(object obj) { return JsonConvert.SerializeObject(obj); }

        public T ToObject<T>(string json) { return JsonConvert.DeserializeObject<T>(json); }
    }
}
