/*
 * Holds the performance counter category and counter names used by the installer. They are loaded
 * from the resource table through ResourceHelper, keyed by the ResourceKey constants. The static
 * constructor fills all seven names on first use of the class, and a key missing from the
 * resources leaves its name null.
 */
using System;
using System.Text;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    class PerfCounter
    {
        public static readonly String CategoryLogPerformance;

        public static readonly String NameOfLogDequeueRate;

        public static readonly String NameOfLogProcessRate;

        public static readonly String NameOfAvgLogProcessTime;

        public static readonly String NameOfAvgLogProcessTimeBase;

        public static readonly String CategoryLogProcessor;

        public static readonly String NameOfSqlConnectionCount;

        static PerfCounter()
        {
            CategoryLogPerformance = ResourceHelper.GetString(ResourceKey.LogPerformanceCategory);
            NameOfLogDequeueRate = ResourceHelper.GetString(ResourceKey.NameOfLogDequeueRate);
            NameOfLogProcessRate = ResourceHelper.GetString(ResourceKey.NameOfLogProcessRate);
            NameOfAvgLogProcessTime = ResourceHelper.GetString(ResourceKey.NameOfAvgLogProcessTime);
            NameOfAvgLogProcessTimeBase = ResourceHelper.GetString(ResourceKey.NameOfAvgLogProcessTimeBase);
            CategoryLogProcessor = ResourceHelper.GetString(ResourceKey.LogProcessorCategory);
            NameOfSqlConnectionCount = ResourceHelper.GetString(ResourceKey.NameOfSqlConnectionCount);
        }
    }
}
