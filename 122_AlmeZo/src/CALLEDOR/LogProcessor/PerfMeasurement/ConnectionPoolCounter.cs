/*
 * Tracks the number of SQL connections in use in a writable performance counter with no instance
 * name. Construction resets it to zero, OnConnectionAcquired adds one and OnConnectionReleased
 * takes one away, so the value stays right only when each acquire is matched by a release. If the
 * counter cannot be created it stays null, and both handlers then do nothing.
 */
using System;
using System.Diagnostics;
using AlmeZo.CALLEDOR.Utilities;

namespace AlmeZo.CALLEDOR.LogProcessor.PerfMeasurement
{
    class ConnectionPoolCounter
    {
        private PerformanceCounter m_counter;

        public ConnectionPoolCounter()
        {
            try
            {
                m_counter = new PerformanceCounter(
                    PerfCounter.CategoryLogProcessor,
                    PerfCounter.NameOfSqlConnectionCount,
                    string.Empty,
                    false);

                m_counter.RawValue = 0;
            }
            catch (Exception e)
            {
                m_counter = null;
                Logger.Instance.Warn("Unable to create counter: " + PerfCounter.NameOfSqlConnectionCount, e);
            }
        }

        #region event handlers

        public void OnConnectionAcquired(object sender)
        {
            try
            {
                if (m_counter != null)
                {
                    m_counter.Increment();
                }
            }
            catch (Exception e)
            {
                // Reached only when the counter exists, because a null counter skips the update
                // inside the try.
                Logger.Instance.Warn("Unable to update performance counter: " + m_counter.ToString(), e);
            }
        }

        public void OnConnectionReleased(object sender)
        {
            try
            {
                if (m_counter != null)
                {
                    m_counter.Decrement();
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Warn("Unable to update performance counter: " + m_counter.ToString(), e);
            }
        }

        #endregion
    }//end of class
}//end of namespace
