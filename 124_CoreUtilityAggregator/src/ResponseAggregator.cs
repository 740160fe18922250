using log4net;
using Core.Utility.Aggregator.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using Core.Common.CommonDefinition.Entity;
using CommonDefinition;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Extensions;

namespace Core.Utility.Aggregator
{
    /// <summary>
    /// XGW response aggregator.
    /// </summary>
    public class ResponseAggregator
    {
        #region Declare members
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private const string CONFIG_KEY_AGGREGATORS = "aggregators";
        private const string CONFIG_KEY_DEFAULT_VALUES = "defaultValues";
        private const string CONFIG_KEY_IGNORE_AGGREGATION_PROPERTIES = "ignoreAggregationProperties";
        private const string DEFAULT_CONFIG_FILE = "Aggregator.json";
        private const string DEFAULT_ERROR_AGGREGATOR = "TsErrorRespAggregator";
        private const string DEFAULT_UNDEFINED_AGGREGATOR = "TsUndefinedRespAggregator";
        private const string DEFAULT_CM_SUCCESS_AGGREGATOR = "TsCmSuccessRespAggregator";
        private const int MAX_PARSE_DEPTH = 500; //To avoid the json string is too long to cause runtime error.
        private readonly ResponseAggregatorHelper m_helper = new ResponseAggregatorHelper();
        private readonly IInvokeAggregator m_InvokeAggregator = AggregatorFactory.CreateInvokeAggregator();
        public Dictionary<string, string> m_aggragatorDictionary = new Dictionary<string, string>();
        /// <summary>
        /// This is kept upper-case because AggregateProperties compares it against
        /// curPath.ToUpper().
        /// </summary>
        private List<string> m_specifiedJArrayProperties = new List<string>() { "Data.content".ToUpper() };
        private string m_jsonString = "";
        private string m_namespace = "";
        #endregion
        #region .ctor
        /// <summary>
        /// Constructor
        /// </summary>
        public ResponseAggregator()
        {
            ReadAggregatorConfig("");
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Read in the properties that have to check the values to decide which response should be selected. The default is "Header.Status"
        /// The checking order is defined by the order of the members in the list.
        /// If you change one of the content under [MyConfigFile], [MyConfigFile] property never be null.
        /// If you change one of the value in [MyConfigFile] to void the effect, You can [ReadAggregatorConfig] to reload the configuration
        /// </summary>
        /// <param name="configFilePath">Aggregator json file path</param>
        /// <exception cref="Exception"></exception>
        public void ReadAggregatorConfig(string configFilePath)
        {
            m_log.DebugFormat(">>");
            // This must be set before SetAggregatorDictionary runs, because the aggregator names
            // stored there are prefixed with it.
            m_namespace = GetType().Namespace + ".";
            if (string.IsNullOrEmpty(configFilePath))
            {
                // The file is looked up next to the executing assembly and joined with a
                // backslash, so this path form assumes Windows.
                configFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\" + DEFAULT_CONFIG_FILE;
            }

            // A manifest resource is named by the default namespace plus the file name, so an
            // embedded Aggregator.json must sit in this namespace to be found.
            string aggregatorConfigFile = GetType().Namespace + "." + DEFAULT_CONFIG_FILE;

            // The order of sources is: a file on disk, then the embedded resource, then the
            // compiled resource bytes. The first one found wins and the rest are not read.
            if (File.Exists(configFilePath))
            {
                // get the properties from the configFilePath
                m_jsonString = File.ReadAllText(configFilePath);
            }
            else
            {
                Stream configJsonStream;
                // get the properties from the embedded file (*.json)
                if ((configJsonStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(aggregatorConfigFile)) != null)
                {
                    StreamReader reader = new StreamReader(configJsonStream);
                    m_jsonString = reader.ReadToEnd();
                }
                else
                {
                    // default use the json strings in the resource
                    m_jsonString = Encoding.UTF8.GetString(Properties.Resources.Aggregator);
                }
            }
            // Nested JSON values come back as JObject/JArray inside the dictionary, which is why
            // SetAggregatorDictionary casts them. A config missing any of the three top-level keys
            // makes those lookups throw.
            Dictionary<string, object> deserializedObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(m_jsonString);
            SetAggregatorDictionary(deserializedObj);
        }

        /// <summary>
        /// parse the Aggregator.Json file. 
        /// </summary>
        /// <param name="config">A dictionary object deserialized from an aggregator config file.</param>
        protected void SetAggregatorDictionary(Dictionary<string, object> config)
        {
            #region read aggregator methods
            // Each entry maps one aggregator name to the list of response paths it handles.
            foreach (KeyValuePair<String, JToken> item in (JObject)config[CONFIG_KEY_AGGREGATORS])
            {
                String curAggregatorName = item.Key;
                List<string> curProperties = ((JArray)item.Value).ToObject<List<string>>();
                foreach (string jProperty in curProperties)
                {
                    // Keys are stored upper-case so that path lookups ignore case. If two
                    // aggregators list the same path, the first one read keeps it and later ones
                    // are silently ignored. Entries are only ever added here, so a reload cannot
                    // remove or reassign a path that is already present.
                    if (!m_aggragatorDictionary.ContainsKey(jProperty.ToUpper()))
                    {
                        // The stored value is the fully qualified type name, for example
                        // "Core.Utility.Aggregator.X" for an aggregator called "X".
                        m_aggragatorDictionary.Add(jProperty.ToUpper(), m_namespace + curAggregatorName);
                    }
                }
            }
            #endregion
            #region read property default value
            AggregatorConfigProperty.GetInstance().ParsePropertyDefaultValues((JObject)config[CONFIG_KEY_DEFAULT_VALUES]);
            #endregion

            #region read ignore aggregation properties
            AggregatorConfigProperty.GetInstance().ParsePropertyIgnoreAggregation((JObject)config[CONFIG_KEY_IGNORE_AGGREGATION_PROPERTIES]);
            #endregion
        }


        /// <summary>
        /// Entry point of [ResponseAggregator]
        /// Add [WillSkipEmptyResponse] paramter to determine the action for empty response {}.
        /// 1. [TRUE] the empty response will be skipped.
        /// 2. [FALSE] the empty response won't be skipped, so it will be considered when selecting guided response.
        /// </summary>
        /// <param name="parms">All parameters are contained in this parmiter.</param>
        /// <returns>The aggregated response.</returns>
        /// <exception cref="BaseApiError"></exception>
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            List<ParmDictionary> responses;
            List<ParmDictionary> jsonErrorResponses;
            ParmDictionary guidedResponse = null;
            ParmDictionary aggregatedResponse = null;
            JObject aggregatedRespObj = new JObject();
            bool isStreamQuery = false;
            List<string> undefinedProperties = new List<string>();
            string errorAggregatorName = m_namespace + DEFAULT_ERROR_AGGREGATOR;
            string undefinedAggregatorName = m_namespace + DEFAULT_UNDEFINED_AGGREGATOR;
            string cmSuccessAggregatorName = m_namespace + DEFAULT_CM_SUCCESS_AGGREGATOR;
            bool willSkipEmptyResponse = true;
            try
            {
                responses = parms.GetParmDictionaryList("Response");
                jsonErrorResponses = parms.GetParmDictionaryList("ErrorResponse");
                isStreamQuery = parms.GetBool("IsStreamingQuery");
                // When the flag is absent, empty "{}" replies are dropped.
                willSkipEmptyResponse = parms.ContainsKey("WillSkipEmptyResponse") ? parms.GetBool("WillSkipEmptyResponse") : true;

                // Empty replies must be removed before the guided response is chosen, so that they
                // neither count toward the number of replies nor add to the merged skeleton.
                ParseResponses(ref guidedResponse, ref responses, willSkipEmptyResponse);
                if (responses.Count < 1)
                {
                    // If no success reply survives, the client gets an empty object. Error
                    // handling below may still replace it.
                    aggregatedRespObj = JObject.Parse("{}");
                }
                else
                {
                    if (responses.Count == 1)
                    {
                        // A single reply is passed through as it is, with no property aggregation.
                        aggregatedRespObj = guidedResponse.GetJObject("Response");
                    }
                    else
                    {
                        if (guidedResponse != null)
                        {
                            aggregatedRespObj = guidedResponse.GetJObject("Response");

                            // Streaming queries return the merged skeleton from
                            // SelectGuidedResponse without running any per-property aggregator.
                            if (!isStreamQuery)
                            {
                                // The walk runs over a copy of the skeleton because
                                // aggregatedRespObj is replaced after every aggregator call while
                                // the walk is still going.
                                AggregateProperties("", new JObject(aggregatedRespObj), ref responses, ref aggregatedRespObj, ref undefinedProperties);
                                // in the case of undefined properties need to be aggregated by aggregator(s),
                                // the undefined properties are aggregated into undefined aggregator[s]
                                if(undefinedProperties.Count > 0)
                                {
                                    // get the properties which not defined in dictionary and which need to annihilate.
                                    List<string> ignoreProps = AggregatorConfigProperty.GetInstance().GetIgnoreAggregationProperties();
                                    // Except works as a set operation, so duplicate undefined
                                    // paths collapse into one and ignored paths are removed.
                                    List<string> uProps = OutersectProperties(undefinedProperties, ignoreProps);
                                    int count = uProps.Count;
                                    if (count > 0)
                                    {
                                        // invoke the undefined aggregator
                                        AggregateUndefinedProperty(undefinedAggregatorName, uProps, ref aggregatedRespObj);
                                    }
                                }
                            }
                        }
                    }
                }

                // If no success response and get the error responses, aggregate the error responses
                if (jsonErrorResponses.Count > 0)
                {
                    aggregatedResponse = AggregateErrorResponse(errorAggregatorName, ref parms, ref jsonErrorResponses, ref aggregatedRespObj);
                }
                // for CM Error handling user could set this 'isCmResp' flag to have specific handling
                else if (parms.ContainsKey("IsCmResp") && parms.GetBool("IsCmResp"))
                {
                    aggregatedResponse = AggregateCMResponse(cmSuccessAggregatorName, ref parms, ref aggregatedRespObj);
                }
                else
                {
                    aggregatedResponse = new ParmDictionary().SetJObject("Response", aggregatedRespObj);
                }
            }
            catch (BaseApiError)
            {
                // An API error is rethrown unchanged, while any other failure is wrapped as
                // RespAggregationGeneralError.
                throw;
            }
            catch (Exception exp)
            {
                throw new BaseApiError(CMEFErrorCode.RespAggregationGeneralError, "Failed to aggregate responses", exp);
            }
            return aggregatedResponse;
        }



