// Written from their callers (ScanSummaryUtil, ServerUtil): the scan summary states and the product
// types and plugin ids of managed servers (ServerUtil: "Win =15;Mac=31001"; AgentUtil asks for product 31001).
namespace Core.Utility.CommandUtil.Util
{
    public enum ScanStatus
    {
        Processing = 1,
        Complete = 2,
    }

    public enum ProductType
    {
        Win = 15,
        Mac = 31001,
    }

    /// <summary>The plugin id that goes with the product type (ProductInfo.ProductPluginID: 9 for both).</summary>
    public enum ProductVersion
    {
        Win = 9,
        Mac = 9,
    }
}

namespace Core.Utility.CommandUtil.Util
{
    /// <summary>
    /// Written from its caller (ProcessTerminationUtil.UpdateAgentCmdTrackingStatus): an agent's
    /// process-termination status as a command tracking status. The agent's codes are not in the
    /// code; 1 is taken as done, 0 as still running, any other as failed.
    /// </summary>
    public static class ProcessTerminationStatus
    {
        public static AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.CommandItemTrackingStatus GetCommandItemTrackingStatus(int status)
        {
            switch (status)
            {
                case 1: return AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.CommandItemTrackingStatus.Success_Success;
                case 0: return AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.CommandItemTrackingStatus.In_Progress_Tracking;
                default: return AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.CommandItemTrackingStatus.Failure_Failure;
            }
        }
    }
}
