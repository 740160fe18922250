/*
 * Dispatches messages from an asynchronously read queue one at a time. OnMessageReceived is the
 * ReceiveCompleted handler. It ends the pending receive, picks a handler by the message label and
 * takes a database connection from the pool. It hands all three to a RunHandler on the thread
 * pool, then starts the next BeginReceive. RunHandler owns the message and connection from then on
 * and disposes both after the handler returns. NullMQMsgHandler only logs a warning.
 */
using System;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    public class MQOneByOneDispatcher
    {
        readonly private MQMessageHandlerFactory m_factory;
        readonly private IConnectionPool m_dbConnPool;
        public MQOneByOneDispatcher(MQMessageHandlerFactory fac, IConnectionPool connPool)
        {
            m_factory = fac;
            m_dbConnPool = connPool;
        }

        public void OnMessageReceived(object sender, System.Messaging.ReceiveCompletedEventArgs e)
        {
            System.Messaging.MessageQueue mq = null;
            try
            {
                mq = (System.Messaging.MessageQueue)sender;

                // sender is the MessageQueue whose BeginReceive completed; EndReceive collects
                // that receive's message.
                System.Messaging.Message mqMsg = mq.EndReceive(e.AsyncResult);

                IMQMessageHandler handler = m_factory.GetHandler(mqMsg.Label);

                ThreadPool.QueueUserWorkItem(new WaitCallback(
                                  new RunHandler(
                                      mqMsg,
                                      handler,
                                      m_dbConnPool.GetConnection()).Run));
            }
            catch (Exception ex)
            {
                Logger.Instance.Warn("Unable to dispatch a log to a handler", ex);
            }

            // onversation:
            // For high scalability, it's recommanded to NOT read a bunch of logs from a queue once. 
            // If we read N log at once, the memory used would be N * (SIZE OF LOG). 
            // For 100 concurrent connection and 1000 logs, memory requirement would be something we should
            // definitely avoid.
            try
            {
                // Re-arming runs even when dispatch failed, so one bad message does not stop the
                // reader; if BeginReceive itself throws, this queue raises no further events.
                if (mq != null) mq.BeginReceive();
            }
            catch (Exception ex)
            {                
                Logger.Instance.Fatal("Unable to keep reading logs from mq.", ex);                
            }
        }
    }

    class RunHandler
    {
        readonly private System.Messaging.Message m_msg;
        readonly private IMQMessageHandler m_handler;
        readonly private IAutoConn m_dbConn;

        public RunHandler(System.Messaging.Message msg, IMQMessageHandler handler, IAutoConn conn)
        {
            if (msg == null || handler == null || null == conn)
            {
                throw new ArgumentNullException();
            }
            m_msg = msg;
            m_handler = handler;
            m_dbConn = conn;
        }
        public void Run(object state)
        {
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US", true);
                // Each pool thread handles the message under en-US culture, or fr-FR when
                // SQLInfo.g_isFRSQL is set, so number and date formatting follow that flag.
                if (SQLInfo.g_isFRSQL)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR", true);
                }
                using (m_msg)
                {
                    using (m_dbConn)
                    {                        
                        m_handler.HandleMessage(m_msg, m_dbConn);
                    }
                }

            }
            catch (Exception e)
            {
                // Exceptions stop here and are logged with the label, so they do not escape the
                // thread-pool callback.
                Logger.Instance.Error("Unable to handle this message: " + m_msg.Label, e);
            }        
        }
    }
    class NullMQMsgHandler : IMQMessageHandler
    {
        public NullMQMsgHandler()
        {
        }
        #region IMQMessageHandler Members
        public void HandleMessage(System.Messaging.Message msg, object state)
        {
            Logger.Instance.Warn("Received a message not defined in LogMeta.5.5.xml. Ignore it");
        }

        #endregion
    }
}
