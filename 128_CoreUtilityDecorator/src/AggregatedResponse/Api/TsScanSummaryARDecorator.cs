/*
 * Fills taskType, creator, scanCriteriaEntity and, for one of the two supported URLs, scanType
 * into every scan entry of a scan-list response. Decorate first indexes the caller's ScanSummary
 * rows by upper-cased summary GUID and gives each row a default criteria object. It then
 * overwrites those defaults with real criteria fetched through ScanCriteriaUtil. Last, it walks
 * the content.scanEntity array of each Data.content item and copies the values named in
 * apiPropertyDic from the matching summary row into the scan object. The response is changed in
 * place and returned under Response.
 */
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.CommandUtil.Util;
using Core.Utility.Decorator.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using static Core.Common.CommonDefinition.Log.LogFactory;

namespace Core.Utility.Decorator.AggregatedResponse.Api
{
    /// <summary>
    /// Url list
    /// /webapp/api/V1/Task/ShowScanListByScanSummaryGuid
    /// /webapp/api/V1/Task/ShowScanListByAgentGuidList
    /// </summary>
    public class TsScanSummaryARDecorator : IConcretedDecorator
    {
        private readonly BaseDecorator m_base;
        /// <summary>
        /// Keys for both lookup tables. The request URL is upper-cased before it is compared with
        /// them, so they are written in upper case.
        /// </summary>
        private const string URL_SHOW_SCAN_LIST_BY_SUMMARY_GUID = "V1/TASK/SHOWSCANLISTBYSCANSUMMARYGUID";
        private const string URL_SHOW_SCAN_LIST_BY_AGENT_GUID_LIST = "V1/TASK/SHOWSCANLISTBYAGENTGUIDLIST";
        private const string PARM_TYPE_STRING = "String";
        private const string PARM_TYPE_JOBJECT = "JObject";
        private const string PARM_TYPE_INT = "Int";
        private string m_path;

        private readonly ILog m_log = CreateLogger("OSCE_iES");
        private readonly DecoratorHelper m_helper = new DecoratorHelper();
        private readonly ScanCriteriaUtil m_scanCriteriaUtil = new ScanCriteriaUtil();

        /// <summary>
        /// For each URL, each tuple is (property written into the scan object, value type used to
        /// read it, key read from the summary row). For example, ("creator", String,
        /// "CMAccountName") copies the row's CMAccountName string into scan["creator"].
        /// </summary>
        private Dictionary<string, List<Tuple<string, string, string>>> apiPropertyDic = new Dictionary<string, List<Tuple<string, string, string>>>
        {
            {
                URL_SHOW_SCAN_LIST_BY_SUMMARY_GUID,
                new List<Tuple<string, string, string>>
                {
                    new Tuple<string, string, string>("taskType", PARM_TYPE_INT, "TaskType"),
                    new Tuple<string, string, string>("creator", PARM_TYPE_STRING, "CMAccountName"),
                    new Tuple<string, string, string>
                        ("scanCriteriaEntity", PARM_TYPE_JOBJECT, "scanCriteriaEntity"),
                    new Tuple<string, string, string>("scanType", PARM_TYPE_INT, "ScanType"),
                }
            },
            {
                URL_SHOW_SCAN_LIST_BY_AGENT_GUID_LIST,
                new List<Tuple<string, string, string>>
                {
                    new Tuple<string, string, string>("taskType", PARM_TYPE_INT, "TaskType"),
                    new Tuple<string, string, string>("creator", PARM_TYPE_STRING, "CMAccountName"),
                    new Tuple<string, string, string>
                        ("scanCriteriaEntity", PARM_TYPE_JOBJECT, "scanCriteriaEntity")
                }
            }
        };
        
        /// <summary>
        /// Path, relative to each Data.content item, of the array whose scan objects get updated;
        /// both URLs use the same path.
        /// </summary>
        private Dictionary<string, string> apiArrayPathDic = new Dictionary<string, string>
        {
            {
                URL_SHOW_SCAN_LIST_BY_SUMMARY_GUID,
                "content.scanEntity"
            },
            {
                URL_SHOW_SCAN_LIST_BY_AGENT_GUID_LIST,
                "content.scanEntity"
            }
        };

        public TsScanSummaryARDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join
                        (
                            m_base.DefaultJsonSep,
                            m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix, GetType().Name)
                                .Split(new string[] { m_base.PropertySep }, StringSplitOptions.RemoveEmptyEntries)
                        );
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug($">> [m_path]={m_path};");

            ParmDictionary converParms = new ParmDictionary();
            string matchedKey = "";
            JObject response = parms.GetJObject("Response");
            List<ParmDictionary> scanSummaryCriteriaList = parms.GetParmDictionaryList("ScanSummary");
            // Upper-cased so it can index apiPropertyDic and apiArrayPathDic. The indexer throws
            // KeyNotFoundException for any URL other than the two keys, but it is only reached
            // once the response has a Data.content array.
            string URL = parms.GetString("URL").ToUpper();
            
