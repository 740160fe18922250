/*
 * Holds one application's versions under a vendor and derives ranking figures from them. Versions
 * are ordered highest parsed version first. The first version supplies the latest air score and
 * usage, and with no versions these fall back to 0 and the zero-filled default table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace AlmeZo.iAC.CsslTree.Nodes
{
    [DataContract]
    public class Application : Node<ApplicationVersion, Vendor>
    {
        [DataMember(Name = "versions", Order = 4)]
        public NodeCollection<ApplicationVersion> Versions => Children;

        public IEnumerable<ApplicationVersion> LatestVersions
            => Versions.OrderByDescending(it => it, ApplicationVersion.Comparer);

        public ApplicationVersion LatestVersion => LatestVersions.FirstOrDefault();
        public int LatestAirScore => LatestVersion?.AirScore ?? 0;

        public IDictionary<string, int> LatestUsage => LatestVersion?.Usage ?? ApplicationVersion.NoUsage;

        /// <summary>
        /// Sums the squares of the three highest versions' usage for usageType, with a missing key
        /// counting 0; usages 10, 5, 2, 1 give 100+25+4 = 129.
        /// </summary>
        public long UsageScore(string usageType = "global")
        {
            return LatestVersions.Take(3)
                .Sum(version =>
                {
                    int usage;
                    version.Usage.TryGetValue(usageType, out usage);
                    return usage*usage;
                });
        }
    }
}
