/*
 * Implements a generic set that spreads its items over a list of inner HashSets holding at most
 * 5000 each, so no single inner set grows with the whole collection. New items go to the last
 * inner set, and a new one is started when that fills. Every inner set before the last is kept
 * exactly full; Count and the refill after each removal both depend on that rule. Membership
 * checks walk the inner sets in order, all sharing one comparer, so an item is stored in at most
 * one of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CALLEDOR.Utilities.Data.SmallObjectUtils
{
    public class SmallObjectHeapHashSet<T> : ISet<T>
    {

        /// <summary>
        /// Inner sets in fill order; all but the last hold exactly 5000 items, and an emptied last
        /// set can remain in the list, which Count still reads correctly.
        /// </summary>
        private List<HashSet<T>> m_InternalList = new List<HashSet<T>>();

        private IEqualityComparer<T> m_comparer;
        public SmallObjectHeapHashSet() : this(null) { }

        public SmallObjectHeapHashSet(IEqualityComparer<T> comparer)
        {
            // A null comparer falls back to the default one; every inner set is built with this
            // comparer, so equality is judged the same way in all of them.
            this.m_comparer = comparer ?? EqualityComparer<T>.Default;
        }

        public IEqualityComparer<T> Comparer
        {
            get { return m_comparer; }
        }

        /// <summary>
        /// Restores the rule that every inner set but the last holds 5000 items: an under-full set
        /// pulls items from the next one, and a set emptied that way is dropped. Example: with sets
        /// of 5000, 5000 and 300, removing one item from the first leaves 4999; it pulls one from
        /// the second, which then pulls one from the third, ending at 5000, 5000 and 299.
        /// </summary>
        private void OrganizeInternalList()
        {
            for (int i = 0; i < m_InternalList.Count; i++)
            {
                // The loop repeats because the next set may run out before this one is full; once
                // that set is dropped, the following set becomes the new next one.
                while (i < m_InternalList.Count - 1 && m_InternalList[i].Count < 5000)
                {
                    int addCount = 5000 - m_InternalList[i].Count;
                    if (addCount > m_InternalList[i + 1].Count) addCount = m_InternalList[i + 1].Count;

                    for (int j = 0; j < addCount; j++)
                    {
                        // Items move one at a time, each taken from the front of the next set's
                        // enumeration; order inside a HashSet carries no meaning.
                        var t = m_InternalList[i + 1].First();
                        m_InternalList[i].Add(t);
                        m_InternalList[i + 1].Remove(t);
                    }
                    if (m_InternalList[i + 1].Count == 0)
                    {
                        m_InternalList.RemoveAt(i + 1);
                    }
                }

                // Spills items beyond 5000 into the next set, creating one when this set is the
                // last.
                if (m_InternalList[i].Count > 5000)
                {
                    int removeCount = m_InternalList[i].Count - 5000;
                    if (i == m_InternalList.Count - 1)
                    {
                        m_InternalList.Add(new HashSet<T>(m_comparer));
                    }

                    for (int j = 0; j < removeCount; j++)
                    {
                        var t = m_InternalList[i].Last();
                        m_InternalList[i + 1].Add(t);
                        m_InternalList[i].Remove(t);
                    }
                }

            }
            if (m_InternalList.Count == 0 && m_InternalList[0].Count == 0)
            {
                m_InternalList.Clear();
            }
        }

        /// <summary>
        /// Returns false for an item already present in any inner set; otherwise it appends the
        /// item to the last set, so the true from the inner Add means the item is new.
        /// </summary>
        public bool Add(T item)
        {
            if (Contains(item))
            {
                return false;
            }
            else
            {
                // Starts a new inner set when none exist or the last is full; with 5000 items
                // stored, the 5001st item opens a second set.
                if (m_InternalList.Count == 0 || m_InternalList[m_InternalList.Count - 1].Count >= 5000)
                {
                    m_InternalList.Add(new HashSet<T>(m_comparer));
                }
                return m_InternalList[m_InternalList.Count - 1].Add(item);
            }
        }

        public void ExceptWith(IEnumerable<T> other)
        {
            // A snapshot of other is taken first, so other may be this same set while Remove
            // changes and refills the inner sets.
            foreach (var item in other.ToList())
            {
                this.Remove(item);
            }
        }

        /// <summary>
        /// Keeps only items also in other, compared with this set's comparer; the snapshot of this
        /// set lets Remove change the inner sets during the loop.
        /// </summary>
        public void IntersectWith(IEnumerable<T> other)
        {
            var otherSet = new HashSet<T>(other, m_comparer);
            foreach (var item in this.ToList())
            {
                if (!otherSet.Contains(item))
                {
                    this.Remove(item);
                }
            }
        }

        /// <summary>
        /// Other is de-duplicated with this set's comparer before counting, so repeats in other do
        /// not count. Example: this {a, b} against a, b, b, c gives 2 &lt; 3 and both found, so
        /// true.
        /// </summary>
        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            var otherSet = new HashSet<T>(other, m_comparer);
            return this.Count < otherSet.Count && this.All(item => otherSet.Contains(item));
        }

        /// <summary>
        /// True only when this set is strictly larger and holds every distinct item of other.
        /// </summary>
        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            var otherSet = new HashSet<T>(other, m_comparer);
            return this.Count > otherSet.Count && otherSet.All(item => this.Contains(item));
        }

        /// <summary>
        /// An empty set is a subset of anything, since All over no items is true.
        /// </summary>
        public bool IsSubsetOf(IEnumerable<T> other)
        {
            var otherSet = new HashSet<T>(other, m_comparer);
            return this.All(item => otherSet.Contains(item));
        }

        /// <summary>
        /// No de-duplication is needed, since each item of other just has to be found; an empty
        /// other gives true.
        /// </summary>
        public bool IsSupersetOf(IEnumerable<T> other)
        {
            return other.All(item => this.Contains(item));
        }

        /// <summary>
        /// Stops at the first item of other found here; an empty other gives false.
        /// </summary>
        public bool Overlaps(IEnumerable<T> other)
        {
            return other.Any(item => this.Contains(item));
        }

        /// <summary>
        /// Items here are already unique, so equal counts plus every distinct item of other being
        /// present proves both hold the same items.
        /// </summary>
        public bool SetEquals(IEnumerable<T> other)
        {
            var otherSet = new HashSet<T>(other, m_comparer);
            return this.Count == otherSet.Count && otherSet.All(item => this.Contains(item));
        }
        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            // Other is de-duplicated first so a repeated item is not removed and then added back;
            // the loop runs over that separate set, so changing this set is allowed.
            var otherSet = new HashSet<T>(other, m_comparer);
            foreach (var item in otherSet)
            {
                if (!this.Remove(item))
                {
                    this.Add(item);
                }
            }
        }

        /// <summary>
        /// Adds each item of a snapshot of other; items already present are skipped by Add.
        /// </summary>
        public void UnionWith(IEnumerable<T> other)
        {
            foreach (var item in other.ToList())
            {
                this.Add(item);
            }
        }

        /// <summary>
        /// The ICollection form drops Add's result.
        /// </summary>
        void ICollection<T>.Add(T item)
        {
            this.Add(item);
        }

        /// <summary>
        /// Empties each inner set and then drops them all, so the next Add starts a fresh one.
        /// </summary>
        public void Clear()
        {
            foreach (HashSet<T> set in m_InternalList)
            {
                set.Clear();
            }
            m_InternalList.Clear();
        }

        /// <summary>
        /// Checks the inner sets in order; the cost grows with the number of sets, about one per
        /// 5000 items.
        /// </summary>
        public bool Contains(T item)
        {
            foreach (HashSet<T> set in m_InternalList)
            {
                if (set.Contains(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null array, ArgumentOutOfRangeException for a
        /// negative index, and ArgumentException when Count items do not fit after arrayIndex.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            if (array == null)
            {
                throw new ArgumentNullException();
            }
            int count = this.Count;
            if (arrayIndex < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (arrayIndex + count > array.Length)
            {
                throw new ArgumentException();
            }

            // Copies set by set, advancing the offset by each set's size, so the array order
            // matches enumeration order.
            int idx = arrayIndex;
            foreach (var set in m_InternalList)
            {
                set.CopyTo(array, idx);
                idx += set.Count;
            }
        }

        public int Count
        {
            get
            {
                if (m_InternalList.Count == 0)
                {
                    return 0;
                }
                else
                {
                    // Relies on all sets but the last being full: with 3 sets and 120 items in the
                    // last, Count is 2 * 5000 + 120 = 10120.
                    return (m_InternalList.Count - 1) * 5000 + m_InternalList[m_InternalList.Count - 1].Count;
                }
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(T item)
        {
            bool found = false;
            // Items are unique across sets, so at most one set holds the item; a successful
            // removal leaves a hole that OrganizeInternalList fills from later sets.
            foreach (HashSet<T> set in m_InternalList)
            {
                if (set.Contains(item))
                {
                    found = set.Remove(item);
                }
            }
            if (found)
            {
                OrganizeInternalList();
            }
            return found;
        }


        /// <summary>
        /// Yields set by set, in the order the inner sets are listed.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            foreach (HashSet<T> tempSet in m_InternalList)
            {
                foreach (var item in tempSet)
                {
                    yield return item;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }



    }
}
