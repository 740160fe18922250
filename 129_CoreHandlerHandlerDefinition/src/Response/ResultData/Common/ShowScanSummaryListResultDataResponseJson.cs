/*
 * Builds the scan summary list response from `ParmDictionary` rows. Each row becomes a
 * `ScanSummaryEntity`. Its criteria come from the row's nested `scanCriteriaEntity` dictionary,
 * passed through the inherited `GetObject`, and its optional progress counts come from a nested
 * `progressInfo` dictionary. The paging constructor also records offset, limit and total. The
 * other constructor leaves pagination null, so it is omitted from the JSON.
 */
using Core.Common.CommonDefinition.Paramter;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Handler.HandlerDefinition.Response.ResultData.Common
{
    public class ShowScanSummaryListResultDataResponseJson : ResponseJson
    {
        /// <summary>
        /// This stays null when the list is built without paging values, and it is then left out of
        /// the output.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Pagination pagination { get; set; }

        public List<ScanSummaryEntity> scanSummaryEntity { get; set; } = new List<ScanSummaryEntity>();

        public ShowScanSummaryListResultDataResponseJson(List<ParmDictionary> scanSummaryDicList, int offset, int limit, int total)
        {
            pagination = new Pagination();
            pagination.offset = offset;
            pagination.limit = limit;
            pagination.total = total;

            foreach (var scanSummaryDic in scanSummaryDicList)
            {
                ScanSummaryEntity scanSummaryEntity = new ScanSummaryEntity(scanSummaryDic);
                // Every row must carry a nested `scanCriteriaEntity` dictionary. Its parameters
                // are converted by `GetObject` and attached to the entity built from the same row.
                scanSummaryEntity.scanCriteriaEntity = GetObject<ScanCriteriaEntity>(scanSummaryDic.GetParmDictionary("scanCriteriaEntity").Parms);
                this.scanSummaryEntity.Add(scanSummaryEntity);
            }
        }

        public ShowScanSummaryListResultDataResponseJson(List<ParmDictionary> scanSummaryDicList)
        {
            foreach (var scanSummaryDic in scanSummaryDicList)
            {
                ScanSummaryEntity scanSummaryEntity = new ScanSummaryEntity(scanSummaryDic);
                scanSummaryEntity.scanCriteriaEntity = GetObject<ScanCriteriaEntity>(scanSummaryDic.GetParmDictionary("scanCriteriaEntity").Parms);
                this.scanSummaryEntity.Add(scanSummaryEntity);
            }
        }


        /// <summary>
        /// These values are echoed exactly as passed to the constructor; nothing is recomputed from
        /// the row count.
        /// </summary>
        public class Pagination
        {
            public int offset { get; set; }

            public int limit { get; set; }

            public int total { get; set; }
        }

        public class ScanSummaryEntity
        {
            public long scanSummaryId { get; set; }
            public string scanSummaryGuid { get; set; }
            public int status { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public int statusForUI { get; set; }
            public int scanType { get; set; }
            public int submitTime { get; set; }
            public int finishTime { get; set; }
            public int specificAgentType { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public ProgressInfo progressInfo { get; set; }
            public string name { get; set; }
            public int agentCount { get; set; }
            /// <summary>
            /// Declared as `object`, so it holds a boxed int: the row's value, or 0 when the key is
            /// absent.
            /// </summary>
            public object matchedAgentCount { get; set; }
            /// <summary>
            /// Holds JSON array text as a string, not a list, and defaults to `"[]"` both here and
            /// when the row lacks the key.
            /// </summary>
            public string errorServers { get; set; } = "[]";
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public List<string> serverGuidList { get; set; }
            public string creator { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public ScanCriteriaEntity scanCriteriaEntity { get; set; }

            public ScanSummaryEntity(ParmDictionary scanSummaryDic)
            {
                scanSummaryId = scanSummaryDic.GetLong("ScanSummaryId");
                scanSummaryGuid = scanSummaryDic.GetString("ScanSummaryGuid");
                status = scanSummaryDic.GetInt("Status");
                statusForUI = GetStatus4UI(scanSummaryDic);
                scanType = scanSummaryDic.GetInt("ScanType");
                submitTime = scanSummaryDic.GetInt("SubmitTime");
                finishTime = scanSummaryDic.GetInt("FinishTime");
                specificAgentType = scanSummaryDic.GetInt("EndpointType");
                name = scanSummaryDic.GetString("Name");
                creator = scanSummaryDic.GetString("CMAccountName");
                // The optional keys are probed with `ContainsKey`. A missing `progressInfo` or
                // `ServerGuidList` gives null, and both are then omitted from the JSON. A missing
                // `AgentCount` gives 0. The keys must match the spelling shown, which mixes
                // `camelCase` and `PascalCase`.
                progressInfo = scanSummaryDic.ContainsKey("progressInfo") ? new ProgressInfo(scanSummaryDic.GetParmDictionary("progressInfo")) : null;
                agentCount = scanSummaryDic.ContainsKey("AgentCount") ? scanSummaryDic.GetInt("AgentCount") : 0;
                matchedAgentCount = scanSummaryDic.ContainsKey("matchedAgentCount") ? scanSummaryDic.GetInt("matchedAgentCount") : 0;
                serverGuidList = scanSummaryDic.ContainsKey("ServerGuidList") ? scanSummaryDic.GetStringList("ServerGuidList") : null;
                errorServers = scanSummaryDic.ContainsKey("errorServers") ? scanSummaryDic.GetString("errorServers") : "[]";
            }

            /// <summary>
            /// Returns the row's `Status` unchanged, except for the one fixed summary GUID below,
            /// which is always reported as `Finished`.
            /// </summary>
            private int GetStatus4UI(ParmDictionary scanSummaryDic)
            {
                int status = scanSummaryDic.GetInt("Status");

                if (scanSummaryDic.GetString("ScanSummaryGuid") == "99999999-0000-0000-0000-000000000001")
                {
                    status = (int)Core.Common.CommonDefinition.Type.TaskProcessStatus.Finished;
                }

                return status;
            }
        }

        public class ScanCriteriaEntity
        {
            public long criteriaId { get; set; }
            public string criteriaName { get; set; }
            public string criteriaContent { get; set; }
        }

        public class ProgressInfo
        {
            public int safeCount { get; set; }
            public int riskCount { get; set; }
            public int pendingCount { get; set; }
            public int timeoutCount { get; set; }
            public int noneCount { get; set; }
            public int processingCount { get; set; }
            public int errorCount { get; set; }
            public int abortCount { get; set; }
            public int connectionFailCount { get; set; }

            /// <summary>
            /// Reads each of the nine counters by its exact key from the nested `progressInfo`
            /// dictionary.
            /// </summary>
            public ProgressInfo(ParmDictionary progressInfoDic)
            {
                safeCount = progressInfoDic.GetInt("safeCount");
                riskCount = progressInfoDic.GetInt("riskCount");
                pendingCount = progressInfoDic.GetInt("pendingCount");
                timeoutCount = progressInfoDic.GetInt("timeoutCount");
                noneCount = progressInfoDic.GetInt("noneCount");
                processingCount = progressInfoDic.GetInt("processingCount");
                errorCount = progressInfoDic.GetInt("errorCount");
                abortCount = progressInfoDic.GetInt("abortCount");
                connectionFailCount = progressInfoDic.GetInt("connectionFailCount");
            }
        }
    }
}
