/*
 * Outcome of one submitted KPI, with its tag, parameters, signal flag, thresholds and measures.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class KPIResult
    {
        public int SubmittedKPIIndex;
        public int EnterpriseIndex;
        public int KPITag;
        public String KPIParameters;
        public Boolean ShowSignal;
        /// <summary>
        /// Thresholds and measures are nullable so a result can omit them, while Status and
        /// ErrorCode always hold a value, zero by default.
        /// </summary>
        public int? WarningThreshold;
        public int? CritialThreshold;
        public int Status;
        public int ErrorCode;
        public int? LastMeasure;
        public int? Measure;
    }
}
