/*
 * Adds status entries to a batch scan summary status response for summary GUIDs that the util's
 * lookup returns for the request and server but the response does not list. It reads the requested
 * GUIDs from the request, and the listed GUIDs, server GUID and status code from the response. It
 * then computes the difference and, only when the status code is 0, writes the extended list back
 * into the response in place. The response is stored under Response in the same dictionary it
 * received.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator.Interface;
using System.Collections.Generic;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.CommandUtil;
using System.Linq;

namespace Core.Utility.Decorator.SingleResponse.Api
{
    public class TsScanSummaryStatusDecorator : IConcretedDecorator
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private BaseDecorator m_base;
        private string m_path;
        private readonly DecoratorHelper m_helper = new DecoratorHelper();
        private readonly IScanSummaryUtil m_scanSummaryUtil = CommandUtilFactory.CreateScanSummaryUtil();

        public TsScanSummaryStatusDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join(m_base.DefaultJsonSep, m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix, GetType().Name).Split(new string[] { m_base.PropertySep }, StringSplitOptions.RemoveEmptyEntries));
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug($">> [m_path]={m_path};");

            ParmDictionary results = parms;

            var request = parms.GetJObject("Request");
            var response = parms.GetJObject("Response");

            List<string> ScanSummaryGuidListFromRequest = new List<string>();
            List<string> ScanSummaryGuidListFromRespoense = new List<string>();

            m_log.Debug($">> BEFORE Decoration={response.ToString(Formatting.None)}");

            // Request Payload.scanSummaryGuid, response Data.serverGuid and
            // Data.content[0].statusCode must exist. If any step is missing, the indexers yield
            // null and the following call throws.
            ScanSummaryGuidListFromRequest =request["Payload"]["scanSummaryGuid"].ToObject<List<string>>();
            // Content that is absent or not an object is read as {}. The typed list then falls
            // back to empty, so every looked-up GUID counts as missing.
            var respContetnJsonString = (response.SelectToken("Data.content[0].content") as JObject)?.ToString() ?? "{}";
            var scanSummaryEntityStatusList = JsonConvert.DeserializeObject<Handler.HandlerDefinition.Response.ResultData.V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson>(respContetnJsonString)?.scanSummaryEntityStatusList
                 ?? new List<Handler.HandlerDefinition.Response.ResultData.V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson.ScanSummaryEntityStatus>();

            foreach (var item in scanSummaryEntityStatusList)
            {
                ScanSummaryGuidListFromRespoense.Add(item.scanGuid);
            }
            var serverGuid = response["Data"]["serverGuid"].ToObject<string>();
            int status = response["Data"]["content"][0]["statusCode"].ToObject<int>();

            var scanSummaryGuidFromSql = this.m_scanSummaryUtil.SearchScanSummaryGuidListInAnotherScanSummaryGuidListByServerGuid(ScanSummaryGuidListFromRequest, serverGuid);
            List<string> MissingScanSummaryGuidList = new List<string>();
            if (scanSummaryGuidFromSql.Count > 0)
            {
                // Except also drops duplicates: a lookup of [A, C, C] against a response listing
                // [A] leaves [C].
                MissingScanSummaryGuidList = scanSummaryGuidFromSql.Except(ScanSummaryGuidListFromRespoense).ToList();

            }

            // Nothing is added unless the status code is 0. In that case each missing GUID gets an
            // entry with scanId 1 and status 5.
            if (status == 0 && MissingScanSummaryGuidList.Count > 0)
            {
                this.AppendScanSummaryEntityStatusList(MissingScanSummaryGuidList, 5, ref scanSummaryEntityStatusList);
                // The typed list is detached from the JSON, so new entries reach the response only
                // through this write. It replaces the whole scanSummaryEntityStatusList under
                // Data.content[0].content, and writes nothing if that parent is absent.
                m_helper.SetValueToJsonToken("Data.content[0].content.scanSummaryEntityStatusList", scanSummaryEntityStatusList, response);
            }

            m_log.Debug($">> AFTER Decoration={response.ToString(Formatting.None)}");
            results.SetJObject("Response", response);
            return results;
        }

        public void AppendScanSummaryEntityStatusList(List<string> MissingScanSummaryGuidList, int status, ref List<Handler.HandlerDefinition.Response.ResultData.V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson.ScanSummaryEntityStatus> scanSummaryEntityStatusList)
        {
            foreach (var missingScanSummaryGuid in MissingScanSummaryGuidList)
            {
                Handler.HandlerDefinition.Response.ResultData.V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson.ScanSummaryEntityStatus ScanSummaryEntityStatus = new Handler.HandlerDefinition.Response.ResultData.V1TaskShowScanSummaryStatusForBatchUpdateResultDataResponseJson.ScanSummaryEntityStatus();
                ScanSummaryEntityStatus.scanId = 1;
                ScanSummaryEntityStatus.scanGuid = missingScanSummaryGuid;
                ScanSummaryEntityStatus.status = status;
                scanSummaryEntityStatusList.Add(ScanSummaryEntityStatus);
            }
        }
    }
}
