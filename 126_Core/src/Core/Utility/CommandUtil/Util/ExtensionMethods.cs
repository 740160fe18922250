/*
 * Flattens a JSON object into a URL query string: each top-level property becomes name=value, the
 * pairs are joined by "&", and each value is rendered as text and percent-escaped with
 * Uri.EscapeDataString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Utility.CommandUtil.Util
{
    public static class ExtensionMethods
    {
        public static string ToQueryString(this object request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            List<string> parameters = new List<string>();
            // The argument is cast to JToken and every child to JProperty, so only a JSON object's
            // properties fit this loop.
            foreach (JToken t in (JToken)request)
            {
                JProperty prop = (JProperty)t;
                string key = prop.Name;
                JToken val = prop.Value;
                parameters.Add(key + "=" + JToken2EncodeString(val));
            }

            return string.Join("&", parameters);
        }

        public static string JToken2EncodeString(Newtonsoft.Json.Linq.JToken value)
        {
            // Formatting.None keeps nested objects on one line; string values are taken as their
            // raw text, so "abc" becomes abc.
            string inputString = value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None).Trim(new char[] { '\"' });

            const int maxEncodingLength = 65519;
            // Escaping runs in slices of at most 65519 characters. For example, 131038 characters
            // give divider 2, which means two full slices and an empty final one, while 100
            // characters give a single call.
            int divider = inputString.Length / maxEncodingLength;
            StringBuilder strBuilder = new StringBuilder();
            for (int i = 0; i <= divider; i++)
            {
                strBuilder.Append(Uri.EscapeDataString(i < divider ? inputString.Substring(maxEncodingLength * i, maxEncodingLength) : inputString.Substring(maxEncodingLength * i)));
            }

            return strBuilder.ToString();
        }
    }
}
