/*
 * Contract for reading typed values out of Newtonsoft JObject trees by path, in three styles.
 * Getters return a caller-supplied default, Try methods report success through a bool with an out
 * value, and the parsers fill a ref JObject or JArray from a string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace CommonDefinition.Interface
{
    public interface IJsonHelper
    {
        bool GetJsonToken(string path, JObject jsonObj, out JToken jsonToken);
        List<string> GetStringListFromJsonObject(JObject jobj, string path, List<string> defaultList);
        List<int> GetIntListFromJsonObject(JObject jobj, string path, List<int> defaultList);
        bool GetBoolFromJsonObject(JObject jobj, string path, bool defaultVal);
        int GetIntFromJsonObject(JObject jobj, string path, int defaultVal);
        string GetStringFromJsonObject(JObject jobj, string path, string defaultVal);
        JArray GetJArrayFromJsonObject(JObject jobj, string path, JArray defaultVal);
        JObject GetJObjectFromJsonObject(JObject jobj, string path, JObject defaultVal);
        bool TryGetStringFromJsonObject(JObject jobj, string path, out string value);
        bool TryGetIntFromJsonObject(JObject jobj, string path, out int value);
        bool TryParseJObject(string json, ref JObject jsonObj);
        bool TryParseJArray(string json, ref JArray jsonArrayObj);
    }
}
