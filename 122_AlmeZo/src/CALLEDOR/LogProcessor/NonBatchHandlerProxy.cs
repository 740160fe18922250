/*
 * Wraps a NonBatchHandler so that it is built on the first message, and times each call. The lock
 * lets only one thread create the inner handler; if construction throws, m_handler stays null and
 * the next message tries again. OnMessageProcessed reports the message and elapsed time after
 * every call.
 */
using System;
using System.Diagnostics;
using System.Messaging;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    public class NonBatchHandlerProxy : IMQMessageHandler
    {
        private NonBatchHandler m_handler;
        private string m_logMetaFile;
        private LogSignature m_logSignature;

        public delegate void ProcessedEventHandler(
            object sender,
            System.Messaging.Message msg,
            long ticks);
        public event ProcessedEventHandler OnMessageProcessed;

        private object m_lock = new object();


        public NonBatchHandlerProxy(string logMetaFile, LogSignature logSignature)
        {
            if (logMetaFile == null
                || logSignature == null)
            {
                throw new ArgumentNullException();
            }
            m_logMetaFile = logMetaFile;
            m_logSignature = logSignature;
        }

        public void HandleMessage(System.Messaging.Message msg, object state)
        {
            if (state == null)
            {
                throw new ArgumentNullException("state is null");
            }

            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                IAutoConn connection = (IAutoConn)state;

                lock (m_lock)
                {
                    if (m_handler == null)
                    {
                        m_handler = new NonBatchHandler(m_logMetaFile, m_logSignature);
                    }
                }
                // The inner handler is called outside the lock, so messages on different threads
                // run through it concurrently.
                m_handler.HandleMessage(msg, connection);
            }
            catch (Exception)
            {       
                throw;
            }
            finally
            {
                sw.Stop();
                // Raised from finally, so it fires on failure too; ElapsedTicks counts Stopwatch
                // ticks at Stopwatch.Frequency, not 100 ns TimeSpan ticks.
                RaiseMessageProcessedEvent(this, msg, sw.ElapsedTicks);
            }
        }

        private void RaiseMessageProcessedEvent(
            object sender,
            System.Messaging.Message msg,
            long ticks)
        {
            if (this.OnMessageProcessed != null)
            {
                OnMessageProcessed(sender, msg, ticks);
            }
        }

    }
}
