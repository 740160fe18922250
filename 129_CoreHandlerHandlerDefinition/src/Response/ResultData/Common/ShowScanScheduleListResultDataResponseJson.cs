/*
 * Builds the scan-schedule list response. Each input ParmDictionary is mapped onto a
 * ScanScheduleEntity by reflection. The nested scanCriteriaEntity and latestScanSummaryEntity
 * dictionaries are then mapped in separate calls, because GetObject skips ParmDictionary values.
 * The paged constructor also copies endpointType into specificAgentType and builds pagination; the
 * unpaged constructor does neither, so pagination stays null and is omitted.
 */
using Core.Common.CommonDefinition.Paramter;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Core.Handler.HandlerDefinition.Response.ResultData.Common
{
    public class ShowScanScheduleListResultDataResponseJson : ResponseJson
    {
        public class Pagination
        {
            public int offset { get; set; }
            public int limit { get; set; }
            public int total { get; set; }
            /// <summary>
            /// An int can never be null, so this setting never applies; totalEnable is always
            /// written, as 0 when not given.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public int totalEnable { get; set; }
        }

        public class ScanScheduleEntity
        {
            public long scanScheduleId { get; set; }
            public string scanScheduleGuid { get; set; }
            public long criteriaId { get; set; }
            public string cmJobGuid { get; set; }
            public int status { get; set; }
            public int scanType { get; set; }
            /// <summary>
            /// In the paged constructor this is overwritten from the endpointType entry after
            /// mapping.
            /// </summary>
            public int specificAgentType { get; set; }
            public int agentCount { get; set; }
            public string name { get; set; }
            public int repeatType { get; set; }
            public string repeatValue { get; set; }
            public int startDate { get; set; }
            public int endDate { get; set; }
            /// <summary>
            /// These defaults survive when the dictionary lacks the key or holds null for it, since
            /// GetObject leaves such properties untouched.
            /// </summary>
            public string nextScheduleTime { get; set; } = "1970-01-01 00:00:00";
            public int latestElapsedTime { get; set; } = -1;
            public int latestMatchedAgentCount { get; set; } = -1;
            public string creator { get; set; }
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public ScanCriteriaEntity scanCriteriaEntity { get; set; }
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public LatestScanSummaryEntity latestScanSummaryEntity { get; set; }
            /// <summary>
            /// Omitted from JSON unless the dictionary supplies a value for isDeleted.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public bool? isDeleted { get; set; }
        }

        public class LatestScanSummaryEntity
        {
            public long scanSummaryId { get; set; }
            /// <summary>
            /// Starts as an empty string, not null, so the JSON carries "" when no GUID is mapped.
            /// </summary>
            public string scanSummaryGuid { get; set; } = string.Empty;
            public short status { get; set; }
            public int matchedAgentCount { get; set; }
            public int submitTime { get; set; }
            public int finishTime { get; set; }
        }

        public class ScanCriteriaEntity
        {
            public long criteriaId { get; set; }
            public string criteriaName { get; set; }
            public string criteriaContent { get; set; }
        }

        /// <summary>
        /// Null after the unpaged constructor, so the pagination key is left out of the JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Pagination pagination { get; set; }
        public List<ScanScheduleEntity> scanScheduleEntity { get; set; } = new List<ScanScheduleEntity>();

        public ShowScanScheduleListResultDataResponseJson(List<ParmDictionary> scanScheduleDicList, int offset, int limit, int totalCount, int enableCount = 0)
        {
            foreach (var scanScheduleDic in scanScheduleDicList)
            {
                var scanScheduleEntity = GetObject<ScanScheduleEntity>(scanScheduleDic.Parms);
                // Set after GetObject, so the endpointType value wins over any specificAgentType
                // key in the dictionary.
                scanScheduleEntity.specificAgentType = scanScheduleDic.GetInt("endpointType");
                // Each schedule dictionary is expected to carry both nested entries; their Parms
                // is read directly from GetParmDictionary.
                scanScheduleEntity.scanCriteriaEntity = GetObject<ScanCriteriaEntity>(scanScheduleDic.GetParmDictionary("scanCriteriaEntity").Parms);
                scanScheduleEntity.latestScanSummaryEntity = GetObject<LatestScanSummaryEntity>(scanScheduleDic.GetParmDictionary("latestScanSummaryEntity").Parms);

                this.scanScheduleEntity.Add(scanScheduleEntity);
            }

            // Example: offset 20, limit 10, totalCount 57 and enableCount 3 give pagination
            // {offset:20, limit:10, total:57, totalEnable:3}.
            this.pagination = new Pagination();
            this.pagination.offset = offset;
            this.pagination.limit = limit;
            this.pagination.total = totalCount;
            this.pagination.totalEnable = enableCount;
        }

        /// <summary>
        /// Unpaged variant: no latestScanSummaryEntity, no endpointType copy and no pagination. The
        /// summary and pagination are therefore omitted, and specificAgentType comes only from a
        /// matching key, or 0.
        /// </summary>
        public ShowScanScheduleListResultDataResponseJson(List<ParmDictionary> scanScheduleDicList)
        {
            foreach (var scanScheduleDic in scanScheduleDicList)
            {
                var scanScheduleEntity = GetObject<ScanScheduleEntity>(scanScheduleDic.Parms);
                scanScheduleEntity.scanCriteriaEntity = GetObject<ScanCriteriaEntity>(scanScheduleDic.GetParmDictionary("scanCriteriaEntity").Parms);

                this.scanScheduleEntity.Add(scanScheduleEntity);
            }
        }
    }
}
