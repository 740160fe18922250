using System;
using System.IO;
using System.Linq;
using AlmeZo.iAC.CsslTree;
using Xunit;

namespace Security.Tests
{
    /// <summary>The iAC parts: 044 (CSSL pattern tree), 011 (IacTMCSSUpdateHandler), 040 (web back end).</summary>
    public class IacTests
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "iac-" + Path.GetRandomFileName())).FullName;

        /// <summary>A pattern as the extractor stand-in reads it: one selector a line (a parent category with a
        /// gray subcategory, a plain category; a vendor, an application, two 1.2 versions and one 2.0).</summary>
        internal static string WritePattern(string dir)
        {
            string S(string type, string name, params string[] id) =>
                $"{{\"type\":\"{type}\",\"name\":\"{name}\",\"id\":[{string.Join(",", id.Select(i => $"\"{i}\""))}],\"all\":[{{\"id\":[{string.Join(",", id.TakeWhile(i => !i.StartsWith("major:")).Select(i => $"\"{i}\""))}]}}]}}";
            string[] v1 = { "dev", "acme", "edit", "major:1", "minor:2", "literal:1.2.3" }, v2 = { "dev", "acme", "edit", "major:1", "minor:2", "literal:1.2.7" };
            var lines = new[] {
                S("category", "High risk", "high-risk-applications"), S("category", "Key loggers", "high-risk-applications", "key-loggers"),
                S("vendor", "Spy Inc", "high-risk-applications", "key-loggers", "spy"), S("application", "Spy", "high-risk-applications", "key-loggers", "spy", "spylog"),
                S("category", "Development", "dev"), S("vendor", "Acme", "dev", "acme"), S("application", "Edit", "dev", "acme", "edit"),
                S("version", "1.2.3", v1), S("airscore", "", v1.Concat(new[] { "airscore:7" }).ToArray()), S("usage", "", v1.Concat(new[] { "app-usage", "global:10" }).ToArray()),
                S("version", "1.2.7", v2), S("usage", "", v2.Concat(new[] { "app-usage", "global:4" }).ToArray()), S("airscore", "", v2.Concat(new[] { "airscore:9" }).ToArray()),
                S("version", "2.0", "dev", "acme", "edit", "major:2", "minor:0", "literal:2.0"), S("unknown", "", "dev", "x"),
            };
            var file = Path.Combine(dir, "tmcss.ptn");
            File.WriteAllLines(file, lines);
            return file;
        }

        [Fact]
        public void CsslTreeLoadsPatternThroughExtractorAndMergesMinorVersions()
        {
            using (var context = CsslTreeContext.Builder.ContextPath(dir).BuildContext())
            using (var tree = context.OpenTree(WritePattern(dir)))
            {
                Assert.Equal(new[] { "High risk", "Key loggers", "Development" }, tree.AllCategories.Select(c => c.Name));
                var dev = tree.Categories.Last();
                var edit = dev.GetVendors().Single().Applications.Single();
                Assert.Equal(new[] { "2.0", "1.2" }, edit.LatestVersions.Select(v => v.Name));
                var v12 = edit.Versions.Single(v => v.Name == "1.2");
                Assert.Equal(9, v12.AirScore);
                Assert.Equal(10, v12.Usage["global"]);
                Assert.Equal(new[] { "1.2.7", "1.2.3" }, v12.LiteralVersions);
                Assert.Equal("{\"all\":[{\"id\":[\"dev\",\"acme\"]}]}", dev.GetVendors().Single().Selector.ToJsonString());
                Assert.Equal(new[] { "Acme" }, dev.GetTopVendors());
                Assert.Equal(tree.ETag, tree.ETag);
                Assert.Contains("extracted selectors", string.Join("\n", context.LogLines));
            }
        }
    }
}
