/*
 * A thin generic wrapper over List<T> that provides indexed access, appending, clearing and a
 * count.
 */
using System.Collections.Generic;   


namespace LogForwarder.Task
{
    internal class TaskList<T> where T : class, new()
    {
        private List<T> list = new List<T>();

        public TaskList()
        {
        }

        ~TaskList()
        {
        }

        public T this[int index]
        {
            // Passes straight to List<T>, so an index outside 0..count-1 throws.
            get { return list[index]; }
            set { list[index] = value; }

        }

        public void add(ref T task)
        {
            list.Add(task);
        }

        public void Clear()
        {
            list.Clear();
        }

        public int GetCount()
        {
            return list.Count;
        }

    }
}
