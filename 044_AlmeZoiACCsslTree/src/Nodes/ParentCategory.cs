/*
 * Represents a category whose children are sub-categories enumerated on demand through
 * SelectCategories rather than vendors. Initialization mirrors Category, taking the node's own
 * selector from the first source element.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using AlmeZo.iAC.CsslTree.Util;

namespace AlmeZo.iAC.CsslTree.Nodes
{
    [DataContract]
    [KnownType(typeof(Category))]
    public class ParentCategory : Node<ICategory, INode>, ICategory
    {
        [DataMember(Name = "names", Order = 1, EmitDefaultValue = true)]
        public Dictionary<string, string> Names { get; set; }

        [DataMember(Name = "categories", Order = 4)]
        public NodeCollection<ICategory> Categories => Children;

        /// <summary>Sub-categories are read lazily from the category's selector source.</summary>
        public ParentCategory() { Children = new NodeCollection<ICategory>(this.SelectCategories); }

        /// <summary>
        /// Only InitFrom sets this, whereas Category exposes a public setter.
        /// </summary>
        public KeyValuePair<long, Selector> SourceSelector { get; private set; }
        public StackedEnumerator<KeyValuePair<long, Selector>> Source { get; set; }

        public CsslTree ParentTree { get; internal set; }

        /// <summary>
        /// Throws ArgumentException on an empty source; otherwise it stores the source after
        /// consuming the first element.
        /// </summary>
        public ICategory InitFrom(StackedEnumerator<KeyValuePair<long, Selector>> source)
        {
            if (!source.MoveNext()) { throw new System.ArgumentException("Source has no content", nameof(source)); }
            SourceSelector = source.Current;
            Source = source;
            this.InitFrom(SourceSelector.Value);
            return this;
        }

        /// <summary>
        /// Shares the selector's Names dictionary and replaces the base's Name with the
        /// GetLocalizedName result.
        /// </summary>
        public override void InitFrom(Selector sourceSelector)
        {
            base.InitFrom(sourceSelector);
            Names = sourceSelector.Names;
            Name = CategoryExtensions.GetLocalizedName(this, "en", "en");
        }
    }
}
