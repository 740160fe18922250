/*
 * Builds the JSON response dictionaries that command handlers return, and reads typed values out
 * of request JSON. Every response path goes through CreateResponse(parms, responseString), which
 * deserializes a response envelope, places the content string at a token path inside it (by
 * default "Data.content[0].content"), and stores the result under the "Response" key. The content
 * is inserted as a JSON object, an array or a plain string, whichever parses first. The remaining
 * helpers look up tokens through GetJsonToken. They return a default or false when a path is
 * absent, and wrap some parse failures in BaseApiError.
 */
using System;
using System.Collections.Generic;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Response;

namespace Core.Handler.HttpCmdHandler
{
    public class HttpCmdHandlerHelper
    {
        readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        #region [ Public function section ]

        public ParmDictionary CreateEmptyResponse()
            => CreateResponse("{}");

        /// <summary>
        /// Wraps the content in a fresh parameter dictionary and uses an empty envelope "{}", so
        /// the envelope keeps only the values DefaultCEFResponse's construction gives it.
        /// </summary>
        public ParmDictionary CreateResponse(string responseContent)
            => CreateResponse(new ParmDictionary().SetString("Content", responseContent), "{}");

        public ParmDictionary CreateErrorResponse(string responseContent, CMEFErrorCode errorCode, int codeType, string errorMessage)
        {
            // The error envelope is serialized to JSON here and deserialized again inside
            // CreateResponse, so it passes through the same content-insertion path as a success
            // response.
            var response = new DefaultCEFResponse() { Code = (int)errorCode, CodeType = codeType, Message = errorMessage };
            return CreateResponse(new ParmDictionary().SetString("Content", responseContent), JsonConvert.SerializeObject(response));
        }

        public ParmDictionary CreateResponse(ParmDictionary parms, string responseString)
        {
            m_log.Debug($">>");

            var respData = new ParmDictionary();
            try
            {
                // Replace makes deserialized values overwrite any objects the DefaultCEFResponse
                // constructor created, instead of merging into them.
                var json_setting = new JsonSerializerSettings() { ObjectCreationHandling = ObjectCreationHandling.Replace };
                JObject respObject = JObject.FromObject(JsonConvert.DeserializeObject<DefaultCEFResponse>(responseString, json_setting));
                var responseContent = parms.GetString("Content");
                // Callers can redirect where the content lands by setting "JTokenPath"; otherwise
                // the default path is used.
                var jTokenPath = parms.ContainsKey("JTokenPath") ? parms.GetString("JTokenPath") : "Data.content[0].content";

                JObject parsedJobject = new JObject();
                JArray parsedJarray = new JArray();
                // If the path is not found in the envelope, the content is dropped without error
                // and the envelope is returned unchanged.
                if (GetJsonToken(jTokenPath, respObject, out JToken token))
                {
                    // Object is tried before array, and a raw string is the fallback: "{\"a\":1}"
                    // becomes an object, "[1,2]" an array, and "abc" the string "abc".
                    if (TryParseJObject(responseContent, ref parsedJobject))
                    { token.Replace(parsedJobject); }
                    else if(TryParseJArray(responseContent, ref parsedJarray))
                    { token.Replace(parsedJarray); }
                    else
                    { token.Replace(responseContent); }
                }
                respData.SetJObject("Response", respObject);
            }
            catch (Exception e)
            {
                // Any failure here, including an envelope string that will not deserialize, is
                // reported under the single create-response-failed code, with the cause kept as
                // the inner exception.
                throw new BaseApiError(
                    CMEFErrorCode.iEdgeErrorCreateResponseFailed,
                    "Cannot create response",
                    e
                    );
            }

            return respData;
        }

        public ParmDictionary CreateResponseData(JObject respDataObj, CMEFErrorCode errorCode = CMEFErrorCode.Succeed, int codeType = 1, string message = "OK")
        {
            var respData = CreateEmptyResponse();
            var respObject = respData.GetJObject("Response");
            // Assigning "Data" replaces the whole member, including the default content path, with
            // the caller's object.
            respObject["Data"] = respDataObj;
            respData.SetJObject("Response", respObject);

            return respData;
        }

        public bool SetValueToJsonToken(string path, object value, JToken jsonToken)
        {
            // Empty steps are dropped, so "a..b" is treated as "a.b", and a path with only dots
            // yields no steps and returns false.
            var steps = path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            var count = steps.Length;
            if (count == 0)
            { return false; }
            if (count == 1)
            {
                jsonToken[path] = JToken.FromObject(value);
                return true;
            }

            /*Special handling if step count > 1*/
            var jtokenParentSteps = new string[count - 1];
            Array.Copy(steps, 0, jtokenParentSteps, 0, count-1);
            var jTokenParentPath = string.Join(".", jtokenParentSteps);
            jsonToken = jsonToken.SelectToken(jTokenParentPath);
            if (jsonToken != null)
            {
                jsonToken[steps[count - 1]] = JToken.FromObject(value);//assume for object token
                return true;
            }
            return false;
        }

