/*
 * Declares a job contract that takes string key-value parameters and returns a bool.
 */
using System.Collections.Generic;

namespace SchedulerHandler.Interface
{
    public interface IDynamicJob
    {
        bool Process(Dictionary<string, string> dictParm);
    }
}
