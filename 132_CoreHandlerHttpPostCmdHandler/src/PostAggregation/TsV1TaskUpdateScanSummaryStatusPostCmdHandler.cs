/*
 * Writes scan summary status and progress counts taken from the aggregated Response into storage.
 * Process reads the scanSummaryEntityList array, builds a DataTable of per-server status and
 * counts, and passes it to the server-level update. It then builds a second table of only the
 * summary GUIDs and passes that to the summary-level update. The response content is then replaced
 * with an isUpdated flag. When the list path is missing, nothing is written and the response is
 * left as it was.
 */
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpPostCmdHandler.Aggregation.CmdHandler;
using Core.Handler.HttpPostCmdHandler.Interface;
using Core.Handler.HttpPostCmdHandler.Aggregation.CmdHandler.Interface;
using Core.Utility.CommandUtil.Util;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation
{
    public class TsV1TaskUpdateScanSummaryStatusPostCmdHandler: APostCmdHandler, IPostCmdHandler, IPathRequestScanSummaryId
    {
        /// <summary>
        /// Get log instance.
        /// </summary>
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// Get ScanSummary utility.
        /// </summary>
        private readonly ScanSummaryUtil m_scanSummaryUtil = new ScanSummaryUtil();

        /// <summary>
        /// 把response內有scansummaryid的scansummary狀態做更新  
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(string.Format(">> [parms]={0}", parms.ToString()));
            var response = parms.GetJObject("Response");
            //scanSummaryEntityList 可能為空array
            var path = GetPathResponseScanSummaryId();
            JToken token;
            // A missing path is only logged, so no table is built and the content is not replaced.
            if (!m_helper.GetJsonToken(path, response, out token))
            {
                m_log.Info("Cannot find scansummary in response payload for status update.");
            }
            else if (token != null)
            {
                // An empty array still runs both updates with zero-row tables, and the content is
                // still replaced.
                var scanSummaryEntityList = token.ToObject<List<JObject>>();
                var inputScanSummaryParameter = ParseScanSummaryEntityListToDataTable(scanSummaryEntityList);
                // The per-server rows are written first. The guid-only table passed next carries
                // no status or counts of its own.
                m_scanSummaryUtil.UpdateServerTuidScanSummaryStatusByDataTable(inputScanSummaryParameter);

                var serverTuidScanSummaryParameter = ParseToScanSummaryGuidDataTable(scanSummaryEntityList);
                m_scanSummaryUtil.UpdateScanSummaryStatusFromServerTuidScanSummary(serverTuidScanSummaryParameter);

                JObject specialFormatContent = new JObject();
                specialFormatContent["isUpdated"] = true;
                // Overwrites Data.content[0].content, so the entity list is replaced by
                // {"isUpdated": true} in what the caller returns.
                response["Data"]["content"][0]["content"] = specialFormatContent;
            }
            m_log.Debug("<<");
            return parms;
        }

        public string GetPathResponseScanSummaryId()
        {
            return "Data.content[0].content.scanSummaryEntityList";
        }

        /// <summary>
        /// One row per entity, in list order, with duplicate GUIDs kept. A missing scanSummaryGuid
        /// throws on ToString.
        /// </summary>
        public DataTable ParseToScanSummaryGuidDataTable(List<JObject> scanSummaryEntityList)
        {
            DataTable scanSummaryParameter = new DataTable();
            scanSummaryParameter.Columns.Add(new DataColumn("ScanSummaryGuid", typeof(string)));

            foreach (var scanSummaryEntity in scanSummaryEntityList)
            {
                DataRow row = scanSummaryParameter.NewRow();
                row["ScanSummaryGuid"] = scanSummaryEntity["scanSummaryGuid"].ToString();
                scanSummaryParameter.Rows.Add(row);
            }
            return scanSummaryParameter;
        }

        /// <summary>
        /// Column names and types form the table layout that
        /// UpdateServerTuidScanSummaryStatusByDataTable receives. Each entity becomes one row.
        /// </summary>
        public DataTable ParseScanSummaryEntityListToDataTable(List<JObject> scanSummaryEntityList)
        {
            DataTable scanSummaryParameter = new DataTable();
            scanSummaryParameter.Columns.Add(new DataColumn("ScanSummaryGuid", typeof(string)));
            scanSummaryParameter.Columns.Add(new DataColumn("ServerGuid", typeof(string)));
            scanSummaryParameter.Columns.Add(new DataColumn("Status", typeof(int)));
            scanSummaryParameter.Columns.Add(new DataColumn("SafeCount", typeof(int)));
            scanSummaryParameter.Columns.Add(new DataColumn("RiskCount", typeof(int)));
            scanSummaryParameter.Columns.Add(new DataColumn("PendingCount", typeof(int)));
            scanSummaryParameter.Columns.Add(new DataColumn("TimeoutCount", typeof(int)));
            scanSummaryParameter.Columns.Add(new DataColumn("NoneCount", typeof(int)));
            scanSummaryParameter.Columns.Add(new DataColumn("ProcessingCount", typeof(int)));
            scanSummaryParameter.Columns.Add(new DataColumn("ErrorCount", typeof(int)));
            scanSummaryParameter.Columns.Add(new DataColumn("AbortCount", typeof(int)));
            scanSummaryParameter.Columns.Add(new DataColumn("ConnectionFailCount", typeof(int)));
            scanSummaryParameter.Columns.Add(new DataColumn("SubmitTime", typeof(int)));
            scanSummaryParameter.Columns.Add(new DataColumn("FinishTime", typeof(int)));

            foreach (var scanSummaryEntity in scanSummaryEntityList)
            {
                DataRow row = scanSummaryParameter.NewRow();
                // scanSummaryGuid and serverGuid must be present, because ToString on a missing
                // key throws.
                row["ScanSummaryGuid"] = scanSummaryEntity["scanSummaryGuid"].ToString();

                row["ServerGuid"] = scanSummaryEntity["serverGuid"].ToString();
                // A missing top-level key comes back as null, which Convert.ToInt32 turns into 0.
                // A missing progressInfo object throws on the nested index instead.
                row["Status"] = Convert.ToInt32(scanSummaryEntity["status"]);
                row["SafeCount"] = Convert.ToInt32(scanSummaryEntity["progressInfo"]["safeCount"]);
                row["RiskCount"] = Convert.ToInt32(scanSummaryEntity["progressInfo"]["riskCount"]);
                row["PendingCount"] = Convert.ToInt32(scanSummaryEntity["progressInfo"]["pendingCount"]);
                row["TimeoutCount"] = Convert.ToInt32(scanSummaryEntity["progressInfo"]["timeoutCount"]);
                row["NoneCount"] = Convert.ToInt32(scanSummaryEntity["progressInfo"]["noneCount"]);
                row["ProcessingCount"] = Convert.ToInt32(scanSummaryEntity["progressInfo"]["processingCount"]);
                row["ErrorCount"] = Convert.ToInt32(scanSummaryEntity["progressInfo"]["errorCount"]);
                row["AbortCount"] = Convert.ToInt32(scanSummaryEntity["progressInfo"]["abortCount"]);
                row["ConnectionFailCount"] = Convert.ToInt32(scanSummaryEntity["progressInfo"]["connectionFailCount"]);
                // The submit and finish times are stored as int values taken from the entity as
                // given.
                row["SubmitTime"] = Convert.ToInt32(scanSummaryEntity["submitTime"]);
                row["FinishTime"] = Convert.ToInt32(scanSummaryEntity["finishTime"]);
                scanSummaryParameter.Rows.Add(row);
            }
            return scanSummaryParameter;
        }
    }
}
