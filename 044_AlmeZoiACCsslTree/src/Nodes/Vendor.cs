/*
 * Builds a vendor's applications and versions in one pass over a flat, ordered selector stream,
 * nesting by whether each selector IsChildTo the current parent. Each application's versions are
 * then grouped by major and minor. Each group collapses into its highest version, which receives
 * the merged literals, air score and usage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using AlmeZo.iAC.CsslTree.Util;

namespace AlmeZo.iAC.CsslTree.Nodes
{
    [DataContract]
    public class Vendor : Node<Application, Category>
    {
        [DataMember(Name = "applications", Order = 4)]
        public NodeCollection<Application> Applications => Children;

        /// <summary>
        /// Sums each application's score for usageType, which is the squared usage of its three
        /// highest versions.
        /// </summary>
        public long UsageScore(string usageType = "global")
        {
            return Applications.Sum(app => app.UsageScore(usageType));
        }

        /// <summary>
        /// Source must be positioned just before the vendor's selector. Afterwards, any selector
        /// read past this vendor has been passed to PushBack for the caller.
        /// </summary>
        internal Vendor InitFrom(StackedEnumerator<KeyValuePair<long, Selector>> source)
        {
            if (!source.MoveNext()) { throw new ArgumentException("Source has no content", nameof(source)); }
            InitFrom(source.Current.Value);
            ForEachChild(source, app =>
            {
                if (app.Type != "application") return;
                var appNode = new Application {Parent = this};
                appNode.InitFrom(app);
                Children.Add(appNode);

                // Versions are collected instead of added at once so they can be grouped before
                // they become children.
                var versionNodes = new List<ApplicationVersion>();

                // Called while source.Current is the application, so that selector becomes the
                // parent for this nested pass.
                ForEachChild(source, version =>
                {
                    if (version.Type != "version") return;
                    var versionNode = new ApplicationVersion {Parent = appNode};
                    versionNode.InitFrom(version);
                    versionNodes.Add(versionNode);

                    ForEachChild(source, item =>
                    {
                        int intValue;
                        if (item.Type == "airscore")
                        {
                            // Expects the last Id part as "airscore:N"; any other shape leaves
                            // AirScore unchanged.
                            var kv =
                                (item.Id.LastOrDefault() ?? "").Split(new[] {':'});
                            if (kv.Length == 2 && kv[0] == "airscore" && int.TryParse(kv[1], out intValue))
                            {
                                versionNode.AirScore = intValue;
                            }
                        }
                        else if (item.Type == "usage")
                        {
                            // Takes the last Id part from "app-usage" onward, so "emea:42" sets
                            // Usage["emea"] = 42. With no part after "app-usage", the split has
                            // one piece and is ignored.
                            var kv =
                                (item.Id.SkipWhile(it => it != "app-usage").LastOrDefault() ?? "")
                                    .Split(new[] {':'});
                            if (kv.Length == 2 && kv[0] != "" && int.TryParse(kv[1], out intValue))
                            {
                                versionNode.Usage[kv[0].Trim()] = intValue;
                            }
                        }
                    });
                });

                ApplicationVersion preferredVersionNode = null;
                // Sorting highest first makes versions that share major and minor adjacent, and
                // the first of each run becomes the kept node: 2.1.5, 2.1.3, 2.0.9 become "2.1"
                // (2.1.5, holding both literals) and "2.0".
                foreach (var itVersionNode in versionNodes.OrderByDescending(it => it, ApplicationVersion.Comparer))
                {
                    if (preferredVersionNode == null || itVersionNode.MajorVersion != preferredVersionNode.MajorVersion ||
                        itVersionNode.MinorVersion != preferredVersionNode.MinorVersion)
                    {
                        if (preferredVersionNode != null)
                        {
                            // A new group has begun, so the finished previous group's node becomes
                            // a child.
                            appNode.Children.Add(preferredVersionNode);
                        }
                        preferredVersionNode = itVersionNode;
                        preferredVersionNode.Name =
                            $"{itVersionNode.MajorVersion}.{itVersionNode.MinorVersion}";
                        // remove literal tokens from selector
                        preferredVersionNode.Selector.All = itVersionNode.Selector.All.Select(selector =>
                        {
                            // Runs lazily, each time All is enumerated, and reassigns Id on the
                            // shared selector objects.
                            selector.Id = selector.Id.Where(idPart => !idPart.StartsWith("literal:"));
                            return selector;
                        });
                    }
                    else
                    {
                        itVersionNode.LiteralVersions.ForEach(preferredVersionNode.LiteralVersions.Add);
                        // A merged node keeps the maximum air score, and the maximum value for
                        // each usage key, across its group.
                        preferredVersionNode.AirScore = Math.Max(preferredVersionNode.AirScore, itVersionNode.AirScore);
                        foreach (var kv in itVersionNode.Usage)
                        {
                            int value;
                            if (!preferredVersionNode.Usage.TryGetValue(kv.Key, out value) || value < kv.Value)
                            {
                                preferredVersionNode.Usage[kv.Key] = kv.Value;
                            }
                        }
                    }
                }

                // Adds the last group, which the loop never closes.
                if (preferredVersionNode != null)
                {
                    appNode.Children.Add(preferredVersionNode);
                }
            });
            return this;
        }

        /// <summary>
        /// Reads selectors while each one IsChildTo the selector that was current at entry. The
        /// first selector that is not goes to PushBack and ends the loop, so enclosing calls can
        /// test it against their own parent.
        /// </summary>
        private static void ForEachChild(StackedEnumerator<KeyValuePair<long, Selector>> source, Action<Selector> action)
        {
            var parentSelector = source.Current.Value;
            while (source.MoveNext())
            {
                if (!source.Current.Value.IsChildTo(parentSelector))
                {
                    source.PushBack(source.Current);
                    break;
                }
                action(source.Current.Value);
            }
        }
    }
}
