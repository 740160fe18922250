/*
 * Replaces the keyword array at Data.content[0].content.keywords in the response with a list that
 * holds each keyword once, ordered from most repeated to least. The m_helper it uses is inherited
 * from APostCmdHandler.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpPostCmdHandler.Aggregation.CmdHandler;
using Core.Handler.HttpPostCmdHandler.Interface;
using Core.Common.CommonDefinition.Log;
using log4net;
using Newtonsoft.Json.Linq;
using Core.Common.CommonDefinition;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation
{
    public class TsWordSuggestionPostCmdHandler : APostCmdHandler, IPostCmdHandler
    {
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug($">> [parms]={parms}");
            var response = parms.GetJObject("Response");
            List<string> keywordList;
            // The parse result is ignored. When the keywords are missing, the empty list is still
            // written to the same path.
            ParseKeywordListFromResponse(response, out keywordList);
            m_helper.SetValueToJsonToken(GetPathResponseKeywords(), keywordList, response);
            m_log.Debug("<<");
            return parms;
        }

        public bool ParseKeywordListFromResponse(JObject response, out List<string> keywordList)
        {
            keywordList = new List<string>();
            Dictionary<string, int> dicKeywordList = new Dictionary<string, int>();

            string suspiciousOBjNameJsonPath = GetPathResponseKeywords();
            JToken suspiciousObjNameJtokenResponse;

            if (!m_helper.GetJsonToken(suspiciousOBjNameJsonPath, response, out suspiciousObjNameJtokenResponse))
            {
                m_log.Info("Cannot find keywords in response payload.");
                return false;
            }

            foreach (var keyword in suspiciousObjNameJtokenResponse.ToObject<List<string>>())
            {
                if (dicKeywordList.ContainsKey(keyword))
                {
                    // Each count starts at 0 on first sight and rises by one per repeat; only the
                    // relative order matters. For example, ["a", "b", "a"] gives a:1 and b:0, so
                    // the result is ["a", "b"].
                    dicKeywordList[keyword] = dicKeywordList[keyword] + 1;
                }
                else
                {
                    dicKeywordList.Add(keyword, 0);
                }
            }

            // OrderByDescending is a stable sort, so keywords with equal counts keep the
            // dictionary's enumeration order.
            keywordList = dicKeywordList.OrderByDescending(x => x.Value).Select(x => x.Key).ToList();
            return true;
        }
        public string GetPathResponseKeywords()
        {
            return "Data.content[0].content.keywords";
        }
    }
}
