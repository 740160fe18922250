/*
 * Helpers for decorators that work on JSON: they build property names and read, write or test
 * tokens.
 */
using Newtonsoft.Json.Linq;

namespace Core.Utility.Decorator.Interface
{
    public interface IDecoratorHelper
    {
        string GetDecoratedPropertyString(
            string prefix,
            string postfix,
            string decoratorClassName);

        /// <summary>
        /// The bool result tells whether a token was found at the path; the token itself comes back
        /// through the out parameter.
        /// </summary>
        bool GetJsonToken(string path, JObject jsonObj, out JToken jsonToken);

        bool SetValueToJsonToken(string path, object value, JToken jsonToken);

        bool IsJTokenNull(JToken token);

        bool IsJTokenNullOrEmpty(JToken token);
    }
}
