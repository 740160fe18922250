// Written from its caller (144 UpdateUtility.SendDeployNowCommand): registers the super user's login token
// for a deploy-now command and removes it afterwards. No part gives the token service's messages, so the
// tokens are kept in this process; the constructor reads the command processor's port as CALLEDORDeployNowIPC does.
using System.Collections.Generic;
using System.Data.SqlClient;

namespace AlmeZo.CALLEDOR.Utilities.IPC
{
    public class CALLEDORLoginTokenIPC
    {
        private static readonly Dictionary<string, string> s_tokens = new Dictionary<string, string>();
        private readonly int m_port;

        public CALLEDORLoginTokenIPC(string connStr)
        {
            using (SqlConnection conn = new SqlConnection(connStr))
            using (SqlCommand cmd = new SqlCommand("SELECT PI_ListenPort FROM tb_ProcessInfo WITH(NOLOCK) WHERE PI_Name='ID_CMD_PROCESSOR'", conn))
            {
                conn.Open();
                object port = cmd.ExecuteScalar();
                m_port = port == null ? 0 : System.Convert.ToInt32(port);
            }
        }

        public void RegisterLoginToken(string strUserName, string strLoginToken) { lock (s_tokens) s_tokens[strLoginToken ?? ""] = strUserName; }

        public void UnRegisterLoginToken(string strLoginToken) { lock (s_tokens) s_tokens.Remove(strLoginToken ?? ""); }
    }
}
