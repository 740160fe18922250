/*
 * Manages the service's local message queues. CALLEDORInfo holds a process-wide GUID that must be
 * set with SetGUID before it is read. CALLEDORQueueInfo reads queue names from the rule file's
 * BatchQueue and NonBatchQueue elements and builds one CALLEDORQueue per name without opening it.
 * Open must be called on a CALLEDORQueue before BatchReadMax, GetCount or MessageQueue are used.
 * Open creates a missing local private queue, opens it for receiving and sets access rights, and
 * BatchReadMax then drains up to a given number of messages and raises OnBatchRead.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Collections.ObjectModel;
using System.Messaging;
using System.Security.Principal;



namespace AlmeZo.CALLEDOR.LogProcessor
{
	public class CALLEDORInfo
	{
		private static String s_cmGuid;
		public static void SetGUID(string guid)
		{
			if (guid == null)
			{
				throw new ArgumentNullException();
			}
			// Later calls replace the value; reading GUID before any call throws
			// InvalidOperationException instead of returning null.
			s_cmGuid = guid;
		}
		public static string GUID
		{
			get
			{
				if (s_cmGuid == null)
				{
					throw new InvalidOperationException("SetGUID() is not yet called.");
				}
				return s_cmGuid;
			}
		}
	}

    public class CALLEDORQueueInfo
    {
        readonly private List<CALLEDORQueue> m_batchQueues = new List<CALLEDORQueue>();
        readonly private List<CALLEDORQueue> m_nonBatchQueues = new List<CALLEDORQueue>();
        

        public CALLEDORQueueInfo(string filename)
		{
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the file are not fetched while
            // loading.
            doc.XmlResolver = null;

            doc.Load(filename);
            XPathNavigator nav = doc.CreateNavigator();

            XPathNodeIterator batchQueueIter = nav.Select("/LogProcessingRule/Queues/BatchQueue");
            while (batchQueueIter.MoveNext())
            {
                // Value is the element's text, so <BatchQueue>Logs</BatchQueue> yields a queue
                // named "Logs" with path ".\private$\Logs".
                m_batchQueues.Add(new CALLEDORQueue(batchQueueIter.Current.Value));
            }

            XPathNodeIterator nonBatchIter = nav.Select("/LogProcessingRule/Queues/NonBatchQueue");
            while (nonBatchIter.MoveNext())
            {
                m_nonBatchQueues.Add(new CALLEDORQueue(nonBatchIter.Current.Value));
            }
        }

        public Collection<CALLEDORQueue> BatchQueues
        {
            get
            {
                // Each read returns a new Collection that wraps the same private list.
                return new Collection<CALLEDORQueue>(m_batchQueues);
            }
        }

        public Collection<CALLEDORQueue> NonBatchQueues
        {
            get
            {
                return new Collection<CALLEDORQueue>(m_nonBatchQueues);
            }
        }
    }

    public class CALLEDORQueue : IDisposable
    {
        /// <summary>
        /// MSMQ path prefix for a private queue on the local machine.
        /// </summary>
        readonly private string PRIVATE_HEADER = ".\\private$\\";

        readonly private string m_queueName;
        readonly private string m_path;
        private MessageQueue m_msgQueue;

        public CALLEDORQueue(string queueName)
        {
            if (queueName == null)
            {
                throw new ArgumentNullException();
            }

            m_queueName = queueName;
            m_path = PRIVATE_HEADER + queueName;
        }

        #region Events
        public event BatchEventHandler OnBatchRead;
        public event BatchProcessedEventHandler OnBatchProcessed;
        #endregion

        #region Methods
        public CALLEDOR.LogProcessor.MessageCollection BatchReadMax(int maxCount)
        {
            // The collection receives RaiseBatchProcessedEvent as its callback; that is the only
            // route by which OnBatchProcessed fires from this class.
            CALLEDOR.LogProcessor.MessageCollection mqc = new MessageCollection(
                new BatchProcessedEventHandler(RaiseBatchProcessedEvent)
                );
            int i = 0;
            try
            {
                // Reads m_msgQueue directly, so Open must have run first. Each Receive waits up to
                // 100 ms. With maxCount 10 and 3 messages waiting, the fourth Receive times out, i
                // stays 3 and OnBatchRead gets 3. A maxCount of zero or less reads nothing and
                // returns an empty collection.
                for (i = 0; i < maxCount; ++i)
                {
                    
                    // Mono's System.Messaging (over RabbitMQ) delivers nothing within a zero timeout
                    mqc.Add(m_msgQueue.Receive(TimeSpan.FromMilliseconds(100)));
                }
            }
            catch (MessageQueueException mqe)
            {
                // Mono's System.Messaging reports an empty queue as Generic "No Message Available"
                if (mqe.MessageQueueErrorCode != MessageQueueErrorCode.IOTimeout && mqe.Message != "No Message Available")
                {
                    // Any other queue error propagates to the caller without raising OnBatchRead.
                    throw;                    
                }
                // TIMEOUT just means queue is emtpy. It's normal.           
            }

            // The event fires only when at least one message was received.
            if (i > 0)
            {
                RaiseBatchReadEvent(this, i);
            }

            return mqc;
        }
        public string QueueName
        {
            get
            {
                return m_queueName;
            }
        }
        public string Path
        {
            get
            {
                return m_path;
            }
        }
        public MessageQueue MessageQueue
        {
            get
            {
                if (m_msgQueue == null)
                {
                    throw new Exception("Open() hasn't been called.");
                }
                return m_msgQueue;
            }
        }
        public int GetCount()
        {
            if (m_msgQueue == null)
            {
                throw new Exception("Open hasn't been called.");
            }
            // The enumerator walks the queue without removing messages, so counting costs one step
            // per message, and the result can change while others send or receive.
            MessageEnumerator menum = m_msgQueue.GetMessageEnumerator2();
            int count = 0;
            while (menum.MoveNext())
            {
                count++;
            }
            return count;
        }

        public void Dispose()
        {
            if (m_msgQueue != null)
            {
                m_msgQueue.Close();
            }
        }
        #endregion

        #region delegations for public event
        private void RaiseBatchReadEvent(object sender, int count)
        {
            if (OnBatchRead != null)
            {
                OnBatchRead(this, count);
            }
        }
        private void RaiseBatchProcessedEvent(object sender, int count, long ticks)
        {
            if (OnBatchProcessed != null)
            {
                OnBatchProcessed(this, count, ticks);
            }
        }

        #endregion
        public void Open(bool forceResetMSMQPermissions)
        {
            Logger.Instance.DebugFormat("Open queue {0}, forceResetMSMQPermissions = {1}.", m_path, forceResetMSMQPermissions);
            bool newCreated = false;
            // A newly created queue always gets the permission set below, even when
            // forceResetMSMQPermissions is false.
            if (!MessageQueue.Exists(m_path))
            {
                Logger.Instance.DebugFormat("The queue {0} doesn't exist, create it!", m_path);
                MessageQueue.Create(m_path);

                newCreated = true;
            }

            m_msgQueue = new MessageQueue(m_path, QueueAccessMode.Receive);
            // Asks the queue to fill in ArrivedTime on messages it returns.
            m_msgQueue.MessageReadPropertyFilter.ArrivedTime = true;

            if (newCreated || forceResetMSMQPermissions)
            {
                
                Logger.Instance.DebugFormat("Reset permissions for queue {0}.", m_path);
                // Microsoft said move message queue under "Local path" is not supported. 
                // So this well-known sid is ok because we get queue using name via http.
                //
                SetPermission(m_msgQueue, WellKnownSidType.BuiltinAdministratorsSid, MessageQueueAccessRights.FullControl);
                SetPermission(m_msgQueue, WellKnownSidType.ServiceSid, MessageQueueAccessRights.FullControl);
                // Anonymous and network callers get write access only, so remote senders can
                // enqueue but not read; administrators and services get full control.
                SetPermission(m_msgQueue, WellKnownSidType.AnonymousSid, MessageQueueAccessRights.WriteMessage);
                SetPermission(m_msgQueue, WellKnownSidType.NetworkSid, MessageQueueAccessRights.WriteMessage);
                SetPermission(m_msgQueue, "IUSR", MessageQueueAccessRights.WriteMessage);
            }
        }

        private static void SetPermission(MessageQueue mq,
            WellKnownSidType wellKnownSid, MessageQueueAccessRights rights)
        {
            // http://msdn.microsoft.com/en-us/library/windows/desktop/bb242503%28v=vs.85%29.aspx
            // http://technet.microsoft.com/en-us/library/aa382271.aspx
            try
            {
                // Translating the well-known SID gives the account name string that SetPermissions
                // takes; failures other than NotImplementedException propagate out of Open.
                IdentityReference account = new SecurityIdentifier(
                    wellKnownSid, null).Translate(typeof(NTAccount));

                mq.SetPermissions(account.Value, rights);
            }
            catch (NotImplementedException)
            {
                // Mono's System.Messaging has no queue permissions (SetPermissions is not implemented)
            }
        }

        private static void SetPermission(MessageQueue mq,
            string sid, MessageQueueAccessRights rights)
        {
            try
            {
                mq.SetPermissions(sid, rights);
            }
            catch (Exception)
            {
                // Any failure, such as an unknown account name, falls back to granting the same
                // rights to Everyone through WorldSid.
                SetPermission(mq, WellKnownSidType.WorldSid, rights);
            }
        }
    }
}
