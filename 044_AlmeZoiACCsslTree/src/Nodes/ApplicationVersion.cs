/*
 * Models one application version read from a selector, whose Id parts may override major, minor
 * and the literal text. The literal is parsed into a Version from its numeric segments. Usage
 * starts from a fixed zero-filled key set, and Vendor sorts these nodes with Comparer to merge
 * those that share major and minor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace AlmeZo.iAC.CsslTree.Nodes
{
    [DataContract]
    public class ApplicationVersion : Node<INode, Application>
    {
        [DataMember(Name = "literals", Order = 6)]
        public List<string> LiteralVersions { get; } = new List<string>();

        [DataMember(Name = "usage", Order = 7)]
        public Dictionary<string, int> Usage { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Needs ParsedVersion set on both nodes, which happens in SetVersionLiteral.
        /// </summary>
        public static IComparer<ApplicationVersion> Comparer = Comparer<ApplicationVersion>.Create((v1, v2) => v1.ParsedVersion.CompareTo(v2.ParsedVersion));

        /// <summary>
        /// InitFrom copies this into each node's Usage, so every node starts with these six keys at
        /// 0.
        /// </summary>
        public static readonly IDictionary<string, int> NoUsage = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>{["global"] = 0, ["apac"] = 0, ["emea"] = 0, ["lar"] = 0, ["jpn"] = 0, ["nabu"] = 0});

        public Version ParsedVersion { get; private set; }

        private static readonly char[] VersionSeparators = @",:;.-_+*~!$%&/()=?'""".ToCharArray();
        /// <summary>
        /// Matches a segment that has exactly one run of digits, such as "v10" or "3rc", and
        /// captures that run; "1a2" fails.
        /// </summary>
        private static readonly Regex NumericValuePattern = new Regex("^[^0-9]*([0-9]+)[^0-9]*$");

        public static Version ParseVersion(string versionLiteral, int? major = null, int? minor = null)
        {
            using (var it = versionLiteral.Split(VersionSeparators).Select(it => NumericValuePattern.Match(it)).Where(it => it.Success).Select(it => int.Parse(it.Groups[1].Value)).GetEnumerator())
            {
                return new Version(it.MoveNext() ? major ?? it.Current : major ?? 0, it.MoveNext() ? minor ?? it.Current : minor ?? 0, it.MoveNext() ? it.Current : 0, it.MoveNext() ? it.Current : 0);
            }
        }

        internal ApplicationVersion SetVersionLiteral(string versionLiteral, int? major = null, int? minor = null)
        {
            LiteralVersions.Clear();
            LiteralVersions.Add(versionLiteral);
            ParsedVersion = ParseVersion(versionLiteral, major, minor);
            return this;
        }

        /// <summary>
        /// The setter discards its value, so a deserialized major never changes the node; the same
        /// holds for MinorVersion.
        /// </summary>
        [DataMember(Name = "major", Order = 4)]
        public int MajorVersion
        {
            get { return ParsedVersion.Major; }
            private set
            {
                // serialization chokes if there is no setter
            }
        }

        [DataMember(Name = "minor", Order = 5)]
        public int MinorVersion
        {
            get { return ParsedVersion.Minor; }
            private set
            {
                // serialization chokes if there is no setter
            }
        }

        [DataMember(Name = "airscore", Order = 6)]
        public int AirScore { get; set; }

        public override void InitFrom(Selector sourceSelector)
        {
            base.InitFrom(sourceSelector);
            Usage.Clear();
            foreach (var kv in NoUsage)
            {
                Usage.Add(kv.Key, kv.Value);
            }

            // -1 means not given. TryParse writes 0 on failure, so an unparsable major: or minor:
            // value still overrides with 0.
            var major = -1;
            var minor = -1;
            var literal = sourceSelector.Name;

            foreach (var kv in sourceSelector.Id.SkipWhile(it => !it.StartsWith("major:")).Select(it => it.Trim().Split(new char[] {':'}, 2)).Where(it => it.Length == 2))
            {
                if (kv[0] == "major")
                {
                    int.TryParse(kv[1], out major);
                }
                else if (kv[0] == "minor")
                {
                    int.TryParse(kv[1], out minor);
                }
                else if (kv[0] == "literal" && kv[1] != "")
                {
                    literal = kv[1];
                }
            }

            SetVersionLiteral(literal, major <= -1 ? default(int?) : major, minor <= -1 ? default(int?) : minor);
        }
    }
}
