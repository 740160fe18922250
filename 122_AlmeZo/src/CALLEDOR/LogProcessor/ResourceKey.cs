/*
 * Resource table keys for the performance counter names, passed to ResourceHelper.GetString by
 * PerfCounter.
 */
using System;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    class ResourceKey
    {
        /// <summary>
        /// The key text differs from the constant's name here, so the resources must use
        /// "PerfCounterCategory".
        /// </summary>
        public const String LogPerformanceCategory = "PerfCounterCategory";

        public const String NameOfLogDequeueRate = "NameOfLogDequeueRate";
        
        public const String NameOfLogProcessRate = "NameOfLogProcessRate";

        public const String NameOfAvgLogProcessTime = "NameOfAvgLogProcessTime";

        public const String NameOfAvgLogProcessTimeBase = "NameOfAvgLogProcessTimeBase";

        public const String LogProcessorCategory = "LogProcessorCategory";

        public const String NameOfSqlConnectionCount = "NameOfSqlConnectionCount";
    }
}
