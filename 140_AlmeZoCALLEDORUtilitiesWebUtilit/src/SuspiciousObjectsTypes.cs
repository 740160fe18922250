// Written from their callers (SuspiciousObjectsModule.2.cs, CalledorSoDist): the TippingPoint export settings
// as sp_GetSuspiciousObjectDistribution / sp_SetSuspiciousObjectDistribution carry them, and the console's role
// in hub/edge suspicious-object sharing (the "role" column, parsed by name).
using System;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.SuspiciousObjectsModule
{
    public class TippingPointInfo
    {
        public bool BEnableSendToHP { get; set; }
        public bool BEnableTagRiskRating { get; set; }
        public bool BEnableTagProductName { get; set; }
        public bool BEnableTagPublisher { get; set; }
        public bool BEnableTagCategory { get; set; }
        public bool BIsReset { get; set; }
        public int NIsSuccess { get; set; }
        public short Nriskrating { get; set; }
        public string StrServerName { get; set; }
        public string StrUserName { get; set; }
        public string StrPassword { get; set; }
        public string StrTagRiskRating { get; set; }
        public string StrTagProductName { get; set; }
        public string StrTagPublisher { get; set; }
        public string StrTagCategory { get; set; }
        public DateTime? DT_LastUpdateTime { get; set; }
    }

    // 139 SyncSo_Pull/Push compare the role setting with Edge.ToString(), so Edge keeps its own value (and name).
    public enum EnumHubControlManagerRole { none, hub, edge, Edge }
}