        /// <summary>
        /// Take the part of the first properties list that is not in the second one.
        /// </summary>
        /// <param name="list1">The first properties to compare.</param>
        /// <param name="list2">The second properties to compare.</param>
        /// <returns>The properties in the first list which not belong to the properties of the second list.</returns>
        protected List<string> OutersectProperties(List<string> list1, List<string> list2)
        {
            return list1.Except(list2).ToList();
        }


        /// <summary>
        /// 1. Skip the specifiied failed responses.
        /// 2. Parese the responses.
        /// </summary>
        /// <param name="guidedResponse">Guided response</param>
        /// <param name="responses">All origianl responses</param>
        /// <param name="willSkipEmptyResponse">By default, it shoud be [true].</param>
        protected void ParseResponses(ref ParmDictionary guidedResponse, ref List<ParmDictionary> responses, bool willSkipEmptyResponse)
        {
            m_log.Debug(String.Format(">> [responses.Count]={0}; [willSkipEmptyResponse]={1}", responses.Count, willSkipEmptyResponse));

            // Skip the specified failed responses, so the remaining responses are needed to be aggregated
            SkipSpecifiedFailedResponses(ref responses, willSkipEmptyResponse);
            // Parse successful responses then get the guidedResponse
            SelectGuidedResponse(ref guidedResponse, ref responses);
        }

