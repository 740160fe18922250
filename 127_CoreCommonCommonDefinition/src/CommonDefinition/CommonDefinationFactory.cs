// Written from its callers (126, 128, 132, 134: CommonDefinition.CommonDefinationFactory.Create*Helper):
// the default implementations of 127's IJsonHelper and IDatetimeHelper.
using System;
using System.Collections.Generic;
using CommonDefinition.Interface;
using Newtonsoft.Json.Linq;

namespace CommonDefinition
{
    public static class CommonDefinationFactory
    {
        public static IJsonHelper CreateJsonHelper() { return new JsonHelper(); }

        public static IDatetimeHelper CreateDatetimeHelper() { return new DatetimeHelper(); }

        public static L10n.IL10nHelper CreateL10nHelper() { return new L10nHelper(); }
    }

    public class DatetimeHelper : IDatetimeHelper
    {
        public DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTimeStamp);
        }
    }

    /// <summary>JSON path reads (SelectToken) with the caller's default where the path is missing or of another type.</summary>
    public class JsonHelper : IJsonHelper
    {
        public bool GetJsonToken(string path, JObject jsonObj, out JToken jsonToken)
        {
            jsonToken = jsonObj?.SelectToken(path);
            return jsonToken != null;
        }

        private T Get<T>(JObject jobj, string path, T defaultVal)
        {
            try
            {
                return GetJsonToken(path, jobj, out JToken token) && token.Type != JTokenType.Null ? token.ToObject<T>() : defaultVal;
            }
            catch (Exception)
            {
                return defaultVal;
            }
        }

        public List<string> GetStringListFromJsonObject(JObject jobj, string path, List<string> defaultList) { return Get(jobj, path, defaultList); }
        public List<int> GetIntListFromJsonObject(JObject jobj, string path, List<int> defaultList) { return Get(jobj, path, defaultList); }
        public bool GetBoolFromJsonObject(JObject jobj, string path, bool defaultVal) { return Get(jobj, path, defaultVal); }
        public int GetIntFromJsonObject(JObject jobj, string path, int defaultVal) { return Get(jobj, path, defaultVal); }
        public string GetStringFromJsonObject(JObject jobj, string path, string defaultVal) { return Get(jobj, path, defaultVal); }
        public JArray GetJArrayFromJsonObject(JObject jobj, string path, JArray defaultVal) { return Get(jobj, path, defaultVal); }
        public JObject GetJObjectFromJsonObject(JObject jobj, string path, JObject defaultVal) { return Get(jobj, path, defaultVal); }

        public bool TryGetStringFromJsonObject(JObject jobj, string path, out string value)
        {
            value = Get<string>(jobj, path, null);
            return value != null;
        }

        public bool TryGetIntFromJsonObject(JObject jobj, string path, out int value)
        {
            int? found = Get<int?>(jobj, path, null);
            value = found ?? 0;
            return found.HasValue;
        }

        public bool TryParseJObject(string json, ref JObject jsonObj)
        {
            try { jsonObj = JObject.Parse(json); return true; } catch (Exception) { return false; }
        }

        public bool TryParseJArray(string json, ref JArray jsonArrayObj)
        {
            try { jsonArrayObj = JArray.Parse(json); return true; } catch (Exception) { return false; }
        }
    }

    /// <summary>Written from its caller (132 TsCreateProcessTerminationPostCmdHandler): no string table is
    /// shipped, so the key is the template and the dynamic values fill its {0}, {1}, ...</summary>
    public class L10nHelper : L10n.IL10nHelper
    {
        public string GetString(string l10nKey, string[] dynamicValues = null)
        {
            return dynamicValues == null ? l10nKey : string.Format(l10nKey, dynamicValues);
        }
    }
}
