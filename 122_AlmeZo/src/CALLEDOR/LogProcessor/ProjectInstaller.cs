/*
 * Registers this service's Windows performance counter categories when the assembly is installed.
 * The RunInstaller attribute lets install tools find the class. Its constructor adds one
 * PerformanceCounterInstaller per category, with category and counter names taken from
 * PerfCounter. Log performance counters are multi-instance, the SQL connection counter is
 * single-instance, and all help texts are empty.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            // Designer set-up runs first, then the two counter installers are appended to
            // Installers.
            InitializeComponent();

            AddLogPerformanceCounters();
            AddLogProcessorCounters();
        }

        private void AddLogProcessorCounters()
        {
            System.Diagnostics.PerformanceCounterInstaller performanceCounterInstaller1 = new System.Diagnostics.PerformanceCounterInstaller();
            performanceCounterInstaller1.CategoryName = PerfCounter.CategoryLogProcessor;
            performanceCounterInstaller1.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.SingleInstance;

            // NumberOfItems32 shows the latest raw value, so the count is set directly rather than
            // rated or averaged.
            performanceCounterInstaller1.Counters.Add(
                    new System.Diagnostics.CounterCreationData(
                        PerfCounter.NameOfSqlConnectionCount, "",
                        System.Diagnostics.PerformanceCounterType.NumberOfItems32));
            this.Installers.Add(performanceCounterInstaller1);
        }

        private void AddLogPerformanceCounters()
        {
            System.Diagnostics.PerformanceCounterInstaller performanceCounterInstaller1 = new System.Diagnostics.PerformanceCounterInstaller();
            performanceCounterInstaller1.CategoryName = PerfCounter.CategoryLogPerformance;
            performanceCounterInstaller1.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.MultiInstance;

            // RateOfCountsPerSecond32 shows increments per second between samples: 50 increments
            // over a 1 s interval reads as 50.
            performanceCounterInstaller1.Counters.Add(
                    new System.Diagnostics.CounterCreationData(
                        PerfCounter.NameOfLogDequeueRate, "", 
                        System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond32));

            performanceCounterInstaller1.Counters.Add(
                new System.Diagnostics.CounterCreationData(
                    PerfCounter.NameOfLogProcessRate, "",
                    System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond32));

            performanceCounterInstaller1.Counters.Add(
                new System.Diagnostics.CounterCreationData(
                    PerfCounter.NameOfAvgLogProcessTime, "",
                    System.Diagnostics.PerformanceCounterType.AverageTimer32));

            // An AverageTimer32 counter needs its AverageBase counter added directly after it, so
            // these two must stay adjacent and in this order.
            performanceCounterInstaller1.Counters.Add(
                new System.Diagnostics.CounterCreationData(
                    PerfCounter.NameOfAvgLogProcessTimeBase, "",
                    System.Diagnostics.PerformanceCounterType.AverageBase));
            this.Installers.Add(performanceCounterInstaller1);
        }
    }
}
