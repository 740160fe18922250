using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AlmeZo.iAC.CsslTree.Util
{
    /// <summary>
    /// This enumerator is designed to simulate an unrolling recursive enumeration of one or more IEnumerators
    /// (which may again contain IEnumerators, and so on.)
    /// </summary>
    /// <typeparam name="T">can be anything (or whatever is expected as a result of iterating ALL the passed IEnumerators)</typeparam>
    public class StackedEnumerator<T> : IEnumerator<T>
    {
        public List<IEnumerator<T>> Stack { get; } = new List<IEnumerator<T>>();

        /// <summary>
        /// Tells whether this enumerator has been disposed.
        /// </summary>
        public bool Disposed { get; private set; }

        /// <summary>
        /// Causes the <code>Dispose()</code> call to not get propagated to the
        /// enumerators on the enumerator stack.
        /// 
        /// This is necessary because the enumerators aren't always just used for iterating over a data set.
        /// Sometimes they may be used to get back the order in which a data set is arranged, etc.
        /// </summary>
        public bool UndisposableStack { get; set; }

        bool _capturedCurrentSet = false;
        T _capturedCurrent;

        public StackedEnumerator<T> PushBack(IEnumerator<T> remainingValues)
        {
            if (Disposed) throw new InvalidOperationException("Already disposed.");
            // Captures the value current before the push so Current keeps returning it until the
            // next MoveNext, even though the new top enumerator has not started.
            if (_capturedCurrentSet == false) _capturedCurrentSet = TryGetCurrent(out _capturedCurrent);
            // The stack is read from the end; the last pushed enumerator is consumed first.
            Stack.Add(remainingValues);
            return this;
        }

        public StackedEnumerator<T> PushBack(IEnumerable<T> values)
        {
            return PushBack(values.GetEnumerator());
        }

        public StackedEnumerator<T> PushBack(T value)
        {
            return PushBack(new[] { value });
        }

        public void Dispose()
        {
            Exception lastInnerEx = null;
            // Disposes from the top down and continues past failures; only the last exception is
            // rethrown, after Disposed is set.
            while (!UndisposableStack && Stack.Count > 0)
            {
                try
                {
                    Dispose(Stack.Count - 1);
                }
                catch (Exception ex)
                {
                    lastInnerEx = ex;
                }
            }
            Disposed = true;
            if (lastInnerEx != null) throw lastInnerEx;
        }

        void Dispose(int index)
        {
            var enumerator = Stack[index];
            Stack.RemoveAt(index);
            enumerator.Dispose();
        }

        /// <summary>
        /// Try to advance one element further and capture the current element values
        /// in such a way that a following call to <see cref="MoveNext" /> or <see cref="Current"/>
        /// returns the "captured" values.
        /// 
        /// Example: <code>
        ///     // foreach (var it in myStackedEnumerator)   // equivalent to:
        ///     while (myStackedEnumerator.MoveNext())
        ///     {
        ///        T value;
        ///        if (myStackedEnumerator.LookAhead(out value))
        ///        {
        ///            // do something with "value"...
        ///        }
        ///     }
        /// </code>
        /// </summary>
        /// <param name="value">the value ahead, or the default value if there is none</param>
        /// <returns>true if a value was found ahead, false if no more values could be enumerated</returns>
        public bool LookAhead(out T value)
        {
            T current;
            var currentValueSet = TryGetCurrent(out current);
            var hasNext = MoveNext();
            value = hasNext ? Current : default(T);
            if (hasNext)
            {
                if (currentValueSet)
                {
                    // Re-pushes the old current followed by the peeked value, positioned on the
                    // old current, so Current is unchanged and the next MoveNext yields the peeked
                    // value.
                    var earlierElement = new[] { current, value }.AsEnumerable().GetEnumerator();
                    earlierElement.MoveNext();
                    PushBack(earlierElement);
                    // The re-pushed enumerator now supplies Current, so the capture is dropped.
                    _capturedCurrentSet = false;
                }
                else
                {
                    // With no earlier current, resetting the top enumerator makes the peeked value
                    // come out again; this relies on that enumerator supporting Reset.
                    Reset();
                }
            }
            return hasNext;
        }

        /// <summary>
        /// Get the last generated value without advancing the position in the enumeration.
        /// Returns false if no value has been captured, e.g. because the enumerator has
        /// not been advanced yet, it has been reset() or exhausted.
        /// </summary>
        /// <param name="currentValue">the value that was last generated by a call to MoveNext(), or Reset()</param>
        /// <returns>false if no value was captured</returns>
        public bool TryGetCurrent(out T currentValue)
        {
            try
            {
                // Any InvalidOperationException from Current counts as having no value, including
                // one from Last on an empty stack.
                currentValue = Current;
                return true;
            }
            catch (InvalidOperationException)
            {
                currentValue = default(T);
                return false;
            }
        }

        /// <summary>
        /// Move the enumerator forward once.
        /// </summary>
        /// <returns>whether a further element was available</returns>
        public bool MoveNext()
        {
            if (_capturedCurrentSet)
                _capturedCurrentSet = false;

            while (Stack.Count > 0)
            {
                if (Stack.Last().MoveNext()) return true;
                // An exhausted enumerator is disposed and popped so the one below continues where
                // it left off.
                Dispose(Stack.Count - 1);
            }
            return false;
        }

        /// <summary>
        /// Set the enumerator back to a state where the first element will be enumerated
        /// on the next call to MoveNext(); defer to the last enumerator on the stack.
        /// </summary>
        public void Reset()
        {
            _capturedCurrentSet = false;
            // Only the top enumerator is reset; those below keep their positions. An empty stack
            // throws here.
            Stack.Last().Reset();
        }

        /// <summary>
        /// Return the current (last generated) value.
        /// </summary>
        /// <exception cref="InvalidOperationException">if no value has been generated or should be re-generated (refer to TryGetCurrent()).</exception>
        public T Current => _capturedCurrentSet ? _capturedCurrent : Stack.Last().Current;


        object IEnumerator.Current => Current;
    }
}
