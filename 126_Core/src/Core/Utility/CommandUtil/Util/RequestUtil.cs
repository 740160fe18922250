/*
 * Reads individual fields out of a request JObject by JSON path under "Payload", plus the
 * top-level "Url". When the helper reports a path absent, each getter returns a fixed default such
 * as 0, false, an empty string or an empty list. Agent GUIDs arrive in several shapes (a single
 * string, an array, or an object keyed by server TUID), and the agent-related methods normalize
 * them into flat lists or server-to-agents maps. GetRequestEndpointType and
 * GetRequestServerTuidUppercaseList build on the other getters, and the Dict variant calls the
 * uppercase list for its non-object shapes. Payload.Data can be returned either as compact JSON or
 * as a query string through ToQueryString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Core.Common.CommonDefinition.Error;
using Core.Utility.CommandUtil.Helper;
using Core.Utility.CommandUtil.Util.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Core.Common.CommonDefinition.Entity;

namespace Core.Utility.CommandUtil.Util
{
    public class RequestUtil : IRequestUtil
    {
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// Each getter calls GetJsonToken first and reads the value only when it returns true. Some
        /// methods then use the out token directly, while others select the path again.
        /// </summary>
        private CommandUtilHelper m_helper = new CommandUtilHelper();

        public int GetRequestPaginationOffset(JObject request)
        {
            int result = 0;
            string key = "Payload.pagination.offset";

            JToken token = null;
            if (m_helper.GetJsonToken(key, request, out token))
            {
                // A value that can't convert to int makes ToObject throw rather than fall back to
                // 0.
                result = request.SelectToken(key).ToObject<int>();
            }

            return result;
        }

        public int GetRequestPaginationLimit(JObject request)
        {
            int result = 0;
            string key = "Payload.pagination.limit";

            JToken token = null;
            if (m_helper.GetJsonToken(key, request, out token))
            {
                result = request.SelectToken(key).ToObject<int>();
            }

            return result;
        }

        public List<string> GetRequestServerTuidList(JObject request)
        {
            List<string> result = new List<string>();
            string key = "Payload.serverGuid";
            JToken token = null;
            if (m_helper.GetJsonToken(key, request, out token))
            {
                // Expects an array of strings; the list is returned as sent, with no case change.
                result = request.SelectToken(key).ToObject<List<string>>();
            }

            return result;
        }

        public List<string> GetRequestADResourceGuidList(JObject request)
        {
            List<string> result = new List<string>();
            string key = "Payload.criteria";
            JToken token = null;
            if (m_helper.GetJsonToken(key, request, out token))
            {
                // E-Business Server to Encapsulated, Payload.criteria type changed to an array, should use array processing services
                // Time:2019/1023
                try
                {
                    // Any conversion exception is replaced by a BaseApiError with
                    // E_COMMON_CAST_FAILED, so callers see one error type for a malformed criteria
                    // value.
                    result = token.ToObject<List<string>>();
                }
                catch (Exception)
                {
                    throw new BaseApiError(CMEFErrorCode.E_COMMON_CAST_FAILED, "Cannot cast Payload.criteria to string list.");
                }
            }

            return result;
        }

        public bool GetRequestIsSelectAll(JObject request)
        {
            bool result = false;
            string key = "Payload.isSelectAll";
            JToken token = null;
            if (m_helper.GetJsonToken(key, request, out token))
            {
                // Read straight from the out token; a missing flag means false.
                result = token.ToObject<bool>();
            }

            return result;
        }

        public List<string> GetRequestAgentGuidList(JObject request)
        {
            List<string> result = new List<string>();
            string key = "Payload.agentGuid";
            JToken token = null;
            if (m_helper.GetJsonToken(key, request, out token))
            {
                // A single scalar becomes a one-item list.
                if (token is JValue)
                {
                    string val = token.ToObject<string>();
                    result.Add(val);
                }
                else if (token is JArray)
                {
                    result = token.ToObject<List<string>>();
                }
                else if (token is JObject)
                {
                    //2021/04/07 Server get Agent List V2, JObject -> { Key: SERVER_TUID, Value: [AGENT_TUID, ...] }, get value (AGENT_TUID ...)
                    //      Version compatible issues
                    Dictionary<string, JArray> val = token.ToObject<Dictionary<string, JArray>>();
                    // Lists from every server key are concatenated in the dictionary's enumeration
                    // order, e.g. {"S1":["a","b"],"S2":["c"]} yields [a, b, c]. Any other token
                    // type leaves the list empty.
                    foreach (KeyValuePair<string, JArray> pair in val)
                    {
                        List<string> agentGuidList = pair.Value.ToObject<List<string>>();
                        result.AddRange(agentGuidList);
                    }
                }
            }

            return result;
        }

        public MyDictionary<string, List<string>> GetRequestServerTuid2AgentGuidList(JObject request)
        {
            MyDictionary<string, List<string>> result = new MyDictionary<string, List<string>>();
            string key = "Payload.agentGuid";
            JToken token = null;
            if (m_helper.GetJsonToken(key, request, out token))
            {
                // Only the object shape is mapped; an array or a single string gives an empty
                // result, and keys keep their original case.
                if (token is JObject)
                {
                    Dictionary<string, JArray> val = token.ToObject<Dictionary<string, JArray>>();
                    foreach (KeyValuePair<string, JArray> pair in val)
                    {
                        List<string> agentGuidList = pair.Value.ToObject<List<string>>();
                        result.Add(pair.Key, agentGuidList);
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// 順序是為了同步UI及API
        /// 程式碼有大量重複處理，複製修改
        /// </summary>
        public Dictionary<string, List<string>> GetRequestServerTuid2AgentGuidListDict(JObject request, out List<string> requestServerTuidList)
        {
            // Unlike GetRequestServerTuid2AgentGuidList, every shape is kept. An array goes under
            // key "array" and a non-empty string under key "string", and in both cases the server
            // list is taken from Payload.serverGuid, uppercased. An object keeps its keys, and the
            // server list is those keys uppercased in the same order. An empty string or any other
            // shape leaves both the dictionary and the list empty.
            Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();
            List<string> listServerTuid = new List<string>();
            string key = "Payload.agentGuid";
            JToken token = null;
            if (m_helper.GetJsonToken(key, request, out token))
            {
                if (token is JArray)
                {
                    List<string> agentGuidList = token.ToObject<List<string>>();
                    result.Add("array", agentGuidList);
                    listServerTuid = GetRequestServerTuidUppercaseList(request);
                }
                else if (token is JObject)
                {
                    Dictionary<string, JArray> val = token.ToObject<Dictionary<string, JArray>>();
                    foreach (KeyValuePair<string, JArray> pair in val)
                    {
                        List<string> agentGuidList = pair.Value.ToObject<List<string>>();
                        result.Add(pair.Key, agentGuidList);
                        // for 大小寫問題
                        listServerTuid.Add(pair.Key.ToUpper());
                    }
                }
                // Fixed the request string from the console getting the wrong list of terminals.
                // 2019/10/21
                else if (token.Type == JTokenType.String && (string)token != "")
                {
                    List<string> agentGuidList = new List<string>() { (string)token };
                    result.Add("string", agentGuidList);
                    listServerTuid = GetRequestServerTuidUppercaseList(request);
                }
            }
            // The out list is assigned on every path and is empty when Payload.agentGuid is
            // missing.
            requestServerTuidList = listServerTuid;
            return result;
        }

        public long GetRequestScanSummaryId(JObject request)
        {
            long result = 0;
            string key = "Payload.scanSummaryId";

            JToken token = null;
            if (m_helper.GetJsonToken(key, request, out token))
            {
                result = request.SelectToken(key).ToObject<long>();
            }

            return result;
        }

        public long GetRequestScanScheduleId(JObject request)
        {
            long result = 0;
            string key = "Payload.scanScheduleId";

            JToken token = null;
            if (m_helper.GetJsonToken(key, request, out token))
            {
                result = request.SelectToken(key).ToObject<long>();
            }

            return result;
        }

        public string GetRequestUrl(JObject request)
        {
            string result = "";
            string key = "Url";

            JToken token = null;
            if (m_helper.GetJsonToken(key, request, out token))
            {
                // Url sits at the top level of the request, not under Payload.
                result = request.SelectToken(key).ToObject<string>();
            }

            return result;
        }

        public bool HasKey(JObject request, string JPath)
        {
            // Uses SelectToken directly instead of the helper. A property present with a JSON null
            // still returns a token, so it counts as present.
            if (request.SelectToken(JPath) != null)
                return true;

            return false;
        }


        public string GetRequestAgentGuid(JObject request)
        {
            string result = "";
            string key = "Payload.agentGuid";

            JToken token = null;
            if (m_helper.GetJsonToken(key, request, out token))
            {
                // Reads the same path that GetRequestAgentGuidList also accepts as an array or
                // object, but this getter only handles the single-string shape.
                result = request.SelectToken(key).ToObject<string>();
            }

            return result;
        }

        public string GetRequestDataCriteria(JObject request)
        {
            string result = "";
            string key = "Payload.Data.criteria";

            JToken token = null;
            if (m_helper.GetJsonToken(key, request, out token))
            {
                // Returns the criteria re-serialized as compact one-line JSON text, whatever its
                // JSON type.
                result = request.SelectToken(key).ToString(Formatting.None);
                m_log.Debug(string.Format("GetRequestDataCriteria=[{0}]", result));
            }

            return result;
        }
        
        // IOC 2018/11 Sync Format Modify
        public string GetQueryStrRequestDataForIOCBackend(JObject request)
        {
            string result = "";
            string key = "Payload.Data";

            JToken token = null;
            if (m_helper.GetJsonToken(key, request, out token))
            {
                // Same serialization as GetRequestDataCriteria, but of the whole Payload.Data
                // token.
                result = request.SelectToken(key).ToString(Formatting.None);
                m_log.Debug(string.Format("GetQueryStrRequestDataForIOCBackend=[{0}]", result));
            }

            return result;
        }

        // Because of the Qurey-string format has been modified in 2018/11 Sync. b/s implement,
        // we have to implement this.
        public string GetQueryStrRequestData(JObject request)
        {
            string result = "";
            string key = "Payload.Data";

            JToken token = null;
            if (m_helper.GetJsonToken(key, request, out token))
            {
                // ToQueryString turns each property of Payload.Data into name=escaped-value, e.g.
                // {"a":1,"b":"x y"} becomes a=1&b=x%20y.
                result = request.SelectToken(key).ToQueryString();
                m_log.Debug(string.Format("GetQueryStrRequestData=[{0}]", result));
            }

            return result;
        }

        public string GetRequestHttpApiMethod(JObject request)
        {
            string result = "";
            string key = "Payload.httpApiMethod";
            JToken token = null;
            if (m_helper.GetJsonToken(key, request, out token))
            {
                // Uppercased, so "get" and "Get" both come back as "GET".
                result = request.SelectToken(key).ToObject<string>().ToUpper();
            }

            return result;
        }

        public int GetRequestEndpointType(JObject request)
        {
            int endpointType = 1;
            // Returns 1 when Payload.agentGuid yields at least one GUID in any of its accepted
            // shapes. Otherwise it returns 0, including when the key is missing.
            if (GetRequestAgentGuidList(request).Count == 0)
            {
                endpointType = 0;
            }
            return endpointType;
        }

        public List<string> GetRequestServerTuidUppercaseList(JObject request)
        {
            // Empty when Payload.serverGuid is absent; otherwise each entry is uppercased,
            // matching how the Dict variant uppercases object keys.
            return GetRequestServerTuidList(request).ConvertAll(i => i.ToUpper());
        }

    }
}
