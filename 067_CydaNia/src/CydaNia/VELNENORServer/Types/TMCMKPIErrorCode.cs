// TMCMKPIErrorCode: written from its callers (KPIResultForCALLEDOR, PhpInterface.KPIResults.cs): the state of
// the KPI schedule the server reports with a KPI result.
namespace CydaNia.VELNENORServer.Types
{
    public enum TMCMKPIErrorCode { Success = 0, ScheduleNotSet = 1, ScheduleRunning = 2 }
}
