/*
 * Asks a local process to replicate a product setting by sending one request over TCP on
 * 127.0.0.1. DoReplicateProductSetting writes the salt, a 16-bit command id and its fields in a
 * fixed order into a StreamBuffer. It then sends the buffer through IPCClient and checks the first
 * two bytes of the reply.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    using System;
    using System.Net.Sockets;
    using System.Diagnostics;

    using AlmeZo.CALLEDOR.Utilities;

    public class CALLEDORConfigureReplicationIPC
    {
        private const string m_ServerAddress = "127.0.0.1";
        private const int m_bufferSize = 256;

        public CALLEDORConfigureReplicationIPC()
        {
        }

        public int DoReplicateProductSetting(int port,
                                             string strGuid,
                                             string strLoginToken,
                                             List<string> ListOfstrNodeInfo,                                                    
                                             string strProductID,
                                             int iProductID, 
                                             string strProductVersion,
                                             string strMenuVersion,
                                             int i4DataID)
        {
            using (StreamBuffer buffer = new StreamBuffer())
            {
                buffer.AddSalt(Helper.Secret);
                buffer.AddInt16((short)enConfigureReplicationIPCIPCMessage.SC_REPLICATE_PRODUCT_SETTING_REQUEST);
                buffer.AddAnsiStr(strGuid);
                buffer.AddAnsiStr(strLoginToken);
                // The node list is written as an Int32 count followed by each entry as an ASCII
                // string, so an empty list sends just a 0 and the receiver learns from the count
                // how many strings to read.
                buffer.AddInt(ListOfstrNodeInfo.Count);
                for (int i = 0; i < ListOfstrNodeInfo.Count; i++)
                    buffer.AddAnsiStr(ListOfstrNodeInfo[i]);
                buffer.AddAnsiStr(strProductID);                
                buffer.AddInt(iProductID);
                buffer.AddAnsiStr(strProductVersion);
                buffer.AddAnsiStr(strMenuVersion);
                buffer.AddInt(i4DataID);

                // Unlike the cascading calls, no processor name is given to the client.
                IPCClient ipcClient = new IPCClient(m_ServerAddress, port);
                byte[] bReply = ipcClient.Send(buffer);

                // Only the first two bytes of the reply are read, as a signed 16-bit value. That
                // reply id, 1846 when it matches, is what the method returns, so no status from
                // the peer is passed back.
                int iRet = BitConverter.ToInt16(bReply, 0);

                Trace.Assert(iRet == (ushort)enConfigureReplicationIPCIPCMessage.SC_REPLICATE_PRODUCT_SETTING_REPLY);
                return iRet;
            }
        }

        /// <summary>
        /// TVCSMsgType
        /// </summary>
        public enum enConfigureReplicationIPCIPCMessage
        {
            SC_REPLICATE_PRODUCT_SETTING_REQUEST = 1845,                          // Replication
            SC_REPLICATE_PRODUCT_SETTING_REPLY = 1846
        }
    }
}
