using System;
using System.Diagnostics;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    public class CALLEDORSystemConfigIPC
    {
        /// <summary>
        /// Ids come in request/reply pairs, 7021 with 7022 and 7023 with 7024, and each method
        /// checks the reply id against its own pair.
        /// </summary>
        public enum enSystemConfigIPCMessage
        {
            SC_CMD_GET_SYSTEM_CONFIG_REQUEST = 7021,
            EN_CMD_GET_SYSTEM_CONFIG_REPLY = 7022,
            SC_CMD_SET_SYSTEM_CONFIG_REQUEST = 7023,
            EN_CMD_SET_SYSTEM_CONFIG_REPLY = 7024
        }
        const string m_ServerAddress = @"127.0.0.1";
        const int m_bufferSize = 256;

        public string GetSystemConfigValue(int port, string strName)
        {
            using (StreamBuffer request = new StreamBuffer())
            {
                request.AddSalt(Helper.Secret);
                request.AddUInt16((UInt16)enSystemConfigIPCMessage.SC_CMD_GET_SYSTEM_CONFIG_REQUEST);
                request.AddAnsiStr(strName);
                IPCClient associateQueryClient = new IPCClient(m_ServerAddress, "ID_CMD_PROCESSOR", port);
                byte[] bytesRead = associateQueryClient.Send(request);
                string ret = null;
                // Only reading the reply is inside the try, so an exception from Send still
                // reaches the caller, while a short or malformed reply gives an empty string.
                try
                {
                    IPCBufferReader response = new IPCBufferReader(bytesRead);
                    int messageID = response.PopUInt16();
                    Trace.Assert(messageID == (int)enSystemConfigIPCMessage.EN_CMD_GET_SYSTEM_CONFIG_REPLY);
                    int isRead = response.PopInt32();
                    ret = response.PopUnicodeStrFromAsciiStr();
                }
                catch
                {
                    ret = "";
                }


                return ret;
            }
        }

        public int SetSystemConfigValue(int port, string strName, string strValue)
        {
            using (StreamBuffer request = new StreamBuffer())
            {
                request.AddSalt(Helper.Secret);
                request.AddUInt16((UInt16)enSystemConfigIPCMessage.SC_CMD_SET_SYSTEM_CONFIG_REQUEST);
                // The value is written before the name, the reverse of the parameter order, so
                // swapping these two lines changes the message layout.
                request.AddAnsiStr(strValue);
                request.AddAnsiStr(strName);
                IPCClient associateQueryClient = new IPCClient(m_ServerAddress, "ID_CMD_PROCESSOR", port);
                byte[] bytesRead = associateQueryClient.Send(request);
                int setResult = 0;
                try
                {
                    IPCBufferReader response = new IPCBufferReader(bytesRead);
                    int messageID = response.PopUInt16();
                    Trace.Assert(messageID == (int)enSystemConfigIPCMessage.EN_CMD_SET_SYSTEM_CONFIG_REPLY);
                    setResult = response.PopInt32();
                }
                catch
                {
                    // -1 means the reply could not be parsed; otherwise the caller gets the
                    // reply's status integer unchanged.
                    setResult = -1;
                }

                return setResult;
            }
        }
    }
}
