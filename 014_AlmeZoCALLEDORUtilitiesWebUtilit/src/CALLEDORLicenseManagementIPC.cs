// Written from its callers (LicenseManagementModule, 101 ProductLicenseUtility): the licence requests to the
// command processor over 037's IPC, in the form of the other CALLEDOR*IPC classes. GetACInfo hands back the
// reply as it came (reply code 8504 first); DeployACRequest gives ID_SUCCESS when the reply's result is 0.
using AlmeZo.TMCM.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    public class CALLEDORLicenseManagementIPC
    {
        public enum enMessage { SC_GET_AC_INFO_REQUEST = 8503, SC_GET_AC_INFO_REPLY, SC_DEPLOY_AC_REQUEST, SC_DEPLOY_AC_REPLY }

        private const string m_ServerAddress = "127.0.0.1";
        private readonly int m_port;

        public CALLEDORLicenseManagementIPC(int port)
        {
            m_port = port;
        }

        public byte[] GetACInfo(string ac)
        {
            using (StreamBuffer buf = new StreamBuffer())
            {
                buf.AddSalt(Helper.Secret).AddUInt16((ushort)enMessage.SC_GET_AC_INFO_REQUEST).AddAnsiStr(ac);
                return new IPCClient(m_ServerAddress, m_port).Send(buf);
            }
        }

        public LicenseManagemebtRrrorCode DeployACRequest(string ac, string accountID, string entityList, string commandIDs)
        {
            return DeployACRequest(ac, string.Empty, accountID, entityList, commandIDs);
        }

        public LicenseManagemebtRrrorCode DeployACRequest(string ac, string description, string accountID, string entityList, string commandIDs)
        {
            using (StreamBuffer buf = new StreamBuffer())
            {
                buf.AddSalt(Helper.Secret).AddUInt16((ushort)enMessage.SC_DEPLOY_AC_REQUEST).AddAnsiStr(ac).AddUnicodeStr(description)
                   .AddUnicodeStr(accountID).AddAnsiStr(entityList).AddAnsiStr(commandIDs);
                IPCBufferReader reply = new IPCBufferReader(new IPCClient(m_ServerAddress, m_port).Send(buf));
                return reply.PopUInt16() == (ushort)enMessage.SC_DEPLOY_AC_REPLY && reply.PopInt32() == 0
                    ? LicenseManagemebtRrrorCode.ID_SUCCESS : LicenseManagemebtRrrorCode.ID_FAIL;
            }
        }
    }
}
