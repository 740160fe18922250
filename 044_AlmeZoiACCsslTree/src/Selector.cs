using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace AlmeZo.iAC.CsslTree
{
    /// <summary>
    /// 符合CSSL查询语言DataClass类型接口
    /// </summary>
    [DataContract]
    public class Selector
    {
        [DataMember(Name = "id", EmitDefaultValue = false, Order = 1)]
        public IEnumerable<string> Id { get; set; }

        [DataMember(Name = "any", EmitDefaultValue = false, Order = 1)]
        public IEnumerable<Selector> Any { get; set; }

        /// <summary>
        /// spec and sdl jsons define <code>"all"</code>, and yet sdl defines <code>"composite"</code> as a synonym for <code>"all"</code>.
        /// </summary>
        [DataMember(Name = "all", EmitDefaultValue = false, Order = 1)]
        public IEnumerable<Selector> All { get; set; }

        /// <summary>
        /// This exists exclusively for compatibility with the sdl json structure. 
        /// </summary>
        [DataMember(Name = "composite", EmitDefaultValue = false, Order = 1)]
        public IEnumerable<Selector> Composite { get { return null; } set { All = value; } }

        [DataMember(Name = "none", EmitDefaultValue = false, Order = 1)]
        public IEnumerable<Selector> None { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = false, Order = 2)]
        public string Name { get; set; }

        [DataMember(Name = "names", EmitDefaultValue = false, Order = 2)]
        public Dictionary<string, string> Names { get; set; }

        [DataMember(Name = "type", EmitDefaultValue = false, Order = 3)]
        public string Type { get; set; }

        /// <summary>
        /// This method is designed to copy all aspects contributing to
        /// a selector's "keyness" (its Id, essentially; nothing else may,
        /// by contract, alter its properties as long as the Id is the same).
        /// 
        /// By doing a little pruning (essentially deleting all attributes
        /// that do not contribute to a selector's "keyness" and by
        /// using the OrderAttribute on these properties to bubble them up
        /// to the top and therefore collate them at the bottom
        /// (due to their lacking an Id property or having it at a high value),
        /// the output of subsequent copy operations on many Selector instances
        /// can be made to appear more "static-looking". This matters in cases where the
        /// string representations of the resulting instances are meant to be
        /// equal because of digitally signed JSON payloads.
        /// </summary>
        /// <returns>
        /// a Selector instance which is roughly equal by Equals() and GetHashCode().
        /// </returns>
        public Selector CopyMinimalSelector()
        {
            // Only the first non-empty group of All, Any and None is kept, in that order; Id is
            // copied only when all three are empty.
            if (All?.Count() > 0) return new Selector { All = All.Select(it => it.CopyMinimalSelector()) };
            if (Any?.Count() > 0) return new Selector { Any = Any.Select(it => it.CopyMinimalSelector()) };
            if (None?.Count() > 0) return new Selector { None = None.Select(it => it.CopyMinimalSelector()) };
            return new Selector
            {
                Id = Id?.ToArray()
            };
        }

        public static Selector FromJsonStream(Stream stream)
        {
            return (Selector)NodeExtensions.Serializer(typeof(Selector)).ReadObject(stream);
        }

        public static Selector FromJsonString(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                return FromJsonStream(stream);
        }

        public string ToJsonString(bool minified = true)
        {
            using (var stream = new MemoryStream())
            {
                NodeExtensions.Serializer(GetType()).WriteObject(stream, minified ? CopyMinimalSelector() : this);
                // GetBuffer avoids copying the stream, but Position must fit in an int for
                // GetString.
                if (stream.Position > Int32.MaxValue) throw new Exception("Overflow: JSON content to large.");
                return Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Position);
            }
        }

        public override string ToString()
        {
            // ToString gives the full, unminified JSON.
            return ToJsonString(false);
        }

        protected bool Equals(Selector other)
        {
            // Name, Names and Type are not compared, so selectors with the same Id and groups are
            // equal regardless of type or names.
            return NullableSequenceEqual(this.Id, other.Id) &&
                   NullableSequenceEqual(this.Any, other.Any) &&
                   NullableSequenceEqual(this.All, other.All) &&
                   NullableSequenceEqual(this.None, other.None);
        }

        private static bool NullableSequenceEqual<T>(IEnumerable<T> first, IEnumerable<T> second)
        {
            if (first == null)
            {
                return second == null;
            }
            // SequenceEqual compares nested selectors with Equals, so equality is recursive.
            return second != null && first.SequenceEqual(second);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((Selector)obj);
        }

        public override int GetHashCode()
        {
            int hashCode = 0;
            // Null sequences are skipped; the same fields as Equals are hashed so equal selectors
            // hash equally.
            foreach (var seq in new IEnumerable<object>[] { Id, Any, All, None })
                if (seq != null)
                    hashCode = seq.Aggregate(hashCode, (code, it) => (code * 397) ^ it.GetHashCode());

            return hashCode;
        }

        public static bool operator ==(Selector left, Selector right)
        {
            // Calls object.Equals, which handles nulls before reaching the override.
            return Equals(left, right);
        }

        public static bool operator !=(Selector left, Selector right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Check whether this instance is a child of another instance, assuming both have ancestry partly in common.
        /// </summary>
        /// <param name="parent">Another selector of the same type.</param>
        /// <returns>True if this selector's Id begins with the parent selector, whereby the Id must match
        /// in the range of the length of the other selector's Id, and the 
        /// Id of this object is longer than that of the other.</returns>
        public bool IsChildTo(Selector parent)
        {
            // An equal selector is not its own child.
            if (Equals(this, parent)) return false;
            using (var thisIt = (Id?.GetEnumerator() ?? Enumerable.Empty<string>().GetEnumerator()))
            using (var otherIt = (parent.Id?.GetEnumerator() ?? Enumerable.Empty<string>().GetEnumerator()))
            {
                // otherIt advances first so that after the parent's Id ends, thisIt still points
                // before its next segment.
                while (otherIt.MoveNext() && thisIt.MoveNext())
                    if (thisIt.Current != otherIt.Current) return false;
                // True only if this Id has at least one more segment than the parent's; Id
                // ["a","b"] is a child of ["a"], but not of ["a","b"] or ["x"].
                return thisIt.MoveNext();
            }
        }

        /// <summary>
        /// Check whether this instance's Id sequence is exactly the same as the one passed in <paramref name="otherId"/>.
        /// </summary>
        /// <returns>whether the current Id is the same as the one passed in <paramref name="otherId"/></returns>
        public bool IdIs(params string[] otherId)
        {
            return NullableSequenceEqual(Id, otherId);
        }
    }
}