        /// <summary>
        /// This function takes n successful responses from XGW and put them into an aggregatedRespObj and recursively retrieve each of them and
        /// work with the corresponding aggregators to do the aggregation based on the response paths below:
        /// 1. If the element is an array, handle the array with its index, ex: Root[0], Root[1],Root[x]..., then carry on to search its children element(s), if any.
        /// 2. If the element is not an array, then search its children, if any.
        /// </summary>
        /// <param name="path">For debug purpose, present how we get to current position.</param>
        /// <param name="curJObject">How far we are for recursive function.</param>
        /// <param name="responses">n successful responses</param>
        /// <param name="aggregatedRespObj">Aggregated response object for client use</param>
        /// <param name="undefinedProperties">All undefined response path(s) found</param>
        protected void AggregateProperties(string path, object curJObject, ref List<ParmDictionary> responses, ref JObject aggregatedRespObj, ref List<string> undefinedProperties)
        {
            // To collect the response path for those properties need to be 
            string curPath = "";
            ParmDictionary aggregatedObj;
            object newJObject;
            // To resolve the index of the current in the the current array
            int curIdx = 0;

            // curJObject is either a JObject, which yields JProperty items, or a JArray, which
            // yields its elements, so both branches below are needed.
            foreach (object token in (IEnumerable)curJObject)
            {
                // the case of the object properties
                if (token is JProperty)
                {
                    newJObject = ((JProperty)token).Value;
                    curPath = (string.IsNullOrEmpty(path) ? "" : string.Format("{0}.", path)) + ((JProperty)token).Name;
                }
                // the case of the array items
                else
                {
                    newJObject = token;
                    // The index counts only array elements, giving paths such as "Data.content[0]"
                    // and "Data.content[1]".
                    curPath = string.Format("{0}[{1}]", path, curIdx++);
                }

                if (newJObject is JObject) // recur call JObject properties parse function
                {
                    // Dig into the new JObject recursively and pass the new path.
                    AggregateProperties(curPath, (JObject)newJObject, ref responses, ref aggregatedRespObj, ref undefinedProperties);
                }
                else if (m_specifiedJArrayProperties.Contains(curPath.ToUpper()))
                {
                    if (newJObject is JArray)
                    {
                        AggregateProperties(curPath, (JArray)newJObject, ref responses, ref aggregatedRespObj, ref undefinedProperties);
                    }
                }
                else if (!string.IsNullOrEmpty(curPath))
                {
                    // For properties are not JObject, they are properties which carrying values. ex Header, RecordCount and ResultIndex etc.
                    // Now check if current path is defined in the ts aggregator.
                    // Find aggregator by current path
                    if (m_aggragatorDictionary.ContainsKey(curPath.ToUpper()))
                    {
                        // The aggregator returns a new response object. Adopting it here means the
                        // next property is aggregated on top of the updated result.
                        aggregatedObj = AggregateProperty(curPath, m_aggragatorDictionary[curPath.ToUpper()], ref responses, ref aggregatedRespObj);
                        // Update the aggregated JObject
                        aggregatedRespObj = aggregatedObj.GetJObject("Response");
                    }
                    else
                    {
                        // Paths with no configured aggregator are collected, including indexed
                        // ones such as "Data.content[0].x", and are handed to the undefined
                        // aggregator later.
                        undefinedProperties.Add(curPath);
                    }
                }
            }
        }

