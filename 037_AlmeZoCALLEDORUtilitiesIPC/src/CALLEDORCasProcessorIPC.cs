namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    using System.Net.Sockets;
    using System.Diagnostics;
    using System.Security.Cryptography;

    using AlmeZo.CALLEDOR.Utilities;

    /// <summary>
    /// Holds no per-instance state, so the methods can be called in any order and on any instance.
    /// </summary>
    public class CALLEDORCasProcessorIPC
    {
        private const string m_ServerAddress = "127.0.0.1";
        private const int m_bufferSize = 1024;



        public CALLEDORCasProcessorIPC()
        {
        }

        /// <summary>
        /// Call IPC to register cascading parameters.
        /// </summary>
        public int RegisterCascading(int iPort, string strCasConfigXml)
        {
            using (StreamBuffer buffer = new StreamBuffer())
            {
                // On the wire the NUL-terminated salt comes right after the 4-byte length prefix
                // that StreamBuffer writes, and the command id follows it, so reordering these
                // calls changes the packet layout.
                buffer.AddSalt(Helper.Secret);
				buffer.AddInt16((short)CasMcpCmd.SC_CAS_REGISTER_REQUEST);
                // The XML travels as UTF-16 with a 4-byte byte-count prefix and two trailing zero
                // bytes; for example "<a/>" is 8 bytes of text, so the prefix holds 10.
                buffer.AddUnicodeStr(strCasConfigXml);
                
                IPCClient ipcClient = new IPCClient(m_ServerAddress, "ID_CAS_PROCESSOR", iPort);
                // Send keeps receiving until the peer closes the connection and returns every byte
                // received.
                byte[] bReply = ipcClient.Send(buffer);

                IPCBufferReader bufferReader = new IPCBufferReader(bReply);
                // Replies carry no length prefix or salt: the 16-bit reply id sits at offset 0 and
                // the Int32 result at offset 2.
                ushort ipcCmd = bufferReader.PopUInt16();
                int iRet = bufferReader.PopInt32();

                // The id is checked only after both fields are read; a mismatch is reported
                // through Trace.Assert, and the result that was read is still returned.
                Trace.Assert(ipcCmd == (ushort)CasMcpCmd.SC_CAS_REGISTER_REPLY);

                return iRet;
            }
        }

        /// <summary>
        /// Call IPC to update setting.
        /// </summary>
        public int UpdateSetting(int iPort, string strCasConfigXml)
        {
            using (StreamBuffer buffer = new StreamBuffer())
            {
                buffer.AddSalt(Helper.Secret);
				buffer.AddInt16((short)CasMcpCmd.SC_CAS_UPDATE_SETTING_REQUEST);
                // Same payload encoding as RegisterCascading; only the command id differs.
                buffer.AddUnicodeStr(strCasConfigXml);

                IPCClient ipcClient = new IPCClient(m_ServerAddress, "ID_CAS_PROCESSOR", iPort);
                byte[] bReply = ipcClient.Send(buffer);

                IPCBufferReader bufferReader = new IPCBufferReader(bReply);
                ushort ipcCmd = bufferReader.PopUInt16();
                int iRet = bufferReader.PopInt32();

                Trace.Assert(ipcCmd == (ushort)CasMcpCmd.SC_CAS_UPDATE_SETTING_REPLY);

                return iRet;
            }
        }

        /// <summary>
        /// Call IPC to unregister cascading parameters.
        /// </summary>
        public int UnregisterCascading(int iPort)
        {
            using (StreamBuffer buffer = new StreamBuffer())
            {
                buffer.AddSalt(Helper.Secret);
				// Unregistering sends nothing beyond the salt and the command id.
				buffer.AddInt16((short)CasMcpCmd.SC_CAS_UNREGISTER_REQUEST);

                IPCClient ipcClient = new IPCClient(m_ServerAddress, "ID_CAS_PROCESSOR", iPort);
                byte[] bReply = ipcClient.Send(buffer);

                IPCBufferReader bufferReader = new IPCBufferReader(bReply);
                ushort ipcCmd = bufferReader.PopUInt16();
                int iRet = bufferReader.PopInt32();

                Trace.Assert(ipcCmd == (ushort)CasMcpCmd.SC_CAS_UNREGISTER_REPLY);
                return iRet;
            }
        }

        /// <summary>
        /// Sends the cascading XML with the test-connection command and returns the peer's Int32
        /// result, using the same request and reply layout as RegisterCascading.
        /// </summary>
        public int TestConnection(int iPort, string strCasConfigXml)
        {
            using (StreamBuffer buffer = new StreamBuffer())
            {
                buffer.AddSalt(Helper.Secret);
				buffer.AddInt16((short)CasMcpCmd.SC_CAS_TEST_CONNECTION_REQUEST);
                buffer.AddUnicodeStr(strCasConfigXml);

                IPCClient ipcClient = new IPCClient(m_ServerAddress, "ID_CAS_PROCESSOR", iPort);
                byte[] bReply = ipcClient.Send(buffer);

                IPCBufferReader bufferReader = new IPCBufferReader(bReply);
                ushort ipcCmd = bufferReader.PopUInt16();
                int iRet = bufferReader.PopInt32();

                Trace.Assert(ipcCmd == (ushort)CasMcpCmd.SC_CAS_TEST_CONNECTION_REPLY);

                return iRet;
            }
        }

        /// <summary>
        /// Reads three fields after the reply id into dataPack in wire order: an Int32 cascade
        /// status, an ASCII time string, then a UTF-16 settings XML. Unlike the other calls it
        /// returns the reply id itself, so a matching reply yields 5020, and the status is found
        /// only in dataPack.CascadeStatus.
        /// </summary>
        public int QueryServerSetting(int iPort, ref DataPack dataPack)
        {
            using (StreamBuffer buffer = new StreamBuffer())
            {
                buffer.AddSalt(Helper.Secret);
				buffer.AddInt16((short)CasMcpCmd.SC_CAS_QUERY_SERVER_SETTING_REQUEST);

                IPCClient ipcClient = new IPCClient(m_ServerAddress, "ID_CAS_PROCESSOR", iPort);
                byte[] bReply = ipcClient.Send(buffer);

                IPCBufferReader bufferReader = new IPCBufferReader(bReply);
                ushort ipcCmd = bufferReader.PopUInt16();
                dataPack.CascadeStatus = bufferReader.PopInt32();
                dataPack.SetAccessCMTime(bufferReader.PopUnicodeStrFromAsciiStr());
                dataPack.ServerSettingXML = bufferReader.PopUnicodeStr();

                Trace.Assert(ipcCmd == (ushort)CasMcpCmd.SC_CAS_QUERY_SERVER_SETTING_REPLY);
                return (int)ipcCmd;
            }
        }

        /// <summary>
        /// Check if a SSO session is valid.
        /// </summary>
        public int CheckSSOSession( int iPort, string strSessionData, out string strSSOResponse )
        {
            using (StreamBuffer buffer = new StreamBuffer())
            {
                buffer.AddSalt(Helper.Secret);
				buffer.AddInt16((short)CasMcpCmd.SC_CAS_CHECK_SSO_SESSION_REQUEST);
                // Session data goes as ASCII, not UTF-16: a 4-byte length that counts a trailing
                // NUL, then the bytes and the NUL; characters outside ASCII are replaced during
                // encoding.
                buffer.AddAnsiStr(strSessionData);

                IPCClient ipcClient = new IPCClient(m_ServerAddress, "ID_CAS_PROCESSOR", iPort);
                byte[] bReply = ipcClient.Send(buffer);

                IPCBufferReader bufferReader = new IPCBufferReader(bReply);
                ushort ipcCmd = bufferReader.PopUInt16();
                int iRet = bufferReader.PopInt32();
                // The response text follows the Int32 result and is decoded as ASCII without its
                // trailing NUL.
                strSSOResponse = bufferReader.PopUnicodeStrFromAsciiStr();

                Trace.Assert(ipcCmd == (ushort)CasMcpCmd.SC_CAS_CHECK_SSO_SESSION_REPLY);

                return iRet;
            }
        }

        /// <summary>
        /// Check if this server is a cascading child.
        /// </summary>
        public bool IsCascadingChild( int iPort )
        {
            using (StreamBuffer buffer = new StreamBuffer())
            {
                buffer.AddSalt(Helper.Secret);
				buffer.AddInt16((short)CasMcpCmd.SC_CAS_QUERY_CASCADING_STATE_REQUEST);

                IPCClient ipcClient = new IPCClient(m_ServerAddress, "ID_CAS_PROCESSOR", iPort);
                byte[] bReply = ipcClient.Send(buffer);

                IPCBufferReader bufferReader = new IPCBufferReader(bReply);
                ushort ipcCmd = bufferReader.PopUInt16();
                int uiCascadingState = bufferReader.PopInt32();

                Trace.Assert(ipcCmd == (ushort)CasMcpCmd.SC_CAS_QUERY_CASCADING_STATE_REPLY);

                // Only a state of exactly 1 counts as a child; 0, 2 or any other value yields
                // false.
                return ( 1 == uiCascadingState );
            }
        }


        /// <summary>
        /// TVCSMsgType
        /// </summary>
        public enum CasMcpCmd
        {
            /// <summary>
            /// Apart from this base value, each request id is paired with a reply id one higher,
            /// such as 5013 and 5014, and the methods here assert that pairing on every reply they
            /// read.
            /// </summary>
            TVCS_MSG_CASCADING_BASE					= 5000,
            SC_CAS_REGISTER_REQUEST					= 5013,		//Cascade
            SC_CAS_REGISTER_REPLY					= 5014,
            SC_CAS_UNREGISTER_REQUEST				= 5015,
            SC_CAS_UNREGISTER_REPLY					= 5016,
            SC_CAS_TEST_CONNECTION_REQUEST			= 5017,
            SC_CAS_TEST_CONNECTION_REPLY			= 5018,
            SC_CAS_QUERY_SERVER_SETTING_REQUEST		= 5019,
            SC_CAS_QUERY_SERVER_SETTING_REPLY		= 5020,
            SC_CAS_CHECK_SSO_SESSION_REQUEST		= 5021,
            SC_CAS_CHECK_SSO_SESSION_REPLY			= 5022,
            SC_CAS_SEND_BRAVIBEX_STREAM_REQUEST			= 5023,
            SC_CAS_SEND_BRAVIBEX_STREAM_REPLY			= 5024,
            SC_CAS_SEND_BRAVIBEX_FILE_REQUEST			= 5025,
            SC_CAS_SEND_BRAVIBEX_FILE_REPLY				= 5026,
            SC_CAS_UPDATE_SETTING_REQUEST			= 5027,
            SC_CAS_UPDATE_SETTING_REPLY				= 5028,
            SC_CAS_PL_IPC_REQUEST					= 5029,
            SC_CAS_PL_IPC_REPLY						= 5030,
            SC_PL_CAS_IPC_REQUEST					= 5031,
            SC_PL_CAS_IPC_REPLY						= 5032,
            SC_CAS_POST_BRAVIBEX_STREAM_REQUEST			= 5033,
            SC_CAS_POST_BRAVIBEX_STREAM_REPLY			= 5034,
            SC_CAS_CHILD_DATA_SYNC_REQUEST			= 5035,
            SC_CAS_CHILD_DATA_SYNC_REPLY			= 5036,
            SC_CAS_LOG_UPLOAD_DIRECT_INSERT_REQUEST	= 5037,
            SC_CAS_LOG_UPLOAD_DIRECT_INSERT_REPLY	= 5038,
            SC_CAS_QUERY_CASCADING_STATE_REQUEST	= 5039,
            SC_CAS_QUERY_CASCADING_STATE_REPLY		= 5040
        }

    }
}
