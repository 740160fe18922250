/*
 * Counts logs taken from the queue in a writable performance counter for the given instance name.
 * OnLogDequeued adds one for each completed message receive, and OnBatchLogDequeued adds the batch
 * size. The counter is reset to zero when created; if creation fails it stays null and updates are
 * skipped.
 */
using System;
using System.Diagnostics;
using System.Messaging;
using AlmeZo.CALLEDOR.Utilities;

namespace AlmeZo.CALLEDOR.LogProcessor.PerfMeasurement
{
    class LogDequeueCounter
    {
        private PerformanceCounter m_counter;

        public LogDequeueCounter(string instanceName)
        {
            try
            {
                m_counter = new PerformanceCounter(
                    PerfCounter.CategoryLogPerformance,
                    PerfCounter.NameOfLogDequeueRate,
                    instanceName,
                    false);

                m_counter.RawValue = 0;
            }
            catch (Exception e)
            {
                Logger.Instance.Warn("Unable to create counter: " + PerfCounter.NameOfLogDequeueRate + " " + instanceName, e);
                m_counter = null;
            }
        }

        #region event handlers

        public void OnLogDequeued(object sender, ReceiveCompletedEventArgs e)
        {
            updateCounter(1);
        }

        public void OnBatchLogDequeued(object sender, int count)
        {
            updateCounter(count);
        }

        #endregion

        private void updateCounter(int count)
        {
            try
            {
                if (m_counter != null)
                {
                    // IncrementBy applies the count as given, so a batch count of zero leaves the
                    // value unchanged.
                    m_counter.IncrementBy(count);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Warn("Unable to update performance counter: " + m_counter.ToString(), e);
            }
        }
    }//end of class
}//end of namespace
