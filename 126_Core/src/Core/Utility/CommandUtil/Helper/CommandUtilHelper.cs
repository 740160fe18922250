/*
 * Resolves a JSON path against a parsed object and hands back the token through out, with the
 * return value telling whether one was found.
 */
using Newtonsoft.Json.Linq;
using Core.Common.CommonDefinition.Log;

namespace Core.Utility.CommandUtil.Helper
{
    public class CommandUtilHelper
    {
        private readonly log4net.ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        public bool GetJsonToken(string path, JObject jsonObj, out JToken jsonToken)
        {
            jsonToken = jsonObj.SelectToken(path);
            if (jsonToken == null)
            {
                return false;
            }
            return true;
        }
    }
}
