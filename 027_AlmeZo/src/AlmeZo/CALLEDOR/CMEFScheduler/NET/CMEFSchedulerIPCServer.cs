/*
 * Starts an IPC server for the given handler on a port obtained through IPCProcessInfo, and writes
 * that port to CMEFSchedulerPort.txt.
 */
using System.IO;
using AlmeZo.CALLEDOR.Utilities.IPC;

namespace AlmeZo.CALLEDOR.CMEFScheduler.NET
{
    internal class CMEFSchedulerIPCServer
    {
        private const string IPC_SERVER_PORT_FILE = "CMEFSchedulerPort.txt";
        private readonly IPCServer m_ipcServer;

        public CMEFSchedulerIPCServer(IPCResponseHandler handler)
        {
            int port = 0;
            // If no port is obtained, no server is created and the handler is never attached.
            if (GetListenPort(out port))
            {           
                m_ipcServer = new IPCServer(port);
                m_ipcServer.IPCResponseHandler += handler;
            }
        }

        private bool GetListenPort(out int port)
        {
            bool bResult = false;
            port = 0;

            var ipcInfo = new IPCProcessInfo();
            if (ipcInfo.CreatebyFindingValidPort("ID_CMEF_SCHEDULER_NET", 21007) && ipcInfo.GetListenPort(out port))
            {               
                savePortToFile(port);
                bResult = true;                
            }

            return bResult;
        }

        private void savePortToFile(int port)
        {
            // The path is relative to the working directory, and append is false, so each start
            // overwrites the previously saved port.
            var  SR = new StreamWriter(IPC_SERVER_PORT_FILE, false);
            SR.WriteLine(port);
            SR.Close();
        }
    }
}
