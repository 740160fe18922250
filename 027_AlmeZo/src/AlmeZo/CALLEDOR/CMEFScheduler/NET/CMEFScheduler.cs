/*
 * Runs the scheduling service. The constructor opens or creates a private message queue, waits for
 * the database, builds the job engine and loads the job table once; Start then runs the engine and
 * a timer. On each tick the timer drains the queue, and any non-empty message triggers another
 * ScheduleTaskMonitor.Poll, so a change to the job table is picked up only after something posts
 * to the queue. ConnectionPoolSingleton supplies the pool shared by the scheduler, the job engine
 * and the monitor.
 */
using System;
using System.Messaging;
using System.Reflection;
using System.Threading;
using System.Timers;
using NCrontab;
using AlmeZo.CALLEDOR.JobEngine;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.DB;
using Timer = System.Timers.Timer;

namespace AlmeZo.CALLEDOR.CMEFScheduler.NET
{
    internal class CMEFScheduler
    {
        /// <summary>
        /// Local private queue that the scheduler only reads; any message counts as a signal that
        /// the job table changed.
        /// </summary>
        private readonly string m_strSchedulerMQPath = ".\\Private$\\CALLEDOR_CMEF_Scheduler";
        private readonly CALLEDORJobEngine _jobEngine;
        private readonly TmConnectionPool _connPool;
        private readonly Timer _pollTimer = new Timer();
        private MessageQueue m_SchedulerMQ;
        private readonly ScheduleTaskMonitor _scheduleMonitor;

        public CMEFScheduler(int nPollTimerInterval)
        {
            if (MessageQueue.Exists(m_strSchedulerMQPath))
            {
                m_SchedulerMQ = new MessageQueue(m_strSchedulerMQPath);
            }
            else
            {
                m_SchedulerMQ = MessageQueue.Create(m_strSchedulerMQPath);
                // Mono's System.Messaging (over RabbitMQ) has no queue ACLs: SetPermissions throws NotImplementedException there.
                try { m_SchedulerMQ.SetPermissions("Everyone", MessageQueueAccessRights.FullControl, 
                    AccessControlEntryType.Allow); } catch (NotImplementedException) { }
            }

            // Message bodies are read as XML-serialized strings; IsDynamicScheduleChanged only
            // checks whether the text is empty.
            m_SchedulerMQ.Formatter = new XmlMessageFormatter(new Type[] { typeof(string) });

            _connPool = ConnectionPoolSingleton.Instance().ConnPool;
            // Blocks for up to about 45 seconds while the database is unreachable, then continues
            // regardless.
            TryConnectDatabase(_connPool);

            _jobEngine = new CALLEDORJobEngine("CMEFSchedulerSetting.xml", _connPool,
                Assembly.GetExecutingAssembly(), Logger.Instance);
            _scheduleMonitor = new ScheduleTaskMonitor(_connPool, _jobEngine);
            // The initial poll loads every existing job before the timer or the engine is started.
            _scheduleMonitor.Poll();
            _pollTimer.Elapsed += PollTimerCallback;
            // System.Timers.Timer repeats by default, so after Start the callback fires every
            // interval on a thread-pool thread; the setting's default of 30000 ms gives one check
            // every 30 seconds.
            _pollTimer.Interval = nPollTimerInterval;            
        }

        private void PollTimerCallback(object sender, ElapsedEventArgs e)
        {
            if (IsDynamicScheduleChanged())
            {
                _scheduleMonitor.Poll();
            }
        }

        public void Stop()
        {
            _pollTimer.Stop();
            _jobEngine.Stop();
        }

        public void Start()
        {
            _pollTimer.Start();
            _jobEngine.Start();
        }

