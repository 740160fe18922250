/*
 * Hosts the agent's lifetime for the service. The constructor resizes the thread pool, waits for
 * the database and builds a TicAgent. The public methods then start, pause, resume or stop that
 * one shared agent. Stop always sets the field to null, and Start and Resume build a fresh agent
 * when it is null. So after a stop, or a failed start (which calls Stop), the next start rebuilds
 * the agent completely. handleMessage maps IPC commands onto Pause or Resume and turns the outcome
 * into a status code and text.
 */
using log4net;
using System;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.DB;

namespace TicAgent4MDR
{
    internal class MainProcessor
    {
        private readonly ILog m_log = LogManager.GetLogger(typeof(MainProcessor));
        private TicAgent ticAgent;

        public MainProcessor(string dbConnString)
        {
            int maxWorkerThreads = 36;
            int minWorkerThreads = 4;
            int currentMaxWorkerThreads = 0;
            int currentMinWorkerThreads = 0;
            int maxCompletionThreads, minCompletionThreads;
            // The current limits are read only so the completion-port counts can be passed back
            // unchanged; only the worker-thread limits change, to a range of 4 to 36.
            ThreadPool.GetMaxThreads(out currentMaxWorkerThreads, out maxCompletionThreads);
            ThreadPool.GetMinThreads(out currentMinWorkerThreads, out minCompletionThreads);
            ThreadPool.SetMaxThreads(maxWorkerThreads, maxCompletionThreads);
            ThreadPool.SetMinThreads(minWorkerThreads, minCompletionThreads);

            // Startup waits here until a pooled connection opens or the retries run out; nothing
            // is returned, so construction carries on either way.
            TryConnectDatabase(ConnectionPoolSingleton.Instance().ConnPool);
            ticAgent = new TicAgent();
        }

        private static void TryConnectDatabase(TmConnectionPool connPool)
        {
            const int MAX_TRY_TIMES = 10;
            int tried = 0;

            // With pre-increment and < 10, tried takes the values 1 to 9, so there are at most
            // nine attempts. Each failure sleeps 5 s before retrying. After the ninth failure the
            // loop simply ends, for a worst-case wait of about 45 s.
            while (++tried < MAX_TRY_TIMES)
            {
                try
                {
                    // Opening and immediately disposing a connection is the whole test; reaching
                    // break means it worked.
                    using (var conn = connPool.GetConnection())
                    {
                        // connect OK
                    }
                }
                catch (Exception)
                {
                    Thread.Sleep(5000);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Only "check_service_status" does any work; any other name leaves bResult false and
        /// returns 1 with "ERROR". The config object is built and saved outside any try here, so
        /// its exceptions (missing or invalid XML) propagate to the caller.
        /// </summary>
        public int handleMessage(string strCmdName, string strParameter, ref string strResponse)
        {
            bool bResult = false;
            if (strCmdName == "check_service_status")
            {
                var pluginConf = new TICPlugInConfig();
                if (CMUtility.Instance.CheckMDRServiceStatus())
                {
                    pluginConf.MDRServiceStatus = eMDRServiceStatus.enable;
                    m_log.DebugFormat("handleMessage: the MDR service is enabled. Resume TIC agent.");
                    bResult = Resume();
                }
                else
                {
                    pluginConf.MDRServiceStatus = eMDRServiceStatus.disable;
                    m_log.DebugFormat("handleMessage: the MDR service is disabled. Pause TIC agent");
                    bResult = Pause();
                }
                // The new status is written to the XML whether or not Pause or Resume succeeded.
                pluginConf.Save();
            }

            m_log.InfoFormat("handleMessage: the IPC command result = {0}", bResult.ToString());
            if (bResult)
            {
                strResponse = "SUCCESS";
                return 0;
            }

            strResponse = "ERROR";
            return 1;
        }

        /// <summary>
        /// Stops the agent but keeps the instance, then reloads its config so a later Resume starts
        /// from fresh settings. A null agent counts as success.
        /// </summary>
        public bool Pause()
        {
            bool bResult = false;
            try
            {
                if (ticAgent != null)
                {
                    ticAgent.Stop();
                    ticAgent.ReloadConfig();
                }

                bResult = true;
            }
            catch (Exception e)
            {
                bResult = false;
                m_log.FatalFormat("Service pause fail: {0}", e.Message);
                m_log.DebugFormat("StackTrace: {0}", e.StackTrace);
            }
            return bResult;
        }

        /// <summary>
        /// Reuses a paused agent after reloading its config, or builds a new one if an earlier Stop
        /// left the field null.
        /// </summary>
        public bool Resume()
        {
            bool bResult = false;
            try
            {
                if (ticAgent == null)
                    ticAgent = new TicAgent();
                else
                    ticAgent.ReloadConfig();

                ticAgent.Start();
                bResult = true;
            }
            catch (Exception e)
            {
                bResult = false;
                int eventID = (new TicExceptionUnknow()).EVENT_ID;

                if (e is TicException)
                    eventID = ((TicException) e).EVENT_ID;

                // The event ID is put into the log4net thread context so the Fatal entry below
                // carries it. TicException subtypes supply their own ID; any other exception gets
                // the unknown one.
                log4net.ThreadContext.Properties["EventID"] = eventID;
                // Tears down and nulls the half-started agent so the next Start or Resume builds a
                // new one.
                Stop();

                m_log.FatalFormat("Service resume fail: {0}", e.Message);
                m_log.DebugFormat("StackTrace: {0}", e.StackTrace);
            }
            return bResult;
        }

        /// <summary>
        /// Unlike Resume, an existing agent is started here without reloading its config.
        /// </summary>
        public bool Start()
        {
            bool bResult = false;
            try
            {
                if (ticAgent == null)
                    ticAgent = new TicAgent();

                ticAgent.Start();
                bResult = true;
            }
            catch (Exception e)
            {
                bResult = false;
                int eventID = (new TicExceptionUnknow()).EVENT_ID;

                if (e is TicException)
                    eventID = ((TicException)e).EVENT_ID;

                log4net.ThreadContext.Properties["EventID"] = eventID;
                Stop();

                m_log.FatalFormat("Service fail: {0}", e.Message);
                m_log.DebugFormat("StackTrace: {0}", e.StackTrace);
            }
            return bResult;
        }

        public bool Stop()
        {
            bool bResult = false;
            try
            {
                if (ticAgent != null)
                    ticAgent.Stop();

                bResult = true;
            }
            catch (Exception e)
            {
                bResult = false;
                m_log.FatalFormat("Service stop fail: {0}", e.Message);
                m_log.DebugFormat("StackTrace: {0}", e.StackTrace);
            }
            finally
            {
                // Set in finally so the reference is dropped even if the agent's Stop throws.
                ticAgent = null;
            }
            return bResult;
        }
    }
}
