/*
 * Represents a category whose vendor children are produced on demand through SelectVendors, and
 * ranks those vendors by their global usage score. InitFrom takes the category's own selector from
 * the first element of a selector enumerator and keeps that enumerator as Source.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using AlmeZo.iAC.CsslTree.Util;

namespace AlmeZo.iAC.CsslTree.Nodes
{
    [DataContract]
    [KnownType(typeof(ParentCategory))]
    public class Category : Node<Vendor, INode>, ICategory
    {
        [DataMember(Name = "names", Order = 1, EmitDefaultValue = true)]
        public Dictionary<string, string> Names { get; set; }

        /// <summary>
        /// Keeps only vendors with a positive score, highest first, and returns at most 20 names.
        /// </summary>
        [DataMember(Name = "topVendorNames", Order = 4)]
        public IEnumerable<string> TopVendorNames => TopVendors
            .Where(it => it.Value > 0)
            .Select(it => it.Key)
            .Take(20);

        [DataMember(Name = "vendors", Order = 5)]
        public NodeCollection<Vendor> Vendors => Children;

        /// <summary>
        /// Each enumeration calls the vendor factory again and recomputes every vendor's score; a
        /// null vendor name becomes an empty string.
        /// </summary>
        public IEnumerable<KeyValuePair<string, long>> TopVendors
            => Vendors.Select(vendor => new KeyValuePair<string, long>(vendor.Name ?? "", vendor.UsageScore("global")))
                .OrderByDescending(it => it.Value);

        /// <summary>Vendors are read lazily from the category's selector source.</summary>
        public Category() { Children = new NodeCollection<Vendor>(this.SelectVendors); }

        public KeyValuePair<long, Selector> SourceSelector { get; set; }
        public StackedEnumerator<KeyValuePair<long, Selector>> Source { get; set; }
        public CsslTree ParentTree { get; internal set; }

        /// <summary>
        /// Consumes the first element of source as this category's own selector, throwing
        /// ArgumentException if there is none, and stores source for later reads.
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
        /// Names is the selector's own dictionary, not a copy. Name is then overwritten with the
        /// GetLocalizedName result, replacing the selector name that the base set.
        /// </summary>
        public override void InitFrom(Selector sourceSelector)
        {
            base.InitFrom(sourceSelector);
            Names = sourceSelector.Names;
            Name = CategoryExtensions.GetLocalizedName(this, "en", "en");
        }
    }
}
