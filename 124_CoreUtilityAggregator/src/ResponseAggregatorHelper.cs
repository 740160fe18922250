/*
 * Resolves a JSON path against a response object with SelectToken and reports whether anything was
 * found, handing the token back through the out parameter.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Aggregator.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Utility.Aggregator
{
    public class ResponseAggregatorHelper : IResponseAggregatorHelper
    {
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        /// <summary>
        ///  To get json token by jsonpath
        /// </summary>
        public bool GetJsonToken(string path, JObject jsonObj, out JToken jsonToken)
        {
            jsonToken = jsonObj.SelectToken(path);
            return jsonToken != null;
        }
    }
}
