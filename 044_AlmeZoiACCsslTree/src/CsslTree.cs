/*
 * Exposes a parsed selectors stream as a read-only, serializable collection of categories. The
 * constructor stores the tokenizer and sets a lazy enumeration function that reads every selector
 * from stream position 0 and groups them into categories. AllCategories walks that hierarchy,
 * descending into each parent category after it has been yielded. Disposing runs the owner's
 * callback first and then disposes the underlying tokenizer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using AlmeZo.iAC.CsslTree.Nodes;
using AlmeZo.iAC.CsslTree.Util;

namespace AlmeZo.iAC.CsslTree {
    [CollectionDataContract]
    [KnownType(typeof(ParentCategory))]
    [KnownType(typeof(Category))]
    public class CsslTree : NodeCollection<ICategory>, INode, IDisposable {
        /// <summary>
        /// Callback supplied by the creating context; Dispose invokes it so the owner can drop its
        /// reference to this tree.
        /// </summary>
        private readonly Action<CsslTree> _onDispose;

        public StreamTokenizer Source { get; }

        public NodeCollection<ICategory> Categories {
            get { return this; }
        }

        public IEnumerable<ICategory> AllCategories {
            get {
                ICategory lastParent = null;
                // A parent's children are pushed only after the parent has been yielded and the
                // caller asks for the next item, so nested categories are fetched lazily during
                // enumeration.
                using (var cats = new StackedEnumerator<ICategory>().PushBack(Categories)) {
                    while (true) {
                        if (lastParent != null) {
                            // Push children to iterator, and clear parent.
                            cats.PushBack(lastParent.GetCategories());
                            lastParent = null;
                        }
                        if (!cats.MoveNext()) break;

                        // Only parent categories are remembered; their children are pushed at the
                        // top of the next loop pass.
                        if (cats.Current.IsParentCategory()) {
                            lastParent = cats.Current;
                        }
                        yield return cats.Current;
                    }
                }
            }
        }

        public DateTime LastModified { get; }
        public string Name { get; }
        public Selector Selector { get; }
        /// <summary>
        /// Calculated again on every read instead of being stored.
        /// </summary>
        public string ETag { get { return this.CalculateETag(); } }

        public IEnumerable<INode> ChildNodes { get { return Categories; } }
        public INode ParentNode { get { return this; } }

        public void ToJson(Stream stream) {
            this.ToJsonStream(stream);
        }

        /// <summary>
        /// Exists only so serialization has a parameterless constructor; calling it directly always
        /// throws.
        /// </summary>
        internal CsslTree() {
            throw new InvalidOperationException(
                "Cannot construct empty tree, this constructor exists for serialization purpose only.");
        }

        internal CsslTree(StreamTokenizer source, DateTime lastModified, Action<CsslTree> onDispose = null) {
            if (source == null) {
                throw new ArgumentNullException(nameof(source));
            }

            Source = source;
            // Uses the file name when the tokenizer reads from a FileStream, and a fixed root name
            // otherwise.
            Name = (source.Input as FileStream)?.Name ?? "CsslTree ROOT";
            LastModified = lastModified;
            _onDispose = onDispose;
            IsReadOnly = true;
            // Deferred: selectors are read and grouped only when the collection is enumerated, and
            // each enumeration starts again from stream position 0.
            NodeEnumerationFn = () => CategoryExtensions.SelectCategories(GetRemainingSelectorsFrom(0), this);
        }

        public void Dispose() {
            // The callback runs before the tokenizer is closed, while the tree still holds an open
            // source.
            _onDispose?.Invoke(this);
            Source.Dispose();
        }

        /// <summary>
        /// Pairs each remaining line's start position with the selector parsed from it. Select is
        /// deferred, so parsing happens as the enumerator advances, and each line stream is
        /// disposed as soon as its selector has been read.
        /// </summary>
        internal StackedEnumerator<KeyValuePair<long, Selector>> GetRemainingSelectorsFrom(long startPosition) {
            return new StackedEnumerator<KeyValuePair<long, Selector>>().PushBack(
                Source.RemainingStreamsFrom(startPosition).Select(lineStream => {
                    using (lineStream) {
                        return new KeyValuePair<long, Selector>(
                            // ReSharper disable once PossiblyMistakenUseOfParamsMethod
                            lineStream.InputStartPosition, Selector.FromJsonStream(lineStream));
                    }
                }));
        }
    }
}