        /// <summary>
        /// Function to perform the aggregation with the target aggregator with "path" for each response
        /// 
        /// The [Parameters] paramter includes the following items.
        ///         1. JTokenPath   : The path to localate the token, type of string.
        ///         2. Responses    : The successful response array, type of ParmDictionary List.
        /// </summary>
        /// <param name="path">The path of the property in aggregated response</param>
        /// <param name="aggregatorName">The name of the corresponding aggregator</param>
        /// <param name="responses">The response lists</param>
        /// <param name="aggregatedRespObj">The aggregated response object</param>
        /// <returns>Reponse object</returns>
        protected ParmDictionary AggregateProperty(string path, string aggregatorName, ref List<ParmDictionary> responses, ref JObject aggregatedRespObj)
        {
            ParmDictionary parms = new ParmDictionary()//function has ref parameters and is used in a query or lambda expression. Use a local copy.
                .SetString("JTokenPath", path)
                .SetParmDictionaryList("CollectedResponses", responses)
                .SetJObject("Response", aggregatedRespObj);

            return m_log.TryCatchLogThrow(() => { return InvokeAggregator(aggregatorName, new object[] { parms }); });
        }

        protected void AggregateUndefinedProperty(string aggregatorName, List<string> properties, ref JObject aggregatedRespObj)
        {
            ParmDictionary parms = new ParmDictionary()
                .SetStringList("UndefinedProperties", properties).SetJObject("Response", aggregatedRespObj);


            // The caller's response object is replaced by whatever the undefined aggregator
            // returns.
            aggregatedRespObj = InvokeAggregator(aggregatorName, new object[] { parms }).GetJObject("Response");
        }


