/*
 * Copies the keys of the payload's agentGuid object into a serverGuid array and leaves agentGuid
 * itself in place. A request whose agentGuid is a string, an array or missing passes through
 * without serverGuid being set. The request is logged after the change and returned under the
 * Request key of a new parameter set.
 */
using log4net;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.CommandUtil.Util;
using Core.Utility.Decorator.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Utility.Decorator.Entry.Property
{
    public class TsPayloadVvVagentGuidEntryDecorator : IConcretedDecorator
    {
        private BaseDecorator m_base;
        private string m_path;
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        private DecoratorHelper m_helper = new DecoratorHelper();

        private UploadedFileUtil fileUtil = new UploadedFileUtil();

        public TsPayloadVvVagentGuidEntryDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join(m_base.DefaultJsonSep, m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix, GetType().Name)
                                                                    .Split(new[] { m_base.PropertySep }, System.StringSplitOptions.RemoveEmptyEntries));
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug($">> [m_path]={m_path}");

            ParmDictionary result = new ParmDictionary();
            JObject request = new JObject();

            request = parms.GetJObject("Request");

            // The null-conditional operator covers a missing Payload, and a null token fails the
            // type test below.
            var payloadagentGuidToken = request["Payload"]?.Value<JToken>("agentGuid");
            if (payloadagentGuidToken is JObject)
            {
                JArray jaryagentAsserverGuidItem = new JArray();
                // json_array {} 轉 json_array [] 的手動轉換
                foreach (JToken tokenagentGuidItem in payloadagentGuidToken)
                {
                    var jtokenagentGuidItemProperty = (JProperty)tokenagentGuidItem;
                    var agentGuidItemName = jtokenagentGuidItemProperty.Name;
                    jaryagentAsserverGuidItem.Add(agentGuidItemName);
                }

                // Any serverGuid already in the payload is replaced. An empty agentGuid object
                // produces an empty array.
                request["Payload"]["serverGuid"] = jaryagentAsserverGuidItem;
            }

            result.SetJObject("Request", request);
            m_log.Debug($">> AFTER Decoration={request.ToString(Formatting.None)}");
            return result;
        }
    }
}
