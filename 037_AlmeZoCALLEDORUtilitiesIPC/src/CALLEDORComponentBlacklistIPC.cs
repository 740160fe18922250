/*
 * Packs node identifiers and blacklist entries into one request, sends it over IPC to a process on
 * the local machine at the caller's port, and then reads back the reply's command id. The request
 * holds the salt, the request command id, the user id and the login token. Each list follows,
 * written as a count and then its items.
 */
using System;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.Web;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Diagnostics;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    public class CALLEDORComponentBlacklistIPC
    {
        public enum Cmd
        {
            TVCS_MSG_BASE16 = 2100,
            EN_CMD_DEPLOY_COMPONENT_BLACKLIST_REQUEST = 2123,
            EN_CMD_DEPLOY_COMPONENT_BLACKLIST_REPLY = 2124,
        }

        /// <summary>
        /// One blacklist entry, written as Type, then ID, then Blacklist as a Unicode string, in
        /// that order.
        /// </summary>
        public struct SBlacklist
        {
            public int Type;
            public int ID;
            public string Blacklist;
        }

        
        private const string m_ServerAddress = "127.0.0.1";
        private const int    m_bufferSize    = 4096;

        /// <summary>
        /// A null list throws at Count before anything is sent. An empty list is sent as a count of
        /// zero with no items.
        /// </summary>
        public void DeployBlacklist(int port, string user_id, string login_token, List<string> nodeinfo_list, List<SBlacklist> blacklist)
        {
            using (StreamBuffer sBuf = new StreamBuffer())
            {
                sBuf.AddSalt(Helper.Secret);
                sBuf.AddUInt16((ushort)Cmd.EN_CMD_DEPLOY_COMPONENT_BLACKLIST_REQUEST);
                sBuf.AddUnicodeStr(user_id);
                sBuf.AddAnsiStr(login_token);

                // nodeinfo_list
                sBuf.AddInt(nodeinfo_list.Count);
                foreach (string nodeinfo in nodeinfo_list)
                {
                    sBuf.AddAnsiStr(nodeinfo);
                }

                //blacklist
                sBuf.AddInt(blacklist.Count);
                foreach (SBlacklist data in blacklist)
                {
                    sBuf.AddInt(data.Type);
                    sBuf.AddInt(data.ID);
                    sBuf.AddUnicodeStr(data.Blacklist);
                }

                // Send message
                IPCClient clientNode = new IPCClient(m_ServerAddress, "ID_CMD_PROCESSOR", port);
                byte[] bufNode = clientNode.Send(sBuf);

                IPCBufferReader stream = new IPCBufferReader(bufNode);
                ushort usReplyMsg = stream.PopUInt16();

                // The reply is checked only to see whether its first ushort equals the reply
                // command id; nothing after it is read.
                Trace.Assert(usReplyMsg == (ushort)Cmd.EN_CMD_DEPLOY_COMPONENT_BLACKLIST_REPLY);
            }
        }
    }
}
