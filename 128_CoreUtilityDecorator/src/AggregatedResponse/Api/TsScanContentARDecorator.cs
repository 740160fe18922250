/*
 * Adds scan filter and creator details to a single scan-summary response. Decorate goes to
 * Data.content[0].content.scanSummaryEntity and returns the response unchanged unless that object
 * holds scanSummaryGuid, scanContent and scanType. It then adds a scanCriteriaEntity looked up by
 * the summary GUID through ScanCriteriaUtil, converting the filter text to JSON only for IoC
 * scans. Last, it sets creator and scanSummaryId from ScanSummaryUtil. The response JObject is
 * changed in place and handed back under Response in a new ParmDictionary.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.CommandUtil.Util;
using Core.Utility.Decorator.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data;
using Core.Common.CommonDefinition;
using static Core.Common.CommonDefinition.Log.LogFactory;
using System;
using Core.Common.CommonDefinition.Error;
using Core.Utility.CommandUtil.Helper.File;
using Core.Utility.CommandUtil;

namespace Core.Utility.Decorator.AggregatedResponse.Api
{
    /// <summary>
    /// ‘scanCriteriaEntity’ added to API ‘/webapp/api/V1/Task/ShowNonOfflineAndSendingSummaryList’,
    /// ‘/webapp/api/V1/Task/ShowOfflineAndSendingSummaryList’ and
    /// ‘/webapp/api/V1/Task/ShowSummaryByScanSummaryId’.
    /// Contents:
    ///   ‘criteriaId’: Scan Filter ID. If no scan filter, return null
    ///   ‘criteriaName’: Scan Filter Name
    ///   ‘criteriaContent’: Represent the scan condition of Scan Filter. IoC
    ///     conditions are converted to json.
    /// </summary>
    public class TsScanContentARDecorator : IConcretedDecorator
    {
        /// <summary>
        /// Scan type value that turns on IoC-to-JSON conversion of the criteria content; any other
        /// scanType keeps the stored text as it is.
        /// </summary>
        private const int SCAN_TYPE_IOC = 6;

        private readonly BaseDecorator m_base;
        private string m_path;

        private readonly ILog m_log = CreateLogger("OSCE_iES");
        private readonly DecoratorHelper m_helper = new DecoratorHelper();
        private readonly ScanSummaryUtil m_scanSummaryUtil = new ScanSummaryUtil();
        private readonly ScanCriteriaUtil m_scanCriteriaUtil = new ScanCriteriaUtil();
        private readonly AScanFileHelper m_scanFileHelper = CommandUtilFactory.CreateScanFileHelper();

        public TsScanContentARDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            // Builds the JSON path for this decorator from its class name: the helper applies the
            // base decorator's prefix and postfix, the result is split on PropertySep with empty
            // pieces dropped, and the pieces are joined again with DefaultJsonSep. In this class
            // m_path is only written to the debug log.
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
            JObject response = parms.GetJObject("Response");

            m_log.Debug($">> BEFORE Decoration={response.ToString(Formatting.None)}");

            // If the response does not hit the path "Data.content[0].content.scanSummaryEntity",
            // it means it has no contents in response. So write back the response.
            if (!m_helper.GetJsonToken("Data.content[0].content.scanSummaryEntity", response, out JToken token))
            {
                // Every early exit still puts the unchanged response under Response, so the caller
                // gets that key on every path.
                converParms.SetJObject("Response", response);
                return converParms;
            }

            // If do not get "scanSummaryGuid", no need to get scanCriteria and scan creator name.
            if (!m_helper.GetJsonToken("scanSummaryGuid", (JObject)token, out JToken subToken))
            {
                converParms.SetJObject("Response", response);
                return converParms;
            }

            // If do not get "scanContent", no need to get scanCriteria.
            if (!m_helper.GetJsonToken("scanContent", (JObject)token, out JToken contentToken))
            {
                converParms.SetJObject("Response", response);
                return converParms;
            }

            // If do not get "scanType", no need to convert IoC to json
            if (!m_helper.GetJsonToken("scanType", (JObject)token, out JToken TypeToken))
            {
                converParms.SetJObject("Response", response);
                return converParms;
            }

            // A JObject with no parent is added to the tree directly, so the token read back on
            // the next lines is the live child, and writes through addedToken reach the response.
            token["scanCriteriaEntity"] = new JObject();

            List<ParmDictionary> scanCriteriaList;
            JToken addedToken = token["scanCriteriaEntity"];
            List<string> scanSummaryGuidList = new List<string>() { (string)subToken };
            // Passed as true here, while the scan-list decorator passes false to the same lookup.
            bool isOfflineTaskType = true;
            m_scanCriteriaUtil.GetScanCriteriaByScanSummaryGuidList(scanSummaryGuidList, isOfflineTaskType, out scanCriteriaList);
            // These defaults stay null unless exactly one criteria row comes back; zero or several
            // rows leave all three null.
            addedToken["criteriaId"] = null;
            addedToken["criteriaName"] = null;
            addedToken["criteriaContent"] = null;
            if (scanCriteriaList.Count == 1)
            {
                var criteriaEntity = scanCriteriaList[0].GetParmDictionary("scanCriteriaEntity");
                addedToken["criteriaId"] = criteriaEntity.GetLong("criteriaId");
                addedToken["criteriaName"] = criteriaEntity.GetString("criteriaName");
                string JsonCriteria = criteriaEntity.GetString("criteriaContent");
                // Conversion runs only when content exists and scanType equals SCAN_TYPE_IOC:
                // scanType 6 with IoC text gets converted JSON text, while scanType 1 keeps the
                // stored string.
                if (JsonCriteria != null && (int)TypeToken == SCAN_TYPE_IOC)
                {
                    JsonCriteria = m_scanFileHelper.ConvertIoC2JsonByFileType((int)TypeToken, criteriaEntity.GetString("criteriaContent"));
                }

                addedToken["criteriaContent"] = JsonCriteria;
            }


            // Creator and summary ID are looked up by the same GUID and, as with the criteria,
            // stay null unless exactly one row matches.
            List<ParmDictionary> scanSummaryCreatorInfoList = m_scanSummaryUtil.GetScanSummaryCreatorInfoAndScanSummaryIdByScanSummaryGuid
                                                                                (
                                                                                    (string)subToken
                                                                                );

            token["creator"] = null;
            token["scanSummaryId"] = null;
            if (scanSummaryCreatorInfoList.Count == 1)
            {
                token["creator"] = scanSummaryCreatorInfoList[0].GetString("CMAccountName");
                token["scanSummaryId"] = scanSummaryCreatorInfoList[0].GetLong("ScanSummaryId");
            }

            converParms.SetJObject("Response", response);

            m_log.Debug($">> AFTER Decoration={response.ToString(Formatting.None)}");

            return converParms;
        }
    }
}
