// Declared in no part: the web utilities' JSON decoder (039 and 077/146 call it as
// AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.JSON), written from its callers:
// JsonDecode gives a Hashtable for an object, an ArrayList for an array, string, double, bool or null.
using System.Collections;
using Newtonsoft.Json.Linq;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    public class JSON
    {
        /// <summary>null when the text is not JSON.</summary>
        public static object JsonDecode(string json)
        {
            try { return Convert(JToken.Parse(json)); }
            catch (Newtonsoft.Json.JsonException) { return null; }
        }

        private static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var ht = new Hashtable();
                    foreach (var p in (JObject)token) ht[p.Key] = Convert(p.Value);
                    return ht;
                case JTokenType.Array:
                    var list = new ArrayList();
                    foreach (var t in token) list.Add(Convert(t));
                    return list;
                case JTokenType.Integer:
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                    return null;
                default:
                    return token.ToString();
            }
        }
    }
}
