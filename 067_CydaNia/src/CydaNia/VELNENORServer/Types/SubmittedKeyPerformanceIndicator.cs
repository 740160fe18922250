/*
 * One submitted KPI; thresholds and timestamps are nullable and may be null, while ShowSignal and
 * IsCriteriaChange default to false. KPIDetail types carry a field of the same SubmittedKPIIndex
 * name.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class SubmittedKeyPerformanceIndicator
    {
        public int SubmittedKPIIndex;
        public int EnterpriseIndex;
        public int WidgetId;
        public int KPITag;
        public string KPIParameters;
        public bool ShowSignal;
        public int? WarningThreshold;
        public int? CritialThreshold;
        public DateTime? SubmittedTimestamp;
        public DateTime? ModTimestamp;
        public bool IsCriteriaChange;
    }
}
