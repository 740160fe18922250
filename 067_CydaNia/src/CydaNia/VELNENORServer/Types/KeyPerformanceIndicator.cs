/*
 * Defines a KPI by index and tag, with an active flag and a timestamp.
 */
using System;

namespace CydaNia.VELNENORServer.Types
{
    public class KeyPerformanceIndicator
    {
        public int KPIIndex;
        public int KPITag;
        public bool Active;
        public String ModTimestamp;
    }
}
