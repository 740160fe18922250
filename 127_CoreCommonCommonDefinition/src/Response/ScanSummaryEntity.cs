/*
 * Summarizes one scan: ids, numeric status and scan-type codes, submit and finish times, a nested
 * count of agents per state, a name, agent totals, the servers involved and the creator.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Common.CommonDefinition.Response
{
    public class ScanSummaryEntity
    {
        [JsonProperty(Order = 1)]
        public Int64 scanSummaryId { get; set; }

        [JsonProperty(Order = 2)]
        public String scanSummaryGuid { get; set; }

        [JsonProperty(Order = 3)]
        public Int32 status { get; set; }

        [JsonProperty(Order = 4)]
        public Int32 scanType { get; set; }

        /// <summary>
        /// Times are 32-bit integers, not DateTime, so JSON carries them as plain numbers.
        /// </summary>
        [JsonProperty(Order = 5)]
        public Int32 submitTime { get; set; }

        [JsonProperty(Order = 6)]
        public Int32 finishTime { get; set; }

        [JsonProperty(Order = 7)]
        public Int32 specificAgentType { get; set; }

        [JsonProperty(Order = 8)]
        public ScanSummaryEntityProgressInfo progressInfo { get; set; }

        [JsonProperty(Order = 9)]
        public String name { get; set; }

        /// <summary>
        /// These counts are nullable and may be absent from the payload, so null is distinct from a
        /// real zero.
        /// </summary>
        [JsonProperty(Order = 10)]
        public Int32? agentCount { get; set; }

        [JsonProperty(Order = 11)]
        public Int32? matchedAgentCount { get; set; }

        [JsonProperty(Order = 12)]
        public List<String> serverGuidList { get; set; }

        [JsonProperty(Order = 13)]
        public String creator { get; set; }
    }
}