            /// In the case of the scanSummaryCriteriaList is not zero, and to init the criteria element with default values.
            /// Build up a dictionary that the key be the scan summary GUID of it's the Scd Information.
            /// 
            /// 1. Init the criteria element.
            Dictionary<string, ParmDictionary> scanSummaryCriteriaDictionary = new Dictionary<string, ParmDictionary>();
            foreach (var scanSummaryCriteria in scanSummaryCriteriaList)
            {
                // GUIDs are upper-cased here and on every later lookup, so matching ignores case;
                // a repeated GUID keeps the last row.
                string scanSummaryGuid = scanSummaryCriteria.GetString("ScanSummaryGuid").ToUpper();
                scanSummaryCriteriaDictionary[scanSummaryGuid] = scanSummaryCriteria;
                
                // Create default scanCriteria element
                JToken scanCriteriaToken = new JObject();
                // Defaults for summaries that have no scan filter: criteriaId -1 and empty
                // strings, unlike the null defaults used for a single summary.
                scanCriteriaToken["criteriaId"] = -1;
                scanCriteriaToken["criteriaName"] = "";
                scanCriteriaToken["criteriaContent"] = "";

                // Add default scanCriteria element.
                scanSummaryCriteriaDictionary[scanSummaryGuid].SetJObject("scanCriteriaEntity", (JObject)scanCriteriaToken);
            }
            m_log.Debug($">> BEFORE Decoration={response.ToString(Formatting.None)}");



            /// In the case of exist correct scanCriteria, to set the values of all criteria.
            /// 
            /// 2. Get the real criteria value.
            List<string> scanSummaryGuidList = new List<string>(scanSummaryCriteriaDictionary.Keys);
            // The offline-task flag is passed as false for this lookup.
            bool isOfflineTaskType = false;
            List<ParmDictionary> scanCriteriaList;
            m_scanCriteriaUtil.GetScanCriteriaByScanSummaryGuidList(scanSummaryGuidList, isOfflineTaskType, out scanCriteriaList);

            foreach (var scanCriteria in scanCriteriaList)
            {
                // Each returned row replaces its summary's default criteria. The indexer requires
                // the returned GUID, once upper-cased, to be one of the GUIDs requested.
                string scanSummaryGuid = scanCriteria.GetString("scanSummaryGuid").ToUpper();
                JToken scanCriteriaToken = new JObject();
                ParmDictionary criteriaEntity = scanCriteria.GetParmDictionary("scanCriteriaEntity");
                scanCriteriaToken["criteriaId"] = criteriaEntity.GetLong("criteriaId");
                scanCriteriaToken["criteriaName"] = criteriaEntity.GetString("criteriaName");
                // criteriaContent is copied as stored, with no IoC conversion.
                scanCriteriaToken["criteriaContent"] = criteriaEntity.GetString("criteriaContent");

                scanSummaryCriteriaDictionary[scanSummaryGuid].SetJObject("scanCriteriaEntity", (JObject)scanCriteriaToken);
            }


            /// Update both scanCriteriaEntity and creator name into response.
            /// 
            /// 3. Update response.
            if (m_helper.GetJsonToken("Data.content", response, out JToken token) &&
                token.GetType().Equals(typeof(JArray)))
            {
                var needUpdatePropertyList = apiPropertyDic[URL];
                // Each content element is cast to JObject, so every entry of Data.content must be
                // an object.
                foreach (JObject eachContentJObject in (JArray)token)
                {
                    // Reassigning token does not disturb the outer loop, which already holds its
                    // own enumerator over the Data.content array.
                    if (m_helper.GetJsonToken(apiArrayPathDic[URL], eachContentJObject, out token) && token.GetType().Equals(typeof(JArray)))
                    {
                        foreach (JObject eachScanJObject in (JArray)token)
                        {
                            // Every scan object must carry a scanSummaryGuid that is among the
                            // ScanSummary rows, or the dictionary indexer below throws.
                            matchedKey = ((string)eachScanJObject["scanSummaryGuid"]).ToUpper();

                            // For ShowScanListByScanSummaryGuid this writes four properties; for
                            // ShowScanListByAgentGuidList it writes three, without scanType.
                            foreach (var eachProperty in needUpdatePropertyList)
                            {
                                string type = eachProperty.Item2;
                                switch (type)
                                {
                                    case PARM_TYPE_STRING:
                                        eachScanJObject[eachProperty.Item1] = scanSummaryCriteriaDictionary[matchedKey].GetString(eachProperty.Item3);
                                        break;
                                    case PARM_TYPE_JOBJECT:
                                        eachScanJObject[eachProperty.Item1] = scanSummaryCriteriaDictionary[matchedKey].GetJObject(eachProperty.Item3);
                                        break;
                                    case PARM_TYPE_INT:
                                        eachScanJObject[eachProperty.Item1] = scanSummaryCriteriaDictionary[matchedKey].GetInt(eachProperty.Item3);
                                        break;
                                    // Reached only if a tuple in apiPropertyDic names a type other
                                    // than the three constants; it logs the type and stops with an
                                    // invalid-parameter API error.
                                    default:
                                        string ErrorMessage = $"Invalid type ({eachProperty.Item2}) of the property ({eachProperty.Item1})";
                                        m_log.Error($"<< {ErrorMessage}");
                                        throw new Core.Common.CommonDefinition.Error.BaseApiError
                                                    (
                                                        Core.Common.CommonDefinition.Error.CMEFErrorCode.ERR_INVALID_PARAMETER,
                                                        ErrorMessage
                                                    );
                                }
                            }
                        }
                    }
                }
            }

            converParms.SetJObject("Response", response);

            m_log.Debug($">> AFTER Decoration={response.ToString(Formatting.None)}");

            return converParms;
        }
    }
}
