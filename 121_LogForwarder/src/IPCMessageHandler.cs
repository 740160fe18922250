/*
 * Answers stop, status and DB-upgrade requests that reach the log forwarder over IPC. The
 * constructor obtains a listen port through IPCProcessInfo, writes it to a text file, starts an
 * IPCServer on that port and routes every request to OnIPCMessage. The ManualResetEvent passed in
 * is the only link back to the caller: a stop request sets it, and that is how the rest of the
 * program learns it must shut down.
 */
using System;
using System.Threading;
using System.IO;
using System.Diagnostics;
using log4net;
using AlmeZo.CALLEDOR.Utilities.IPC;

namespace LogForwarder
{
    public class IPCMessageHandler
    {
        /// <summary>
        /// Static, so it is shared by every instance; each constructor call reconfigures log4net
        /// from the application's XML config and replaces this logger.
        /// </summary>
        private static log4net.ILog _log;
        private void createLog()
        {
            log4net.Config.XmlConfigurator.Configure();
            _log = log4net.LogManager.GetLogger(typeof(IPCMessageHandler));
        }       
        
        private const string LOG_FORWARDER_PORT_FILE = "LogForwarderPort.txt";
        public const string PROCESS_LOGFORWARDER = "ID_LOG_FORWARDER";
        private IPCServer m_ipcServer = null;
        private ManualResetEvent m_exitEvent = null;
        private int nport = 21101; 
        public IPCMessageHandler(ManualResetEvent exitEvent)
        {
            createLog();
            _log.Debug("Enter IPCMessageHandler() >>>");
            try
            {
                int port = 0;
                m_exitEvent = exitEvent;
                // If no port is obtained, no server is created and the event is left as it was, so
                // no stop request can arrive over IPC.
                if (GetListenPort(out port))
                {
                    m_ipcServer = new IPCServer(port);
                    m_ipcServer.IPCResponseHandler += new IPCResponseHandler(OnIPCMessage);

                    // The event is reset only once the server is wired up, so it starts
                    // unsignalled before anyone waits on it.
                    exitEvent.Reset();
                    _log.Debug("exitEvent.Reset();");
                }               
            }
            catch (System.Exception e)
            {
                _log.Error(e.Message);
                throw e;
            }
            _log.Debug("Leave IPCMessageHandler() <<<");
        }

        /// <summary>
        /// The request begins with a 16-bit message ID, and the reply is built by appending to
        /// response in order, reply ID first. An ID not listed here falls through the switch and
        /// leaves response untouched.
        /// </summary>
        protected void OnIPCMessage(IPCBufferReader request, ref StreamBuffer response)
        {
            _log.Debug("OnIPCMessage() >>>");
            SystemInternalMessage eMessageID = (SystemInternalMessage)request.PopInt16();
            _log.Debug("msg = " + eMessageID.ToString());
            switch (eMessageID)
            {
                case SystemInternalMessage.GUARDIAN_STOP_SERVICE_REQ:
                    // Setting the event ends the guardian's wait loop; the reply is added straight
                    // away and does not wait for shutdown to finish.
                    m_exitEvent.Set();
                    response.AddInt16((short)SystemInternalMessage.GUARDIAN_STOP_SERVICE_RES);
                    break;

                case SystemInternalMessage.GUARDIAN_GET_PROCESS_STATUS_REQ:
                    String isRunning = "1";
                    String currentVersion = "9.0.0";
                    response.AddInt16((short)SystemInternalMessage.GUARDIAN_GET_PROCESS_STATUS_RES);
                    response.AddString(isRunning);
                    response.AddString(currentVersion);
                    break;
                //add new function for upgrade DB
                case SystemInternalMessage.LOGFWD_UPGRADE_DB_REQ:
                    // upgradeRlt stays 0; the reply carries the current process ID and then this
                    // value, each as a 32-bit unsigned integer.
                    uint upgradeRlt = 0;
                    uint result = 0;
                    using (Process objFwdProcess = Process.GetCurrentProcess())
                    {
                        result = (uint)objFwdProcess.Id;
                    }
                    response.AddUInt16((UInt16)SystemInternalMessage.LOGFWD_UPGRADE_DB_RES);
                    response.AddUInt32(result);
                    response.AddUInt32(upgradeRlt);
                    break;
            }
            _log.Debug("OnIPCMessage() <<<");
        }

        private Boolean GetListenPort(out int port)
        {
            _log.Debug("GetListenPort() >>>");
            Boolean bRecreateProcess = false;
            Boolean bValid = false;
            port = 0;

            IPCProcessInfo objIpcProcessInfo;
            try
            {
                objIpcProcessInfo = new IPCProcessInfo();
            }
            catch (Exception e)
            {                
                _log.ErrorFormat("Error GetListenPort() E.Message={0}",e.Message);
                _log.ErrorFormat("Error GetListenPort() E.StackTrace={0}",e.StackTrace);
                throw e;
            }
            
            // The search starts from 21101 under PROCESS_LOGFORWARDER. Only when it succeeds is
            // the chosen port read back and saved; otherwise the method returns false with port 0.
            bRecreateProcess = objIpcProcessInfo.CreatebyFindingValidPort(PROCESS_LOGFORWARDER, nport);
            if (bRecreateProcess)
            {
                if (objIpcProcessInfo.GetListenPort(out port))
                {
                    savePortToFile(port);
                    bValid = true;
                }                
            }
            _log.Debug("GetListenPort() <<<");
            return bValid;
        }
        private void savePortToFile(int port)
        {
            _log.Debug("savePortToFile() >>>");
            // Overwrites LogForwarderPort.txt in the current working directory with the port
            // number and a newline, for example "21101".
            TextWriter writer = new StreamWriter(LOG_FORWARDER_PORT_FILE,false);
            writer.WriteLine(port);
            writer.Close();
            _log.Debug("savePortToFile() <<<");
        }
    }
}