        /// <summary>
        /// Function to invoke corresponding target aggregator to deal with the current path.
        /// 
        /// The [Parameters] paramter includes the following items.
        ///         1. Responses        : The error response array, type of ParmDictionary List.
        ///         2. RespObject       : The aggregated respone object, type of Json object.
        ///         3. IsCmResp         : The flag to indicate the response is comming from CM or not. type of bool.
        ///         4. CapTransStatus   : The captured transaction return status by default the value is DEFAULT_CAPTURED_TRANS_STATUS. type of ParmDictionary.
        ///         5. OriginalCall     : The original call URI. type of string.
        /// </summary>
        /// <param name="aggregatorName">The name of error aggregator</param>
        /// <param name="parms">Parameters from XGW</param>
        /// <param name="jsonErrorResponses">All JSON error response</param>
        /// <param name="aggregatedRespObj">The current respose object</param>
        protected ParmDictionary AggregateErrorResponse(string aggregatorName, ref ParmDictionary parms, ref List<ParmDictionary> jsonErrorResponses, ref JObject aggregatedRespObj)
        {
            ParmDictionary actionParms = new ParmDictionary(parms)
                .SetParmDictionaryList("ErrorResponse", jsonErrorResponses)
                .SetJObject("Response", aggregatedRespObj);
            return InvokeAggregator(aggregatorName, new object[] { actionParms });
        }

        protected ParmDictionary AggregateCMResponse(string aggregatorName, ref ParmDictionary parms, ref JObject aggregatedRespObj)
        {
            ParmDictionary actionParms = new ParmDictionary(parms)
                .SetJObject("Response", aggregatedRespObj);
            return InvokeAggregator(aggregatorName, new object[] { actionParms });
        }

        protected ParmDictionary InvokeAggregator(string aggregatorName, object[] parms)
        {
            return m_InvokeAggregator.InvokeAggregator(aggregatorName, parms);
        }
        #endregion

        #region Private methods

        protected void SkipSpecifiedFailedResponses(ref List<ParmDictionary> responses, bool willSkipEmptyResponse)
        {
            m_log.Debug(string.Format(">> [responses.Count]={0};[willSkipEmptyResponse]={1}", responses.Count, willSkipEmptyResponse));
            JObject EmptyObj = new JObject();
            JObject jObj = null;
            // use temporary response list, while removing response from original list,
            // it will cause error "Collection was modified; enumeration operation may not execute" in foreach
            List<ParmDictionary> tempResponse = new List<ParmDictionary>(responses);
            foreach (ParmDictionary response in tempResponse)
            {
                jObj = response.GetJObject("Response");
                // Only a reply that is exactly "{}" counts as empty. Replies containing only null
                // or default fields are kept. When the flag is false, nothing is removed.
                if (willSkipEmptyResponse && JToken.DeepEquals(jObj, EmptyObj))
                {
                    responses.Remove(response);
                }
            }
        }

