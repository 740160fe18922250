/*
 * Shared JSON helpers for post command handlers, built on Json.NET path lookups through
 * GetJsonToken. They check whether a service response carries a success Code, set values at dotted
 * paths, and wrap raw content into a default CEF response skeleton under the Response key. The
 * scan summary helpers read a request object whose properties each hold a list of info objects and
 * flatten those lists into values, uniquely keyed entries or cloned objects, throwing FormatError
 * when the path is missing or not an object. The response-side helpers read an array at a path and
 * return an empty list when it is absent.
 */
using Core.Common.CommonDefinition.Auditing;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Response;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Core.Handler.HttpPostCmdHandler
{
    public class PostCmdHandlerHelper
    {
        private readonly log4net.ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// SelectToken accepts Json.NET paths such as Data.content[0].content and yields null when
        /// nothing matches, which becomes false here.
        /// </summary>
        public bool GetJsonToken(string path, JObject jsonObj, out JToken jsonToken)
        {
            jsonToken = jsonObj.SelectToken(path);
            return jsonToken != null;
        }

        public bool IsSuccessIesResponse(JObject jsonObj)
        {
            var result = false;
            // A null response, a missing Code or a Code that CMEFErrorResult does not count as
            // success all give false.
            if (jsonObj != null && GetJsonToken("Code", jsonObj, out JToken token) && CMEFErrorResult.IsSucceed(token.ToObject<CMEFErrorCode>()))
            {
                result = true;
            }
            return result;
        }

        public UserOperationResult GetUserOperationResult(JObject response)
        {
            if (IsSuccessIesResponse(response))
            {
                return UserOperationResult.Succeed;
            }

            return UserOperationResult.Failed;
        }

        /// <summary>
        /// Example: path Data.content[0].name splits into three segments; the first two are
        /// rejoined as Data.content[0], looked up with SelectToken, and name is set on that token.
        /// A path of only dots gives no segments and returns false; if the parent is absent nothing
        /// is set and false is returned.
        /// </summary>
        public bool SetValueToJsonToken(string path, object value, JToken jsonToken)
        {
            var pahthArray = path.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

            var pathCount = pahthArray.Length;
            if (pathCount == 0)
            {
                return false;
            }

            if (pathCount == 1)
            {
                // A single segment is set directly on the given token, creating or replacing that
                // property.
                jsonToken[path] = JToken.FromObject(value);
                return true;
            }

            var newPathArray = new string[pathCount - 1];
            Array.Copy(pahthArray, 0, newPathArray, 0, pathCount - 1);
            var newPath = string.Join(".", newPathArray);

            // Reassigns the local parameter only; the caller's token reference is not changed.
            jsonToken = jsonToken.SelectToken(newPath);
            if (jsonToken != null)
            {
                jsonToken[pahthArray[pathCount - 1]] = JToken.FromObject(value);
                return true;
            }

            return false;
        }

        public ParmDictionary CreateResponse(string responseContent)
        {
            // Wraps plain content so it goes to the default JTokenPath in the overload below.
            return CreateResponse(new ParmDictionary().SetString("Content", responseContent));
        }

        public ParmDictionary CreateResponse(ParmDictionary parms)
        {
            m_log.Debug(">>");

            //Response
            var result = new ParmDictionary();
            try
            {
                // Deserializing an empty object yields a DefaultCEFResponse with its default
                // member values, which then serves as the response skeleton.
                var cefResponseObj = JObject.FromObject(JsonConvert.DeserializeObject<DefaultCEFResponse>("{}"));

                var responseContent = parms.GetString("Content");

                // Callers may name another target inside the skeleton through JTokenPath;
                // otherwise content goes to the first content entry's content.
                var jPath = parms.ContainsKey("JTokenPath") ?
                    parms.GetString("JTokenPath") :
                    "Data.content[0].content";

                JObject respContentJobj = new JObject();
                JArray respContentJarray = new JArray();

                // If the path does not exist in the skeleton, the content is dropped and the
                // skeleton is returned unchanged.
                if (GetJsonToken(jPath, cefResponseObj, out JToken responseContentJobj))
                {
                    // Content is tried as a JSON object, then as an array, then stored as a
                    // string; for example {"a":1} becomes an object, [1,2] an array and ok a
                    // string value.
                    if (TryParseJObject(responseContent, ref respContentJobj))
                    {
                        responseContentJobj.Replace(respContentJobj);
                    }
                    else if (TryParseJArray(responseContent, ref respContentJarray))
                    {
                        responseContentJobj.Replace(respContentJarray);
                    }
                    else
                    {
                        responseContentJobj.Replace(responseContent);
                    }
                }

                result.SetJObject("Response", cefResponseObj);
            }
            catch (Exception e)
            {
                // Any failure while building the skeleton or replacing content is reported as
                // InternalError with the cause kept.
                throw new BaseApiError(CMEFErrorCode.InternalError, "Cannot create response", e);
            }
            return result;
        }

        /// <summary>
        /// Any parse error, including valid JSON that is not an object such as an array, returns
        /// false and leaves the ref argument as it was.
        /// </summary>
        private bool TryParseJObject(string json, ref JObject jsonObj)
        {
            try
            {
                jsonObj = JObject.Parse(json);

            }
            catch
            {
                return false;
            }
            return true;
        }

        private bool TryParseJArray(string json, ref JArray jsonArrayObj)
        {
            try
            {
                jsonArrayObj = JArray.Parse(json);

            }
            catch
            {
                return false;
            }

            return true;
        }

        public List<string> GetErrorServerGuidListFromResponse(ref JObject respObj)
        {
            var serverGuidList = new List<string>();

            var pathResponseErrorServers = GetPathResponseErrorServers();

            if (GetJsonToken(pathResponseErrorServers, respObj, out JToken jErrorServers))
            {
                // Each entry of the ErrorServers array must be an object with serverGuid; GUIDs
                // are upper-cased so they compare equal whatever case the response used.
                var errorServers = jErrorServers.ToObject<List<JObject>>();

                foreach (var errorServerObj in errorServers)
                {
                    serverGuidList.Add(errorServerObj["serverGuid"].ToString().ToUpper());
                }
            }

            // Returns an empty list when the response has no ErrorServers token.
            return serverGuidList;
        }

        public string GetPathResponseErrorServers()
        {
            return "ErrorServers";
        }

        public List<string> GetScanSummaryStringValuePropListFromRequest(string propName, string infoPath,
            JObject request, bool isToGetDistinctProps = false)
        {
            var list = new List<string>();

            //Check if props exist
            if (!GetJsonToken(infoPath, request, out JToken infoToken))
            {
                m_log.Error($"<< Props Not Found - Cannot get required property {infoPath} in {request}");
                throw new BaseApiError(CMEFErrorCode.FormatError, "Failed to get specified property list from request");
            }

            //Check if JToken is object
            if (infoToken.Type != JTokenType.Object)
            {
                m_log.Error($"<< Invalid Type - JToken type should be object for {infoPath} in {request}");
                throw new BaseApiError(CMEFErrorCode.FormatError, "Failed to get specified property list from request");
            }

            //Why nested foreach? Because user may include serverGuid info in ScanSumaryInfoResults
            foreach (JProperty serverProp in infoToken)
            {
                foreach (var infoProp in serverProp.Value)
                {
                    // Every info object must carry propName; a missing one yields null and the
                    // ToString call throws.
                    var propValue = infoProp[propName].ToString();
                    if (isToGetDistinctProps)
                    {
                        if (!list.Contains(propValue))
                        {
                            list.Add(propValue);
                        }
                    }
                    else
                    {
                        list.Add(propValue);
                    }
                }

            }

            return list;
        }

        public MyDictionary<string, ParmDictionary> GetScanSummaryInfoDictFromRequest(string propName, string infoPath,
            JObject request)
        {
            var dictionary = new MyDictionary<string, ParmDictionary>();

            //Check if props exist
            if (!GetJsonToken(infoPath, request, out JToken infoToken))
            {
                m_log.Error($"<< Props Not Found - Cannot get required property {infoPath} in {request}");
                throw new BaseApiError(CMEFErrorCode.FormatError, "Failed to get specified property list from request");
            }

            //Check if JToken is object
            if (infoToken.Type != JTokenType.Object)
            {
                m_log.Error($"<< Invalid Type - JToken type should be object for {infoPath} in {request}");
                throw new BaseApiError(CMEFErrorCode.FormatError, "Failed to get specified property list from request");
            }

            //Why nested foreach? Because user may include serverGuid info in ScanSumaryInfoResults
            foreach (JProperty serverProp in infoToken)
            {
                foreach (var infoProp in serverProp.Value)
                {
                    var propValue = infoProp[propName].ToString();

                    // The first object seen for a value wins; later duplicates, even with a
                    // different name, are skipped.
                    if (!dictionary.ContainsKey(propValue))
                    {
                        var infoParm = new ParmDictionary();
                        // Only the info object's name is kept in the entry.
                        infoParm.SetString("name", infoProp["name"].ToString());
                        dictionary.Add(propValue, infoParm);
                    }
                }
            }

            return dictionary;
        }

        public List<JObject> GetScanSummaryObjectListFromRequest(string scanSummayInfoPath, JObject request)
        {
            var list = new List<JObject>();

            //Check if props exist
            if (!GetJsonToken(scanSummayInfoPath, request, out JToken scanSummaryInfoResults))
            {
                m_log.Error($"<< Props Not Found - Cannot get required property {scanSummayInfoPath} in {request}");
                throw new BaseApiError(CMEFErrorCode.FormatError, "Failed to get specified object list from request");
            }

            //Check if JToken is object
            if (scanSummaryInfoResults.Type != JTokenType.Object)
            {
                m_log.Error($"<< Invalid Type - JToken type should be object for {scanSummayInfoPath} in {request}");
                throw new BaseApiError(CMEFErrorCode.FormatError, "Failed to get specified property list from request");
            }

            //Why nested foreach? Because user may include serverGuid info in ScanSumaryInfoResults
            foreach (var serverProp in scanSummaryInfoResults)
            {
                foreach (var infoProp in ((JProperty)serverProp).Value)
                {
                    // Deep clones so callers can change the returned objects without touching the
                    // request; each element must be a JSON object or the cast throws.
                    list.Add((JObject)infoProp.DeepClone());
                }
            }
            return list;
        }

        public List<string> GetScanSummaryStringValuePropListInTargetListFromResponse(string propName, string targetListPath, JObject response)
        {
            // Unlike the request readers, a missing or non-array target list is not an error and
            // yields an empty list.
            var list = new List<string>();

            //Check if props exist
            if (GetJsonToken(targetListPath, response, out JToken targetListToken) &&
                targetListToken.Type == JTokenType.Array)
            {
                // Each array element must be an object; the cast throws otherwise.
                foreach (JObject targetObj in (JArray)targetListToken)
                {
                    var propValue = targetObj[propName].ToString();
                    list.Add(propValue);
                }
            }

            return list;
        }

        public List<JObject> GetScanSummaryObjectListInTargetListFromResponse(string targetListPath, JObject response)
        {
            var list = new List<JObject>();
            if (GetJsonToken(targetListPath, response, out JToken targetListToken) &&
                targetListToken.Type == JTokenType.Array)
            {
                foreach (JObject targetObj in (JArray)targetListToken)
                {
                    // The response's own objects are returned without cloning, so edits to them
                    // change the response.
                    list.Add(targetObj);
                }
            }
            return list;
        }

        public bool IsJObjectInList(JObject objToCompare, List<JObject> objList)
        {
            foreach (var obj in objList)
            {
                // DeepEquals compares structure and values, so two separately parsed objects with
                // the same content match.
                if (JToken.DeepEquals(objToCompare, obj))
                {
                    return true;
                }
            }

            return false;
        }

    }
}
