// Written from its caller (ADUserQueryModule) after its siblings in 037 (CALLEDORSystemConfigIPC):
// AD user queries sent to the command processor ("ID_CMD_PROCESSOR") on 127.0.0.1; each method
// returns the raw reply (a 16-bit flag, then the result XML as a Unicode string). The message IDs
// are not known from any part; these are this class's own.
using System;
using System.Collections;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    public class CALLEDORQueryADUserInfoIPC
    {
        public enum enQueryADUserInfoIPCMessage
        {
            SC_CMD_QUERY_AD_USERS_INFO_REQUEST = 7101,
            SC_CMD_SEARCH_AD_USER_INFO_REQUEST = 7103,
            SC_CMD_QUERY_AD_USERS_STATUS_REQUEST = 7105
        }
        const string m_ServerAddress = @"127.0.0.1";
        private readonly int m_port;

        public CALLEDORQueryADUserInfoIPC(int port) { m_port = port; }

        private byte[] Send(enQueryADUserInfoIPCMessage id, Action<StreamBuffer> fields)
        {
            using (StreamBuffer request = new StreamBuffer())
            {
                request.AddSalt(Helper.Secret);
                request.AddUInt16((UInt16)id);
                fields(request);
                return new IPCClient(m_ServerAddress, "ID_CMD_PROCESSOR", m_port).Send(request);
            }
        }

        public byte[] QueryADUsersInfo(string strDescription, string strBaseDN, int iMaxCount)
        {
            return Send(enQueryADUserInfoIPCMessage.SC_CMD_QUERY_AD_USERS_INFO_REQUEST, r => r.AddUnicodeStr(strDescription).AddUnicodeStr(strBaseDN).AddInt32(iMaxCount));
        }

        public byte[] SearchADUserInfo(string strUserName, string strDomainName, int iCategory)
        {
            return Send(enQueryADUserInfoIPCMessage.SC_CMD_SEARCH_AD_USER_INFO_REQUEST, r => r.AddUnicodeStr(strUserName).AddUnicodeStr(strDomainName).AddInt32(iCategory));
        }

        public byte[] QueryADUsersStatus(int iCount, ref ArrayList domainUsers, ref ArrayList objectGuids, ref ArrayList baseDNs)
        {
            ArrayList users = domainUsers, guids = objectGuids, dns = baseDNs;
            return Send(enQueryADUserInfoIPCMessage.SC_CMD_QUERY_AD_USERS_STATUS_REQUEST, r =>
            {
                r.AddInt32(iCount);
                for (int i = 0; i < iCount; i++)
                    r.AddUnicodeStr((string)users[i]).AddUnicodeStr((string)guids[i]).AddUnicodeStr((string)dns[i]);
            });
        }
    }
}
