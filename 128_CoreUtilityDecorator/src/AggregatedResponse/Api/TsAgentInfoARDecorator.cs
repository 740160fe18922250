/*
 * Fills agent objects inside a response with current agent details, driven by a per-URL table
 * built in the constructor. The table says where the agent array sits inside each content item and
 * which typed properties to copy onto each agent. Decorate collects the distinct agentGuids across
 * all content items, converts them to TUIDs and fetches their info in one m_agentUtil call. It
 * then writes the configured properties onto every agent item, or sets them to null when no info
 * came back. Finally it drops ShowMetadataAgentGuidList items without machineGuid and, for the two
 * scan-id agent lists, records whether access was full.
 */
using System.Collections.Generic;
using System.Linq;

using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.Decorator.Interface;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.Decorator.AggregatedResponse.Api
{
    public class TsAgentInfoARDecorator : IConcretedDecorator
    {
        private readonly log4net.ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly IDecoratorHelper m_helper = DecoratorFactory.CreateDecoratorHelper ();
        /// <summary>
        /// Supplies both the GUID-to-TUID conversion and the bulk info lookup; Decorate matches
        /// returned info by converted TUID, so both must use the same conversion.
        /// </summary>
        private readonly IAgentUtil m_agentUtil = CommandUtilFactory.CreateAgentUtil ();
        private BaseDecorator m_base;
        private string m_path;
        /// <summary>
        /// Path from the response root to the content array; agentObjPath is resolved against each
        /// element of that array.
        /// </summary>
        private const string PATH_CONTENT = "Data.content";

        /// <summary>
        /// Keyed by exact URL string; each value holds agentObjPath, relative to a content item,
        /// and decoratedProperties, which maps a property name to "bool", "int" or "string".
        /// </summary>
        private Dictionary<string, ParmDictionary> m_apiConfig = new Dictionary<string, ParmDictionary> ();

        /// <summary>
        /// The table is filled once per instance and only read afterwards. If a URL reaches
        /// Decorate without an entry here, the lookup fails. A type name other than the three
        /// handled ones makes Decorate throw as soon as an agent with info is matched. Property
        /// lists differ per URL: ShowAgentList fills only serverGuid, isImportant and isOnline,
        /// while ShowContent fills eleven properties.
        /// </summary>
        public TsAgentInfoARDecorator (BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join (m_base.DefaultJsonSep, m_helper.GetDecoratedPropertyString (m_base.DeractorPrefix, m_base.DeractorPostfix, GetType ().Name).Split (new string[] { m_base.PropertySep }, System.StringSplitOptions.RemoveEmptyEntries));

            // Initial API Config
            // <Api URI, Definition>
            // To append constraint of each API, it needs to append new ParmDictionary.
            // ParmDictionary definition:
            //     - agentObjPath: Path of the object of agent in the reponse.
            //     - decoratedProperties: Properties in the agent object that need to be decorated. Format: <Property Name, Property Type>

            // ShowContent

            m_apiConfig.Add ("V1/Content/ShowContent", new ParmDictionary ().SetString ("agentObjPath", "content.agentServerMeta")
                .SetDictionary<MyDictionary<string, object>> ("decoratedProperties", new MyDictionary<string, object> () {
                    { "isOnline", "bool" },
                    { "isEnable", "bool" },
                    { "isImportant", "bool" },
                    { "ip", "string" },
                    { "machineGuid", "string" },
                    { "machineName", "string" },
                    { "machineType", "string" },
                    { "userName", "string" },
                    { "userGuid", "string" },
                    { "isolateStatus", "int" },
                    { "machineOS", "string" }
                }));

            // ShowScanListByScanSummaryGuid

            m_apiConfig.Add ("V1/Task/ShowScanListByScanSummaryGuid", new ParmDictionary ().SetString ("agentObjPath", "content.scanEntity")
                .SetDictionary<MyDictionary<string, object>> ("decoratedProperties", new MyDictionary<string, object> () {
                    { "isOnline", "bool" },
                        { "isImportant", "bool" },
                        { "ip", "string" },
                        { "machineGuid", "string" },
                        { "machineName", "string" },
                        { "machineType", "string" },
                        { "userName", "string" },
                        { "userGuid", "string" },
                        { "isolateStatus", "int" },
                        { "machineOS", "string" }
                }));

            // ShowScanListByAgentGuidList

            m_apiConfig.Add ("V1/Task/ShowScanListByAgentGuidList", new ParmDictionary ().SetString ("agentObjPath", "content.scanEntity")
                .SetDictionary<MyDictionary<string, object>> ("decoratedProperties", new MyDictionary<string, object> () {
                    { "isOnline", "bool" },
                        { "isImportant", "bool" },
                        { "ip", "string" },
                        { "machineGuid", "string" },
                        { "machineName", "string" },
                        { "machineType", "string" },
                        { "userName", "string" },
                        { "isolateStatus", "int" }
                }));

            // ShowAgentList

            m_apiConfig.Add ("V1/Task/ShowAgentList", new ParmDictionary ().SetString ("agentObjPath", "content.agentEntity")
                .SetDictionary<MyDictionary<string, object>> ("decoratedProperties", new MyDictionary<string, object> () {
                    { "serverGuid", "string" },
                        { "isImportant", "bool" },
                        { "isOnline", "bool" }
                }));

            // ShowMetadataAgentGuidList

            m_apiConfig.Add ("V1/Task/ShowMetadataAgentGuidList", new ParmDictionary ().SetString ("agentObjPath", "content.agentEntity")
                .SetDictionary<MyDictionary<string, object>> ("decoratedProperties", new MyDictionary<string, object> () {
                    { "serverGuid", "string" },
                        { "machineName", "string" },
                        { "machineGuid", "string" },
                        { "ip", "string" }
                }));

            // ShowProcessTerminationAgentGuidList

            m_apiConfig.Add ("V1/Task/ShowProcessTerminationAgentGuidList", new ParmDictionary ().SetString ("agentObjPath", "content.agentEntity")
                .SetDictionary<MyDictionary<string, object>> ("decoratedProperties", new MyDictionary<string, object> () {
                    { "serverGuid", "string" },
                        { "machineName", "string" },
                        { "ip", "string" }
                }));

            // ShowAgentListByScanSummaryId

            m_apiConfig.Add ("V1/Task/ShowAgentListByScanSummaryId", new ParmDictionary ().SetString ("agentObjPath", "content.agentEntity")
                .SetDictionary<MyDictionary<string, object>> ("decoratedProperties", new MyDictionary<string, object> () {
                    { "serverGuid", "string" },
                        { "isImportant", "bool" },
                        { "isOnline", "bool" }
                }));

            // ShowAgentListByScanScheduleId

            m_apiConfig.Add ("V1/Task/ShowAgentListByScanScheduleId", new ParmDictionary ().SetString ("agentObjPath", "content.agentEntity")
                .SetDictionary<MyDictionary<string, object>> ("decoratedProperties", new MyDictionary<string, object> () {
                    { "serverGuid", "string" },
                        { "isImportant", "bool" },
                        { "isOnline", "bool" }
                }));

        }

        /// <summary>
        /// Works in three passes: collect the agents, fetch their info in one call, then write the
        /// properties into the agent tokens of jsonResponse, which is returned in a new dictionary.
        /// The early returns leave the response unchanged.
        /// </summary>
        public ParmDictionary Decorate (ParmDictionary parms)
        {
            m_log.Debug ($">> [m_path]={m_path}");

            Dictionary<string, ParmDictionary> agentInfoList = new Dictionary<string, ParmDictionary> ();

            ParmDictionary retParms = new ParmDictionary ();

            string logMessage;
            JToken contentToken;
            // The URL is read here without a case change, so it must match a key of m_apiConfig
            // exactly; an unconfigured URL makes the Dictionary indexer below throw
            // KeyNotFoundException.
            JObject jsonResponse = parms.GetJObject ("Response");

            // To determine decorator, it is binding to API URI
            string url = parms.GetString ("URL");

            // Determined by decorator if there is any error
            ParmDictionary apiConfig = m_apiConfig[url];

            string agentObjPath = apiConfig.GetString ("agentObjPath");
            MyDictionary<string, object> propertyList = apiConfig.GetDictionary<MyDictionary<string, object>> ("decoratedProperties");
            // Starts true and may be changed by GetAgentInfo through ref; it is only written to
            // the response for the two scan-id URLs near the end.
            bool isFullAccess = true;

            m_log.Debug ($">> url={url}");
            m_log.Debug ($">> BEFORE Decoration={jsonResponse.ToString (Formatting.None)}");

            // A response without Data.content is returned unchanged, before any agent lookup.
            if (!m_helper.GetJsonToken (PATH_CONTENT, jsonResponse, out contentToken))
            {
                retParms.SetJObject ("Response", jsonResponse);
                return retParms;
            }

            // Content must be an array because both GetAgentEntityList and the loop below iterate
            // its items; any other type is reported as a BaseApiError with CmdInvalidUrl.
            if (contentToken.Type != JTokenType.Array)
            {
                throw new BaseApiError (CMEFErrorCode.CmdInvalidUrl, $"<< Invalid content type ({contentToken.Type})");
            }

            List<EndpointEntity> agentEntityList = GetAgentEntityList (agentObjPath, (JArray) contentToken);

            // With no agents there is nothing to decorate; this return also skips adding
            // agentQueryStatus for the two scan-id URLs.
            if (agentEntityList.Count == 0)
            {
                retParms.SetJObject ("Response", jsonResponse);
                return retParms;
            }

            // One call covers all distinct agents, and its result is keyed by TUID.
            agentInfoList = m_agentUtil.GetAgentInfo (agentEntityList, ref isFullAccess, true);

            foreach (JToken content in contentToken)
            {
                // agentObjPath is resolved relative to each content item, e.g. content.agentEntity
                // under that item; items where the path is missing or is not an array are left as
                // they are.
                JToken agentObj = content.SelectToken (agentObjPath);

                if (agentObj != null && agentObj.Type == JTokenType.Array)
                {

                    foreach (JToken item in agentObj)
                    {
                        // The GUID is converted the same way as in GetAgentEntityList, so it
                        // matches the keys returned by GetAgentInfo.
                        string tuid = m_agentUtil.ConvertGuidToTuid ((string) item["agentGuid"]);

                        if (agentInfoList.ContainsKey (tuid))
                        {
                            ParmDictionary sourceInfo = agentInfoList[tuid];

                            m_log.Debug ($"[sourceInfo]={sourceInfo}");

                            // For each configured property, the first switch checks the type name
                            // and presence, and the second writes the value. A continue inside the
                            // switch moves on to the next property, so a missing property is
                            // logged and the item keeps its old value. For example, with
                            // ShowAgentList, info that has isOnline but no serverGuid updates
                            // isOnline only.
                            foreach (KeyValuePair<string, object> property in propertyList)
                            {
                                string pName = property.Key;
                                string pType = (string) property.Value;

                                switch (pType)
                                {
                                    case "bool":
                                        if (!sourceInfo.ContainsKey (pName))
                                        {
                                            logMessage = $"No RBAC, Missing type ({pType}) of the property ({pName}) in agent sourceInfo";
                                            m_log.Error (logMessage);
                                            continue;
                                        }
                                        break;
                                    case "int":
                                        if (!sourceInfo.ContainsKey (pName))
                                        {
                                            logMessage = $"No RBAC, Missing type ({pType}) of the property ({pName}) in agent sourceInfo";
                                            m_log.Error (logMessage);
                                            continue;
                                        }
                                        break;
                                    case "string":
                                        if (!sourceInfo.ContainsKey (pName))
                                        {
                                            logMessage = $"No RBAC, Missing type ({pType}) of the property ({pName}) in agent sourceInfo";
                                            m_log.Error (logMessage);
                                            continue;
                                        }
                                        break;
                                    // An unknown type name in the config aborts the whole
                                    // decoration with CmdInvalidUrl, even if properties of earlier
                                    // agents were already written.
                                    default:
                                        logMessage = $"Invalid type ({pType}) of the property ({pName})";
                                        m_log.Debug ($"[propertyName={pName}][propertyType={pType}]");
                                        throw new BaseApiError (CMEFErrorCode.CmdInvalidUrl, logMessage);
                                }

                                switch (pType)
                                {
                                    case "bool":
                                        // Values are written with the configured type, so an "int"
                                        // property becomes a JSON number and a "string" property a
                                        // JSON string.
                                        item[pName] = sourceInfo.GetBool (pName);
                                        break;
                                    case "int":
                                        item[pName] = sourceInfo.GetInt (pName);
                                        break;
                                    case "string":
                                        item[pName] = sourceInfo.GetString (pName);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // When no info came back for this TUID, every configured property is
                            // set to null, so the item still carries all the configured keys.
                            foreach (KeyValuePair<string, object> property in propertyList)
                            {
                                string pName = property.Key;
                                item[pName] = null;
                            }
                        }
                    }

                    // Because this runs after the item loop, agents that got no info had
                    // machineGuid set to null above, so the filter also drops them from the
                    // ShowMetadataAgentGuidList result.
                    if (url == "V1/Task/ShowMetadataAgentGuidList")
                    {
                        List<JToken> resultList = agentObj.ToObject<List<JToken>> ();
                        // An item missing machineGuid entirely is treated the same as a null value.
                        resultList.RemoveAll (item => item["machineGuid"] == null || item["machineGuid"].Type == JTokenType.Null);
                        // The filtered list is written back to the content item being looped over.
                        agentObj.Replace (JToken.FromObject (resultList));
                    }
                }
            }

            // Only for the two scan-id agent lists, the access flag is stored on the first content
            // item; an empty agentQueryStatus object is created only when absent, so fields
            // already in it are kept.
            if (url == "V1/Task/ShowAgentListByScanSummaryId" || url == "V1/Task/ShowAgentListByScanScheduleId")
            {
                string path = "Data.content[0].content.agentQueryStatus";
                if (jsonResponse.SelectToken (path) == null)
                {
                    jsonResponse["Data"]["content"][0]["content"]["agentQueryStatus"] = JObject.Parse ("{}");
                }
                jsonResponse["Data"]["content"][0]["content"]["agentQueryStatus"]["hasFullRbac"] = isFullAccess;
            }

            retParms.SetJObject ("Response", jsonResponse);
            m_log.Debug ($">> AFTER Decoration={jsonResponse.ToString (Formatting.None)}");

            return retParms;
        }

        /// <summary>
        /// Collects distinct agentGuid values across all content items, using the same path as
        /// Decorate and keeping first-seen order; for example, guids a, b, a give two entities,
        /// each holding the converted TUID.
        /// </summary>
        private List<EndpointEntity> GetAgentEntityList (string path, JArray contentList)
        {
            // EndpointEntity =  TuidEndpoint
            // AgentUtil.GetAgentInfo need EndpointEntity as input

            List<string> agentEntityList = new List<string> ();

            foreach (JToken content in contentList)
            {
                JToken agentObj = content.SelectToken (path);
                if (agentObj != null && agentObj.Type == JTokenType.Array)
                {
                    foreach (JToken item in agentObj)
                    {
                        string guid = (string) item["agentGuid"];

                        if (!agentEntityList.Contains (guid))
                        {
                            agentEntityList.Add (guid);
                        }
                    }
                }
            }

            return agentEntityList.Select (x => new EndpointEntity () {
                Guid = m_agentUtil.ConvertGuidToTuid (x)
            }).ToList ();
        }
    }
}
