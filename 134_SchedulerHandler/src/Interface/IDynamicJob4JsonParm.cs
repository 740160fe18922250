/*
 * Job contract that takes string key-value parameters plus a JSON string and returns a bool.
 */
using System.Collections.Generic;

namespace SchedulerHandler.Interface
{
    public interface IDynamicJob4JsonParm
    {
        bool ProcessImpl(Dictionary<string, string> dictParm, string jsonParm);
    }
}
