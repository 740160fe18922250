/*
 * Connection details plus a sync status, a root domain and a setting sequence identifier.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class ADDomainRecord : ADConnectInfo
    {
        public SyncStatus Status { get; set; }
        public string RootDomain { get; set; }
        public string SettingSeqID { get; set; }
    }
}
