/*
 * Internal JSON parameter shape for schedule tasks that carries one integer task type.
 */
namespace SchedulerHandler.JsonParm.Task
{
    internal class ScheduleTaskJsonParm
    {
        public int TaskType { get; set; }
    }
}
