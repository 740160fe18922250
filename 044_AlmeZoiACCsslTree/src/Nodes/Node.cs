/*
 * Provides the shared node base and the child collection type. A node takes its name and a reduced
 * copy of a selector in InitFrom, compares and hashes by Selector alone, and caches its ETag on
 * first read. NodeCollection either holds nodes added to it or, when built with a factory,
 * enumerates whatever that factory yields on each call.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace AlmeZo.iAC.CsslTree.Nodes
{
    [DataContract]
    public abstract class Node<TChildren, TParent> : INode
        where TChildren : INode
        where TParent : INode
    {
        [DataMember(Name = "name", Order = 1, EmitDefaultValue = false)]
        public string Name { get; internal set; }

        [DataMember(Name = "selector", Order = 2, IsRequired = true)]
        public Selector Selector { get; internal set; }

        private string _eTag;

        /// <summary>
        /// Computed once by CalculateETag and never cleared, so a later Selector change leaves ETag
        /// unchanged.
        /// </summary>
        public string ETag => _eTag ?? (_eTag = this.CalculateETag());

        public NodeCollection<TChildren> Children { get; protected set; } = new NodeCollection<TChildren>();

        /// <summary>
        /// TChildren is constrained to INode, so OfType only drops null children.
        /// </summary>
        public IEnumerable<INode> ChildNodes => Children.OfType<INode>();
        public TParent Parent { get; internal set; }
        public INode ParentNode => Parent;

        public void ToJson(Stream stream) => this.ToJsonStream(stream);

        public virtual void InitFrom(Selector sourceSelector)
        {
            Name = sourceSelector.Name;
            Selector = sourceSelector.CopyMinimalSelector();
            // The list is snapshotted first because the Where below is lazy and would otherwise
            // read the reassigned All. The filter keeps only selectors that have no child among
            // the others: when b IsChildTo a, [a, b] leaves [b].
            var compositeSelectors = Selector.All.ToList();
            Selector.All = compositeSelectors
                .Where(uniqueSelector => !compositeSelectors.Any(selector => selector.IsChildTo(uniqueSelector)));
        }

        /// <summary>
        /// Equality rests on Selector alone and ignores name and children; GetHashCode matches
        /// this.
        /// </summary>
        protected bool Equals(Node<TChildren, TParent> other)
        {
            return other != null && Equals(Selector, other.Selector);
        }

#region Equality

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // A node of another generic instantiation casts to null and so compares unequal.
            return Equals(obj as Node<TChildren, TParent>);
        }

        public override int GetHashCode()
        {
            return Selector?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Static object.Equals handles null operands before it calls the override.
        /// </summary>
        public static bool operator ==(Node<TChildren, TParent> left, Node<TChildren, TParent> right)
            => Equals(left, right);

        public static bool operator !=(Node<TChildren, TParent> left, Node<TChildren, TParent> right)
            => !Equals(left, right);

#endregion
    }

    public class NodeCollection<T> : ICollection<T>, IEnumerable<T>
    {
        private List<T> _materializedNodes;

        public int Count
        {
            get
            {
                // Without an added list, this enumerates fully, which calls the factory.
                if (_materializedNodes != null) return _materializedNodes.Count;
                var result = 0;
                foreach (var it in this)
                {
                    result++;
                }
                return result;
            }
        }

        public bool IsReadOnly { get; protected set; } = false;

        /// <summary>
        /// The default factory returns null, which GetEnumerator turns into an empty sequence.
        /// </summary>
        protected System.Func<IEnumerator<T>> NodeEnumerationFn = () => null;

        public NodeCollection()
        {
            
        }

        public NodeCollection(System.Func<IEnumerator<T>> nodeEnumerationFn)
        {
            if (nodeEnumerationFn == null) throw new System.ArgumentNullException(nameof(nodeEnumerationFn));
            NodeEnumerationFn = nodeEnumerationFn;
            // A factory-backed collection always enumerates through the factory, so Clear and
            // Remove do nothing for it.
            IsReadOnly = true;
        }

        public void Add(T node)
        {
            (_materializedNodes ?? (_materializedNodes = new List<T>())).Add(node);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Also falls back to the factory when nothing has been added yet.
            return IsReadOnly || _materializedNodes == null
                ? (NodeEnumerationFn.Invoke() ?? Enumerable.Empty<T>().GetEnumerator())
                : _materializedNodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Clear()
        {
            if (!IsReadOnly)
            {
                _materializedNodes?.Clear();
            }
        }

        public bool Remove(T item)
        {
            return !IsReadOnly && _materializedNodes != null && _materializedNodes.Remove(item);
        }

        public bool Contains(T item)
        {
            using (var node = GetEnumerator())
            {
                while (node.MoveNext())
                {
                    // Uses the elements' Equals, so for nodes a match means equal Selectors.
                    if (Equals(node.Current, item)) return true;
                }
            }
            return false;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // There is no length check: a short array throws IndexOutOfRangeException after the
            // earlier slots are filled.
            foreach (var it in this) array[arrayIndex++] = it;
        }
    }
}
