namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum SOSyncScenario
    {
        /// <summary>
        /// Implicit ordinals, so HubNode is 0.
        /// </summary>
        HubNode,
        DDCloud
    }
}
