/*
 * Implements a generic list that stores its items in a list of inner lists of at most 5000 items
 * each, so no single backing array grows with the whole collection. A position maps to an inner
 * list and an offset by dividing by 5000, which is right only because every inner list but the
 * last is kept exactly full. Add appends to the last inner list. Insert and RemoveAt change one
 * inner list, then OrganizeInternalList shifts items between neighbours to restore the full-chunk
 * rule while keeping item order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CALLEDOR.Utilities.Data.SmallObjectUtils
{
    public class SmallObjectHeapList<T> : IList<T>
    {
        /// <summary>
        /// Inner lists in index order; each is created with capacity 5000, and all but the last
        /// hold exactly 5000 items.
        /// </summary>
        private List<List<T>> m_InternalList = new List<List<T>>();

        public SmallObjectHeapList()
        {
        }

        /// <summary>
        /// Appends the items one by one through Add; a null collection throws in the foreach.
        /// </summary>
        public SmallObjectHeapList(IEnumerable<T> collection)
        {
            foreach (var item in collection)
            {
                this.Add(item);
            }
        }

        /// <summary>
        /// Splits a list index into an inner-list number and an offset; for example, 12345 gives
        /// inner list 2 and offset 2345. The values are right only while every earlier inner list
        /// is full.
        /// </summary>
        private void GetIndex(int inputIndex, out int internalListIndex, out int indexInInternalList)
        {
            // For a non-negative index, this floor equals integer division by 5000.
            internalListIndex = Convert.ToInt32(
                Math.Floor((decimal)inputIndex / 5000));
            indexInInternalList = inputIndex % 5000;
        }

        /// <summary>
        /// Restores the full-chunk rule after a single insert or removal while preserving order: an
        /// under-full inner list takes items from the front of the next one, and a list over 5000
        /// pushes its tail onto the front of the next.
        /// </summary>
        private void OrganizeInternalList()
        {
            for (int i = 0; i < m_InternalList.Count; i++)
            {
                // Repeats until this list is full or is the last; a next list emptied by the move
                // is removed, and the one after takes its place.
                while (i < m_InternalList.Count - 1 && m_InternalList[i].Count < 5000)
                {
                    int addCount = 5000 - m_InternalList[i].Count;
                    if (addCount > m_InternalList[i + 1].Count) addCount = m_InternalList[i + 1].Count;

                    // An empty next list gives nothing here and is dropped just below.
                    if (addCount > 0)
                    {
                        // Takes the first items of the next list so the overall order stays the
                        // same. Example: after a removal leaves 4999, 5000 and 10, the first list
                        // pulls one from the second, which pulls one from the third, giving 5000,
                        // 5000 and 9.
                        m_InternalList[i].AddRange(m_InternalList[i + 1].GetRange(0, addCount));
                        m_InternalList[i + 1].RemoveRange(0, addCount);
                    }

                    if (m_InternalList[i + 1].Count == 0)
                    {
                        m_InternalList.RemoveAt(i + 1);
                    }
                }

                // An insert can leave a list at 5001; its last item moves to the front of the next
                // list, which may then overflow in turn on the next pass of the loop. Example:
                // 5000, 5000, 10 with one insert in the first becomes 5000, 5000, 11.
                if (m_InternalList[i].Count > 5000)
                {
                    int removeCount = m_InternalList[i].Count - 5000;
                    if (i == m_InternalList.Count - 1)
                    {
                        // A full last list that overflows opens a new last list.
                        m_InternalList.Add(new List<T>(5000));
                    }
                    m_InternalList[i + 1].InsertRange(0, m_InternalList[i].GetRange(5000, removeCount));
                    m_InternalList[i].RemoveRange(5000, removeCount);
                }

            }
            if (m_InternalList.Count == 0 && m_InternalList[0].Count == 0)
            {
                m_InternalList.Clear();
            }
        }


        #region IList<T> Members

        /// <summary>
        /// Returns the first match, scanning inner lists in order with List.IndexOf; the result i *
        /// 5000 + index counts on earlier lists being full, so a match at offset 7 in list 2 gives
        /// 10007.
        /// </summary>
        public int IndexOf(T item)
        {
            for (int i = 0; i < m_InternalList.Count; i++)
            {
                int index = m_InternalList[i].IndexOf(item);
                if (index >= 0)
                {
                    return i * 5000 + index;
                }
            }
            return -1;
        }

        public void Insert(int index, T item)
        {
            // The index must already exist: inserting at Count, or into an empty list, throws
            // ArgumentOutOfRangeException, so appending goes through Add.
            if (index < 0 || index >= this.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            int internalListIndex;
            int indexInInternalList;

            this.GetIndex(index, out internalListIndex, out indexInInternalList);

            // The target inner list may grow to 5001 here; the reorganize call below spills the
            // overflow forward.
            m_InternalList[internalListIndex].Insert(indexInInternalList, item);

            OrganizeInternalList();

        }

        /// <summary>
        /// Removes at the mapped position, then OrganizeInternalList refills the shortened inner
        /// list from later ones so later indexes still map correctly.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (index < 0 || index >= this.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            int internalListIndex;
            int indexInInternalList;

            this.GetIndex(index, out internalListIndex, out indexInInternalList);

            m_InternalList[internalListIndex].RemoveAt(indexInInternalList);

            OrganizeInternalList();
        }

        /// <summary>
        /// Reads and writes do not change any inner list's size, so no reorganizing is needed.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= this.Count)
                {
                    throw new ArgumentOutOfRangeException();
                }

                int internalListIndex;
                int indexInInternalList;

                this.GetIndex(index, out internalListIndex, out indexInInternalList);

                return m_InternalList[internalListIndex][indexInInternalList];
            }
            set
            {
                if (index < 0 || index >= this.Count)
                {
                    throw new ArgumentOutOfRangeException();
                }

                int internalListIndex;
                int indexInInternalList;

                this.GetIndex(index, out internalListIndex, out indexInInternalList);

                m_InternalList[internalListIndex][indexInInternalList] = value;
            }
        }

        #endregion

        #region non-List<T> functions that are useful when dealing with all items

        /// <summary>
        /// Appends each item through Add, in enumeration order.
        /// </summary>
        public void AddRange(IEnumerable<T> collection)
        {
            foreach (var item in collection)
            {
                this.Add(item);
            }
        }

        #endregion


        #region ICollection<T> Members

        /// <summary>
        /// Duplicates are allowed; a new inner list with room for 5000 is started when none exists
        /// or the last is full.
        /// </summary>
        public void Add(T item)
        {
            if (m_InternalList.Count == 0 || m_InternalList[m_InternalList.Count - 1].Count >= 5000)
            {
                m_InternalList.Add(new List<T>(5000));
            }
            m_InternalList[m_InternalList.Count - 1].Add(item);
        }

        public void Clear()
        {
            foreach (List<T> list in m_InternalList)
            {
                list.Clear();
            }
            m_InternalList.Clear();
        }

        /// <summary>
        /// A linear search through IndexOf, using the element type's default equality.
        /// </summary>
        public bool Contains(T item)
        {
            if (this.IndexOf(item) >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throws for a null array, a negative index or too little room after arrayIndex; it then
        /// copies inner lists in order, advancing by each one's size.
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

            int idx = arrayIndex;
            foreach (List<T> list in m_InternalList)
            {
                list.CopyTo(array, idx);
                idx += list.Count;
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
                    // Relies on full inner lists before the last: 2 full lists and 37 items in the
                    // third give 10037.
                    return (m_InternalList.Count - 1) * 5000 + m_InternalList[m_InternalList.Count - 1].Count;
                }
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes only the first equal item; returns false when none is found.
        /// </summary>
        public bool Remove(T item)
        {
            int index = this.IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            this.RemoveAt(index);
            return true;
        }

        #endregion

        #region IEnumerable<T> Members

        /// <summary>
        /// Yields inner lists in order, which is index order.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            foreach (List<T> tempList in m_InternalList)
            {
                foreach (var item in tempList)
                {
                    yield return item;
                }
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region List<T>

        /// <summary>
        /// Returns the first item matching the predicate, in index order.
        /// </summary>
        public T Find(Predicate<T> match)
        {
            if (match == null)
            {
                throw new ArgumentNullException();
            }
            foreach (List<T> tempList in m_InternalList)
            {
                foreach (T item in tempList)
                {
                    if (match(item))
                    {
                        return item;
                    }
                }
            }
            // No match gives default(T), such as null or 0, which cannot be told apart from a
            // matching default value.
            return default(T);
        }

        /// <summary>
        /// Collects matches into a new list of the same chunked kind, in index order; this list is
        /// left unchanged.
        /// </summary>
        public SmallObjectHeapList<T> FindAll(Predicate<T> match)
        {
            if (match == null)
            {
                throw new ArgumentNullException();
            }
            SmallObjectHeapList<T> result = new SmallObjectHeapList<T>();
            foreach (List<T> tempList in m_InternalList)
            {
                foreach (T item in tempList)
                {
                    if (match(item))
                    {
                        result.Add(item);
                    }
                }
            }

            return result;
        }

        #endregion

    }

}
