// Written from its callers (127 ParmDictionary and the Core parts 124-135, imported there as
// CommonDefinition.Entity and Core.Common.CommonDefinition.Entity: one class, under the Core.Common name).
using System.Collections.Generic;

namespace Core.Common.CommonDefinition.Entity
{
    /// <summary>The Core parts' dictionary: a Dictionary under the project's own name.</summary>
    public class MyDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
