/*
 * Supplies the JobHandler for scheduled tasks. A handler stored through SetScheduleTask is
 * returned when one is set; otherwise each call builds a new ScheduleTaskJobHandler.
 */
using SchedulerHandler.Interface;
using SchedulerHandler.Task;
using log4net;
using CommonDefinition;

namespace SchedulerHandler
{
    public class SchedulerHandlerFactory
    {
        private static JobHandler m_scheduleTask = null;

        public static JobHandler CreateScheduleTask()
        {
            if (m_scheduleTask != null)
            {
                return m_scheduleTask;
            }
            return new ScheduleTaskJobHandler(); ;
        }
        public static void SetScheduleTask(JobHandler value)
        {
            m_scheduleTask = value;
        }
    }
}
