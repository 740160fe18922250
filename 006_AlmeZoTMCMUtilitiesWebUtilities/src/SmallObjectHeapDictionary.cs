using System.Collections.Generic;

namespace CALLEDOR.Utilities.Data.SmallObjectUtils
{
    /// <summary>
    /// Companions of SmallObjectHeapList/HashSet that 003 uses (written from its calls: Add, indexer,
    /// TryGetValue, ContainsKey, Keys, enumeration, and passing where a Dictionary is taken).
    /// </summary>
    public class SmallObjectHeapDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }

    public class SmallObjectHeapSortedDictionary<TKey, TValue> : SortedDictionary<TKey, TValue>
    {
    }

    public static class SmallObjectHeapExtensions
    {
        public static SmallObjectHeapList<T> ToSmallObjectHeapList<T>(this IEnumerable<T> source)
        {
            return new SmallObjectHeapList<T>(source);
        }
    }
}
