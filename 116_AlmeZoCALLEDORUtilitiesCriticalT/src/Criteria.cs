/*
 * Pattern entry: logs of logType that meet every condition are tagged with category.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.CriticalThreatEngine
{
    class Criteria
    {
        public int logType { get; set; }
        public int category { get; set; }
        public List<Condition> conditions { get; set; }
    }
}
