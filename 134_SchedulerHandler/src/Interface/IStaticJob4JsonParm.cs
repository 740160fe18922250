/*
 * Job contract that takes only a JSON parameter string and returns a bool.
 */
namespace SchedulerHandler.Interface
{
    public interface IStaticJob4JsonParm
    {
        bool ProcessImp(string jsonParm);
    }
}
