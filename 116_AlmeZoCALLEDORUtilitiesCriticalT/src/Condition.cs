/*
 * One pattern rule: a log field ID, a RuleOpID operator stored as an int, and the values to
 * compare that field against.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.CriticalThreatEngine
{
    enum RuleOpID
    {
        Equal = 0,
        NotEqual,
        Prefix,
        Suffix,
        Contain
    }

    class Condition
    {
        public int ID { get; set; }
        public int ruleOpId { get; set; }
        public List<string> values { get; set; }
    }
}