        /// <summary>
        /// Parse the target json object recursively, [jKey2JToken] is used for JTokens (includes JValue)
        /// </summary>
        /// <param name="currentDepth">The current depth</param>
        /// <param name="jKey2JToken">The target dictionary.</param>
        /// <param name="obj">The target json object.</param>
        /// <exception cref="Exception"></exception>
        protected void ParseJObj(int currentDepth, Dictionary<string, object> jKey2JToken, JObject obj)
        {
            // Depth grows by one for each object level and each array level. Content deeper than
            // 500 levels is logged and left out of the skeleton.
            if (++currentDepth > MAX_PARSE_DEPTH)
            {
                m_log.Error("The target json object exceed max depth limitation");
                return;
            }
            // This builds a merged skeleton: the union of keys across all replies, with each leaf
            // set to a default for its type. For example, {"a":1} merged with {"a":5,"b":"x"}
            // gives {"a":0,"b":""}.
            foreach (var item in obj)
            {
                string curKey = item.Key;
                JToken curValue = item.Value;
                // The first reply to contribute a key fixes its entry, and later replies only add
                // keys that are still missing.
                bool containsKey = jKey2JToken.ContainsKey(curKey);
                switch (curValue.Type)
                {
                    case JTokenType.Array:
                        List<object> newJList;
                        if (!containsKey || !(jKey2JToken[curKey] is List<object>))
                        {
                            newJList = new List<object>();
                            jKey2JToken[curKey] = newJList;
                        }
                        else
                        {
                            newJList = (List<object>)jKey2JToken[curKey];
                        }

                        // parse recursively
                        ParseJArray(currentDepth, newJList, (JArray)curValue);
                        break;
                    case JTokenType.Object:
                        Dictionary<string, object> newD;
                        if (!containsKey || !(jKey2JToken[curKey] is Dictionary<string, object>))
                        {
                            newD = new Dictionary<string, object>();
                            jKey2JToken[curKey] = newD;
                        }
                        else
                        {
                            newD = (Dictionary<string, object>)jKey2JToken[curKey];
                        }

                        // parse recursively
                        ParseJObj(currentDepth, newD, (JObject)curValue);
                        break;
                    case JTokenType.Boolean:
                        if (!containsKey)
                        {
                            // Booleans default to true, not false.
                            jKey2JToken[curKey] = true;
                        }
                        break;
                    case JTokenType.Null:
                        if (!containsKey)
                        {
                            jKey2JToken[curKey] = null;
                        }
                        break;
                    case JTokenType.Float:
                    case JTokenType.Integer:
                        if (!containsKey)
                        {
                            jKey2JToken[curKey] = 0;
                        }
                        break;
                    case JTokenType.Date:
                    case JTokenType.String:
                        if (!containsKey)
                        {
                            jKey2JToken[curKey] = string.Empty;
                        }
                        break;
                    default:
                        m_log.Error(string.Format("Unhandled jTokenType={0}", curValue));
                        break;
                }
            }
        }

        protected void ParseJArray(int currentDepth, List<object> jTokenList, JArray array)
        {
            if (++currentDepth > MAX_PARSE_DEPTH)
            {
                m_log.Error("The target json object exceed max depth limitation");
                return;
            }
            // Elements of an array must share one token type. On the first mismatch, parsing of
            // that array stops and elements already merged are kept.
            JTokenType previousType = JTokenType.None;
            foreach (JToken curJToken in array)
            {
                if (previousType != JTokenType.None && previousType != curJToken.Type)
                {
                    m_log.Error(string.Format("Inconsistent token type. originaltype={0}, newtype={1}", previousType, curJToken.Type));
                    return;
                }
                
                previousType = curJToken.Type;
                switch (previousType)
                {
                    case JTokenType.Object:
                        Dictionary<string, object> newD;
                        // All object elements are merged into the single entry at index 0, so
                        // every array in the skeleton has at most one element.
                        if (jTokenList.Count > 0)
                        {
                            newD = (Dictionary<string, object>)jTokenList[0];
                        }
                        else
                        {
                            newD = new Dictionary<string, object>();
                            jTokenList.Add(newD);
                        }

                        // parse recursively
                        ParseJObj(currentDepth, newD, (JObject)curJToken);
                        break;
                    case JTokenType.Array:
                        List<object> newJList;
                        if (jTokenList.Count > 0)
                        {
                            newJList = (List<object>)jTokenList[0];
                        }
                        else
                        {
                            newJList = new List<object>();
                            jTokenList.Add(newJList);
                        }
                        // parse recursively
                        ParseJArray(currentDepth, newJList, (JArray)curJToken);
                        break;
                    default:
                        // Scalar elements are not recorded, so an array of scalars comes out as an
                        // empty array in the skeleton.
                        m_log.Info("No need to handle it");
                        break;
                }
            }
        }

