/*
 * Names the audited actions as string constants that all begin with IES_ and follow the three-part
 * layout noted below. Several share the middle part, such as CreateScan in EVENT_GEN_RCA and
 * EVENT_CREATE_ONE_TIME_INV, so only the last part tells them apart.
 */
namespace Core.Common.CommonDefinition.Auditing
{
    /// <summary>
    /// As const fields, these values are copied into calling assemblies at compile time, so
    /// changing one needs those callers rebuilt.
    /// </summary>
    public class AuditEvent
    {
        // ID 格式：PluginId_FunctionID_DetailsID

        public const string EVENT_START_QUICK_INV = "IES_CreateQuickScan_StartQuickInv";

        public const string EVENT_GEN_RCA = "IES_CreateScan_GenRCA";

        public const string EVENT_DELETE_RCA_ENDPOINT = "IES_DeleteScan_DeleteRcaEndpoint";

        public const string EVENT_TERMINATE_OBJECT = "IES_CreateProcessTermination_TerminateObject";

        public const string EVENT_EXPORT_INV_SUMMARY = "IES_ShowFootPrintSvg_ExportInvSummary";

        public const string EVENT_EXPORT_ARTIFACTS_DETAILS = "IES_ShowFootPrintCsv_ExportArtifactsDetails";

        public const string EVENT_CREATE_ONE_TIME_INV = "IES_CreateScan_CreateOneTimeInv";

        public const string EVENT_STOP_ONE_TIME_INV = "IES_SetScanSummaryStatus_StopOneTimeInv";

        public const string EVENT_DELETE_ONE_TIME_INV = "IES_DeleteScan_DeleteOneTimeInv";

        public const string EVENT_CREATE_SCHEDULE_INV = "IES_CreateScanSchedule_CreateScheduleInv";

        public const string EVENT_ENABLE_SCHEDULE_INV = "IES_UpdateScanSummaryStatus_EnableScheduleInv";

        public const string EVENT_DISABLE_SCHEDULE_INV = "IES_UpdateScanSummaryStatus_DisableScheduleInv";

        public const string EVENT_DELETE_SCHEDULE_INV = "IES_DeleteScanSchedule_DeleteScheduleInv";
    }
}
