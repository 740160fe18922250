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
        // 139's pull from the hub keeps the last query id, which 140 reads only for REPUTATION_SO_SYNC; 009's DD Cloud
        // results (files or C&C) skip the id, and 140 takes their sender from m_DDCloud_ProductID for HUB_TO_EDGE_SO_SYNC.
        Mode1 = HubNode,
        REPUTATION_SO_SYNC = HubNode,
        FILE_OR_CNC = DDCloud,
        HUB_TO_EDGE_SO_SYNC = DDCloud
    }
}
