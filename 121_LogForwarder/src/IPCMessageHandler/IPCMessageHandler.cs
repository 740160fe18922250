/*
 * Runs the log forwarder's IPC server and answers its control messages. The constructor sets up
 * log4net, then asks GetListenPort for a port. If that succeeds, it creates an IPCServer on the
 * port, routes requests to OnIPCMessage and resets the caller's exit event. GetListenPort gets the
 * port through IPCProcessInfo and writes it to a text file through savePortToFile. OnIPCMessage
 * sets the shared exit event on a shutdown request and replies to a process-info query with this
 * process's ID.
 */
using System;
using System.IO;
using System.Diagnostics;
using log4net;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.IPC;

namespace LogForwarder.IPCMessageHandler
{
    public class IPCMessageHandler
    {
        #region Members
        public const string PROCESS_LOGFORWARDER = "ID_LOG_FORWARDER";
        private const string LOG_FORWARDER_PORT_FILE = "LogForwarderPort.txt";
        /// <summary>
        /// Static, yet createLog reassigns it and reruns log4net configuration on each
        /// construction.
        /// </summary>
        private static ILog _log;
        private IPCServer m_ipcServer;
        ManualResetEvent m_exitEvent;

        private void createLog()
        {
            // Configure the logging infrastructure according to the configuration file setting.
            log4net.Config.XmlConfigurator.Configure();

            // Create an logger for performing trace
            _log = log4net.LogManager.GetLogger(typeof(IPCMessageHandler));
        }

        /// <summary>
        /// Default port handed to CreatebyFindingValidPort along with the process ID.
        /// </summary>
        private int nport = 21101;
        #endregion

        public IPCMessageHandler(ManualResetEvent exitEvent)
        {
            // Create an logger for performing trace
            createLog();

            _log.Debug("Enter IPCMessageHandler() >>>");
            try
            {
                int nListenPort = 0;
                m_exitEvent = exitEvent;
                // When no port is obtained, no server is created and exitEvent is not reset, but
                // the constructor still returns normally.
                if (GetListenPort(out nListenPort))
                {
                    m_ipcServer = new IPCServer(nListenPort);
                    // The handler is attached only after m_exitEvent is assigned, so the shutdown
                    // case always has an event to set.
                    m_ipcServer.IPCResponseHandler += OnIPCMessage;
                    exitEvent.Reset();
                    _log.Debug("exitEvent.Reset();");
                }
            }
            catch (Exception E)
            {
                _log.Error(E.Message);
                throw E;
            }
            _log.Debug("Leave IPCMessageHandler() <<<");
        }

        /// <summary>
        /// Responsible for handling IPC message
        /// </summary>
        protected void OnIPCMessage(IPCBufferReader request, ref StreamBuffer response)
        {
            _log.Debug("OnIPCMessage() >>>");

            // The request's first Int16 picks the message, and a value with no case leaves
            // response untouched.
            SystemInternalMessage msg = (SystemInternalMessage)request.PopInt16();
            _log.Debug("msg = " + msg);
            switch (msg)
            {
                case SystemInternalMessage.ID_MSG_API_SHUTDOWN_EA:
                    //Assume that m_exitEvent has been initialized well.                    
                    m_exitEvent.Set();
                    response.AddInt16((short)SystemInternalMessage.ID_MSG_API_SHUTDOWN_EA_CONFIRMED);
                    break;

                case SystemInternalMessage.ID_MSG_GET_PROCESS_INFO:
                    // Src mid, Continuous mid not needed for EA
                    uint mid = 0;
                    uint pid = 0;
                    pid = (uint)Process.GetCurrentProcess().Id;

                    response.AddUInt16((ushort)SystemInternalMessage.ID_MSG_GET_PROCESS_INFO_REPLY);
                    // The reply is laid out as the reply code (UInt16), then pid, then mid (always
                    // 0), each as UInt32.
                    response.AddUInt32(pid);
                    response.AddUInt32(mid);
                    break;
            }

            _log.Debug("OnIPCMessage() <<<");
        }

        private bool GetListenPort(out int port)
        {

            _log.Debug("GetListenPort() >>>");

            bool bIPCServerInit = false;

            port = 0;
            IPCProcessInfo info;
            try
            {
                info = new IPCProcessInfo();
            }
            catch (Exception e)
            {
                _log.ErrorFormat("Error GetListenPort() E.Message={0}", e.Message);
                _log.ErrorFormat("Error GetListenPort() E.StackTrace={0}", e.StackTrace);
                throw e;
            }
            // The port is saved only when both calls succeed; otherwise the method returns false
            // with port left at 0.
            if (info.CreatebyFindingValidPort(PROCESS_LOGFORWARDER, nport))
            {
                if (info.GetListenPort(out port))
                {
                    savePortToFile(port);
                    bIPCServerInit = true;
                }
            }

            _log.Debug("GetListenPort() <<<");
            return bIPCServerInit;
        }

        private void savePortToFile(int port)
        {
            _log.Debug("savePortToFile() >>>");
            // Passing false overwrites any earlier file, and the relative name resolves against
            // the current working directory.
            TextWriter writer = new StreamWriter(LOG_FORWARDER_PORT_FILE, false);
            writer.WriteLine(port);
            writer.Close();
            _log.Debug("savePortToFile() <<<");
        }
    }
}
