/*
 * Breaks a scan's agents down by result state (safe, risk, pending, timeout, none, processing,
 * error, abort and connection failure), with one nullable count per state.
 */
using Newtonsoft.Json;
using System;

namespace Core.Common.CommonDefinition.Response
{
    public class ScanSummaryEntityProgressInfo
    {
        /// <summary>
        /// Each count is nullable, so a state that the source did not report stays null rather than
        /// 0 after deserialization.
        /// </summary>
        [JsonProperty(Order = 1)]
        public Int32? safeCount { get; set; }

        [JsonProperty(Order = 2)]
        public Int32? riskCount { get; set; }

        [JsonProperty(Order = 3)]
        public Int32? pendingCount { get; set; }

        [JsonProperty(Order = 4)]
        public Int32? timeoutCount { get; set; }

        [JsonProperty(Order = 5)]
        public Int32? noneCount { get; set; }

        [JsonProperty(Order = 6)]
        public Int32? processingCount { get; set; }

        [JsonProperty(Order = 7)]
        public Int32? errorCount { get; set; }

        [JsonProperty(Order = 8)]
        public Int32? abortCount { get; set; }

        [JsonProperty(Order = 9)]
        public Int32? connectionFailCount { get; set; }
    }
}
