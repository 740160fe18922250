/*
 * Records log processing for one named instance in three writable performance counters: a rate
 * counter, an average-time counter and its base. Each processed message or batch adds the log
 * count to the rate and base counters and the elapsed ticks to the time counter, so the ratio of
 * time to base is ticks per log. All three are reset to zero on creation. If any of them fails to
 * be created, all are set to null and updates stop.
 */
using System;
using System.Diagnostics;
using System.Messaging;
using AlmeZo.CALLEDOR.Utilities;

namespace AlmeZo.CALLEDOR.LogProcessor.PerfMeasurement
{
    /// <summary>
    /// maintain counters on processing logs
    /// </summary>
    class LogProcessCounter
    {
        PerformanceCounter m_rateCounter;
        PerformanceCounter m_avgTimeCounter;
        PerformanceCounter m_avgTimeBase;
        string m_logName;

        public LogProcessCounter(string instanceName)
        {
            // The name selects the counter instance, so a null name is rejected before any counter
            // is created.
            if (instanceName == null)
                throw new ArgumentNullException();

            try
            {
                m_logName = instanceName;
                m_rateCounter = new PerformanceCounter(
                    PerfCounter.CategoryLogPerformance,
                    PerfCounter.NameOfLogProcessRate,
                    instanceName,
                    false);
                m_avgTimeCounter = new PerformanceCounter(
                    PerfCounter.CategoryLogPerformance,
                    PerfCounter.NameOfAvgLogProcessTime,
                    instanceName,
                    false);
                m_avgTimeBase = new PerformanceCounter(
                    PerfCounter.CategoryLogPerformance,
                    PerfCounter.NameOfAvgLogProcessTimeBase,
                    instanceName,
                    false);

                m_avgTimeBase.RawValue = m_avgTimeCounter.RawValue = 
                m_rateCounter.RawValue = 0;
            }
            catch (Exception e)
            {
                m_rateCounter = m_avgTimeCounter = m_avgTimeBase = null;
                Logger.Instance.Warn("Unable to create log process counters for " + instanceName, e);
            }
        }

        #region event handlers

        public void OnLogProcessed(object sender, Message msg, long ticks)
        {
            updateCounter(ticks, 1);
        }

        /// <summary>
        /// For a batch of 4 logs taking 200 ticks, the rate and base counters each gain 4 and the
        /// time counter gains 200, a mean of 50 ticks per log.
        /// </summary>
        private void updateCounter(long ticks, int count)
        {
            try
            {
                if (m_rateCounter != null && m_avgTimeCounter != null && m_avgTimeBase != null)
                {
                    m_rateCounter.IncrementBy(count);
                    m_avgTimeCounter.IncrementBy(ticks);
                    m_avgTimeBase.IncrementBy(count);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Warn("Unable to update performance counter for " + m_logName, e);
            }
        }

        public void OnBatchLogProcessed(object sender, int count, long ticks)
        {
            updateCounter(ticks, count);
        }

        #endregion
    }//end of class
}//end of namespace
