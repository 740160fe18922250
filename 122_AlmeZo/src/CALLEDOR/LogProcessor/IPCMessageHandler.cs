/*
 * Serves the log processor's IPC channel and runs the on-demand sync jobs that channel asks for.
 * The constructor finds a listening port, writes it to a file and wires OnIPCMessage to the
 * server. That handler signals the shared exit event, answers process-info queries, or queues one
 * of the two sync routines on the thread pool. Each routine borrows a connection string from the
 * pool and asks SyncNow whether it may run. It then runs Pre, SyncWithVA and ConsolidateSO in that
 * order, followed by the deploy or notify steps, and Post runs whenever SyncNow has been created.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.LogProcessor.OfflineBatch;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.SuspiciousObjectsModule;


namespace AlmeZo.CALLEDOR.LogProcessor
{
    public class IPCMessageHandler
    {
        private const string LOG_PROCESSOR_PORT_FILE = "LogProcessorPort.txt";
        private IPCServer m_ipcServer;
        private ManualResetEvent m_exitEvent;
        private TmConnectionPool m_connPool = null;

        public IPCMessageHandler(ManualResetEvent exitEvent, TmConnectionPool connPool)
        {
            int port = 0;

            m_exitEvent = exitEvent;
            m_connPool = connPool;

            // If no port is found, no server is created and the exit event is not reset, so no IPC
            // message reaches this handler.
            if (GetListenPort(out port))
            {
                m_ipcServer = new IPCServer(port);
                m_ipcServer.IPCResponseHandler += new IPCResponseHandler(this.OnIPCMessage);
                // Resetting here makes anything waiting on the event block until an SM_IS_WIN_EXIT
                // message sets it.
                exitEvent.Reset();
            }
        }

        /// <summary>
        /// A pooled connection is borrowed only to read its connection string, then returned right
        /// away; null (logged) when the pool can't supply one, as these run on thread-pool threads.
        /// </summary>
        private string PooledConnectionString(string caller)
        {
            try
            {
                using (IAutoConn ac = m_connPool.GetConnection())
                {
                    return ac.SqlConn.ConnectionString;
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}] Exception: {1}", caller, ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; state is not read and arrives as null from the
        /// single-argument QueueUserWorkItem.
        /// </summary>
        public void TippingPointSyncNow_Exec(object state)
        {
            m_log.Debug("[TippingPointSyncNow_Exec] Start Sync Now");

            string connString = PooledConnectionString("TippingPointSyncNow_Exec");
            if (connString == null)
            {
                // Because this returns before SyncNow is built, Execute_Step_Post does not run
                // when no connection could be borrowed.
                return;
            }

            SyncNow sn = new SyncNow(connString);

            try
            {
                bool sendCommand = false;
                bool isTippingPointAll = false;
                // The call fills sendCommand, which decides below whether the TippingPoint deploy
                // runs; a false return skips every step.
                bool ret = sn.IsAllowTippingPointSyncNow(ref isTippingPointAll, ref sendCommand);

                if (ret)
                {
                    // True selects the TippingPoint form of the pre and post steps, while
                    // ProductSyncNow_Exec passes false to both.
                    sn.Execute_Step_Pre(true);

                    //Sync with VA. MC need to check if publicly contributing VA SO is enabled.
                    sn.Execute_Step_SyncWithVA();

                    //Consolidate SO (combine SOURCE_SO and SYSTEM_SO), suspicious SO ID (New)
                    int suspiciousSOId = sn.Execute_Step_ConsolidateSO();
                    m_log.DebugFormat("[TippingPointSyncNow_Exec] the latest SO ID: {0}", suspiciousSOId);

                    //call TippingPoint
                    if (sendCommand)
                    {
                        DeploySuspiciousObject ds = new DeploySuspiciousObject();
                        bool tpRet = ds.execute();
                        // The deploy result is logged and then written to command tracking whether
                        // it succeeded or not.
                        m_log.DebugFormat("[TippingPointSyncNow_Exec] TippingPoint Ret:{0}", tpRet);

                        //write command tracking
                        sn.writeTippingPointCommandTracking(tpRet);
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[TippingPointSyncNow_Exec] SQL Exception: {0}", ex.ToString());
            }
            finally
            {
                // This runs even when the allow check returned false or a step threw, so Post can
                // run without a preceding Pre.
                sn.Execute_Step_Post(true);
            }

            m_log.Debug("[TippingPointSyncNow_Exec] Done Sync Now");
        }

        public void ProductSyncNow_Exec(object state)
        {
            m_log.Debug("[ProductSyncNow_Exec] Start Product Sync Now");

            string connString = PooledConnectionString("ProductSyncNow_Exec");
            if (connString == null)
            {
                return;
            }

            SyncNow sn = new SyncNow(connString);

            try
            {
                bool sendCommand = false;
                bool isProduct16 = false;
                // The call fills sendCommand, which gates both notifying managed products and the
                // later wait for their status.
                bool ret = sn.IsAllowProuductSyncNow(ref isProduct16, ref sendCommand);

                if(ret)
                {
                    sn.Execute_Step_Pre(false);

                    //Sync with VA. MC need to check if publicly contributing VA SO is enabled.
                    sn.Execute_Step_SyncWithVA();

                    //Consolidate SO (combine SOURCE_SO and SYSTEM_SO), suspicious SO ID (New)
                    int suspiciousSOId = sn.Execute_Step_ConsolidateSO();
                    m_log.DebugFormat("[ProductSyncNow_Exec] the latest SO ID: {0}", suspiciousSOId);

                    //Notify NSC server & agent to modify server and agent object list.
                    List<String> cmdGUIDFinalList = null; 
                    String cmdGUIDCat = string.Empty;
                    if(sendCommand)
                    {
                        // cmdGUIDCat is filled by reference here and handed unchanged to the wait
                        // step.
                        cmdGUIDFinalList = sn.Execute_Step_NotifyManagedProducts(suspiciousSOId, ref cmdGUIDCat);    
                    }

                    //Polling for cmd status
                    if (sendCommand && (cmdGUIDFinalList != null && cmdGUIDFinalList.Count > 0))
                    {
                        // The wait runs only when the notify step returned at least one command
                        // GUID; a null or empty list skips it.
                        sn.Execute_Step_WaitManagedProductsSync(suspiciousSOId, cmdGUIDFinalList, cmdGUIDCat);    
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[ProductSyncNow_Exec] SQL Exception: {0}", ex.ToString());
            }
            finally
            {
                sn.Execute_Step_Post(false);
            }

            m_log.Debug("[ProductSyncNow_Exec] Done Sync Now");
        }

        protected void OnIPCMessage(IPCBufferReader request, ref StreamBuffer response)
        {
            // The first Int16 of every request is the message code, and the rest of the buffer is
            // not read here.
            SystemInternalMessage im = (SystemInternalMessage)(request.PopInt16());
            switch (im)
            {
                case SystemInternalMessage.SM_IS_WIN_EXIT:
                    // Setting the shared exit event releases whoever waits on it, and the
                    // acknowledgement is written as an Int16.
                    m_exitEvent.Set();
                    response.AddInt16((short)SystemInternalMessage.SM_ACK_WIN_EXIT);
                    break;
                case SystemInternalMessage.SM_GET_PROCESS_INFO_REQ:
                    {
                        // Notice:
                        //  LogProcessor.Net module should not consider MEM and CPU usage.
                        //  So returns 0 to bypass MMC code to get MEM and CPU usage
                        uint cpuTime = 0u;
                        uint PID = (uint)System.Diagnostics.Process.GetCurrentProcess().Id;
                        // The reply is the response code as a UInt16, then the process ID, then a
                        // CPU time fixed at 0.
                        response.AddUInt16((ushort)SystemInternalMessage.SM_ACK_PROCESS_INFO_RESP);
                        response.AddUInt32(PID);
                        response.AddUInt32(cpuTime);
                    }
                    break; 
                case SystemInternalMessage.SM_PRODUCT_SYNCNOW_REQ:
                    // Sync requests are queued and the handler returns at once with nothing added
                    // to the response, so each job reports only through the log.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(ProductSyncNow_Exec));
                    break;
                case SystemInternalMessage.SM_TIPPINGPOINT_SYNCNOW_REQ:
                    ThreadPool.QueueUserWorkItem(new WaitCallback(TippingPointSyncNow_Exec));
                    break;
                // Unknown codes get an empty response.
                default:
                    break;
            }
        }

        private bool GetListenPort(out int port)
        {
            bool isSucceed = false;

            // port stays 0 whenever the method returns false.
            port = 0;

            IPCProcessInfo ipcProcessInfo = new IPCProcessInfo();
            if (ipcProcessInfo.CreatebyFindingValidPort("ID_LOG_PROCESSOR_NET", 21001))
            {
                // The port is saved to the file and true is returned only when both lookups
                // succeed.
                if (ipcProcessInfo.GetListenPort(out port))
                {
                    savePortToFile(port);
                    isSucceed = true;
                }
            }

            return isSucceed;
        }

        private void savePortToFile(int port)
        {
            // The file name is relative, so the file is created in the process's current
            // directory, and any earlier content is overwritten.
            StreamWriter sw = new StreamWriter(IPCMessageHandler.LOG_PROCESSOR_PORT_FILE, false);
            sw.WriteLine(port);
            sw.Close();
        }

        /// <summary>
        /// This is a per-class log4net logger, separate from the shared Logger.Instance named
        /// LogProcessor.
        /// </summary>
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(IPCMessageHandler));
    }
}
