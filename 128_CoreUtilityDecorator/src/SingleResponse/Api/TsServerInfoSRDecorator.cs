/*
 * Stamps server identity fields onto every entry of a URL-specific list inside the response. The
 * upper-cased URL parameter picks, from two tables, which fields to add and which list under each
 * Data.content element to walk. The fields are the server GUID, plus the display name for the scan
 * list and content URLs, both taken from the ServerEntity parameter. The response object is edited
 * in place and returned alone under Response in a new dictionary.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator.Interface;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Utility.CommandUtil;
using System.Linq;

namespace Core.Utility.Decorator.SingleResponse.Api
{
    public class TsServerInfoSRDecorator : IConcretedDecorator
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private BaseDecorator m_base;
        private string m_path;
        private readonly DecoratorHelper m_helper = new DecoratorHelper();

        /// <summary>
        /// These are the keys of both lookup tables and are compared with the upper-cased URL
        /// parameter, so they must stay upper case.
        /// </summary>
        private string URL_SHOW_CONTENT = "V1/CONTENT/SHOWCONTENT";
        private string URL_SHOW_SCAN_LIST_BY_SUMMARY_GUID = "V1/TASK/SHOWSCANLISTBYSCANSUMMARYGUID";
        private string URL_SHOW_SCAN_LIST_BY_AGENT_GUID_LIST = "V1/TASK/SHOWSCANLISTBYAGENTGUIDLIST";
        private string URL_SHOW_SCAN_SUMMARY_LIST_FOR_BATCH_UPDATE = "V1/TASK/SHOWSCANSUMMARYLISTFORBATCHUPDATE";
        private string URL_SHOW_PAGE_NOTIFICATION = "V1/TASK/SHOWPAGENOTIFICATION";

        public TsServerInfoSRDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join(m_base.DefaultJsonSep, m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix, GetType().Name).Split(new string[] { m_base.PropertySep }, StringSplitOptions.RemoveEmptyEntries));
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug($">> [m_path]={m_path};");

            ParmDictionary results = new ParmDictionary();

            JObject responseObj = parms.GetJObject("Response");
            TMCMServerEntity serverEntity = parms.GetTMCMServerEntity("ServerEntity");
            string url = parms.GetString("URL").ToUpper();

            m_log.Debug($">> BEFORE Decoration={responseObj.ToString(Formatting.None)}");

            // Prepare parameters needed by decorator
            Dictionary<string, List<Tuple<string, object>>> parmsDic = new Dictionary<string, List<Tuple<string, object>>>()
            {
                {
                    URL_SHOW_SCAN_LIST_BY_SUMMARY_GUID,
                    new List<Tuple<string, object>> {
                        new Tuple<string, object>("serverGuid", serverEntity.ServerID),
                        new Tuple<string, object>("serverName", serverEntity.DisplayName)
                    }
                },
                {
                    URL_SHOW_SCAN_LIST_BY_AGENT_GUID_LIST,
                    new List<Tuple<string, object>> {
                        new Tuple<string, object>("serverGuid", serverEntity.ServerID),
                        new Tuple<string, object>("serverName", serverEntity.DisplayName)
                    }
                },
                {
                    URL_SHOW_CONTENT,
                    new List<Tuple<string, object>> {
                        new Tuple<string, object>("serverGuid", serverEntity.ServerID),
                        new Tuple<string, object>("serverName", serverEntity.DisplayName)
                    }
                },
                {
                    URL_SHOW_SCAN_SUMMARY_LIST_FOR_BATCH_UPDATE,
                    new List<Tuple<string, object>> {
                        new Tuple<string, object>("serverGuid", serverEntity.ServerID)
                    }
                },
                {
                    URL_SHOW_PAGE_NOTIFICATION,
                    new List<Tuple<string, object>> {
                        new Tuple<string, object>("serverGuid", serverEntity.ServerID)
                    }
                }
            };

            // Paths are relative to each element of the Data.content array. For example,
            // V1/CONTENT/SHOWCONTENT walks Data.content[i].content.agentServerMeta[j] and sets
            // serverGuid and serverName on each entry, while V1/TASK/SHOWPAGENOTIFICATION sets
            // only serverGuid on each content.notification entry.
            Dictionary<string, string> targetIndex = new Dictionary<string, string>() {
                {
                    URL_SHOW_SCAN_LIST_BY_SUMMARY_GUID,
                    "content.scanEntity"
                },
                {
                    URL_SHOW_SCAN_LIST_BY_AGENT_GUID_LIST,
                    "content.scanEntity"
                },
                {
                    URL_SHOW_CONTENT,
                    "content.agentServerMeta"
                },
                {
                    URL_SHOW_SCAN_SUMMARY_LIST_FOR_BATCH_UPDATE,
                    "content.scanSummaryEntityList"
                },
                {
                    URL_SHOW_PAGE_NOTIFICATION,
                    "content.notification"
                }
            };

            JToken jsonToken;
            // Decoration happens only when Data.content exists and is a JArray; otherwise the
            // response passes through unchanged.
            if (m_helper.GetJsonToken("Data.content", responseObj, out jsonToken) &&
                jsonToken.GetType().Equals(typeof(JArray)))
            {
                // The URL must be one of the five table keys; any other URL throws
                // KeyNotFoundException here once Data.content is an array.
                List<Tuple<string, object>> parms2 = parmsDic[url];
                // Each element is cast to JObject, so a non-object element throws
                // InvalidCastException. Reassigning jsonToken inside the loop does not disturb
                // this enumeration, which was obtained from the array before the loop began.
                foreach (JObject obj in jsonToken)
                {
                    // Elements whose target path is missing or is not an array are skipped.
                    if (m_helper.GetJsonToken(targetIndex[url], obj, out jsonToken) &&
                        jsonToken.GetType().Equals(typeof(JArray)))
                    {
                        foreach (JObject obj2 in jsonToken)
                        {
                            foreach (Tuple<string, object> parm in parms2)
                            {
                                JObject parentObj = obj2;
                                string propertyName = parm.Item1;
                                // Going through dynamic lets the runtime pick the JToken implicit
                                // conversion for the value's actual type. A property of the same
                                // name is overwritten.
                                dynamic v = parm.Item2;
                                parentObj[propertyName] = v;
                            }
                        }
                    }
                }
            }

            m_log.Debug($">> AFTER Decoration={responseObj.ToString(Formatting.None)}");
            results.SetJObject("Response", responseObj);
            return results;
        }
    }
}
