// Written from their callers (129 RequestJson, ShowScanSummaryListResultDataResponseJson): the task type
// a V1 request carries to a managed server (a CEF task, as Status.TaskType counts them) and the
// state of a scan task as the console shows it (same numbers as 126's ScanStatus).
namespace Core.Common.CommonDefinition.Type
{
    public enum TaskType
    {
        V1 = Status.TaskType.CEF,
        ScanNow = V1, // name 134 uses for the create-scan request
    }

    public enum TaskProcessStatus
    {
        Processing = 1,
        Finished = 2,
    }
}
