/*
 * Parameterless job contract whose single Process method returns a bool result.
 */
namespace SchedulerHandler.Interface
{
    public interface IStaticJob
    {
        bool Process();
    }
}
