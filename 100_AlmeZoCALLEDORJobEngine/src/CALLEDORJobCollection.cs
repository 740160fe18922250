/*
 * Plain ordered list of jobs; CALLEDORScheduleJobInfo keeps every loaded or added job in one.
 */
using System.Collections.ObjectModel;

namespace AlmeZo.CALLEDOR.JobEngine
{
    public class CALLEDORJobCollection : Collection<CALLEDORJob>
    {
    }

}
