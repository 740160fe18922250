/*
 * Hosts the MDR work of the service. Construction caps the thread pool, waits for the database,
 * hands one shared connection pool to the static MDR helpers, initialises libcurl and creates a
 * job engine from MDRScheduleJobSetting.xml. Start optionally queues a capability update and then
 * starts the engine, Stop stops the engine, and handleMessage routes IPC command names to their
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using AlmeZo.CALLEDOR.JobEngine;
using AlmeZo.CALLEDOR.MDRProcessor.NET.Luwak;
using AlmeZo.CALLEDOR.MDRProcessor.NET.ScheduleJobs;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.Luwak;

namespace AlmeZo.CALLEDOR.MDRProcessor.NET
{
    class MDRProcessor
    {
        private readonly CALLEDORJobEngine _jobEngine;
        private readonly TmConnectionPool _connPool;

        /// <summary>
        /// Makes at most nine connection attempts, because the counter is pre-incremented and
        /// compared with 10. It sleeps 5 seconds after each failure, so it can block for about 45
        /// seconds. It returns quietly even if every attempt failed, and the constructor carries
        /// on.
        /// </summary>
        private static void TryConnectDatabase(TmConnectionPool connPool)
        {
            var tryTimes = 0;
            while (++tryTimes < 10)
            {
                try
                {
                    using (connPool.GetConnection())
                    {}
                    break;
                }
                catch (Exception)
                {
                    Thread.Sleep(5000);
                }
            }
        }

        public void Stop()
        {
            _jobEngine.Stop();
        }

        /// <summary>
        /// Any exception from the capability update is logged and swallowed, so it never escapes
        /// onto the pool thread.
        /// </summary>
        public void InitiateMDR(object state)
        {
            try
            {
                //Update Metadata  and Telemetry capability        
                MDRAPI.UpdateCapability();
                 
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("[Exception]:{0}", ex.ToString());
                return;
            }
        }

        public void Start()
        {
            var setting = new MDRSettings(_connPool);
            // The capability update runs on a pool thread, so a slow update does not hold up the
            // job engine start.
            if (setting.bEnabled)
            {
                // if MDR enabled (Start() called when system startup), execute initiate steps
                ThreadPool.QueueUserWorkItem(new WaitCallback(InitiateMDR));
            }

            _jobEngine.Start();
        }

        private delegate int messageHandler(string strParameter, ref string strResponse);

        /// <summary>
        /// Command names are matched case-sensitively by the dictionary's default comparer.
        /// </summary>
        private readonly Dictionary<string, messageHandler> _Cmdhanlders =
            new Dictionary<string, messageHandler>
            {
                {"register", MDRCmdHandler.Register},
                {"unregister", MDRCmdHandler.Unregister},
                {"enable", MDRCmdHandler.Enable}
            };

        /// <summary>
        /// Returns the handler's own status, or 1 for an unknown command name. In the unknown case
        /// strResponse is left as passed in.
        /// </summary>
        public int handleMessage(string strCmdName, string strParameter, ref string strResponse)
        {
            if (_Cmdhanlders.ContainsKey(strCmdName))
                return _Cmdhanlders[strCmdName].Invoke(strParameter, ref strResponse);

            return 1;
        }

        public MDRProcessor()
        {
            #region ThreadPool Setting
            //by default, the Max number of worker threads equal to # of processor * 25
            //if CPU = 4core, workerThreads = 100
            //if CPU = 2core, workerThreads = 50
            //we don't need that much, so reduce the workerThreads to 36/4
            int workerThreads = 36;
            int completionPortThreads = 4;
            int maxWorkThreads = 0, maxCompletionThreads = 0;
            int minWorkThreads = 0, minCompletionThreads = 0;

            ThreadPool.GetMaxThreads(out maxWorkThreads, out maxCompletionThreads);
            ThreadPool.GetMinThreads(out minWorkThreads, out minCompletionThreads);
            // Only the worker maximum changes, and the completion-port maximum and minimum are
            // written back unchanged. The minimum worker count is set from completionPortThreads,
            // that is 4.
            ThreadPool.SetMaxThreads(workerThreads, maxCompletionThreads);

            ThreadPool.SetMinThreads(completionPortThreads, minCompletionThreads);
            #endregion


            _connPool = ConnectionPoolSingleton.Instance().ConnPool;

            TryConnectDatabase(_connPool);

            // All four static helpers receive this same pool.
            MDRTask.SetConnectionPool(_connPool);
            MDRStatus.SetConnectionPool(_connPool);
            MDRAPI.SetConnectionPool(_connPool);
            MDRCmdHandler.SetConnectionPool(_connPool);


            //Initialize libcurl
            CurlSharp.CurlCode rc = CurlSharp.CurlCode.LoginDenied;
            // A failed global init is only logged; construction continues and the job engine is
            // still created.
            if ((rc = CurlSharp.Curl.GlobalInit(CurlSharp.CurlInitFlag.All)) != CurlSharp.CurlCode.Ok)
            {
                Logger.Instance.ErrorFormat("[MDRProcessor]: Curl.GlobalInit() return error ({0})", rc.ToString());
            }
            _jobEngine = new
                CALLEDORJobEngine("MDRScheduleJobSetting.xml", _connPool, Assembly.GetExecutingAssembly(), Logger.Instance);
        }
    }
}
