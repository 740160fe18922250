/*
 * Plain ordered list of ITMCMJobStep items with no added behavior.
 */
using System.Collections.ObjectModel;

namespace AlmeZo.CALLEDOR.JobEngine
{
    public class ITMCMJobStepCollection : Collection<ITMCMJobStep>
    {
    }

}
