/*
 * Fourteen task states numbered implicitly from 0 (NEW) to 13; inserting a member mid-list
 * renumbers every later state and changes any value compared by number.
 */
namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum MDRTaskStatus
    {
        NEW,
        MDR_WAIT_APPROVE,
        MDR_DEVICE_NOT_AVAILABLE,
        MDR_ADMIN_REJECTED,
        MDR_ADMIN_APPROVED,
        MDR_ONGOING,
        MDR_RESULT_UPLOADING,
        MDR_FINISHED_SUCCESS,
        MDR_FINISHED_FAILED,
        MDR_FINISHED_TIMEOUT,
        MDR_AGENT_UNREACHABLE,
        MDR_AGENT_DISABLED,
        MDR_AGENT_UNMANAGED,
        MDR_AGENT_NO_CAPABILITY
    }
}
