namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum SOSyncScenario
    {
        /// <summary>
        /// Implicit ordinals, so HubNode is 0.
        /// </summary>
        HubNode,
        DDCloud,
        // The names 140 (McpBlackListUtility), 139 (SyncSo_Pull) and 009 (DDCloudService) give the scenarios:
        // the hub-to-edge pull, the DD Cloud sandbox results (files or C&C) and the reputation sync.
        HUB_TO_EDGE_SO_SYNC = HubNode,
        Mode1 = HubNode,
        FILE_OR_CNC = DDCloud,
        REPUTATION_SO_SYNC
    }
}
