/*
 * Fills the payload's serverGuid array for a process-termination task from the Servers list in the
 * parameters. When IsSelectAll is false, it keeps the property names of the payload's agentGuid
 * object whose server ID appears in that list, ignoring case. When IsSelectAll is true, it uses
 * every server ID in the list. The request is logged before and after the change and returned
 * under the Request key.
 */
using log4net;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator.Interface;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using System.Linq;

namespace Core.Utility.Decorator.Entry.Api
{
    public class TsCreateProcessTerminationEntryDecorator : IConcretedDecorator
    {
        private BaseDecorator m_base;
        private string m_path;
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        private readonly DecoratorHelper m_helper = new DecoratorHelper();

        public TsCreateProcessTerminationEntryDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join(m_base.DefaultJsonSep, m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix, GetType().Name)
                                                                    .Split(new[] { m_base.PropertySep }, System.StringSplitOptions.RemoveEmptyEntries));
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug($">> [m_path]={m_path}");

            ParmDictionary result = new ParmDictionary();
            JObject request = parms.GetJObject("Request");

            m_log.Debug($">> BEFORE Decoration={request.ToString(Newtonsoft.Json.Formatting.None)}");

            var serverEntityList = parms.GetTMCMServerEntityList("Servers");

            if (!parms.GetBool("IsSelectAll"))
            {
                // 縮小結果集，只保留 request 中的主機
                var serverIdListInRequest = serverEntityList.Select(x => x.ServerID.ToUpper()).ToList();

                var payloadagentGuidToken = request["Payload"]?.Value<JToken>("agentGuid");
                // Only an object-shaped agentGuid, keyed by server ID, is handled. A string, array
                // or missing agentGuid leaves serverGuid unset in this branch.
                if (payloadagentGuidToken is JObject)
                {
                    JArray jaryFinalserverGuidItem = new JArray();

                    foreach (JToken tokenagentGuidItem in payloadagentGuidToken)
                    {
                        var jtokenagentGuidItemProperty = (JProperty)tokenagentGuidItem;
                        var agentGuidItemName = jtokenagentGuidItemProperty.Name;

                        // 只將 request 中的主機加到此結果集
                        if (serverIdListInRequest.Contains(agentGuidItemName.ToUpper()))
                        {
                            // The name is added as written in the request, not in its upper-cased
                            // form.
                            jaryFinalserverGuidItem.Add(agentGuidItemName);
                        }
                    }

                    // Any serverGuid already in the payload is replaced. If no key matches,
                    // serverGuid becomes an empty array.
                    request["Payload"]["serverGuid"] = jaryFinalserverGuidItem;
                }
            }
            else
            {
                // select all 模式下直接使用所有主機
                var jaryFinalserverGuidItem = JArray.FromObject(serverEntityList.Select(x => x.ServerID).ToList().ToArray());
                request["Payload"]["serverGuid"] = jaryFinalserverGuidItem;
            }

            result.SetJObject("Request", request);

            m_log.Debug($">> AFTER Decoration={request.ToString(Newtonsoft.Json.Formatting.None)}");

            return result;
        }
    }
}
