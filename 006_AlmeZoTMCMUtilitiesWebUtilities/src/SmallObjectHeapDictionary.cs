using System;
using System.Collections.Generic;

namespace CALLEDOR.Utilities.Data.SmallObjectUtils
{
    /// <summary>
    /// Companions of SmallObjectHeapList/HashSet that 003 uses (written from its calls: Add, indexer,
    /// TryGetValue, ContainsKey, Keys, enumeration, and passing where a Dictionary is taken).
    /// </summary>
    public class SmallObjectHeapDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public SmallObjectHeapDictionary() { }
        public SmallObjectHeapDictionary(IEqualityComparer<TKey> comparer) : base(comparer) { }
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

        public static SmallObjectHeapDictionary<TKey, TValue> ToSmallObjectDictionary<T, TKey, TValue>(this IEnumerable<T> source,
            Func<T, TKey> key, Func<T, TValue> value, IEqualityComparer<TKey> comparer)
        {
            SmallObjectHeapDictionary<TKey, TValue> dic = new SmallObjectHeapDictionary<TKey, TValue>(comparer);
            foreach (T item in source)
                dic.Add(key(item), value(item));
            return dic;
        }

        /// <summary>Hands the items to the action in batches of at most count items (003's database flushes).</summary>
        public static void DoActionWhileCounting<T>(this IEnumerable<T> source, int count, Action<SmallObjectHeapList<T>> action)
        {
            SmallObjectHeapList<T> batch = new SmallObjectHeapList<T>();
            foreach (T item in source)
            {
                batch.Add(item);
                if (batch.Count >= count) { action(batch); batch = new SmallObjectHeapList<T>(); }
            }
            if (batch.Count > 0)
                action(batch);
        }
    }
}
