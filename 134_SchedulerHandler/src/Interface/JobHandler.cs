/*
 * Abstract base for job handlers whose constructor loads the default configurations each time a
 * handler is created.
 */
using Core.Utility.CommandUtil;

namespace SchedulerHandler.Interface
{
    public abstract class JobHandler
    {
        protected JobHandler()
        {
            var configUtil = CommandUtilFactory.CreateConfigUtil();
            configUtil.LoadDefaultConfigs();
        }
    }
}
