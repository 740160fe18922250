// Stands in for Wintellect.PowerCollections (no NuGet package serves it): Set<T>, the only type
// the project uses (151's LogMetaQuery: Add and enumeration).
using System.Collections;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
    public class Set<T> : IEnumerable<T>
    {
        private readonly HashSet<T> items = new HashSet<T>();

        public bool Add(T item) { return items.Add(item); }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
