/*
 * Holds the login ID, password, address and domain as plain settable properties with no checks;
 * each value is null until set.
 */
namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    /// <summary>
    /// Wraper for ldap connection
    /// </summary>
    public class ADSyncConnectInfo
    {
        private string strLoginID;
        private string strPwd;
        private string strAddress;
        private string strDomain;

        public ADSyncConnectInfo()
        {

        }
        public string LoginID { get { return strLoginID; } set { strLoginID = value; } }
        public string Password { get { return strPwd; } set { strPwd = value; } }
        public string Address { get { return strAddress; } set { strAddress = value; } }

        public string Domain { get { return strDomain; } set { strDomain = value; } }
    }
}
