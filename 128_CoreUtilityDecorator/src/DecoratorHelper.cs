/*
 * Provides JSON helpers used by the decorators: cutting a prefix and postfix off a class name,
 * finding a token by path, writing a value at a dotted path, and checking tokens for null or
 * emptiness.
 */
using log4net;
using Newtonsoft.Json.Linq;
using System;

using Core.Common.CommonDefinition.Log;
using Core.Utility.Decorator.Interface;

namespace Core.Utility.Decorator
{
    public class DecoratorHelper : IDecoratorHelper
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// Cuts purely by length, without checking the text. TsDataVvVserverNameSRDecorator with Ts
        /// and SRDecorator gives DataVvVserverName. A name shorter than prefix plus postfix throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string GetDecoratedPropertyString(string prefix, string postfix, string decoratorClassName)
        {
            return decoratorClassName.Substring(prefix.Length, decoratorClassName.Length - prefix.Length - postfix.Length);
        }

        public bool GetJsonToken(string path, JObject jsonObj, out JToken jsonToken)
        {
            jsonToken = jsonObj.SelectToken(path);
            return jsonToken != null;
        }

        /// <summary>
        /// Splits on dots, selects the parent path and sets the last segment there, replacing any
        /// existing value; for Data.serverGuid the parent is Data. A one-segment path is set
        /// directly on jsonToken. An empty path or a missing parent returns false and writes
        /// nothing.
        /// </summary>
        public bool SetValueToJsonToken(string path, object value, JToken jsonToken)
        {
            string[] pathValues = path.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            int len = pathValues.Length;

            if (len == 0)
            {
                return false;
            }
            else if (len == 1)
            {
                jsonToken[path] = JToken.FromObject(value);
                return true;
            }
            else
            {
                string[] copyArray = new string[len - 1];
                Array.Copy(pathValues, 0, copyArray, 0, len - 1);
                string subPath = string.Join(".", copyArray);

                jsonToken = jsonToken.SelectToken(subPath);
                if (jsonToken != null)
                {
                    jsonToken[pathValues[len - 1]] = JToken.FromObject(value);
                    return true;
                }
            }

            return false;
        }

        public bool IsJTokenNull(JToken token)
        {
            return token == null || token.Type == JTokenType.Null;
        }

        /// <summary>
        /// Unlike IsJTokenNull, this also treats an empty array, an empty object and an empty
        /// string as empty.
        /// </summary>
        public bool IsJTokenNullOrEmpty(JToken token)
        {
            return token == null ||
                (token.Type == JTokenType.Array && !token.HasValues) ||
                (token.Type == JTokenType.Object && !token.HasValues) ||
                (token.Type == JTokenType.String && token.ToString() == string.Empty) ||
                (token.Type == JTokenType.Null);
        }
    }
}