        public bool GetJsonToken(string path, JObject jsonObj, out JToken jsonToken)
        {
            jsonToken = jsonObj.SelectToken(path);
            // Only a missing token gives false; callers use this to choose between a default and
            // the found value.
            return (jsonToken != null) ? true : false;
        }

        public List<string> ConvertToUpperCaseStringList(List<string> stringList)
        {
            var upperCaseList = new List<string>();
            foreach (var str in stringList)
            {
                upperCaseList.Add(str.ToUpper());
            }

            return upperCaseList;
        }

        public List<string> GetStringListFromJsonObject(JObject jobj, string path, List<string> defaultList)
        {
            if (!GetJsonToken(path, jobj, out JToken jToken))
            { return defaultList; }
            // The default is used only when the path is absent; a token that exists but is not an
            // array makes the cast throw.
            return ((JArray)jToken).ToObject<List<string>>();
        }

        public List<int> GetIntListFromJsonObject(JObject jobj, string path, List<int> defaultList)
        {
            if (!GetJsonToken(path, jobj, out JToken jToken))
            { return defaultList; }
            return ((JArray)jToken).ToObject<List<int>>();
        }

        public int GetIntFromJsonObject(JObject jobj, string path, int defaultVal)
        {
            if (!GetJsonToken(path, jobj, out JToken jToken))
            { return defaultVal; }
            return jToken.ToObject<int>();
        }

        public bool TryGetStringFromJsonObject(JObject jobj, string path, out string value)
        {
            // When the path is absent, the out value stays "" here and -1 in the int variant,
            // alongside the false result.
            value = "";
            if (GetJsonToken(path, jobj, out JToken jToken))
            {
                value = jToken.ToObject<string>();
                return true;
            }

            return false;
        }

        public bool TryGetIntFromJsonObject(JObject jobj, string path, out int value)
        {
            value = -1;
            if (GetJsonToken(path, jobj, out JToken jToken))
            {
                value = jToken.ToObject<int>();
                return true;
            }

            return false;
        }

        #endregion [ Public function section ]


        #region [ Private function section ]

        /// <summary>
        /// Every parse exception is swallowed, and on failure the ref argument keeps the value it
        /// came in with.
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

        #endregion [ Private function section ]


        public void ParseServerTuidListFromRequestPayload(JObject requestObj, out List<string> serverTuidList)
        {
            m_log.Debug($">> [requestObj]={requestObj.ToString(Formatting.None)}");

            serverTuidList = new List<string>();
            List<string> actualSguidList = new List<string>();
            try
            {
                JToken serverTuidJobj;
                // A request without "Payload.serverGuid" gives an empty list rather than an error.
                if (GetJsonToken("Payload.serverGuid", requestObj, out serverTuidJobj))
                {
                    actualSguidList = ((JArray)serverTuidJobj).ToObject<List<string>>();
                }
                else
                {
                    actualSguidList = new List<string>();
                }

                foreach (var serverGuid in actualSguidList)
                {
                    // Entries are upper-cased for later comparison, and null entries stay null
                    // instead of throwing.
                    serverTuidList.Add(serverGuid?.ToUpper());
                }
            }
            catch (Exception e)
            {
                // A serverGuid value that is not an array of strings ends up here as a parse error
                // for the API request.
                throw new BaseApiError(
                    CMEFErrorCode.iEdgeErrorUnableToParseServerGuidListFromApiRequest,
                    "Can not get server guid list from api request",
                    e
                    );
            }
        }

        public ParmDictionary GetCasResponse(JObject bodyObj, HttpStatusCode statusCode)
        {
            ParmDictionary responseData;
            var responseContent = JsonConvert.SerializeObject(bodyObj);

            if (statusCode != HttpStatusCode.OK)
            {
                // For a non-OK status, "code" from the body becomes the error code when present,
                // otherwise create-response-failed is used; a non-numeric code makes the cast
                // throw.
                CMEFErrorCode errorCode = (CMEFErrorCode)(bodyObj.TryGetValue("code", out JToken code)?(int)code:(int)CMEFErrorCode.iEdgeErrorCreateResponseFailed);
                string message=bodyObj.TryGetValue("msg", out code) ? code.ToString():"";
                // Example: status 400 with body {"code":123,"msg":"x"} gives Code 123, CodeType 4,
                // Message "x", and the serialized body as content.
                responseData = CreateErrorResponse(responseContent, errorCode, 4, message);
            }
            else
            {
                responseData = CreateResponse(responseContent);
            }

            return responseData;
        }
    }
}
