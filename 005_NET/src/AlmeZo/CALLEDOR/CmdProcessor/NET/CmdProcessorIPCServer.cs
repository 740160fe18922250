/*
 * Starts this process's IPC listener. It gets a listening port from IPCProcessInfo using the ID
 * string and base number shown, writes the port to CmdProcessorNETPort.txt in the working
 * directory, and attaches the given handler to an IPCServer on that port. If no port is obtained,
 * no server is created and no requests arrive.
 */
using log4net;
using AlmeZo.CALLEDOR.Utilities.IPC;

namespace AlmeZo.CALLEDOR.CmdProcessor.NET
{
    class CmdProcessorIPCServer
    {
        #region Member

        private static readonly ILog _logger = LogManager.GetLogger(typeof(CmdProcessorIPCServer));
        private const string IPC_SERVER_PORT_FILE = "CmdProcessorNETPort.txt";
        #endregion

        private IPCServer m_ipcServer;
        public CmdProcessorIPCServer(IPCResponseHandler handler)
        {
            int port = 0;

            if (GetListenPort(out port))
            {
                m_ipcServer = new IPCServer(port);
                m_ipcServer.IPCResponseHandler += handler;
            }
        }

        private bool GetListenPort(out int port)
        {
            bool ret = false;
            port = 0;
            IPCProcessInfo ipc = new IPCProcessInfo();

            if (true == ipc.CreatebyFindingValidPort("ID_CMD_PROCESSOR_NET", 21003) &&
                ipc.GetListenPort(out port))
            {
                savePortToFile(port);
                ret = true;
            }

            return ret;
        }

        private void savePortToFile(int port)
        {
            // The file is overwritten, not appended, so it holds only the current port on one
            // line.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(IPC_SERVER_PORT_FILE, false);
            sw.WriteLine(port);
            sw.Close();
        }
    }
}
