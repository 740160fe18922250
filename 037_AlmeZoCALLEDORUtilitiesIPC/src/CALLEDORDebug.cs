/*
 * Sends one message to a local UI handler on the given port to change its debug level, carrying
 * the salt, the message id, an Int32 level and the handler name as ASCII.
 */
using System;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    public class CALLEDORDebug
    {
        private const String Server = "127.0.0.1";
        private const UInt16 UpdateDbgLevelMsgID = 0x90D; // (2317)
        public CALLEDORDebug() { }

        public void UpdateUIHandlerDebugLevel(Int32 port, String handler, Int32 dbgLevel)
        {
            using (StreamBuffer buffer = new StreamBuffer())
            {
                buffer.AddSalt(Helper.Secret).AddUInt16(UpdateDbgLevelMsgID).AddInt(dbgLevel).AddAnsiStr(handler);
                IPCClient client = new IPCClient(Server, port);
                byte[] reply = client.Send(buffer);
                Int32 ipcCmd = BitConverter.ToInt16(reply, 0);
                // The expected reply id is one above the request id.
                System.Diagnostics.Trace.Assert(ipcCmd == 0x90E);
            }
        }
    }
}
