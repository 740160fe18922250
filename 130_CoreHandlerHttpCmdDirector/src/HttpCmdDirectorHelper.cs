/*
 * JSON lookup helpers for the directors: look up a token by SelectToken path, read a string list
 * with a fallback, and upper-case the items of a list.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using System;
using System.Collections.Generic;

namespace Core.Handler.HttpCmdDirector
{
    public class HttpCmdDirectorHelper
    {
        public bool GetJsonToken(string path, JObject jsonObj, out JToken jsonToken)
        {
            jsonToken = jsonObj.SelectToken(path);
            return (jsonToken != null);
        }

        public List<string> GetStringListFromJsonObject(JObject jobj, string path, List<string> defaultList)
        {
            JToken jToken;
            // A missing path returns the defaultList object itself, not a copy. A token that
            // exists but is not an array throws InvalidCastException from the cast below.
            if (!GetJsonToken(path, jobj, out jToken))
            {
                return defaultList;
            }
            return ((JArray)jToken).ToObject<List<string>>();
        }

        public List<string> ConvertToUpperCaseStringList(List<string> stringList)
        {
            List<string> retList = new List<string>();
            // Items are upper-cased with the current culture, and a null item throws.
            foreach (string item in stringList)
            {
                retList.Add(item.ToUpper());
            }
            return retList;
        }

    }
}
