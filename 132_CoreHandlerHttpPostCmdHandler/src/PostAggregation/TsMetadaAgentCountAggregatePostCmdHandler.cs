/*
 * Merges duplicate entries in the response's Data.content[0].content.targetValue array. Entries
 * with the same typeValue and metaHashId collapse into one entry whose agentCount is the sum of
 * theirs. If that path is missing or does not hold a JArray, the response passes through
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpPostCmdHandler.Interface;
using Newtonsoft.Json.Linq;
using Core.Common.CommonDefinition.Log;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation
{
    public class TsMetadaAgentCountAggregatePostCmdHandler : IPostCmdHandler
    {
        private readonly log4net.ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");

            JObject response = parms.GetJObject("Response");

            m_log.Debug($" [Payload BEFORE Handling]={response.ToString(Newtonsoft.Json.Formatting.None)}");

            JToken targetValueToken;
            // The type check is exact, so only a JArray qualifies.
            if (m_helper.GetJsonToken("Data.content[0].content.targetValue", response, out targetValueToken)
                && object.Equals(targetValueToken.GetType(), typeof(JArray))
                )
            {
                var targetValueArray = (JArray)targetValueToken;
                JArray combinedTargetValueArray = new JArray();

                Dictionary<string, JObject> agentCountTypeValueKVPair = new Dictionary<string, JObject>();
                foreach (var eachTargetValue in targetValueArray)
                {
                    var eachTargetValueObject = (JObject)eachTargetValue;
                    // The key joins the two values with "-". A missing property adds nothing to
                    // the string, so entries lacking both properties share the key "-".
                    var typeValueKey = eachTargetValueObject["typeValue"] + "-" + eachTargetValueObject["metaHashId"];
                    JObject exitTargetValueObject;
                    if (!agentCountTypeValueKVPair.TryGetValue(typeValueKey, out exitTargetValueObject))
                    {
                        // The first entry seen for a key becomes the merged object, so its other
                        // properties are kept and its agentCount is overwritten in place. For
                        // example, counts 2 and 3 under the same key leave one entry with
                        // agentCount 5.
                        exitTargetValueObject = eachTargetValueObject;
                        agentCountTypeValueKVPair.Add(typeValueKey, exitTargetValueObject);
                    }
                    else
                    {
                        int agentCount = exitTargetValueObject["agentCount"].ToObject<int>() + eachTargetValueObject["agentCount"].ToObject<int>();
                        agentCountTypeValueKVPair[typeValueKey]["agentCount"] = agentCount;
                    }
                }
                foreach (var eachAgentCountTypeValueKVPair in agentCountTypeValueKVPair)
                {
                    combinedTargetValueArray.Add(eachAgentCountTypeValueKVPair.Value);
                }
                // Replace swaps the array inside the response tree, so the merged list is what
                // gets stored back under "Response".
                targetValueToken.Replace(combinedTargetValueArray);
            }

            m_log.Debug($" [Payload AFTER Handling]={response.ToString(Newtonsoft.Json.Formatting.None)};");

            parms.SetJObject("Response", response);

            return parms;
        }
    }
}
