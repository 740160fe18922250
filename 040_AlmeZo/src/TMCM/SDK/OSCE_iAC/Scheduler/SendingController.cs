/*
 * Drives one sending pass: it loads the servers to send to, fetches each server's pending session
 * numbers starting from its stored targetSession, and runs a SendingWorker for that server before
 * moving to the next. Query errors are logged but not propagated; a failed query yields an empty
 * list or queue, so that server, or the whole pass, does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using AlmeZo.TMCM.SDK.OSCE_iAC.Error;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Scheduler
{
    class SendingController
    {
        private readonly ILog log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);        
        private SchedulerDao dao;

        public SendingController()
        {
            dao = new SchedulerDao();
        }

        /// <summary>
        /// Sending facade
        /// 
        /// 先Query Db中所有Server id
        /// 針對每一個Server id
        ///  獲得 session list
        ///  轉換session id 獲得 data
        ///  組裝json
        /// 開始傳送 POST
        /// 
        /// </summary>
        public void Start()
        {
            List<ServerModel> serverList = QueryServerList();
            foreach (ServerModel singleServer in serverList)
            {
                log.DebugFormat("iAC => __{0}__: {1}: server id: {2}", GetType().Name, MethodInfo.GetCurrentMethod().Name, singleServer.serverId);
                Queue<int> sendQueue;
                // The error code is ignored; on a failed query the queue is empty and DoWork
                // returns at once.
                dao.QuerySessionNumbers(out sendQueue, singleServer.targetSession);
                log.Debug(string.Format("Send queue size {0}, serverId:{1}", sendQueue.Count, singleServer.serverGuid));

                // Workers run one after another on this thread, so a slow POST, bounded by the
                // worker's timeout, delays every later server.
                var sendingWorker = new SendingWorker(singleServer, sendQueue);
                sendingWorker.DoWork();
            }

            log.DebugFormat("iAC => __{0}__: {1}: Leave", GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }   


        /// <summary>
        /// Query server list
        /// </summary>
        /// <returns>server list</returns>
        private List<ServerModel> QueryServerList()
        {
            List<ServerModel> serverList;
            IacErrorCode errorCode = dao.QuerySendingServerList(out serverList);
            // The list is returned even on error; ExecuteSQL leaves the table empty in that case,
            // so Start sees no servers.
            if (errorCode != IacErrorCode.SUCCESS)
            {
                log.ErrorFormat("iAC => __{0}__: {1}: Query with error", GetType().Name , MethodInfo.GetCurrentMethod().Name);
            }
            if (serverList.Count == 0)
            {
                log.DebugFormat("iAC => __{0}__: {1}: serverList is empty", GetType().Name, MethodInfo.GetCurrentMethod().Name);
            }

            log.DebugFormat("iAC => __{0}__: {1}: Leave", GetType().Name, MethodInfo.GetCurrentMethod().Name);
            return serverList;
        }

        
    }
}
