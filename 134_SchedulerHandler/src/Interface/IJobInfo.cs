/*
 * Contract that describes a job through a description, a DLL name and command text.
 */
namespace SchedulerHandler.Interface
{
    public interface IJobInfo
    {
        string JobDescription();
        string DllName();
        string CommandText();
    }
}
