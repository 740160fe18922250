/*
 * Opens an IPC listener on a port obtained through IPCProcessInfo with base value 21004. It writes
 * that port to MDRProcessorNETPort.txt in the working directory so another process can read where
 * to connect.
 */
using System.IO;
using AlmeZo.CALLEDOR.Utilities.IPC;

namespace AlmeZo.CALLEDOR.MDRProcessor.NET
{
    class MDRProcessorIPCServer
    {
        private const string IPC_SERVER_PORT_FILE = "MDRProcessorNETPort.txt";

        private readonly IPCServer m_ipcServer;

        public MDRProcessorIPCServer(IPCResponseHandler handler)
        {
            int listenPort = 0;
            // If no port can be obtained, no server is created and the handler is never attached,
            // so IPC requests go unanswered.
            if (GetListenPort(out listenPort))
            {
                m_ipcServer = new IPCServer(listenPort);
                m_ipcServer.IPCResponseHandler += handler;
            }
        }

        // Using finding unused port to avoid port conflict problem.
        private bool GetListenPort(out int port)
        {
            bool bResult = false;

            port = 0;

            IPCProcessInfo ipcProcess = new IPCProcessInfo();
            if (ipcProcess.CreatebyFindingValidPort("ID_MDR_PROCESSOR_NET"
                , 21004) 
                && ipcProcess.GetListenPort(out port))
            {
                // The file is written before the server is constructed and names the port the
                // server then listens on.
                savePortToFile(port);
                bResult = true;
            }

            return bResult;
        }

        private void savePortToFile(int port)
        {
            // Passing false overwrites any port left in the file from a previous run.
            var writer = new StreamWriter(IPC_SERVER_PORT_FILE, false);

            writer.WriteLine(port);

            writer.Close();
        }
    }
}
