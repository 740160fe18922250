/*
 * Answers control messages sent by other processes over a local IPC port, and drives the shared
 * exit event from them. The constructor finds a listen port, writes it to a text file, and
 * attaches OnIPCMessage to a new IPCServer. It then resets the exit event. If no port is found it
 * returns early: no server is created and the event is left as it was. A stop request sets the
 * event so the thread waiting on it can shut down. A heartbeat request returns this process's id.
 */
using System.Diagnostics;
using System.Threading;
using AlmeZo.CALLEDOR.Utilities.IPC;
using System.IO;

namespace AlmeZo.CALLEDOR.sCloudProcessor
{
    public class IPCMessageHandler
    {
        /// <summary>
        /// A relative path, so the file lands in the process's current working directory.
        /// </summary>
        const string SCLOUD_PROCESSOR_PORT_FILE = "sCloudProcessorPort.txt";
        private AlmeZo.CALLEDOR.Utilities.IPC.IPCServer m_ipcServer = null;
        private ManualResetEvent m_exitEvent = null;

        public IPCMessageHandler(ManualResetEvent exitEvent)
        {
            int portControl = 0;
            m_exitEvent = exitEvent;

            // When this fails, m_ipcServer stays null and no handler is ever attached.
            if ( !GetListenPort(out portControl) )
                return;

            m_ipcServer = new AlmeZo.CALLEDOR.Utilities.IPC.IPCServer(portControl);
            m_ipcServer.IPCResponseHandler += new IPCResponseHandler(OnIPCMessage);

            // Clears any earlier signal, so only a later stop request releases the waiting thread.
            exitEvent.Reset();
        }
        /// <summary>
        /// Message handler of main thread
        /// </summary>
        /// <param name="request">reader instance to read data from input stream</param>
        /// <param name="response">write instance to write data to output stream </param>
        protected void OnIPCMessage(IPCBufferReader request, ref StreamBuffer response)
        {
            // The first Int16 picks the message. A type other than the two handled below leaves
            // the response empty.
            SystemInternalMessage msgType = (SystemInternalMessage)request.PopInt16();

            switch (msgType)
            {
                case SystemInternalMessage.IMSG_REQ_STOP:
                    m_exitEvent.Set();
                    response.AddInt16((short)SystemInternalMessage.IMSG_REP_STOP);
                    break;

                case SystemInternalMessage.IMSG_REQ_HEART_BEAT:
                    // The heartbeat reply is a UInt16 type, then the UInt32 process id, then a
                    // UInt32 that is always 0.
                    uint UC = 0, Control = 0;

                    Control = (uint)Process.GetCurrentProcess().Id; 
                    response.AddUInt16((ushort)SystemInternalMessage.IMSG_REP_HEART_BEAT);
                    response.AddUInt32(Control);
                    response.AddUInt32(UC);
                    break;
            }
        }

        private bool GetListenPort(out int port)
        {
            bool ret = false;
            port = 0;

            IPCProcessInfo pInfo = new IPCProcessInfo();
            
            // Returns true only if both the port search and the port lookup succeed, and only then
            // is the port saved.
            if ( pInfo.CreatebyFindingValidPort("ID_SCLOUD_PROCESSOR_NET", 21002) )
            {
                if (pInfo.GetListenPort(out port))
                {
                    savePortToFile(port);
                    ret = true;
                }
            }

            return ret;
        }

        private void savePortToFile(int port)
        {
            // false overwrites the file, so it always holds just the latest port.
            StreamWriter writer = new StreamWriter(SCLOUD_PROCESSOR_PORT_FILE, false);
            writer.WriteLine(port);
            writer.Close();
            return;
        }
    }
}
