/*
 * Opens the agent's IPC listener on a port found by searching from 21005 under the agent's ID. It
 * records that port in a text file and attaches the given handler to incoming requests. If no port
 * is found, no server is created and requests never reach the handler.
 */
using log4net;
using System.IO;
using AlmeZo.CALLEDOR.Utilities.IPC;

namespace TicAgent4MDR
{
    class TICAgentIPCServer
    {
        const string IPC_SERVER_PORT_FILE = "TicAgent4MDRPort.txt";

        private readonly IPCServer m_ipcServer = null;

        public TICAgentIPCServer(IPCResponseHandler handler)
        {
            int iPort = 0;
            if (GetListenPort(out iPort))
            {
                m_ipcServer = new IPCServer(iPort);
                m_ipcServer.IPCResponseHandler += handler;
            }
        }

        private bool GetListenPort(out int port)
        {
            bool bResult = false;
            port = 0;

            IPCProcessInfo ipcInfo = new IPCProcessInfo();

            if (ipcInfo.CreatebyFindingValidPort("ID_TIC_AGENT_FOR_MDR", 21005))
            {
                if (ipcInfo.GetListenPort(out port))
                {
                    savePortToFile(port);
                    bResult = true;
                }
            }

            return bResult;
        }

        private void savePortToFile(int port)
        {
            // The path is relative, so the file lands in the current working directory; passing
            // false overwrites any port written earlier.
            StreamWriter file = new StreamWriter(IPC_SERVER_PORT_FILE, false);
            file.WriteLine(port);
            file.Close();
        }
    }
}
