/*
 * Describes one directory group by DN, GUID, SID, domain, root domain and name, with its members
 * as a list of strings and two integer counters.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class ADGroupObj
    {
        public string DN { get; set; }
        public string GUID { get; set; }
        public string Domain { get; set; }
        public string Name { get; set; }
        public string SID { get; set; }
        public int ReferenceCount { get; set; }
        public int MemberGotten { get; set; }
        public string RootDomain { get; set; }
        public List<string> Members { get; set; }
    }
}