        protected ParmDictionary SelectSuccessResponse(string path, List<ParmDictionary> responses)
        {
            m_log.Debug(string.Format(">> [path]={0}", path));

            foreach (ParmDictionary item in responses)
            {
                JObject jObj = item.GetJObject("Response");

                JToken token;
                // This returns the first reply, in list order, whose value at the path equals 0.
                // The comparison is dynamic, so numeric JSON values of any type compare against 0.
                // It returns null if no reply matches.
                if (m_helper.GetJsonToken(path, jObj, out token) && ((dynamic)((JValue)token).Value == 0))
                {
                    return item;
                }
            }
            return null;
        }
        #endregion

        #region Public or Protected methods (to be deleted) 

        /// <summary>
        /// Select guided response for client use
        /// </summary>
        /// <param name="guidedResponse"></param>
        /// <param name="responses"></param>
        /// <exception cref="Exception"></exception>
        protected void SelectGuidedResponse(ref ParmDictionary guidedResponse, ref List<ParmDictionary> responses)
        {
            m_log.Debug(String.Format(">> [responses.Count]={0}", responses.Count));

            // With one reply that reply is the guide. With several replies the guide is a merged
            // skeleton of default values, not any real reply.
            if (responses.Count <= 0)
            {
                m_log.Warn("No server success responses");
                guidedResponse = null;
            }
            else if (responses.Count == 1)
            {
                guidedResponse = responses[0];
            }
            else
            {
                MyDictionary<string, object> mergedDic = new MyDictionary<string, object>();
                foreach (ParmDictionary response in responses)
                {
                    JObject jObj = response.GetJObject("Response");
                    ParseJObj(0, mergedDic, jObj);
                }

                // Serialising and parsing again turns the nested dictionaries and lists back into
                // a JObject.
                guidedResponse = new ParmDictionary()
                    .SetJObject("Response", JObject.Parse(JsonConvert.SerializeObject(mergedDic)));
            }
        }

        // if the value of specified's response path is 0, select the successful response
        protected ParmDictionary SelectSuccessResponse(string path, string subPath, List<ParmDictionary> responses)
        {
            m_log.Debug(string.Format(">> [path]={0};[subPath]={1}", path, subPath));

            string curPath = "";
            JObject jObj;
            JToken subToken;

            int maxArrayLength = 0;
            foreach (ParmDictionary response in responses)
            {
                jObj = response.GetJObject("Response");
                // Only replies whose path holds an array count toward the length. If none do, only
                // index 0 is tried.
                if (m_helper.GetJsonToken(path, jObj, out subToken) && (subToken.GetType() == typeof(JArray)))
                    if (((JArray)subToken).Count > maxArrayLength)
                        maxArrayLength = ((JArray)subToken).Count;
            }

            // Lower indices are tried first across all replies, so a 0 at index 0 in any reply
            // wins over a 0 at a higher index in an earlier reply.
            for (int pIdx = 0; pIdx <= maxArrayLength; ++pIdx)
            {
                // Example: with path "A" and subPath "Status", index 2 gives "A[2].Status".
                curPath = path + string.Format("[{0}].", pIdx) + subPath;

                foreach (ParmDictionary response in responses)
                {
                    jObj = response.GetJObject("Response");
                    if (m_helper.GetJsonToken(curPath, jObj, out subToken) && (subToken.ToObject<int>() == 0))
                    {
                        return response;
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
