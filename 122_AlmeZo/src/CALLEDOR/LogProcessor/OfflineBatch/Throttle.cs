/*
 * Decides whether offline batch work may run by adding up the message counts of two static queue
 * collections and comparing the total with a limit. SetQueues must be called before
 * CanGoOnOfflineBatch.
 */
using System;
using System.Collections.ObjectModel;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    class Throttle
    {
        static Collection<CALLEDORQueue> s_batchQueues = null;

        static Collection<CALLEDORQueue> s_nonBatchQueues = null;

        // Can go offline batch processing if amount of messages in non/batch queues are less than this value
        static int s_limit = 10000;

        public static void SetQueues(Collection<CALLEDORQueue> batchQueues, Collection<CALLEDORQueue> nonBatchQueues)
        {
            // Only null is rejected; empty collections are accepted and count as zero messages.
            if (batchQueues == null || nonBatchQueues == null) throw new ArgumentNullException();

            s_batchQueues = batchQueues;
            s_nonBatchQueues = nonBatchQueues;
        }

        public static void SetThrottleLimit(int throttleLimit)
        {
            if (throttleLimit < 0) throw new ArgumentOutOfRangeException("limit must not be negative.");

            s_limit = throttleLimit;
        }

        /// <summary>
        /// Any error while counting is logged and treated as not busy, so batch work goes ahead.
        /// That includes the error from null collections when SetQueues has not been called.
        /// </summary>
        public bool CanGoOnOfflineBatch()
        {
            try
            {
                return !IsServerBusy();
            }
            catch (Exception e)
            {
                Logger.Instance.Warn("Unable to determine if TMCM can go on offline batch processing. Assume ture.", e);

                return true;
            }
        }

        // Checks number of messages in queues to decide if TMCM is busy.
        private bool IsServerBusy()
        {
            int iTotalMsgs = 0;
            foreach (CALLEDORQueue ipm in s_batchQueues)
            {
                // Don't count status 15 queue
                if (ipm.QueueName != "TMCM_status15Queue")
                    iTotalMsgs += ipm.GetCount();
            }
            foreach (CALLEDORQueue ipm in s_nonBatchQueues)
            {
                iTotalMsgs += ipm.GetCount();
            }

            // Busy only when the total is strictly above the limit. With the default 10000, a
            // total of exactly 10000 still allows batch work, while a limit of 0 blocks it once
            // any message is queued.
            if (iTotalMsgs > s_limit)
                return true;
            else
                return false;
        }
    }
}
