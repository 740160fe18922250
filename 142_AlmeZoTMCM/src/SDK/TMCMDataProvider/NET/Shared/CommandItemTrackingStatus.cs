/*
 * Tracking codes for a command item, grouped by leading digit: 1xx success, 4xx in progress, 7xx
 * and 990 failure. ProcessTerminationing shares 410 with In_Progress_Submit.
 */
namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    public enum CommandItemTrackingStatus
    {
        Success_Success = 110,
        Success_Not_Supported = 120,
        Success_Skip = 130,
        In_Progress_Submit = 410,
        In_Progress_Tracking = 420,
        In_Progress_Accepted = 430,
        Failure_Time_Out = 710,
        Failure_Cancelled = 720,
        Failure_Not_Available = 730,
        Failure_Failure = 990,
        // Names the Core parts (130-135) use
        ProcessTerminationing = In_Progress_Submit,

    }
}