        private static void TryConnectDatabase(TmConnectionPool connPool)
        {
            var tryCount = 0;

            // Pre-incrementing against 10 gives at most nine attempts (tryCount 1 to 9), with a
            // five-second sleep after each failure; the loop then ends without throwing.
            while (++tryCount < 10)
            {
                try
                {
                    // Opening and disposing one connection is the probe; success breaks out of the
                    // loop.
                    using (connPool.GetConnection()) { }
                }
                catch (Exception)
                {
                    Thread.Sleep(5000);
                    continue;
                }

                break;
            }
        }

        private bool IsDynamicScheduleChanged()
        {
            var bChanged = false;
                
            try
            {
                string Body = String.Empty;
                try
                {
                    // A zero timeout makes Receive return at once, and an empty queue surfaces as
                    // an IOTimeout exception rather than a blocking wait.
                    Body = m_SchedulerMQ.Receive(new TimeSpan(0, 0, 0)).Body.ToString();
                }
                catch (MessageQueueException ex)
                {
                    Body = String.Empty;
                    if (ex.MessageQueueErrorCode != MessageQueueErrorCode.IOTimeout)
					{
                        throw;
					}
                }
                
                if (!string.IsNullOrEmpty(Body))
                {
                    bChanged = true;
                    // Drains every queued message so several notifications cause only one Poll.
                    // With three messages queued, the first sets bChanged, the loop takes the
                    // second and third, and the next IOTimeout empties Body and ends the loop.
                    while (!string.IsNullOrEmpty(Body))
                    {
                        try
                        {
                            Body = m_SchedulerMQ.Receive(new TimeSpan(0, 0, 0)).Body.ToString();
                        }
                        catch (MessageQueueException ex)
                        {
                            Body = String.Empty;
                            if (ex.MessageQueueErrorCode != MessageQueueErrorCode.IOTimeout)
                            {
                                throw;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.ErrorFormat("IsDynamicScheduleChanged() Exception={0}", e.ToString());
                // Any other queue error is logged and reported as no change, so the timer tries
                // again on the next tick.
                bChanged = false;
            }
            
            if (bChanged)
            {
                Logger.Instance.DebugFormat("<<< IsDynamicScheduleChanged() bChanged={0}", bChanged);
            }

            return bChanged;
        }
    }
    
    internal class ConnectionPoolSingleton
    {
        private readonly TmConnectionPool connPool_;
        private static ConnectionPoolSingleton s_connPool;

        public ConnectionPoolSingleton()
        {
            // Pool limits come from the registry and fall back to 10, 200 and 50; the int casts
            // need the values stored as 32-bit integers.
            int poolMin = (int)CALLEDORRegistry.GetValue("\\Package\\CALLEDOR\\CMEFScheduler", "DbPoolMin", 10);
            int poolMax = (int)CALLEDORRegistry.GetValue("\\Package\\CALLEDOR\\CMEFScheduler", "DbPoolMax", 200);
            int maxTimeout = (int)CALLEDORRegistry.GetValue("\\Package\\CALLEDOR\\CMEFScheduler", "DbPoolMaxTimeout", 50);

            Logger.Instance.Debug(string.Format(
                "WEB_APP_VIRTUAL_PATH : [{0}], " +
                "SYSTEM_DATABASE_CONNECTION_STRING : [{1}]",
                "/WebApp",
                "db_CMConnectionString"));
            IConnectionString connectionString = new SystemConnectionStrings(
                "/WebApp",
                "db_CMConnectionString");
            Logger.Instance.Debug(string.Format("ConnectionString : [{0}]", connectionString));
            connPool_ = new TmConnectionPool(poolMax, poolMin, maxTimeout, connectionString);
        }

        public TmConnectionPool ConnPool
        {
            get { return connPool_; }
        }

        public static ConnectionPoolSingleton Instance()
        {
            // Created on the first call and returned unchanged afterwards, so every caller shares
            // one pool.
            if (s_connPool == null)
            {
                Logger.Instance.Info("connection pool is empty, ready to re-create one");
                s_connPool = new ConnectionPoolSingleton();
            }
            else
            {
                Logger.Instance.Info("connection pool is not empty!");
            }

            return s_connPool;
        }
    }
}
