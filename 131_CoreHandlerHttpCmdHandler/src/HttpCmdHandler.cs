/*
 * Routes an incoming command, described by a URL, an HTTP method and a JSON request inside a
 * ParmDictionary, to a handler class in this namespace, and converts server identifiers on the way
 * in and out. The constructor builds two lookup tables. The first comes from ReflectionUtil over
 * this assembly's namespace. The second comes from a JSON config that groups URLs under handler
 * names and lists the asynchronous URLs. ProcessCommand picks a handler name from those tables and
 * validates TaskType and IsSync. It then turns server GUIDs in the request into TUIDs and calls
 * the invoker. Afterwards it turns TUIDs in the response back into GUIDs and copies the disabled
 * and unreachable agent lists from the request into the response.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Response;
using Core.Common.CommonDefinition.Status;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HandlerDefinition.Response;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util;
using Core.Utility.CommandUtil.Util.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Common.CommonDefinition.Log;
using log4net;
using System.IO;

namespace Core.Handler.HttpCmdHandler
{
    public class HttpCmdHandler
    {
        //Default String
        private const string DEFAULT_HANDLER_PREFIX = "Ts";
        /// <summary>
        /// Together with the prefix above, this wraps the slash-free URL in GetHandlerName, e.g. Ts
        /// + V1TaskScan + CmdHandler.
        /// </summary>
        private const string DEFAULT_HANDLER_POSTFIX = "CmdHandler";
        /// <summary>
        /// The file is looked for beside the executing assembly first, then as an embedded resource
        /// whose name is this file name prefixed by the namespace.
        /// </summary>
        private const string DEFAULT_CONFIG_FILE = "HttpCmdHandler.json";

        /// <summary>
        /// Set once in the constructor, handed to CreateUserUtil, and put into parms under the
        /// UserInfo key on every ProcessCommand call.
        /// </summary>
        private TMCM_UserInfo m_userInfo;

        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// Field initializers run before the constructor body, so a failure in any of these factory
        /// calls escapes without the BaseApiError wrapping that the constructor applies.
        /// </summary>
        private readonly IInvokeCmdHandler m_InvokeCmdHandler = HttpCmdHandlerFactory.CreateInvokeCmdHandler();
        private readonly IUserUtil m_userUtil;
        private readonly IRequestUtil m_requestUtil = CommandUtilFactory.CreateRequestUtil();
        private readonly IAgentUtil m_agentUtil = CommandUtilFactory.CreateAgentUtil();
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();
        private readonly Core.Common.CommonDefinition.CmService.ICommonUtilityService commonUtilityService = Core.Common.CommonDefinition.CmService.CmServiceFactory.CreateCommonUtilityService();

        private readonly ReflectionUtil classUtil = new ReflectionUtil();
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();

        /// <summary>
        /// Keys are compared against the upper-case names from GetHandlerName, and values are short
        /// type names that get m_namespace prepended. The constructor replaces this empty instance.
        /// </summary>
        private Dictionary<string, string> m_cmdHandler = new Dictionary<string, string>();
        /// <summary>
        /// Maps the upper-cased full URL, slashes kept, to a handler name from the config; the
        /// first handler that lists a URL keeps it.
        /// </summary>
        private Dictionary<string, string> m_groupCmdHandler = new Dictionary<string, string>();
        /// <summary>
        /// Upper-cased URLs taken from the config's asyncApis; membership here decides the expected
        /// IsSync value of a request.
        /// </summary>
        private List<string> m_groupAsyncApi = new List<string>();

        /// <summary>
        /// Holds the namespace with a trailing dot, so a short class name appended to it forms a
        /// full type name.
        /// </summary>
        private string m_namespace;


        public HttpCmdHandler(TMCM_UserInfo userInfo)
        {
            m_log.Debug($">> [userInfo]={userInfo}");

            // Any failure in this block, including the InvalidCmdHandlerConfig error from
            // ReadCmdHandlerConfig, becomes the inner exception of a new UnkownInternalError.
            try
            {
                m_userInfo = userInfo;
                m_namespace = this.GetType().Namespace + ".";

                // m_userInfo has to be assigned first because the user utility is built from it.
                m_userUtil = CommandUtilFactory.CreateUserUtil(m_userInfo);

                m_cmdHandler = GetCmdHandlers(Assembly.GetExecutingAssembly(), this.GetType().Namespace);
                // An empty path selects the default config file next to the assembly; the
                // namespace argument names the embedded-resource fallback.
                ReadCmdHandlerConfig("", m_namespace);
            }
            catch (Exception exp)
            {
                throw new BaseApiError(CMEFErrorCode.UnkownInternalError, "Command Handler Initialization Failed", exp);
            }
        }

        /// <summary>
        /// Loads the handler config from the first source that exists, deserializes it and fills
        /// the group tables. A BaseApiError from SetCmdHandlerDictionary is rethrown unchanged so
        /// its code is kept. Any other failure, such as malformed JSON or an unreadable file,
        /// becomes InvalidCmdHandlerConfig.
        /// </summary>
        protected void ReadCmdHandlerConfig(string configFilePath, string ns)
        {
            string jsonStr = "";
            try
            {
                string filePath = string.IsNullOrEmpty(configFilePath) ?
                                  Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + DEFAULT_CONFIG_FILE : // Setting path
                                  configFilePath;
                var resourceFileFullName = ns + DEFAULT_CONFIG_FILE;
                Stream resource_stream;

                // Source order is the file on disk, then a manifest resource named
                // Core.Handler.HttpCmdHandler.HttpCmdHandler.json, then the bytes compiled into
                // Properties.Resources, decoded as UTF-8.
                if (File.Exists(filePath))
                {
                    jsonStr = File.ReadAllText(filePath);
                }
                else if ((resource_stream = Assembly.GetExecutingAssembly().
                    GetManifestResourceStream(resourceFileFullName)) != null)
                {
                    jsonStr = new StreamReader(resource_stream).ReadToEnd();
                }
                else
                {
                    jsonStr = System.Text.Encoding.UTF8.GetString(Properties.Resources.HttpCmdHandler);
                }
                // JSON that deserializes to null makes SetCmdHandlerDictionary fail on
                // config.handlers, which reports it as InvalidCmdHandlerConfig.
                HttpCmdHandlerConfig config = JsonConvert.DeserializeObject<HttpCmdHandlerConfig>(jsonStr);
                SetCmdHandlerDictionary(config);
            }
            catch (BaseApiError)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.InvalidCmdHandlerConfig, "Initial HttpCmdHandler error, failed to read config file", e);
            }
        }

        /// <summary>
        /// Merges the config into the group tables, upper-casing each URL so later lookups ignore
        /// case. A URL already present is skipped, so the earlier handler or entry wins. A missing
        /// handlers, apis or asyncApis list throws and is reported as InvalidCmdHandlerConfig.
        /// </summary>
        protected void SetCmdHandlerDictionary(HttpCmdHandlerConfig config)
        {
            try
            {
                string api = "";
                foreach (var handler in config.handlers)
                {
                    foreach (string url in handler.apis)
                    {
                        api = url.ToUpper();
                        if (m_groupCmdHandler.ContainsKey(api) == false)
                        {
                            m_groupCmdHandler.Add(api, handler.name);
                        } 
                    }
                }

                foreach (string url in config.asyncApis)
                {
                    api = url.ToUpper();
                    if (m_groupAsyncApi.Contains(api) == false)
                    {
                        m_groupAsyncApi.Add(api);
                    }
                }
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.InvalidCmdHandlerConfig, "Failed to create the config dictionary", e);
            }
        }
        //Facade
        public ParmDictionary ProcessCommand(ParmDictionary parms)
        {
            // parms must carry URL, HttpMethod and Request. HandlerName and UserInfo are added to
            // parms before the invoker is called.
            m_log.Debug(">>");
            ParmDictionary result = new ParmDictionary();
            string method = "";
            string url = "";
            try
            {
                url = parms.GetString("URL");
                method = parms.GetString("HttpMethod");
                // Starts from the default handler and then overrides it in priority order: a class
                // name that includes the HTTP method, a class name for any method, then the
                // config's group mapping. Example: url v1/task/scan with POST tries
                // TSPOSTV1TASKSCANCMDHANDLER, then TSV1TASKSCANCMDHANDLER, then V1/TASK/SCAN in
                // the group table.
                string handlerName = m_namespace + GetDefaultCmdHandler(url);
                string apiMethodName = GetHandlerName(url, method.ToUpper()); //For HttpGet, HttpPost...
                string apiName = GetHandlerName(url); //For all methods
                if (m_cmdHandler.ContainsKey(apiMethodName))
                {
                    handlerName = m_namespace + m_cmdHandler[apiMethodName];
                }
                else if (m_cmdHandler.ContainsKey(apiName))
                {
                    handlerName = m_namespace + m_cmdHandler[apiName];
                }
                else if(m_groupCmdHandler.ContainsKey(url.ToUpper()))
                {
                    handlerName = m_namespace + m_groupCmdHandler[url.ToUpper()];
                }
                parms.SetString("HandlerName", handlerName);

                parms.SetTMCM_UserInfo("UserInfo", m_userInfo);

                JObject request = parms.GetJObject("Request");

                // Both checks run before the invoker and throw InvalidRequest. A request rejected
                // here never reaches the GUID conversion.
                if (!IsRequestTaskTypeDefined(request))
                {
                    throw new BaseApiError(CMEFErrorCode.InvalidRequest, "Request TaskType is not defined.");
                }

                if (!IsRequestIsSyncVaild(ref request, url))
                {
                    throw new BaseApiError(CMEFErrorCode.InvalidRequest, "Request IsSync is not correct.");
                }

                // The invoked handler receives server identifiers as TUIDs; the response
                // conversion below turns them back into GUIDs.
                ConvertServerGuidToTuidInRequest(ref request);

                result = m_InvokeCmdHandler.InvokeCmdHandler(parms);

                // Results without a Response key are returned untouched.
                if (result.ContainsKey("Response"))
                {
                    JObject response = result.GetJObject("Response");
                    ConvertServerTuidToGuidInResponse(ref response);
                    // Uses the request as it stood after the GUID-to-TUID step. The disabled and
                    // unreachable agent fields are not among the converted fields, so they are
                    // copied exactly as sent.
                    AppendInvalidAgentGuidListInResponse(request, ref response);

                    result.SetJObject("Response", response);
                }
            }
            catch (BaseApiError)
            {
                // A BaseApiError keeps its own code; every other exception becomes
                // UnkownInternalError.
                throw;
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.UnkownInternalError, "Cannot Process Command", e);
            }
            return result;
        }

        /// <summary>
        /// Rewrites server GUIDs as TUIDs in three places of the request. The first is
        /// Payload.serverGuid when it is an array. The second is the keys of the object-valued
        /// Payload fields agentGuid, scanSummaryStatusInfo and deleteScanInfo. The third is the
        /// serverGuid of each entry in the top-level ContentId text. A missing Payload or field is
        /// skipped.
        /// </summary>
        protected void ConvertServerGuidToTuidInRequest(ref JObject request)
        {
            //Convert multiple server case
            JToken multipleServerGuids = request["Payload"]?.Value<JToken>("serverGuid");
            JToken serverGuids = multipleServerGuids;
            // A serverGuid given as a single string is not an array and is left as sent.
            if (serverGuids is JArray)
            {
                JArray serverTuids = new JArray();
                foreach (var serverGuid in serverGuids)
                {
                    serverTuids.Add(commonUtilityService.GUIDConvertToTUID(serverGuid.ToString()));
                }
                request["Payload"]["serverGuid"] = serverTuids;
            }

            //Convert agentGuid case
            List<string> converFields_agentGuidList = new List<string>();
            converFields_agentGuidList.Add("agentGuid");
            converFields_agentGuidList.Add("scanSummaryStatusInfo");
            converFields_agentGuidList.Add("deleteScanInfo");
            
            foreach (string fieldName in converFields_agentGuidList)
            {
                _ConvertServerGuidToTuidByFieldInRequest(ref request, fieldName);
            }

            //Convert ContentIdEntity's server guid            
            var payload_contentId = "";
            // ContentId holds a JSON array as text. It is parsed into ContentIdEntity objects,
            // each serverGuid is converted, and the array is written back as text.
            if (m_helper.GetJsonToken("ContentId", request, out var contentIds))
            {
                payload_contentId = contentIds.ToString();
                if (!string.IsNullOrEmpty(payload_contentId))
                {
                    var idEntitys = JArray.Parse(payload_contentId).ToObject<List<ContentIdEntity>>();
                    foreach (var item in idEntitys)
                    {
                        item.serverGuid = commonUtilityService.GUIDConvertToTUID(item.serverGuid);
                    }
                    request["ContentId"] = JArray.FromObject(idEntitys).ToString();
                }
            }
        }

        //convert Single fieldName at JObject (agentGuid)
        private void _ConvertServerGuidToTuidByFieldInRequest(ref JObject request, string fieldName)
        {
            //Convert agentGuid case
            JToken payloadJToken = request["Payload"]?.Value<JToken>(fieldName);
            // A fresh object is built because property names cannot be renamed in place. Values
            // carry over unchanged, e.g. {"G1":["a"]} becomes {TUID(G1):["a"]}. JObject.Add throws
            // if two keys convert to the same TUID. A field that is not an object is left alone.
            if (payloadJToken is JObject)
            {
                JObject newPayload = new JObject();
                foreach (KeyValuePair<string, JToken> propertyJToken in (JObject)payloadJToken)
                {
                    string keyServerGuid = propertyJToken.Key.ToString();
                    string keyServerTuid = commonUtilityService.GUIDConvertToTUID(keyServerGuid);

                    newPayload.Add(keyServerTuid, propertyJToken.Value);
                }
                request["Payload"][fieldName] = newPayload;
            }
        }

        /// <summary>
        /// Copies Payload.disableAgentGuid and Payload.unaccessibleAgentGuid from the request into
        /// Data.content[0].content of the response. Each field must convert to a map from string to
        /// a string list. A field is written only when that map has an entry, so an absent field or
        /// an empty {} adds nothing.
        /// </summary>
        protected void AppendInvalidAgentGuidListInResponse(JObject request, ref JObject response)
        {
            JToken isolateOutbreakDisableAgentTuidToken;
            JToken isolateOutbreakUnaccessibleAgentTuidToken;

            bool isIsolateOutbreakDisableAgentTuidTokenExist = m_helper.GetJsonToken("Payload.disableAgentGuid", request, out isolateOutbreakDisableAgentTuidToken);
            bool isIsolateOutbreakUnaccessibleAgentTuidTokenExist = m_helper.GetJsonToken("Payload.unaccessibleAgentGuid", request, out isolateOutbreakUnaccessibleAgentTuidToken);
            Dictionary<string, List<string>> disableAgentTuidDic = isIsolateOutbreakDisableAgentTuidTokenExist ? isolateOutbreakDisableAgentTuidToken.ToObject<Dictionary<string, List<string>>>() : new Dictionary<string, List<string>>();
            Dictionary<string, List<string>> unaccessibleAgentTuidDic = isIsolateOutbreakUnaccessibleAgentTuidTokenExist ? isolateOutbreakUnaccessibleAgentTuidToken.ToObject<Dictionary<string, List<string>>>() : new Dictionary<string, List<string>>();

            //Add Iso disable agent guid
            if (unaccessibleAgentTuidDic.Count > 0)
            {
                // The original token is written, not the converted dictionary; the dictionary
                // serves only the emptiness check.
                m_helper.SetValueToJsonToken("Data.content[0].content.unaccessibleAgentGuid", isolateOutbreakUnaccessibleAgentTuidToken, response);
            }
            if (disableAgentTuidDic.Count > 0)
            {
                m_helper.SetValueToJsonToken("Data.content[0].content.disableAgentGuid", isolateOutbreakDisableAgentTuidToken, response);
            }
        }

        ///<summary>
        ///Convert Tuid to Guid in all response
        ///</summary>
        protected void ConvertServerTuidToGuidInResponse(ref JObject response)
        {
            // Each block below is independent, does nothing when its path is absent, and writes
            // GUIDs back into the same response object.
            bool succeed;
            //payload field serverGuid
            succeed = m_helper.GetJsonToken("Data.serverGuid", response, out var serverTuids_JToken);

            if (succeed)
            {
                List<string> serverGuids = new List<string>();
                // Data.serverGuid is a comma-separated string, and empty pieces are dropped:
                // "T1,,T2" becomes "GUID(T1),GUID(T2)".
                foreach (var serverTuid in serverTuids_JToken.ToString().Split(',').ToList())
                {
                    if (!string.IsNullOrEmpty(serverTuid))
                    {
                        serverGuids.Add(commonUtilityService.TUIDConvertToGUID(serverTuid));
                    }
                }
                response["Data"]["serverGuid"] = string.Join(",", serverGuids);
            }

            //ScanSummaryEntity arrary
            List<string> scanSummaryFields = new List<string>();
            scanSummaryFields.Add("serverGuidList");
            scanSummaryFields.Add("errorServers");
            //ErrorServers field
            //response content[0].content.errorServers
            succeed = m_helper.GetJsonToken("Data.content[0].content.scanSummaryEntity", response, out var scanSummaryEntitys_JToken);
            // Only an array is converted. Each element is cast to JObject, and its serverGuidList
            // and errorServers are converted element by element when they are arrays.
            if (succeed && scanSummaryEntitys_JToken is JArray)
            {
                JArray newScanSummaryEntitys = new JArray();
                foreach (JObject scanSummaryEntity in scanSummaryEntitys_JToken)
                {
                    foreach (string scanSummaryFieldName in scanSummaryFields)
                    {
                        JToken jsonToken = scanSummaryEntity?.Value<JToken>(scanSummaryFieldName);
                        JArray newGuidArr = new JArray();
                        if (jsonToken is JArray && scanSummaryEntity != null)
                        {
                            foreach (var tuidToken in jsonToken)
                            {
                                newGuidArr.Add(commonUtilityService.TUIDConvertToGUID(tuidToken.ToString()));
                            }
                            scanSummaryEntity[scanSummaryFieldName] = newGuidArr;
                        }
                    }
                    newScanSummaryEntitys.Add(scanSummaryEntity);
                }
                response["Data"]["content"][0]["content"]["scanSummaryEntity"] = newScanSummaryEntitys;
            }

            //Arrays
            List<string> resultArrayFields = new List<string>();
            resultArrayFields.Add("scanEntity");
            resultArrayFields.Add("agentEntity");
            resultArrayFields.Add("notification");
            resultArrayFields.Add("agentServerMeta");
            // Each of these fields may be an array of objects or a single object. In both cases
            // only the serverGuid property is converted, and items without one are kept as they
            // are.
            foreach (var fieldName in resultArrayFields)
            {
                if (m_helper.GetJsonToken("Data.content[0].content." + fieldName, response, out var scanEntityJToken))
                {
                    if (scanEntityJToken is JArray)
                    {
                        JArray newServerTuid = new JArray();
                        foreach (JObject scanEntity in scanEntityJToken)
                        {
                            var serverGuidJToken = scanEntity?.Value<JToken>("serverGuid");
                            if (serverGuidJToken is null == false)
                            {
                                var serverGuidValue = commonUtilityService.TUIDConvertToGUID(serverGuidJToken.ToString());
                                scanEntity["serverGuid"] = serverGuidValue;
                            }
                            newServerTuid.Add(scanEntity);
                        }
                        response["Data"]["content"][0]["content"][fieldName] = newServerTuid;
                    }
                    else if (scanEntityJToken is JObject)
                    {
                        var serverGuidJToken = scanEntityJToken?.Value<JToken>("serverGuid");
                        if (serverGuidJToken is null == false)
                        {
                            var serverGuidValue = commonUtilityService.TUIDConvertToGUID(serverGuidJToken.ToString());
                            response["Data"]["content"][0]["content"][fieldName]["serverGuid"] = serverGuidValue;
                        }
                    }
                }
            }

            //Multiple Server Error Serevrs Array
            if (m_helper.GetJsonToken("ErrorServers", response, out var errorServers_JToken))
            {
                // ErrorServers sits at the top level of the response, not under Data; the
                // serverGuid of each entry is converted.
                if (errorServers_JToken is JArray)
                {
                    JArray newServerTuidArr = new JArray();
                    foreach (JObject serverTuId in errorServers_JToken)
                    {
                        var properity = serverTuId?.Value<JToken>("serverGuid");
                        if (properity is null == false)
                        {
                            var newServerGuid = commonUtilityService.TUIDConvertToGUID(properity.ToString());
                            serverTuId["serverGuid"] = newServerGuid;
                        }
                        newServerTuidArr.Add(serverTuId);
                    }
                    response["ErrorServers"] = newServerTuidArr;
                }
            }

            //Convert ContentIdEntity's server guid            
            var payload_contentId = "";
            // Reverses the ContentId step from the request. Data.lastContentId is JSON array text
            // whose serverGuid values go from TUID to GUID, and the result is stored back as text.
            if (m_helper.GetJsonToken("Data.lastContentId", response, out var contentIds))
            {
                payload_contentId = contentIds.ToString();
                if (!string.IsNullOrEmpty(payload_contentId))
                {
                    var idEntitys = JArray.Parse(payload_contentId).ToObject<List<ContentIdEntity>>();
                    foreach (var item in idEntitys)
                    {
                        item.serverGuid = commonUtilityService.TUIDConvertToGUID(item.serverGuid);
                    }
                    response["Data"]["lastContentId"] = JArray.FromObject(idEntitys).ToString();
                }
            }
        }


        //Check Request 
        /// <summary>
        /// return
        ///     true: 合法的 Request Json
        ///     false: 不合法的 Request Json
        /// </summary>
        protected bool IsRequestTaskTypeDefined(JObject request)
        {
            //request 裡沒有任何 TaskType Key 值為不合法
            if (!m_requestUtil.HasKey(request, "TaskType"))
            {
                return false;
            }

            //TaskType 不是 server/agent 為不合法
            int taskType = request.Value<int?>("TaskType") ?? 0;
            // Because of the null-to-0 default above, a null TaskType passes only if 0 is a
            // defined TaskType value.
            if (!Enum.IsDefined(typeof(TaskType), taskType))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// return
        ///     true: IsSync 合法
        ///     false: IsSync 欄位與 url 接哈不合法
        /// </summary>
        protected bool IsRequestIsSyncVaild(ref JObject request, string url)
        {

            //如果沒有該欄位，補上這個欄位
            if (!m_requestUtil.HasKey(request, "IsSync"))
            {
                //根據groupAsyncApi 來判斷是否為同步指令
                bool isSyncVal = !m_groupAsyncApi.Contains(url.ToUpper());
                // Adds an explicit value to the request, e.g. a URL listed in asyncApis gets
                // IsSync false.
                request.Add("IsSync", isSyncVal);

                //補完該欄位，判斷完成，回傳 true
                return true;
            }
            // A present IsSync must agree with the config. Sending true for a URL listed in
            // asyncApis, or false for one not listed, fails the check. Both sides are upper-cased,
            // so URL case does not matter.
            bool originIsSyncVal = request.Value<bool>("IsSync");
            bool currentIsSyncVal = !m_groupAsyncApi.Contains(url.ToUpper());
            return originIsSyncVal == currentIsSyncVal;
        }

        /// <summary>
        /// Fallback used when neither the reflection table nor the group table knows the URL.
        /// </summary>
        protected string GetDefaultCmdHandler(string url)
        {
            string defaultCmdHanler = "TsDefaultCmdHandler";
            if (IsCmRestfulRequest(url))
            {
                defaultCmdHanler = "TsDefaultCmCmdHandler";
            }
            return defaultCmdHanler;
        }
        /// <summary>
        /// True when the first URL segment contains Backend and the second contains Resource, e.g.
        /// Backend/Resource/x. These are substring checks, so Backend2/Resources also matches. The
        /// URL needs at least one '/' for the second segment to exist.
        /// </summary>
        protected bool IsCmRestfulRequest(string url)
        {
            bool result = false;
            string[] urlPath = url.Split('/');
            if (urlPath[0].Contains("Backend") && urlPath[1].Contains("Resource"))
            {
                result = true;
            }
            return result;
        }

        #region Private
        /// <summary>
        /// Builds the upper-case lookup key from the prefix, the optional HTTP method, the URL with
        /// its slashes removed, and the postfix. Example: ("v1/task/scan", "POST") gives
        /// TSPOSTV1TASKSCANCMDHANDLER.
        /// </summary>
        private string GetHandlerName(string url, string method = "")
        {
            return (DEFAULT_HANDLER_PREFIX + (string.IsNullOrEmpty(method) ? "" : method) + url.Replace("/", "") + DEFAULT_HANDLER_POSTFIX).ToUpper();
        }

        /// <summary>
        /// Delegates to ReflectionUtil; the constructor stores the result as m_cmdHandler.
        /// </summary>
        private Dictionary<string, string> GetCmdHandlers(Assembly assembly, string nameSpace)
        {
            return classUtil.GetAllClassesInNamespace(assembly, nameSpace);
        }
        #endregion
    }

    #region Inner Class

    /// <summary>
    /// Describes the shape of the config JSON; Order affects only the property order when
    /// serialized.
    /// </summary>
    public class HttpCmdHandlerConfig
    {
        [JsonProperty(Order = 1)]
        public List<CmdHandler> handlers;
        [JsonProperty(Order = 2)]
        public List<string> asyncApis;
    }

    /// <summary>
    /// Holds one handler name and the URLs routed to it through the group table.
    /// </summary>
    public class CmdHandler
    {
        [JsonProperty(Order = 1)]
        public string name;
        [JsonProperty(Order = 2)]
        public List<string> apis;
    }

    #endregion
}
